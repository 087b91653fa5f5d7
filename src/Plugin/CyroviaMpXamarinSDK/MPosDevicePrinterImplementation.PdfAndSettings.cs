/*
 * Sends print jobs and printer settings through an open MPos connection. PDF pages are rendered to
 * bitmaps and handed to printBitmap. Character set choices are either written as commands or kept
 * in _TextEncoding. Page mode commands are queued in the connection's stored buffer. The expected
 * order is: setPagemode enters page mode, the area, direction and position setters queue further
 * commands, and a later setPagemode call with a value that converts to false exits. Every public
 * method returns FAILURE_NO_OPEN when the connection is missing or closed, and getEncodedTextData
 * reads the code page that setCharacterset and setTextEncoding leave in _TextEncoding.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Linq;
using Windows.Networking.Sockets;
using Windows.Networking;
using System.IO;
using Windows.UI.Xaml.Media.Imaging;
using Windows.Storage.Streams;

using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
    {
        #region Public Methods

        /// <summary>
        /// WINDOWS ONLY : print pdf file.
        /// </summary>
        public async Task<int> printPDFfile(string filePath, int startPage, int endPage, int width, int alignment, int brightness, bool isDithering, bool isCompress)
        {
            // Starts as FAILURE. Once the page loop runs, it holds the most recent printBitmap
            // result, which is SUCCESS only if every printed page succeeded, because the loop
            // stops at the first failure.
            var result = (int)MPosFunctionResult.FAILURE;

            try
            {
                MPosDebug.WriteLine("PrinterImplementation printPdfFile : START");

                // The connection is checked before the file is touched, so a closed printer leaves
                // the file on disk.
                if ((this._MPosConnection == null) || (this.IsOpen == false))
                {
                    MPosDebug.WriteLine("PrinterImplementation printPdfFile : MPOS_FAIL_NO_OPEN");
                    MPosDebug.WriteLine("PrinterImplementation printPdfFile : END");
                    result = (int)MPosFunctionResult.FAILURE_NO_OPEN;

                    return result;
                }

                MPosDebug.WriteLine("PrinterImplementation printPdfFile : filePath = " + filePath);
                MPosDebug.WriteLine("PrinterImplementation printPdfFile : width = " + width + ", alignment = " + alignment + ", brightness = " + brightness);
                MPosDebug.WriteLine("PrinterImplementation printPdfFile : isDithering = " + isDithering + ", isCompress = " + isCompress);

                // Any failure while opening, loading or rendering is caught below and mapped to a
                // result code; in that case the DeleteAsync call after the loop is not reached.
                Windows.Storage.StorageFile storageFile = await Windows.Storage.StorageFile.GetFileFromPathAsync(filePath);
                using (Windows.Storage.Streams.IRandomAccessStreamWithContentType stream = await storageFile.OpenReadAsync())
                {
                    Windows.Data.Pdf.PdfDocument pdf = await Windows.Data.Pdf.PdfDocument.LoadFromStreamAsync(stream);

                    // Out-of-range zero-based page numbers are clamped rather than rejected. For a
                    // 5-page document, startPage -2 becomes 0, startPage 9 becomes 4, and endPage
                    // -1 or 10 becomes 4. A start of 3 with an end of 1 prints page 1 only.
                    if (startPage <= 0)
                    {
                        startPage = 0;
                    }
                    if (startPage >= pdf.PageCount)
                    {
                        startPage = (int)pdf.PageCount - 1;
                    }
                    if (endPage < 0)
                    {
                        endPage = (int)pdf.PageCount - 1;
                    }
                    if (endPage >= pdf.PageCount)
                    {
                        endPage = (int)pdf.PageCount - 1;
                    }
                    if (startPage > endPage)
                    {
                        startPage = endPage;
                    }

                    // Pages are printed in order, including endPage; each page is rendered and
                    // printed before the next one is loaded.
                    for (uint index = (uint)startPage; index <= endPage; index++)
                    {
                        using Windows.Data.Pdf.PdfPage page = pdf.GetPage(index);
                        // The bitmap starts at the page's own size; SetSourceAsync below then
                        // loads the rendered image into it.
                        WriteableBitmap wb = new WriteableBitmap((int)page.Size.Width, (int)page.Size.Height);

                        using (InMemoryRandomAccessStream memoryStream = new InMemoryRandomAccessStream())
                        {
                            Windows.Data.Pdf.PdfPageRenderOptions destinationSize = new Windows.Data.Pdf.PdfPageRenderOptions();
                            // Only the destination width is set, so the renderer picks the height
                            // that keeps the page's aspect ratio. For example, a 612x792 page
                            // rendered at width 576 comes out about 745 high.
                            destinationSize.DestinationWidth = (uint)width;

                            await page.RenderToStreamAsync(memoryStream, destinationSize);
                            await wb.SetSourceAsync(memoryStream);

                            result = await printBitmap(wb, width, alignment, brightness, isDithering, isCompress);
                            // A failed page ends the loop, but the break only leaves the loop, so
                            // the file is still deleted below.
                            if (result != (int)MPosFunctionResult.SUCCESS)
                            {
                                MPosDebug.WriteLine("PrinterImplementation printPdfFile : printBitmap failed, break the loop");
                                break;
                            }
                        } //using memoryStream
                    }

                    pdf = null;
                } //using stream
                // The source file is permanently deleted after printing, also when printBitmap
                // failed on a page; it is kept only when an exception is thrown before this point.
                await storageFile.DeleteAsync(Windows.Storage.StorageDeleteOption.PermanentDelete);
                storageFile = null;
            }
            catch (Exception e)
            {
                MPosDebug.WriteLine("PrinterImplementation printPdfFile : Exception Code = 0x" + e.HResult.ToString("X2"));
                MPosDebug.WriteLine("PrinterImplementation printPdfFile : Exception = " + e.ToString());
                MPosDebug.WriteLine("PrinterImplementation printPdfFile : END");

                // Only access-denied and file-not-found HRESULTs are mapped to specific codes. Any
                // other exception returns FAILURE, even after earlier pages printed.
                result = (int)MPosFunctionResult.FAILURE;
                // An HRESULT can match at most one of these two checks; any other exception keeps
                // FAILURE.
                if (e.HResult == (int)MPosWindowsReturnCode.UnauthorizedAccessException)
                {
                    result = (int)MPosFunctionResult.FAILURE_GENERAL_DEVICE_RIGHTS;
                    MPosDebug.WriteLine("PrinterImplementation printPdfFile : UnauthorizedAccessException");
                }
                if (e.HResult == (int)MPosWindowsReturnCode.FileNotFoundException)
                {
                    MPosDebug.WriteLine("PrinterImplementation printPdfFile : FileNotFoundException");
                    result = (int)MPosFunctionResult.FAILURE_INVALID_FILE;
                }
            }

            return result;
        }
        #endregion
        /// <summary>
        /// WINDOWS ONLY : print pdf file.
        /// </summary>
        public async Task<int> printPDFfile(string filePath, int startPage, int endPage, int width, int alignment, int ditheringType, int compressType)
        {
            // Brightness is fixed at 50. Dithering is on for every ditheringType except
            // DITHERING_DEFAULT, and compression is on for every compressType except
            // COMPRESS_MONOCHROME.
            return await printPDFfile(filePath, startPage, endPage, width, alignment, 50, (ditheringType == (int)MPosPrinterDithering.DITHERING_DEFAULT) ? false : true, (compressType == (int)MPosPrinterCompress.COMPRESS_MONOCHROME) ? false : true);
        }

        #region Public Methods

        public async Task<int> setCharacterset(int characterset)
        {
            // The value is checked before the connection, so an invalid characterset returns
            // FAILURE_INVALID_PARAMETER even on a closed printer. It passes if it is a member of
            // MPosCodePage or MPosEastAsiaCodePage, or any number from 0 to 100.
            MPosDebug.WriteLine("PrinterImplementation setCharacterset : START", _DebugId);

            // check
            if ((Enum.GetValues(typeof(MPosCodePage))).Cast<int>().Any(x => x == characterset) == false &&
                (Enum.GetValues(typeof(MPosEastAsiaCodePage))).Cast<int>().Any(x => x == characterset) == false &&
                (characterset >= 0 && characterset <= 100) == false)
            {
                MPosDebug.WriteLine("PrinterImplementation setCharacterset : END", _DebugId);

                return (int)MPosFunctionResult.FAILURE_INVALID_PARAMETER;
            }

            if ((this.IsOpen == false) || (_MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation setCharacterset : MPOS_FAIL_NO_OPEN", _DebugId);
                MPosDebug.WriteLine("PrinterImplementation setCharacterset : END", _DebugId);

                return (int)MPosFunctionResult.FAILURE_NO_OPEN;
            }

            // set
            var writeDataBytes = getCharactersetCmd(characterset);

            int written = 0;
            // getCharactersetCmd can return null; then nothing is written, yet the value is still
            // stored and SUCCESS is returned.
            if (writeDataBytes != null)
            {
                written = await _MPosConnection.writeAsync(DeviceID, writeDataBytes);
            }

            MPosDebug.WriteLine("PrinterImplementation setCharacterset : written bytes = " + written, _DebugId);

            MPosDebug.WriteLine("PrinterImplementation setCharacterset : END", _DebugId);

            // _TextEncoding is updated only after this check, so a failed write leaves the
            // previous code page in use for getEncodedTextData.
            if ((writeDataBytes != null) && (written <= 0))
            {
                return (int)MPosFunctionResult.FAILURE;
            }

            this._TextEncoding = characterset;

            return (int)MPosFunctionResult.SUCCESS;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Set the message using international character.
        /// </summary>
        /// <param name="internationalCharacterset">
        /// Set a value from MPosICS. If you enter other values, return an error.
        /// </param>
        /// <returns>
        /// MPOS_SUCCESS,
        /// MPOS_FAIL_NO_OPEN, MPOS_FAIL_INVALID_PARAMETER, MPOS_FAIL_DEVICE_COMMUNICATION (Details ResultCode)
        /// </returns>
        public async Task<int> setInternationalCharacterset(int internationalCharacterset)
        {
            // Only members of MPosICS pass the parameter check, which runs before the open check.
            MPosDebug.WriteLine("PrinterImplementation setInternationalCharacterset : START", _DebugId);

            // chech is "international"
            if ((Enum.GetValues(typeof(MPosICS))).Cast<int>().Any(x => x == internationalCharacterset) == false)
            {
                MPosDebug.WriteLine("PrinterImplementation setInternationalCharacterset : END", _DebugId);

                return (int)(MPosFunctionResult.FAILURE_INVALID_PARAMETER);
            }

            if ((this.IsOpen == false) || (_MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation setInternationalCharacterset : MPOS_FAIL_NO_OPEN", _DebugId);
                MPosDebug.WriteLine("PrinterImplementation setInternationalCharacterset : END", _DebugId);

                return (int)MPosFunctionResult.FAILURE_NO_OPEN;
            }

            // set
            byte[] writeDataBytes = { 0x1b, 0x52, 0x00 };

            // The value fills the third byte of ESC R n, and the cast keeps only its low 8 bits.
            // The method does not store the value, unlike setCharacterset.
            writeDataBytes[2] = (byte)internationalCharacterset;
            int written = await _MPosConnection.writeAsync(DeviceID, writeDataBytes);

            MPosDebug.WriteLine("PrinterImplementation setInternationalCharacterset : written bytes = " + written, _DebugId);

            MPosDebug.WriteLine("PrinterImplementation setInternationalCharacterset : END", _DebugId);

            // Zero or a negative count of written bytes is reported as FAILURE.
            if (written <= 0)
            {
                return (int)(MPosFunctionResult.FAILURE);
            }

            return (int)MPosFunctionResult.SUCCESS;
        }

        #endregion

        #region Public Methods
        //Page Mode

        /// <summary>
        /// Set page mode.
        /// </summary>
        /// <param name="pageMode">
        /// Set a value from MPosPageMode. If you enter other values, return an error (FAILURE_INVALID_PARAMETER)
        /// </param>
        /// <returns>
        /// MPOS_SUCCESS,
        /// MPOS_FAIL_NO_OPEN, MPOS_FAIL_INVALID_PARAMETER, MPOS_FAIL_DEVICE_COMMUNICATION (Details ResultCode)
        /// </returns>
        public async Task<int> setPagemode(int pageMode)
        {
            // Unlike the character set setters, this method checks the connection before the
            // parameter.
            MPosDebug.WriteLine("PrinterImplementation setPagemode : START");

            if ((this._MPosConnection == null) || (this.IsOpen == false))
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemode : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation setPagemode : END");

                return (int)MPosFunctionResult.FAILURE_NO_OPEN;
            }

            MPosDebug.WriteLine("PrinterImplementation setPagemode : setPagemode = " + pageMode);

            //checking arguments
            if ((Enum.GetValues(typeof(MPosPageMode))).Cast<int>().Any(x => x == pageMode) == false)
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemode : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("PrinterImplementation setPagemode : END");

                return (int)MPosFunctionResult.FAILURE_INVALID_PARAMETER;
            }

            // Convert.ToBoolean gives true for any nonzero value, so a nonzero MPosPageMode member
            // enters page mode and zero exits it.
            bool enable = Convert.ToBoolean(pageMode);

            // check Transaction Mode In-Out
            if (enable == true && _MPosConnection._TransactionModeInOut == true)
            {
                // These two states are reported by throwing instead of returning a code, so
                // callers must catch. Exiting is never refused, even when page mode is not active.
                MPosDebug.WriteLine("PrinterImplementation setPagemode : MPOS_TRANSACTION_ALREADY_IN");
                MPosDebug.WriteLine("PrinterImplementation setPagemode : END");
                throw new Exception("TRANSACTION_MODE_ALREADY_IN");
            }
            if (enable == true && _MPosConnection._PageModeInOut == true)
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemode : MPOS_PAGEMODE_ALREADY_IN");
                MPosDebug.WriteLine("PrinterImplementation setPagemode : END");
                throw new Exception("PAGE_MODE_ALREADY_IN");
            }

            // The state is recorded on this object and on the shared connection before any command
            // is queued; the connection flag is the one that blocks a second entry.
            _PageModeInOut = enable;
            _MPosConnection._PageModeInOut = enable;

            //In Page Mode
            if (_MPosConnection._PageModeInOut == true)
            {
                //　Enter Page Mode
                byte[] bufferStored = new byte[2];
                // ESC L starts page mode. It is only queued, not written, and later setPagemode*
                // commands are appended after it.
                bufferStored[0] = 0x1B;
                bufferStored[1] = 0x4C;

                _MPosConnection.setBufferStored(bufferStored, true);
                MPosDebug.WriteLine("PrinterImplementation setPagemode : END");

                return (int)MPosFunctionResult.SUCCESS;
            }
            //Exit Page Mode

            byte[] bufferStoredEnd = new byte[1];
            // FF (0x0C) prints the page-mode data and returns to standard mode. It is queued last,
            // then clearBufferStored is called and its result becomes this method's result.
            bufferStoredEnd[0] = 0x0C;

            _MPosConnection.setBufferStored(bufferStoredEnd, true);
            int result = await _MPosConnection.clearBufferStored(DeviceID);

            MPosDebug.WriteLine("PrinterImplementation setPagemode : END");

            return result;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Set the code page that text is encoded in. No command is sent.
        /// </summary>
        public int setTextEncoding(int textEncoding)
        {
            MPosDebug.WriteLine("PrinterImplementation setTextEncoding : textEncoding = " + textEncoding, _DebugId);

            // No range or code page check is made, so an unsupported number is accepted here and
            // fails only when getEncodedTextData passes it to Encoding.GetEncoding.
            if ((this.IsOpen == false) || (_MPosConnection == null))
            {
                return (int)MPosFunctionResult.FAILURE_NO_OPEN;
            }

            this._TextEncoding = textEncoding;

            return (int)MPosFunctionResult.SUCCESS;
        }

        /// <summary>
        /// Set the print area of page mode (ESC W), in dots.
        /// </summary>
        public int setPagemodePrintArea(int x, int y, int width, int height)
        {
            // Each value is sent as two bytes, low byte first; for example, x = 300 gives 0x2C,
            // 0x01. Bits above 16 are dropped, so 70000 is sent as 4464.
            return setPagemodeCommand(new byte[] { 0x1B, 0x57, (byte)x, (byte)(x >> 8), (byte)y, (byte)(y >> 8), (byte)width, (byte)(width >> 8), (byte)height, (byte)(height >> 8) });
        }

        /// <summary>
        /// Set the print direction of page mode (ESC T).
        /// </summary>
        public int setPagemodeDirection(int direction)
        {
            // direction is truncated to one byte and not checked against any set of allowed
            // values.
            return setPagemodeCommand(new byte[] { 0x1B, 0x54, (byte)direction });
        }

        /// <summary>
        /// Set the print position of page mode, in dots: horizontal (ESC $) and vertical (GS $).
        /// -1 leaves that axis as it is.
        /// </summary>
        public int setPagemodePosition(int x, int y)
        {
            // Any negative value, not only -1, skips its axis. For example, y = 512 gives GS $
            // 0x00 0x02.
            byte[] horizontal = x < 0 ? null : new byte[] { 0x1B, 0x24, (byte)x, (byte)(x >> 8) };
            byte[] vertical = y < 0 ? null : new byte[] { 0x1D, 0x24, (byte)y, (byte)(y >> 8) };
            return setPagemodeCommand(MPosByteArrayHelper.concat(horizontal, vertical));
        }

        /// <summary>
        /// Page mode commands are queued in the stored buffer, as setPagemode queues its own, and
        /// sent when page mode is exited.
        /// </summary>
        private int setPagemodeCommand(byte[] command)
        {
            // Whether page mode is active is not checked, so these commands are queued even
            // outside page mode.
            if ((this._MPosConnection == null) || (this.IsOpen == false))
            {
                return (int)MPosFunctionResult.FAILURE_NO_OPEN;
            }

            _MPosConnection.setBufferStored(command, true);

            return (int)MPosFunctionResult.SUCCESS;
        }

        /// <summary>
        /// Encodes text in the code page set by setCharacterset or setTextEncoding, or in the
        /// attribute's own code page where it gives one.
        /// </summary>
        private byte[] getEncodedTextData(string data, MPosFontAttribute attribute = null)
        {
            // Legacy code pages such as 437 or 1252 are only available once this provider is
            // registered.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            // An attribute code page of zero or below falls back to the stored _TextEncoding.
            int codepage = (attribute != null && attribute.CodePage > 0) ? attribute.CodePage : _TextEncoding;

            // With the default fallback of a code page encoding, characters the code page lacks
            // are replaced by a substitute byte instead of throwing.
            return Encoding.GetEncoding(codepage).GetBytes(data);
        }
        #endregion

    }
}
