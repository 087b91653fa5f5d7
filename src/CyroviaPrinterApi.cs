/*
 * Exposes a Windows Runtime printer class that forwards each call to the shared
 * CyroviaCordovaSDKHelper.Instance, mostly by running the helper inside Task.Run and returning the
 * result as an IAsyncOperation. Open stores the trimmed device name that Claim later passes to the
 * helper, so Open has to run before Claim. A successful Claim of a printer device wires that
 * printer's status and data callbacks to FireStatusUpdateEvent and FireDataEvent. Those two
 * methods raise the _statusUpdateEvent and _dataEvent WinRT events through one registration token
 * table per event. Integer result codes from the helper are passed back unchanged.
 */
namespace WinRT.EltaTix
{
    using System;
    using Windows.Foundation;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Windows.Foundation.Metadata;
    using System.Runtime.InteropServices.WindowsRuntime;

    [MarshalingBehavior(MarshalingType.Agile)]
    [Threading(ThreadingModel.Both)]
    [Version(65540u)]
    [Activatable(65540u)]
    sealed partial class CyroviaPrinterApi : ICyroviaPrinterAPIsClass
    {
        /// <summary>
        /// Unlike most members here, this runs synchronously. A null deviceName throws at Trim
        /// before the helper is reached. The helper gets the name as passed, while DeviceName keeps
        /// the trimmed copy that Claim uses.
        /// </summary>
        public int Open(string deviceName)
        {
            DeviceName = deviceName.Trim();
            return CyroviaCordovaSDKHelper.Instance.Open(deviceName);
        }

        public IAsyncOperation<int> Claim(int timeout)
        {
            return Task.Run(async () =>
            {
                // Zero and negative timeouts become 0 before the unsigned cast, so -5 gives 0 and
                // 3000 gives 3000u, and no negative value wraps to a large uint.
                int result = await CyroviaCordovaSDKHelper.Instance.Claim(DeviceName, timeout > 0 ? (uint)timeout : 0);
                // The claimed printer's status and data reach this object's events.
                if (result == 0 && CyroviaCordovaSDKHelper.MposDeviceObj is Plugin.CyroviaMpXamarinSDK.Abstractions.MPosControllerPrinter printer)
                {
                    // Removing the handlers before adding them keeps a second successful Claim
                    // from attaching them twice, which would raise each event twice per printer
                    // callback.
                    printer.statusUpdateEvent -= FireStatusUpdateEvent;
                    printer.dataEvent -= FireDataEvent;
                    printer.statusUpdateEvent += FireStatusUpdateEvent;
                    printer.dataEvent += FireDataEvent;
                }
                return result;
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> Release()
        {
            // Task.Run moves the helper call onto the thread pool, and AsAsyncOperation turns the
            // Task<int> into the WinRT IAsyncOperation<int> that callers across the ABI can await.
            // The other wrappers follow the same pattern.
            return Task.Run(async () => await CyroviaCordovaSDKHelper.Instance.Release()).AsAsyncOperation();
        }

        public IAsyncOperation<int> Close()
        {
            return Task.Run(async () => await CyroviaCordovaSDKHelper.Instance.Close()).AsAsyncOperation();
        }

        public IAsyncOperation<int> AddEntry(string deviceName, string interfaceType, string address)
        {
            return Task.Run(async () => await CyroviaCordovaSDKHelper.Instance.AddEntry(deviceName, interfaceType, address)).AsAsyncOperation();
        }

        public IAsyncOperation<int> DirectIO([ReadOnlyArray] byte[] data)
        {
            return Task.Run(async () => await CyroviaCordovaSDKHelper.Instance.DirectIO(data)).AsAsyncOperation();
        }

        public IAsyncOperation<int> CheckHealth(int level)
        {
            return Task.Run(async () => await CyroviaCordovaSDKHelper.Instance.CheckHealth(level)).AsAsyncOperation();
        }

        public IAsyncOperation<int> PageModePrint(int mode)
        {
            return Task.Run(async () => await CyroviaCordovaSDKHelper.Instance.PageModePrint(mode)).AsAsyncOperation();
        }

        public IAsyncOperation<int> MarkFeed()
        {
            // Sends the single form-feed byte straight through DirectIO, so the result is the
            // DirectIO code.
            return Task.Run(async () => await CyroviaCordovaSDKHelper.Instance.DirectIO(
                new byte[]{
                    (byte)0x0C, //FF
                }
            )).AsAsyncOperation();
        }

        public IAsyncOperation<int> CutPaper(int percentage)
        {
            return Task.Run(async() => {
                int rc1 = 0;
                int rc2 = 0;

                // Only a value of 100 or more selects the first sequence. Every smaller value,
                // including 0 and negatives, selects the second. For example, 100 sends 08 56 01
                // and 50 sends 1D 56 00.
                if (percentage >= 100)
                {
                    rc1 = await CyroviaCordovaSDKHelper.Instance.DirectIO(
                        new byte[]{
                            (byte)0x08, //BS
                            (byte)0x56, //'V'
                            (byte)0x01, // full cut
                        }
                    );
                }
                else
                {
                    rc2 = await CyroviaCordovaSDKHelper.Instance.DirectIO(
                            new byte[]{
                            (byte)0x1D, //GS
                            (byte)0x56, //'V'
                            (byte)0x00, //partial cut
                        }
                    );
                }

                // Each call sets only one of rc1 and rc2, and the same percentage test chooses
                // which one to return, so the result is that single DirectIO code.
                return percentage >= 100 ? rc1 : rc2;
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> TransactionPrint(int mode)
        {
            return Task.Run(async () => await CyroviaCordovaSDKHelper.Instance.TransactionPrint(mode)).AsAsyncOperation();
        }

        public IAsyncOperation<IList<CyroviaDeviceInfoEntry>> GetEntry()
        {
            // The lambda is not async, so the helper call itself runs on the thread pool and its
            // return value becomes the operation's result.
            return Task.Run(() => CyroviaCordovaSDKHelper.Instance.GetEntry()).AsAsyncOperation();
        }

        public IAsyncOperation<bool> GetDeviceEnable()
        {
            return Task.Run(() => CyroviaCordovaSDKHelper.Instance.GetDeviceEnable()).AsAsyncOperation();
        }

        public IAsyncOperation<string> GetPairedDevice()
        {
            return Task.Run(async () => await CyroviaCordovaSDKHelper.Instance.GetPairedDevice()).AsAsyncOperation();
        }

        public IAsyncOperation<string> GetNetworkDevice(bool wireless, int searchTime)
        {
            return Task.Run(async() => await CyroviaCordovaSDKHelper.Instance.GetNetworkDevice(wireless, searchTime)).AsAsyncOperation();
        }

        public IAsyncOperation<int> GetPrinterStatus()
        {
            return Task.Run(async () => await CyroviaCordovaSDKHelper.Instance.GetPrinterStatus()).AsAsyncOperation();
        }

        /// <summary>
        /// This runs synchronously: the helper's code is returned directly, with no Task.Run.
        /// </summary>
        public int SetCharacterSet(int characterSet)
        {
            return CyroviaCordovaSDKHelper.Instance.SetCharacterSet(characterSet);
        }

        public IAsyncOperation<int> SetDeviceEnable(bool enable)
        {
            return Task.Run(() => CyroviaCordovaSDKHelper.Instance.SetDeviceEnable(enable)).AsAsyncOperation();
        }

        public IAsyncOperation<int> SetPageModePrintDirection(int direction)
        {
            return Task.Run(async () => await CyroviaCordovaSDKHelper.Instance.SetPageModePrintDirection(direction)).AsAsyncOperation();
        }

        public IAsyncOperation<int> SetPageModePrintArea(int x, int y, int width, int height)
        {
            return Task.Run(async () => await CyroviaCordovaSDKHelper.Instance.SetPageModePrintArea(x, y, width, height)).AsAsyncOperation();
        }

        public IAsyncOperation<int> SetPageModeVerticalPosition(int y)
        {
            return Task.Run(async () => await CyroviaCordovaSDKHelper.Instance.SetPageModeVerticalPosition(y)).AsAsyncOperation();
        }

        public IAsyncOperation<int> SetPageModeHorizontalPosition(int x)
        {
            return Task.Run(async () => await CyroviaCordovaSDKHelper.Instance.SetPageModeHorizontalPosition(x)).AsAsyncOperation();
        }

        public IAsyncOperation<int> PrintNormal(string data)
        {
            // The string goes to the helper as given; nothing is checked or encoded here.
            return Task.Run(async () => await CyroviaCordovaSDKHelper.Instance.PrintNormal(data)).AsAsyncOperation();
        }

        public IAsyncOperation<int> PrintBarCode(string data, int symbology, int height, int width, int alignment, int hriPosition)
        {
            return Task.Run(async () => await CyroviaCordovaSDKHelper.Instance.PrintBarCode(data, symbology, height, width, alignment, hriPosition)).AsAsyncOperation();
        }

        public IAsyncOperation<int> printBitmapWithURL(string url, int width, int alignment)
        {
            // The URL, width and alignment go to the helper as given, with no range or format
            // check in this class.
            return Task.Run(async () => await CyroviaCordovaSDKHelper.Instance.PrintBitmapWithURL(url, width, alignment)).AsAsyncOperation();
        }

        public IAsyncOperation<int> printBitmapWithBase64(string base64String, int width, int alignment)
        {
            return Task.Run(async () => await CyroviaCordovaSDKHelper.Instance.PrintBitmapWithBase64(base64String, width, alignment)).AsAsyncOperation();
        }

        /// <summary>
        /// Event to handle data
        /// </summary>
        public event EventHandler<object> _dataEvent
        {
            add
            {
                // The token table is created lazily through the ref field on first use.
                EventRegistrationTokenTable<EventHandler<object>>.GetOrCreateEventRegistrationTokenTable(ref this.dataEventTokenTable).AddEventHandler(value);
            }
            remove
            {
                // Removal goes through the same lazily created table, so a remove before any add
                // still creates it.
                EventRegistrationTokenTable<EventHandler<object>>.GetOrCreateEventRegistrationTokenTable(ref this.dataEventTokenTable).RemoveEventHandler(value);
            }
        }

        /// <summary>
        /// Event to handle status
        /// </summary>
        public event EventHandler<object> _statusUpdateEvent
        {
            add
            {
                EventRegistrationTokenTable<EventHandler<object>>.GetOrCreateEventRegistrationTokenTable(ref this.statusUpdateEventTokenTable).AddEventHandler(value);
            }
            remove
            {
                EventRegistrationTokenTable<EventHandler<object>>.GetOrCreateEventRegistrationTokenTable(ref this.statusUpdateEventTokenTable).RemoveEventHandler(value);
            }
        }

        private void FireStatusUpdateEvent(uint status)
        {
            // Handlers run on a thread-pool task, so the printer's callback returns without
            // waiting for them. InvocationList is null when no handler is registered, and ?. then
            // skips the call. The uint status is boxed into the object argument.
            Task.Run(() => { EventRegistrationTokenTable<EventHandler<object>>.GetOrCreateEventRegistrationTokenTable(ref this.statusUpdateEventTokenTable).InvocationList?.Invoke(this, status); });
        }

        private void FireDataEvent(byte[] data)
        {
            // This works like the status path, except that the event argument is the byte[]
            // reference received from the printer, with no copy made here.
            Task.Run(() => { EventRegistrationTokenTable<EventHandler<object>>.GetOrCreateEventRegistrationTokenTable(ref this.dataEventTokenTable).InvocationList?.Invoke(this, data); });
        }

        /// <summary>
        /// The name Open was given, which Claim claims.
        /// </summary>
        private string DeviceName { get; set; }

        /// <summary>
        /// Both tables stay null until the first add, remove or fire call creates them through the
        /// ref parameter.
        /// </summary>
        private System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<System.EventHandler<object>> dataEventTokenTable;
        private System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<System.EventHandler<object>> statusUpdateEventTokenTable;
    }
}
