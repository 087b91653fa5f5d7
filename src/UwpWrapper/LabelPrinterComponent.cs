/*
 * Exposes a label printer driver object as a Windows Runtime component, so callers can open the
 * device, set up label media, draw text, images and barcodes, print the buffer and drive RFID.
 * Every member forwards to one wrapped driver instance created in the constructor. Driver calls
 * that return tasks are run through Task.Run and handed back as IAsyncOperation<int>, while a few
 * setters stay synchronous. openService subscribes two private handlers to the driver's status and
 * data events after a successful open, and closeService removes them. Those handlers turn each
 * status code or byte payload into a small JSON array string and raise the matching public event
 * on the main view's UI thread.
 */
using System;
using System.Threading.Tasks;

using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.UI.Core;
using Windows.ApplicationModel.Core;
using System.ComponentModel;
using Windows.Foundation.Metadata;

namespace WinRT.EltaTix.UwpWrapper
{

    /// <summary>
    /// These metadata attributes let other WinRT callers construct the class directly, call it from
    /// any thread, and pass it between apartments without a marshaling proxy.
    /// </summary>
    [Windows.Foundation.Metadata.VersionAttribute(65540)]
    [Windows.Foundation.Metadata.ActivatableAttribute(65540)]
    [Windows.Foundation.Metadata.ThreadingAttribute(Windows.Foundation.Metadata.ThreadingModel.Both)]
    [Windows.Foundation.Metadata.MarshalingBehaviorAttribute(Windows.Foundation.Metadata.MarshalingType.Agile)]
    public sealed class LabelPrinterComponent : IMPosDeviceLabelPrinterImplClass
    {
        /// <summary>
        /// The single wrapped driver. It is assigned only in the constructor and never replaced,
        /// every public member reads it or forwards to it, and its DeviceID is the value the JSON
        /// payloads report.
        /// </summary>
        MPosDeviceLabelPrinterImplementation _printerDev;
        /// <summary>
        /// Backing token table for statusUpdateEvent. WinRT events hand out registration tokens
        /// instead of using a plain delegate field, so handlers are kept here. The field stays null
        /// until the first add or remove, when GetOrCreateEventRegistrationTokenTable creates it.
        /// </summary>
        private EventRegistrationTokenTable<EventHandler<string>> _statusUpdateEvent;
        /// <summary>
        /// Hidden from editor completion, but the event stays public and is raised by
        /// onStatusUpdateEvent.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public event EventHandler<string> statusUpdateEvent
        {
            // Synchronized locks on the component instance, so concurrent add and remove calls
            // cannot both create the table or interleave edits to the handler list.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add => EventRegistrationTokenTable<EventHandler<string>>.GetOrCreateEventRegistrationTokenTable(ref _statusUpdateEvent).AddEventHandler(value);
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                EventRegistrationTokenTable < EventHandler<string>>.GetOrCreateEventRegistrationTokenTable(ref _statusUpdateEvent).RemoveEventHandler(value);
            }
        }

        /// <summary>
        /// Counter shared by all instances. Interlocked.Increment returns the new value, so
        /// subtracting one gives the value before the increment. The first component gets ID 512
        /// and the second gets 513, and two instances built on different threads never receive the
        /// same number.
        /// </summary>
        private static int _uniqueDeviceId = 512;
        /// <summary>
        /// Token table for dataEvent. Like _statusUpdateEvent, it is created lazily on first use.
        /// </summary>
        private EventRegistrationTokenTable<EventHandler<string>> _dataEvent;
        [EditorBrowsable(EditorBrowsableState.Never)]
        public event EventHandler<string> dataEvent
        {
            // The same instance lock as the status event accessors, so add and remove on dataEvent
            // are serialized as well.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add => EventRegistrationTokenTable<EventHandler<string>>.GetOrCreateEventRegistrationTokenTable(ref _dataEvent).AddEventHandler(value);
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                EventRegistrationTokenTable < EventHandler<string>>.GetOrCreateEventRegistrationTokenTable(ref _dataEvent).RemoveEventHandler(value);
            }
        }

        public LabelPrinterComponent(){
            // Passes the label printer device type and a fresh unique ID. The component can be
            // used right after construction, but no driver events reach subscribers until
            // openService succeeds.
            _printerDev = new MPosDeviceLabelPrinterImplementation((int)MPosDeviceType.MPOS_DEVICE_LABEL_PRINTER, System.Threading.Interlocked.Increment(ref _uniqueDeviceId) - 1);
        }

        /// <summary>
        /// Handler that openService attaches to the driver's statusUpdateEvent. It logs the raw
        /// code, then posts the JSON building and the event raise to the main view's
        /// CoreDispatcher, so subscribers run on the UI thread.
        /// </summary>
        private async void onStatusUpdateEvent(uint status)
        {

            MPosDebug.WriteLine($"MPosDeviceLabelPrinterImpl onStatusUpdateEvent, statusUpdateEvent?.Invoke, status = {status}");

            // DeviceID is read on the callback's thread before dispatching, and the lambda
            // captures that value together with status.
            var deviceId = _printerDev.DeviceID;
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
            () =>
            {

                // This check only writes a log line when nobody is subscribed. Unlike onDataEvent
                // it does not return, and the null-conditional Invoke below is what skips the
                // raise.
                if (EventRegistrationTokenTable<EventHandler<string>>.GetOrCreateEventRegistrationTokenTable(ref _statusUpdateEvent).InvocationList == null)
                {
                    MPosDebug.WriteLine($"MPosDeviceLabelPrinterImpl onStatusUpdateEvent, statusUpdateEvent is null ");
                }

                // Built by concatenation. With deviceId 512 and status 3, the result is
                // [{"deviceid": 512,"status": 3}], a one-element JSON array.
                string statusInJsonFormat =
                   @"[{""deviceid"": " + deviceId + ",";
                statusInJsonFormat +=
                    @"""status"": " + status + "}]";

                // InvocationList combines every registered handler, so each subscriber receives
                // the same string with this component as the sender.
                EventRegistrationTokenTable<EventHandler<string>>.GetOrCreateEventRegistrationTokenTable(ref _statusUpdateEvent).InvocationList?.Invoke(this, statusInJsonFormat);
            });
        }

        /// <summary>
        /// Handler that openService attaches to the driver's dataEvent. On the UI thread it
        /// converts the received bytes into a JSON string and raises dataEvent with it.
        /// </summary>
        private async void onDataEvent(byte[] data)
        {
            MPosDebug.WriteLine("MPosDeviceLabelPrinterImpl onDataEvent, dataEvent?.Invoke, data = " + data);

            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
            () =>
            {
                // Returns early when no handler is registered, so the per-byte string building is
                // skipped entirely in that case.
                if (EventRegistrationTokenTable<EventHandler<string>>.GetOrCreateEventRegistrationTokenTable(ref _dataEvent).InvocationList == null)
                {
                    MPosDebug.WriteLine($"MPosDeviceLabelPrinterImpl onDataEvent, dataEvent is null ");
                    return;
                }
                // Unlike the status path, DeviceID is read here inside the dispatched lambda, on
                // the UI thread.
                var deviceId = _printerDev.DeviceID;

                // Worked example: deviceId 512 and bytes {27, 64} produce [{"deviceid":
                // 512,"data": [27,64]}]. An empty array gives "data": [] because the loop never
                // runs.
                string dataInJsonFormat =
                   @"[{""deviceid"": " + deviceId + ",";
                dataInJsonFormat +=
                   @"""data"": [";
                // Each byte becomes its unsigned decimal text, from 0 to 255. A comma follows
                // every element except the last, so the list has no trailing comma.
                for(int i=0; i< data.Length; i++)
                {
                    dataInJsonFormat += string.Format("{0:d}", data[i]);
                    if (i != data.Length - 1)
                    {
                        dataInJsonFormat += ",";
                    }
                }
                dataInJsonFormat +=
                 @"]}]";

                MPosDebug.WriteLine("MPosDeviceLabelPrinterImpl onDataEvent, dataInJsonFormat = " + dataInJsonFormat);

                EventRegistrationTokenTable<EventHandler<string>>.GetOrCreateEventRegistrationTokenTable(ref _dataEvent).InvocationList?.Invoke(this, dataInJsonFormat);
            });
        }

        /// <summary>
        /// IDs below 1 or from 10 upward are replaced with 256 before the driver opens. For
        /// example, 0 becomes 256, 5 passes through, and 10 becomes 256. The driver's status is
        /// returned unchanged.
        /// </summary>
        public IAsyncOperation<int> openService(uint deviceId, uint timeout)
        {
            // Task.Run moves the driver call off the caller's thread. AsAsyncOperation then turns
            // the Task<int> into the IAsyncOperation<int> that a WinRT signature needs, because a
            // Task cannot cross the component boundary.
            return Task.Run(async delegate
            {
                if (deviceId < 1 || deviceId >= 10)
                {
                    deviceId = 256;
                }

                int status = await _printerDev.openService(deviceId, timeout);
                // The callbacks are attached only when the open returns status 0, so a failed
                // open never forwards device data or status.
                if (status == 0)
                {
                    _printerDev.statusUpdateEvent += onStatusUpdateEvent;
                    _printerDev.dataEvent += onDataEvent;
                }
                return status;
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> closeService(uint closeTimeout)
        {
            return Task.Run(async delegate
            {
                // The callbacks are detached before the close starts, so no data or status event
                // is forwarded while the device shuts down. This happens whatever status the close
                // returns.
                _printerDev.statusUpdateEvent -= onStatusUpdateEvent;
                _printerDev.dataEvent -= onDataEvent;
                // The close status from the driver is passed back unchanged.
                return await _printerDev.closeService(closeTimeout);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// Synchronous passthrough: the driver returns its result directly, so no Task wrapper is
        /// involved.
        /// </summary>
        public int selectCommandMode(int commandMode)
        {
            return _printerDev.selectCommandMode(commandMode);
        }

        /// <summary>
        /// Selects the connection type and address for the driver, and passes both values through
        /// without inspecting them.
        /// </summary>
        public int selectInterface(int interfaceType, string address)
        {
            return _printerDev.selectInterface(interfaceType, address);
        }

        /// <summary>
        /// Reads the driver's IsOpen property rather than a flag kept by this component, so it
        /// reflects the driver's own state.
        /// </summary>
        public bool isOpen()
        {
            return _printerDev.IsOpen;
        }

        /// <summary>
        /// WinRT requires a direction attribute on array parameters. ReadOnlyArray declares that
        /// the caller's bytes are only read and are not copied back after the call.
        /// </summary>
        public IAsyncOperation<int> directIO([ReadOnlyArray()] byte[] data) 
        {
            return Task.Run(async delegate
            {
                return await _printerDev.directIO(data);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// The driver reports an unsigned status, and the cast keeps its bits. In the default
        /// unchecked context, a value above int.MaxValue reaches the caller as a negative int.
        /// </summary>
        public IAsyncOperation<int> checkPrinterStatus()
        {
            return Task.Run(async delegate
            {
                uint status = await _printerDev.checkPrinterStatus();
                return (int)status;
            }).AsAsyncOperation();
        }

        /// <summary>
        /// Like the setters that follow, this runs the driver call inside Task.Run and returns the
        /// driver's int result unmodified, with no validation of the mode in this layer.
        /// </summary>
        public IAsyncOperation<int> setTransaction(int transactionMode)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.setTransaction(transactionMode);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// One of the synchronous setters, alongside selectCommandMode and selectInterface. The
        /// encoding value goes straight to the driver.
        /// </summary>
        public int setTextEncoding(int textEncoding)
        {
            return _printerDev.setTextEncoding(textEncoding);
        }

        /// <summary>
        /// Both character set codes are forwarded unchanged, in the order they are declared.
        /// </summary>
        public IAsyncOperation<int> setCharacterset(int charset, int internationalCharset)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.setCharacterset(charset, 
                    internationalCharset);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// WinRT callers see char parameters as 16-bit characters, and the value is forwarded as
        /// the same char.
        /// </summary>
        public IAsyncOperation<int> setPrintingType(char printingType)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.setPrintingType(printingType);
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> setMargin(int horizontalMargin, int verticalMargin)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.setMargin(horizontalMargin, verticalMargin);
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> setBackFeedOption(bool bEnable, int stepQuantity)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.setBackFeedOption(bEnable, stepQuantity);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// All four media values go to the driver in one call, in the declared order. mediaType
        /// travels as a character, not a number.
        /// </summary>
        public IAsyncOperation<int> setLength(int labelLength, int gapLength, char mediaType, int offsetLength)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.setLength(labelLength, gapLength, mediaType, offsetLength);
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> setWidth(int labelWidth)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.setWidth(labelWidth);
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> setBufferMode(bool doubleBufferEnable)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.setBufferMode(doubleBufferEnable);
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> setSpeed(int speed)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.setSpeed(speed);
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> setDensity(int density)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.setDensity(density);
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> setOrientation(char orientation)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.setOrientation(orientation);
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> setOffset(int offset)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.setOffset(offset);
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> setCuttingPosition(int cuttingPosition)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.setCuttingPosition(cuttingPosition);
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> setAutoCutter(bool enable, int period)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.setAutoCutter(enable, period);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// The copy count is forwarded without range checks, and the int returned is the driver's
        /// status.
        /// </summary>
        public IAsyncOperation<int> printBuffer(int numberOfCopies)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.printBuffer(numberOfCopies);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// Returns the ID assigned in the constructor, the same value the JSON event payloads
        /// carry.
        /// </summary>
        public int getDeviceId()
        {
            return _printerDev.DeviceID;
        }

        /// <summary>
        /// Each draw method from here on forwards its arguments, in declaration order, to the
        /// driver method of the same name, wrapped in Task.Run and AsAsyncOperation. Any change to
        /// a signature here must keep that order aligned with the driver's.
        /// </summary>
        public IAsyncOperation<int> drawTextDeviceFont(String data, int xPos, int yPos, char fontSelection,
            int fontWidth, int fontHeight, int rightSpace, int rotation,
            bool reverse, bool bold, bool rightToLeft, int alignment)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.drawTextDeviceFont(data, xPos, yPos, fontSelection,
                    fontWidth, fontHeight, rightSpace, rotation,
                    reverse, bold, rightToLeft, alignment);
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> drawTextVectorFont(
            String data, int xPos, int yPos, char fontSelection, int fontWidth, int fontHeight, int rightSpace,
            int rotation, bool reverse, bool bold, bool italic, bool rightToLeft, int alignment)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.drawTextVectorFont(
                data, xPos, yPos, fontSelection, fontWidth, fontHeight, rightSpace,
                rotation, reverse, bold, italic, rightToLeft, alignment);
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> drawCircle(int xPos, int yPos, int sizeSelection, int multiplier)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.drawCircle(xPos, yPos, sizeSelection, multiplier);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// Calls the driver overload whose last two arguments are bool. drawImageFileLZMA reaches a
        /// different overload with the same name.
        /// </summary>
        public IAsyncOperation<int> drawImageFile(String filePath, int xPos, int yPos, int width,
            int brightness, bool isDithering, bool isCompress)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.drawImageFile(filePath, xPos, yPos, width,
                    brightness, isDithering, isCompress);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// Same parameter layout and bool overload as drawImageFile, but the image arrives as a
        /// base64 string instead of a file path.
        /// </summary>
        public IAsyncOperation<int> drawImageWithBase64(
            String base64String, int xPos, int yPos, int width,
            int brightness, bool isDithering, bool isCompress)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.drawImageWithBase64(base64String, xPos, yPos, width,
                    brightness, isDithering, isCompress);
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> drawBlock(int startPosX, int startPosY, int endPosX, int endPosY, 
            char option, int thickness)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.drawBlock(startPosX, startPosY, endPosX,
                    endPosY, option, thickness);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// barcodeType and hri are plain ints passed through as given. No mapping or range check
        /// happens in this layer.
        /// </summary>
        public IAsyncOperation<int> drawBarcode1D(string data, int xPos, int yPos, int barcodeType, int widthNarrow, 
            int widthWide, int height, int hri, int quietZoneWidth, int rotation)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.drawBarcode1D(data, xPos, yPos, barcodeType, widthNarrow,
                    widthWide, height, hri, quietZoneWidth, rotation);
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> drawBarcodeMaxiCode(String data, int xPos, int yPos, int mode)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.drawBarcodeMaxiCode(data, xPos, yPos, mode);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// Twelve arguments are forwarded. Here hri is a bool between dataCompressionMethod and
        /// barcodeOriginPoint, unlike drawBarcode1D, where hri is an int.
        /// </summary>
        public IAsyncOperation<int> drawBarcodePDF417(String data, int xPos, int yPos, int maximumRowCount, 
            int maximumColumnCount,
            int errorCorrectionLevel, int dataCompressionMethod, bool hri, int barcodeOriginPoint,
            int moduleWidth, int barHeight, int rotation)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.drawBarcodePDF417(data, xPos, yPos, maximumRowCount,
                    maximumColumnCount, errorCorrectionLevel, dataCompressionMethod, hri, barcodeOriginPoint,
                    moduleWidth, barHeight, rotation);
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> drawBarcodeQRCode(String data, int xPos, int yPos, int size, int model,
            int errorCorrectionLevel, int rotation)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.drawBarcodeQRCode(data, xPos, yPos, size, model, 
                    errorCorrectionLevel, rotation);
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> drawBarcodeDataMatrix(String data, int xPos, int yPos, int size,
            bool reverse, int rotation)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.drawBarcodeDataMatrix(data, xPos, yPos, size,
                    reverse, rotation);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// optionalID is a string forwarded unchanged alongside the numeric symbol options and the
        /// two bool flags.
        /// </summary>
        public IAsyncOperation<int> drawBarcodeAztec(String data, int xPos, int yPos, int size, bool extendedChannel, 
            int errorCorrectionLevel, bool menuSymbol, int numberOfSymbols, string optionalID, int rotation)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.drawBarcodeAztec(data, xPos, yPos, size, extendedChannel, 
                    errorCorrectionLevel, menuSymbol, numberOfSymbols, optionalID, rotation);
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> drawBarcodeCode49(String data, int xPos, int yPos, int widthNarrow, 
            int widthWide, int height, int hri, int startingMode, int rotation)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.drawBarcodeCode49(data, xPos, yPos, widthNarrow, 
                    widthWide, height, hri, startingMode, rotation);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// securityLevel is a bool and mode is a char here, so callers pass those two as a flag and
        /// a character rather than as ints.
        /// </summary>
        public IAsyncOperation<int> drawBarcodeCodaBlock(string data, int xPos, int yPos, int widthNarrow, 
            int widthWide, int height, bool securityLevel, 
            int numberOfCharactersPerRow, char mode, int numberOfRowToEncode)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.drawBarcodeCodaBlock(data, xPos, yPos, widthNarrow, 
                    widthWide, height, securityLevel, 
                    numberOfCharactersPerRow, mode, numberOfRowToEncode);
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> drawBarcodeMicroPDF(String data, int xPos, int yPos, int moduleWidth,
         int moduleHeight, int mode, int rotation)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.drawBarcodeMicroPDF(data, xPos, yPos, moduleWidth,
                moduleHeight, mode, rotation);
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> drawBarcodeIMB(string data, int xPos, int yPos, bool hri, int rotation)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.drawBarcodeIMB(data, xPos, yPos, hri, rotation);
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> drawBarcodeMSI(String data, int xPos, int yPos, int narrowWidth, 
            int wideWidth, int height, int checkDigitSelection, bool printCheckDigit,
            int hri, int rotation)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.drawBarcodeMSI(data, xPos, yPos, narrowWidth,
            wideWidth, height, checkDigitSelection, printCheckDigit,
            hri, rotation);
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> drawBarcodePlessey(string data, int xPos,
            int yPos, int narrowWidth, int wideWidth, int height, 
            bool printCheckDigit, int hri, int rotation)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.drawBarcodePlessey(data, xPos, yPos, narrowWidth,
            wideWidth, height, printCheckDigit, hri, rotation);
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> drawBarcodeTLC39(string data, int xPos, int yPos, int narrowWidth,
            int wideWidth, int height, int rowHeightOfMicroPDF417, int narrowWidthOfMicroPDF417, int rotation)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.drawBarcodeTLC39(data, xPos, yPos, narrowWidth,
            wideWidth, height, rowHeightOfMicroPDF417, narrowWidthOfMicroPDF417, rotation);
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> drawBarcodeRSS(String data, int xPos, int yPos, int barcodeType, 
            int magnification, int separatorHeight, int barcodeHeight, int segmentWidth, int rotation)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.drawBarcodeRSS(data, xPos, yPos, barcodeType,
            magnification, separatorHeight, barcodeHeight, segmentWidth, rotation);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// The RFID methods start here and follow the same Task.Run pattern. None of them checks
        /// isOpen before calling the driver.
        /// </summary>
        public IAsyncOperation<int> setupRFID(int rfidType, int numberOfRetries, int numberofLabel, int radioPower)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.setupRFID(rfidType, numberOfRetries, numberofLabel, radioPower);
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> calibrateRFID()
        {
            return Task.Run(async delegate
            {
                return await _printerDev.calibrateRFID();
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> setRFIDPosition(int transPosition)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.setRFIDPosition(transPosition);
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> writeRFID(int dataType, int startingBlockNumber, int dataLength, string data)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.writeRFID(dataType, startingBlockNumber, dataLength, data);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// All four password strings go to the driver exactly as received. This layer neither logs
        /// nor alters them.
        /// </summary>
        public IAsyncOperation<int> setRFIDPassword(string oldAccessPwd, string oldKillPwd, string newAccessPwd, string newKillPwd)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.setRFIDPassword(oldAccessPwd, oldKillPwd, newAccessPwd, newKillPwd);
            }).AsAsyncOperation();
        }

        public IAsyncOperation<int> lockRFID()
        {
            return Task.Run(async delegate
            {
                return await _printerDev.lockRFID();
            }).AsAsyncOperation();
        }
        /// <summary>
        /// fieldSizes is passed along with totalSize as a string, and no parsing happens here.
        /// </summary>
        public IAsyncOperation<int> setEPCDataStructure(int totalSize, string fieldSizes)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.setEPCDataStructure(totalSize, fieldSizes);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// This uses the same driver call as drawImageFile. threshold and ditheringType take the
        /// brightness and dithering positions, and the last argument is LZMA as an int. An int
        /// cannot convert to bool, so this resolves to a different driver overload than the
        /// isCompress one.
        /// </summary>
        public IAsyncOperation<int> drawImageFileLZMA(String filePath, int startPosX, int startPosY,
            int width,
            int threshold, int ditheringType)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.drawImageFile(filePath, startPosX, startPosY,
                    width,
                    threshold, ditheringType, (int)Plugin.CyroviaMpXamarinSDK.Model.MPosImagePrintCommandFactoryCompressType.LZMA);
            }).AsAsyncOperation();
        }

        /// <summary>
        /// Base64 counterpart of drawImageFileLZMA. The LZMA value cast to int selects the
        /// int-taking drawImageWithBase64 overload, while drawImageWithBase64 above uses the bool
        /// one.
        /// </summary>
        public IAsyncOperation<int> drawImageWithBase64LZMA(String base64String, int startPosX, int startPosY,
            int width,
            int threshold, int ditheringType)
        {
            return Task.Run(async delegate
            {
                return await _printerDev.drawImageWithBase64(base64String, startPosX, startPosY,
                    width,
                    threshold, ditheringType, (int)Plugin.CyroviaMpXamarinSDK.Model.MPosImagePrintCommandFactoryCompressType.LZMA);
            }).AsAsyncOperation();
        }
    }
}
