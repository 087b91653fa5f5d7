/*
 * Declares the receipt printer's calls, mostly returning Task<int> result codes. They cover text
 * with a font attribute, PDF417, QR and 1D barcodes, bitmap files, page mode, raw directIO and
 * status checks, and the interface nests two enums for status values and image compression.
 */
using System;
using System.Threading.Tasks;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// The receipt printer, as the Cordova helper drives it.
    /// </summary>
    internal interface MPosControllerPrinter
    {
        /// <summary>
        /// Same numbers as CodeResult's success, 1000 and no-open codes.
        /// </summary>
        enum MPosStatusValue
        {
            MPOS_SUCCESS = 0,
            MPOS_ERR_WRITE = 1000,
            MPOS_FAIL_NO_OPEN = 1002
        }

        enum MPosImageCompMode
        {
            MPOS_COMPRESS_RLE = 1,
            MPOS_COMPRESS_LZMA = 2
        }

        event Action<uint> statusUpdateEvent;
        event Action<byte[]> dataEvent;
        Task<int> getCodePageName(Action<string> cpNameDelegate);
        Task<int> setTransaction(int transactionMode);
        Task<int> directIO(byte[] data);
        Task<int> printText(string data, MPosFontAttribute attribute);
        Task<int> printPDF417(string data, int symbology, int alignment, int columnNumber, int rowNumber, int moduleWidth, int moduleHeight, int eccLevel);
        Task<int> printQRCode(string data, int model, int alignment, int moduleSize, int eccLevel);
        Task<int> print1DBarcode(string data, int symbology, int width, int height, int alignment, int textPosition);
        Task<int> printBitmapFile(string filePath, int width, int alignment, int brightness, bool isDithering, bool isCompress);
        Task<uint> checkPrinterStatus();
        Task<int> setPagemode(int pageMode);
        int setTextEncoding(int textEncoding);
        /// <summary>
        /// Page-mode area, direction and position return synchronously, while setPagemode itself is
        /// awaited.
        /// </summary>
        int setPagemodePrintArea(int x, int y, int width, int height);
        int setPagemodeDirection(int direction);
        int setPagemodePosition(int x, int y);
    }
}
