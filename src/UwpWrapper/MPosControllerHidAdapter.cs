/*
 * Wraps an MPosControllerHIDImplementation behind the IMPosControllerHIDImplClass interface,
 * turning its Task-based calls into WinRT IAsyncOperation values by running them through Task.Run.
 * After openService succeeds, the wrapped device's status and data callbacks are attached; each is
 * forwarded on the main view's UI dispatcher as a JSON string tagged with the device ID.
 * closeService detaches those callbacks before closing, and the remaining members pass straight
 * through to the wrapped device.
 */
using System;
using System.Threading.Tasks;
using Windows.Foundation;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.UwpWrapper
{
    public sealed class MPosControllerHidAdapter : IMPosControllerHIDImplClass
    {
        /// <summary>
        /// Shared by every instance; each constructor takes Interlocked.Increment minus one, so the
        /// first adapter gets 2048 and the next 2049, with no duplicates even across threads.
        /// </summary>
        private static int _uniqueDeviceId = 2048;
        private MPosControllerHIDImplementation _hidDev;

        public event EventHandler<string> statusUpdateEvent;
        public event EventHandler<string> dataEvent;

        public MPosControllerHidAdapter()
        {
            _hidDev = new MPosControllerHIDImplementation((int)MPosDeviceType.MPOS_DEVICE_HID, System.Threading.Interlocked.Increment(ref MPosControllerHidAdapter._uniqueDeviceId) - 1);
        }

        /// <summary>
        /// Reads DeviceID on the calling thread, then builds and raises the JSON on the UI thread;
        /// unlike onDataEvent it still builds the string when no handler is attached.
        /// </summary>
        private async void onStatusUpdateEvent(uint status)  //callback function from MPosControllerHIDImplementation class
        {
            MPosDebug.WriteLine("MPosControllerHIDImpl onStatusUpdateEvent, statusUpdateEvent?.Invoke, status = " + status);

            int deviceId = _hidDev.DeviceID;

            await Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
                () =>
                {
                    if (statusUpdateEvent == null)
                    {
                        MPosDebug.WriteLine("MPosControllerHIDImpl onStatusUpdateEvent, statusUpdateEvent is null ");
                    }

                    // For device 2048 and status 3 this yields [{"deviceid": 2048,"status": 3}].
                    string statusInJsonFormat = "[{\"deviceid\": " + deviceId + ",";
                    statusInJsonFormat += "\"status\": " + status + "}]";

                    statusUpdateEvent?.Invoke(this, statusInJsonFormat);
                });
        }

        /// <summary>
        /// Marshals raw bytes from the wrapped device onto the UI thread and serialises them as a
        /// JSON array of numbers.
        /// </summary>
        private async void onDataEvent(byte[] data)  //callback function from MPosControllerHIDImplementation class
        {
            MPosDebug.WriteLine("MPosControllerHIDImpl onDataEvent, dataEvent?.Invoke, data = " + data);

            await Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
                () =>
                {
                    if (dataEvent == null)
                    {
                        MPosDebug.WriteLine("MPosControllerHIDImpl onDataEvent, dataEvent is null ");
                        // Skipping here avoids building the string when nobody listens.
                        return;
                    }

                    int deviceId = _hidDev.DeviceID;
                    // For bytes {1, 255} on device 2048 the result is [{"deviceid": 2048,"data":
                    // [1,255]}]; an empty array gives "data": [].
                    string dataInJsonFormat = "[{\"deviceid\": " + deviceId + ",";
                    dataInJsonFormat += "\"data\": [";
                    for(int i = 0; i < data.Length; ++i)
                    {
                        // The d format writes each byte as an unsigned decimal, 0 to 255.
                        dataInJsonFormat += string.Format("{0:d}", data[i]);
                        // A comma goes after every element except the last, so the array has no
                        // trailing comma.
                        if(i != data.Length - 1)
                        {
                            dataInJsonFormat += ",";
                        }
                    }
                    dataInJsonFormat += "]}]";
                    MPosDebug.WriteLine("MPosControllerHIDImpl onDataEvent, dataInJsonFormat = " + dataInJsonFormat);

                    dataEvent?.Invoke(this, dataInJsonFormat);
                });
        }

        public IAsyncOperation<int> openService(uint deviceId, uint timeout)
        {
            return Task.Run(async () =>
            {
                // Any ID outside 20 to 29 is replaced with 256; for example 5 becomes 256 while 25
                // is kept.
                if (deviceId < 20u || deviceId >= 30u)
                {
                    deviceId = 256u;
                }
                int result = await _hidDev.openService((int)deviceId, timeout);
                // Handlers are attached only on a zero result, so a failed open leaves no
                // subscriptions behind.
                if (result == 0)
                {
                    _hidDev.statusUpdateEvent += this.onStatusUpdateEvent;
                    _hidDev.dataEvent += this.onDataEvent;
                }
                return result;
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> closeService(uint closeTimeout)
        {
            return Task.Run(async () =>
            {
                // Detaching first stops callbacks reaching this adapter's listeners while the
                // close runs; removing a handler that was never added has no effect.
                _hidDev.statusUpdateEvent -= this.onStatusUpdateEvent;
                _hidDev.dataEvent -= this.onDataEvent;
                return await _hidDev.closeService(closeTimeout);
            }).AsAsyncOperation();
        }

        public int selectInterface(int interfaceType, string address)
        {
            return _hidDev.selectInterface(interfaceType, address);
        }

        public int selectCommandMode(int commandMode)
        {
            return _hidDev.selectCommandMode(commandMode);
        }

        public bool isOpen()
        {
            return _hidDev.IsOpen;
        }

        public IAsyncOperation<int> setTransaction(int transactionMode)
        {
            return Task.Run(async () =>
            {
                return await _hidDev.setTransaction(transactionMode);
            }).AsAsyncOperation();
        }

        public int getDeviceId()
        {
            return _hidDev.DeviceID;
        }

        /// <summary>
        /// ReadOnlyArray marks data as input-only for WinRT array marshaling.
        /// </summary>
        public IAsyncOperation<int> directIO([global::System.Runtime.InteropServices.WindowsRuntime.ReadOnlyArray] byte[] data)
        {
            return Task.Run(async () =>
            {
                return await _hidDev.directIO(data);
            }).AsAsyncOperation();
        }
    }
}
