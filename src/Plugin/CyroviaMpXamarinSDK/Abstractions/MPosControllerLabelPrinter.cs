/*
 * Declares the label printer's whole call surface. Session calls open, close and select the
 * connection and pass raw data, and setup calls size and tune the label. Draw calls cover text,
 * shapes, images and many barcode kinds, printBuffer takes a copy count, and RFID calls set up and
 * write tags. Most methods return Task<int> result codes, whose values the code classes' comments
 * list per method. checkPrinterStatus yields a uint status instead, and selectCommandMode,
 * selectInterface and setTextEncoding return synchronously.
 */
using System;
using System.Threading.Tasks;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// What the label printer's callers call on it.
    /// </summary>
    internal interface MPosControllerLabelPrinter
    {
        /// <summary>
        /// DeviceID is an int, while openService takes the id as a uint.
        /// </summary>
        int DeviceID { get; }
        bool IsOpen { get; }
        /// <summary>
        /// dataEvent hands subscribers the raw received bytes, and statusUpdateEvent a uint status.
        /// </summary>
        event Action<byte[]> dataEvent;
        event Action<uint> statusUpdateEvent;

        Task<int> openService(uint deviceId, uint timeout);
        Task<int> closeService(uint closeTimeout);
        int selectCommandMode(int commandMode);
        int selectInterface(int interfaceType, string address);
        Task<int> directIO(byte[] data);
        Task<uint> checkPrinterStatus();
        Task<int> setTransaction(int transactionMode);
        int setTextEncoding(int textEncoding);
        Task<int> setCharacterset(int charset, int internationalCharset);

        /// <summary>
        /// Several options here and below are single char codes rather than enums: printingType,
        /// mediaType, orientation, fontSelection, CodaBlock's mode and drawBlock's option.
        /// </summary>
        Task<int> setPrintingType(char printingType);
        Task<int> setMargin(int horizontalMargin, int verticalMargin);
        Task<int> setBackFeedOption(bool bEnable, int stepQuantity);
        Task<int> setLength(int labelLength, int gapLength, char mediaType, int offsetLength);
        Task<int> setWidth(int labelWidth);
        Task<int> setBufferMode(bool doubleBufferEnable);
        Task<int> setSpeed(int speed);
        Task<int> setDensity(int density);
        Task<int> setOrientation(char orientation);
        Task<int> setOffset(int offset);
        Task<int> setCuttingPosition(int cuttingPosition);
        Task<int> setAutoCutter(bool enable, int period);
        Task<int> printBuffer(int numberOfCopies);

        Task<int> drawTextDeviceFont(string data, int xPos, int yPos, char fontSelection, int fontWidth, int fontHeight, int rightSpace, int rotation, bool reverse, bool bold, bool rightToLeft, int alignment);
        Task<int> drawTextVectorFont(string data, int xPos, int yPos, char fontSelection, int fontWidth, int fontHeight, int rightSpace, int rotation, bool reverse, bool bold, bool italic, bool rightToLeft, int alignment);
        Task<int> drawCircle(int startPosX, int startPosY, int sizeSelection, int multiplier);
        /// <summary>
        /// Has the same parameter count as the next overload; they differ only in the last three
        /// parameters. This one takes int brightness and bool dithering and compression, the other
        /// int threshold, dithering and compression types, so a caller choosing by count alone
        /// can't tell them apart.
        /// </summary>
        Task<int> drawImageFile(string filePath, int startPosX, int startPosY, int width, int brightness, bool isDithering, bool isCompress);
        Task<int> drawImageFile(string filePath, int startPosX, int startPosY, int width, int threshold, int ditheringType, int compressType);
        /// <summary>
        /// Base64 counterpart of the two file overloads above, with the same split between bool and
        /// int options.
        /// </summary>
        Task<int> drawImageWithBase64(string base64String, int xPos, int yPos, int width, int brightness, bool isDithering, bool isCompress);
        Task<int> drawImageWithBase64(string base64String, int xPos, int yPos, int width, int threshold, int ditheringType, int compressType);
        Task<int> drawBlock(int startPosX, int startPosY, int endPosX, int endPosY, char option, int thickness);

        /// <summary>
        /// hri is an int here and in Code49, MSI and Plessey, but a bool for PDF417 and IMB.
        /// </summary>
        Task<int> drawBarcode1D(string data, int xPos, int yPos, int barcodeType, int widthNarrow, int widthWide, int height, int hri, int quietZoneWidth, int rotation);
        Task<int> drawBarcodeMaxiCode(string data, int xPos, int yPos, int mode);
        Task<int> drawBarcodePDF417(string data, int xPos, int yPos, int maximumRowCount, int maximumColumnCount, int errorCorrectionLevel, int dataCompressionMethod, bool hri, int barcodeOriginPoint, int moduleWidth, int barHeight, int rotation);
        Task<int> drawBarcodeQRCode(string data, int xPos, int yPos, int size, int model, int errorCorrectionLevel, int rotation);
        Task<int> drawBarcodeDataMatrix(string data, int xPos, int yPos, int size, bool reverse, int rotation);
        Task<int> drawBarcodeAztec(string data, int xPos, int yPos, int size, bool extendedChannel, int errorCorrectionLevel, bool menuSymbol, int numberOfSymbols, string optionalID, int rotation);
        Task<int> drawBarcodeCode49(string data, int xPos, int yPos, int widthNarrow, int widthWide, int height, int hri, int startingMode, int rotation);
        Task<int> drawBarcodeCodaBlock(string data, int xPos, int yPos, int widthNarrow, int widthWide, int height, bool securityLevel, int numberOfCharactersPerRow, char mode, int numberOfRowToEncode);
        Task<int> drawBarcodeMicroPDF(string data, int xPos, int yPos, int moduleWidth, int moduleHeight, int mode, int rotation);
        Task<int> drawBarcodeIMB(string data, int xPos, int yPos, bool hri, int rotation);
        Task<int> drawBarcodeMSI(string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, int checkDigitSelection, bool printCheckDigit, int hri, int rotation);
        Task<int> drawBarcodePlessey(string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, bool printCheckDigit, int hri, int rotation);
        Task<int> drawBarcodeTLC39(string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, int rowHeightOfMicroPDF417, int narrowWidthOfMicroPDF417, int rotation);
        Task<int> drawBarcodeRSS(string data, int xPos, int yPos, int barcodeType, int magnification, int separatorHeight, int barcodeHeight, int segmentWidth, int rotation);

        Task<int> setupRFID(int rfidType, int numberOfRetries, int numberOfLabel, int radioPower);
        Task<int> calibrateRFID();
        Task<int> setRFIDPosition(int transPosition);
        /// <summary>
        /// The tag data goes as a string, with its length given separately in dataLength.
        /// </summary>
        Task<int> writeRFID(int dataType, int startingBlockNumber, int dataLength, string data);
        Task<int> setRFIDPassword(string oldAccessPwd, string oldKillPwd, string newAccessPwd, string newKillPwd);
        Task<int> lockRFID();
        /// <summary>
        /// fieldSizes is passed as one string, not as a list of numbers.
        /// </summary>
        Task<int> setEPCDataStructure(int totalSize, string fieldSizes);
    }
}
