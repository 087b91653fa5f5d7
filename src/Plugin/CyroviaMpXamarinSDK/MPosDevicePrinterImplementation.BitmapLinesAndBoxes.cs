/*
 * Converts a WinRT image into printer image data and sends it, and builds fixed-size draw-line and
 * draw-box commands for the printer. Each result is written through the shared connection with
 * DeviceID and a 3000 timeout. Every public method first checks that the device is open and the
 * connection exists, returning MPOS_FAIL_NO_OPEN otherwise. Line and box also require the
 * connection's page mode flag. Exceptions inside each method's try block are logged and end as
 * MPOS_FAIL rather than reaching the caller.
 */
using System;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Data.Pdf;
using Windows.Devices.Enumeration;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Xaml.Media.Imaging;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    internal partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
    {
        /// <summary>
        /// Print image
        /// </summary>
        /// <param name="platformImage">BitmapImage or WriteableBitmap</param>
        /// <param name="width">width</param>
        /// <param name="alignment">alignment</param>
        /// <param name="threshold">threshold</param>
        /// <param name="ditheringType">ditheringType</param>
        /// <param name="compressType">compressType</param>
        /// <returns>A Task whose value is the result code</returns>
        public async Task<int> printBitmap(object platformImage, int width, int alignment, int threshold, int ditheringType, int compressType)
        {
            MPosDebug.WriteLine("PrinterImplementation printBitmap : START");
            MPosDebug.WriteLine("PrinterImplementation printBitmap : width = " + width + ", alignment = " + alignment + ", threshold = " + threshold);
            MPosDebug.WriteLine("PrinterImplementation printBitmap : ditheringType = " + ditheringType + ", compressType = " + compressType);

            // Checked before any argument, so a closed device reports MPOS_FAIL_NO_OPEN even when
            // other arguments are also invalid.
            if (IsOpen == false || _MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmap : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation printBitmap : END");
                return CodeResult.MPOS_FAIL_NO_OPEN;
            }

            // Only a width of zero is rejected here; any other value, including a negative one, is
            // passed on to getPrintImageData.
            if (0 == width)
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmap : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("PrinterImplementation printBitmap : END");
                return CodeResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Only these two image types can be converted below; any other object, including null,
            // fails here with an invalid-parameter code.
            if (!((platformImage is BitmapImage) || (platformImage is WriteableBitmap)))
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmap : Type not supported");
                MPosDebug.WriteLine("PrinterImplementation printBitmap : END");
                return CodeResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            int writtenLength = 0;
            byte[] bitmapData = null;

            try
            {
                if (platformImage is WriteableBitmap)
                {
                    // Any nonzero ditheringType turns dithering on and only 0 turns it off, so for
                    // example 2 behaves the same as 1.
                    Boolean isDithering = true;
                    if (ditheringType == 0)
                    {
                        isDithering = false;
                    }
                    bitmapData = await getPrintImageData((WriteableBitmap)platformImage, width, alignment, threshold, isDithering, compressType);
                }
                else if (platformImage is BitmapImage)
                {
                    // A BitmapImage is not read from its pixels but reopened from its UriSource
                    // and decoded again, so this path depends on UriSource pointing to something
                    // that can be opened.
                    IRandomAccessStream stream = await RandomAccessStreamReference.CreateFromUri(((BitmapImage)platformImage).UriSource).OpenReadAsync();
                    try
                    {
                        Boolean isDithering = true;
                        if (ditheringType == 0)
                        {
                            isDithering = false;
                        }
                        BitmapDecoder bitmapDecoder = await BitmapDecoder.CreateAsync(stream);
                        bitmapData = await getPrintImageData(bitmapDecoder, width, alignment, threshold, isDithering, compressType);
                    }
                    finally
                    {
                        // Disposed in finally so the stream is released even when decoding or
                        // conversion throws.
                        stream.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // A conversion failure leaves bitmapData null, which skips the write below and
                // yields MPOS_FAIL.
                MPosDebug.WriteLine("PrinterImplementation printBitmap : Exception = " + ex.ToString());
            }

            if (bitmapData != null)
            {
                // This write lies outside the try block, so an exception from it reaches the
                // caller instead of being turned into a result code.
                writtenLength = await _MPosConnection.writeAsync(DeviceID, bitmapData, true, true, 3000);
            }
            MPosDebug.WriteLine("PrinterImplementation printBitmap : written bytes = " + writtenLength.ToString());

            MPosDebug.WriteLine("PrinterImplementation printBitmap : END");

            // Success requires every byte to be written; a partial write of, say, 500 of 600 bytes
            // is reported as MPOS_FAIL.
            if (bitmapData == null || writtenLength != bitmapData.Length)
            {
                return CodeResult.MPOS_FAIL;
            }

            return CodeResult.MPOS_SUCCESS;
        }

        /// <summary>
        /// Print direct line
        /// </summary>
        /// <param name="x1">X1</param>
        /// <param name="y1">Y1</param>
        /// <param name="x2">X2</param>
        /// <param name="y2">Y2</param>
        /// <param name="thickness">thickness</param>
        /// <returns>A Task whose value is the result code</returns>
        public async Task<int> printLine(int x1, int y1, int x2, int y2, int thickness)
        {
            MPosDebug.WriteLine("PrinterImplementation printLine : START", _DebugId);

            if (IsOpen == false || _MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation printLine : MPOS_FAIL_NO_OPEN", _DebugId);
                MPosDebug.WriteLine("PrinterImplementation printLine : END");
                return CodeResult.MPOS_FAIL_NO_OPEN;
            }

            // Lines are drawn only in page mode; without that connection flag the command is never
            // built or sent.
            if (_MPosConnection._PageModeInOut == false)
            {
                MPosDebug.WriteLine("PrinterImplementation printLine : MPOS_FAIL");
                MPosDebug.WriteLine("PrinterImplementation printLine : END");
                return CodeResult.MPOS_FAIL;
            }

            int writtenLength = 0;
            // Fifteen bytes: 0x1c and the ASCII letters DLINE, then four 16-bit coordinates stored
            // low byte then high byte at indexes 6 to 13, and thickness at index 14.
            byte[] tmpCmd = { 0x1c, (byte)'D', (byte)'L', (byte)'I', (byte)'N', (byte)'E', 0x00, 0x00, 0x00,
                 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

            try
            {
                // Negative coordinates and thickness are raised to 0 because each is encoded as
                // unsigned bytes.
                if (x1 < 0) { x1 = 0; }
                if (y1 < 0) { y1 = 0; }
                if (x2 < 0) { x2 = 0; }
                if (y2 < 0) { y2 = 0; }
                if (thickness < 0) { thickness = 0; }

                // Thickness is capped at 16 so it fits one byte; for example, 40 is sent as 16.
                if (thickness >= 16) { thickness = 16; }

                // Each value is split into low and high bytes; for example, x1 = 300 gives 300 %
                // 256 = 44 at index 6 and 300 / 256 = 1 at index 7.
                tmpCmd[6] = (byte)(x1 % (byte.MaxValue + 1));
                tmpCmd[7] = (byte)(x1 / (byte.MaxValue + 1));
                tmpCmd[8] = (byte)(y1 % (byte.MaxValue + 1));
                tmpCmd[9] = (byte)(y1 / (byte.MaxValue + 1));
                tmpCmd[10] = (byte)(x2 % (byte.MaxValue + 1));
                tmpCmd[11] = (byte)(x2 / (byte.MaxValue + 1));
                tmpCmd[12] = (byte)(y2 % (byte.MaxValue + 1));
                tmpCmd[13] = (byte)(y2 / (byte.MaxValue + 1));
                tmpCmd[14] = (byte)thickness;

                writtenLength = await _MPosConnection.writeAsync(DeviceID, tmpCmd, true, true, 3000);
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("PrinterImplementation printLine : Exception = " + ex.Message);
            }

            MPosDebug.WriteLine("PrinterImplementation printLine : written bytes = " + writtenLength);

            MPosDebug.WriteLine("PrinterImplementation printLine : END");

            // Unlike printBitmap, any positive written count is treated as success; the exact
            // length is not compared.
            if (writtenLength <= 0)
            {
                return CodeResult.MPOS_FAIL;
            }

            return CodeResult.MPOS_SUCCESS;
        }

        /// <summary>
        /// Print direct box
        /// </summary>
        /// <param name="x1">left</param>
        /// <param name="y1">top</param>
        /// <param name="x2">right</param>
        /// <param name="y2">bottom</param>
        /// <param name="thickness">thickness</param>
        /// <returns>A Task whose value is the result code</returns>
        public async Task<int> printBox(int x1, int y1, int x2, int y2, int thickness)
        {
            MPosDebug.WriteLine("PrinterImplementation printBox : START", _DebugId);

            if (IsOpen == false || _MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation printBox : MPOS_FAIL_NO_OPEN", _DebugId);
                MPosDebug.WriteLine("PrinterImplementation printBox : END");
                return CodeResult.MPOS_FAIL_NO_OPEN;
            }

            // As with printLine, a box can only be drawn in page mode, and the check comes before
            // the command is built.
            if (_MPosConnection._PageModeInOut == false)
            {
                MPosDebug.WriteLine("PrinterImplementation printBox : MPOS_FAIL");
                MPosDebug.WriteLine("PrinterImplementation printBox : END");
                return CodeResult.MPOS_FAIL;
            }

            int writtenLength = 0;
            // Fourteen bytes: 0x1c and DBOX, one byte shorter than the line header, so the
            // coordinates start at index 5 and thickness sits at index 13.
            byte[] tmpCmd = { 0x1c, (byte)'D', (byte)'B', (byte)'O', (byte)'X', 0x00, 0x00, 0x00,
                 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

            try
            {
                if (x1 < 0) { x1 = 0; }
                if (y1 < 0) { y1 = 0; }
                if (x2 < 0) { x2 = 0; }
                if (y2 < 0) { y2 = 0; }
                if (thickness < 0) { thickness = 0; }

                if (thickness >= 16) { thickness = 16; }

                // Same low-byte-then-high-byte layout as printLine, shifted one index earlier; for
                // example, y2 = 520 gives 8 at index 11 and 2 at index 12.
                tmpCmd[5] = (byte)(x1 % (byte.MaxValue + 1));
                tmpCmd[6] = (byte)(x1 / (byte.MaxValue + 1));
                tmpCmd[7] = (byte)(y1 % (byte.MaxValue + 1));
                tmpCmd[8] = (byte)(y1 / (byte.MaxValue + 1));
                tmpCmd[9] = (byte)(x2 % (byte.MaxValue + 1));
                tmpCmd[10] = (byte)(x2 / (byte.MaxValue + 1));
                tmpCmd[11] = (byte)(y2 % (byte.MaxValue + 1));
                tmpCmd[12] = (byte)(y2 / (byte.MaxValue + 1));
                tmpCmd[13] = (byte)thickness;

                writtenLength = await _MPosConnection.writeAsync(DeviceID, tmpCmd, true, true, 3000);
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("PrinterImplementation printBox : Exception = " + ex.Message);
            }

            MPosDebug.WriteLine("PrinterImplementation printBox : written bytes = " + writtenLength);

            MPosDebug.WriteLine("PrinterImplementation printBox : END");

            // A write of zero bytes, or an exception that left writtenLength at 0, is reported as
            // MPOS_FAIL.
            if (writtenLength <= 0)
            {
                return CodeResult.MPOS_FAIL;
            }

            return CodeResult.MPOS_SUCCESS;
        }

    }
}
