using System;
using System.Linq;
using System.Threading.Tasks;

using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;
using System.Runtime.InteropServices.WindowsRuntime;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    /// <summary>
    /// Implementation for MPosControllerUSBSerial
    /// </summary>
    internal class MPosControllerUSBSerialImplementation : MPosControllerUSBSerial, MPosControllerDevices
    {
        public int DeviceID { get; private set; }
        public MPosDeviceType DeviceType { get; private set; }
        public bool IsOpen { get; private set; }
        public MPosCommandMode CommandMode { get; private set; }
        public IMPosConnection _MPosConnection { get; private set; }
        public string _ConnectionString { get; private set; }
        /// <summary>
        /// Bluetooth is the interface used until selectInterface is called.
        /// </summary>
        public MPosInterfaceType InterfaceType { get; private set; } = MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH;

        public MPosControllerUSBSerialImplementation(int deviceType, int deviceId)
        {
            MPosDebug.WriteLine("USBSerialImplementation Constructor : START");
            this.DeviceID = deviceId;
            this.DeviceType = (MPosDeviceType)deviceType;
            MPosDebug.WriteLine("USBSerialImplementation Constructor : DeviceID = " + DeviceID);
            MPosDebug.WriteLine("USBSerialImplementation Constructor : DeviceType = " + DeviceType);
            MPosDebug.WriteLine("USBSerialImplementation Constructor : END");
        }

        /// <summary>
        /// Opens an MPosController with the current device ID.
        /// </summary>
        /// <param name="timeout">Specifies the time-out for opening the connection.</param>
        /// <returns>TResult_OK(0) in success, or one of the error codes.</returns>
        public async Task<int> openService(uint timeout = 5)
        {
            // Returns 1 without touching the connection when already open, as the overload that
            // takes a device ID does.
            if (IsOpen)
            {
                MPosDebug.WriteLine("USBSerialImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("USBSerialImplementation openService : END");

                return 1;
            }

            return await openService(DeviceID, timeout);
        }
        
        /// <summary>
        /// Opens an MPosController by device ID.
        /// </summary>
        /// <param name="deviceId">Specifies the detected device ID.</param>
        /// <param name="timeout">Specifies the time-out for opening the connection.</param>
        /// <returns>TResult_OK(0) in success, or one of the error codes.</returns>
        public async Task<int> openService(int deviceId = 0, uint timeout = 5)
        {
            int ret = 0;
            MPosDebug.WriteLine("USBSerialImplementation openService : START");
            MPosDebug.WriteLine("USBSerialImplementation openService : ConnectionString = " + _ConnectionString);
            MPosDebug.WriteLine("USBSerialImplementation openService : CommandMode = " + CommandMode);
            if (IsOpen)
            {
                MPosDebug.WriteLine("USBSerialImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("USBSerialImplementation openService : END");

                return 1;
            }
            // The connection is rebuilt on every open from the interface, address and command mode
            // chosen earlier, so selectInterface and selectCommandMode must be called before
            // opening.
            _MPosConnection = MPosConnectionBuilderImplementation.Build(InterfaceType, _ConnectionString, (int)CommandMode);
            if (_MPosConnection == null)
            {
                MPosDebug.WriteLine("USBSerialImplementation openService : MPosConnectionBuilder.Current.Build failed.");
                MPosDebug.WriteLine("USBSerialImplementation openService : END");
                return 1006;
            }
            try
            {
                _MPosConnection.addDataReadEvent(onDataReadEvent);
                _MPosConnection.addDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.addConnectedEvent(onConnectedEvent);
                _MPosConnection.addDeviceListUpdateEvent(onDeviceListUpdateEvent);
                bool isOpenSuccessful = await _MPosConnection.openAsync(DeviceType, timeout);
                if (isOpenSuccessful)
                {
                    IsOpen = true;
                    // DeviceID changes only after a successful open, so a failed open keeps the
                    // previous ID.
                    DeviceID = deviceId;
                    // The handler registered above is also called directly here, so the read-mode
                    // command is sent and status 0 is reported as soon as the open succeeds.
                    onConnectedEvent();
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("USBSerialImplementation openService : ex.Message = " + ex.Message);
                IsOpen = false;
            }
            if (!IsOpen)
            {
                // On failure the handlers are detached and the half-built connection is closed
                // with a 3 second timeout and dropped, so the next open starts from a new one.
                _MPosConnection.removeDataReadEvent(onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(onConnectedEvent);
                _MPosConnection.removeDeviceListUpdateEvent(onDeviceListUpdateEvent);
                _ = await _MPosConnection.closeAsync(3);
                _MPosConnection = null;
                ret = 1006;
            }
            else
            {
                ret = 0;
            }
            // The device is registered with the builder only in hub mode and only
            // after a successful open.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE && ret == 0)
            {
                MPosConnectionBuilderImplementation.AddDevice(DeviceID);
            }
            MPosDebug.WriteLine("USBSerialImplementation openService : END");
            return ret;
        }
        
        /// <summary>
        /// Closes opened device.
        /// </summary>
        /// <returns>TResult_OK(0) in success, or one of the error codes.</returns>
        public async Task<int> closeService(uint closeTimeout = 0)
        {
            MPosDebug.WriteLine("USBSerialImplementation closeService : START");
            // This removal pairs with the registration in openService. Both depend on CommandMode
            // at the time of each call.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);
            }
            IsOpen = false;
            // All subscribers are dropped, so the app gets no status or data after closing and
            // must subscribe again after reopening.
            statusUpdateEvent = null;
            dataEvent = null;
            // The connection is null when the service was never opened or the open failed. Close
            // then only resets state and still returns 0.
            if (_MPosConnection != null)
            {
                _MPosConnection.removeDataReadEvent(onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(onConnectedEvent);
                _MPosConnection.removeDeviceListUpdateEvent(onDeviceListUpdateEvent);
                await _MPosConnection.closeAsync(closeTimeout);
                _MPosConnection = null;
            }
            MPosDebug.WriteLine("USBSerialImplementation closeService : END");
            return 0;
        }

        /// <summary>
        /// Get a flag indicating whether the device is opened.
        /// </summary>
        /// <returns>TRUE if the device is opened, or FALSE if not opened</returns>
        public bool isOpen()
        {
            return IsOpen;
        }

        /// <summary>
        /// Select command mode.
        /// </summary>
        /// <param name="commandMode">Specifies command mode. Applicable value is shown as below.
        /// MPOS_COMMAND_LEGACY	Communicates by legacy mode
        /// MPOS_COMMAND_BY_NO	Communicates by device number</param>
        /// <returns>TResult_OK(0) in success, or one of the error codes.</returns>
        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("USBSerialImplementation selectCommandMode : START");
            MPosDebug.WriteLine("USBSerialImplementation selectCommandMode : commandMode = " + commandMode);
            // The mode is not checked against the enum, and it is read at open, close, connect and
            // data time.
            CommandMode = (MPosCommandMode)commandMode;
            MPosDebug.WriteLine("USBSerialImplementation selectCommandMode : END");
            return 0;
        }

        /// <summary>
        /// Select interface and connection string.
        /// </summary>
        /// <param name="interfaceType">Specifies interface type.</param>
        /// <param name="address">In case of a serial port, please specify the full path of target port(e.g. "COM3"). 
        /// In case of Bluetooth, please specify the device address(e.g. "00:11:22:33:44:55")</param>
        /// <returns>TResult_OK(0) in success, or one of the error codes.</returns>
        public int selectInterface(int interfaceType, string address)
        {
            MPosDebug.WriteLine("USBSerialImplementation selectInterface : START");
            MPosDebug.WriteLine("USBSerialImplementation selectInterface : interfaceType = " + interfaceType + " address = " + address);
            // Only values defined in MPosInterfaceType are accepted. Any other value returns 1004
            // and keeps the previous interface and address.
            if (Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType))
            {
                InterfaceType = (MPosInterfaceType)interfaceType;
                _ConnectionString = address;
                MPosDebug.WriteLine("USBSerialImplementation selectInterface : _ConnectionString = " + _ConnectionString);
                MPosDebug.WriteLine("USBSerialImplementation selectInterface : END");
                return 0;
            }
            else
            {
                MPosDebug.WriteLine("USBSerialImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("USBSerialImplementation selectInterface : END");

                return 1004;
            }
        }


        /// <summary>
        /// Sets the transaction mode.
        /// </summary>
        /// <param name="transactionMode">Transaction mode.</param>
        public async Task<int> setTransaction(int transactionMode)
        {
            return 1003;
        }

        /// <summary>
        /// Sends designated data to printer. 
        /// </summary>
        /// <param name="data">byte array for sending to a device.</param>
        /// <returns> TResult_OK(0) in success, or one of the error codes.</returns>
        public async Task<int> directIO(byte[] data)
        {
            MPosDebug.WriteLine("USBSerialImplementation directIO : START");
            // Writing needs both the open flag and a live connection. Otherwise it returns 1002.
            if (!IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine("USBSerialImplementation directIO : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("USBSerialImplementation directIO : END");

                return 1002;
            }

            int ret = 0;
            // A null array sends nothing, so ret stays 0 and the call returns 1000.
            if (data != null)
            {
                MPosDebug.WriteLine("USBSerialImplementation directIO : data.Length = " + data.Length);
                ret = await _MPosConnection.writeAsync(DeviceID, data, false, true, 3000);
                MPosDebug.WriteLine("USBSerialImplementation directIO : written bytes = " + ret);
            }
            MPosDebug.WriteLine("USBSerialImplementation directIO : END");
            // writeAsync returns the number of bytes written. Zero or a negative count becomes
            // 1000, and any positive count becomes 0.
            if (ret <= 0)
            {
                return 1000;
            }
            return 0;
        }


        /// <summary>
        /// dataEvent is fired when receiving bytes from printer 
        /// </summary>
        public event Action<byte[]> dataEvent;

        /// <summary>
        /// statusUpdateEvent is fired when the connection status of the printer changes.
        /// </summary>
        public event Action<uint> statusUpdateEvent;

        /// <summary>
        /// Because this is async void, an exception from the write is not seen by openService or
        /// the connection that raised the event.
        /// </summary>
        private async void onConnectedEvent()
        {
            MPosDebug.WriteLine("USBSerialImplementation onConnectedEvent");

            byte[] arCmd = null;
            // In hub mode the command comes from the command builder for this device ID. In
            // direct mode it is built inline.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                arCmd = MPosBgateCmdBuilder.getReadModeCmd((uint)DeviceID, BgateDeviceReadMode.AUTO_ENABLE);
            }
            else if (DeviceID < 255)
            {
                // The direct-mode command carries the device ID in a single byte, so this branch is
                // taken only for IDs below 255.
                arCmd = new byte[5] { 0x08, 0x7E, 0x52, (byte)DeviceID, 0x01 };
            }
            _ = await _MPosConnection.writeAsync(DeviceID, arCmd, false, false, 3000);
            if (statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("USBSerialImplementation onConnectedEvent : statusUpdateEvent is null");
            }

            MPosDebug.WriteLine("USBSerialImplementation onConnectedEvent : fireStatusUpdateEvent");
            if (statusUpdateEvent != null)
            {
                // Status 0 reports the device as online. The disconnect handler reports 8 for
                // offline.
                statusUpdateEvent(0u);
            }
        }

        private void onDisconnectedEvent()
        {
            MPosDebug.WriteLine("USBSerialImplementation onDisconnectedEvent");
            if (statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("USBSerialImplementation onDisconnectedEvent : statusUpdateEvent is null");
            }

            MPosDebug.WriteLine("USBSerialImplementation onDisconnectedEvent : fireStatusUpdateEvent");
            if (statusUpdateEvent != null)
            {
                statusUpdateEvent(8u);
            }
        }


        private void onDataReadEvent(int deviceId, byte[] data)
        {
            MPosDebug.WriteLine("USBSerialImplementation onDataReadEvent : deviceId = " + deviceId + ", DeviceID = " + DeviceID);
            if (data == null)
            {
                return;
            }
            // In hub mode, data tagged with another device's ID is dropped. Direct mode
            // forwards everything received.
            if(CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE && deviceId != DeviceID)
            {
                return;
            }

            if(dataEvent == null)
            {
                MPosDebug.WriteLine("USBSerialImplementation onDataReadEvent : dataEvent is null");
            }
            if (dataEvent != null)
            {
                dataEvent(data);
            }
        }

        private void onDeviceListUpdateEvent(int[] devList)
        {
            // Status 8 is raised when this device's ID is missing from the updated list and 0 when
            // it is present, using the same codes as the disconnect and connect handlers.
            if(!devList.Any(x => x == DeviceID))
            {
                if (statusUpdateEvent != null)
                {
                    statusUpdateEvent(8u);
                }
            }
            else
            {
                if (statusUpdateEvent != null)
                {
                    statusUpdateEvent(0u);
                }
            }
        }
    }
}
