using System;
using System.Linq;
using System.Threading.Tasks;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.WindowsRuntime;


namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    class MPosControllerRFIDImplementation : MPosControllerRFID, MPosControllerDevices
    {
        public int DeviceID { get; private set; }

        public MPosDeviceType DeviceType { get; private set; }

        public bool IsOpen { get; private set; }

        public MPosCommandMode CommandMode { get; private set; }

        public MPosInterfaceType InterfaceType { get; private set; } = MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH;

        public IMPosConnection _MPosConnection { get; private set; }

        public string _ConnectionString { get; private set; }

        public MPosControllerRFIDImplementation(int deviceType, int deviceId)
        {
            MPosDebug.WriteLine("RFIDImplementation Constructor : START");

            DeviceID = deviceId;
            DeviceType = (MPosDeviceType)deviceType;

            MPosDebug.WriteLine("RFIDImplementation Constructor : DeviceID = " + DeviceID);
            MPosDebug.WriteLine("RFIDImplementation Constructor : DeviceType = " + DeviceType);
            MPosDebug.WriteLine("RFIDImplementation Constructor : END");
        }

        /// <summary>
        /// This method attempts to open a connection to the device
        /// </summary>
        /// <param name="timeout">Specifies the timeout value in milliseconds for this method.The timeout can be determined via the following formula : 
        /// thread_timeout = (number_of_connection_creation_command * connection_creation_timeout ) + 
        ///( number_of_writeB_command * (writeB_command_timeout * 2)) + ( number_of_exclusive_control_acquiring_command * exclusive_control_command_timeout * 2) +
        ///( number_of_normal_command * timeout * 2)  If you set this method to 0, the system automatically calculates and uses the timeout.  
        ///If you set  the timeout for 1, the error is not returned and operates purely by the process. At this time, it may take a long time to return because it may wait indefinitely.  we recommend to set at least 5000 (5 seconds).  </param>
        /// <returns>Returns 0 for success, error code otherwise</returns>
        public async Task<int> openService(uint timeout = 5)
        {
            if (IsOpen)
            {
                MPosDebug.WriteLine("RFIDImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("RFIDImplementation openService : END");

                return (int)eMethodReturnCode.MPOS_ALREADY_OPEN;
            }

            return await openService(DeviceID, timeout);
        }
        /// <summary>
        /// This method attempts to open a connection to the device with the given ID.
        /// </summary>
        /// <param name="deviceId">Specifies the ID of device that is assigned to object.. </param>
        /// <param name="timeout">Specifies the timeout value in milliseconds for this method.The timeout can be determined via the following formula : 
        /// thread_timeout = (number_of_connection_creation_command * connection_creation_timeout ) + 
        ///( number_of_writeB_command * (writeB_command_timeout * 2)) + ( number_of_exclusive_control_acquiring_command * exclusive_control_command_timeout * 2) +
        ///( number_of_normal_command * timeout * 2)  If you set this method to 0, the system automatically calculates and uses the timeout.  
        ///If you set  the timeout for 1, the error is not returned and operates purely by the process. At this time, it may take a long time to return because it may wait indefinitely.  we recommend to set at least 5000 (5 seconds).  </param>
        /// <returns>Returns 0 for success, error code otherwise</returns>
        public async Task<int> openService(int deviceId = 0, uint timeout = 5)
        {
            int result = (int)eMethodReturnCode.MPOS_SUCCESS;

            MPosDebug.WriteLine("RFIDImplementation openService : START");

            MPosDebug.WriteLine("RFIDImplementation openService : ConnectionString = " + _ConnectionString);
            MPosDebug.WriteLine("RFIDImplementation openService : CommandMode = " + CommandMode.ToString());
            if (IsOpen)
            {
                MPosDebug.WriteLine("RFIDImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("RFIDImplementation openService : END");

                return (int)eMethodReturnCode.MPOS_ALREADY_OPEN;
            }

            // Built from whatever selectInterface and selectCommandMode last stored. Without a
            // prior selectInterface the interface is Bluetooth and the connection string is null.
            _MPosConnection = MPosConnectionBuilderImplementation.Build(InterfaceType, _ConnectionString, (int)CommandMode);
            if (_MPosConnection == null)
            {
                MPosDebug.WriteLine("RFIDImplementation openService : MPosConnectionBuilder.Current.Build failed.");
                MPosDebug.WriteLine("RFIDImplementation openService : END");
                return (int)eMethodReturnCode.MPOS_FAIL_NO_CONNECTION;
            }

            // Open communication path for device
            try
            {
                // Handlers are attached before openAsync so that data or status raised while the
                // link is coming up is not lost. On failure they are detached before the
                // connection is closed and dropped.
                _MPosConnection.addDataReadEvent(onDataReadEvent);
                _MPosConnection.addDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.addConnectedEvent(onConnectedEvent);
                _MPosConnection.addDeviceListUpdateEvent(onDeviceListUpdateEvent);

                if (await _MPosConnection.openAsync(DeviceType, timeout))
                {
                    // Set before onConnectedEvent runs, and DeviceID is updated before it too, so
                    // the read-mode command it builds and the later AddDevice both use the ID
                    // passed to this call rather than the one from the constructor.
                    IsOpen = true;
                    DeviceID = deviceId;
                    // Invoked directly after a successful open, so the read-mode command is sent
                    // and subscribers get MPOS_CONNECTED on every open, besides any connected
                    // event the connection raises itself.
                    onConnectedEvent();
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("RFIDImplementation openService : ex.Message = " + ex.Message);
                IsOpen = false;
            }

            // Reached both when openAsync returns false and when it throws. IsOpen stays false in
            // either case because it is only set after a successful open.
            if (IsOpen == false)
            {
                // If open communication path for device is failed, close the created connection 
                _MPosConnection.removeDataReadEvent(onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(onConnectedEvent);
                _MPosConnection.removeDeviceListUpdateEvent(onDeviceListUpdateEvent);
                await _MPosConnection.closeAsync(3);
                _MPosConnection = null;
                result = (int)eMethodReturnCode.MPOS_FAIL_NO_CONNECTION;
            }
            else
            {
                result = (int)eMethodReturnCode.MPOS_SUCCESS;
            }

            // Only hub mode registers the device ID with the connection builder, and only on
            // success. closeService removes it under the same mode test, so switching the command
            // mode between open and close leaves the two out of step.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                if (result == (int)eMethodReturnCode.MPOS_SUCCESS)
                {
                    MPosConnectionBuilderImplementation.AddDevice(DeviceID);
                }
            }
            MPosDebug.WriteLine("RFIDImplementation openService : END");

            return result;
        }

        /// <summary>
        /// This method attempts to close communication with the device.
        /// </summary>
        /// <param name="closeTimeout"> The time in milliseconds that the MPosController.closeService method waits when used with MPosController.openService method. 
        ///If 0 is specified, it operates with the default timeout value.It waits until successful regardless of the set time in the following cases: 
        /// * When the received response of a previously requested command has not yet been processed 
        /// * When the requested command by the host has not yet been responded according to the agreement terms and is waiting for a response within the operation thread </param>
        /// <returns>Returns 0 for success, error code otherwise </returns>
        public async Task<int> closeService(uint closeTimeout = 0)
        {
            MPosDebug.WriteLine("RFIDImplementation closeService : START");

            // RemoveDevice is called whether or not the service was ever opened.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);
            }

            // Cleared first so that directIO, which checks IsOpen, refuses new writes while the
            // close is still awaited.
            IsOpen = false; // to be safe for re-entrance

            // Dropping both token tables detaches every subscriber, so callers must subscribe
            // again after the next openService to get data or status events.
            EventTable_statusUpdateEvent = null;

            EventTable_DataEvent = null;

            // Handlers are detached before closeAsync so that a disconnect raised while closing
            // finds no handler here.
            if (_MPosConnection != null)
            {
                _MPosConnection.removeDataReadEvent(onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(onConnectedEvent);
                _MPosConnection.removeDeviceListUpdateEvent(onDeviceListUpdateEvent);

                await _MPosConnection.closeAsync(closeTimeout);
                _MPosConnection = null;
            }

            MPosDebug.WriteLine("RFIDImplementation closeService : END");

            return (int)eMethodReturnCode.MPOS_SUCCESS;
        }

        /// <summary>
        /// This method is used to query for the device's connection status.
        /// </summary>
        /// <returns>Returns a boolean indicating whether or not the communication channel for this driver object is currently open.</returns>
        public bool isOpen()
        {
            return IsOpen;
        }

        /// <summary>
        /// RFIDImplementation.selectCommandMode method Allows the user to choose the method of notifying the API about the changes in the device's status.
        /// </summary>
        /// <param name="commandMode"> One or more of the following: <br> 
        ///[eMPosCommandModeInformation]MPOS_COMMAND_MODE_IMMEDIATELY = 0, // Select command immediately[/eMPosCommandModeInformation]  <br>
        ///[eMPosCommandModeInformation]MPOS_COMMAND_MODE_CONSIGNMENT = 1, // Consigned Command Type[/eMPosCommandModeInformation]  <br>
        ///[eMPosCommandModeInformation]MPOS_COMMAND_MODE_CONSIGNMENT_TIMEOUT = 1, // Replaced by MPOS_COMMAND_MODE_CONSIGNMENT from v1.2.2.0[/eMPosCommandModeInformation]</param>
        ///<returns>Returns 0 for success, error code otherwise </returns> 
        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("RFIDImplementation selectCommandMode : START");

            MPosDebug.WriteLine("RFIDImplementation selectCommandMode : commandMode = " + commandMode);
            // Any integer is cast without checking. It takes effect only at the next openService
            // and in the event handlers, which compare it with MPOS_COMMAND_MODE_BGATE.
            CommandMode = (MPosCommandMode)commandMode;

            MPosDebug.WriteLine("RFIDImplementation selectCommandMode : END");
            return (int)eMethodReturnCode.MPOS_SUCCESS;
        }

        /// <summary>
        /// selectInterface Performs the interface setting for the device.
        /// </summary>
        /// <param name="interfaceType">interfaceType is one of the following information: <br>
        ///[eMPosInterfaceInformation]MPOS_INTERFACE_USB = 0,	// USB[/eMPosInterfaceInformation]<br>
        ///[eMPosInterfaceInformation]MPOS_INTERFACE_BLUETOOTH =1, // BLUETOOTH[/eMPosInterfaceInformation]<br>
        ///[eMPosInterfaceInformation]MPOS_INTERFACE_TCP =2,	   // TCP[/eMPosInterfaceInformation]<br></param>
        ///<param name="address"> Address for Printer </param>
        ///<returns>Returns 0 for success, error code otherwise</returns> 
        public int selectInterface(int interfaceType, String address)
        {
            MPosDebug.WriteLine("RFIDImplementation selectInterface : START");
            MPosDebug.WriteLine("RFIDImplementation selectInterface : interfaceType = " + interfaceType + " address = " + address);

            // Accepts only integers that are defined members of MPosInterfaceType; any other value
            // leaves the stored interface and address unchanged.
            if (Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType))
            {
                InterfaceType = (MPosInterfaceType)interfaceType;
                _ConnectionString = address;

                MPosDebug.WriteLine("RFIDImplementation selectInterface : _ConnectionString = " + _ConnectionString);
                MPosDebug.WriteLine("RFIDImplementation selectInterface : END");
                return (int)eMethodReturnCode.MPOS_SUCCESS;
            }

            MPosDebug.WriteLine("RFIDImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER");
            MPosDebug.WriteLine("RFIDImplementation selectInterface : END");
            return (int)eMethodReturnCode.MPOS_FAIL_INVALID_PARAMETER;
        }


        /// *****************************************************************
        /// MPosControllerSettings
        /// *****************************************************************

        /// <summary>
        /// Setting the device selection mode for transactions.
        /// This method is not supported.
        /// </summary>
        /// <param name="transactionMode">Transaction mode. </param>
        /// <returns>Returns MPOS_FAIL_COMMAND_NOT_SUPPORTED always</returns> 
        public async Task<int> setTransaction(int transactionMode)
        {
            return (int)eMethodReturnCode.MPOS_FAIL_COMMAND_NOT_SUPPORTED;
        }

        /// <summary>
        /// Sends the given data directly to the device.
        /// </summary>
        /// <returns>Returns 0 for success, error code otherwise</returns> 
        public async Task<int> directIO(byte[] data)
        {
            MPosDebug.WriteLine("RFIDImplementation directIO : START");

            if ((IsOpen == false) || (_MPosConnection == null))
            {
                MPosDebug.WriteLine("RFIDImplementation directIO : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("RFIDImplementation directIO : END");
                return (int)eMethodReturnCode.MPOS_FAIL_NO_OPEN;
            }

            int size = 0;
            // A null array is never written; size stays 0, so the call reports
            // MPOS_FAIL_DISCONNECT instead of a parameter error.
            if (data != null)
            {
                MPosDebug.WriteLine("RFIDImplementation directIO : data.Length = " + data.Length);

                size = await _MPosConnection.writeAsync(DeviceID, data, false, true);

                MPosDebug.WriteLine("RFIDImplementation directIO : written bytes = " + size);
            }

            MPosDebug.WriteLine("RFIDImplementation directIO : END");

            // A write that reports zero or fewer bytes is treated as a lost connection.
            if (size <= 0)
            {
                return (int)eMethodReturnCode.MPOS_FAIL_DISCONNECT;
            }

            return (int)eMethodReturnCode.MPOS_SUCCESS;
        }

        private EventRegistrationTokenTable<Action<byte[]>> EventTable_DataEvent = null;

        public event Action<byte[]> dataEvent
        {
            add
            {
                // The token table makes the event usable from Windows Runtime consumers. It is
                // created on first subscription and again after closeService has set the field to
                // null.
                EventRegistrationTokenTable<Action<byte[]>>
                    .GetOrCreateEventRegistrationTokenTable(ref EventTable_DataEvent)
                    .AddEventHandler(value);
            }
            remove
            {
                EventRegistrationTokenTable<Action<byte[]>>
                    .GetOrCreateEventRegistrationTokenTable(ref EventTable_DataEvent)
                    .RemoveEventHandler(value);
            }
        }

        private EventRegistrationTokenTable<Action<uint>> EventTable_statusUpdateEvent = null;

        public event Action<uint> statusUpdateEvent
        {
            add
            {
                EventRegistrationTokenTable<Action<uint>>
                    .GetOrCreateEventRegistrationTokenTable(ref EventTable_statusUpdateEvent)
                    .AddEventHandler(value);
            }
            remove
            {
                EventRegistrationTokenTable<Action<uint>>
                    .GetOrCreateEventRegistrationTokenTable(ref EventTable_statusUpdateEvent)
                    .RemoveEventHandler(value);
            }
        }

        /// <summary>
        /// async void, so exceptions thrown here are not seen by openService or by the connection
        /// that raised the event.
        /// </summary>
        private async void onConnectedEvent()
        {
            MPosDebug.WriteLine("RFIDImplementation onConnectedEvent");

            byte[] cmd = null;
            // Hub mode asks the builder for a read-mode command with auto enable. Otherwise
            // a fixed five-byte command carries DeviceID in its fourth byte, so it is built only
            // when the ID fits a byte below 255; for larger IDs cmd stays null and is still passed
            // to writeAsync.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                cmd = MPosBgateCmdBuilder.getReadModeCmd((uint)DeviceID, BgateDeviceReadMode.AUTO_ENABLE);
            }
            else
            {
                if (DeviceID < 255)
                {
                    cmd = new byte[] { 0x08, 0x7E, 0x52, (byte)DeviceID, 0x01 };
                }
            }

            // Awaited before the status event fires, so subscribers see MPOS_CONNECTED only after
            // the command write has completed.
            await _MPosConnection.writeAsync(DeviceID, cmd, false, false, 3000);

            if (EventTable_statusUpdateEvent?.InvocationList == null)
            {
                MPosDebug.WriteLine("RFIDImplementation onConnectedEvent : statusUpdateEvent is null");
            }
            // fireStatusUpdateEvent
            MPosDebug.WriteLine("RFIDImplementation onConnectedEvent : fireStatusUpdateEvent");
            EventTable_statusUpdateEvent?.InvocationList?.Invoke((uint)eMPosStatusMonitorInformation.MPOS_CONNECTED);
        }

        private void onDisconnectedEvent()
        {
            MPosDebug.WriteLine("RFIDImplementation onDisconnectedEvent");

            if (EventTable_statusUpdateEvent?.InvocationList == null)
            {
                MPosDebug.WriteLine("RFIDImplementation onDisconnectedEvent : statusUpdateEvent is null");
            }
            // fireStatusUpdateEvent
            MPosDebug.WriteLine("RFIDImplementation onDisconnectedEvent : fireStatusUpdateEvent");
            EventTable_statusUpdateEvent?.InvocationList?.Invoke((uint)eMPosStatusMonitorInformation.MPOS_DISCONNECTED);
        }


        private void onDataReadEvent(int deviceId, byte[] data)
        {
            MPosDebug.WriteLine("RFIDImplementation onDataReadEvent : deviceId = " + deviceId + ", DeviceID = " + DeviceID);
            if (data == null)
            {
                return;
            }

            // In hub mode data tagged with another device's ID is dropped; in direct
            // mode all data is passed on.
            if ((CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE) && (deviceId != DeviceID))
            {
                return;
            }

            // Only logs; invocation below is null-safe.
            if (EventTable_DataEvent?.InvocationList == null)
            {
                MPosDebug.WriteLine("RFIDImplementation onDataReadEvent : dataEvent is null");
            }
            EventTable_DataEvent?.InvocationList?.Invoke(data);
        }

        private void onDeviceListUpdateEvent(int[] devList)
        {
            // Reports connected when this object's DeviceID appears in the updated list and
            // disconnected otherwise. devList is not checked for null.
            if (devList.Any(x => x == DeviceID))
            {
                // fireStatusUpdateEvent
                EventTable_statusUpdateEvent?.InvocationList?.Invoke((uint)eMPosStatusMonitorInformation.MPOS_CONNECTED);
            }
            else
            {
                // fireStatusUpdateEvent
                EventTable_statusUpdateEvent?.InvocationList?.Invoke((uint)eMPosStatusMonitorInformation.MPOS_DISCONNECTED);
            }
        }

    }
}
