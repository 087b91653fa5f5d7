using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.Foundation.Metadata;
using Windows.UI.Core;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK;

namespace WinRT.EltaTix.UwpWrapper
{
    /// <summary>
    /// Agile marshaling and both threading models let the app call this object from any thread;
    /// replies still reach the app on the UI thread through the dispatcher.
    /// </summary>
    [Windows.Foundation.Metadata.MarshalingBehavior(MarshalingType.Agile)]
    [Windows.Foundation.Metadata.Threading(Windows.Foundation.Metadata.ThreadingModel.Both)]
    [Windows.Foundation.Metadata.Version(0x00010004)]
    [Windows.Foundation.Metadata.Activatable(0x00010004)]
    public sealed class UsbSerialControllerWrapper : IMPosControllerUSBSerialImplClass
    {
        /// <summary>
        /// Shared by every wrapper instance; each constructor takes the next value, so ids start at
        /// 2048 and count upward. The increment is atomic, so wrappers built concurrently get
        /// different ids.
        /// </summary>
        private static int _uniqueDeviceId = 2048; //use 2048 as base
        private MPosControllerUSBSerialImplementation _usbSerialDev;

        public UsbSerialControllerWrapper()
        {
            // 120 is passed to the driver at construction; it lies inside the 120 to 129 range
            // that openService accepts.
            _usbSerialDev = new MPosControllerUSBSerialImplementation((int)Plugin.CyroviaMpXamarinSDK.Abstractions.MPosDeviceType.MPOS_DEVICE_USB_TO_SERIAL, System.Threading.Interlocked.Increment(ref _uniqueDeviceId) - 1);
        }

        /// <summary>
        /// WinRT events must hand out registration tokens, so handlers are kept in a token table
        /// created on first use rather than in a plain delegate field.
        /// </summary>
        private EventRegistrationTokenTable<EventHandler<string>> _statusUpdateEvent;
        public event EventHandler<string> statusUpdateEvent
        {
            add
            {
                EventRegistrationTokenTable<EventHandler<string>>
        .GetOrCreateEventRegistrationTokenTable(ref _statusUpdateEvent)
        .AddEventHandler(value);
            }
            remove
            {
                EventRegistrationTokenTable<EventHandler<string>>
        .GetOrCreateEventRegistrationTokenTable(ref _statusUpdateEvent)
        .RemoveEventHandler(value);
            }
        }

        private EventRegistrationTokenTable<EventHandler<string>> _dataEvent;
        public event EventHandler<string> dataEvent
        {
            add
            {
                EventRegistrationTokenTable<EventHandler<string>>
        .GetOrCreateEventRegistrationTokenTable(ref _dataEvent)
        .AddEventHandler(value);
            }

            remove
            {
                EventRegistrationTokenTable<EventHandler<string>>
        .GetOrCreateEventRegistrationTokenTable(ref _dataEvent)
        .RemoveEventHandler(value);
            }
        }

        /// <summary>
        /// This function will be called by remote device driver instance to propagate status updates in MPOS device to the 
        /// UWP App
        /// </summary>
        /// <param name="status">uint value containing status</param>
        private async void onStatusUpdateEvent(uint status)
        {
            Plugin.CyroviaMpXamarinSDK.Abstractions.MPosDebug.WriteLine("MPosControllerTTYUSBImpl onStatusUpdateEvent, statusUpdateEvent?.Invoke, status = " + status);

            // The device id is read before switching to the UI thread, so the JSON carries the id
            // current when the status arrived.
            int deviceId = _usbSerialDev.DeviceID;

            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(
                CoreDispatcherPriority.Normal, () =>
                {

                    // This check only logs; unlike the data path it does not return, and the
                    // invoke below is still guarded by the null-conditional call.
                    if (EventRegistrationTokenTable<EventHandler<string>>
                        .GetOrCreateEventRegistrationTokenTable(ref _statusUpdateEvent).InvocationList == null)
                    {
                        Plugin.CyroviaMpXamarinSDK.Abstractions.MPosDebug.WriteLine("MPosControllerTTYUSBImpl onStatusUpdateEvent, statusUpdateEvent is null ");
                    }

                    // Status is a uint, so it is emitted as a bare JSON number, e.g. [{"deviceid":
                    // 2048,"status": 3}].
                    string jsonString = @"[{""deviceid"": " + deviceId + ",";
                    jsonString += @"""status"": " + status + "}]";

                    // The invoke runs on the main view's UI thread through the dispatcher, so app
                    // handlers may touch XAML directly; an event with no handlers is skipped by
                    // the null-conditional call.
                    EventRegistrationTokenTable<EventHandler<string>>
                        .GetOrCreateEventRegistrationTokenTable(ref _statusUpdateEvent).InvocationList?.Invoke(this, jsonString);
                }
                );
        }

        /// <summary>
        /// This function will be called by remote device driver instance to propagate data packets from MPOS device to the 
        /// UWP App
        /// </summary>
        /// <param name="data">uint8 array of data packets</param>
        private async void onDataEvent(byte[] data)
        {
            Plugin.CyroviaMpXamarinSDK.Abstractions.MPosDebug.WriteLine("MPosControllerTTYUSBImpl onDataEvent, dataEvent?.Invoke, data = " + data);

            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(
                CoreDispatcherPriority.Normal, () =>
                {
                    // No handlers means no JSON is built at all, which avoids the per-byte string
                    // work for an unused event.
                    if (EventRegistrationTokenTable<EventHandler<string>>
                        .GetOrCreateEventRegistrationTokenTable(ref _dataEvent).InvocationList == null)
                    {
                        Plugin.CyroviaMpXamarinSDK.Abstractions.MPosDebug.WriteLine("MPosControllerTTYUSBImpl onDataEvent, dataEvent is null ");
                        return;
                    }

                    int deviceId = _usbSerialDev.DeviceID;

                    // Each byte becomes a decimal number in a JSON array, e.g. device 2048 with
                    // bytes 0x1B,0x40 gives [{"deviceid": 2048,"data": [27,64]}]; an empty array
                    // gives "data": [].
                    string jsonString = @"[{""deviceid"": " + deviceId + ",";
                    jsonString += @"""data"": [";
                    for (int i = 0; i < data.Length; i++)
                    {
                        jsonString += String.Format("{0:d}", data[i]);
                        // The comma is written between elements only, so the last byte has no
                        // trailing comma.
                        if (i != data.Length - 1)
                        {
                            jsonString += ",";
                        }
                    }
                    jsonString += @"]}]";

                    Plugin.CyroviaMpXamarinSDK.Abstractions.MPosDebug.WriteLine("MPosControllerTTYUSBImpl onDataEvent, dataInJsonFormat = " + jsonString);
                    EventRegistrationTokenTable<EventHandler<string>>
                        .GetOrCreateEventRegistrationTokenTable(ref _dataEvent).InvocationList?.Invoke(this, jsonString);
                }
                );
        }
        /// <summary>
        /// This function will be called by remote UWP App to open a service for a given deviceId; this will subsequently
        /// create a driver instance for the corresponding device and allow UWP to communicate with the MPOS device peripheral
        /// </summary>
        /// <param name="deviceId">uint value </param>
        /// <param name="timeout">uint value specifying timeout for the service</param>
        /// <returns>returns ErrorCode 0 on success</returns>
        public IAsyncOperation<int> openService(uint deviceId, uint timeout)
        {
            // Driver work runs on the thread pool and is exposed as IAsyncOperation, because Task
            // cannot cross the WinRT boundary.
            return Task.Run(async () =>
            {
                // Ids outside 120 to 129 are replaced by 256 before they reach the driver, so
                // callers can pass any value without it being forwarded as is.
                if (deviceId < 120 || deviceId >= 130)
                {
                    deviceId = 256;
                }

                int retVal = await _usbSerialDev.openService(
                (int)deviceId,
                timeout);

                // Driver callbacks are hooked only after a successful open, so a failed open,
                // or a second open while open, leaves no handlers attached.
                if (0 == retVal)
                {
                    _usbSerialDev.statusUpdateEvent += this.onStatusUpdateEvent;
                    _usbSerialDev.dataEvent += this.onDataEvent;
                }

                return retVal;
            }).AsAsyncOperation();
        }

        /// <summary>
        /// This function will be called by remote UWP App to close a service for a given deviceId 
        /// </summary>
        /// <param name="closeTimeout">uint value specifying timeout for closing the service</param>
        /// <returns>returns ErrorCode 0 on success</returns>
        public IAsyncOperation<int> closeService(uint closeTimeout)
        {
            return Task.Run(async () =>
            {
                // Handlers are detached before closing, so no status or data callbacks reach the
                // app while or after the link closes, even if the close itself fails.
                _usbSerialDev.statusUpdateEvent -= this.onStatusUpdateEvent;
                _usbSerialDev.dataEvent -= this.onDataEvent;

                return await _usbSerialDev.closeService(
                closeTimeout);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// This function will be called by remote UWP to select which communication interface is to be used
        /// </summary>
        /// <param name="interfaceType"></param>
        /// <param name="address"></param>
        /// <returns>returns ErrorCode 0 on success</returns>
        public int selectInterface(
            int interfaceType,
            string address)
        {
            // Returns synchronously with the driver's error code; 0 means success.
            return _usbSerialDev.selectInterface(
                 interfaceType,
                address);

        }

        /// <summary>
        /// This function will be called by remote UWP to set the intended mode of operation, i.e. whether the use will be doing
        /// direct IO or Tickets or Status only
        /// </summary>
        /// <param name="commandMode">value specifying the command mode (const MP_COMMAND_MODE_TICKET and so on) to be selected</param>
        /// <returns>returns ErrorCode 0 on success</returns>
        public int selectCommandMode(int commandMode)
        {
            return _usbSerialDev.selectCommandMode(
                commandMode);
        }

        /// <summary>
        /// This function will be called by remote UWP to check if the driver instance is ready for communication with MPOS
        /// device peripheral
        /// </summary>
        /// <returns>returns true or false depending on the state of the connection between driver instance and MPOS device peripheral</returns>
        public bool isOpen()
        {
            return _usbSerialDev.IsOpen;
        }

        /// <summary>
        /// This function will be called by remote UWP to call the setTransaction function in driver instance. This function allows 
        /// the caller to define when the transaction commands should be sent to the MPOS device
        /// </summary>
        /// <param name="transactionMode">value specifying the transaction mode (const INDIVIDUAL_TRANSACTIONS = 1 and so on) to be selected</param>
        /// <returns>returns the ErrorCode from the driver instance</returns>
        public IAsyncOperation<int> setTransaction(int transactionMode)
        {
            return Task.Run(async () =>
            {
                return await _usbSerialDev.setTransaction(
                   transactionMode);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// This function will be called by remote UWP to get the deviceId associated with the device peripheral that is being communicated
        /// with; this function can be called by the UWP when it needs to know the association between deviceId and even device driver
        /// instance for book keeping
        /// </summary>
        /// <returns>returns a value for deviceId on success</returns>
        public int getDeviceId()
        {
            return _usbSerialDev.DeviceID;
        }

        /// <summary>
        /// This function will be called by remote UWP to call the directIO() function in driver instance.
        /// </summary>
        /// <param name="data">uint8 array containing data packets to be sent to the device</param>
        /// <returns>returns ErrorCode 0 on success</returns>
        public IAsyncOperation<int> directIO([ReadOnlyArray()] byte[] data)
        {
            return Task.Run(async () =>
            {
                return await _usbSerialDev.directIO(
                   data);
            }).AsAsyncOperation();

        }
    }
}
