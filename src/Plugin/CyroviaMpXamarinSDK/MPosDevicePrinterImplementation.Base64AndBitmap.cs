/*
 * Turns an image into a printer raster command, sends it over the open connection and returns an
 * MPOS status code. PrintBitmapWithBase64 decodes base64 bytes, scales the picture and builds an
 * RLE, LZMA or uncompressed command itself. printBitmap takes a WriteableBitmap or BitmapImage and
 * hands command building to the getPrintImageData overloads. Both need IsOpen and a non-null
 * _MPosConnection first. Each call counts as success only when the byte count writeAsync returns
 * equals the command length.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Rfcomm;
using Windows.Graphics.Imaging;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;
using Windows.UI.Xaml.Media.Imaging;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    internal partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
    {
        // Image compression codes of the raster commands, and the write timeout of an image.
        const int GSV0_COMPRESS_NO = 0;
        const int GSV0_COMPRESS_RLE = 1;
        const int GSV0_COMPRESS_LZMA = 2;
        const uint RECEIVE_TIMEOUT_3_SECONDS = 3000;

        /// <summary>
        /// A negative width keeps the decoded size; any other width is taken as the target pixel
        /// width, with height scaled to match. ditheringType 0 turns dithering off and every other
        /// value turns it on. compressType 1 picks RLE, 2 picks LZMA, and anything else, or page
        /// mode, sends uncompressed data.
        /// </summary>
        public async Task<int> PrintBitmapWithBase64(string base64String, int width, int alignment, int threshold, int ditheringType, int compressType)
        {
            // Starts as a failure so that a null pixel provider or a short write both return
            // MPOS_FAIL without further code.
            var ret = (int)MPOS.MPOS_FAIL;
            byte[] imgPrintCmd = null;

            MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : START");
            if (IsOpen == false || _MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : END");
                return (int)MPOS.MPOS_FAIL_NO_OPEN;
            }

            MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : width = " + width + ", alignment = " + alignment + ", threshold = " + threshold);
            MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : ditheringType = " + ditheringType + ", compressType = " + compressType);

            try
            {
                var imageData = new InMemoryRandomAccessStream();
                using (var dataWriter = new DataWriter(imageData))
                {
                    // Invalid base64 throws here, and the catch below turns that into
                    // MPOS_FAIL_SDK_EXCEPTION. An image format the decoder cannot read ends the
                    // same way.
                    dataWriter.WriteBytes(Convert.FromBase64String(base64String));
                    await dataWriter.StoreAsync();
                    // The writer leaves the position at the end, so it is reset to 0 for the decoder.
                    imageData.Seek(0);
                    var bitmapDecoder = await BitmapDecoder.CreateAsync(imageData);
                    // This software bitmap only feeds the log line below; the pixels that are
                    // printed come from GetPixelDataAsync.
                    SoftwareBitmap bitmap = await bitmapDecoder.GetSoftwareBitmapAsync();
                    MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : PixelHeight = " + bitmap.PixelHeight + ", PixelWidth = " + bitmap.PixelWidth);

                    uint resizeWidth = 0;
                    uint resizeHeight = 0;
                    // Any negative width, -2 included, keeps the source dimensions unscaled.
                    if ((width == -2) || (width < 0))
                    {
                        resizeWidth = bitmapDecoder.PixelWidth;
                        resizeHeight = bitmapDecoder.PixelHeight;
                    }
                    else
                    {
                        resizeWidth = (uint)width;
                        // Height keeps the aspect ratio with integer division, which truncates: a
                        // 1000x500 source with width 384 gives 500*384/1000 = 192 rows. A width of
                        // 0 gives 0 for both sizes.
                        resizeHeight = (bitmapDecoder.PixelHeight * resizeWidth) / bitmapDecoder.PixelWidth;
                    }

                    BitmapTransform transform = new BitmapTransform();
                    transform.ScaledWidth = resizeWidth;
                    transform.ScaledHeight = resizeHeight;

                    MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : PixelWidth = " + bitmapDecoder.PixelWidth + ", PixelHeight = " + bitmapDecoder.PixelHeight);
                    MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : resizeWidth = " + resizeWidth + ", resizeHeight = " + resizeHeight);

                    // Bgra8 gives 4 bytes per pixel at the scaled size, so the buffer holds
                    // resizeWidth*resizeHeight*4 bytes, read without EXIF rotation or color
                    // management.
                    PixelDataProvider pixelData = await bitmapDecoder.GetPixelDataAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Straight, transform, ExifOrientationMode.IgnoreExifOrientation, ColorManagementMode.DoNotColorManage);
                    if (pixelData != null)
                    {
                        // In page mode the requested compression is overridden and the plain
                        // raster command is always built.
                        compressType = (_PageModeInOut) ? GSV0_COMPRESS_NO : compressType;

                        var bDithering = true;
                        if (ditheringType == 0) { bDithering = false; }

                        if (compressType == GSV0_COMPRESS_RLE)
                        {
                            // The scaled size passed here comes from the transform, so the width
                            // and height match the detached pixel buffer.
                            imgPrintCmd = MPosImagePrintCommand.getRleCmd(pixelData.DetachPixelData(), transform.ScaledWidth, transform.ScaledHeight, 50, alignment, bDithering, threshold);
                        }
                        else if (compressType == GSV0_COMPRESS_LZMA)
                        {
                            imgPrintCmd = MPosImagePrintCommand.getLZMACmd(pixelData.DetachPixelData(), transform.ScaledWidth, transform.ScaledHeight, 50, alignment, bDithering, threshold);
                        }
                        else
                        {
                            imgPrintCmd = MPosImagePrintCommand.getGSv0Cmd(pixelData.DetachPixelData(), transform.ScaledWidth, transform.ScaledHeight, 50, alignment, bDithering, threshold);
                        }

                        // The whole command is sent in one write; the returned byte count decides
                        // success below.
                        var writtenBytes = await _MPosConnection.writeAsync(DeviceID, imgPrintCmd, true, true, RECEIVE_TIMEOUT_3_SECONDS);

                        MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : written bytes = " + writtenBytes + ", imgPrintCmd = " + imgPrintCmd.Length);

                        // A partial write leaves ret at MPOS_FAIL, because no retry is made.
                        if (writtenBytes == imgPrintCmd.Length)
                        {
                            ret = (int)MPOS.MPOS_SUCCESS;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : ex = " + ex.Message);
                ret = (int)MPOS.MPOS_FAIL_SDK_EXCEPTION;
            }

            MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : END");

            return ret;
        }

        /// <summary>
        /// width 0 is rejected; every other width, negative ones included, goes unchanged to
        /// getPrintImageData. Exceptions raised while building the command are logged and end as
        /// MPOS_FAIL, not as MPOS_FAIL_SDK_EXCEPTION as in the base64 path.
        /// </summary>
        public async Task<int> printBitmap(Object platformImage, int width, int alignment, int brightness, Boolean isDithering, Boolean isCompress)
        {
            MPosDebug.WriteLine("PrinterImplementation printBitmap : START");
            MPosDebug.WriteLine("PrinterImplementation printBitmap : width = " + width + ", alignment = " + alignment + ", brightness = " + brightness);
            MPosDebug.WriteLine("PrinterImplementation printBitmap : isDithering = " + isDithering + ", isCompress = " + isCompress);

            int resultWritten = 0;
            Byte[] printImageData;

            if (IsOpen == false || _MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmap : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation printBitmap : END");
                return (int)MPOS.MPOS_FAIL_NO_OPEN;
            }

            if (width == 0)
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmap : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("PrinterImplementation printBitmap : END");
                return (int)MPOS.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Only these two XAML image types are accepted; any other object, null included, gives
            // MPOS_FAIL_INVALID_PARAMETER.
            if (!(platformImage is BitmapImage || platformImage is WriteableBitmap))
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmap : Type not supported");
                MPosDebug.WriteLine("PrinterImplementation printBitmap : END");
                return (int)MPOS.MPOS_FAIL_INVALID_PARAMETER;
            }

            printImageData = null;
            try
            {
                if (platformImage is WriteableBitmap)
                {
                    // A WriteableBitmap is passed as is, so the other overload reads its pixels
                    // from the object, not from a file.
                    printImageData = await getPrintImageData(platformImage as WriteableBitmap, width, alignment, brightness, isDithering, isCompress);
                }
                else if (platformImage is BitmapImage)
                {
                    // For a BitmapImage the pixels are decoded again from its UriSource, so the
                    // picture must have come from a Uri the app can open. A failure to open or
                    // decode ends in the catch.
                    using (var stream = await RandomAccessStreamReference.CreateFromUri((platformImage as BitmapImage).UriSource).OpenReadAsync()) //Uri Open Read
                    {
                        var bitmapDecoder = await BitmapDecoder.CreateAsync(stream); //CreateAsync
                        printImageData = await getPrintImageData(bitmapDecoder, width, alignment, brightness, isDithering, isCompress);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed; printImageData stays null, so no write is made and
                // the method returns MPOS_FAIL.
                MPosDebug.WriteLine("PrinterImplementation printBitmap : Exception = " + ex.ToString());
            }

            if (printImageData != null)
            {
                resultWritten = await _MPosConnection.writeAsync(DeviceID, printImageData, true, true, RECEIVE_TIMEOUT_3_SECONDS);
            }

            MPosDebug.WriteLine("PrinterImplementation printBitmap : written bytes = " + resultWritten);
            MPosDebug.WriteLine("PrinterImplementation printBitmap : END");

            // Null command data and a short write both map to the same MPOS_FAIL code.
            if ((printImageData == null) || (resultWritten != printImageData.Length))
            {
                return (int)MPOS.MPOS_FAIL;
            }

            return (int)MPOS.MPOS_SUCCESS;
        }
    }
}
