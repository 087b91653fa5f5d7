/*
 * Prints an image file on an open printer connection. It checks the connection, picks a WinRT
 * bitmap decoder from the path's extension and opens the file through an app URI or a plain path.
 * getPrintImageData turns the decoded bitmap into printer data, and that data is written to the
 * device. The result is an MPosFunctionResult code cast to int, and success needs the whole buffer
 * to be written. An unsupported extension throws instead of returning a code, while exceptions
 * raised while loading or writing are caught and mapped to codes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;
using Windows.Storage;
using System.IO;
using System.Net.Http;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.UI.Xaml.Media.Imaging;
using Windows.Data.Pdf;
using Windows.UI.Xaml.Media;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    internal partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
    {
        /// <summary>
        /// Checks run in a fixed order: open state, then extension, then width. So a closed
        /// connection returns FAILURE_NO_OPEN even for a bad extension, and a bad extension throws
        /// even when width is 0. Width, alignment, brightness, dithering and compression are not
        /// checked here, apart from width being zero; they are passed unchanged to
        /// getPrintImageData.
        /// </summary>
        public async Task<int> printBitmapFile(string filePath, int width, int alignment
                                        , int brightness, bool isDithering, bool isCompress)
        {
            // This stays the result when an exception is caught whose HRESULT is neither access
            // denied nor file not found.
            int result = (int)MPosFunctionResult.FAILURE;

            MPosDebug.WriteLine("PrinterImplementation printBitmap : START");
            if (!IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : END");
                return (int)MPosFunctionResult.FAILURE_NO_OPEN;
            }

            MPosDebug.WriteLine("PrinterImplementation printBitmapFile : filePath = " + filePath);
            MPosDebug.WriteLine("PrinterImplementation printBitmapFile : width = " + width
                                                                + ", alignment = " + alignment
                                                                + ", brightness = " + brightness);
            MPosDebug.WriteLine("PrinterImplementation printBitmapFile : isDithering = " + isDithering
                                            + ", isCompress = " + isCompress);

            // Upper-casing makes the extension test case-insensitive: "logo.Png" becomes
            // "LOGO.PNG" and matches ".PNG".
            string imageType = filePath.ToUpper();
            Guid decoderId;

            // The extension is matched at the end of the upper-cased path. ".JPG" is tested first,
            // but ".JPEG" does not end with it, so both spellings reach the JPEG decoder.
            if (imageType.EndsWith(".JPG") == true)
            {
                decoderId = BitmapDecoder.JpegDecoderId;
            }
            else if (imageType.EndsWith(".JPEG") == true)
            {
                decoderId = BitmapDecoder.JpegDecoderId;
            }
            else if (imageType.EndsWith(".GIF") == true)
            {
                decoderId = BitmapDecoder.GifDecoderId;
            }
            else if (imageType.EndsWith(".PNG") == true)
            {
                decoderId = BitmapDecoder.PngDecoderId;
            }
            else if (imageType.EndsWith(".BMP") == true)
            {
                decoderId = BitmapDecoder.BmpDecoderId;
            }
            else
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : MPOS_FAIL_NOT_SUPPORTED_IMAGE_TYPE");
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : END");
                // This throw sits outside the try block, so it reaches the caller instead of being
                // mapped to a result code.
                throw new System.Exception("NOT SUPPORTED IMAGE TYPE");
            }

            // Only zero is rejected here; a negative width passes on to getPrintImageData.
            if (width == 0)
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : END");
                return (int)MPosFunctionResult.FAILURE_INVALID_PARAMETER;
            }

            int writtenSize = 0;
            byte[] printData = null;

            try
            {
                StorageFile sf = null;
                // The scheme strings are matched anywhere in the path with Contains, not only at
                // its start. Any other path is treated as a file system path.
                if (filePath.Contains("ms-appx:///") || filePath.Contains("ms-appdata:///") || filePath.Contains("ms-appx-web:///"))
                {
                    Uri uri = new Uri(filePath);
                    sf = await StorageFile.GetFileFromApplicationUriAsync(uri);
                }
                else
                {
                    sf = await StorageFile.GetFileFromPathAsync(filePath);
                }
                // The stream stays open while the bitmap is decoded and the data is written. It is
                // disposed after the write.
                using (Windows.Storage.Streams.IRandomAccessStream stream = await sf.OpenAsync(FileAccessMode.Read))
                {
                    BitmapDecoder decoder = await BitmapDecoder.CreateAsync(decoderId, stream);
                    // A null result skips the write, and the check below then turns it into
                    // FAILURE.
                    printData = await getPrintImageData(decoder, width, alignment, brightness, isDithering, isCompress);

                    if (printData != null)
                    {
                        // The write uses a 3000 ms timeout. Its return value is the byte count
                        // used to judge success.
                        writtenSize = await _MPosConnection.writeAsync(DeviceID, printData
                                                                     , true, true, 3000u);
                    }
                }
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : written bytes = " + writtenSize);

                // Success needs the byte count to match exactly. For example, a 4096-byte buffer
                // of which 4000 bytes were written gives FAILURE.
                result = (int)MPosFunctionResult.SUCCESS;
                if ( (printData == null) || (writtenSize != printData.Length) )
                {
                    result = (int)MPosFunctionResult.FAILURE;
                }
            }
            catch (Exception e)
            {
                // The HRESULT is logged in hex so it can be matched against the codes tested
                // below.
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : Exception Code = 0x" + e.HResult.ToString("X2"));
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : Exception = " + e.ToString());
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : END");
                // 0x80070005 E_ACCESSDENIED General access denied error
                if (e.HResult == (int)MPosWindowsReturnCode.UnauthorizedAccessException)
                {
                    result = (int)MPosFunctionResult.FAILURE_GENERAL_DEVICE_RIGHTS;
                    MPosDebug.WriteLine("PrinterImplementation printBitmapFile : UnauthorizedAccessException");
                }
                // 0x80070002 ERROR_FILE_NOT_FOUND : The system cannot find the file specified
                if (e.HResult == (int)MPosWindowsReturnCode.FileNotFoundException) {
                    MPosDebug.WriteLine("PrinterImplementation printBitmapFile : FileNotFoundException");
                    result = (int)MPosFunctionResult.FAILURE_INVALID_FILE;
                }
            }
            MPosDebug.WriteLine("PrinterImplementation printBitmapFile : END");
            return result;
        }

    }
}
