/*
 * Drives one HID peripheral through a connection object made by a shared builder. selectInterface
 * and selectCommandMode store the interface, address and mode, and openService later reads them to
 * build the connection, hook four connection callbacks and open it. closeService unhooks those
 * callbacks and closes the connection. While the device is open, directIO writes raw bytes,
 * onDataReadEvent passes incoming data to dataEvent, and connect, disconnect and device-list
 * changes become DEVICE_ON or DEVICE_OFF values on statusUpdateEvent. In BGATE mode the device
 * number is also added to and removed from the builder, and incoming data is filtered by device
 * number.
 */
using System;
using System.Linq;
using System.Threading.Tasks;


namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    using CyroviaMpXamarinSDK.Abstractions;

    class MPosControllerHIDImplementation : MPosControllerHID , MPosControllerDevices
    {
        public int DeviceID { get; private set; }
        public MPosDeviceType DeviceType { get; private set; }
        public bool IsOpen { get; private set; }
        public MPosCommandMode CommandMode { get; private set; }
        /// <summary>
        /// Stays null until openService builds a connection, and goes back to null after a failed
        /// open or in closeService, so code that uses it must check IsOpen or null first.
        /// </summary>
        public IMPosConnection _MPosConnection { get; private set; }
        public string _ConnectionString { get; private set; }
        /// <summary>
        /// Bluetooth stays the interface until selectInterface accepts another value.
        /// </summary>
        public MPosInterfaceType InterfaceType { get; private set; } = MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH;
        /// <summary>
        /// closeService sets both events to null, so subscribers must subscribe again after a
        /// reopen.
        /// </summary>
        public event Action<byte[]> dataEvent;
        public event Action<UInt32> statusUpdateEvent;

        /// <summary>
        /// Casts deviceType to the enum without a range check and only stores the values; no
        /// connection is made here.
        /// </summary>
        public MPosControllerHIDImplementation(int deviceType, int deviceId)
        {
            MPosDebug.WriteLine("HIDImplementation Constructor : START");
            DeviceID = deviceId;
            DeviceType = (MPosDeviceType)deviceType;
            MPosDebug.WriteLine("HIDImplementation Constructor : DeviceID = " + DeviceID);
            MPosDebug.WriteLine("HIDImplementation Constructor : DeviceType = " + DeviceType);
            MPosDebug.WriteLine("HIDImplementation Constructor : END");
        }

        /// <summary>
        /// Like the deviceId overload, returns MPOS_ALREADY_OPEN on an open object.
        /// </summary>
        public async Task<int> openService(UInt32 timeout = 5)
        {
            if (IsOpen == true)
            {
                MPosDebug.WriteLine("HIDImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("HIDImplementation openService : END");
                return MPosError.MPOS_ALREADY_OPEN;
            }
            // Passes the stored DeviceID, so a successful open keeps the number the constructor
            // set.
            return await openService(DeviceID, timeout);
        }
        /// <summary>
        /// The deviceId passed in replaces DeviceID only when the open succeeds; a failed open
        /// keeps the old number.
        /// </summary>
        public async Task<int> openService(int deviceId = 0, UInt32 timeout = 5)
        {
            MPosDebug.WriteLine("HIDImplementation openService : START");

            int ret = MPosError.MPOS_SUCCESS;

            MPosDebug.WriteLine("HIDImplementation openService : ConnectionString = " + _ConnectionString);
            MPosDebug.WriteLine("HIDImplementation openService : CommandMode = " + CommandMode.ToString());
            if (IsOpen == true)
            {
                MPosDebug.WriteLine("HIDImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("HIDImplementation openService : END");
                return MPosError.MPOS_ALREADY_OPEN;
            }
            // Build reads InterfaceType, _ConnectionString and CommandMode as they are now, so
            // selectInterface and selectCommandMode must be called before opening; a null result
            // returns 1006 with no handlers attached.
            _MPosConnection = MPosConnectionBuilderImplementation.Build(InterfaceType, _ConnectionString, (Int32)CommandMode);
            if (_MPosConnection == null)
            {
                MPosDebug.WriteLine("HIDImplementation openService : MPosConnectionBuilder.Current.Build failed.");
                MPosDebug.WriteLine("HIDImplementation openService : END");
                return 1006;
            }

            try
            {
                // The handlers are attached before openAsync runs, so callbacks the connection
                // raises while opening already reach this object.
                _MPosConnection.addDataReadEvent(onDataReadEvent);
                _MPosConnection.addDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.addConnectedEvent(onConnectedEvent);
                _MPosConnection.addDeviceListUpdateEvent(onDeviceListUpdateEvent);
                if (await _MPosConnection.openAsync(DeviceType, timeout))
                {
                    IsOpen = true;
                    // DeviceID is updated before onConnectedEvent is called, so the read-mode
                    // command below is built for the new number.
                    DeviceID = deviceId;
                    // onConnectedEvent is async void, so this call is not awaited: openService can
                    // return before its write finishes, and that write is outside this try.
                    onConnectedEvent();
                }
            }
            catch(Exception ex)
            {
                MPosDebug.WriteLine("HIDImplementation openService : ex.Message = " + ex.Message);
                IsOpen = false;
            }

            // Reached both when openAsync returns false and when it throws, so a half-opened
            // connection always loses its handlers and is closed and dropped before returning 1006.
            if( IsOpen == false )
            {
                _MPosConnection.removeDataReadEvent(onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(onConnectedEvent);
                _MPosConnection.removeDeviceListUpdateEvent(onDeviceListUpdateEvent);
                await _MPosConnection.closeAsync(3);
                _MPosConnection = null;
                ret = 1006;
            }else{
                ret = MPosError.MPOS_SUCCESS;
            }

            // Only hub-mode opens register the device number with the shared builder, which matches
            // the removal in closeService.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE && ret == MPosError.MPOS_SUCCESS)
            {
                MPosConnectionBuilderImplementation.AddDevice(DeviceID);
            }

            MPosDebug.WriteLine("HIDImplementation openService : END");
            return ret;
        }
        /// <summary>
        /// Always returns MPOS_SUCCESS and also runs when nothing is open: it still clears IsOpen
        /// and both events, and skips the teardown when there is no connection.
        /// </summary>
        public async Task<int> closeService(UInt32 closeTimeout = 0)
        {
            MPosDebug.WriteLine("HIDImplementation closeService : START");

            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);
            }

            IsOpen = false;
            statusUpdateEvent = null;
            dataEvent = null;

            if (_MPosConnection != null)
            {
                _MPosConnection.removeDataReadEvent(onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(onConnectedEvent);
                _MPosConnection.removeDeviceListUpdateEvent(onDeviceListUpdateEvent);

                // The handlers are removed before closeAsync, so callbacks raised while closing no
                // longer reach this object or its cleared events.
                await _MPosConnection.closeAsync(closeTimeout);
                _MPosConnection = null;
            }
            MPosDebug.WriteLine("HIDImplementation closeService : END");
            return MPosError.MPOS_SUCCESS;
        }
        public bool isOpen()
        {
            return IsOpen;
        }
        public int selectCommandMode(Int32 commandMode)
        {
            MPosDebug.WriteLine("HIDImplementation selectCommandMode : START");
            MPosDebug.WriteLine("HIDImplementation selectCommandMode : commandMode = " + commandMode);
            // The value is not checked against the enum and only takes effect at the next
            // openService, because Build reads it there.
            CommandMode = (MPosCommandMode)commandMode;
            MPosDebug.WriteLine("HIDImplementation selectCommandMode : END");
            return MPosError.MPOS_SUCCESS;
        }
        public int selectInterface(Int32 interfaceType, String address)
        {
            MPosDebug.WriteLine("HIDImplementation selectInterface : START");
            MPosDebug.WriteLine("HIDImplementation selectInterface : interfaceType = " + interfaceType + " address = " + address);
            // Only a value equal to a defined MPosInterfaceType member is accepted; any other
            // value returns MPOS_FAIL_INVALID_PARAMETER and keeps the previous interface and
            // address.
            if (Enum.GetValues(typeof(MPosInterfaceType)).Cast<Int32>().Any(x => x == interfaceType))
            {
                InterfaceType = (MPosInterfaceType)interfaceType;
                _ConnectionString = address;
                MPosDebug.WriteLine("HIDImplementation selectInterface : _ConnectionString = " + _ConnectionString);
                MPosDebug.WriteLine("HIDImplementation selectInterface : END");
                return MPosError.MPOS_SUCCESS;
            }
            MPosDebug.WriteLine("HIDImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER");
            MPosDebug.WriteLine("HIDImplementation selectInterface : END");
            return MPosError.MPOS_FAIL_INVALID_PARAMETER;
        }
        public async Task<int> setTransaction(Int32 transactionMode)
        {
            // Returns 1003 for every transactionMode and does not touch the connection.
            return 1003;
        }
        public async Task<int> directIO(byte[] data)
        {
            MPosDebug.WriteLine("HIDImplementation directIO : START");
            // Both checks are needed, because IsOpen can be true while the connection field is
            // cleared elsewhere, and the reverse.
            if (IsOpen == false || _MPosConnection == null)
            {
                MPosDebug.WriteLine("HIDImplementation directIO : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("HIDImplementation directIO : END");
                return MPosError.MPOS_FAIL_NO_OPEN;
            }

            Int32 writtenBytes = 0;
            // Null data skips the write and leaves writtenBytes at 0, so the method returns 1000
            // without sending anything.
            if (data != null)
            {
                MPosDebug.WriteLine("HIDImplementation directIO : data.Length = " + data.Length);
                // Uses the same 3000 timeout as the read-mode write in onConnectedEvent.
                writtenBytes = await _MPosConnection.writeAsync(DeviceID, data, false, true, 3000);
                MPosDebug.WriteLine("HIDImplementation directIO : written bytes = " + writtenBytes);
            }

            MPosDebug.WriteLine("HIDImplementation directIO : END");
            // A count of zero or less maps to 1000; any positive count counts as success, even if
            // it is shorter than data.Length.
            if (writtenBytes <= 0)
            {
                return 1000;
            }
            return MPosError.MPOS_SUCCESS;
        }
        /// <summary>
        /// Runs from the direct call in openService and again whenever the connection raises its
        /// connected callback. It sends a command chosen by mode and then reports DEVICE_ON.
        /// </summary>
        private async void onConnectedEvent()
        {
            MPosDebug.WriteLine("HIDImplementation onConnectedEvent");
            byte[] cmd = null;
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE )
            {
                // In hub mode the peripheral sits behind a shared gateway, so auto read mode
                // is requested per device number rather than with a fixed command.
                cmd = MPosBgateCmdBuilder.getReadModeCmd((uint)DeviceID, BgateDeviceReadMode.AUTO_ENABLE);
            }
            else if (DeviceID < 255)
            {
                // The fourth byte is the device number, so DeviceID 3 gives 08 7E 52 03 01; the
                // check against 255 keeps the number inside one byte.
                cmd = new Byte[5] { 0x08, 0x7e, 0x52, (byte)DeviceID, 0x01 };
            }

            // When the mode is not BGATE and DeviceID is 255 or more, neither branch runs and cmd
            // is still null here.
            await _MPosConnection.writeAsync(DeviceID, cmd, false, false, 3000);
            if (statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("HIDImplementation onConnectedEvent : statusUpdateEvent is null");
            }
            MPosDebug.WriteLine("HIDImplementation onConnectedEvent : fireStatusUpdateEvent");
            // If no one is subscribed, the status is only logged and nothing is raised.
            statusUpdateEvent?.Invoke((uint)MPosDevCapStatus.MPOS_DEVCAPSTATUS_DEVICE_ON);
        }

        /// <summary>
        /// Reports DEVICE_OFF but leaves IsOpen and the connection as they are, so callers must
        /// call closeService themselves to reset state.
        /// </summary>
        private void onDisconnectedEvent()
        {
            MPosDebug.WriteLine("HIDImplementation onDisconnectedEvent");
            if (statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("HIDImplementation onDisconnectedEvent : statusUpdateEvent is null");
            }
            MPosDebug.WriteLine("HIDImplementation onDisconnectedEvent : fireStatusUpdateEvent");
            statusUpdateEvent?.Invoke((uint)MPosDevCapStatus.MPOS_DEVCAPSTATUS_DEVICE_OFF);
        }
        private void onDataReadEvent(int deviceId, byte[] data)
        {
            MPosDebug.WriteLine("HIDImplementation onDataReadEvent : deviceId = " + deviceId + ", DeviceID = " + DeviceID);
            // Null payloads are dropped before the mode filter, so subscribers never get null.
            if (data == null)
            {
                return;
            }
            // The gateway sends data for every registered device, so in hub mode only data for
            // this DeviceID is passed on; other modes forward everything.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE && deviceId != DeviceID)
            {
                return;
            }
            if (dataEvent == null)
            {
                MPosDebug.WriteLine("HIDImplementation onDataReadEvent : dataEvent is null");
            }
            // The array from the connection is passed through as is, with no copy.
            dataEvent?.Invoke(data);
        }
        /// <summary>
        /// Turns each device-list update into one status value: with DeviceID 4, the list {1, 4}
        /// raises DEVICE_ON and {1, 2} raises DEVICE_OFF. A null list makes Any throw
        /// ArgumentNullException.
        /// </summary>
        private void onDeviceListUpdateEvent(int[] devList)
        {
            if (!devList.Any(x => x == DeviceID))  // check if this object's DeviceID is in the new device list
            {
                statusUpdateEvent?.Invoke((uint)MPosDevCapStatus.MPOS_DEVCAPSTATUS_DEVICE_OFF);
            }
            else
            {
                statusUpdateEvent?.Invoke((uint)MPosDevCapStatus.MPOS_DEVCAPSTATUS_DEVICE_ON);
            }
        }
    }
}
