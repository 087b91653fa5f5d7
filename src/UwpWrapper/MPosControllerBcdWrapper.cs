/*
 * Wraps a BCD device implementation as a Windows Runtime class. Each call is forwarded to the
 * single inner device built in the constructor, and asynchronous calls run on the thread pool and
 * come back as IAsyncOperation<int>. When opening the service returns 0, the inner device's status
 * and data events are hooked, and closing unhooks them first. Each inner event is marshalled onto
 * the main view's UI dispatcher, turned into a JSON array string holding the device id, and raised
 * through token-table backed WinRT events.
 */
#pragma warning disable 1591
using System;

namespace WinRT.EltaTix.UwpWrapper
{
    #region Class

    public sealed class MPosControllerBcdWrapper : IMPosControllerBCDImplClass
    {
    #region Private

    /// <summary>
    /// The inner device that every method delegates to; it is set once in the constructor.
    /// </summary>
    private WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.MPosControllerBCDImplementation _BCDDev = null; // dev
    private static int _uniqueDeviceId = 0x2000;

    #region Event

    /// <summary>
    /// Runs on whatever thread the inner device raises from. The device id is read before
    /// dispatching, and the handlers then run on the UI thread. A null invocation list is only
    /// logged, and the ?.Invoke below skips the call. With id 7 and status 3, the string is
    /// [{"deviceid": 7,"status": 3}].
    /// </summary>
    async void onStatusUpdateEvent(uint status)
    {
        Plugin.CyroviaMpXamarinSDK.Abstractions.MPosDebug.WriteLine("MPosControllerBCDImpl onStatusUpdateEvent, statusUpdateEvent?.Invoke, status = " + status);
        var deviceId = _BCDDev.DeviceID;
        await Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
        {
            if (System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<System.EventHandler<String>>.GetOrCreateEventRegistrationTokenTable(ref _statusUpdateEvent).InvocationList == null)
            {
                Plugin.CyroviaMpXamarinSDK.Abstractions.MPosDebug.WriteLine("MPosControllerBCDImpl onStatusUpdateEvent, statusUpdateEvent is null ");
            }
            String results = String.Concat("[{\"deviceid\": ", deviceId, ",");
            results = String.Concat(results, "\"status\": ", status, "}]");
            System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<System.EventHandler<String>>.GetOrCreateEventRegistrationTokenTable(ref _statusUpdateEvent).InvocationList?.Invoke(this, results);
        });
    }

    /// <summary>
    /// Encodes each byte as a decimal number in a JSON array: id 7 and bytes {1, 2, 255} give
    /// [{"deviceid": 7,"data": [1,2,255]}], and an empty array gives "data": []. Unlike the status
    /// path, it returns before building anything when no handler is registered.
    /// </summary>
    async void onDataEvent(byte[] data)
    {
        Plugin.CyroviaMpXamarinSDK.Abstractions.MPosDebug.WriteLine("MPosControllerBCDImpl onDataEvent, dataEvent?.Invoke, data = " + data.ToString() + "(" + data.Length + ")");
        await Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
            {
                if (System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<System.EventHandler<String>>.GetOrCreateEventRegistrationTokenTable(ref _dataEvent).InvocationList == null)
                {
                    Plugin.CyroviaMpXamarinSDK.Abstractions.MPosDebug.WriteLine("MPosControllerBCDImpl onDataEvent, dataEvent is null ");
                    return;
                }
                int deviceId = _BCDDev.DeviceID;
                String results = String.Concat("[{\"deviceid\": ", deviceId, ",");
                results += "\"data\": [";
                for (int i = 0; i < data.Length; ++i)
                {
                    results += String.Format("{0:d}", data[i]);
                    if (i != data.Length - 1)
                        results += ",";
                }
                results += "]}]";
                Plugin.CyroviaMpXamarinSDK.Abstractions.MPosDebug.WriteLine("MPosControllerBCDImpl onDataEvent, dataInJsonFormat = " + results);
                System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<System.EventHandler<String>>.GetOrCreateEventRegistrationTokenTable(ref _dataEvent).InvocationList?.Invoke(this, results);
            });
    }
    #endregion

    /// <summary>
    /// WinRT events need token-based add and remove. GetOrCreateEventRegistrationTokenTable creates
    /// these tables lazily on first use, so they stay null until an event is added, removed or
    /// raised.
    /// </summary>
    System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<System.EventHandler<String>> _statusUpdateEvent;
    System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<System.EventHandler<String>> _dataEvent;

    #endregion

    public event System.EventHandler<String> statusUpdateEvent
    {
        add
        {
            System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<System.EventHandler<String>>.GetOrCreateEventRegistrationTokenTable(ref _statusUpdateEvent).AddEventHandler(value);
        }
        remove
        {
            System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<System.EventHandler<String>>.GetOrCreateEventRegistrationTokenTable(ref _statusUpdateEvent).RemoveEventHandler(value);
        }
    }

    public event System.EventHandler<String> dataEvent
    {
        add
        {
            System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<System.EventHandler<String>>.GetOrCreateEventRegistrationTokenTable(ref _dataEvent).AddEventHandler(value);
        }
        remove
        {
            System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<System.EventHandler<String>>.GetOrCreateEventRegistrationTokenTable(ref _dataEvent).RemoveEventHandler(value);
        }
    }

    public MPosControllerBcdWrapper()
    {
        // Each wrapper takes the next id from a static counter starting at 0x2000, so the first
        // instance gets 0x2000 and the next 0x2001. The counter is taken atomically, so instances
        // built on different threads at once get different ids.
        _BCDDev = new Plugin.CyroviaMpXamarinSDK.MPosControllerBCDImplementation((int)Plugin.CyroviaMpXamarinSDK.Abstractions.MPosDeviceType.MPOS_DEVICE_DISPLAY, System.Threading.Interlocked.Increment(ref _uniqueDeviceId) - 1);
    }

    /// <summary>
    /// Ids 110 through 119 are passed through unchanged; any other id, such as 5 or 120, becomes
    /// 256. The inner events are hooked only when the open returns 0, so a failed open forwards
    /// nothing.
    /// </summary>
    public Windows.Foundation.IAsyncOperation<int> openService(uint deviceId, uint timeout)
    {
        return System.Threading.Tasks.Task.Run(async () =>
        {
            if (deviceId < 110u || deviceId >= 120u)
            {
                deviceId = 256;
            }

            int result = await _BCDDev.openService((int)deviceId, timeout);
            if (result == 0)
            {
                _BCDDev.statusUpdateEvent += onStatusUpdateEvent;
                _BCDDev.dataEvent += onDataEvent;
            }
            return result;
        }).AsAsyncOperation();
    }

    /// <summary>
    /// Unhooks the inner events before awaiting the close, so events the inner device raises during
    /// or after the close are not forwarded.
    /// </summary>
    public Windows.Foundation.IAsyncOperation<int> closeService(uint closeTimeout)
    {
        return System.Threading.Tasks.Task.Run(async () =>
        {
            _BCDDev.statusUpdateEvent -= onStatusUpdateEvent;
            _BCDDev.dataEvent -= onDataEvent;
            return await _BCDDev.closeService(closeTimeout);
        }).AsAsyncOperation();
    }

    /// <summary>
    /// The synchronous calls pass straight through and return the inner device's result or state.
    /// </summary>
    public int selectInterface(int interfaceType, string address)
    {
        return _BCDDev.selectInterface(interfaceType, address);
    }

    public int selectCommandMode(int commandMode)
    {
        return _BCDDev.selectCommandMode(commandMode);
    }

    public bool isOpen()
    {
        return _BCDDev.IsOpen;
    }

    public Windows.Foundation.IAsyncOperation<int> setTransaction(int transactionMode)
    {
        return System.Threading.Tasks.Task.Run(async () =>
        {
            return await _BCDDev.setTransaction(transactionMode);
        }).AsAsyncOperation();
    }

    public int getDeviceId()
    {
        return _BCDDev.DeviceID;
    }

    /// <summary>
    /// WinRT requires ReadOnlyArray on array parameters; it marks data as input only, and the bytes
    /// go unchanged to the inner device.
    /// </summary>
    public Windows.Foundation.IAsyncOperation<int> directIO([System.Runtime.InteropServices.WindowsRuntime.ReadOnlyArray] byte[] data)
    {
        return System.Threading.Tasks.Task.Run(async () =>
        {
            return await _BCDDev.directIO(data);
        }).AsAsyncOperation();
    }
    }

    #endregion
}
