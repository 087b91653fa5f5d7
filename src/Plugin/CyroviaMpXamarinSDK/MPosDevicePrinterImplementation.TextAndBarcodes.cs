/*
 * Builds printer byte commands for text and barcodes and sends each one through the shared
 * _MPosConnection to the device named by DeviceID, returning an MPosErrorCode value as an int.
 * Each print method except printImage follows the same path. It returns FAIL_NO_OPEN unless IsOpen
 * is set and a connection object exists. Otherwise it builds one byte array, awaits a single
 * writeAsync call, and maps the written byte count to NO_ERROR or FAIL. Exceptions thrown while
 * writing are logged and end as FAIL, while exceptions raised before that inner try reach the
 * caller. PDF417 commands are assembled here byte by byte, while 1D barcodes, attributed text and
 * byte text come from MPosEscPosCmdBuilder and this partial class's text helpers.
 */
using System;
using System.Linq;

using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;


using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Data.Pdf;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    /// <summary>
    /// Implementation for MposDevice
    /// </summary>
    internal partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
    {

        /// <summary>
        /// Prints the PDF417 Barcode on the printer.
        /// </summary>
        /// <param name="data">PDF417 data to print in UTF8.</param>
        /// <param name="symbology"><see cref="MPos2dCodeType"/>.</param>
        /// <param name="eccLevel"><see cref="MPosPDF417ECCLevel"/>.</param>
        /// <param name="columnNumber">The number of column of PDF417.</param>
        /// <param name="rowNumber">The number of row of PDF417.</param>
        /// <param name="moduleWidth">The number of module width.</param>
        /// <param name="moduleHeight">The number of module height.</param>
        /// <param name="alignment"><see cref="MPosAlignment"/>.</param>
        /// <returns><see cref="T:Task<int>"/></returns>
        public async Task<int> printPDF417(string data, int symbology, int alignment, int columnNumber, int rowNumber, int moduleWidth, int moduleHeight, int eccLevel)
        {
            MPosDebug.WriteLine("PrinterImplementation printPDF417 : START");
            MPosDebug.WriteLine("PrinterImplementation printPDF417 : symbology = " + symbology + ", alignment = " + eccLevel);
            MPosDebug.WriteLine("PrinterImplementation printPDF417 : columnNumber = " + columnNumber + ", rowNumber = " + rowNumber);
            MPosDebug.WriteLine("PrinterImplementation printPDF417 : moduleWidth = " + moduleWidth + ", moduleHeight = " + moduleHeight);
            MPosDebug.WriteLine("PrinterImplementation printPDF417 : eccLevel = " + eccLevel);

            // Starts as FAIL so that any path that does not reach the final assignment reports
            // failure, and WrittenData stays 0 unless writeAsync actually returns a count.
            int returnCode = (int)MPosErrorCode.MPOS_ERROR_CODE_FAIL;
            int WrittenData = 0;

            try
            {
                // Without an open device and a connection object, nothing is built or sent and the
                // caller gets FAIL_NO_OPEN, so the device must be opened before any print call.
                if (!IsOpen || _MPosConnection == null)
                {
                    MPosDebug.WriteLine("PrinterImplementation printPDF417 : MPOS_FAIL_NO_OPEN");
                    MPosDebug.WriteLine("PrinterImplementation printPDF417 : END");
                    returnCode = (int)MPosErrorCode.MPOS_ERROR_CODE_FAIL_NO_OPEN;
                    return returnCode;
                }

                // Store data
                byte[] PDF417DataStore;

                // Print data
                byte[] PrintcmdPDF417 = new byte[] { 0x1d, 0x28, 0x6b, 0x03, 0x00, 0x30, 0x51, 0x30 };

                // PDF417 Option Setting
                byte[] SetPDF417 = new byte[] { 0x1D, 0x28, 0x6B, 0x03, 0x00, 0x30, 0x41, 0x00,      /* Set symbol type */
                                                0x1D, 0x28, 0x6B, 0x03, 0x00, 0x30, 0x42, 0x00,      /* Set Column number */
                                                0x1D, 0x28, 0x6B, 0x03, 0x00, 0x30, 0x43, 0x03,      /* Set Row number */
                                                0x1D, 0x28, 0x6B, 0x03, 0x00, 0x30, 0x44, 0x03,      /* Set Module width */
                                                0x1D, 0x28, 0x6B, 0x04, 0x00, 0x30, 0x45, 0x30, 0x30,     /* Set Module height */
                                                0x1D, 0x28, 0x6B, 0x03, 0x00, 0x30, 0x46, 0x00,     /* Set ECC level */
                                                0x1B, 0x61, 0x00 };        /* Set Alignment */

                // Only the two PDF417 variants are accepted, writing 0x00 or 0x01 into byte 48 of
                // the option template. Any other symbology returns INVALID_PARAMETER before data
                // is encoded or anything is written.
                switch ((MPos2dCodeType)symbology)
                {
                    case MPos2dCodeType.MPOS_BARCODE_PDF417:
                        SetPDF417[48] = 0x00;
                        break;
                    case MPos2dCodeType.MPOS_BARCODE_PDF417_SIMPLIFIED:
                        SetPDF417[48] = 0x01;
                        break;
                    default:
                        MPosDebug.WriteLine("PrinterImplementation printPDF417 : MPOS_FAIL_INVALID_PARAMETER");
                        MPosDebug.WriteLine("PrinterImplementation printPDF417 : END");
                        returnCode = (int)MPosErrorCode.MPOS_ERROR_CODE_FAIL_INVALID_PARAMETER;
                        return returnCode;
                }

                // Each numeric option is narrowed to a byte and then clamped in place in the
                // template. In the default unchecked context the cast keeps the low eight bits, so
                // -1 becomes 255 and is then clamped to 30. An input of 45 also ends as 30.
                SetPDF417[7] = (byte)columnNumber;
                if (SetPDF417[7] < 0)
                {
                    SetPDF417[7] = (byte)0x00;
                }
                else if (SetPDF417[7] > 30)
                {
                    SetPDF417[7] = (byte)30;
                }

                // rowNumber is stored at byte 15 with an upper limit of 90, so 120 is stored as
                // 90.
                SetPDF417[15] = (byte)rowNumber;
                if (SetPDF417[15] < 3)
                {
                    SetPDF417[15] = (byte)0x00;
                }
                if (SetPDF417[15] > 90)
                {
                    SetPDF417[15] = (byte)90;
                }

                // moduleWidth is stored at byte 23 and kept within 1 to 4, so 0 becomes 1 and 7
                // becomes 4.
                SetPDF417[23] = (byte)moduleWidth;
                if (SetPDF417[23] < 1)
                {
                    SetPDF417[23] = (byte)0x01;
                }
                else if (SetPDF417[23] > 4)
                {
                    SetPDF417[23] = (byte)4;
                }

                // moduleHeight is stored at byte 31 and kept within 2 to 8, so 1 becomes 2 and 10
                // becomes 8.
                SetPDF417[31] = (byte)moduleHeight;
                if (SetPDF417[31] < 2)
                {
                    SetPDF417[31] = (byte)0x02;
                }
                else if (SetPDF417[31] > 8)
                {
                    SetPDF417[31] = (byte)8;
                }

                // Levels 0 through 8 are written into byte 40 as 0x30 plus the level, so level 5
                // stores 0x35. A value with no case here leaves the template's 0x30 in place and
                // is not rejected.
                switch ((MPosPDF417ECCLevel)eccLevel)
                {
                    case MPosPDF417ECCLevel.MPOS_PDF417_ECC_LEVEL_0:
                        SetPDF417[40] = (byte)0x30;
                        break;
                    case MPosPDF417ECCLevel.MPOS_PDF417_ECC_LEVEL_1:
                        SetPDF417[40] = (byte)0x31;
                        break;
                    case MPosPDF417ECCLevel.MPOS_PDF417_ECC_LEVEL_2:
                        SetPDF417[40] = (byte)0x32;
                        break;
                    case MPosPDF417ECCLevel.MPOS_PDF417_ECC_LEVEL_3:
                        SetPDF417[40] = (byte)0x33;
                        break;
                    case MPosPDF417ECCLevel.MPOS_PDF417_ECC_LEVEL_4:
                        SetPDF417[40] = (byte)0x34;
                        break;
                    case MPosPDF417ECCLevel.MPOS_PDF417_ECC_LEVEL_5:
                        SetPDF417[40] = (byte)0x35;
                        break;
                    case MPosPDF417ECCLevel.MPOS_PDF417_ECC_LEVEL_6:
                        SetPDF417[40] = (byte)0x36;
                        break;
                    case MPosPDF417ECCLevel.MPOS_PDF417_ECC_LEVEL_7:
                        SetPDF417[40] = (byte)0x37;
                        break;
                    case MPosPDF417ECCLevel.MPOS_PDF417_ECC_LEVEL_8:
                        SetPDF417[40] = (byte)0x38;
                        break;
                }

                // The alignment value is the final byte of the template, after 0x1B 0x61. Left,
                // center and right store 0, 1 and 2.
                switch ((MPosAlignment)alignment)
                {
                    case MPosAlignment.MPOS_ALIGNMENT_LEFT:
                        SetPDF417[SetPDF417.Length - 1] = (byte)0x00;
                        break;
                    case MPosAlignment.MPOS_ALIGNMENT_CENTER:
                        SetPDF417[SetPDF417.Length - 1] = (byte)0x01;
                        break;
                    case MPosAlignment.MPOS_ALIGNMENT_RIGHT:
                        SetPDF417[SetPDF417.Length - 1] = (byte)0x02;
                        break;
                    default:
                        SetPDF417[SetPDF417.Length - 2] = (byte)0x00;
                        SetPDF417[SetPDF417.Length - 3] = (byte)0x00;
                        break;
                }

                // GetBytes runs outside the inner try, so a null data string throws to the caller
                // instead of being turned into FAIL.
                byte[] dataArray = System.Text.Encoding.UTF8.GetBytes(data);

                // The two length bytes count the data plus the three header bytes that follow them
                // (0x30, 0x50, 0x30), stored low byte first. The zeros at index 3 and 4 of the
                // template are only placeholders. For 10 data bytes the length is 13, giving 13
                // and 0; for 300 bytes it is 303, giving 47 and 1.
                int encodedDataLength = dataArray.Length + 3;
                PDF417DataStore = new byte[] { 0x1D, 0x28, 0x6B, 0x00, 0x00, 0x30, 0x50, 0x30 };
                PDF417DataStore[3] = (byte)(encodedDataLength % 256);
                PDF417DataStore[4] = (byte)(encodedDataLength / 256);

                try
                {
                    // The store header, the raw data and the print command are joined in that
                    // order, so the print command follows the data it prints.
                    byte[] cmdPDF417 = new byte[PDF417DataStore.Length + dataArray.Length + PrintcmdPDF417.Length];
                    System.Buffer.BlockCopy(PDF417DataStore, 0, cmdPDF417, 0, PDF417DataStore.Length);
                    System.Buffer.BlockCopy(dataArray, 0, cmdPDF417, PDF417DataStore.Length, dataArray.Length);
                    System.Buffer.BlockCopy(PrintcmdPDF417, 0, cmdPDF417, PDF417DataStore.Length + dataArray.Length, PrintcmdPDF417.Length);

                    // The option template is placed first, so every setting is sent ahead of the
                    // store and print commands, all in one buffer and one write.
                    byte[] cmds = new byte[cmdPDF417.Length + SetPDF417.Length];
                    System.Buffer.BlockCopy(SetPDF417, 0, cmds, 0, SetPDF417.Length);
                    System.Buffer.BlockCopy(cmdPDF417, 0, cmds, SetPDF417.Length, cmdPDF417.Length);

                    // The result is taken as the number of bytes written. An exception here is
                    // caught below and leaves the count at 0.
                    WrittenData = await _MPosConnection.writeAsync(DeviceID, cmds);
                }
                catch (Exception exception)
                {
                    // Write exceptions are logged and swallowed, and execution falls through to
                    // the byte-count check, which reports FAIL.
                    MPosDebug.WriteLine("PrinterImplementation printPDF417 : Exception = " + exception.ToString());
                }

                MPosDebug.WriteLine("PrinterImplementation printPDF417 : written bytes = " + WrittenData);
                MPosDebug.WriteLine("PrinterImplementation printPDF417 : END");

                // Zero or a negative count, including the 0 left after a caught exception, becomes
                // FAIL. Any positive count is treated as success.
                if (WrittenData <= 0)
                {
                    returnCode = (int)MPosErrorCode.MPOS_ERROR_CODE_FAIL;
                    return returnCode;
                }

                returnCode = (int)MPosErrorCode.MPOS_ERROR_CODE_NO_ERROR;
            }
            catch (Exception exception)
            {
                throw exception;
            }

            return returnCode;
        }

        /// <summary>
        /// Prints 1D Barcode.
        /// </summary>
        /// <param name="data">barcode data to print</param>
        /// <param name="symbology"><see cref="MPos1dCodeType"/>.</param>
        /// <param name="textPosition"><see cref="MPos1dTextPosition"/>.</param>
        /// <returns><see cref="T:Task<int>"/></returns>
        public async Task<int> print1DBarcode(string data, int symbology, int width, int height, int alignment, int textPosition)
        {
            MPosDebug.WriteLine("PrinterImplementation print1DBarcode : START");

            int returnCode = (int)MPosErrorCode.MPOS_ERROR_CODE_FAIL;
            int WrittenData = 0;

            try
            {
                if (!IsOpen || _MPosConnection == null)
                {
                    MPosDebug.WriteLine("PrinterImplementation print1DBarcode : MPOS_FAIL_NO_OPEN");
                    MPosDebug.WriteLine("PrinterImplementation print1DBarcode : END");
                    returnCode = (int)MPosErrorCode.MPOS_ERROR_CODE_FAIL_NO_OPEN;
                    return returnCode;
                }

                MPosDebug.WriteLine("PrinterImplementation print1DBarcode : data = " + data + " symbology = " + symbology);
                MPosDebug.WriteLine("PrinterImplementation print1DBarcode : width = " + width + " height = " + height);
                MPosDebug.WriteLine("PrinterImplementation print1DBarcode : alignment = " + alignment + " textPosition = " + textPosition);
                // Only the nine listed 1D symbologies pass, and any other value returns
                // INVALID_PARAMETER. Width, height, alignment and textPosition are not checked
                // here and go unchanged to the builder.
                switch ((MPos1dCodeType)symbology)
                {
                    case MPos1dCodeType.MPOS_BARCODE_UPCA:
                    case MPos1dCodeType.MPOS_BARCODE_UPCE:
                    case MPos1dCodeType.MPOS_BARCODE_JAN8:
                    case MPos1dCodeType.MPOS_BARCODE_JAN13:
                    case MPos1dCodeType.MPOS_BARCODE_ITF:
                    case MPos1dCodeType.MPOS_BARCODE_CODABAR:
                    case MPos1dCodeType.MPOS_BARCODE_CODE39:
                    case MPos1dCodeType.MPOS_BARCODE_CODE93:
                    case MPos1dCodeType.MPOS_BARCODE_CODE128:
                        break;
                    default:
                        MPosDebug.WriteLine("PrinterImplementation print1DBarcode : END");
                        returnCode = (int)MPosErrorCode.MPOS_ERROR_CODE_FAIL_INVALID_PARAMETER;
                        return returnCode;
                }

                // The builder call sits outside the inner try, so an exception it throws reaches
                // the caller instead of being logged.
                byte[] dataArray = MPosEscPosCmdBuilder.getPrint1DBarcodeCmd(data, symbology, width, height, alignment, textPosition);

                try
                {
                    // A null command array is not sent, so WrittenData stays 0 and the method
                    // returns FAIL.
                    if (dataArray != null)
                    {
                        WrittenData = await _MPosConnection.writeAsync(DeviceID, dataArray);
                    }
                }
                catch (Exception exception)
                {
                    MPosDebug.WriteLine("PrinterImplementation print1DBarcode : Exception = " + exception.ToString());
                }

                MPosDebug.WriteLine("PrinterImplementation print1DBarcode : written bytes = " + WrittenData);
                MPosDebug.WriteLine("PrinterImplementation print1DBarcode : END");

                if (WrittenData <= 0)
                {
                    returnCode = (int)MPosErrorCode.MPOS_ERROR_CODE_FAIL;
                    return returnCode;
                }

                returnCode = (int)MPosErrorCode.MPOS_ERROR_CODE_NO_ERROR;
            }
            catch (Exception exception)
            {
                throw exception;
            }

            return returnCode;
        }

        /// <summary>
        /// Prints the text on the printer.
        /// </summary>
        /// <param name="data">text data to print.</param>
        /// <param name="attribute">font attribute<see cref="MPosFontAttribute"/>.</param>
        /// <returns><see cref="T:Task<int>"/></returns>
        public async Task<int> printText(string data, MPosFontAttribute attribute)
        {
            MPosDebug.WriteLine("PrinterImplementation printText : START", _DebugId);
            MPosDebug.WriteLine("PrinterImplementation printText : data = " + data, _DebugId);

            int returnCode = (int)MPosErrorCode.MPOS_ERROR_CODE_FAIL;
            int WrittenData = 0;

            try
            {
                if (!IsOpen || _MPosConnection == null)
                {
                    MPosDebug.WriteLine("PrinterImplementation printText : MPOS_FAIL_NO_OPEN", _DebugId);
                    MPosDebug.WriteLine("PrinterImplementation printText : END", _DebugId);
                    returnCode = (int)MPosErrorCode.MPOS_ERROR_CODE_FAIL_NO_OPEN;
                    return returnCode;
                }

                try
                {
                    byte[] cmds = null;
                    byte[] fontAttribCmds = null;
                    byte[] dataArray = null;
                    byte[] lastData = null;

                    if (attribute == null)
                    {
                        // With no attribute, an ESC character (0x1B) anywhere in data switches to
                        // inline styling: the text is split on ESC, and each piece after an ESC
                        // may carry its own style codes. A null data string throws at ToCharArray
                        // inside the inner try, is logged, and ends as FAIL.
                        if (data.ToCharArray().Any(x => x == (char)0x1b))
                        {
                            // Splitting on ESC yields an empty string for a leading ESC and for
                            // two ESC characters in a row. Those empty parts are skipped below.
                            // Text before the first ESC is plain text and carries no style codes.
                            bool isStyleSegment = data[0] == (char)0x1b;
                            foreach (string part in data.Split((char)0x1b))
                            {
                                MPosDebug.WriteLine("PrinterImplementation printText : part = " + part + " , length = " + part.Length, _DebugId);
                                if (part.Length > 0)
                                {
                                    // A style segment that starts with '|' loses that character
                                    // before its style codes are read, while plain leading text
                                    // keeps any '|'. For example, "AB" + ESC + "|xCD" splits into
                                    // "AB", treated as plain, and "|xCD", which becomes "xCD".
                                    string encodedData = isStyleSegment && part.Substring(0, 1).CompareTo("|") == 0 ? part.Substring(1, part.Length - 1) : part;

                                    // getEscapeCharCmd takes encodedData by reference, so whatever
                                    // string it leaves there is what gets encoded as text. The
                                    // plain leading segment produces no style bytes.
                                    fontAttribCmds = isStyleSegment ? getEscapeCharCmd(ref encodedData) : null;
                                    cmds = getEncodedTextData(encodedData);

                                    // lastData collects each part's style bytes followed by its
                                    // encoded text, in order. The first non-empty part sizes it,
                                    // and a null style or text array simply adds no bytes.
                                    if (lastData == null)
                                    {
                                        lastData = new byte[(fontAttribCmds == null ? 0 : fontAttribCmds.Length) + (cmds == null ? 0 : cmds.Length)];
                                        if (fontAttribCmds != null)
                                        {
                                            System.Buffer.BlockCopy(fontAttribCmds, 0, lastData, 0, fontAttribCmds.Length);
                                        }
                                        if (cmds != null)
                                        {
                                            System.Buffer.BlockCopy(cmds, 0, lastData, (fontAttribCmds == null) ? 0 : fontAttribCmds.Length, cmds.Length);
                                        }
                                    }
                                    else
                                    {
                                        // Each later part reallocates the buffer at the old length
                                        // plus this part's style and text lengths. The old bytes
                                        // are copied first so earlier segments keep their order.
                                        byte[] newLastData = new byte[(lastData == null ? 0 : lastData.Length) + (fontAttribCmds == null ? 0 : fontAttribCmds.Length) + (cmds == null ? 0 : cmds.Length)];
                                        System.Buffer.BlockCopy(lastData, 0, newLastData, 0, lastData.Length);
                                        if (fontAttribCmds != null)
                                        {
                                            System.Buffer.BlockCopy(fontAttribCmds, 0, newLastData, lastData.Length, fontAttribCmds.Length);
                                        }
                                        if (cmds != null)
                                        {
                                            System.Buffer.BlockCopy(cmds, 0, newLastData, lastData.Length + ((fontAttribCmds == null) ? 0 : fontAttribCmds.Length), cmds.Length);
                                        }

                                        lastData = newLastData;
                                    }
                                }
                                // This is set after every part, empty ones included, so only the
                                // text before the first ESC is treated as plain.
                                isStyleSegment = true;
                            }
                            // All segments go out together in a single write after the loop has
                            // built the complete buffer.
                            WrittenData = await _MPosConnection.writeAsync(DeviceID, lastData);
                        }
                        else
                        {
                            // Text with no ESC and no attribute is encoded as it is, with no style
                            // prefix.
                            dataArray = getEncodedTextData(data);
                            WrittenData = await _MPosConnection.writeAsync(DeviceID, dataArray);
                        }
                    }
                    else
                    {
                        // With an attribute, the font attribute commands are placed ahead of the
                        // encoded text so they come before it in the output. The attribute is also
                        // passed to the encoder.
                        dataArray = getEncodedTextData(data, attribute);
                        fontAttribCmds = MPosEscPosCmdBuilder.getFontAttributeCommand(attribute);
                        byte[] cmdArray = new byte[fontAttribCmds.Length + dataArray.Length];

                        System.Buffer.BlockCopy(fontAttribCmds, 0, cmdArray, 0, fontAttribCmds.Length);
                        System.Buffer.BlockCopy(dataArray, 0, cmdArray, fontAttribCmds.Length, dataArray.Length);

                        WrittenData = await _MPosConnection.writeAsync(DeviceID, cmdArray);
                    }
                }
                catch (Exception exception)
                {
                    MPosDebug.WriteLine("PrinterImplementation printText : Exception = " + exception.ToString(), _DebugId);
                }

                MPosDebug.WriteLine("PrinterImplementation printText : written bytes = " + WrittenData, _DebugId);
                MPosDebug.WriteLine("PrinterImplementation printText : END", _DebugId);

                // As in the other methods, zero or less becomes FAIL, and any positive count
                // becomes NO_ERROR.
                if (WrittenData <= 0)
                {
                    returnCode = (int)MPosErrorCode.MPOS_ERROR_CODE_FAIL;
                    return returnCode;
                }

                returnCode = (int)MPosErrorCode.MPOS_ERROR_CODE_NO_ERROR;
            }
            catch (Exception exception)
            {
                throw exception;
            }

            return returnCode;

        }

        /// <summary>
        /// Prints the custom command.
        /// </summary>
        /// <param name="data">command to print</param>
        /// <returns><see cref="T:Task<int>"/></returns>
        public async Task<int> printText(byte[] data, MPosFontAttribute attribute)
        {
            MPosDebug.WriteLine("PrinterImplementation printText : START", _DebugId);

            int returnCode = (int)MPosErrorCode.MPOS_ERROR_CODE_FAIL;
            int WrittenData = 0;

            try
            {

                if (!IsOpen || _MPosConnection == null)
                {
                    MPosDebug.WriteLine("PrinterImplementation printText : MPOS_FAIL_NO_OPEN", _DebugId);
                    MPosDebug.WriteLine("PrinterImplementation printText : END");
                    returnCode = (int)MPosErrorCode.MPOS_ERROR_CODE_FAIL_NO_OPEN;
                    return returnCode;
                }

                try
                {
                    // The builder turns the byte data and attribute into the command to send, and
                    // this method does not inspect the bytes. A null result skips the write and
                    // leads to FAIL.
                    byte[] cmds = MPosEscPosCmdBuilder.getPrintTextCmd(data, attribute);
                    if (cmds != null)
                    {
                        WrittenData = await _MPosConnection.writeAsync(DeviceID, cmds);
                    }
                }
                catch (Exception exception)
                {
                    MPosDebug.WriteLine("PrinterImplementation printText : Exception = " + exception.ToString(), _DebugId);
                }

                MPosDebug.WriteLine("PrinterImplementation printText : written bytes = " + WrittenData, _DebugId);
                MPosDebug.WriteLine("PrinterImplementation printText : END", _DebugId);

                // The same byte-count rule applies here: a caught exception or a skipped write
                // leaves 0, which is reported as FAIL.
                if (WrittenData <= 0)
                {
                    returnCode = (int)MPosErrorCode.MPOS_ERROR_CODE_FAIL;
                    return returnCode;
                }

                returnCode = (int)MPosErrorCode.MPOS_ERROR_CODE_NO_ERROR;
            }
            catch (Exception exception)
            {
                throw exception;
            }

            return returnCode;

        }


        /// <summary>
        /// Prints the image using the specified filename.
        /// </summary>
        /// <param name="filePath">image file path name to print.</param>
        /// <returns><see cref="T:Task<int>"/></returns>
        public async Task<int> printImage(string filePath)
        {
            // Returns MPOS_FAIL_NOT_SUPPORTED without checking IsOpen or using filePath, so no
            // call here ever sends an image to the device.
            return (int)MPosErrorCode.MPOS_FAIL_NOT_SUPPORTED;
        }
    }
}
