/*
 * Prints one page of a PDF file on the label printer by turning it into a bitmap and passing it to
 * drawImage. drawPDFFile first requires an open connection. It then loads the file, clamps the
 * requested page to the document, renders that page into an in-memory stream and loads the stream
 * into a WriteableBitmap sized to the page. The result of drawImage is returned as is, and
 * exceptions are mapped to access or open failure codes.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.UI.Xaml.Media.Imaging;
using Windows.Storage.Streams;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Storage;
using Windows.Data.Pdf;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        /// <summary>
        /// Pdf file printing
        /// </summary>
        /// <param name="filePath">File path of pdf file</param>
        /// <param name="pageNumber">the page number you want to print</param>
        /// <param name="xPos">image x dot</param>
        /// <param name="yPos">image y dot</param>
        /// <param name="width">image width</param>
        /// <param name="ditheringType">0:0x00 (normal) 1:0x01 (dithering)</param>
        /// <param name="compressType">0:0x00 (normal) 1:0x01 (compress)</param>
        /// <returns>Returns 0 if successful or error code</returns>
        public async Task<int> drawPDFFile(string filePath, int pageNumber, int xPos, int yPos, int width, int ditheringType, int compressType)
        {
            // Starts at 1000 so that an exception whose HResult matches neither mapped code still
            // returns a nonzero value; it is replaced only by drawImage's result or by a mapped
            // error.
            int returnValue = 1000;
            MPosDebug.WriteLine("LabelPrinterImplementation drawPDFFile : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawPDFFile : filePath = " + filePath);

            // Returns before touching the file when there is no open connection, so nothing is
            // loaded for a print that cannot be sent.
            if (IsOpen == false || _MPosConnection == null)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawPDFFile : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawPDFFile : END");
                return MPosConstants.MPOS_FAIL_NO_OPEN;
            }

            try
            {
                var file = await StorageFile.GetFileFromPathAsync(filePath);

                PdfDocument pdfDoc = await PdfDocument.LoadFromFileAsync(file);

                // keep the page number inside the document's range
                if (pageNumber <= 0)
                {
                    pageNumber = 0;
                }
                // pageNumber is used as a zero-based index; for a 3-page document a request of 5
                // becomes 2, and a request of -1 has already been raised to 0.
                if (pageNumber >= pdfDoc.PageCount)
                {
                    pageNumber = (int)pdfDoc.PageCount - 1;
                }

                using PdfPage page = pdfDoc.GetPage((uint)pageNumber);

                // convert pdf to bitmap
                var bitmapImage = new WriteableBitmap((int)page.Size.Width, (int)page.Size.Height);
                // drawImage runs inside the using block, so the rendered stream stays alive until
                // printing is done and is disposed afterwards.
                using (var stream = new InMemoryRandomAccessStream())
                {
                    await page.RenderToStreamAsync(stream);
                    await bitmapImage.SetSourceAsync(stream);

                    // Any nonzero ditheringType or compressType counts as enabled, not just 1.
                    returnValue = await drawImage(bitmapImage, xPos, yPos, width, 50, ditheringType != 0, compressType != 0);
                }
                if (returnValue != 0)
                {
                    MPosDebug.WriteLine("LabelPrinterImplementation drawPDFFile : drawImage failed, break the loop");
                }
            }

            catch (Exception e)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawPDFFile : Exception Code = 0x" + e.HResult.ToString("X2"));
                MPosDebug.WriteLine("LabelPrinterImplementation drawPDFFile : Exception = " + e.ToString());
                MPosDebug.WriteLine("LabelPrinterImplementation drawPDFFile : END");

                // Only these two HResults are translated; any other exception leaves returnValue
                // at its starting value.
                if (e.HResult == WinDef.E_ACCESSDENIED)
                {
                    returnValue = MPosConstants.MPOS_FAIL_NO_ACCESS;
                    MPosDebug.WriteLine("LabelPrinterImplementation drawPDFFile : UnauthorizedAccessException");
                }
                if (e.HResult == WinDef.E_FILE_NOT_FOUND)
                {
                    MPosDebug.WriteLine("LabelPrinterImplementation drawPDFFile : FileNotFoundException");
                    returnValue = MPosConstants.MPOS_FAIL_CANT_OPEN;
                }

            }

            return returnValue;
        }
    }
}
