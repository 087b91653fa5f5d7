/*
 * Wraps an NFC controller from the SDK so it can be used as a Windows Runtime component. Async SDK
 * calls run on the thread pool and come back as IAsyncOperation<int>, while the other calls pass
 * straight through. openService subscribes to the device's status and data events only when it
 * returns 0, and closeService unsubscribes before closing. Each incoming event is moved onto the
 * main view's UI dispatcher and raised again as a JSON array holding one object with the device id
 * and either the status or the data bytes.
 */
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.UI.Core;

using CyroviaMpXamarinSDK = WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK;

namespace WinRT.EltaTix.UwpWrapper
{
    public sealed class MPosNfcControllerWrapper : IMPosControllerNFCImplClass
    {
        /// <summary>
        /// Counter shared by all instances. Interlocked.Increment minus one hands each constructor
        /// the value before the increment, so the first wrapper gets 2048 and the next 2049, even
        /// when instances are built concurrently.
        /// </summary>
        private static int _uniqueDeviceId = 2048;

        private CyroviaMpXamarinSDK.MPosControllerNFCImplementation _nfcDev;

        public event EventHandler<string> statusUpdateEvent;
        public event EventHandler<string> dataEvent;

        public MPosNfcControllerWrapper()
        {
            _nfcDev = new CyroviaMpXamarinSDK.MPosControllerNFCImplementation((int)CyroviaMpXamarinSDK.Abstractions.MPosDeviceType.MPOS_DEVICE_NFC, System.Threading.Interlocked.Increment(ref _uniqueDeviceId) - 1);
        }

        async void onStatusUpdateEvent(uint status)
        {
            CyroviaMpXamarinSDK.Abstractions.MPosDebug.WriteLine("MPosControllerNFCImpl onStatusUpdateEvent, statusUpdateEvent?.Invoke, status = " + status);
            // The device id is read before dispatching, so the JSON carries the id as it was when
            // the event arrived.
            int deviceId = _nfcDev.DeviceID;
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
                () => {
                    if (statusUpdateEvent == null)
                    {
                        CyroviaMpXamarinSDK.Abstractions.MPosDebug.WriteLine("MPosControllerNFCImpl onStatusUpdateEvent, statusUpdateEvent is null ");
                    }
                    // With device id 2048 and status 3 this builds [{"deviceid": 2048,"status":
                    // 3}]. When no handler is attached, the JSON is still built and the Invoke
                    // does nothing.
                    String jsonStr = @"[{""deviceid"": " + deviceId + ",";
                    jsonStr += @"""status"": " + status + @"}]";
                    statusUpdateEvent?.Invoke(this, jsonStr);
                });
        }

        async void onDataEvent(byte[] data)
        {
            CyroviaMpXamarinSDK.Abstractions.MPosDebug.WriteLine("MPosControllerNFCImpl onDataEvent, dataEvent?.Invoke, data = " + data);
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
                () => {
                    if (dataEvent == null)
                    {
                        CyroviaMpXamarinSDK.Abstractions.MPosDebug.WriteLine("MPosControllerNFCImpl onDataEvent, dataEvent is null ");
                        return;
                    }
                    // Unlike the status handler, the id here is read on the UI thread, after the
                    // null check.
                    int deviceId = _nfcDev.DeviceID;
                    String jsonStr = @"[{""deviceid"": " + deviceId + ",";
                    jsonStr += @"""data"": [";
                    // Each byte is written as an unsigned decimal, separated by commas. Bytes 1
                    // and 255 give "data": [1,255], and an empty array gives "data": [].
                    for (int i = 0; i < data.Length; i++)
                    {
                        jsonStr += String.Format("{0:d}", data[i]);
                        if (i != data.Length - 1)
                        {
                            jsonStr += ",";
                        }
                    }
                    jsonStr += @"]}]";
                    CyroviaMpXamarinSDK.Abstractions.MPosDebug.WriteLine("MPosControllerNFCImpl onDataEvent, dataInJsonFormat = " + jsonStr);
                    dataEvent?.Invoke(this, jsonStr);
                });
        }

        public IAsyncOperation<int> openService(uint deviceId, uint timeout)
        {
            return Task.Run(async () =>
            {
                // Any id outside 80 to 89 is replaced by 256 before it is passed on. For example,
                // 5 becomes 256, while 85 is kept.
                if (deviceId < 80 || deviceId >= 90)
                {
                    deviceId = 256;
                }
                int ret = await _nfcDev.openService((int)deviceId, timeout);
                // Handlers are attached only on a return of 0, so a failed open leaves no
                // subscriptions behind.
                if (ret == 0)
                {
                    _nfcDev.statusUpdateEvent += onStatusUpdateEvent;
                    _nfcDev.dataEvent += onDataEvent;
                }
                return ret;
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> closeService(uint closeTimeout)
        {
            return Task.Run(async () =>
            {
                // Unsubscribing first means events raised while closing or afterwards no longer
                // reach this wrapper.
                _nfcDev.statusUpdateEvent -= onStatusUpdateEvent;
                _nfcDev.dataEvent -= onDataEvent;
                return await _nfcDev.closeService(closeTimeout);
            }).AsAsyncOperation();
        }

        public int selectInterface(int interfaceType, string address)
        {
            return _nfcDev.selectInterface(interfaceType, address);
        }

        public int selectCommandMode(int commandMode)
        {
            return _nfcDev.selectCommandMode(commandMode);
        }

        public bool isOpen()
        {
            return _nfcDev.IsOpen;
        }

        public IAsyncOperation<int> setTransaction(int transactionMode)
        {
            return Task.Run(async () =>
            {
                return await _nfcDev.setTransaction(transactionMode);
            }).AsAsyncOperation();
        }

        public int getDeviceId()
        {
            return _nfcDev.DeviceID;
        }

        /// <summary>
        /// ReadOnlyArray marks the buffer as input-only across the Windows Runtime boundary, so the
        /// caller's array is only read.
        /// </summary>
        public IAsyncOperation<int> directIO([System.Runtime.InteropServices.WindowsRuntime.ReadOnlyArray] byte[] data)
        {
            return Task.Run(async () =>
            {
                return await _nfcDev.directIO(data);
            }).AsAsyncOperation();
        }
    }
}
