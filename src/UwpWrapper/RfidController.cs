/*
 * Wraps an MPosControllerRFIDImplementation so an RFID device can be driven through Windows
 * Runtime types. Long-running calls run on the thread pool and come back as IAsyncOperation<int>,
 * while the other calls pass straight through. Status and data callbacks from the inner device are
 * turned into JSON strings and raised on the main view's UI thread. openService attaches those
 * callbacks only when the open returns 0, and closeService detaches them before closing.
 */
using System;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.ApplicationModel.Core;
using Windows.UI.Core;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.UwpWrapper
{
    public sealed class RfidController : IMPosControllerRFIDImplClass
    {
        private MPosControllerRFIDImplementation _rfidDev;

        /// <summary>
        /// Counter shared by all instances; Interlocked.Increment minus one yields the value before
        /// the increment, so the first controller gets id 2048 and the next gets 2049.
        /// </summary>
        private static int _uniqueDeviceId = 2048;

        public RfidController()
        {
            _rfidDev = new MPosControllerRFIDImplementation((int)MPosDeviceType.MPOS_DEVICE_RFID, System.Threading.Interlocked.Increment(ref _uniqueDeviceId) - 1);
        }

        /// <summary>
        /// Runs as async void because it is used as an event handler; the payload looks like
        /// [{"deviceid": 2048,"status": 3}].
        /// </summary>
        private async void onStatusUpdateEvent(uint status)
        {
            MPosDebug.WriteLine("MPosControllerRFIDImpl onStatusUpdateEvent, statusUpdateEvent?.Invoke, status = " + status);
            // The device id is read before the hop to the dispatcher, and the closure uses that
            // value.
            int deviceId = _rfidDev.DeviceID;
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                // With no subscriber this only logs; the message is still built, and the
                // null-conditional Invoke then does nothing.
                if (statusUpdateEvent == null)
                {
                    MPosDebug.WriteLine("MPosControllerRFIDImpl onStatusUpdateEvent, statusUpdateEvent is null ");
                }
                string jsonMsg = "[{\"deviceid\": " + deviceId + ",";
                jsonMsg += "\"status\": " + status + "}]";
                statusUpdateEvent?.Invoke(this, jsonMsg);
            });
        }

        private async void onDataEvent(byte[] data)
        {
            MPosDebug.WriteLine("MPosControllerRFIDImpl onDataEvent, dataEvent?.Invoke, data = " + data);
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                // Unlike the status path, this returns early when nobody listens, so no JSON is
                // built.
                if (dataEvent == null)
                {
                    MPosDebug.WriteLine("MPosControllerRFIDImpl onDataEvent, dataEvent is null ");

                    return;
                }

                int deviceId = _rfidDev.DeviceID;
                string jsonMsg = "[{\"deviceid\": " + deviceId + ",";
                jsonMsg += "\"data\": [";
                // Writes each byte as a decimal number separated by commas, so {1, 255} gives
                // "data": [1,255] and an empty array gives "data": [].
                for (int i = 0; i < data.Length; i++)
                {
                    jsonMsg += string.Format("{0:d}", data[i]);

                    if (i != (data.Length - 1))
                    {
                        jsonMsg += ",";
                    }
                }
                jsonMsg += "]}]";
                MPosDebug.WriteLine("MPosControllerRFIDImpl onDataEvent, dataInJsonFormat = " + jsonMsg);
                dataEvent?.Invoke(this, jsonMsg);
            });
        }
        #region event registration

        public event EventHandler<string> statusUpdateEvent;
        public event EventHandler<string> dataEvent;
        #endregion

        /// <summary>
        /// Task.Run with AsAsyncOperation turns the inner Task&lt;int&gt; into the WinRT async
        /// type.
        /// </summary>
        public IAsyncOperation<int> openService(uint deviceId, uint timeout)
        {
            return Task.Run(async () =>
            {
                // Any id outside 60–69 becomes 256, so 5 maps to 256 and 65 is kept.
                if (deviceId < 60 ||
                    deviceId >= 70)
                {
                    deviceId = 256;
                }

                int result = await _rfidDev.openService((int)deviceId, timeout);

                // Handlers are attached only on a zero result, so a failed open leaves nothing
                // subscribed.
                if (result == 0)
                {
                    _rfidDev.statusUpdateEvent += onStatusUpdateEvent;
                    _rfidDev.dataEvent += onDataEvent;
                }
                return result;
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> closeService(uint closeTimeout)
        {
            return Task.Run(async () =>
            {
                // Removing a handler that was never added is a no-op, so this also works after a
                // failed open.
                _rfidDev.statusUpdateEvent -=onStatusUpdateEvent;
                _rfidDev.dataEvent -= onDataEvent;
                return await _rfidDev.closeService(closeTimeout);
            }).AsAsyncOperation();
        }

        public int selectInterface(int interfaceType, string address)
        {
            return _rfidDev.selectInterface(interfaceType, address);
        }

        public int selectCommandMode(int commandMode)
        {
            return _rfidDev.selectCommandMode(commandMode);
        }

        public bool isOpen()
        {
            return _rfidDev.IsOpen;
        }

        public IAsyncOperation<int> setTransaction(int transactionMode)
        {
            return Task.Run(async () =>
            {
                return await _rfidDev.setTransaction(transactionMode);
            }).AsAsyncOperation();
        }

        public int getDeviceId()
        {
            return _rfidDev.DeviceID;
        }

        /// <summary>
        /// WinRT array parameters must state their direction, and ReadOnlyArray marks the data as
        /// input only.
        /// </summary>
        public IAsyncOperation<int> directIO([global::System.Runtime.InteropServices.WindowsRuntime.ReadOnlyArray] byte[] data)
        {
            return Task.Run(async () =>
            {
                return await _rfidDev.directIO(data);
            }).AsAsyncOperation();
        }
    }
}
