/*
 * Loads an image file, turns it into a label-printer image command and sends it to the open
 * device, in two overloads that differ only in how the encoding options are passed. Each overload
 * checks the connection is open, chooses a WinRT bitmap decoder from the file extension, rejects a
 * zero width, then opens the file either as an app URI or as a file-system path.
 * MPosImagePrintCommand.getResizedPixelData receives the file, decoder, width and a two-entry
 * array, and its pixel bytes plus that array feed one of the command builders. The command gets a
 * CRLF appended and is written through the shared _MPosConnection to DeviceID. Outcomes come back
 * as integer codes, while an unsupported extension, access denial and file-not-found reach the
 * caller as exceptions.
 */
using System;
using System.Text;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Storage;
using System.Runtime.InteropServices.WindowsRuntime;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        /// <summary>
        /// Brightness and the on/off dithering and compression flags come from the caller, and the
        /// threshold is fixed at 128.
        /// </summary>
        public async Task<int> drawImageFile(string filePath, int startPosX, int startPosY, int width, int brightness = 50, bool isDithering = true, bool isCompress = true)
        {
            // Starts at 1000 and changes only when a command is built and written, so every
            // failure path that does not return early ends with 1000.
            int resultCode = 1000;

            MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : START");

            MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : filePath = " + filePath + ", brightness = " + brightness + ", startPosX = " + startPosX + ", startPosY = " + startPosY);

            // This check runs first, so a closed connection returns 1002 even when the extension
            // is unsupported or the width is zero.
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : MPOS_FAIL_NO_OPEN");

                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END");

                return 1002;
            }

            Guid bitmapDecoderGuid;
            // The extension test is a suffix match on the upper-cased path, so "photo.png.jpg" is
            // decoded as JPEG. A path with no listed extension throws instead of returning a code.
            if (filePath.ToUpper().EndsWith(".JPG"))
            {
                bitmapDecoderGuid = BitmapDecoder.JpegDecoderId;
            }
            else if (filePath.ToUpper().EndsWith(".JPEG"))
            {
                bitmapDecoderGuid = BitmapDecoder.JpegDecoderId;
            }
            else if (filePath.ToUpper().EndsWith(".GIF"))
            {
                bitmapDecoderGuid = BitmapDecoder.GifDecoderId;
            }
            else if (filePath.ToUpper().EndsWith(".PNG"))
            {
                bitmapDecoderGuid = BitmapDecoder.PngDecoderId;
            }
            else if (filePath.ToUpper().EndsWith(".BMP"))
            {
                bitmapDecoderGuid = BitmapDecoder.BmpDecoderId;
            }
            else
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : MPOS_FAIL_NOT_SUPPORTED_IMAGE_TYPE");

                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END");

                throw new Exception("NOT SUPPORTED IMAGE TYPE");
            }

            // The width test comes after the extension test, so an unsupported file with width 0
            // throws rather than returning 1004. Only zero is rejected here; a negative width
            // reaches getResizedPixelData.
            if (width == 0)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : MPOS_FAIL_INVALID_PARAMETER");

                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END");

                return 1004;
            }

            try
            {
                uint[] resizedImageInfo = new uint[2];

                StorageFile imageFile;
                // Contains matches the scheme text anywhere in the string, not only as a prefix;
                // every other string is handed to GetFileFromPathAsync as a file-system path.
                if (filePath.Contains("ms-appx:///") || filePath.Contains("ms-appdata:///") || filePath.Contains("ms-appx-web:///"))
                {
                    imageFile = await StorageFile.GetFileFromApplicationUriAsync(new Uri(filePath));
                }
                else
                {
                    imageFile = await StorageFile.GetFileFromPathAsync(filePath);
                }

                // resizedImageInfo is passed to getResizedPixelData before its two entries are
                // read, so whatever that call writes there is what reaches the command builder
                // below.
                byte[] pixels =	await MPosImagePrintCommand.getResizedPixelData(imageFile, bitmapDecoderGuid, width, resizedImageInfo);

                byte[] commandData = null;

                if (isCompress)
                {
                    // A brightness of 0 or -5 becomes 50, while 70 stays 70; no upper bound is
                    // applied here. The (uint) casts reinterpret a negative position, so -1
                    // arrives as 4294967295 in the default unchecked context.
                    commandData = MPosImagePrintCommand.getLabelRleCmd(pixels, (uint)startPosX, (uint)startPosY, resizedImageInfo[0], resizedImageInfo[1],
                        (UInt32)(brightness > 0 ? brightness : 50),
                        isDithering, threshold: 128);
                }
                else
                {
                    // With isCompress false, the LD builder receives exactly the same arguments as
                    // the RLE builder.
                    commandData = MPosImagePrintCommand.getLabelLDCmd(pixels, (uint)startPosX, (uint)startPosY, resizedImageInfo[0], resizedImageInfo[1],
                        (UInt32)(brightness > 0 ? brightness : 50),
                        isDithering, threshold: 128);
                }

                // When the builder returns null, nothing is written and the method returns 1000.
                if (commandData != null)
                {
                    // The CRLF pair is appended after the image command and sent in the same
                    // write.
                    byte[] sendCmdData = MPosByteArrayHelper.concat(commandData, Encoding.ASCII.GetBytes("\r\n"));

                    int writtenBytesCount = await _MPosConnection.writeAsync(DeviceID, sendCmdData, true, true, 3000);
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : written bytes = " + writtenBytesCount);

                    MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END");

                    // Any positive count counts as success, so a write shorter than sendCmdData
                    // still yields 0.
                    if (writtenBytesCount <= 0)
                    {
                        resultCode = 1000;
                    }
                    else
                    {
                        resultCode = 0;
                    }
                }

                resizedImageInfo = null;
            }
            catch (Exception e)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : Exception Code = 0x" + e.HResult.ToString("X2"));
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : Exception = " + e.ToString());

                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END");

                // Only these two HRESULTs are rethrown; any other exception is logged and the
                // method falls through to return the current resultCode, which is 1000 unless the
                // write has already set it.
                if (e.HResult == WinDef.E_ACCESSDENIED)
                {
                    throw e;
                }
                else if (e.HResult == WinDef.E_FILE_NOT_FOUND)
                {
                    throw e;
                }
            }

            MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END");

            return resultCode;
        }

        /// <summary>
        /// Integer type codes replace the boolean flags here, the caller's threshold is used, and
        /// brightness is fixed at 50 for every builder.
        /// </summary>
        public async Task<int> drawImageFile(string filePath, int startPosX, int startPosY, int width, int threshold = 128, int ditheringType = 1, int compressType = 1)
        {
            int resultCode = 1000;

            MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : START");

            MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : filePath = " + filePath + ", threshold = " + threshold + ", startPosX = " + startPosX + ", startPosY = " + startPosY);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : MPOS_FAIL_NO_OPEN");

                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END");

                return 1002;
            }

            Guid bitmapDecoderGuid;
            if (filePath.ToUpper().EndsWith(".JPG"))
            {
                bitmapDecoderGuid = BitmapDecoder.JpegDecoderId;
            }
            else if (filePath.ToUpper().EndsWith(".JPEG"))
            {
                bitmapDecoderGuid = BitmapDecoder.JpegDecoderId;
            }
            else if (filePath.ToUpper().EndsWith(".GIF"))
            {
                bitmapDecoderGuid = BitmapDecoder.GifDecoderId;
            }
            else if (filePath.ToUpper().EndsWith(".PNG"))
            {
                bitmapDecoderGuid = BitmapDecoder.PngDecoderId;
            }
            else if (filePath.ToUpper().EndsWith(".BMP"))
            {
                bitmapDecoderGuid = BitmapDecoder.BmpDecoderId;
            }
            else
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : MPOS_FAIL_NOT_SUPPORTED_IMAGE_TYPE");

                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END");

                throw new Exception("NOT SUPPORTED IMAGE TYPE");
            }

            // As in the first overload, only zero is rejected, and the check runs after the
            // extension has been accepted.
            if (width == 0)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : MPOS_FAIL_INVALID_PARAMETER");

                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END");

                return 1004;
            }

            try
            {
                StorageFile imageFile;
                if (filePath.Contains("ms-appx:///") || filePath.Contains("ms-appdata:///") || filePath.Contains("ms-appx-web:///"))
                {
                    imageFile = await StorageFile.GetFileFromApplicationUriAsync(new Uri(filePath));
                }
                else
                {
                    imageFile = await StorageFile.GetFileFromPathAsync(filePath);
                }
                
                byte[] commandData = null;
                // The array is allocated inside the try, just before getResizedPixelData writes
                // into it.
                uint[] resizedImageInfo = new uint[2];
                byte[] pixels =	await MPosImagePrintCommand.getResizedPixelData(imageFile, bitmapDecoderGuid, width, resizedImageInfo);

                bool isDithering = true;
                // Only 0 turns dithering off; 1, 2, -1 or any other value leaves it on.
                if (ditheringType == 0)
                {
                    isDithering = false;
                }

                // 1 selects RLE and 2 selects LZMA; every other value, such as 0 or 3, falls to
                // the LD builder.
                if (compressType == 1)
                {
                    // The caller's threshold is passed through unchanged, where the first overload
                    // always passes 128.
                    commandData = MPosImagePrintCommand.getLabelRleCmd(pixels, (uint)startPosX, (uint)startPosY, resizedImageInfo[0], resizedImageInfo[1],/*brightness*/ 50, isDithering, threshold: threshold);
                }
                else if (compressType == 2)
                {
                    // The LZMA builder is reachable only from this overload; the boolean overload
                    // chooses only between RLE and LD.
                    commandData = MPosImagePrintCommand.getLabelLZMACmd(pixels, (uint)startPosX, (uint)startPosY, resizedImageInfo[0], resizedImageInfo[1],/*brightness*/ 50, isDithering, threshold: threshold);
                }
                else
                {
                    commandData = MPosImagePrintCommand.getLabelLDCmd(pixels, (uint)startPosX, (uint)startPosY, resizedImageInfo[0], resizedImageInfo[1],/*brightness*/ 50, isDithering, threshold: threshold);
                }

                if (commandData != null)
                {
                    byte[] sendCmdData = MPosByteArrayHelper.concat(commandData, Encoding.ASCII.GetBytes("\r\n"));

                    // The same write call and arguments as the first overload, so the
                    // CRLF-terminated command goes to the same DeviceID.
                    int writtenBytesCount = await _MPosConnection.writeAsync(DeviceID, sendCmdData, true, true, 3000);
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : written bytes = " + writtenBytesCount);

                    MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END");

                    // A count of zero or less maps to 1000 and any positive count to 0, with no
                    // comparison to sendCmdData.Length.
                    if (writtenBytesCount <= 0)
                    {
                        resultCode = 1000;
                    }
                    else
                    {
                        resultCode = 0;
                    }
                }

                resizedImageInfo = null;
            }
            catch (Exception e)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : Exception Code = 0x" + e.HResult.ToString("X2"));
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : Exception = " + e.ToString());

                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END");

                // Access denial and file-not-found propagate; every other exception, including
                // those from the command builders or the write, is absorbed and the method returns
                // resultCode.
                if (e.HResult == WinDef.E_ACCESSDENIED)
                {
                    throw e;
                }
                else if (e.HResult == WinDef.E_FILE_NOT_FOUND)
                {
                    throw e;
                }
            }

            MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END");

            // Reached after a completed write, a null command or an absorbed exception; early
            // returns and the unsupported-extension throw never get here.
            return resultCode;
        }
    }
}
