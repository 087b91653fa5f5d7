/*
 * Wraps a scale device reached through an IMPosConnection that MPosConnectionBuilderImplementation
 * builds. Callers set the interface, connection string and command mode with selectInterface and
 * selectCommandMode. openService then builds the connection, attaches four handlers and opens it,
 * and closeService detaches them and drops the connection. While the service is open, bytes from
 * the connection go to dataEvent subscribers. Connect, disconnect and device-list changes become
 * statusUpdateEvent values. In BGATE command mode the device ID is registered with the builder on
 * open, removed on close, and used to filter incoming data.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;


namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    class MPosControllerScaleImplementation : MPosControllerScale, MPosControllerDevices
    {
        public int DeviceID { get; private set; }
        public MPosDeviceType DeviceType { get; private set; }
        public bool IsOpen { get; private set; }
        public MPosCommandMode CommandMode { get; private set; }
        /// <summary>
        /// Set only between a successful openService and closeService; a failed open closes it and
        /// sets it back to null.
        /// </summary>
        public IMPosConnection _MPosConnection { get; private set; }
        /// <summary>
        /// Written only by selectInterface and passed unchanged to the builder, so selectInterface
        /// must run before openService.
        /// </summary>
        public string _ConnectionString { get; private set; }
        /// <summary>
        /// Stays Bluetooth unless selectInterface accepts another value.
        /// </summary>
        public MPosInterfaceType InterfaceType { get; private set; } = MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH;

        /// <summary>
        /// closeService sets this to null, so subscribers must attach again after a reopen.
        /// </summary>
        public event Action<byte[]> dataEvent;
        /// <summary>
        /// Carries MPosEventStatus values cast to uint.
        /// </summary>
        public event Action<uint> statusUpdateEvent;

        /// <summary>
        /// deviceType is cast to MPosDeviceType with no range check; the deviceId set here is what
        /// the openService overload without an ID reuses.
        /// </summary>
        public MPosControllerScaleImplementation(int deviceType, int deviceId)
        {
            MPosDebug.WriteLine("ScaleImplementation Constructor : START");
            DeviceID = deviceId;
            DeviceType = (MPosDeviceType)deviceType;
            MPosDebug.WriteLine("ScaleImplementation Constructor : DeviceID = " + DeviceID);
            MPosDebug.WriteLine("ScaleImplementation Constructor : DeviceType = " + DeviceType);
            MPosDebug.WriteLine("ScaleImplementation Constructor : END");
        }
        public async Task<int> openService(uint timeout = 5)
        {
            if (IsOpen == true)
            {
                MPosDebug.WriteLine("ScaleImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("ScaleImplementation openService : END");
                return (int)(MPosErrorCode.MPOS_ALREADY_OPEN);
            }
            // The overload without an ID reuses the current DeviceID; both overloads refuse a
            // second open.
            return await openService(DeviceID, timeout);
        }
        public async Task<int> openService(int deviceId = 0, uint timeout = 5)
        {
            int result = (int)MPosErrorCode.MPOS_RESULT_SUCCESS;
            MPosDebug.WriteLine("ScaleImplementation openService : START");
            MPosDebug.WriteLine("ScaleImplementation openService : ConnectionString = " + _ConnectionString);
            MPosDebug.WriteLine("ScaleImplementation openService : CommandMode = " + CommandMode.ToString());
            if (IsOpen == true)
            {
                MPosDebug.WriteLine("ScaleImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("ScaleImplementation openService : END");
                return (int)(MPosErrorCode.MPOS_ALREADY_OPEN);
            }

            // The builder gets the interface type, the connection string and the command mode as
            // an int; a null result returns MPOS_FAIL_OPEN_ERROR before any handler is attached.
            _MPosConnection = MPosConnectionBuilderImplementation.Build(InterfaceType, _ConnectionString, ((int)CommandMode));
            if (_MPosConnection == null)
            {
                MPosDebug.WriteLine("ScaleImplementation openService : MPosConnectionBuilder.Current.Build failed.");
                MPosDebug.WriteLine("ScaleImplementation openService : END");
                return ((int)MPosErrorCode.MPOS_FAIL_OPEN_ERROR);
            }

            try
            {
                // Handlers are attached before openAsync, so events raised while opening already
                // reach them.
                _MPosConnection.addDataReadEvent(onDataReadEvent);
                _MPosConnection.addDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.addConnectedEvent(onConnectedEvent);
                _MPosConnection.addDeviceListUpdateEvent(onDeviceListUpdateEvent);
                if (await _MPosConnection.openAsync(DeviceType, timeout) == true)
                {
                    IsOpen = true;
                    // DeviceID is updated before onConnectedEvent runs, so its read-mode command
                    // targets the newly opened ID.
                    DeviceID = deviceId;
                    // onConnectedEvent is async void, so openService does not wait for its write
                    // or its CONNECTED event to finish.
                    onConnectedEvent();
                }
            }
            catch (Exception ex)
            {
                // An exception from attaching or opening is logged and treated as a failed open,
                // not rethrown.
                MPosDebug.WriteLine("ScaleImplementation openService : ex.Message = " + ex.Message);
                IsOpen = false;
            }
            // Covers both a false from openAsync and an exception: handlers are detached and the
            // connection is closed with timeout 3, so no half-open connection stays referenced.
            if (IsOpen == false)
            {
                _MPosConnection.removeDataReadEvent(onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(onConnectedEvent);
                _MPosConnection.removeDeviceListUpdateEvent(onDeviceListUpdateEvent);
                await _MPosConnection.closeAsync(3);
                _MPosConnection = null;
                result = (int)MPosErrorCode.MPOS_FAIL_OPEN_ERROR;
            }

            // Only a successful BGATE open registers DeviceID with the builder; closeService
            // removes it again.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE && result == (int)MPosErrorCode.MPOS_RESULT_SUCCESS)
            {
                MPosConnectionBuilderImplementation.AddDevice(DeviceID);
            }

            MPosDebug.WriteLine("ScaleImplementation openService : END");
            return result;
        }
        /// <summary>
        /// Returns success even when nothing was open; closeTimeout is passed straight to
        /// closeAsync.
        /// </summary>
        public async Task<int> closeService(uint closeTimeout = 0)
        {
            MPosDebug.WriteLine("ScaleImplementation closeService : START");
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                // Runs whenever the mode is BGATE, whether or not an open had succeeded.
                MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);
            }
            IsOpen = false;

            // Dropping all subscribers here means no status event is raised for this close itself.
            statusUpdateEvent = null;

            dataEvent = null;

            if (_MPosConnection != null)
            {
                _MPosConnection.removeDataReadEvent(onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(onConnectedEvent);
                _MPosConnection.removeDeviceListUpdateEvent(onDeviceListUpdateEvent);
                await _MPosConnection.closeAsync(closeTimeout);
                _MPosConnection = null;
            }
            MPosDebug.WriteLine("ScaleImplementation closeService : END");
            return (int)MPosErrorCode.MPOS_RESULT_SUCCESS;
        }
        public bool isOpen() => IsOpen;
        // @param[in] commandMode  MPosCommandMode.
        // @retval  MPOS_RESULT_SUCCESS success. other: fail. 
        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("ScaleImplementation selectCommandMode : START");
            MPosDebug.WriteLine("ScaleImplementation selectCommandMode : commandMode = " + commandMode);
            // Any int is cast without validation. The mode takes effect on the next openService
            // and in the handlers, which read CommandMode each time they run.
            CommandMode = (MPosCommandMode)commandMode;
            MPosDebug.WriteLine("ScaleImplementation selectCommandMode : END");
            return ((int)MPosErrorCode.MPOS_RESULT_SUCCESS);
        }

        // @param[in] interfaceType  MPosInterfaceType.
        // @param[in] address        connection string.
        // @retval  MPOS_RESULT_SUCCESS success. other: fail.   
        public int selectInterface(int interfaceType, string address)
        {
            MPosDebug.WriteLine("ScaleImplementation selectInterface : START");
            MPosDebug.WriteLine("ScaleImplementation selectInterface : interfaceType = " + interfaceType + " address = " + address);
            // Accepts interfaceType only if it equals a defined MPosInterfaceType value; an
            // undefined number leaves InterfaceType and _ConnectionString unchanged and returns
            // MPOS_FAIL_INVALID_PARAMETER.
            if ((Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType)) == true)
            {
                InterfaceType = (MPosInterfaceType)interfaceType;
                _ConnectionString = address;
                MPosDebug.WriteLine("ScaleImplementation selectInterface : _ConnectionString = " + _ConnectionString);
                MPosDebug.WriteLine("ScaleImplementation selectInterface : END");
                return ((int)MPosErrorCode.MPOS_RESULT_SUCCESS);
            }
            MPosDebug.WriteLine("ScaleImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER");
            MPosDebug.WriteLine("ScaleImplementation selectInterface : END");
            return ((int)MPosErrorCode.MPOS_FAIL_INVALID_PARAMETER);
        }

        // @param [in] transactionMode mPOSTransactionMode. 
        // @retval     MPOS_RESULT_SUCCESS success. other:fail. 
        public async Task<int> setTransaction(int transactionMode)
        {
            // 現状、Scaleではアドオンは未サポート
            return ((int)MPosErrorCode.MPOS_FAIL_NOT_SUPPORTED);
        }
        // @retval     MPOS_RESULT_SUCCESS success. other:fail. 
        public async Task<int> directIO(byte[] data)
        {
            MPosDebug.WriteLine("ScaleImplementation directIO : START");
            // Both checks are needed: IsOpen false or no connection object means the service was
            // never opened or has been closed.
            if ((IsOpen == false) || (_MPosConnection == null))
            {
                MPosDebug.WriteLine("ScaleImplementation directIO : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("ScaleImplementation directIO : END");
                return ((int)MPosErrorCode.MPOS_FAIL_NO_OPEN);
            }
            int writtenLength = 0;
            // A null array skips the write and leaves writtenLength at 0, so the call returns
            // MPOS_FAIL_COMM_ERROR.
            if (data != null)
            {
                MPosDebug.WriteLine("ScaleImplementation directIO : data.Length = " + data.Length);
                writtenLength = await _MPosConnection.writeAsync(DeviceID, data, false, true, 3000);
                MPosDebug.WriteLine("ScaleImplementation directIO : written bytes = " + writtenLength);
            }
            MPosDebug.WriteLine("ScaleImplementation directIO : END");
            // Any count of zero or less maps to MPOS_FAIL_COMM_ERROR; the byte count itself is not
            // returned to the caller.
            if (writtenLength <= 0)
            {
                return ((int)MPosErrorCode.MPOS_FAIL_COMM_ERROR);
            }
            return ((int)MPosErrorCode.MPOS_RESULT_SUCCESS);
        }

        /// <summary>
        /// Runs on the connection's connected event and directly from openService. It sends a
        /// read-mode command for DeviceID, then reports CONNECTED to subscribers.
        /// </summary>
        async void onConnectedEvent()
        {
            MPosDebug.WriteLine("ScaleImplementation onConnectedEvent");
            byte[] data = null;
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                // In BGATE mode MPosBgateCmdBuilder builds the command, with AUTO_ENABLE for this
                // device.
                data = MPosBgateCmdBuilder.getReadModeCmd(((uint)DeviceID), BgateDeviceReadMode.AUTO_ENABLE);
            }
            else if (DeviceID < 255)
            {
                // Otherwise a fixed five-byte command with DeviceID as its fourth byte; the < 255
                // test keeps larger IDs from being truncated by the byte cast.
                data = new byte[] { 0x08, 0x7E, 0x52, (byte)DeviceID, 0x01 };
            }

            await _MPosConnection.writeAsync(DeviceID, data, false, false, 3000);

            if (statusUpdateEvent is null == true)
            {
                MPosDebug.WriteLine("ScaleImplementation onConnectedEvent : statusUpdateEvent is null");
            }
            MPosDebug.WriteLine("ScaleImplementation onConnectedEvent : fireStatusUpdateEvent");
            statusUpdateEvent?.Invoke((uint)MPosEventStatus.CONNECTED);
        }
        /// <summary>
        /// Only reports DISCONNECTED; IsOpen and _MPosConnection are left as they are until
        /// closeService.
        /// </summary>
        void onDisconnectedEvent()
        {
            MPosDebug.WriteLine("ScaleImplementation onDisconnectedEvent");
            if (statusUpdateEvent is null == true)
            {
                MPosDebug.WriteLine("ScaleImplementation onDisconnectedEvent : statusUpdateEvent is null");
            }
            MPosDebug.WriteLine("ScaleImplementation onDisconnectedEvent : fireStatusUpdateEvent");
            statusUpdateEvent?.Invoke((uint)MPosEventStatus.DISCONNECTED);
        }
        /// <summary>
        /// Null data is dropped. In BGATE mode data from another device is also dropped; for
        /// example, with DeviceID 2 a packet from device 5 is ignored. Other modes forward every
        /// packet.
        /// </summary>
        void onDataReadEvent(int deviceId, byte[] data)
        {
            MPosDebug.WriteLine("ScaleImplementation onDataReadEvent : deviceId = " + deviceId + ", DeviceID = " + DeviceID);
            if (data == null)
            {
                return;
            }
            if ((CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE) && (deviceId != DeviceID))
            {
                return;
            }
            if (dataEvent is null == true)
            {
                MPosDebug.WriteLine("ScaleImplementation onDataReadEvent : dataEvent is null");
            }
            dataEvent?.Invoke(data);

        }
        /// <summary>
        /// Maps the connection's device list to a status. With DeviceID 3, the list {1, 3} raises
        /// CONNECTED and {1, 2} raises DISCONNECTED. An event fires on every update, even when the
        /// status is unchanged.
        /// </summary>
        void onDeviceListUpdateEvent(int[] devList)
        {
            // If the current device ID is not in devList
            if ((devList.Any(x => x == DeviceID) == false))
            {
                statusUpdateEvent?.Invoke((uint)MPosEventStatus.DISCONNECTED);
            }
            else
            {
                // if this.devID is included in devList
                statusUpdateEvent?.Invoke((uint)MPosEventStatus.CONNECTED);
            }
        }
    }
}
