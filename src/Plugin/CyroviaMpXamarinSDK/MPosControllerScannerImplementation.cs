/*
 * Wraps one scanner device behind a connection object and turns that connection's callbacks into
 * this object's dataEvent and statusUpdateEvent. Callers pick the link with selectInterface and
 * selectCommandMode, subscribe to the events, call openService, then closeService. openService
 * builds the connection from the interface type, connection string and command mode stored
 * earlier, attaches four private handlers and opens it. closeService detaches those handlers and
 * drops the connection. In hub (BGATE) mode the device id is registered with the connection
 * builder on a successful open, used to pick the read-mode command, and used to filter incoming
 * data.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Runtime.InteropServices;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK {
    internal class MPosControllerScannerImplementation
        : MPosControllerScanner, MPosControllerDevices  {
        /// <summary>
        /// Set by the constructor and replaced only by a successful openService. Every write
        /// targets this id, and it is matched against incoming hub data and device lists.
        /// </summary>
        public int DeviceID { get; private set; }
        /// <summary>
        /// Cast from the constructor's int without a range check, then passed to openAsync on every
        /// open.
        /// </summary>
        public MPosDeviceType DeviceType { get; private set; }
        public bool IsOpen { get; private set; }
        public MPosCommandMode CommandMode { get; private set; }
        /// <summary>
        /// Stays Bluetooth unless selectInterface accepts another value.
        /// </summary>
        public MPosInterfaceType InterfaceType { get; private set; } = MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH;
        /// <summary>
        /// Non-null from a successful openService until closeService; a failed open sets it back to
        /// null.
        /// </summary>
        public IMPosConnection _MPosConnection { get; private set; }
        /// <summary>
        /// Null until selectInterface stores an address.
        /// </summary>
        public string _ConnectionString { get; private set; }


        /// <summary>
        /// Only stores the id and type; no connection is built here.
        /// </summary>
        public MPosControllerScannerImplementation(int deviceType, int deviceId)
        {
            MPosDebug.WriteLine("ScannerImplementation Constructor : START");

            DeviceID = deviceId;
            DeviceType = (MPosDeviceType)deviceType;

            MPosDebug.WriteLine("ScannerImplementation Constructor : DeviceID = " + DeviceID);
            MPosDebug.WriteLine("ScannerImplementation Constructor : DeviceType = " + DeviceType);
            MPosDebug.WriteLine("ScannerImplementation Constructor : END");
        }

        /// <summary>
        /// Passes the current DeviceID to the other overload, so the stored id is kept.
        /// </summary>
        public async Task<int> openService(uint timeout = 5)
        {
            if (IsOpen)
            {
                MPosDebug.WriteLine("ScannerImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("ScannerImplementation openService : END");
                return (int)MPosResultCode.MPOS_ALREADY_OPEN;
            }

            return await openService(DeviceID, timeout);
        }

        /// <summary>
        /// Returns MPOS_ALREADY_OPEN while open; otherwise builds the connection. DeviceID takes
        /// the deviceId argument only after openAsync succeeds, so a failed open keeps the
        /// previous id.
        /// </summary>
        public async Task<int> openService(int deviceId = 0, uint timeout = 5)
        {
            int result = (int)MPosResultCode.MPOS_SUCCESS;

            MPosDebug.WriteLine("ScannerImplementation openService : START");
            MPosDebug.WriteLine("ScannerImplementation openService : ConnectionString = " + _ConnectionString);
            MPosDebug.WriteLine("ScannerImplementation openService : CommandMode = " + CommandMode.ToString());

            if (IsOpen)
            {
                MPosDebug.WriteLine("ScannerImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("ScannerImplementation openService : END");
                return (int)MPosResultCode.MPOS_ALREADY_OPEN;
            }

            // Build reads the interface type, connection string and command mode as they are now.
            // Changing them after an open only affects the next open.
            this._MPosConnection = MPosConnectionBuilderImplementation.Build(InterfaceType, _ConnectionString, (int)CommandMode);

            if (this._MPosConnection == null)
            {
                MPosDebug.WriteLine("ScannerImplementation openService : MPosConnectionBuilder.Current.Build failed.");
                MPosDebug.WriteLine("ScannerImplementation openService : END");
                return (int)MPosResultCode.MPOS_FAIL_INIT;
            }

            try
            {
                // The handlers are attached before openAsync, so events raised while the
                // connection opens already reach this object.
                this._MPosConnection.addDataReadEvent(onDataReadEvent);
                this._MPosConnection.addDisconnectedEvent(onDisconnectedEvent);
                this._MPosConnection.addConnectedEvent(onConnectedEvent);
                this._MPosConnection.addDeviceListUpdateEvent(onDeviceListUpdateEvent);
                if (await this._MPosConnection.openAsync(DeviceType, timeout))
                {
                    IsOpen = true;
                    DeviceID = deviceId;
                    // Called directly once the open succeeds. It is async void, so openService
                    // does not wait for its write before returning.
                    onConnectedEvent();
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("ScannerImplementation openService : ex.Message = " + ex.Message);
                IsOpen = false;
            }

            // Covers both a false result from openAsync and an exception. The handlers are detached
            // and the half-open connection is closed with a timeout of 3 and dropped, so a retry
            // builds a fresh one.
            if (!IsOpen)
            {
                this._MPosConnection.removeDataReadEvent(onDataReadEvent);
                this._MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                this._MPosConnection.removeConnectedEvent(onConnectedEvent);
                this._MPosConnection.removeDeviceListUpdateEvent(onDeviceListUpdateEvent);
                await this._MPosConnection.closeAsync(3);
                this._MPosConnection = null;
                result = (int)MPosResultCode.MPOS_FAIL_INIT;
            }
            else
            {
                result = (int)MPosResultCode.MPOS_SUCCESS;
            }

            // Only a successful open in hub mode registers the device id with the
            // builder. closeService removes it again.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE
                 && result == (int)MPosResultCode.MPOS_SUCCESS)
            {
                MPosConnectionBuilderImplementation.AddDevice(DeviceID);
            }

            MPosDebug.WriteLine("ScannerImplementation openService : END");

            return result;
        }

        /// <summary>
        /// Always returns MPOS_SUCCESS, even when nothing was open.
        /// </summary>
        public async Task<int> closeService(uint closeTimeout = 0)
        {
            MPosDebug.WriteLine("ScannerImplementation closeService : START");

            // Runs in hub mode even when the service was never opened.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);
            }

            IsOpen = false;
            // Clearing both events drops every subscriber, so callers must subscribe again before
            // a later open.
            statusUpdateEvent = null;
            dataEvent = null;

            if (this._MPosConnection != null)
            {
                this._MPosConnection.removeDataReadEvent(onDataReadEvent);
                this._MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                this._MPosConnection.removeConnectedEvent(onConnectedEvent);
                this._MPosConnection.removeDeviceListUpdateEvent(onDeviceListUpdateEvent);
                // The caller's closeTimeout, 0 by default, is passed through, unlike the fixed 3
                // used when an open fails.
                await this._MPosConnection.closeAsync(closeTimeout);
                this._MPosConnection = null;
            }

            MPosDebug.WriteLine("ScannerImplementation closeService : END");

            return (int)MPosResultCode.MPOS_SUCCESS;
        }

        public bool isOpen()
        {
            return IsOpen;
        }

        /// <summary>
        /// The int is cast without validation. It takes effect on the next openService, but
        /// onDataReadEvent and onConnectedEvent read CommandMode at once.
        /// </summary>
        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("ScannerImplementation selectCommandMode : START");
            MPosDebug.WriteLine("ScannerImplementation selectCommandMode : commandMode = " + commandMode);

            this.CommandMode = (MPosCommandMode)commandMode;

            MPosDebug.WriteLine("ScannerImplementation selectCommandMode : END");

            return (int)MPosResultCode.MPOS_SUCCESS;
        }

        public int selectInterface(int interfaceType, string address)
        {
            MPosDebug.WriteLine("ScannerImplementation selectInterface : START");
            MPosDebug.WriteLine("ScannerImplementation selectInterface : interfaceType = " + interfaceType + " address = " + address);

            // Accepts only values defined in MPosInterfaceType. An undefined number leaves
            // InterfaceType and _ConnectionString unchanged. The address itself is not checked,
            // and null is accepted.
            if (Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType))
            {
                this.InterfaceType = (MPosInterfaceType)interfaceType;
                _ConnectionString = address;

                MPosDebug.WriteLine("ScannerImplementation selectInterface : _ConnectionString = " + _ConnectionString);
                MPosDebug.WriteLine("ScannerImplementation selectInterface : END");
                return (int)MPosResultCode.MPOS_SUCCESS;
            }

            MPosDebug.WriteLine("ScannerImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER");
            MPosDebug.WriteLine("ScannerImplementation selectInterface : END");

            return (int)MPosResultCode.MPOS_FAIL_INVALID_PARAMETER;
        }

        /// <summary>
        /// Reports no support whatever transactionMode is given, and nothing is awaited.
        /// </summary>
        public async Task<int> setTransaction(int transactionMode)
        {
            return (int)MPosResultCode.MPOS_FAIL_NO_SUPPORT;
        }

        public async Task<int> directIO(Byte[] data)
        {
            int writtenBytes = 0;

            MPosDebug.WriteLine("ScannerImplementation directIO : START");

            // Both flags are checked because the connection is dropped when an open fails or the
            // service is closed.
            if (IsOpen == false || this._MPosConnection == null)
            {
                MPosDebug.WriteLine("ScannerImplementation directIO : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("ScannerImplementation directIO : END");
                return (int)MPosResultCode.MPOS_FAIL_NO_OPEN;
            }

            // With null data nothing is written and writtenBytes stays 0.
            if (data != null)
            {
                MPosDebug.WriteLine("ScannerImplementation directIO : data.Length = " + data.Length);

                // The same 3000 value is passed here as in onConnectedEvent.
                writtenBytes = await _MPosConnection.writeAsync(DeviceID, data, false, true, 3000);

                MPosDebug.WriteLine("ScannerImplementation directIO : written bytes = " + writtenBytes);
            }

            MPosDebug.WriteLine("ScannerImplementation directIO : END");

            // A return of 0 or less from writeAsync, or null data, gives MPOS_FAIL_WRITE. For
            // example, writing 4 bytes and getting back 4 gives MPOS_SUCCESS.
            if (writtenBytes <= 0)
            {
                return (int)MPosResultCode.MPOS_FAIL_WRITE;
            }

            return (int)MPosResultCode.MPOS_SUCCESS;
        }

        /// <summary>
        /// Receives raw bytes from onDataReadEvent; cleared by closeService.
        /// </summary>
        public event Action<byte[]> dataEvent;

        /// <summary>
        /// Receives connected or disconnected codes from the private handlers; cleared by
        /// closeService.
        /// </summary>
        public event Action<uint> statusUpdateEvent;

        /// <summary>
        /// Sends a read-mode command for this device, then reports MPOS_STATUS_CONNECTED. It runs
        /// after a successful open and whenever the connection raises its connected callback.
        /// </summary>
        private async void onConnectedEvent()
        {
            MPosDebug.WriteLine("ScannerImplementation onConnectedEvent");

            Byte[] writeData = null;

            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                // In hub mode the read-mode command targets this device id with automatic reading
                // enabled.
                writeData = MPosBgateCmdBuilder.getReadModeCmd((uint)DeviceID, BgateDeviceReadMode.AUTO_ENABLE);
            }
            else
            { 
                // The (byte) cast keeps only the low 8 bits, so the id is embedded only below 255.
                // Otherwise writeData stays null when it reaches writeAsync.
                if (DeviceID < 255)
                {
                    // A fixed five-byte command whose fourth byte is the device id. For example,
                    // DeviceID 3 puts 0x03 there.
                    writeData = new byte[] { 0x08, 0x7E, 0x52, (byte)DeviceID, 0x01 };
                }
            }

            await _MPosConnection.writeAsync(DeviceID, writeData, false, false, 3000);

            if (statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("ScannerImplementation onConnectedEvent : statusUpdateEvent is null");
            }

            MPosDebug.WriteLine("ScannerImplementation onConnectedEvent : fireStatusUpdateEvent");

            // Raised only after the write above has been awaited, so subscribers hear of the
            // connection after the read-mode command is sent.
            statusUpdateEvent?.Invoke((uint)MPosStatusUpdateEvent.MPOS_STATUS_CONNECTED);
        }

        /// <summary>
        /// Only reports the status. IsOpen and the connection are left as they are, so closeService
        /// is still needed to release them.
        /// </summary>
        private void onDisconnectedEvent()
        {
            MPosDebug.WriteLine("ScannerImplementation onDisconnectedEvent");

            if (statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("ScannerImplementation onDisconnectedEvent : statusUpdateEvent is null");
            }

            MPosDebug.WriteLine("ScannerImplementation onDisconnectedEvent : fireStatusUpdateEvent");

            statusUpdateEvent?.Invoke((uint)MPosStatusUpdateEvent.MPOS_STATUS_DISCONNECTED);
        }

        /// <summary>
        /// The deviceId argument comes from the connection. It is compared with DeviceID only in
        /// hub mode.
        /// </summary>
        private void onDataReadEvent(int deviceId, byte[] data)
        {
            MPosDebug.WriteLine("ScannerImplementation onDataReadEvent : deviceId = " + deviceId + ", DeviceID = " + DeviceID);

            // Null data is dropped before any filtering or notification.
            if (data == null)
            {
                return;
            }
            
            // In hub mode, data tagged with another device id is dropped. Other modes pass all
            // data through.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                if (deviceId != DeviceID) return;
            }

            if (dataEvent == null)
            {
                MPosDebug.WriteLine("ScannerImplementation onDataReadEvent : dataEvent is null");
            }

            dataEvent?.Invoke(data);
        }

        /// <summary>
        /// Only raises a status and never changes IsOpen. For example, with DeviceID 2, a list {1,
        /// 3} reports disconnected and {2, 5} reports connected.
        /// </summary>
        private void onDeviceListUpdateEvent(int[] devList)
        {
            if (!devList.Any(x => x == DeviceID))
            {
                // Attached device was detached.
                statusUpdateEvent?.Invoke((uint)MPosStatusUpdateEvent.MPOS_STATUS_DISCONNECTED);
                return;
            }

            // Detached device was attached.
            statusUpdateEvent?.Invoke((uint)MPosStatusUpdateEvent.MPOS_STATUS_CONNECTED);
        }
    }
}
