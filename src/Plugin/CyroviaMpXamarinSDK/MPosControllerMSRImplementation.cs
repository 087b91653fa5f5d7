/*
 * Wraps one device reached over a connection from MPosConnectionBuilderImplementation. It passes
 * each incoming data block to dataEvent and reports connect, disconnect and device-list changes
 * through statusUpdateEvent. selectInterface and selectCommandMode store the interface, connection
 * string and command mode, and openService reads them when it builds the connection, so they must
 * be called before opening. openService attaches the four handlers and, on success, sends a
 * read-mode command and raises CONNECTED. closeService detaches the handlers, clears both events
 * and drops the connection. In hub mode the builder's device list holds this DeviceID while the
 * device is open, and incoming data is filtered by device id.
 */
namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices.WindowsRuntime;
    using System.Threading.Tasks;
    using global::WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

    /// <summary>
    /// A new instance starts closed, with the command mode at the enum's default value, the
    /// Bluetooth interface and a null connection string until selectInterface is called.
    /// </summary>
    internal class MPosControllerMSRImplementation : MPosControllerMSR, MPosControllerDevices
    {
        public int DeviceID { get; private set; }
        public MPosDeviceType DeviceType { get; private set; }
        public bool IsOpen { get; private set; }
        public MPosCommandMode CommandMode { get; private set; }
        public MPosInterfaceType InterfaceType { get; private set; } = MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH;
        /// <summary>
        /// Holds a connection only from a successful build until closeService or a failed open sets
        /// it back to null.
        /// </summary>
        public IMPosConnection _MPosConnection { get; private set; }
        public string _ConnectionString { get; private set; }

        public MPosControllerMSRImplementation(int deviceType, int deviceId)
        {
            MPosDebug.WriteLine("MSRImplementation Constructor : START");
            DeviceID = deviceId;
            // The int is cast straight to MPosDeviceType, and openAsync later receives that value.
            DeviceType = (MPosDeviceType)deviceType;
            MPosDebug.WriteLine("MSRImplementation Constructor : DeviceID = " + DeviceID);
            MPosDebug.WriteLine("MSRImplementation Constructor : DeviceType = " + DeviceType);
            MPosDebug.WriteLine("MSRImplementation Constructor : END");
        }

        /// <summary>
        /// Reopens with the stored DeviceID, which starts as the constructor's deviceId. If the
        /// device is already open it returns 1 and skips the START log.
        /// </summary>
        public async Task<int> openService(UInt32 timeout = 5)
        {
            if (this.IsOpen)
            {
                MPosDebug.WriteLine("MSRImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("MSRImplementation openService : END");
                return 1;
            }

            // On success the other overload stores the same DeviceID again.
            return await this.openService(this.DeviceID, timeout);
        }

        /// <summary>
        /// Returns 1 if the device is already open, 1006 if the build yields null or the open fails
        /// or throws, and MPOS_SUCCESS otherwise. The deviceId argument replaces DeviceID only
        /// after a successful open.
        /// </summary>
        public async Task<int> openService(int deviceId = 0, UInt32 timeout = 5)
        {
            MPosDebug.WriteLine("MSRImplementation openService : START");
            MPosDebug.WriteLine("MSRImplementation openService : ConnectionString = " + this._ConnectionString);
            MPosDebug.WriteLine("MSRImplementation openService : CommandMode = " + this.CommandMode);

            if (this.IsOpen)
            {
                MPosDebug.WriteLine("MSRImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("MSRImplementation openService : END");
                return 1;
            }

            this._MPosConnection = MPosConnectionBuilderImplementation.Build(this.InterfaceType, this._ConnectionString, (int)this.CommandMode);
            if (this._MPosConnection == null)
            {
                MPosDebug.WriteLine("MSRImplementation openService : MPosConnectionBuilder.Current.Build failed.");
                MPosDebug.WriteLine("MSRImplementation openService : END");
                return 1006;
            }

            try
            {
                // The handlers are attached before openAsync, so events the connection raises
                // while opening already reach this object.
                this._MPosConnection.addDataReadEvent(this.onDataReadEvent);
                this._MPosConnection.addDisconnectedEvent(this.onDisconnectedEvent);
                this._MPosConnection.addConnectedEvent(this.onConnectedEvent);
                this._MPosConnection.addDeviceListUpdateEvent(this.onDeviceListUpdateEvent);

                if (await this._MPosConnection.openAsync(this.DeviceType, timeout))
                {
                    this.IsOpen = true;
                    // DeviceID has to be updated before onConnectedEvent runs, because the
                    // read-mode command it sends carries this id.
                    this.DeviceID = deviceId;
                    // onConnectedEvent is async void, so openService goes on without waiting for
                    // the command write or the CONNECTED event.
                    this.onConnectedEvent();
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("MSRImplementation openService : ex.Message = " + ex.Message);
                // The exception is logged and swallowed, so the caller sees only the 1006 result
                // from the cleanup below.
                this.IsOpen = false;
            }

            int retVal;

            // A thrown exception and a false result from openAsync both end here. The handlers are
            // detached and the half-built connection is closed and dropped, so the next open
            // builds a new one.
            if (!this.IsOpen)
            {
                this._MPosConnection.removeDataReadEvent(this.onDataReadEvent);
                this._MPosConnection.removeDisconnectedEvent(this.onDisconnectedEvent);
                this._MPosConnection.removeConnectedEvent(this.onConnectedEvent);
                this._MPosConnection.removeDeviceListUpdateEvent(this.onDeviceListUpdateEvent);
                // This cleanup always closes with a timeout of 3, whatever timeout the caller
                // passed to open.
                await this._MPosConnection.closeAsync(3);
                this._MPosConnection = null;
                retVal = 1006;
            }
            else
            {
                retVal = (int)MposRetValue.MPOS_SUCCESS;
            }

            // Only a successful open in hub mode adds the device to the builder's list.
            // closeService removes it again, but closeService does that whenever the mode is
            // hub mode.
            if (this.CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE && retVal == (int)MposRetValue.MPOS_SUCCESS)
            {
                MPosConnectionBuilderImplementation.AddDevice(this.DeviceID);
            }

            MPosDebug.WriteLine("MSRImplementation openService : END");

            return retVal;
        }

        /// <summary>
        /// Always returns MPOS_SUCCESS, even when the device was never opened. Because both events
        /// are cleared, subscribers must attach again after a reopen.
        /// </summary>
        public async Task<int> closeService(UInt32 closeTimeout = 0)
        {
            MPosDebug.WriteLine("MSRImplementation closeService : START");

            if (this.CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                MPosConnectionBuilderImplementation.RemoveDevice(this.DeviceID);
            }

            this.IsOpen = false;

            // Setting the event fields to null inside the class removes every subscriber at once.
            this.statusUpdateEvent = null;

            this.dataEvent = null;

            if (this._MPosConnection != null)
            {
                this._MPosConnection.removeDataReadEvent(this.onDataReadEvent);
                this._MPosConnection.removeDisconnectedEvent(this.onDisconnectedEvent);
                this._MPosConnection.removeConnectedEvent(this.onConnectedEvent);
                this._MPosConnection.removeDeviceListUpdateEvent(this.onDeviceListUpdateEvent);
                // The caller's closeTimeout, 0 by default, is passed to the connection here.
                await this._MPosConnection.closeAsync(closeTimeout);
                this._MPosConnection = null;
            }

            MPosDebug.WriteLine("MSRImplementation closeService : END");

            return (int)MposRetValue.MPOS_SUCCESS;
        }

        public bool isOpen()
        {
            return this.IsOpen;
        }

        /// <summary>
        /// Any int is accepted and cast without the enum check that selectInterface uses. The
        /// handlers read CommandMode each time they run, so a change also affects an open
        /// connection's data filtering.
        /// </summary>
        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("MSRImplementation selectCommandMode : START");
            MPosDebug.WriteLine("MSRImplementation selectCommandMode : commandMode = " + commandMode);

            this.CommandMode = (MPosCommandMode)commandMode;
            MPosDebug.WriteLine("MSRImplementation selectCommandMode : END");

            return (int)MposRetValue.MPOS_SUCCESS;
        }

        public int selectInterface(int interfaceType, string address)
        {
            MPosDebug.WriteLine("MSRImplementation selectInterface : START");
            MPosDebug.WriteLine("MSRImplementation selectInterface : interfaceType = " + interfaceType + " address = " + address);

            // Only values defined in MPosInterfaceType are accepted. For any other number the
            // method returns MPOS_FAIL_INVALID_PARAMETER and keeps the previous interface and
            // address.
            if (Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType))
            {
                this.InterfaceType = (MPosInterfaceType)interfaceType;
                this._ConnectionString = address;
                MPosDebug.WriteLine("MSRImplementation selectInterface : _ConnectionString = " + this._ConnectionString);
                MPosDebug.WriteLine("MSRImplementation selectInterface : END");
                return (int)MposRetValue.MPOS_SUCCESS;
            }

            MPosDebug.WriteLine("MSRImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER");
            MPosDebug.WriteLine("MSRImplementation selectInterface : END");
            return (int)MposRetValue.MPOS_FAIL_INVALID_PARAMETER;
        }

        public async Task<int> setTransaction(int transactionMode)
        {
            // Returns 1003 without using the connection or the argument.
            return 1003;
        }

        /// <summary>
        /// Returns MPOS_FAIL_NO_OPEN unless the device is open and a connection exists. Otherwise
        /// it writes the raw bytes to DeviceID with a 3000 timeout.
        /// </summary>
        public async Task<int> directIO(byte[] data)
        {
            MPosDebug.WriteLine("MSRImplementation directIO : START");

            if (!this.IsOpen || this._MPosConnection == null)
            {
                MPosDebug.WriteLine("MSRImplementation directIO : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("MSRImplementation directIO : END");
                return (int)MposRetValue.MPOS_FAIL_NO_OPEN;
            }

            int ret = 0;

            // With null data nothing is written and ret stays 0, so the method returns 1000.
            if (data != null)
            {
                MPosDebug.WriteLine("MSRImplementation directIO : data.Length = " + data.Length);
                ret = await this._MPosConnection.writeAsync(this.DeviceID, data, false, true, 3000);
                MPosDebug.WriteLine("MSRImplementation directIO : written bytes = " + ret);
            }

            MPosDebug.WriteLine("MSRImplementation directIO : END");

            // Any positive byte count counts as success; zero or a negative count gives 1000.
            if (ret <= 0)
            {
                return 1000;
            }
            else
            {
                return (int)MposRetValue.MPOS_SUCCESS;
            }
        }

        public event Action<byte[]> dataEvent;

        public event Action<UInt32> statusUpdateEvent;

        private async void onConnectedEvent()
        {
            MPosDebug.WriteLine("MSRImplementation onConnectedEvent");

            byte[] data = null;

            // Hub mode builds the auto-read command through the command builder for this
            // DeviceID. The other mode sends a fixed five-byte frame that carries the id as a
            // single byte, which is why it is limited to ids below 255.
            if (this.CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                // For example, DeviceID 7 produces the builder's AUTO_ENABLE read-mode command
                // addressed to device 7.
                data = MPosBgateCmdBuilder.getReadModeCmd((UInt32)this.DeviceID, BgateDeviceReadMode.AUTO_ENABLE);
            }
            else
            {
                if (this.DeviceID < 255)
                {
                    data = new byte[] { 0x08, 0x7E, 0x52, (byte)this.DeviceID, 0x01 };
                }
            }

            await this._MPosConnection.writeAsync(this.DeviceID, data, false, false, 3000);

            if (this.statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("MSRImplementation onConnectedEvent : statusUpdateEvent is null");
            }

            MPosDebug.WriteLine("MSRImplementation onConnectedEvent : fireStatusUpdateEvent");
            // CONNECTED is raised only after the command write has been awaited.
            this.statusUpdateEvent?.Invoke((uint)MposDeviceStatusUpdate.MPOS_DEVICE_STATUS_CONNECTED);
        }

        private void onDisconnectedEvent()
        {
            MPosDebug.WriteLine("MSRImplementation onDisconnectedEvent");

            if (this.statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("MSRImplementation onDisconnectedEvent : statusUpdateEvent is null");
            }

            MPosDebug.WriteLine("MSRImplementation onDisconnectedEvent : fireStatusUpdateEvent");
            // IsOpen is left unchanged here, so isOpen still returns true after a disconnect until
            // closeService runs.
            this.statusUpdateEvent?.Invoke((uint)MposDeviceStatusUpdate.MPOS_DEVICE_STATUS_DISCONNECTED);
        }

        private void onDataReadEvent(int deviceId, byte[] data)
        {
            MPosDebug.WriteLine("MSRImplementation onDataReadEvent : deviceId = " + deviceId + ", DeviceID = " + this.DeviceID);
            // Null blocks are dropped before the device-id filter and are never passed on.
            if (data == null)
            {
                return;
            }

            // In hub mode all devices share the connection, so data tagged with another device
            // id is dropped. In the other mode every non-null block is passed on.
            if (this.CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE && (deviceId != this.DeviceID))
            {
                return;
            }

            if (this.dataEvent == null)
            {
                MPosDebug.WriteLine("MSRImplementation onDataReadEvent : dataEvent is null");
            }

            this.dataEvent?.Invoke(data);
        }

        /// <summary>
        /// Reports the status on every list update, even when it hasn't changed, and in either
        /// command mode. For example, the list {1, 3} with DeviceID 2 raises DISCONNECTED, and the
        /// list {2} raises CONNECTED.
        /// </summary>
        private void onDeviceListUpdateEvent(int[] devList)
        {
            if (!devList.Any(x => x == this.DeviceID))
            {
                this.statusUpdateEvent?.Invoke((uint)MposDeviceStatusUpdate.MPOS_DEVICE_STATUS_DISCONNECTED);
            }
            else
            {
                this.statusUpdateEvent?.Invoke((uint)MposDeviceStatusUpdate.MPOS_DEVICE_STATUS_CONNECTED);
            }
        }
    }
}
