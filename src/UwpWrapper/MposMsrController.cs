/*
 * Wraps an inner reader object in a Windows Runtime class: synchronous calls are forwarded
 * directly, and asynchronous ones run under Task.Run and come back as IAsyncOperation<int>.
 * openService subscribes to the inner object's status and data events only when opening succeeds,
 * and closeService unsubscribes before closing, so callbacks are relayed only between those two
 * calls. Each callback builds a small JSON array string holding the inner device id and the
 * payload. It then queues work on the main view's UI thread to raise statusUpdateEvent or
 * dataEvent. Both events keep their handlers in EventRegistrationTokenTable fields, reached by the
 * accessors and the callbacks through GetOrCreateEventRegistrationTokenTable.
 */
#pragma warning disable 169 // warning CS0169: The field '...' is never used
#pragma warning disable 108 // warning CS0108: '...' hides inherited member '...'. Use the new keyword if hiding was intended.
#pragma warning disable 114 // warning CS0114: '...' hides inherited member '...'. To make the current member override that implementation, add the override keyword. Otherwise add the new keyword.
#pragma warning disable 649 // warning CS0649: Field '...' is never assigned to, and will alsways have its default value null
#pragma warning disable 67 // warning CS0067: The event '...' is never used
#pragma warning disable 1591 // Disable warning for missing XML comments

using System;

namespace WinRT.EltaTix.UwpWrapper
{
    /// <summary>
    /// The metadata marks the class as activatable, usable from either threading model and agile in
    /// marshaling.
    /// </summary>
    [global::Windows.Foundation.Metadata.Activatable(65540)]
    [global::Windows.Foundation.Metadata.Threading(Windows.Foundation.Metadata.ThreadingModel.Both)]
    [global::Windows.Foundation.Metadata.MarshalingBehavior(Windows.Foundation.Metadata.MarshalingType.Agile)]
    [global::Windows.Foundation.Metadata.Version(65540)]
    public sealed class MposMsrController : global::WinRT.EltaTix.UwpWrapper.IMPosControllerMSRImplClass
    {
        /// <summary>
        /// Shared by all instances. The constructor's increment-minus-one gives 2048 to the first
        /// controller, 2049 to the second, and so on.
        /// </summary>
        static int _uniqueDeviceId = 2048;

        /// <summary>
        /// The inner device that every member forwards to. It is set once in the constructor and
        /// not replaced anywhere in this class.
        /// </summary>
        private global::WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.MPosControllerMSRImplementation _msrDev;

        public event global::System.EventHandler<string> statusUpdateEvent
        {
            add
            {
                
                // GetOrCreateEventRegistrationTokenTable creates the table in _statusUpdateEvent
                // on first use, so the first add works even though the field starts null.
                global::System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<global::System.EventHandler<string>>
                .GetOrCreateEventRegistrationTokenTable(ref _statusUpdateEvent)
                .AddEventHandler(value);
            }
            remove
            {
                // Removal looks the handler up in the same lazily created table. Removing before
                // any add just creates an empty table.
                global::System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<global::System.EventHandler<string>>.
                    GetOrCreateEventRegistrationTokenTable(ref _statusUpdateEvent)
                    .RemoveEventHandler(value);
            }
        }
        /// <summary>
        /// Backing store for statusUpdateEvent. It stays null until the first add, remove or raise
        /// creates it.
        /// </summary>
        private global::System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<global::System.EventHandler<string>> _statusUpdateEvent;
        public event global::System.EventHandler<string> dataEvent
        {
            add
            {
                
                global::System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<global::System.EventHandler<string>>
                .GetOrCreateEventRegistrationTokenTable(ref _dataEvent)
                .AddEventHandler(value);
            }
            remove
            {
                global::System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<global::System.EventHandler<string>>.
                    GetOrCreateEventRegistrationTokenTable(ref _dataEvent)
                    .RemoveEventHandler(value);
            }
        }
        /// <summary>
        /// Backing store for dataEvent, created lazily in the same way as _statusUpdateEvent.
        /// </summary>
        private global::System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<global::System.EventHandler<string>> _dataEvent;
        public MposMsrController()
        {
            // The inner reader is created with the fixed value 30 and the next free id; the id
            // is taken atomically, so controllers built concurrently get different ids.
            _msrDev = new global::WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.MPosControllerMSRImplementation((int)global::WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions.MPosDeviceType.MPOS_DEVICE_MSR, global::System.Threading.Interlocked.Increment(ref _uniqueDeviceId) - 1);
        }
        /// <summary>
        /// Attached to the inner reader in openService. deviceId is read here on the calling thread
        /// and captured by the local function, which runs later on the UI thread.
        /// </summary>
        private async void onStatusUpdateEvent(uint status)
        {
            global::WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions.MPosDebug.WriteLine("MPosControllerMSRImpl onStatusUpdateEvent, statusUpdateEvent?.Invoke, status = " + status);

            int deviceId = _msrDev.DeviceID;

            void statusUpdateLambda()
            {
                // InvocationList is null when no handler is registered. This branch only logs, and
                // the null-conditional Invoke below then does nothing.
                if ( global::System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<global::System.EventHandler<string>>.
                GetOrCreateEventRegistrationTokenTable(ref _statusUpdateEvent).InvocationList == null)
                {
                    global::WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions.MPosDebug.WriteLine("MPosControllerMSRImpl onStatusUpdateEvent, statusUpdateEvent is null ");
                }

                String statusInJsonFormat;
                // For device id 2048 and status 3 the result is [{"deviceid": 2048,"status": 3}].
                // Both values are numbers, so plain concatenation needs no escaping.
                statusInJsonFormat = "[{" + "\"deviceid\": " + deviceId + ",";
                statusInJsonFormat = statusInJsonFormat + "\"status\": " + status + "}]";
                global::System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<global::System.EventHandler<string>>.
                GetOrCreateEventRegistrationTokenTable(ref _statusUpdateEvent).InvocationList?.Invoke(this, statusInJsonFormat);
            }

            // Raising is queued on the main view's dispatcher at normal priority, so subscribers
            // run on the UI thread whichever thread delivered the status.
            await global::Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(global::Windows.UI.Core.CoreDispatcherPriority.Normal, statusUpdateLambda);
        }
        /// <summary>
        /// Unlike the status path, the device id here is read inside the dispatched function, at
        /// the time it runs on the UI thread.
        /// </summary>
        private async void onDataEvent(byte[] data)
        {
            global::WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions.MPosDebug.WriteLine("MPosControllerMSRImpl onDataEvent, dataEvent?.Invoke, data = " + data);

            void dataLambda()
            {
                // With no subscribers this returns early and skips building the JSON entirely.
                if (global::System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<global::System.EventHandler<string>>.
                    GetOrCreateEventRegistrationTokenTable(ref _dataEvent).InvocationList == null)
                {
                    global::WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions.MPosDebug.WriteLine("MPosControllerMSRImpl onDataEvent, dataEvent is null ");
                    return;
                }

                int i;
                int deviceId = _msrDev.DeviceID;
                string dataString;
                dataString = "[{" + "\"deviceid\": " + deviceId + ",";
                dataString += "\"data\": [";
                // Each byte is written as a decimal number, with a comma between values but none
                // after the last. Bytes {1, 2, 255} give [{"deviceid": 2048,"data": [1,2,255]}],
                // and an empty array gives "data": [].
                for (i = 0; i < data.Length; i++)
                {
                    dataString += string.Format("{0:d}", data[i]);
                    if (i != data.Length - 1)
                    {
                        dataString += ",";
                    }
                }
                dataString = dataString + "]}]";
                global::WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions.MPosDebug.WriteLine("MPosControllerMSRImpl onDataEvent, dataInJsonFormat = " + dataString);
                global::System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<global::System.EventHandler<string>>.
                    GetOrCreateEventRegistrationTokenTable(ref _dataEvent).InvocationList?.Invoke(this, dataString);
            }

            await global::Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(global::Windows.UI.Core.CoreDispatcherPriority.Normal, dataLambda);

        }
        /// <summary>
        /// The body runs on the thread pool through Task.Run, and AsAsyncOperation turns the
        /// resulting Task&lt;int&gt; into the Windows Runtime operation returned to callers.
        /// </summary>
        public global::Windows.Foundation.IAsyncOperation<int> openService(uint deviceId, uint timeout)
        {
            return global::System.Threading.Tasks.Task.Run(async () => 
            {
                // Any id outside 30 to 39 is replaced before being cast to int: 35 passes through
                // unchanged, while 5 or 40 become 256.
                if(deviceId < 30 || deviceId >= 40)
                {
                    deviceId = 256;
                }
                var openReturnValue = await _msrDev.openService((int)deviceId, timeout);
                // Handlers are attached to the inner reader only after a zero return, so a failed
                // open, or a second open while open, leaves no subscriptions behind.
                if (openReturnValue == 0)
                {
                    _msrDev.statusUpdateEvent += onStatusUpdateEvent;

                    _msrDev.dataEvent += onDataEvent;

                    }

                return openReturnValue;
            }
             ).AsAsyncOperation();
        }

        /// <summary>
        /// Handlers are detached before the inner close is awaited, so no further status or data is
        /// relayed once closing starts, whatever the close returns.
        /// </summary>
        public global::Windows.Foundation.IAsyncOperation<int> closeService(uint closeTimeout)
        {
            return global::System.Threading.Tasks.Task.Run(async () =>
            {
                _msrDev.statusUpdateEvent -= onStatusUpdateEvent;
                _msrDev.dataEvent -= onDataEvent;
                return await _msrDev.closeService(closeTimeout);
            }

            ).AsAsyncOperation();
        }
        /// <summary>
        /// Forwarded synchronously, and the inner result is returned unchanged.
        /// </summary>
        public int selectInterface(int interfaceType, string address)
        {
            return _msrDev.selectInterface(interfaceType, address);
        }
        public int selectCommandMode(int commandMode)
        {
            return _msrDev.selectCommandMode(commandMode);
        }
        /// <summary>
        /// Reports the inner reader's state directly, so it reflects whatever openService and
        /// closeService did there.
        /// </summary>
        public bool isOpen()
        {
            return _msrDev.IsOpen;
        }
        /// <summary>
        /// Wrapped the same way as openService, and the inner return value is passed through as is.
        /// </summary>
        public global::Windows.Foundation.IAsyncOperation<int> setTransaction(int transactionMode)
        {
            return global::System.Threading.Tasks.Task.Run(async () =>
            {
                return await _msrDev.setTransaction(transactionMode);
            }

            ).AsAsyncOperation();
        }

        /// <summary>
        /// Returns the id assigned in the constructor, the same value written into every status and
        /// data JSON string.
        /// </summary>
        public int getDeviceId()
        {
            return _msrDev.DeviceID;
        }
        /// <summary>
        /// ReadOnlyArray tells the Windows Runtime projection that the caller's array is only read.
        /// The same array is handed on to the inner directIO.
        /// </summary>
        public global::Windows.Foundation.IAsyncOperation<int> directIO([global::System.Runtime.InteropServices.WindowsRuntime.ReadOnlyArray()] byte[] data)
        {
            return global::System.Threading.Tasks.Task.Run(async () =>
            {
                return await _msrDev.directIO(data);
            }

            ).AsAsyncOperation();
        }
    }
}
