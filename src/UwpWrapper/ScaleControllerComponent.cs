 /*
  * Exposes a scale device implementation through a Windows Runtime class by forwarding each call
  * to one private instance created in the constructor. Asynchronous calls run on the thread pool
  * via Task.Run and return the device's integer result code as an IAsyncOperation<int>. After
  * openService succeeds, the device's status and data callbacks are marshalled onto the main
  * view's dispatcher and raised again as JSON strings through statusUpdateEvent and dataEvent.
  * closeService detaches those callbacks before it closes the device.
  */
 using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Port.Based;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.UI.Core;

using System;
using System.Threading.Tasks;

namespace WinRT.EltaTix.UwpWrapper
{
    public sealed class ScaleControllerComponent
    {
        private static int _uniqueDeviceId = 2048;

        private WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.MPosControllerScaleImplementation _scaleDev;

        public event EventHandler<string> statusUpdateEvent;
        public event EventHandler<string> dataEvent;

        public ScaleControllerComponent()
        {
            // Interlocked.Increment returns the incremented value, so subtracting one gives the
            // value before the increment. The first instance gets 2048 and the next gets 2049, and
            // the ids stay distinct even across threads.
            _scaleDev = new WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.MPosControllerScaleImplementation((int)WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions.MPosDeviceType.MPOS_DEVICE_SCALE, System.Threading.Interlocked.Increment(ref _uniqueDeviceId) - 1);
        }

        private async void onStatusUpdateEvent(uint status)
        {
            MPosDebug.WriteLine("MPosControllerScaleImpl onStatusUpdateEvent, statusUpdateEvent?.Invoke, status = " + status);
            // The id is read on the callback's thread, before the switch to the dispatcher, and
            // the lambda captures it.
            int deviceId = _scaleDev.DeviceID;

            // Subscribers are invoked on the main view's UI thread, so their handlers can touch UI
            // elements directly.
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                // Unlike the check in onDataEvent, this one only logs. The null-conditional invoke
                // below turns a missing subscriber into a no-op.
                if (statusUpdateEvent == null)
                {
                    MPosDebug.WriteLine("MPosControllerScaleImpl onStatusUpdateEvent, statusUpdateEvent is null ");
                }
                // For device id 2048 and status 3, the payload is [{"deviceid": 2048,"status":
                // 3}].
                string statusInJsonFormat = "[{\"deviceid\": " + deviceId + ",";
                statusInJsonFormat += "\"status\": " + status + "}]";
                statusUpdateEvent?.Invoke(this, statusInJsonFormat);
            });
        }

        private async void onDataEvent(byte[] data)
        {
            MPosDebug.WriteLine("MPosControllerScaleImpl onDataEvent, dataEvent?.Invoke, data = " + data);

            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                if (dataEvent == null)
                {
                    MPosDebug.WriteLine("MPosControllerScaleImpl onDataEvent, dataEvent is null ");
                    return;
                }

                int deviceId = _scaleDev.DeviceID;
                string dataInJsonFormat = "[{\"deviceid\": " + deviceId + ",";
                dataInJsonFormat += "\"data\": [";
                // Each byte is written as an unsigned decimal, with commas between values and none
                // at the end. For example, {1, 255} gives "data": [1,255], and an empty array
                // gives "data": [].
                for (int i = 0; i < data.Length; i++)
                {
                    dataInJsonFormat += String.Format("{0:d}", data[i]);
                    if (i != data.Length - 1)
                    {
                        dataInJsonFormat += ",";
                    }
                }
                dataInJsonFormat += "]}]";
                MPosDebug.WriteLine("MPosControllerScaleImpl onDataEvent, dataInJsonFormat = " + dataInJsonFormat);
                dataEvent?.Invoke(this, dataInJsonFormat);
            });
        }

        public IAsyncOperation<int> openService(uint deviceId, uint timeout)
        {
            return Task.Run(async () =>
            {
                // Ids from 130 through 139 pass through unchanged. Any other value, such as 0 or
                // 140, is replaced with 256 before the device is opened.
                if (deviceId < 130 || deviceId >= 140)
                {
                    deviceId = 256;
                }

                int returnValue = await _scaleDev.openService((int)deviceId, timeout);

                // The callbacks are wired only on success, so a failed open raises no events from
                // this wrapper.
                if (returnValue == MPosFunctionReturnValue.MPOS_SUCCESS)
                {
                    /* Add Event Listener */
                    _scaleDev.statusUpdateEvent += onStatusUpdateEvent;
                    _scaleDev.dataEvent += onDataEvent;
                }
                return returnValue;
            }).AsAsyncOperation<int>();
        }

        public IAsyncOperation<int> closeService(uint closeTimeout)
        {
            return Task.Run(async () =>
            {
                /* Remove Event Listener */
                _scaleDev.statusUpdateEvent -= onStatusUpdateEvent;
                _scaleDev.dataEvent -= onDataEvent;

                return await _scaleDev.closeService(closeTimeout);
            }).AsAsyncOperation<int>();
        }

        /// <param name="interfaceType">選択されるインターフェースの種別</param>
        /// <param name="address">Address of equipment</param>
        public int selectInterface(int interfaceType, String address)
        {
            return _scaleDev.selectInterface(interfaceType, address);
        }

        /// <summary>
        /// ある特定のデバイスクラスでデータの転送手段が変わる機器がある。
        /// 選択されたデバイスクラスタイプの初期化をおこなった後、実際には、selectCommandModeを実行する。
        /// </summary>
        /// <param name="commandMode">選択するコマンドモード種別</param>
        /// <returns>MPOS_SUCCESS：成功 MPOS_E_NOSUPPORT：失敗 MPOS_E_FAILURE：失敗
        ///    MPOS_E_ILLEGAL：失敗 MPOS_E_PARAM：失敗 MPOS_E_EXTEND：失敗
        /// </returns>
        public int selectCommandMode(int commandMode)
        {
            return _scaleDev.selectCommandMode(commandMode);
        }

        public bool isOpen()
        {
            return _scaleDev.IsOpen;
        }

        public IAsyncOperation<int> setTransaction(int transactionMode)
        {
            return Task.Run(async () =>                
            {
                return await _scaleDev.setTransaction(transactionMode);
            }).AsAsyncOperation<int>();
        }

        public int getDeviceId()
        {
            return _scaleDev.DeviceID;
        }

        /// <summary>
        /// ReadOnlyArray marks the array as input-only, because the Windows Runtime requires array
        /// parameters to declare a direction.
        /// </summary>
        public IAsyncOperation<int> directIO([global::System.Runtime.InteropServices.WindowsRuntime.ReadOnlyArray()] Byte[] data)
        {
            return Task.Run(async () =>
            {
                return await _scaleDev.directIO(data);
            }).AsAsyncOperation<int>();
        }
    }
}
