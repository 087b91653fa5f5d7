/*
 * Prints an image on the open printer, either from a file path or app URI or from base64-encoded
 * image bytes. Both methods first require IsOpen and a non-null _MPosConnection. Each decodes the
 * image and turns it into a raster print command. That command is written to DeviceID through
 * _MPosConnection.writeAsync with a 3000 timeout, and success is reported only when the written
 * count equals the command length. The file method picks a decoder by extension and hands
 * conversion to getPrintImageData, returning MPosFunctionResult codes. The base64 method scales
 * the pixels itself, picks the GSv0 or RLE command builder, and returns MPOS codes.
 */
using System;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Storage.Streams;
using Windows.Storage;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;
using Windows.Graphics.Imaging;
using System.Linq;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    internal partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
    {
        /// <summary>
        /// Decodes the file named by filePath and prints it at the given width. A nonzero
        /// ditheringType turns dithering on, and compressType is passed through unchanged to
        /// getPrintImageData.
        /// </summary>
        public async Task<int> printBitmapFile(string filePath, int width, int alignment, int threshold, int ditheringType, int compressType)
        {
            // Stays FAILURE when an exception with an unmapped HResult is caught, since the catch
            // block only overrides it for two HResults.
            int result = (int)MPosFunctionResult.FAILURE;

            MPosDebug.WriteLine("PrinterImplementation printBitmap : START");

            // Checked before the path is even looked at, so a closed printer returns
            // FAILURE_NO_OPEN whatever the other arguments are.
            if ((!this.IsOpen) || (this._MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : END");
                return (int)MPosFunctionResult.FAILURE_NO_OPEN;
            }


            MPosDebug.WriteLine("PrinterImplementation printBitmapFile : filePath = " + filePath);
            MPosDebug.WriteLine("PrinterImplementation printBitmapFile : width = " + width + ", alignment = " + alignment + ", threshold = " + threshold);
            MPosDebug.WriteLine("PrinterImplementation printBitmapFile : ditheringType = " + ditheringType + ", compressType = " + compressType);
            Guid decoderId;

            // The extension checks look at the end of the upper-cased path. ".JPG" is tested
            // before ".JPEG", and either one selects the JPEG decoder.
            string sourceFileName = filePath.ToUpper(); // 대문자 변환

            if (sourceFileName.EndsWith(".JPG"))
            {
                decoderId = BitmapDecoder.JpegDecoderId;
            }
            else if (sourceFileName.EndsWith(".JPEG"))
            {
                decoderId = BitmapDecoder.JpegDecoderId;
            }
            else if (sourceFileName.EndsWith(".GIF"))
            {
                decoderId = BitmapDecoder.GifDecoderId;
            }
            else if (sourceFileName.EndsWith(".PNG"))
            {
                decoderId = BitmapDecoder.PngDecoderId;
            }
            else if (sourceFileName.EndsWith(".BMP"))
            {
                decoderId = BitmapDecoder.BmpDecoderId;
            }
            else
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : MPOS_FAIL_NOT_SUPPORTED_IMAGE_TYPE");
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : END");
                // Thrown before the try block, so it reaches the caller as an exception rather
                // than a return code. It also comes before the width check, so an unknown
                // extension with width 0 still throws.
                throw new Exception("NOT SUPPORTED IMAGE TYPE");
            }

            // Only zero is rejected here; negative or other widths are handed on to
            // getPrintImageData as they are.
            if (width == 0)
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : END");
                return (int)MPosFunctionResult.FAILURE_INVALID_PARAMETER;
            }

            try
            {
                int writtenInBytes = 0;
                byte[] imgPrintCmd = null;

                StorageFile storageFile;

                if ((filePath.Contains("ms-appx:///")) || (filePath.Contains("ms-appdata:///")) || (filePath.Contains("ms-appx-web:///")))
                {
                    storageFile = await StorageFile.GetFileFromApplicationUriAsync(new Uri(filePath));
                }
                else
                {
                    storageFile = await StorageFile.GetFileFromPathAsync(filePath);
                }
                // The write happens inside this using block, so the file stream stays open until
                // the command has been sent and is disposed before the result is judged.
                using (IRandomAccessStream fileStream = await storageFile.OpenAsync(FileAccessMode.Read))
                {
                    BitmapDecoder srcfileDecoder = await BitmapDecoder.CreateAsync(decoderId, fileStream);

                    bool isDithering = true;
                    // Maps the integer setting to a flag: 0 disables dithering and any other
                    // value, such as 1 or 2, enables it.
                    if (ditheringType == 0) isDithering = false;
                    imgPrintCmd = await getPrintImageData(srcfileDecoder, width, alignment, threshold, isDithering, compressType);

                    // A null command skips the write, leaving writtenInBytes at 0, and the check
                    // below then turns the result into FAILURE.
                    if (imgPrintCmd != null)
                    {
                        writtenInBytes = await _MPosConnection.writeAsync(DeviceID, imgPrintCmd, true, true, 3000);
                    }
                }

                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : written bytes = " + writtenInBytes);
                // Set optimistically, then demoted. For example, a 1000-byte command with 998
                // bytes written ends as FAILURE.
                result = (int)MPosFunctionResult.SUCCESS;

                if ((imgPrintCmd == null) || (writtenInBytes != imgPrintCmd.Length))
                {
                    result = (int)MPosFunctionResult.FAILURE;
                }
            }
            catch (Exception e)
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : Exception Code = 0x" + e.HResult.ToString("X2"));
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : Exception = " + e.ToString());
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : END");

                // Access-denied errors map to FAILURE_GENERAL_DEVICE_RIGHTS and missing files to
                // FAILURE_INVALID_FILE. Any other exception keeps FAILURE.
                if (e.HResult == (int)MPosWindowsReturnCode.UnauthorizedAccessException)
                {
                    result = (int)MPosFunctionResult.FAILURE_GENERAL_DEVICE_RIGHTS;
                    MPosDebug.WriteLine("PrinterImplementation printBitmapFile : UnauthorizedAccessException");
                }

                if (e.HResult == (int)MPosWindowsReturnCode.FileNotFoundException)
                {
                    MPosDebug.WriteLine("PrinterImplementation printBitmapFile : FileNotFoundException");
                    result = (int)MPosFunctionResult.FAILURE_INVALID_FILE;
                }
            }

            MPosDebug.WriteLine("PrinterImplementation printBitmapFile : END");
            return result;
        }

        /// <summary>
        /// Prints an image given as base64 text. The format is detected from the decoded bytes
        /// rather than from a name, and brightness is passed on as an unsigned value.
        /// </summary>
        public async Task<int> PrintBitmapWithBase64(string base64String, int width, int alignment, int brightness, bool isDithering, bool isCompress)
        {
            int result = (int)MPOS.MPOS_FAIL;
            InMemoryRandomAccessStream bitmapSource = null;
            BitmapDecoder decoder = null;
            BitmapTransform transform = null;
            byte[] imgPrintCmd = null;
            DataWriter dw = null;

            MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : START");

            if ((!this.IsOpen) || (this._MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : END");
                return (int)MPOS.MPOS_FAIL_NO_OPEN;
            }

            MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : width = " + width + ", alignment = " + alignment + ", brightness = " + brightness);
            MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : isDithering = " + isDithering + ", isCompress = " + isCompress);

            try
            {
                // The decoded bytes are copied into an in-memory stream so BitmapDecoder can read
                // them. StoreAsync commits the buffered bytes to the stream.
                bitmapSource = new InMemoryRandomAccessStream();
                dw = new DataWriter(bitmapSource);
                // Malformed base64 throws here and ends in MPOS_FAIL_SDK_EXCEPTION through the
                // catch block.
                dw.WriteBytes(Convert.FromBase64String(base64String));
                await dw.StoreAsync();

                // Rewinds to the start, because writing leaves the position at the end of the data
                // and the decoder reads from the current position.
                bitmapSource.Seek(0);
                decoder = await BitmapDecoder.CreateAsync(bitmapSource);

                SoftwareBitmap sourceBitmap = await decoder.GetSoftwareBitmapAsync();
                MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : PixelHeight = " + sourceBitmap.PixelHeight + ", PixelWidth = " + sourceBitmap.PixelWidth);

                uint resizeWidth = 0, resizeHeight = 0;

                // Any negative width keeps the image at its original size. Otherwise the height is
                // scaled to keep the aspect ratio with unsigned integer math, multiplying before
                // dividing. For example, a 1200x900 image at width 576 gives 900*576/1200 = 432.
                if (width == -2 || width < 0)
                {
                    resizeWidth = decoder.PixelWidth;
                    resizeHeight = decoder.PixelHeight;
                }
                else
                {
                    resizeWidth = (uint)width;
                    resizeHeight = decoder.PixelHeight * resizeWidth / decoder.PixelWidth;
                }

                transform = new BitmapTransform()
                {
                    ScaledWidth = resizeWidth,
                    ScaledHeight = resizeHeight
                };

                MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : PixelWidth = " + decoder.PixelWidth + ", PixelHeight = " + decoder.PixelHeight);
                MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : resizeWidth = " + resizeWidth + ", resizeHeight = " + resizeHeight);

                // Yields four bytes per pixel in BGRA order with straight alpha, at the scaled
                // size. EXIF orientation is ignored, so the pixels are used as stored.
                var pixelData = await decoder.GetPixelDataAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Straight, transform, ExifOrientationMode.IgnoreExifOrientation, ColorManagementMode.DoNotColorManage);

                if (pixelData != null)
                {
                    // Page mode or a request without compression builds a GSv0 command; otherwise
                    // an RLE command is built. Both builders receive the fixed value 128 as their
                    // last argument.
                    if ((this._PageModeInOut) || (!isCompress))
                    {
                        imgPrintCmd = MPosImagePrintCommand.getGSv0Cmd(pixelData.DetachPixelData(), transform.ScaledWidth, transform.ScaledHeight, (uint)brightness, alignment, isDithering, 128);
                    }
                    else
                    {
                        imgPrintCmd = MPosImagePrintCommand.getRleCmd(pixelData.DetachPixelData(), transform.ScaledWidth, transform.ScaledHeight, (uint)brightness, alignment, isDithering, 128);
                    }

                    int writtenInBytes = await _MPosConnection.writeAsync(DeviceID, imgPrintCmd, true, true, 3000);
                    MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : written bytes = " + writtenInBytes + ", imgPrintCmd = " + imgPrintCmd.Length);

                    // A partial write leaves the result at MPOS_FAIL, the same as no pixel data.
                    if (writtenInBytes == imgPrintCmd.Length)
                    {
                        result = (int)MPOS.MPOS_SUCCESS;
                    }
                }

                decoder = null;
                transform = null;
            }
            catch (Exception e)
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : ex = " + e.Message);
                // Every exception maps to this single code, unlike printBitmapFile, which
                // distinguishes access and missing-file errors.
                result = (int)MPOS.MPOS_FAIL_SDK_EXCEPTION;
            }
            finally
            {
                // Runs on both success and failure, so the DataWriter is released even when
                // decoding or writing throws.
                if (dw != null) dw.Dispose();
            }

            dw = null;
            bitmapSource = null;

            MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : END");
            return result;
        }
    }
}
