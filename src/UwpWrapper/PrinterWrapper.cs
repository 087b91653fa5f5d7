/*
 * Exposes a printer device to Windows Runtime callers by forwarding each call to one
 * MPosDevicePrinterImplementation held for the life of the wrapper. Device calls that are awaited
 * run on the thread pool and come back as IAsyncOperation results, while a few setters return the
 * device's int result directly. A successful openService subscribes to the device's status and
 * data events, and closeService unsubscribes them. In between, each device event is raised again
 * on the main view's UI thread as a JSON array string that carries the device ID. No method here
 * checks isOpen before forwarding a call.
 */
using System;

namespace WinRT.EltaTix.UwpWrapper {
    /// <summary>
    /// Activatable lets Windows Runtime clients create the class through its parameterless
    /// constructor, and the agile and both-threading markers let an instance be called from any
    /// apartment.
    /// </summary>
    [Windows.Foundation.Metadata.MarshalingBehavior(Windows.Foundation.Metadata.MarshalingType.Agile)]
    [Windows.Foundation.Metadata.Threading(Windows.Foundation.Metadata.ThreadingModel.Both)]
    [Windows.Foundation.Metadata.Version(65540u)]
    [Windows.Foundation.Metadata.Activatable(65540u)]
    public sealed class PrinterWrapper : IMPosDevicePrinterImplClass {
        /// <summary>
        /// Seed for the second argument handed to each new device; every constructed wrapper takes
        /// the current value and bumps it, so the first instance gets 256 and the next 257. The
        /// increment is atomic, so wrappers built on two threads at once get different values.
        /// </summary>
        private static int _uniqueDeviceId = 256;
        /// <summary>
        /// The one device that every member forwards to; it is assigned only in the constructor, so
        /// isOpen and getDeviceId always report on this same device.
        /// </summary>
        private WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.MPosDevicePrinterImplementation _printerDev;

        /// <summary>
        /// Raised on the main view's UI thread with a one-element JSON array holding deviceid and
        /// status; it is only wired up between a successful openService and closeService.
        /// </summary>
        public event EventHandler<string> statusUpdateEvent;
        /// <summary>
        /// Raised on the UI thread with the received bytes written as a JSON array of decimal
        /// numbers, next to deviceid.
        /// </summary>
        public event EventHandler<string> dataEvent;

        public PrinterWrapper() {
            // Interlocked.Increment returns the new value, so subtracting one gives the value the
            // field held before this call.
            _printerDev = new WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.MPosDevicePrinterImplementation((int)WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions.MPosDeviceType.MPOS_DEVICE_PRINTER, System.Threading.Interlocked.Increment(ref _uniqueDeviceId) - 1);
        }

        /// <summary>
        /// Handler that openService attaches to the device's status event. It is async void because
        /// an event handler returns nothing, and it posts its work to the main view dispatcher so
        /// subscribers run on the UI thread.
        /// </summary>
        private async void onStatusUpdateEvent(uint status) {
            WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions.MPosDebug.WriteLine("MPosDevicePrinterImpl onStatusUpdateEvent, statusUpdateEvent?.Invoke, status = " + status);
            // The ID is read before the dispatch and captured, so the JSON carries the ID as it
            // was when the event arrived, not when the UI thread runs the lambda.
            int deviceId = _printerDev.DeviceID;
            await Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () => {
                // Unlike onDataEvent, a missing subscriber is only logged here and the string is
                // still built; the null-conditional Invoke below then does nothing.
                if (statusUpdateEvent == null) {
                    WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions.MPosDebug.WriteLine("MPosDevicePrinterImpl onStatusUpdateEvent, statusUpdateEvent is null ");
                }
                // For device 256 and status 3 this builds [{"deviceid": 256,"status": 3}], with
                // the status written as an unsigned decimal.
                string jsonString = "[{\"deviceid\": " + deviceId + ",";
                jsonString += "\"status\": " + status + "}]";
                statusUpdateEvent?.Invoke(this, jsonString);
            });
        }
        /// <summary>
        /// Handler that openService attaches to the device's data event; like the status handler,
        /// it defers all its work to the UI thread.
        /// </summary>
        private async void onDataEvent(byte[] data) {
            WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions.MPosDebug.WriteLine("MPosDevicePrinterImpl onDataEvent, dataEvent?.Invoke, data = " + data);
            await Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () => {
                if (dataEvent == null) {
                    WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions.MPosDebug.WriteLine("MPosDevicePrinterImpl onDataEvent, dataEvent is null ");
                    // Returning early skips formatting the bytes when nobody is listening.
                    return;
                }
                // Here the ID is read on the UI thread when the dispatched lambda runs, not when
                // the event arrived.
                int deviceId = _printerDev.DeviceID;
                string dataString = "[{\"deviceid\": " + deviceId + ",";
                dataString += "\"data\": [";
                // Each byte is written in decimal, with a comma after every item but the last:
                // bytes {1, 255} give [1,255] and an empty array gives [], so the full string is
                // [{"deviceid": 256,"data": [1,255]}].
                for (int i = 0; i < data.Length; ++i) {
                    dataString += string.Format("{0:d}", data[i]);
                    if (i != data.Length - 1) {
                        dataString +=",";
                    }
                }
                dataString += "]}]";
                WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions.MPosDebug.WriteLine("MPosDevicePrinterImpl onDataEvent, dataInJsonFormat = " + dataString);
                dataEvent?.Invoke(this, dataString);
            });
        }
        /// <summary>
        /// Awaits the device's openService and attaches both event handlers only when it returns 0;
        /// any other result is passed back with no handlers attached.
        /// </summary>
        public Windows.Foundation.IAsyncOperation<int> openService(uint deviceId, uint timeout) {
            // Only IDs 10 through 19 are passed on unchanged; any other value, such as 5 or 20, is
            // replaced by 256 before the call.
            if (deviceId < 10 || deviceId >= 20) {
                deviceId = 256;
            }
            // Task.Run moves the device call off the caller's thread, and AsAsyncOperation turns
            // the resulting Task<int> into an IAsyncOperation<int> that Windows Runtime callers
            // can await; the other asynchronous methods use the same pattern.
            return System.Threading.Tasks.Task.Run(async () => {
                var r = await _printerDev.openService(deviceId, timeout);
                if (r == 0) {
                    _printerDev.statusUpdateEvent += onStatusUpdateEvent;
                    _printerDev.dataEvent += onDataEvent;
                }
                return r;
            }).AsAsyncOperation();
        }

        /// <summary>
        /// Detaches both handlers before awaiting the device's close and returns the close result,
        /// so device events raised after this point are no longer forwarded.
        /// </summary>
        public Windows.Foundation.IAsyncOperation<int> closeService(uint closeTimeout) {
            return System.Threading.Tasks.Task.Run(async () => {
                _printerDev.statusUpdateEvent -= onStatusUpdateEvent;
                _printerDev.dataEvent -= onDataEvent;
                return await _printerDev.closeService(closeTimeout);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// Called synchronously and returns the device's result directly, unlike the methods that
        /// go through the thread pool.
        /// </summary>
        public int selectCommandMode(int commandMode) {
            return _printerDev.selectCommandMode(commandMode);
        }

        public int selectInterface(int interfaceType, string address) {
            return _printerDev.selectInterface(interfaceType, address);
        }

        public bool isOpen() {
            return _printerDev.IsOpen;
        }

        /// <summary>
        /// Sends the caller's bytes to the device unchanged; ReadOnlyArray tells the Windows
        /// Runtime projection that the array is only read, so it is passed in and not copied back.
        /// </summary>
        public Windows.Foundation.IAsyncOperation<int> directIO([System.Runtime.InteropServices.WindowsRuntime.ReadOnlyArray] byte[] data) {
            return System.Threading.Tasks.Task.Run(async () => {
                return await _printerDev.directIO(data);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// Sends one of two fixed byte sequences through directIO: pinNumber 0 picks the first, and
        /// any other value, negatives included, picks the second; the two differ only in their
        /// third byte.
        /// </summary>
        public Windows.Foundation.IAsyncOperation<int> openDrawer(int pinNumber) {
            if (pinNumber == 0) {
                return System.Threading.Tasks.Task.Run(async () => {
                    byte[] data = { 0x1b, 0x70, 0x00, 0x19, 0xff };
                    return await _printerDev.directIO(data);
                }).AsAsyncOperation();
            }
            return System.Threading.Tasks.Task.Run(async () => {
                byte[] data = { 0x1b, 0x70, 0x01, 0x19, 0xff };
                return await _printerDev.directIO(data);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// cutType 1 sends the three-byte sequence; every other value sends the four-byte one, so
        /// an unrecognised cut type falls back to that sequence instead of failing.
        /// </summary>
        public Windows.Foundation.IAsyncOperation<int> cutPaper(int cutType) {
            if (cutType == 1) {
                return System.Threading.Tasks.Task.Run(async () => {
                    byte[] data = { 0x1d, 0x56, 0x01 };
                    return await _printerDev.directIO(data);
                }).AsAsyncOperation();
            }
            return System.Threading.Tasks.Task.Run(async () => {
                byte[] data = { 0x1d, 0x56, 0x42, 0x00 };
                return await _printerDev.directIO(data);
            }).AsAsyncOperation();
        }

        public Windows.Foundation.IAsyncOperation<int> asbEnable(bool enable) {
            return System.Threading.Tasks.Task.Run(async () => {
                return await _printerDev.asbEnable(enable);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// Status queries yield uint, so they are projected as IAsyncOperation&lt;uint&gt; rather
        /// than int.
        /// </summary>
        public Windows.Foundation.IAsyncOperation<uint> checkBattStatus() {
            return System.Threading.Tasks.Task.Run(async () => {
                return await _printerDev.checkBattStatus();
            }).AsAsyncOperation();
        }

        public Windows.Foundation.IAsyncOperation<uint> checkPrinterStatus() {
            return System.Threading.Tasks.Task.Run(async () => {
                return await _printerDev.checkPrinterStatus();
            }).AsAsyncOperation();
        }

        /// <summary>
        /// This method and the barcode methods below pass every argument straight to the device
        /// with no range checks in the wrapper.
        /// </summary>
        public Windows.Foundation.IAsyncOperation<int> printDataMatrix(string data, int alignment, int moduleSize) {
            return System.Threading.Tasks.Task.Run(async () => {
                return await _printerDev.printDataMatrix(data, alignment, moduleSize);
            }).AsAsyncOperation();
        }

        public Windows.Foundation.IAsyncOperation<int> printQRCode(string data, int model, int alignment, int moduleSize, int eccLevel) {
            return System.Threading.Tasks.Task.Run(async () => {
                return await _printerDev.printQRCode(data, model, alignment, moduleSize, eccLevel);
            }).AsAsyncOperation();
        }

        public Windows.Foundation.IAsyncOperation<int> printPDF417(string data, int symbology, int alignment, int columnNumber, int rowNumber, int moduleWidth, int moduleHeight, int eccLevel) {
            return System.Threading.Tasks.Task.Run(async () => {
                return await _printerDev.printPDF417(data, symbology, alignment, columnNumber, rowNumber, moduleWidth, moduleHeight, eccLevel);
            }).AsAsyncOperation();
        }

        public Windows.Foundation.IAsyncOperation<int> printGS1Databar(string data, int symbology, int alignment, int moduleSize) {
            return System.Threading.Tasks.Task.Run(async () => {
                return await _printerDev.printGS1Databar(data, symbology, alignment, moduleSize);
            }).AsAsyncOperation();
        }

        public Windows.Foundation.IAsyncOperation<int> print1DBarcode(string data, int symbology, int width, int height, int alignment, int textPosition) {
            return System.Threading.Tasks.Task.Run(async () => {
                return await _printerDev.print1DBarcode(data, symbology, width, height, alignment, textPosition);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// A null attribute reaches the device as a null font attribute; otherwise each field is
        /// copied into a new MPosFontAttribute.
        /// </summary>
        public Windows.Foundation.IAsyncOperation<int> printText(string data, MposWrapper attribute) {
            return System.Threading.Tasks.Task.Run(async () => {
                WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions.MPosFontAttribute fontAttribute = null;
                if(attribute != null) {
                    fontAttribute = new WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions.MPosFontAttribute();
                    // Enum fields are converted by numeric cast, so the numbers in MposWrapper
                    // pass through as they are, with no check that they name a defined member.
                    fontAttribute.FontType = (WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions.MPosFontType)attribute.FontType;
                    fontAttribute.Width = (WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions.MPosFontSizeWidth)attribute .Width;
                    fontAttribute.Height = (WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions.MPosFontSizeHeight)attribute.Height;
                    fontAttribute.Underline = (WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions.MPosFontUnderline)attribute.Underline;
                    fontAttribute.Alignment = (WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions.MPosAlignment)attribute.Alignment;
                    fontAttribute.Bold = attribute.Bold;
                    fontAttribute.Color = attribute.Color;
                    fontAttribute.Reverse = attribute.Reverse;
                    fontAttribute.CodePage = attribute.CodePage;
                }
                return await _printerDev.printText(data, fontAttribute);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// isCompress is passed here as a bool; the LZMA variant at the end calls the same device
        /// method with an int in that slot.
        /// </summary>
        public Windows.Foundation.IAsyncOperation<int> printBitmapWithBase64(string base64String, int width, int alignment, int brightness, bool isDithering, bool isCompress) {
            return System.Threading.Tasks.Task.Run(async () => {
                return await _printerDev.PrintBitmapWithBase64(base64String, width, alignment, brightness, isDithering, isCompress);
            }).AsAsyncOperation();
        }

        public Windows.Foundation.IAsyncOperation<int> printBitmapFile(string filePath, int width, int alignment, int brightness, bool isDithering, bool isCompress) {
            return System.Threading.Tasks.Task.Run(async () => {
                return await _printerDev.printBitmapFile(filePath, width, alignment, brightness, isDithering, isCompress);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// The image is handed on as an object without the wrapper looking at its type.
        /// </summary>
        public Windows.Foundation.IAsyncOperation<int> printBitmap(object platformImage, int width, int alignment, int brightness, bool isDithering, bool isCompress) {
            return System.Threading.Tasks.Task.Run(async () => {
                return await _printerDev.printBitmap(platformImage, width, alignment, brightness, isDithering, isCompress);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// startPage and endPage are forwarded unchecked, together with the same width, alignment,
        /// brightness, dithering and compression settings that the bitmap methods take.
        /// </summary>
        public Windows.Foundation.IAsyncOperation<int> printPDFfile(string filePath, int startPage, int endPage, int width, int alignment, int brightness, bool isDithering, bool isCompress) {
            return System.Threading.Tasks.Task.Run(async () => {
                return await _printerDev.printPDFfile(filePath, startPage, endPage, width, alignment, brightness, isDithering, isCompress);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// The two character-set setters are awaited on the thread pool, while setTextEncoding
        /// below is a direct synchronous call.
        /// </summary>
        public Windows.Foundation.IAsyncOperation<int> setCharacterset(int characterset) {
            return System.Threading.Tasks.Task.Run(async () => {
                return await _printerDev.setCharacterset(characterset);
            }).AsAsyncOperation();
        }

        public int setTextEncoding(int textEncoding) {
            return _printerDev.setTextEncoding(textEncoding);
        }

        public Windows.Foundation.IAsyncOperation<int> setInternationalCharacterset(int internationalCharacterset) {
            return System.Threading.Tasks.Task.Run(async () => {
                return await _printerDev.setInternationalCharacterset(internationalCharacterset);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// Switching page mode is asynchronous, but the area, direction and position setters below
        /// are synchronous, so a caller can await this call before setting them.
        /// </summary>
        public Windows.Foundation.IAsyncOperation<int> setPagemode(int pageMode) {
            return System.Threading.Tasks.Task.Run(async () => {
                return await _printerDev.setPagemode(pageMode);
            }).AsAsyncOperation();
        }

        public int setPagemodePrintArea(int x, int y, int width, int height) {
            return _printerDev.setPagemodePrintArea(x, y, width, height);
        }

        public int setPagemodeDirection(int direction) {
            return _printerDev.setPagemodeDirection(direction);
        }

        public int setPagemodePosition(int x, int y) {
            return _printerDev.setPagemodePosition(x, y);
        }

        /// <summary>
        /// Forwards the transaction mode unchanged and returns the device's result.
        /// </summary>
        public Windows.Foundation.IAsyncOperation<int> setTransaction(int transactionMode) {
            return System.Threading.Tasks.Task.Run(async () => {
                return await _printerDev.setTransaction(transactionMode);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// Returns the device's current DeviceID, the same value that the event handlers write into
        /// their JSON.
        /// </summary>
        public int getDeviceId() {
            return _printerDev.DeviceID;
        }

        /// <summary>
        /// Maps onto printBitmapFile with threshold and ditheringType in the brightness and
        /// dithering slots and LZMA as the last argument, which the other overload takes as
        /// isCompress; this relies on an overload taking ints there.
        /// </summary>
        public Windows.Foundation.IAsyncOperation<int> printBitmapFileLZMA(string filePath, int width, int alignment, int threshold, int ditheringType) {
            return System.Threading.Tasks.Task.Run(async () => {
                return await _printerDev.printBitmapFile(filePath, width, alignment, threshold, ditheringType, (int)WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Model.MPosImagePrintCommandFactoryCompressType.LZMA);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// Same mapping as printBitmapFileLZMA, with a base64 string in place of a file path; the
        /// LZMA enum value is cast to int for the last argument.
        /// </summary>
        public Windows.Foundation.IAsyncOperation<int> printBitmapWithBase64LZMA(string base64String, int width, int alignment, int threshold, int ditheringType) {
            return System.Threading.Tasks.Task.Run(async () => {
                return await _printerDev.PrintBitmapWithBase64(base64String, width, alignment, threshold, ditheringType, (int)WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Model.MPosImagePrintCommandFactoryCompressType.LZMA);
            }).AsAsyncOperation();
        }
    }
}
