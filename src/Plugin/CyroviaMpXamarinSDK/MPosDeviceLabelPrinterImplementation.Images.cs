/*
 * Turns images into label-printer image commands and sends them to the device. Both drawImage
 * overloads take a WriteableBitmap and write it to a temporary file in up to six encoder formats,
 * stopping when getResizedPixelData yields pixels. They then build an image command through
 * MPosImagePrintCommand. printImageFile reads an existing file from an absolute path instead. Each
 * method appends CRLF to the command, writes it with this._MPosConnection.writeAsync to DeviceID,
 * and returns 0 when the write reports a positive count and 1000 otherwise; every method first
 * requires IsOpen and returns MPosConstants codes for early rejections.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;
using Windows.Graphics.Imaging;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Storage;
using Windows.UI.Xaml.Media.Imaging;
using System.Runtime.InteropServices;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        /// <summary>
        /// Returns MPOS_FAIL_NO_OPEN or MPOS_FAIL_INVALID_PARAMETER for early rejections, 0 after a
        /// write that reports a positive count, and 1000 otherwise. The 1000 case includes no
        /// format yielding pixels and the command builder returning null. isCompress picks
        /// getLabelRleCmd over getLabelLDCmd, and the threshold argument is fixed at 128.
        /// </summary>
        public async Task<int> drawImage(object bitmapSrc, int startPosX, int startPosY, int width, int brightness = 50, bool isDithering = true, bool isCompress = true)
        {

            // Starts as the failure value 1000 and becomes 0 only once writeAsync reports written
            // bytes, so every path that skips the write keeps 1000.
            int		iReturn = 1000;

            try {
                // Filled in by getResizedPixelData. Its two entries go to the command builder
                // right after the start position, so the builder can only run after a decode has
                // succeeded.
                uint[]              uiSize          = new uint[2];
                byte[]              byCmd           = null;
                byte[]              byPixISrc       = null;

                Guid                guiEncoderId    = BitmapEncoder.BmpEncoderId;
                Guid                guiDecoderId    = BitmapDecoder.BmpDecoderId;

                StorageFile         fileDecode      = null;

                MPosDebug.WriteLine("LabelPrinterImplementation drawImage : START");
                MPosDebug.WriteLine("LabelPrinterImplementation drawImage : brightness = " + brightness + ", startPosX = " + startPosX + ", startPosY = " + startPosY);

                if (this.IsOpen == false) {
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImage : MPOS_FAIL_NO_OPEN");
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImage : END");
                    return MPosConstants.MPOS_FAIL_NO_OPEN;
                }

                // Any object that is not a WriteableBitmap, null included, fails the as-cast and
                // is rejected here.
                WriteableBitmap bitmap = bitmapSrc as WriteableBitmap;
                if (bitmap == null) {
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImage : MPOS_FAIL_INVALID_PARAMETER");
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImage : END");
                    return MPosConstants.MPOS_FAIL_INVALID_PARAMETER;
                }

                // Only zero is rejected; a negative width passes this check and goes to
                // getResizedPixelData unchanged.
                if (width == 0) {
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImage : MPOS_FAIL_INVALID_PARAMETER");
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImage : END");
                    return MPosConstants.MPOS_FAIL_INVALID_PARAMETER;
                }

                // Tries encoder/decoder pairs in the fixed order bmp, png, jpeg, gif, tiff, jpegxr
                // and stops at the first pair that yields pixel data. If all six fail, byPixISrc
                // stays null and the method returns 1000 without writing anything.
                for (int i=0; i < 6; i++) {
                    switch (i) {
                    case 0:         // bmp
                        guiEncoderId    = BitmapEncoder.BmpEncoderId;
                        guiDecoderId    = BitmapDecoder.BmpDecoderId;
                        break;
                    case 1:         // png
                        guiEncoderId    = BitmapEncoder.PngEncoderId;
                        guiDecoderId    = BitmapDecoder.PngDecoderId;
                        break;
                    case 2:         // jpeg
                        guiEncoderId    = BitmapEncoder.JpegEncoderId;
                        guiDecoderId    = BitmapDecoder.JpegDecoderId;
                        break;
                    case 3:         // gif
                        guiEncoderId    = BitmapEncoder.GifEncoderId;
                        guiDecoderId    = BitmapDecoder.GifDecoderId;
                        break;
                    case 4:         // tiff
                        guiEncoderId    = BitmapEncoder.TiffEncoderId;
                        guiDecoderId    = BitmapDecoder.TiffDecoderId;
                        break;
                    case 5:         // jpegxr
                        guiEncoderId    = BitmapEncoder.JpegXREncoderId;
                        guiDecoderId    = BitmapDecoder.JpegXRDecoderId;
                        break;
                    }

                    // Encodes the bitmap into a temporary StorageFile with the current encoder. A
                    // null result moves on to the next format without calling the decoder or the
                    // delete.
                    fileDecode = await MPosImagePrintCommand.writeableBitmapToStorageFile(bitmap, guiEncoderId);
                    
                    if (fileDecode != null) {
                        byPixISrc = await MPosImagePrintCommand.getResizedPixelData(fileDecode, guiDecoderId, width, uiSize);
                        
                               fileDecode = null;
                        // The temporary file is deleted after every attempt that reached the
                        // decoder, whether or not pixels came back, before the loop breaks or
                        // tries the next format.
                        await MPosImagePrintCommand.deleteTempImageFile();
                        
                        if (byPixISrc != null)
                            break;
                    }
                }

                // Brightness of 0 or below is replaced by 50 before the cast, so 0 or -10 becomes
                // 50 and 70 stays 70. startPosX and startPosY are cast to UInt32 here without any
                // range check.
                if (byPixISrc != null) {
                    if (isCompress) {
                        byCmd = MPosImagePrintCommand.getLabelRleCmd(byPixISrc, (UInt32)startPosX, (UInt32)startPosY, uiSize[0], uiSize[1], (UInt32)((brightness > 0) ? brightness : 50), isDithering, 128);
                    }
                    else {
                        byCmd = MPosImagePrintCommand.getLabelLDCmd(byPixISrc, (UInt32)startPosX, (UInt32)startPosY, uiSize[0], uiSize[1], (UInt32)((brightness > 0) ? brightness : 50), isDithering, 128);
                    }
                    
                    if (byCmd != null) {
                        // A CRLF pair is appended after the image command before sending; all
                        // three methods in this class do the same.
                        byte[] cmds = MPosByteArrayHelper.concat(byCmd, Encoding.ASCII.GetBytes("\r\n"));
                        // Only a returned count above zero is treated as success; 0 or a negative
                        // result leaves iReturn at 1000.
                        int iResult = await this._MPosConnection.writeAsync(this.DeviceID, cmds, true, true, 3000);

                        MPosDebug.WriteLine("PrinterImplementation drawImage : written bytes = " + iResult);
                        MPosDebug.WriteLine("PrinterImplementation drawImage : END");
                        if (iResult <= 0) {
                            iReturn = 1000;
                        } else {
                            iReturn = 0;
                        }
                    }
                    byPixISrc = null;
                }

                // Clearing these locals does not affect the outcome, which comes only from
                // iReturn.
                uiSize        = null;
                byCmd         = null;
                byPixISrc     = null;
                guiEncoderId  = new Guid();
                guiDecoderId  = new Guid();
            }
       catch(Exception e)    {
                                          MPosDebug.WriteLine("LabelPrinterImplementation drawImage : Exception Code = 0x" + e.HResult.ToString("X2"));
                                          MPosDebug.WriteLine("LabelPrinterImplementation drawImage : Exception = " + e.ToString());
                                          MPosDebug.WriteLine("LabelPrinterImplementation drawImage : END");
                                          // Only E_ACCESSDENIED and E_FILE_NOT_FOUND propagate to
                                          // the caller. Any other exception is logged and
                                          // absorbed, and the method falls through to return
                                          // iReturn: 1000, unless the write had already set it to
                                          // 0.
                                          if (e.HResult == WinDef.E_ACCESSDENIED) {
                                              throw (e);
                                          }
                                          else if (e.HResult == WinDef.E_FILE_NOT_FOUND) {
                                              throw (e);
                                          }
                                      }

            MPosDebug.WriteLine("LabelPrinterImplementation drawImage : END");

            return (iReturn);
        }

        /// <summary>
        /// Same flow as the other drawImage, but brightness is fixed at 50 and the caller supplies the
        /// threshold and the dithering and compression choices.
        /// </summary>
        public async Task<int> drawImage(object bitmapSrc, int startPosX, int startPosY, int width, int threshold = 128, int ditheringType = 1, int compressType = 1)
        {
            int iReturn = 1000;

            try
            {
                uint[] uiSize       = new uint[2];
                byte[] byCmd        = null;
                byte[] byPixISrc    = null;

                Guid   guiEncoderId = BitmapEncoder.BmpEncoderId;
                Guid   guiDecoderId = BitmapDecoder.BmpDecoderId;

                StorageFile fileDecode = null;

                MPosDebug.WriteLine("LabelPrinterImplementation drawImage : START");
                MPosDebug.WriteLine("LabelPrinterImplementation drawImage : threshold = " + threshold + ", startPosX = " + startPosX + ", startPosY = " + startPosY);

                if (this.IsOpen == false)
                {
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImage : MPOS_FAIL_NO_OPEN");
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImage : END");
                    return MPosConstants.MPOS_FAIL_NO_OPEN;
                }

                WriteableBitmap bitmap = bitmapSrc as WriteableBitmap;
                if (bitmap == null)
                {
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImage : MPOS_FAIL_INVALID_PARAMETER");
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImage : END");
                    return MPosConstants.MPOS_FAIL_INVALID_PARAMETER;
                }

                if (width == 0)
                {
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImage : MPOS_FAIL_INVALID_PARAMETER");
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImage : END");
                    return MPosConstants.MPOS_FAIL_INVALID_PARAMETER;
                }

                // Same six-format sequence as the first overload, with the temporary file deleted
                // after each attempt that reached the decoder.
                for (int i = 0; i < 6; i++)
                {
                    switch (i)
                    {
                        case 0:         // bmp
                            guiEncoderId = BitmapEncoder.BmpEncoderId;
                            guiDecoderId = BitmapDecoder.BmpDecoderId;
                            break;
                        case 1:         // png
                            guiEncoderId = BitmapEncoder.PngEncoderId;
                            guiDecoderId = BitmapDecoder.PngDecoderId;
                            break;
                        case 2:         // jpeg
                            guiEncoderId = BitmapEncoder.JpegEncoderId;
                            guiDecoderId = BitmapDecoder.JpegDecoderId;
                            break;
                        case 3:         // gif
                            guiEncoderId = BitmapEncoder.GifEncoderId;
                            guiDecoderId = BitmapDecoder.GifDecoderId;
                            break;
                        case 4:         // tiff
                            guiEncoderId = BitmapEncoder.TiffEncoderId;
                            guiDecoderId = BitmapDecoder.TiffDecoderId;
                            break;
                        case 5:         // jpegxr
                            guiEncoderId = BitmapEncoder.JpegXREncoderId;
                            guiDecoderId = BitmapDecoder.JpegXRDecoderId;
                            break;
                    }

                    fileDecode = await MPosImagePrintCommand.writeableBitmapToStorageFile(bitmap, guiEncoderId);

                    if (fileDecode != null)
                    {
                        byPixISrc = await MPosImagePrintCommand.getResizedPixelData(fileDecode, guiDecoderId, width, uiSize);

                        fileDecode = null;
                        await MPosImagePrintCommand.deleteTempImageFile();

                        if (byPixISrc != null)
                            break;
                    }
                }

                if (byPixISrc != null)
                {
                    // ditheringType 0 turns dithering off; any other value, such as 1, 2 or -1,
                    // leaves it on.
                    bool isDithering = true;
                    if (ditheringType == 0) {
                        isDithering = false;
                    }

                    // compressType 1 selects getLabelRleCmd and 2 selects getLabelLZMACmd. Any
                    // other value, including 0 or 3, falls through to getLabelLDCmd. threshold is
                    // passed as given with no range check, where the first overload always passes
                    // 128.
                    if (compressType == 1)
                    {
                        byCmd = MPosImagePrintCommand.getLabelRleCmd(byPixISrc, (UInt32)startPosX, (UInt32)startPosY, uiSize[0], uiSize[1], 50, isDithering, threshold);
                    }
                    else if (compressType == 2)
                    {
                        byCmd = MPosImagePrintCommand.getLabelLZMACmd(byPixISrc, (UInt32)startPosX, (UInt32)startPosY, uiSize[0], uiSize[1], 50, isDithering, threshold);
                    }
                    else
                    {
                        byCmd = MPosImagePrintCommand.getLabelLDCmd(byPixISrc, (UInt32)startPosX, (UInt32)startPosY, uiSize[0], uiSize[1], 50, isDithering, threshold);
                    }
                    
                    if (byCmd != null)
                    {
                        byte[] cmds = MPosByteArrayHelper.concat(byCmd, Encoding.ASCII.GetBytes("\r\n"));
                        // iReturn becomes 0 only when writeAsync reports more than zero bytes;
                        // otherwise it stays 1000.
                        int iResult = await this._MPosConnection.writeAsync(this.DeviceID, cmds, true, true, 3000);

                        MPosDebug.WriteLine("PrinterImplementation drawImage : written bytes = " + iResult);
                        MPosDebug.WriteLine("PrinterImplementation drawImage : END");
                        if (iResult <= 0)
                        {
                            iReturn = 1000;
                        }
                        else
                        {
                            iReturn = 0;
                        }
                    }
                    byPixISrc = null;
                }

                uiSize        = null;
                byCmd         = null;
                byPixISrc     = null;
                guiEncoderId  = new Guid();
                guiDecoderId  = new Guid();
            }
            catch (Exception e)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawImage : Exception Code = 0x" + e.HResult.ToString("X2"));
                MPosDebug.WriteLine("LabelPrinterImplementation drawImage : Exception = " + e.ToString());
                MPosDebug.WriteLine("LabelPrinterImplementation drawImage : END");
                // Same exception policy as the first overload: these two HRESULTs are rethrown,
                // and anything else leaves the method to return iReturn.
                if (e.HResult == WinDef.E_ACCESSDENIED)
                {
                    throw (e);
                }
                else if (e.HResult == WinDef.E_FILE_NOT_FOUND)
                {
                    throw (e);
                }
            }

            MPosDebug.WriteLine("LabelPrinterImplementation drawImage : END");

            return (iReturn);
        }

        /// <summary>
        /// Unlike drawImage, this method turns exceptions into return codes instead of rethrowing
        /// them. Its parameter order also differs: brightness comes second, and isCompress comes
        /// before isDithering, so positional calls copied from drawImage would bind the wrong
        /// values.
        /// </summary>
        public async Task<int> printImageFile(string filePath, int brightness, int startPosX, int startPosY, int width, bool isCompress, bool isDithering)
        {

            int iReturn = 1000;
            // Holds the result of the most recent inRangeInt check; a non-zero value rejects the
            // call. It stays 0 when every checked parameter was zero or accepted.
            int iResult = 0;

            try {
                // This BMP decoder id is passed to getResizedPixelData for every file. Unlike
                // drawImage, there is no fallback through other formats.
                Guid   guiDecoderId = BitmapDecoder.BmpDecoderId;
                uint[] uiSize       = new uint[2];
                byte[] byCmd        = null;
                byte[] byPixISrc    = null;

                MPosDebug.WriteLine("LabelPrinterImplementation printImageFile : START");
                MPosDebug.WriteLine("LabelPrinterImplementation printImageFile : filePath = " + filePath + ", brightness = " + brightness + ", startPosX = " + startPosX +
                                 ", startPosY = " + startPosY + ", width = " + width + ", isCompress = " + isCompress + ", isDithering = " + isDithering);

                if (this.IsOpen == false) {
                    MPosDebug.WriteLine("PrinterImplementation printImageFile : MPOS_FAIL_NO_OPEN");
                    MPosDebug.WriteLine("PrinterImplementation printImageFile : END");
                    return (MPosConstants.MPOS_FAIL_NO_OPEN);
                }

                // Each range check runs only for a non-zero value, so 0 always passes. Brightness
                // is checked against 0 to 100, and a brightness of 0 is later replaced by 50 when
                // the command is built.
                if (brightness != 0)
                {
                    iResult = MPosByteArrayHelper.inRangeInt(brightness, 0, 100, false);
                    if (iResult != 0) {
                        MPosDebug.WriteLine("PrinterImplementation printImageFile : MPOS_FAIL_INVALID_PARAMETER");
                        MPosDebug.WriteLine("PrinterImplementation printImageFile : END");
                        return (MPosConstants.MPOS_FAIL_INVALID_PARAMETER);
                    }
                }

                // Non-zero start positions are checked against 0 to 43000; startPosY below uses
                // the same limits.
                if (startPosX != 0)
                {
                    iResult = MPosByteArrayHelper.inRangeInt(startPosX, 0, 43000, false);
                    if (iResult != 0) {
                        MPosDebug.WriteLine("PrinterImplementation printImageFile : MPOS_FAIL_INVALID_PARAMETER");
                        MPosDebug.WriteLine("PrinterImplementation printImageFile : END");
                        return (MPosConstants.MPOS_FAIL_INVALID_PARAMETER);
                    }
                }

                if (startPosY != 0)
                {
                    iResult = MPosByteArrayHelper.inRangeInt(startPosY, 0, 43000, false);
                    if (iResult != 0) {
                        MPosDebug.WriteLine("PrinterImplementation printImageFile : MPOS_FAIL_INVALID_PARAMETER");
                        MPosDebug.WriteLine("PrinterImplementation printImageFile : END");
                        return (MPosConstants.MPOS_FAIL_INVALID_PARAMETER);
                    }
                }
                
                // Non-zero widths are checked against 0 to 65535. Unlike drawImage, a width of 0
                // is not rejected and reaches getResizedPixelData as 0.
                if (width != 0)
                {
                    iResult = MPosByteArrayHelper.inRangeInt(width, 0, 65535, false);
                    if (iResult != 0) {
                        MPosDebug.WriteLine("PrinterImplementation printImageFile : MPOS_FAIL_INVALID_PARAMETER");
                        MPosDebug.WriteLine("PrinterImplementation printImageFile : END");
                        return (MPosConstants.MPOS_FAIL_INVALID_PARAMETER);
                    }
                }

                // A null path or a relative path such as images/label.bmp is rejected before any
                // file access; only rooted paths reach GetFileFromPathAsync.
                if( (filePath == null) || (Path.IsPathRooted(filePath) == false)) {
                    MPosDebug.WriteLine("PrinterImplementation printImageFile : MPOS_FAIL_INVALID_PARAMETER");
                    MPosDebug.WriteLine("PrinterImplementation printImageFile : END");
                    return (MPosConstants.MPOS_FAIL_INVALID_PARAMETER);
                }

                // A missing or inaccessible file surfaces as an exception, whose HResult the catch
                // block maps to a return code. The null check only covers a null result.
                StorageFile fileDecode = await StorageFile.GetFileFromPathAsync(filePath);
                if (fileDecode == null) {
                    MPosDebug.WriteLine("PrinterImplementation printImageFile : MPOS_FAIL_INVALID_PARAMETER");
                    MPosDebug.WriteLine("PrinterImplementation printImageFile : END");
                    return (MPosConstants.MPOS_FAIL_INVALID_PARAMETER);
                }

                // The caller's file is decoded directly. Since no temporary file is created,
                // deleteTempImageFile is not called here.
                byPixISrc = await MPosImagePrintCommand.getResizedPixelData(fileDecode, guiDecoderId, width, uiSize);
                
                if (byPixISrc != null) {
                    // Same brightness substitution and fixed threshold of 128 as the first
                    // drawImage overload; isCompress again chooses between getLabelRleCmd and
                    // getLabelLDCmd only.
                    if (isCompress) {
                        byCmd = MPosImagePrintCommand.getLabelRleCmd(byPixISrc, (UInt32)startPosX, (UInt32)startPosY, uiSize[0], uiSize[1], (UInt32)((brightness > 0) ? brightness : 50), isDithering, 128);
                    }
                    else {
                        byCmd = MPosImagePrintCommand.getLabelLDCmd(byPixISrc, (UInt32)startPosX, (UInt32)startPosY, uiSize[0], uiSize[1], (UInt32)((brightness > 0) ? brightness : 50), isDithering, 128);
                    }
                    
                    if (byCmd != null) {
                        byte[] cmds = MPosByteArrayHelper.concat(byCmd, Encoding.ASCII.GetBytes("\r\n"));
                        // A separate variable keeps the write count apart from iResult, which
                        // still holds the range-check result logged at the end.
                        int iResult2 = await this._MPosConnection.writeAsync(this.DeviceID, cmds, true, true, 3000);

                        // A count of zero or less leaves the failure value 1000; any positive
                        // count gives 0.
                        if (iResult2 <= 0) {
                            iReturn = 1000;
                        } else {
                            iReturn = 0;
                        }
                    }
                    byPixISrc = null;
                }

                uiSize        = null;
                byCmd         = null;
                byPixISrc     = null;
                guiDecoderId  = new Guid();
            }
       catch(Exception e)    {
                                      // Maps the exception to a return code instead of rethrowing,
                                      // so callers of printImageFile get a code from this block
                                      // rather than an exception. E_ACCESSDENIED gives
                                      // MPOS_FAIL_NO_ACCESS, and E_FILE_NOT_FOUND gives
                                      // MPOS_FAIL_CANT_OPEN.
                                      if (e.HResult == WinDef.E_ACCESSDENIED)
                                      {
                                          MPosDebug.WriteLine("PrinterImplementation printImageFile : MPOS_FAIL_NO_ACCESS");
                                          MPosDebug.WriteLine("PrinterImplementation printImageFile : END");
                                          return (MPosConstants.MPOS_FAIL_NO_ACCESS);
                                      }
                                      else if (e.HResult == WinDef.E_FILE_NOT_FOUND)
                                      {
                                          MPosDebug.WriteLine("PrinterImplementation printImageFile : MPOS_FAIL_CANT_OPEN");
                                          MPosDebug.WriteLine("PrinterImplementation printImageFile : END");
                                          return (MPosConstants.MPOS_FAIL_CANT_OPEN);
                                      }
                                      else
                                      {
                                          // Every other exception, including any thrown by
                                          // decoding or writing, is reported as
                                          // MPOS_FAIL_INVALID_PARAMETER.
                                          MPosDebug.WriteLine("PrinterImplementation printImageFile : Error Code = MPOS_FAIL_INVALID_PARAMETER");
                                          MPosDebug.WriteLine("PrinterImplementation printImageFile : Exception = " + e.ToString());
                                          MPosDebug.WriteLine("PrinterImplementation printImageFile : END");
                                          return (MPosConstants.MPOS_FAIL_INVALID_PARAMETER);
                                      }
                                  }

            MPosDebug.WriteLine("PrinterImplementation printImageFile : iReturn = " + iReturn + ", written bytes = " + iResult);
            MPosDebug.WriteLine("PrinterImplementation printImageFile : END");
            
            return (iReturn);
        }
    }
}
