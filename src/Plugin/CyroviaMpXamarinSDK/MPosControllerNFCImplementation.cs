namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

    internal class MPosControllerNFCImplementation : MPosControllerNFC, MPosControllerDevices
    {
        /// Implementation of "MPosConttroller" Class
        /// <summary>
        ///  Class constructor
        /// </summary>
        public MPosControllerNFCImplementation(int deviceType, int deviceId)
        {
            MPosDebug.WriteLine("NFCImplementation Constructor : START");
            DeviceID = deviceId;
            DeviceType = (MPosDeviceType)deviceType;
            MPosDebug.WriteLine("NFCImplementation Constructor : DeviceID = " + DeviceID);
            MPosDebug.WriteLine("NFCImplementation Constructor : DeviceType = " + DeviceType);
            MPosDebug.WriteLine("NFCImplementation Constructor : END");
        }

        /// <summary>
        /// Get DeviceID Property
        /// </summary>
        public int DeviceID { get; private set; }

        /// <summary>
        /// Get DeviceType Property
        /// </summary>
        public MPosDeviceType DeviceType { get; private set; }

        /// <summary>
        /// Request open device service.
        /// </summary>
        /// <param name="timeout">The timeout interval for open function. </param>
        /// <returns>
        /// If the method succeeds, it returns {@link CyroviaConstant#MPOS_SUCCESS}, otherwise it returns a negative value for a failure and a positive value for a warning.
        /// </returns>
        public async Task<int> openService(uint timeout = 5)
        {
            ///// Check if service is already open ////////////////////////////////////////
            if (IsOpen == true)
            {
                MPosDebug.WriteLine("NFCImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("NFCImplementation openService : END");
                return 1;
            }
            
            return await openService(this.DeviceID, timeout);
        }

        /// <summary>
        /// Request open device service.
        /// </summary>
        /// <param name="deviceId">Device ID for open device service. </param>
        /// <param name="timeout">The timeout interval for open function. </param>
        /// <returns>
        /// If the method succeeds, it returns {@link CyroviaConstant#MPOS_SUCCESS}, otherwise it returns a negative value for a failure and a positive value for a warning.
        /// </returns>
        public async Task<int> openService(int deviceId = 0 , uint timeout = 5)
        {
            int retValue = MPosDef.MPOS_SUCCESS;

            MPosDebug.WriteLine("NFCImplementation openService : START");
            MPosDebug.WriteLine("NFCImplementation openService : ConnectionString = " + _ConnectionString);
            MPosDebug.WriteLine("NFCImplementation openService : CommandMode = " + CommandMode.ToString());
            if (IsOpen == true)
            {
                MPosDebug.WriteLine("NFCImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("NFCImplementation openService : END");
                return 1;
            }
            // Build reads InterfaceType, _ConnectionString and CommandMode, so selectInterface and
            // selectCommandMode must be called before opening. InterfaceType defaults to
            // Bluetooth, and _ConnectionString is null until selectInterface sets it.
            _MPosConnection = MPosConnectionBuilderImplementation.Build(InterfaceType, _ConnectionString, (int)CommandMode);
            // Open Service
            if (_MPosConnection == null)
            {
                MPosDebug.WriteLine("NFCImplementation openService : MPosConnectionBuilder.Current.Build failed.");
                MPosDebug.WriteLine("NFCImplementation openService : END");
                return 1006;
            }
            try
            {
                // Handlers are attached before openAsync so that events raised while opening
                // already reach this instance.
                _MPosConnection.addDataReadEvent(this.onDataReadEvent);
                _MPosConnection.addDisconnectedEvent(this.onDisconnectedEvent);
                _MPosConnection.addConnectedEvent(this.onConnectedEvent);
                _MPosConnection.addDeviceListUpdateEvent(this.onDeviceListUpdateEvent);
                if (await _MPosConnection.openAsync(this.DeviceType, timeout))
                {
                    this.IsOpen = true;
                    // DeviceID is overwritten only on success. When openService is called without
                    // a deviceId it receives the current DeviceID, so nothing changes.
                    this.DeviceID = deviceId;
                    // openService calls the connected handler directly once openAsync succeeds, so
                    // the read-mode command is sent and status 0 raised right away. The connection
                    // may also raise the connected event it was subscribed to.
                    onConnectedEvent();
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("NFCImplementation openService : ex.Message = " + ex.Message);
                this.IsOpen = false;
            }
            // This covers both an exception and openAsync returning false. In both cases the
            // handlers are detached, the half-built connection is closed with timeout 3 and
            // dropped, and the call reports 1006.
            if (this.IsOpen == false)
            {
                _MPosConnection.removeDataReadEvent(this.onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(this.onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(this.onConnectedEvent);
                _MPosConnection.removeDeviceListUpdateEvent(this.onDeviceListUpdateEvent);
                await _MPosConnection.closeAsync(3);
                _MPosConnection = null;
                retValue = 1006;
            }
            else
            {
                retValue = MPosDef.MPOS_SUCCESS;
            }

            //if device is in hub mode, retrieve the serial number in the list of devices
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE && retValue == MPosDef.MPOS_SUCCESS)
            {
                //we use our singleton factory to retrieve the serial number
                MPosConnectionBuilderImplementation.AddDevice(this.DeviceID);
            }

            MPosDebug.WriteLine("NFCImplementation openService : END");

            return retValue;
        }

        /// <summary>
        /// Request close device service.
        /// </summary>
        /// <param name="closeTimeout">The close function timeout. </param>
        /// <returns>
        /// If the method succeeds, it returns {@link CyroviaConstant#MPOS_SUCCESS}, otherwise it returns a negative value for a failure and a positive value for a warning.
        /// </returns>
        public async Task<int> closeService(uint closeTimeout = 0)
        {
            MPosDebug.WriteLine("NFCImplementation closeService : START");
            ///// Close Service ///////////////////////////////////////////////////////////
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);
            }
            // Closing always returns success, even when nothing was open or no connection exists.
            IsOpen = false;
            // Both subscriber lists are cleared before the connection is closed, so a disconnect
            // raised during closeAsync reaches no application handler. Callers must subscribe
            // again after reopening.
            statusUpdateEvent = null;
            dataEvent = null;

            if (_MPosConnection != null)
            {
                _MPosConnection.removeDataReadEvent(this.onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(this.onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(this.onConnectedEvent);
                _MPosConnection.removeDeviceListUpdateEvent(this.onDeviceListUpdateEvent);
                await _MPosConnection.closeAsync(closeTimeout);
                _MPosConnection = null;
            }

            MPosDebug.WriteLine("NFCImplementation closeService : END");

            return MPosDef.MPOS_SUCCESS;
        }
        
        /// <summary>
        /// Get open status of device  service.
        /// </summary>
        /// <returns> This function returns device service instance is open or not. </returns>
        public bool isOpen()
        {
            return IsOpen;
        }

        /// Implementation of "MPosConttroller" Class
        /// <summary>
        /// Method to select command mode
        /// </summary>
        /// <param name="commandMode">command mode selection.
        /// <table >
        /// <tr><th>Macro                    <th>Description</tr>
        /// <tr><td>MPOS_CMDMODE_CONTROLLER  <td>command accept from controller</tr>
        /// <tr><td>MPOS_CMDMODE_TABLE       <td>command accept from table</tr>
        /// </table>
        /// </param>
        /// <returns>
        /// If the method succeeds, it returns {@link CyroviaConstant#MPOS_SUCCESS}, otherwise it returns a negative value for a failure and a positive value for a warning.
        /// </returns>
        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("NFCImplementation selectCommandMode : START");
            MPosDebug.WriteLine("NFCImplementation selectCommandMode : commandMode = " + commandMode);

            // The cast is not range-checked, so any int is stored as the mode. The change takes
            // effect at the next openService and in later event handling.
            CommandMode = (MPosCommandMode)commandMode;

            MPosDebug.WriteLine("NFCImplementation selectCommandMode : END");

            return MPosDef.MPOS_SUCCESS;
        }

        /// <summary>
        /// Method to select interface
        /// </summary>
        /// <param name="interfaceType">interface selection
        /// @see MPOS_INTERFACE_USB
        /// @see MPOS_INTERFACE_BLUETOOTH
        /// MPOS_INTERFACE_QUICK_CHARGE are not supported on Cyrovia MPOS SDK Version 1.6
        /// </param>
        /// <param name="address">connection address.</param>
        /// <returns>
        /// If the method succeeds, it returns {@link CyroviaConstant#MPOS_SUCCESS}, otherwise it returns a negative value for a failure and a positive value for a warning.
        /// </returns>
        public int selectInterface(int interfaceType, string address)
        {
          MPosDebug.WriteLine("NFCImplementation selectInterface : START");
          MPosDebug.WriteLine("NFCImplementation selectInterface : interfaceType = " + interfaceType + " address = " + address);
                    // The raw int is accepted only if it matches a defined MPosInterfaceType
                    // value. Any other value returns 1004 and leaves the previous interface and
                    // address unchanged.
                    if (Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType))
                    {
                        InterfaceType = (MPosInterfaceType)interfaceType;
                        _ConnectionString = address;

                        MPosDebug.WriteLine("NFCImplementation selectInterface : _ConnectionString = " + _ConnectionString);
                        MPosDebug.WriteLine("NFCImplementation selectInterface : END");
                        return MPosDef.MPOS_SUCCESS;
                    }

                    MPosDebug.WriteLine("NFCImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER");
                    MPosDebug.WriteLine("NFCImplementation selectInterface : END");
                    return 1004;
        }

        /// <summary>
        /// Request NFC transaction to MSR
        /// </summary>
        /// <param name="transactionMode">transaction mode </param>
        /// <returns>
        /// If the method succeeds, it returns {@link CyroviaConstant#MPOS_SUCCESS}, otherwise it returns a negative value for a failure and a positive value for a warning.
        /// </returns>
        public async Task<int> setTransaction(int transactionMode)
        {
          // setTransaction does no device I/O and always returns 1003.
          return 1003;
        }

        /// <summary>
        /// Request direct IO
        /// </summary>
        /// <param name="data">Write data </param>
        /// <returns>
        /// If the method succeeds, it returns {@link CyroviaConstant#MPOS_SUCCESS}, otherwise it returns a negative value for a failure and a positive value for a warning.
        /// </returns>
        public async Task<int> directIO(byte[] data)
        {
            MPosDebug.WriteLine("NFCImplementation directIO : START");
            // Returns 1002 until openService has succeeded and set both IsOpen and the connection.
            if (this.IsOpen == false || _MPosConnection == null)
            {
                MPosDebug.WriteLine("NFCImplementation directIO : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("NFCImplementation directIO : END");
                return 1002;
            }
            int written = 0;
            // A null data array is never written. written stays 0, so the call reports the 1000
            // failure.
            if (data != null)
            {
                MPosDebug.WriteLine("NFCImplementation directIO : data.Length = " + data.Length);
                written = await _MPosConnection.writeAsync(this.DeviceID, data, false, true, 3000);
                MPosDebug.WriteLine("NFCImplementation directIO : written bytes = " + written);
            }
            MPosDebug.WriteLine("NFCImplementation directIO : END");
            // Zero or a negative byte count from writeAsync is treated as failure. Any positive
            // count counts as success, even if fewer bytes were written than data.Length.
            if (written <= 0)
            {
                return 1000;
            }
            else
            {
            return MPosDef.MPOS_SUCCESS;
        }
        }

        /// Implementation of  "MPosConttrollerNFC" Class
        /// <summary>
        /// Register delegate object for the event that is fired when data is read
        /// </summary>
        public event Action<byte[]> dataEvent;

        /// <summary>
        /// Register delegate object for the event that is fired when device status updates
        /// </summary>
        public event Action<uint> statusUpdateEvent;

        private async void onConnectedEvent()
        {
            MPosDebug.WriteLine("NFCImplementation onConnectedEvent");
            byte[] cmd = null;
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                // In hub mode the read-mode command is built from DeviceID with AUTO_ENABLE, not
                // hand-assembled as the direct-mode bytes are.
                cmd = MPosBgateCmdBuilder.getReadModeCmd((uint)DeviceID, BgateDeviceReadMode.AUTO_ENABLE);
            }
            else if (DeviceID < 0xFF)
            {
                // Outside hub mode, only a device ID below 0xFF gets this read-mode command,
                // because the ID has to fit in a single byte of it. For 0xFF and above, cmd stays
                // null and a null command is passed to writeAsync.
                cmd = new byte[] { 0x08, 0x7E, 0x52, (byte)DeviceID, 0x01 };/*Read Mode on device selected by DeviceID*/
            }

            // This is an async void handler, so an exception thrown by writeAsync is not returned
            // to openService. The status event below is only raised after the write finishes.
            await _MPosConnection.writeAsync(this.DeviceID, cmd, false, false, 3000);

            if (this.statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("NFCImplementation onConnectedEvent : statusUpdateEvent is null");
            }
            MPosDebug.WriteLine("NFCImplementation onConnectedEvent : fireStatusUpdateEvent");
            statusUpdateEvent?.Invoke(0u);
        }

        private void onDisconnectedEvent()
        {
            MPosDebug.WriteLine("NFCImplementation onDisconnectedEvent");
            if (statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("NFCImplementation onDisconnectedEvent : statusUpdateEvent is null");
            }
            MPosDebug.WriteLine("NFCImplementation onDisconnectedEvent : fireStatusUpdateEvent");
            // 8 is the disconnected status value, the counterpart of 0 raised on connect.
            statusUpdateEvent?.Invoke(8u);
        }

     private void onDataReadEvent(int deviceId, byte[] data)
     {
                    MPosDebug.WriteLine("NFCImplementation onDataReadEvent : deviceId = " + deviceId +", DeviceID = " + DeviceID);
                    // A null payload is never passed to dataEvent subscribers.
                    if (data == null) return;

                    // In hub mode, reads tagged with another device ID are dropped. In
                    // direct mode every read is forwarded, whatever its deviceId.
                    if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE && deviceId != this.DeviceID)
                    {
                        //we received a message from a device which we did not connect to - discard the msg
                        return;
                    }

                    if (dataEvent == null)
                    {
                        MPosDebug.WriteLine("NFCImplementation onDataReadEvent : dataEvent is null");
                    }
                    dataEvent?.Invoke(data);
     }

        private void onDeviceListUpdateEvent(int[] devList)
        {
            // devList is assumed non-null. Status 8 means DeviceID is no longer listed and 0 means
            // it is present, the same codes the disconnect and connect handlers use.
            if (!devList.Any(x => x == DeviceID))
            {
                statusUpdateEvent?.Invoke(8u);
            }
            else
            {
                statusUpdateEvent?.Invoke(0u);
            }
        }

        /// Get IsOpen Property
        /// <summary>
        /// Return  IsOpen Property 
        /// </summary>
        /// <remarks>
        /// It will return the result of the open service, true if the open was successful
        /// </remarks>
        /// <returns>bool</returns>
        public bool IsOpen { get; private set; }

        /// <summary>
        /// Return  CommandMode Property 
        /// </summary>
        /// <returns>MPosCommandMode</returns>
        public MPosCommandMode CommandMode { get; private set; }

        /// <summary>
        /// Return MPosConnection Property
        /// </summary>
        /// <returns> Current MPosConnection instance</returns>
        public IMPosConnection _MPosConnection { get; private set; }

        /// <summary>
        /// Return ConnectionString Property
        /// </summary>
        /// <returns>Current Mpos Connection string </returns>
        public string _ConnectionString { get; private set; }

        /// <summary>
        /// Return  InterfaceType Property 
        /// </summary>
        /// <returns>MPosInterfaceType</returns>
		public MPosInterfaceType InterfaceType { get; private set; }=MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH;
	}
}
