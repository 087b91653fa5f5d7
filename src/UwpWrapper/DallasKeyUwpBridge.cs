/*
 * Exposes a device controller to Windows Runtime callers by wrapping one
 * MPosControllerDallasKeyImplementation and turning its Task-based calls into IAsyncOperation
 * results. The device's status and data events are forwarded only after openService returns 0, and
 * closeService detaches them again before closing. Each forwarded event is sent to the main view's
 * UI dispatcher, rewritten as a small JSON-style string holding the device ID and the status or
 * byte values, and raised through this class's own string events.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.ApplicationModel.Core;
using Windows.UI.Core;
using System.Threading.Tasks;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.UwpWrapper
{
    public sealed class DallasKeyUwpBridge : IMPosControllerDallasKeyImplClass
    {
        /// <summary>
        /// Created once per bridge in the constructor; every public method delegates to it.
        /// </summary>
        private MPosControllerDallasKeyImplementation _dallasKeyDev;
        /// <summary>
        /// Shared by all bridges so each instance gets its own ID. Increment returns the new value,
        /// so subtracting 1 hands out the old one: the first bridge gets 2048 and the second gets
        /// 2049.
        /// </summary>
        private static int _uniqueDeviceId = 2048;

        public event EventHandler<string> statusUpdateEvent;
        public event EventHandler<string> dataEvent;

        public DallasKeyUwpBridge() : base()
        {
            _dallasKeyDev = new MPosControllerDallasKeyImplementation((int)MPosDeviceType.MPOS_DEVICE_DALLAS_KEY, System.Threading.Interlocked.Increment(ref _uniqueDeviceId) - 1);
        }

        /// <summary>
        /// Attached to the wrapped device in openService. Because it is async void, the device's
        /// raiser is not held up by subscribers, and the event is raised on the main view's
        /// dispatcher.
        /// </summary>
        async void onStatusUpdateEvent(uint status)
        {
            MPosDebug.WriteLine("MPosControllerDallasKeyImpl onStatusUpdateEvent, statusUpdateEvent?.Invoke, status = " + status);
            // Read before dispatching, so the lambda uses the ID captured at this point.
            int deviceId = this._dallasKeyDev.DeviceID;

            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(
                CoreDispatcherPriority.Normal,
                () =>
                {
                    if (statusUpdateEvent == null)
                    {
                        MPosDebug.WriteLine("MPosControllerDallasKeyImpl onStatusUpdateEvent, statusUpdateEvent is null ");
                    }

                    // With device ID 2048 and status 3 this builds [{"deviceid": 2048,"status":
                    // 3}]. The doubled braces produce literal braces in the interpolated string.
                    string formattedData = $"[{{\"deviceid\": {deviceId},";
                    formattedData += $"\"status\": {status}" + "}]";

                    statusUpdateEvent?.Invoke(this, formattedData);
                });
        }

        async void onDataEvent(byte[] data)
        {
            MPosDebug.WriteLine("MPosControllerDallasKeyImpl onDataEvent, dataEvent?.Invoke, data = " + data);

            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(
                CoreDispatcherPriority.Normal,
                () =>
                {
                    // Unlike the status path, no string is built when nobody is subscribed.
                    if (dataEvent == null)
                    {
                        MPosDebug.WriteLine("MPosControllerDallasKeyImpl onDataEvent, dataEvent is null ");
                        return;
                    }

                    int deviceId = this._dallasKeyDev.DeviceID;

                    string formattedData = $"[{{\"deviceid\": {deviceId},";
                    formattedData += $"\"data\": [";
                    // Each byte is written as an unsigned decimal, with commas only between items.
                    // Bytes 0x01 and 0xC8 give "data": [1,200], and an empty array gives "data":
                    // [].
                    for (int i = 0; i < data.Length; i++)
                    {
                        formattedData += string.Format("{0:d}", data[i]);
                        if (i != data.Length - 1)
                        {
                            formattedData += ",";
                        }
                    }
                    formattedData += "]" + "}]";

                    MPosDebug.WriteLine("MPosControllerDallasKeyImpl onDataEvent, dataInJsonFormat length = " + formattedData.Length);
                    dataEvent?.Invoke(this, formattedData);
                }
            );
        }

        public IAsyncOperation<int> openService(uint deviceId, uint timeout)
        {
            // Task.Run produces a Task<int>, which AsAsyncOperation turns into the IAsyncOperation
            // type that Windows Runtime callers consume. closeService, setTransaction and directIO
            // use the same pattern.
            return Task.Run(async () =>
            {
                // Only IDs 70 through 79 are passed on unchanged. For example, 75 is kept, while
                // 80 or 69 becomes 256.
                if (deviceId < 70 || deviceId >= 80)
                {
                    deviceId = 256;
                }

                int result = await _dallasKeyDev.openService((int)deviceId, timeout);

                // Handlers are attached only on a zero result, so a failed open leaves no
                // subscriptions.
                if (result == 0)
                {
                    // register callbacks
                    _dallasKeyDev.statusUpdateEvent += this.onStatusUpdateEvent;
                    _dallasKeyDev.dataEvent += this.onDataEvent;
                }

                return result;
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> closeService(uint closeTimeout)
        {
            return Task.Run(async () =>
            {
                // release callbacks
                _dallasKeyDev.statusUpdateEvent -= this.onStatusUpdateEvent;
                _dallasKeyDev.dataEvent -= this.onDataEvent;

                return await _dallasKeyDev.closeService(closeTimeout);
            }).AsAsyncOperation();
        }

        public int selectInterface(int interfaceType, string address)
        {
           return _dallasKeyDev.selectInterface(interfaceType, address);
        }

        public int selectCommandMode(int commandMode)
        {
            return _dallasKeyDev.selectCommandMode(commandMode);
        }

        public bool isOpen()
        {
            return _dallasKeyDev.IsOpen;
        }

        public IAsyncOperation<int> setTransaction(int transactionMode)
        {
            return Task.Run(async () =>
            {
                return await _dallasKeyDev.setTransaction(transactionMode);
            }).AsAsyncOperation();
        }

        public int getDeviceId()
        {
            return _dallasKeyDev.DeviceID;
        }

        /// <summary>
        /// ReadOnlyArray marks the buffer as input-only for Windows Runtime marshalling.
        /// </summary>
        public IAsyncOperation<int> directIO([ReadOnlyArray] byte[] data)
        {
            return Task.Run(async () =>
            {
                return await _dallasKeyDev.directIO(data);
            }).AsAsyncOperation();
        }

    }
}
