/*
 * Sends paper-cut and automatic status back (ASB) commands to the printer connection, turns images
 * into printable command bytes, and handles status and connection events. Each public command
 * first checks IsOpen and _MPosConnection, then writes through _MPosConnection.writeAsync with a
 * 3000 timeout and judges the result from the returned byte count. The getPrintImageData overloads
 * scale an image to a target width, take its pixels and hand them to MPosImagePrintCommand to
 * build run-length, LZMA or uncompressed output, with page mode (_PageModeInOut) forcing
 * uncompressed. onConnectedEvent sets the device read mode and then re-sends the ASB flag that
 * asbEnable keeps in _AsbEnable. onStatusUpdateEvent raises a status event when the parsed status
 * differs from _lastStatus.
 */
using System;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.UI.Xaml.Media.Imaging;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    /// <summary>
    /// PrinterImplementation
    /// </summary>
    internal partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
    {
        /// <summary>
        /// cutPaper
        /// </summary>
        /// <param name="feed">Whether paper feed will be performed.</param>
        /// <param name="fullCut">Whether paper cooy or complete cutting.</param>
        /// <returns>Output (print) latet status</returns>
        public async Task<int> cutPaper(bool feed, bool fullCut)
        {
            // Builds a four-byte command whose first and third bytes are chosen from feed and
            // fullCut, writes it in one call, and maps the written byte count to a status code.
            MPosDebug.WriteLine("PrinterImplementation cutPaper : START");

            // Without an open connection nothing is written and MPOS_FAIL_NO_OPEN is returned.
            if (IsOpen == false || _MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation cutPaper : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation cutPaper : END");
                return (int)MPosControllerPrinter.MPosStatusValue.MPOS_FAIL_NO_OPEN;
            }

            // Create command.
            byte[] cmdBuffer = new byte[] { 0x08, 0x56, 0x00, 0x00 };
            // Every combination sets the bytes, since each inner else-if is reached only when
            // fullCut is false: feed with full cut gives 08 56 42 00, feed with partial cut gives
            // 1D 56 41 00, no feed with full cut gives 08 56 01 00, and no feed with partial cut
            // gives 1D 56 00 00.
            if (feed)
            {
                // Perform feeding and cutting(Full cut or partial cut)
                if (fullCut)         // full cut
                {
                    cmdBuffer[2] = 0x42;
                }
                else if (!fullCut)     // partial cut
                {
                    cmdBuffer[0] = 0x1D;        // GSV65 command
                    cmdBuffer[2] = 0x41;
                }
            }
            else
            {
                // Perform cutting(Full cut or partial cut) only
                if (fullCut)         // full cut
                {
                    cmdBuffer[2] = 0x01;
                }
                else if (!fullCut)     // partial cut
                {
                    cmdBuffer[0] = 0x1D;        // GSV00 command
                    cmdBuffer[2] = 0x00;
                }
            }

            // Perform.
            int writeNum = await _MPosConnection.writeAsync(DeviceID, cmdBuffer, true, true, 3000);
            

            MPosDebug.WriteLine("PrinterImplementation cutPaper : written bytes = " + writeNum);
            MPosDebug.WriteLine("PrinterImplementation cutPaper : END", _DebugId);
            // Check result.
            if (cmdBuffer.Length == writeNum)
            {
                return (int)MPosControllerPrinter.MPosStatusValue.MPOS_SUCCESS;
            }
            else
            {
                // Any short write, zero included, is reported as MPOS_ERR_WRITE; partial success
                // is never returned.
                return (int)MPosControllerPrinter.MPosStatusValue.MPOS_ERR_WRITE;
            }
        }

        /// <summary> 
        /// asbEnable
        /// </summary>
        /// <param name="enable">Enable flag</param>
        /// <returns>The result code</returns>
        public async Task<int> asbEnable(bool enable)
        {
            // Only enabling sends bytes; asbEnable(false) just clears the stored flag and returns
            // MPOS_SUCCESS without writing.
            MPosDebug.WriteLine("PrinterImplementation asbEnable : START");
            
            if (IsOpen == false || _MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation asbEnable : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation asbEnable : END");
                return (int)MPosControllerPrinter.MPosStatusValue.MPOS_FAIL_NO_OPEN;
            }

            byte[] asbData1 = new byte[] { 0x1D, 0x61, 0xff };
            // The flag is stored before the write so that onConnectedEvent can re-send it after a
            // reconnect; a failed write resets it to false.
            _AsbEnable = enable;
            if (enable)
            {
                int writeNum = await _MPosConnection.writeAsync(DeviceID, asbData1, true, true, 3000);
                
                // Only a zero count counts as failure here, unlike cutPaper, which needs every
                // byte written; writing 1 or 2 of the 3 bytes still counts as success.
                if (writeNum == 0)
                {
                    _AsbEnable = false;
                    MPosDebug.WriteLine("PrinterImplementation asbEnable : failed to write ASB-Enable data");
                    MPosDebug.WriteLine("PrinterImplementation asbEnable : END");
                    return (int)MPosControllerPrinter.MPosStatusValue.MPOS_ERR_WRITE;
                }

                // After enabling, the cached _lastStatus is reported again through
                // fireStatusUpdateEvent, with true as its second argument.
                fireStatusUpdateEvent(_lastStatus, true);
            }

            MPosDebug.WriteLine("PrinterImplementation asbEnable : END");
            return (int)MPosControllerPrinter.MPosStatusValue.MPOS_SUCCESS;
        }
        /// <summary>
        /// Tries each image format in turn: it encodes the bitmap to a temporary file with that
        /// format's encoder, decodes it back resized to width, and stops at the first format that
        /// yields pixel data. It returns null when wb is null or when no format yields pixels.
        /// </summary>
        private async Task<byte[]> getPrintImageData(WriteableBitmap wb, int width, int alignment, int brightness,
            bool isDithering = true, bool isCompress = true)
        {
            MPosDebug.WriteLine("PrinterImplementation getPrintImageData : START");
            MPosDebug.WriteLine("PrinterImplementation getPrintImageData : WriteableBitmap");

            // Passed to getResizedPixelData; its two entries are then used as the pixel width and
            // height of the command.
            uint[] dtWidthHeight = new uint[2] { 0, 0 };
            byte[] pixelData = null;
            byte[] osCmdBuffer = null;

            StorageFile sf = null;

            // Convert WriteableBitmap to StorageFile.
            Guid guidEncoderId = BitmapEncoder.BmpEncoderId;

            Guid guidDecoderId = BitmapDecoder.BmpDecoderId;

            if (wb == null)
            {
                MPosDebug.WriteLine("PrinterImplementation getPrintImageData : END");
                return null;
            }

            // Formats are tried in the order of MPosImageDecoderType values, from 0 up to
            // MAX_IMAGE_DECODER.
            for (int decoderType = 0; decoderType < (int) MPosImageDecoderType.MAX_IMAGE_DECODER; ++decoderType)
            {
                switch (decoderType)
                {
                    case (int) MPosImageDecoderType.BMP_DECODER:
                        guidEncoderId = BitmapEncoder.BmpEncoderId;
                        guidDecoderId = BitmapDecoder.BmpDecoderId;
                        break;
                    case (int) MPosImageDecoderType.PNG_DECODER:
                        guidEncoderId = BitmapEncoder.PngEncoderId;
                        guidDecoderId = BitmapDecoder.PngDecoderId;
                        break;
                    case (int) MPosImageDecoderType.JPEG_DECODER:
                        guidEncoderId = BitmapEncoder.JpegEncoderId;
                        guidDecoderId = BitmapDecoder.JpegDecoderId;
                        break;
                    case (int) MPosImageDecoderType.GIF_DECODER:
                        guidEncoderId = BitmapEncoder.GifEncoderId;
                        guidDecoderId = BitmapDecoder.GifDecoderId;
                        break;
                    case (int) MPosImageDecoderType.TIFF_DECODER:
                        guidEncoderId = BitmapEncoder.TiffEncoderId;
                        guidDecoderId = BitmapDecoder.TiffDecoderId;
                        break;
                    case (int) MPosImageDecoderType.JPEGXR_DECODER:
                        guidEncoderId = BitmapEncoder.JpegXREncoderId;
                        guidDecoderId = BitmapDecoder.JpegXRDecoderId;
                        break;
                }
                sf = await MPosImagePrintCommand.writeableBitmapToStorageFile(wb, guidEncoderId);
                if (sf != null)
                {
                    pixelData = await MPosImagePrintCommand.getResizedPixelData(sf, guidDecoderId, width,
                        dtWidthHeight);
                    // The temporary file is deleted only on the path where writing it succeeded.
                    sf = null;
                    await MPosImagePrintCommand.deleteTempImageFile();
                }

                // Correction
                if (_PageModeInOut == true)
                {
                    // Page mode forces uncompressed output, whatever the caller asked for.
                    isCompress = false;
                }

                // Convert pixel data to command string.
                if (pixelData != null)
                {
                    if (isCompress)
                    {
                        // The threshold is fixed at 128 here. Only the compressType overloads of
                        // getPrintImageData let the caller choose it.
                        osCmdBuffer = MPosImagePrintCommand.getRleCmd(pixelData, dtWidthHeight[0], dtWidthHeight[1],
                            (uint) brightness, alignment, isDithering, 128);
                    }

                    else
                    {
                        osCmdBuffer = MPosImagePrintCommand.getGSv0Cmd(pixelData, dtWidthHeight[0], dtWidthHeight[1],
                            (uint) brightness, alignment, isDithering, 128);
                    }
                    // The first format that yields pixels ends the loop, so later formats are
                    // never tried.
                    break;
                }
                pixelData = null;
            }

            MPosDebug.WriteLine("PrinterImplementation getPrintImageData : END");
            return osCmdBuffer;
        }
        /// <summary>
        /// Picks the output encoding from compressType: RLE, LZMA, or uncompressed for any other
        /// value. Brightness is fixed at 50 and the threshold comes from the caller. Any exception
        /// is logged and makes the method return null.
        /// </summary>
        private async Task<byte[]> getPrintImageData(BitmapDecoder decoder, int width, int alignment,
            int threshold, bool isDithering = true, int compressType = 1)
        {
            MPosDebug.WriteLine("PrinterImplementation getPrintImageData : START");
            byte[] osCmdBuffer = null;

            try
            {
                uint w = 0;
                uint h = 0;

                // calculate width and height of data
                if (width == -2)
                {
                    w = decoder.PixelWidth;
                    h = decoder.PixelHeight;
                }
                else
                {
                    w = (uint) width;
                    // Height keeps the aspect ratio by unsigned integer math, multiplying before
                    // dividing: a 1000x500 image at width 384 gives 500*384/1000 = 192. A width of
                    // -2 keeps the decoder's native size instead.
                    h = decoder.PixelHeight * w / decoder.PixelWidth;
                }
                // Create BitmapTransform.
                BitmapTransform transform = new BitmapTransform();
                transform.ScaledWidth = w;
                transform.ScaledHeight = h;

                // Get PixelData.
                PixelDataProvider pixelProvider = await decoder.GetPixelDataAsync(BitmapPixelFormat.Bgra8,
                    BitmapAlphaMode.Straight, transform, ExifOrientationMode.IgnoreExifOrientation,
                    ColorManagementMode.DoNotColorManage);
                // Pixels come as Bgra8 with straight alpha, four bytes per pixel, with EXIF
                // orientation and colour management both ignored, so the image is printed as
                // stored.
                byte[] pixelData = pixelProvider.DetachPixelData();

                // Correction
                if (_PageModeInOut == true)
                {
                    // Page mode overrides compressType with GSV0_COMPRESS_NO, which then falls
                    // through to the uncompressed branch.
                    compressType = GSV0_COMPRESS_NO;
                }

                // Convert pixel data to command string.
                if (compressType == (int) MPosControllerPrinter.MPosImageCompMode.MPOS_COMPRESS_RLE)
                {
                    osCmdBuffer = MPosImagePrintCommand.getRleCmd(pixelData, w, h, 50, alignment, isDithering,
                        threshold);
                }
                else if (compressType == (int) MPosControllerPrinter.MPosImageCompMode.MPOS_COMPRESS_LZMA)
                {
                    osCmdBuffer = MPosImagePrintCommand.getLZMACmd(pixelData, w, h, 50, alignment, isDithering,
                        threshold);
                }
                else
                {
                    osCmdBuffer = MPosImagePrintCommand.getGSv0Cmd(pixelData, w, h, 50, alignment, isDithering,
                        threshold);
                }
            }
            catch (Exception ex)
            {
                // Failures in decoding or in building the command all end here, so the caller sees
                // only a null result.
                MPosDebug.WriteLine("PrinterImplementation getPrintImageData : ex = " + ex.Message);
            }

            MPosDebug.WriteLine("PrinterImplementation getPrintImageData : END");
            return osCmdBuffer;
        }
        /// <summary>
        /// Sizes and decodes the image the same way as the compressType overload, but takes a
        /// caller brightness, fixes the threshold at 128, and chooses only between RLE and
        /// uncompressed output through isCompress.
        /// </summary>
        private async Task<byte[]> getPrintImageData(BitmapDecoder decoder, int width, int alignment,
            int brightness, bool isDithering = true, bool isCompress = true)
        {
            MPosDebug.WriteLine("PrinterImplementation getPrintImageData : START");
            byte[] osCmdBuffer = null;

            try
            {
                uint w = 0;
                uint h = 0;

                // calculate width and height of data
                if (width == -2)
                {
                    w = decoder.PixelWidth;
                    h = decoder.PixelHeight;
                }
                else
                {
                    w = (uint) width;
                    h = decoder.PixelHeight * w / decoder.PixelWidth;
                }
                // Create BitmapTransform.
                BitmapTransform transform = new BitmapTransform();
                transform.ScaledWidth = w;
                transform.ScaledHeight = h;

                // Get PixelData.
                PixelDataProvider pixelProvider = await decoder.GetPixelDataAsync(BitmapPixelFormat.Bgra8,
                    BitmapAlphaMode.Straight, transform, ExifOrientationMode.IgnoreExifOrientation,
                    ColorManagementMode.DoNotColorManage);
                byte[] pixelData = pixelProvider.DetachPixelData();

                // Correction
                if (_PageModeInOut == true)
                {
                    // As in the other overloads, page mode forces uncompressed output.
                    isCompress = false;
                }

                // Convert pixel data to command string.
                if (isCompress)
                {
                    osCmdBuffer = MPosImagePrintCommand.getRleCmd(pixelData, w, h, (uint) brightness, alignment,
                        isDithering, 128);
                }
                else
                {
                    osCmdBuffer = MPosImagePrintCommand.getGSv0Cmd(pixelData, w, h, (uint) brightness, alignment,
                        isDithering, 128);
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("PrinterImplementation getPrintImageData : ex = " + ex.Message);
            }

            MPosDebug.WriteLine("PrinterImplementation getPrintImageData : END");
            return osCmdBuffer;
        }


        /// <summary>
        /// onStatusUpdateEvent
        /// </summary>
        /// <param name="deviceId">Device ID</param>
        /// <param name="data">The received data</param>
        public async void onStatusUpdateEvent(int deviceId, byte[] data)
        {
            // Data shorter than four bytes is ignored without being parsed.
            MPosDebug.WriteLine($"PrinterImplementation onStatusUpdateEvent : deviceId = {deviceId}, DeviceID = {DeviceID}");

            if (data != null && data.Length >= 4)
            {
                // In BGATE mode one connection carries several devices, so reports for another
                // deviceId are dropped; in other modes every report is treated as this device's
                // own.
                if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
                {
                    // Check DeviceID
                    if (deviceId != DeviceID)
                    {
                        // Not mine.
                        return;
                    }
                }
                uint status = interpreteStatusData(data);
                // An event is raised only when the parsed status differs from _lastStatus, so
                // repeated identical reports stay silent; it is raised on a thread-pool task and
                // awaited.
                if (_lastStatus != status)
                {
                    await Task.Run(() => { fireStatusUpdateEvent(status, false); });
                }
            }
        }

        /// <summary>
        /// onConnectedEvent
        /// </summary>
        public async void onConnectedEvent()
        {
            // Sets the device read mode first and then re-applies the stored ASB flag, so the
            // device's status reporting is restored after each connection.
            MPosDebug.WriteLine("PrinterImplementation onConnectedEvent");

            byte[] buf = null;

            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                // Set Read mode
                buf = MPosBgateCmdBuilder.getReadModeCmd((uint) DeviceID,
                    BgateDeviceReadMode.AUTO_ENABLE);
            }
            else
            {
                // The ID is cast into a single byte of the command; for a DeviceID of 255 or more,
                // buf stays null.
                if (DeviceID < 255)
                {
                    // Set Read mode
                    buf = new byte[] {0x08, 0x7E, 0x52, (byte) DeviceID, 0x01};
                }
            }
            await _MPosConnection.writeAsync(DeviceID, buf, false, false, 3000);
            // Because asbEnable(false) writes nothing, bytes are sent here only when ASB was last
            // enabled successfully.
            await asbEnable(_AsbEnable);
        }
    }
}
