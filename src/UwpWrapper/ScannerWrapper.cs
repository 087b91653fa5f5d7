using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;

namespace WinRT.EltaTix.UwpWrapper
{
    /// <summary>
    /// Owns one scanner implementation and forwards its status and data callbacks to app handlers
    /// as JSON strings, raised on the main view's dispatcher.
    /// </summary>
    public sealed class ScannerWrapper : IMPosControllerScannerImplClass
    {
        private MPosControllerScannerImplementation _scannerDev;
        /// <summary>
        /// Static counter shared by every wrapper: each new instance takes the current value, so
        /// the first gets 0x1000, the next 0x1001, and so on.
        /// </summary>
        private static int _uniqueDeviceId = 0x1000;

        public ScannerWrapper()
        {
            _scannerDev = new MPosControllerScannerImplementation((int)MPosDeviceType.MPOS_DEVICE_SCANNER, System.Threading.Interlocked.Increment(ref _uniqueDeviceId) - 1);
        }

        /****************** Status Update *****************/
        public event EventHandler<string> statusUpdateEvent
        {
            add => eventTableStatusUpdateEvent.AddEventHandler(value);
            remove => eventTableStatusUpdateEvent.RemoveEventHandler(value);
        }
        private EventRegistrationTokenTable<EventHandler<string>> eventTableStatusUpdateEvent = new EventRegistrationTokenTable<EventHandler<string>>();

        /// <summary>
        /// async void, so an exception from the dispatcher call cannot be awaited by the device and
        /// is not returned to it.
        /// </summary>
        private async void onStatusUpdateEvent(uint status)
        {
            MPosDebug.WriteLine("MPosControllerScannerImpl onStatusUpdateEvent, statusUpdateEvent?.Invoke, status = " + status);
            // The device id is read on the calling thread before dispatching, whereas onDataEvent
            // reads it inside the dispatched delegate.
            int deviceId = _scannerDev.DeviceID;
            await Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
                delegate
                {
                    // invoke the event here
                    if (eventTableStatusUpdateEvent.InvocationList is null)
                    {
                        MPosDebug.WriteLine("MPosControllerScannerImpl onStatusUpdateEvent, statusUpdateEvent is null ");
                    }
                    // With device id 40 and status 2 this gives [{"deviceid": 40,"status": 2}].
                    String statusInJsonFormat = "[{\"deviceid\": " + deviceId + ",";
                    statusInJsonFormat += "\"status\": " + status + "}]";
                    eventTableStatusUpdateEvent.InvocationList?.Invoke(this, statusInJsonFormat);
                });
        }
        /****************** End Of Status Update *****************/


        /****************** DataEvent *****************/
        public event EventHandler<string> dataEvent
        {
            add => eventTableDataEvent.AddEventHandler(value);
            remove => eventTableDataEvent.RemoveEventHandler(value);
        }
        private EventRegistrationTokenTable<EventHandler<string>> eventTableDataEvent = new EventRegistrationTokenTable<EventHandler<string>>();

        // Note: since device can call this event as it needed
        // when this dataEvent is not set, the data following SetData will be lost
        private async void onDataEvent(byte[] data)
        {
            MPosDebug.WriteLine("MPosControllerScannerImpl onDataEvent, dataEvent?.Invoke, data = " + data.ToString() + "(" + data.Length + ")");
            await Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
            delegate
            {
                // With no handler registered the data is dropped here and is not queued for later.
                if (eventTableDataEvent.InvocationList is null)
                {
                    MPosDebug.WriteLine("MPosControllerScannerImpl onDataEvent, dataEvent is null ");
                    return;
                }
                var deviceId = _scannerDev.DeviceID;
                String dataInJsonFormat = "[{\"deviceid\": " + deviceId + ",";
                dataInJsonFormat += "\"data\": [";

                // Each byte is written as an unsigned decimal, comma-separated, so bytes 0x0D 0xFF
                // give [13,255]. An empty array gives "data": [].
                for (int i = 0; i < data.Length; i++)
                {
                    // Repeated string concatenation grows in cost with the length of the scanned
                    // data.
                    dataInJsonFormat += string.Format("{0:d}", data[i]);
                    if (i != (data.Length - 1))
                    {
                        dataInJsonFormat += ",";
                    }
                }
                dataInJsonFormat += "]}]";
                MPosDebug.WriteLine("MPosControllerScannerImpl onDataEvent, dataInJsonFormat = " + dataInJsonFormat);
                // invoke the event here
                eventTableDataEvent.InvocationList?.Invoke(this, dataInJsonFormat);
            });
        }
        /****************** End Of DataEvent *****************/

        /***** Method *****/
        /**
         * This method will allow an application to open a connection with the scanner service.
         * @return int value. Value 0 indicates success; Any other value indicates fail.
         * @param deviceId The specific device that should be opened.
         * @param timeout The maximum time in milliseconds to wait for the device to report opened.
         */
        public IAsyncOperation<int> openService(uint deviceId, uint timeout)
        {
            // Task.Run plus AsAsyncOperation exposes the task as a Windows Runtime
            // IAsyncOperation, since a .NET Task cannot cross the component boundary.
            return Task.Run(async () =>
            {
                int error = 0;
                // Any deviceId outside 40..49 is replaced by 256 before being passed on; ids in
                // that range go through unchanged.
                if (deviceId < 40 || deviceId >= 50)
                {
                    deviceId = 256;
                }

                error = await _scannerDev.openService((int)deviceId, timeout);
                // Handlers are attached only after a successful open, so a failed open leaves no
                // subscriptions behind.
                if (error == 0)
                {
                    _scannerDev.statusUpdateEvent += onStatusUpdateEvent;
                    _scannerDev.dataEvent += onDataEvent;
                }
                return error;
            }).AsAsyncOperation();
        }

        /**
         * This method allows an application to close a Service using the device.
         * @return int value. Value 0 indicates success; Any other value indicates fail.
         * @param closeTimeout The maximum time in milliseconds to wait for the device to close.
         */
        public IAsyncOperation<int> closeService(uint closeTimeout)
        {
            return Task.Run(async () =>
            {
                // Handlers are removed before the device is closed, so nothing is forwarded while
                // or after it closes, even if the close fails.
                _scannerDev.statusUpdateEvent -= this.onStatusUpdateEvent;
                _scannerDev.dataEvent -= this.onDataEvent;
                return await _scannerDev.closeService(closeTimeout);
            }).AsAsyncOperation();
        }
        /**
         * This method will sets the value of the interfaceType and address.
         * @return int value. Value 0 indicates success; Any other value indicates fail.
         * @param interfaceType The value to be stored for the interfaceType property.
         * @param address The value to be stored for the address property.
         */
        public int selectInterface(int interfaceType, string address)
        {
            return _scannerDev.selectInterface(interfaceType, address);
        }

        /**
         * This method will sets the value of the command mode.
         * @return int value. Value 0 indicates success; Any other value indicates fail.
         * @param commandMode The value to be stored for the command mode.
         */
        public int selectCommandMode(int commandMode)
        {
            return _scannerDev.selectCommandMode(commandMode);
        }

        /**
         * This method sets the transaction mode of the device.
         * @return int value. Value 0 indicates success; Any other value indicates fail.
         * @param transactionMode the transaction mode to set.
         */
        public IAsyncOperation<int> setTransaction(int transactionMode)
        {
            return Task.Run(async () =>
            {
                return await _scannerDev.setTransaction(transactionMode);
            }).AsAsyncOperation();
        }

        /**
         * This method indicate if that a Device is open status
         * @return boolean true/false
         */
        public Boolean isOpen()
        {
            return _scannerDev.IsOpen;
        }

        /**
         * This method allows an application to getDeviceId.
         * @return the device id.
         */
        public int getDeviceId()
        {
            return _scannerDev.DeviceID;
        }

        /**
         * This method is used to send a command to the device.
         * @return int value. Value 0 indicates success; Any other value indicates fail.
         * @param data command requested to be sent to device.
         */
        public IAsyncOperation<int> directIO([ReadOnlyArray()] byte[] data)
        {
            return Task.Run(async () =>
            {
                return await _scannerDev.directIO(data);
            }).AsAsyncOperation();
        }
    }
}
