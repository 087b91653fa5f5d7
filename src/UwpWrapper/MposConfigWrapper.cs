/*
 * Wraps a configuration-lookup MposConfigurationImplementation in a WinRT-facing class, and every
 * public call forwards to that one device object. Asynchronous calls run on the thread pool and
 * come back as IAsyncOperation values; results that arrive through callbacks are captured in a
 * local variable and returned. Once openService succeeds, status and data notifications from the
 * device are turned into small JSON strings and raised on the main view's UI dispatcher.
 * openService must therefore succeed before either event can fire.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.ApplicationModel.Core;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.UwpWrapper
{
    public sealed class MposConfigWrapper : IMposConfigImplClass
	{
        private MposConfigurationImplementation _configDev = null;
        /// <summary>
        /// Token tables let WinRT callers add and remove handlers by registration token;
        /// InvocationList is null while no handler is attached.
        /// </summary>
        private readonly EventRegistrationTokenTable<EventHandler<string>> _statusUpdateEvent = new EventRegistrationTokenTable<EventHandler<string>>();
        public event EventHandler<string> statusUpdateEvent
        {
            add
            {
                _statusUpdateEvent.AddEventHandler(value);
            }
            remove
            {
                _statusUpdateEvent.RemoveEventHandler(value);
            }
        }
        private readonly EventRegistrationTokenTable<EventHandler<string>> _dataEvent = new EventRegistrationTokenTable<EventHandler<string>>();
        public event EventHandler<string> dataEvent
        {
            add
            {
                this._dataEvent.AddEventHandler(value);
            }
            remove
            {
                this._dataEvent.RemoveEventHandler(value);
            }
        }
        /// <summary>
        /// Shared by all instances, so each wrapper gets a distinct id. It is never reset.
        /// </summary>
        private static int _uniqueDeviceId = 1024;

		public MposConfigWrapper()
		{
            // Interlocked.Increment returns the new value, so subtracting 1 gives the value before
            // the increment: the first instance gets 1024 and the second gets 1025, even when they
            // are built on different threads.
            _configDev = new MposConfigurationImplementation((int)MPosDeviceType.MPOS_DEVICE_CONFIG_LOOKUP, System.Threading.Interlocked.Increment(ref _uniqueDeviceId) - 1);
        }

        /// <summary>
        /// async void, because it is attached as a device callback; nothing awaits it.
        /// </summary>
        private async void onStatusUpdateEvent(UInt32 status)
        {
            MPosDebug.WriteLine("MposConfigImpl onStatusUpdateEvent, statusUpdateEvent?.Invoke, status = " + status);

            // Direct command mode reports -1 instead of the device id.
            int deviceId = _configDev.CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_DIRECT ? -1 : _configDev.DeviceID;
            // Handlers always run on the main view's UI thread, whichever thread raised the
            // notification.
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
            {
                if (this._statusUpdateEvent.InvocationList == null)
                {
                    MPosDebug.WriteLine("MposConfigImpl onStatusUpdateEvent, statusUpdateEvent is null ");
                    return;
                }

                // Example: device id 1024 and status 3 give [{"deviceid": 1024,"status": 3}].
                string message = "[{\"deviceid\": " + deviceId + ",";
                message += "\"status\": " + status + "}]";

                this._statusUpdateEvent.InvocationList(this, message);
            });
	    }

        private async void onDataEvent(byte[] data)
        {
            MPosDebug.WriteLine("MposConfigImpl onDataEvent, dataEvent?.Invoke, data = " + data);

            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
            {
                if (this._dataEvent.InvocationList == null)
                {
                    MPosDebug.WriteLine("MposConfigImpl onDataEvent, dataEvent is null ");
                    return;
                }

                // The id is read on the UI thread here, whereas the status path reads it before
                // dispatching.
                int deviceId = _configDev.CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_DIRECT ? -1 : _configDev.DeviceID;
                string message = "[{\"deviceid\": " + deviceId + ",";

                message += "\"data\": [";
                // Each byte is written as a decimal number with a comma between items. For
                // example, {1, 255} gives "data": [1,255], and an empty array gives "data": [].
                for (int i = 0; i < data.Length; i++)
                {
                    message += String.Format("{0:d}", data[i]);
                    if (i != (data.Length - 1))
                    {
                        message += ",";
                    }
                }
                message += "]}]";

                MPosDebug.WriteLine("MposConfigImpl onDataEvent, dataInJsonFormat = " + message);

                this._dataEvent.InvocationList(this, message);
            });
		}

        public IAsyncOperation<int> openService(uint deviceId, uint timeout)
        {
            // Runs on the thread pool, and AsAsyncOperation exposes the Task to WinRT callers.
            return Task.Run<int>(async () =>
            {
                deviceId = 0;
                int status = await _configDev.openService(deviceId, timeout);
                // The device's events are attached only after a successful open (status 0), so a
                // failed open raises no notifications.
                if (status == 0)
                {
                    _configDev.statusUpdateEvent += onStatusUpdateEvent;
                    _configDev.dataEvent += onDataEvent;
                }
                return status;
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> closeService(uint closeTimeout)
        {
            return Task.Run<int>(async () =>
            {
                return await _configDev.closeService(closeTimeout);
            }).AsAsyncOperation();
        }

        public int selectInterface(int interfaceType, string address)
        {
            return _configDev.selectInterface(interfaceType, address);
        }

        public int selectCommandMode(int commandMode)
        {
            return _configDev.selectCommandMode(commandMode);
        }

        /// <summary>
        /// Returns null if the device never invokes the callback. The int array is returned as an
        /// IList&lt;int&gt;.
        /// </summary>
        public IAsyncOperation<IList<int>> searchDevices()
        {
            return Task.Run<IList<int>>(async () =>
            {
                int[] devList = null;
                await _configDev.searchDevices(list =>
                {
                    devList = list;
                });
                return devList;
            }).AsAsyncOperation();
        }

        public bool isOpen()
        {
            return _configDev.IsOpen;
        }

        /// <summary>
        /// The values come only from the callback; they stay null if it is not called before the
        /// await completes.
        /// </summary>
        public IAsyncOperation<IList<int>> getSerialConfig(int targetDeviceID)
        {
            return Task.Run<IList<int>>(async () =>
            {
                int[] serialConfigValues = null;

                await _configDev.getSerialConfig(targetDeviceID, values =>
                {
                    serialConfigValues = values;
                });

                return serialConfigValues;
            }).AsAsyncOperation();
        }
        public IAsyncOperation<int> setSerialConfig(int devID, int baudRate, int dataBit, int stopBit, int parityBit, int flowControl)
        {
            return Task.Run<int>(async () =>
            {
                return await _configDev.setSerialConfig(devID, baudRate, dataBit, stopBit, parityBit, flowControl);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// The serial number is null if the callback is not invoked.
        /// </summary>
        public IAsyncOperation<string> getBgateSerialNumber()
        {
            return Task.Run<string>(async () =>
            {
                string serialNumber = null;

                await _configDev.getBgateSerialNumber(sn =>
                {
                    serialNumber = sn;
                });

                return serialNumber;
            }).AsAsyncOperation();
        }
    }
}
