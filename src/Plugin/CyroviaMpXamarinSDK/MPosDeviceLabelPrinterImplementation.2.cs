using System;
using System.Threading.Tasks;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        /// <summary>
        /// Every member awaits the ILabelPrinterHelper method of the same name, passes its
        /// arguments unchanged and returns that int result code. An exception from the helper
        /// reaches the caller instead of a result code.
        /// </summary>
        public async Task<int> setWidth(int labelWidth)
        {
            try
            {
                return await ILabelPrinterHelper.setWidth(labelWidth);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }

        }

        public async Task<int> setBufferMode(bool doubleBufferEnable)
        {
            try
            {
                return await ILabelPrinterHelper.setBufferMode(doubleBufferEnable);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        public async Task<int> setSpeed(int speed)
        {
            try
            {
                return await ILabelPrinterHelper.setSpeed(speed);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        public async Task<int> setDensity(int density)
        {
            try
            {
                return await ILabelPrinterHelper.setDensity(density);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        public async Task<int> setOrientation(char orientation)
        {
            try
            {
                return await ILabelPrinterHelper.setOrientation(orientation);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        public async Task<int> setOffset(int offset)
        {
            try
            {
                return await ILabelPrinterHelper.setOffset(offset);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        public async Task<int> setCuttingPosition(int cuttingPosition)
        {
            try
            {
                return await ILabelPrinterHelper.setCuttingPosition(cuttingPosition);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// The period argument is forwarded even when enable is false. When a caller omits it, the
        /// helper receives 1.
        /// </summary>
        public async Task<int> setAutoCutter(bool enable, int period = 1)
        {
            try
            {
                return await ILabelPrinterHelper.setAutoCutter(enable, period);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        public async Task<int> drawCircle(int startPosX, int startPosY, int sizeSelection, int multiplier)
        {
            try
            {
                return await ILabelPrinterHelper.drawCircle(startPosX, startPosY, sizeSelection, multiplier);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Both drawImage overloads share the first four parameters, and their fifth parameter is
        /// an int in each. A call with only four or five positional arguments matches both and does
        /// not compile. This overload is chosen by a bool sixth argument or by naming brightness,
        /// isDithering or isCompress.
        /// </summary>
        public async Task<int> drawImage(object bitmapSrc, int startPosX, int startPosY, int width, int brightness = 50, bool isDithering = true, bool isCompress = true)
        {
            try
            {
                return await ILabelPrinterHelper.drawImage(bitmapSrc, startPosX, startPosY, width, brightness, isDithering, isCompress);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// This overload is chosen by an int sixth argument or by naming threshold, ditheringType
        /// or compressType. With only four or five positional arguments the call does not compile,
        /// because it also matches the brightness overload.
        /// </summary>
        public async Task<int> drawImage(object bitmapSrc, int startPosX, int startPosY, int width, int threshold = 128, int ditheringType = 1, int compressType = 1)
        {
            try
            {
                return await ILabelPrinterHelper.drawImage(bitmapSrc, startPosX, startPosY, width, threshold, ditheringType, compressType);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Overload choice follows the drawImage rule: pass a bool sixth argument or name
        /// brightness, isDithering or isCompress. Otherwise four or five positional arguments match
        /// both overloads.
        /// </summary>
        public async Task<int> drawImageFile(string filePath, int startPosX, int startPosY, int width, int brightness = 50, bool isDithering = true, bool isCompress = true)
        {
            try
            {
                return await ILabelPrinterHelper.drawImageFile(filePath, startPosX, startPosY, width, brightness, isDithering, isCompress);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Overload choice follows the drawImage rule: pass an int sixth argument or name
        /// threshold, ditheringType or compressType.
        /// </summary>
        public async Task<int> drawImageFile(string filePath, int startPosX, int startPosY, int width, int threshold = 128, int ditheringType = 1, int compressType = 1)
        {
            try
            {
                return await ILabelPrinterHelper.drawImageFile(filePath, startPosX, startPosY, width, threshold, ditheringType, compressType);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Overload choice follows the drawImage rule: pass a bool sixth argument or name
        /// brightness, isDithering or isCompress. Otherwise the call also matches the threshold
        /// overload.
        /// </summary>
        public async Task<int> drawImageWithBase64(string base64String, int xPos, int yPos, int width, int brightness = 50, bool isDithering = true, bool isCompress = true)
        {
            try
            {
                return await ILabelPrinterHelper.drawImageWithBase64(base64String, xPos, yPos, width, brightness, isDithering, isCompress);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Overload choice follows the drawImage rule: pass an int sixth argument or name
        /// threshold, ditheringType or compressType.
        /// </summary>
        public async Task<int> drawImageWithBase64(string base64String, int xPos, int yPos, int width, int threshold = 128, int ditheringType = 1, int compressType = 1)
        {
            try
            {
                return await ILabelPrinterHelper.drawImageWithBase64(base64String, xPos, yPos, width, threshold, ditheringType, compressType);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// When both are omitted, the helper receives 'B' for option and 2 for thickness. The start
        /// and end coordinates go through unchanged and in the order given.
        /// </summary>
        public async Task<int> drawBlock(int startPosX, int startPosY, int endPosX, int endPosY, char option = 'B', int thickness = 2)
        {
            try
            {
                return await ILabelPrinterHelper.drawBlock(startPosX, startPosY, endPosX, endPosY, option, thickness );
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Here hri is an int, while drawBarcodePDF417 and drawBarcodeIMB take hri as a bool.
        /// Callers cannot reuse one hri value across these methods.
        /// </summary>
        public async Task<int> drawBarcode1D(string data, int xPos, int yPos, int barcodeType, int widthNarrow, int widthWide, int height, int hri, int quietZoneWidth, int rotation)
        {
            try
            {
                return await ILabelPrinterHelper.drawBarcode1D(data, xPos, yPos, barcodeType, widthNarrow, widthWide, height, hri, quietZoneWidth, rotation);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        public async Task<int> drawBarcodeMaxiCode(string data, int xPos, int yPos, int mode)
        {
            try
            {
                return await ILabelPrinterHelper.drawBarcodeMaxiCode(data, xPos, yPos, mode);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// This hri is a bool, unlike the int hri of drawBarcode1D, Code49, MSI and Plessey. The
        /// call to the helper spans two lines but keeps the declared parameter order.
        /// </summary>
        public async Task<int> drawBarcodePDF417(string data, int xPos, int yPos, int maximumRowCount, int maximumColumnCount, int errorCorrectionLevel, int dataCompressionMethod, bool hri, int barcodeOriginPoint, int moduleWidth, int barHeight, int rotation)
        {
            try
            {
                return await ILabelPrinterHelper.drawBarcodePDF417(data, xPos, yPos, maximumRowCount, maximumColumnCount, errorCorrectionLevel, dataCompressionMethod,
                 hri, barcodeOriginPoint, moduleWidth, barHeight, rotation);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        public async Task<int> drawBarcodeQRCode(string data, int xPos, int yPos, int size, int model, int errorCorrectionLevel, int rotation)
        {
            try
            {
                return await ILabelPrinterHelper.drawBarcodeQRCode(data, xPos, yPos, size, model, errorCorrectionLevel, rotation);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        public async Task<int> drawBarcodeDataMatrix(string data, int xPos, int yPos, int size, bool reverse, int rotation)
        {
            try
            {
                return await ILabelPrinterHelper.drawBarcodeDataMatrix(data, xPos, yPos, size, reverse, rotation);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        public async Task<int> drawBarcodeAztec(string data, int xPos, int yPos, int size, bool extendedChannel, int errorCorrectionLevel, bool menuSymbol, int numberOfSymbols, string optionalID, int rotation)
        {
            try
            {
                return await ILabelPrinterHelper.drawBarcodeAztec(data, xPos, yPos, size, extendedChannel, errorCorrectionLevel, menuSymbol, numberOfSymbols, optionalID, rotation);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        public async Task<int> drawBarcodeCode49(string data, int xPos, int yPos, int widthNarrow, int widthWide, int height, int hri, int startingMode, int rotation)
        {
            try
            {
                return await ILabelPrinterHelper.drawBarcodeCode49(data, xPos, yPos, widthNarrow, widthWide, height, hri, startingMode, rotation);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Here securityLevel is a bool and mode is a char, unlike most barcode methods, which take
        /// ints.
        /// </summary>
        public async Task<int> drawBarcodeCodaBlock(string data, int xPos, int yPos, int widthNarrow, int widthWide, int height, bool securityLevel, int numberOfCharactersPerRow, char mode, int numberOfRowToEncode)
        {
            try
            {
                return await ILabelPrinterHelper.drawBarcodeCodaBlock(data, xPos, yPos, widthNarrow, widthWide, height, securityLevel, numberOfCharactersPerRow, mode, numberOfRowToEncode);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        public async Task<int> drawBarcodeMicroPDF(string data, int xPos, int yPos, int moduleWidth, int moduleHeight, int mode, int rotation)
        {
            try
            {
                return await ILabelPrinterHelper.drawBarcodeMicroPDF(data, xPos, yPos, moduleWidth, moduleHeight, mode, rotation);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        public async Task<int> drawBarcodeIMB(string data, int xPos, int yPos, bool hri, int rotation)
        {
            try
            {
                return await ILabelPrinterHelper.drawBarcodeIMB(data, xPos, yPos, hri, rotation);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// checkDigitSelection and printCheckDigit are separate arguments, and both are forwarded
        /// as given.
        /// </summary>
        public async Task<int> drawBarcodeMSI(string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, int checkDigitSelection, bool printCheckDigit, int hri, int rotation)
        {
            try
            {
                return await ILabelPrinterHelper.drawBarcodeMSI(data, xPos, yPos, narrowWidth, wideWidth, height, checkDigitSelection, printCheckDigit, hri, rotation);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        public async Task<int> drawBarcodePlessey(string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, bool printCheckDigit, int hri, int rotation)
        {
            try
            {
                return await ILabelPrinterHelper.drawBarcodePlessey(data, xPos, yPos, narrowWidth, wideWidth, height, printCheckDigit, hri, rotation);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        public async Task<int> drawBarcodeTLC39(string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, int rowHeightOfMicroPDF417, int narrowWidthOfMicroPDF417, int rotation)
        {
            try
            {
                return await ILabelPrinterHelper.drawBarcodeTLC39(data, xPos, yPos, narrowWidth, wideWidth, height, rowHeightOfMicroPDF417, narrowWidthOfMicroPDF417, rotation);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        public async Task<int> drawBarcodeRSS(string data, int xPos, int yPos, int barcodeType, int magnification, int separatorHeight, int barcodeHeight, int segmentWidth, int rotation)
        {
            try
            {
                return await ILabelPrinterHelper.drawBarcodeRSS(data, xPos, yPos, barcodeType, magnification, separatorHeight, barcodeHeight, segmentWidth, rotation);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// italic sits between bold and rightToLeft. Positional calls must keep this order, because
        /// the three neighbouring bools would otherwise swap without a compile error.
        /// </summary>
        public async Task<int> drawTextVectorFont(string data, int xPos, int yPos, char fontSelection, int fontWidth, int fontHeight, int rightSpace, int rotation, bool reverse, bool bold, bool italic, bool rightToLeft, int alignment)
        {
            try
            {
                return await ILabelPrinterHelper.drawTextVectorFont(data, xPos, yPos, fontSelection, fontWidth, fontHeight, rightSpace, rotation, reverse,
                bold, italic, rightToLeft, alignment);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// This has no italic parameter, so rightToLeft is the eleventh argument here and the
        /// twelfth in drawTextVectorFont. A positional call copied from the vector variant does not
        /// compile, because it has one argument too many.
        /// </summary>
        public async Task<int> drawTextDeviceFont(string data, int xPos, int yPos, char fontSelection, int fontWidth, int fontHeight, int rightSpace, int rotation, bool reverse, bool bold, bool rightToLeft, int alignment)
        {
            try
            {
                return await ILabelPrinterHelper.drawTextDeviceFont(data, xPos, yPos, fontSelection, fontWidth, fontHeight, rightSpace, rotation, reverse, bold, rightToLeft, alignment);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// All four RFID values are forwarded as ints in the declared order. rfidType comes first
        /// and radioPower last.
        /// </summary>
        public async Task<int> setupRFID(int rfidType, int numberOfRetries, int numberOfLabel, int radioPower)
        {
            try
            {
                return await ILabelPrinterHelper.setupRFID(rfidType, numberOfRetries, numberOfLabel, radioPower);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }
    }
}
