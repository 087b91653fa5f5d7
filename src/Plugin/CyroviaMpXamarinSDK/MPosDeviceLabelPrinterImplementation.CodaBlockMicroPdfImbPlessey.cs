/*
 * Turns CodaBlock, MicroPDF, IMB and Plessey barcode requests into comma-separated printer command
 * strings and writes them to the device through the shared `_MPosConnection` and `DeviceID`. Each
 * method runs the same sequence. If `IsOpen` is false it returns 1002 and sends nothing. If an
 * enumerated argument matches no enum value it returns 1004. Out-of-range numbers are clamped
 * rather than rejected, and the command ends with the quoted data and CR LF, is encoded as UTF-8
 * and written once; a write result of zero or less gives 1000, anything else 0.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    /// <summary>
    /// @cond
    /// </summary>
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        /// <summary>
        /// Checks and clamps its arguments, then sends one CodaBlock command. `mode` is a char, so
        /// it is validated by its character code against the numeric values of
        /// `MPosLabelCodaBlockMode`, but it is written into the command as the character itself.
        /// The row limit depends on which mode was chosen.
        /// </summary>
        public async Task<int> drawBarcodeCodaBlock(String data, int xPos, int yPos, int widthNarrow, int widthWide, int height, bool securityLevel, int numberOfCharactersPerRow, char mode, int numberOfRowToEncode)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : widthNarrow = " + widthNarrow + ", widthWide = " + widthWide + "height = " + height + ", securityLevel = " + securityLevel);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : numberOfCharactersPerRow = " + numberOfCharactersPerRow + ", mode = " + mode + ", numberOfRowToEncode = " + numberOfRowToEncode);
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : END");
                return 1002;
            }
            // A false entry in this array sends the method to 1004 before any clamping or writing
            // happens.
            bool[] isParameterCheck = new bool[] { true, true };
            // `mode` is promoted from char to int for the comparison, so a character whose code
            // equals no enum value fails here.
            isParameterCheck[0] = (Enum.GetValues(typeof(MPosLabelCodaBlockMode))).Cast<int>().Any(x => x == mode);
            if (isParameterCheck.All(x => x == true) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : END");
                return 1004;
            }
            // Out-of-range numbers never produce an error code; they are pulled to the nearest
            // allowed value. For example, `xPos` -5 becomes 0 and `widthWide` 0 becomes 1.
            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }
            if (widthNarrow < 1)
            {
                widthNarrow = 1;
            }
            if (widthWide < 1)
            {
                widthWide = 1;
            }
            if (height < 1)
            {
                height = 1;
            }
            // Characters per row are held to 2–62. A request of 1 is sent as 2, and 70 is sent as
            // 62.
            if (numberOfCharactersPerRow < 2)
            {
                numberOfCharactersPerRow = 2;
            }
            if (numberOfCharactersPerRow > 62)
            {
                numberOfCharactersPerRow = 62;
            }
            // The cast is safe because `mode` already matched an enum value. Mode A allows 1–18
            // rows, for example 25 becomes 18. Every other valid mode allows 2–4 rows, so 1
            // becomes 2 and 9 becomes 4.
            switch ((MPosLabelCodaBlockMode)mode)
            {
                case MPosLabelCodaBlockMode.MPOS_LABEL_CODABLOCK_MODE_A:
                    if (numberOfRowToEncode < 1)
                    {
                        numberOfRowToEncode = 1;
                    }
                    if (numberOfRowToEncode > 18)
                    {
                        numberOfRowToEncode = 18;
                    }
                    break;
                default:
                    if (numberOfRowToEncode < 2)
                    {
                        numberOfRowToEncode = 2;
                    }
                    if (numberOfRowToEncode > 4)
                    {
                        numberOfRowToEncode = 4;
                    }
                    break;
            }
            // The position follows the prefix with no separator. For x=10, y=20, widths 2 and 4,
            // height 50, security on, 10 characters per row, mode 'A', 3 rows and data "AB", the
            // string is B210,20,C,2,4,50,1,10,A,3,0,'AB' followed by CR LF.
            string printCommand = "B2";

            printCommand += xPos.ToString() + "," + yPos.ToString() + ",";
            printCommand += "C,";
            printCommand += widthNarrow.ToString() + "," ;
            printCommand += widthWide.ToString() + ",";
            printCommand += height.ToString() + ",";
            // The boolean is sent as the digit 1 or 0.
            if (securityLevel == true)
            {
                printCommand += "1,";
            }
            else
            {
                printCommand += "0,";
            }
            printCommand += numberOfCharactersPerRow.ToString() + ",";
            printCommand += mode + ",";
            printCommand += numberOfRowToEncode.ToString() + ",";
            printCommand += "0,";
            // The data goes in unchanged between single quotes, and the trailing CR LF closes the
            // command line.
            printCommand += "'" + data + "'\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : printCommand = " + printCommand);
            // UTF-8 encoding means a non-ASCII character in `data` becomes several bytes on the
            // wire.
            var writeBytes = Encoding.UTF8.GetBytes(printCommand);
            // Each call makes exactly one write on the shared connection, passing the same fixed
            // arguments as the other draw methods.
            var result = await _MPosConnection.writeAsync(DeviceID, writeBytes, true, true, 3000u);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeCodaBlock : written bytes = " + result);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeCodaBlock : END");
            // Any positive byte count counts as success, even one smaller than
            // `writeBytes.Length`.
            if (result <= 0)
            {
                return 1000;
            }
            else
            {
                return 0;
            }
        }


        /// <summary>
        /// Sends one MicroPDF command. Only `rotation` is validated, and it is written as its
        /// numeric value. The other numbers are clamped: `moduleWidth` to 2–8, `moduleHeight` to
        /// 1–99 and `mode` to 0–33.
        /// </summary>
        public async Task<int> drawBarcodeMicroPDF(String data, int xPos, int yPos, int moduleWidth, int moduleHeight, int mode, int rotation)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : moduleWidth = " + moduleWidth + ", moduleHeight = " + moduleHeight) ;
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : mode = " + mode + ", rotation = " + rotation) ;
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : END");
                return 1002;
            }
            // The rotation must equal one of the numeric values of MPosLabelRotation.
            if ((Enum.GetValues(typeof(MPosLabelRotation))).Cast<int>().Any(x => x == rotation) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : END");
                return 1004;
            }
            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }
            // For example, `moduleWidth` 1 is sent as 2 and 12 as 8.
            if (moduleWidth < 2)
            {
                moduleWidth = 2;
            }
            if (moduleWidth > 8)
            {
                moduleWidth = 8;
            }
            if (moduleHeight < 1)
            {
                moduleHeight = 1;
            }
            if (moduleHeight > 99)
            {
                moduleHeight = 99;
            }
            // A `mode` of 40 is sent as 33 and -1 as 0; an out-of-range mode never returns 1004.
            if (mode < 0)
            {
                mode = 0;
            }
            if (mode > 33)
            {
                mode = 33;
            }
            // For x=5, y=5, module width 3, height 10, mode 0, rotation 0 and data "x", the string
            // is B25,5,B,3,10,0,0,'x' followed by CR LF.
            string printCommand = "B2";
            printCommand += xPos.ToString() + "," + yPos.ToString() + ",";
            printCommand += "B,";
            printCommand += moduleWidth.ToString() + ",";
            printCommand += moduleHeight.ToString() + ",";
            printCommand += mode.ToString() + ",";
            printCommand += rotation.ToString() + ",";
            printCommand += "'" + data + "'\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : printCommand = " + printCommand);
            var writeBytes = Encoding.UTF8.GetBytes(printCommand);
            var result = await _MPosConnection.writeAsync(DeviceID, writeBytes, true, true, 3000u);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeMicroPDF : written bytes = " + result);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeMicroPDF : END");
            if (result <= 0)
            {
                return 1000;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Sends one IMB command. Only the position and `rotation` are checked, and the position
        /// only for negatives. Unlike the other methods, this command has no size fields: after the
        /// position come the type letter, the rotation number and then the `hri` flag as 1 or 0.
        /// </summary>
        public async Task<int> drawBarcodeIMB(String data, int xPos, int yPos, bool hri, int rotation)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : hri = " + hri + ", rotation = " + rotation);
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : END");
                return 1002;
            }
            // An unknown rotation returns 1004 before the negative-position clamping below runs.
            if ((Enum.GetValues(typeof(MPosLabelRotation))).Cast<int>().Any(x => x == rotation) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : END");
                return 1004;
            }
            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }
            // For x=0, y=30, rotation 0, `hri` true and data "123", the string is
            // B30,30,I,0,1,'123' followed by CR LF.
            string printCommand = "B3";
            printCommand += xPos.ToString() + "," + yPos.ToString() + ",";
            printCommand += "I,";
            printCommand += rotation.ToString() + ",";
            if (hri == true)
            {
                printCommand += "1,";
            }
            else
            {
                printCommand += "0,";
            }
            printCommand += "'" + data + "'\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : printCommand = " + printCommand);
            var writeBytes = Encoding.UTF8.GetBytes(printCommand);
            var result = await _MPosConnection.writeAsync(DeviceID, writeBytes, true, true, 3000u);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeIMB : written bytes = " + result);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeIMB : END");
            if (result <= 0)
            {
                return 1000;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Sends one Plessey command. Both `rotation` and `hri` must match values of their enums or
        /// the method returns 1004. After that, the bar widths and height are raised to at least 1
        /// and negative positions to 0. The field order is widths, height, check-digit flag,
        /// rotation and then a one-digit text-position code derived from `hri`.
        /// </summary>
        public async Task<int> drawBarcodePlessey(String data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, bool printCheckDigit, int hri, int rotation)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : narrowWidth = " + narrowWidth + ", wideWidth = " + wideWidth);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : height = " + height + ", printCheckDigit = " + printCheckDigit);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : hri = " + hri + ", rotation = " + rotation);
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : END");
                return 1002;
            }
            // Slot 0 holds the rotation test and slot 1 the `hri` test; if either is false, the
            // method returns 1004.
            bool[] isParameterCheck = new bool[] { true, true };
            isParameterCheck[0] = (Enum.GetValues(typeof(MPosLabelRotation))).Cast<int>().Any(x => x == rotation);
            isParameterCheck[1] = (Enum.GetValues(typeof(MPosLabelHRI))).Cast<int>().Any(x => x == hri);
            if (isParameterCheck.All(x => x == true) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : END");
                return 1004;
            }
            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }
            // Only lower bounds apply here, so large widths or heights are sent unchanged.
            if (narrowWidth < 1)
            {
                narrowWidth = 1;
            }
            if (wideWidth < 1)
            {
                wideWidth = 1;
            }
            if (height < 1)
            {
                height = 1;
            }
            string printCommand = "B3";

            printCommand += xPos.ToString() + "," + yPos.ToString() + ",";
            printCommand += "P,";
            printCommand += narrowWidth.ToString() + ",";
            printCommand += wideWidth.ToString() + ",";
            printCommand += height.ToString() + ",";
            // The check-digit flag is written as 1 or 0 before the rotation.
            if (printCheckDigit == true)
            {
                printCommand += "1,";
            }
            else
            {
                printCommand += "0,";
            }
            printCommand += rotation.ToString() + ",";
            // The `MPosLabelHRI` members reduce to three codes: every text-below variant gives 1,
            // every text-above variant gives 2, and any other valid member gives 0. The font-size
            // part of a member is therefore not carried into the command.
            switch ((MPosLabelHRI)hri)
            {
                case MPosLabelHRI.MPOS_BARCODE_TEXTBELOW:
                case MPosLabelHRI.MPOS_BARCODE_TEXTBELOW_FONTSIZE2:
                case MPosLabelHRI.MPOS_BARCODE_TEXTBELOW_FONTSIZE3:
                case MPosLabelHRI.MPOS_BARCODE_TEXTBELOW_FONTSIZE4:
                    printCommand += "1,";
                    break;
                case MPosLabelHRI.MPOS_BARCODE_TEXTABOVE:
                case MPosLabelHRI.MPOS_BARCODE_TEXTABOVE_FONTSIZE2:
                case MPosLabelHRI.MPOS_BARCODE_TEXTABOVE_FONTSIZE3:
                case MPosLabelHRI.MPOS_BARCODE_TEXTABOVE_FONTSIZE4:
                    printCommand += "2,";
                    break;
                default:
                    printCommand += "0,";
                    break;
            }
            // As in the other methods, the data goes in unchanged between quotes and the command
            // ends with CR LF.
            printCommand += "'" + data + "'\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : printCommand = " + printCommand);
            var writeBytes = Encoding.UTF8.GetBytes(printCommand);
            var result = await _MPosConnection.writeAsync(DeviceID, writeBytes, true, true, 3000u);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodePlessey : written bytes = " + result);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodePlessey : END");
            // A write result of zero or less maps to 1000, the same mapping the other draw methods
            // use.
            if (result <= 0)
            {
                return 1000;
            }
            else
            {
                return 0;
            }
        }
    }
    /// <summary>
    /// @endcond
    /// </summary>
}
