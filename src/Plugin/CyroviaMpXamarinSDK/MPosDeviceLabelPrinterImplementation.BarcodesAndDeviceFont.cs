/*
 * Builds text commands for barcodes and device-font text and writes them to the label printer over
 * the shared connection. Every method follows the same path. It returns MPOS_FAIL_NO_OPEN when
 * IsOpen is false, then checks its enum-typed arguments against their declared values. Coordinates
 * and sizes are clamped to minimums rather than rejected, and the fields are appended with commas
 * to a command string. That string is encoded and sent with _MPosConnection.writeAsync using
 * DeviceID. The text method also puts a character-set selection built from ICS and CodePage in
 * front of its command, and it encodes the text separately with getEncodedTextData.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        /// <summary>
        /// Here hri is an int, while drawBarcodePDF417 and drawBarcodeIMB take hri as a bool.
        /// Callers cannot reuse one hri value across these methods. Sends
        /// "B1&lt;x&gt;,&lt;y&gt;,&lt;type&gt;,&lt;narrow&gt;,&lt;wide&gt;,&lt;height&gt;,&lt;rotation&gt;,&lt;hri&gt;,&lt;quiet zone&gt;,'&lt;data&gt;'\r\n".
        /// </summary>
        public async Task<int> drawBarcode1D(string data, int xPos, int yPos, int barcodeType, int widthNarrow, int widthWide, int height, int hri, int quietZoneWidth, int rotation)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos + ", barcodeType = " + barcodeType);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : widthNarrow = " + widthNarrow + ", widthWide = " + widthWide + ", height = " + height);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : hri = " + hri + ", quietZoneWidth = " + quietZoneWidth + ", rotation = " + rotation);
            // The open check runs before any argument check, so a closed device reports
            // MPOS_FAIL_NO_OPEN even when the arguments are also invalid.
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }
            // Both checks fill this array and are tested together, so a failing rotation, a
            // failing hri or both give the same single invalid-parameter result; the initial true
            // values are always overwritten before the test.
            bool[] isParameterCheck = new bool[] { true, true };
            // Enum.GetValues cast to int compares raw numbers, so any int declared in
            // MPosLabelRotation passes and any other int fails.
            isParameterCheck[0] = (Enum.GetValues(typeof(MPosLabelRotation))).Cast<int>().Any(x => x == rotation);
            isParameterCheck[1] = (Enum.GetValues(typeof(MPosLabelHRI))).Cast<int>().Any(x => x == hri);
            if (isParameterCheck.All(x => x == true) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }
            // Out-of-range positions and sizes are clamped, not rejected: xPos = -5 becomes 0 and
            // widthNarrow = 0 becomes 1, and the command is still sent.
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
            // The quiet zone may be 0, while the widths and height have a floor of 1.
            if (quietZoneWidth < 0)
            {
                quietZoneWidth = 0;
            }
            // The x value follows B1 with no separator; for example data "123", x 10, y 20, type
            // 0, narrow 2, wide 4, height 50, rotation 0, hri 0 and quiet zone 0 give
            // B110,20,0,2,4,50,0,0,0,'123' followed by CR LF.
            string printCommand = "B1";
            printCommand += xPos.ToString() + "," + yPos.ToString() + ",";
            // barcodeType is not validated and is written exactly as given.
            printCommand += barcodeType.ToString() + ",";
            printCommand += widthNarrow.ToString() + ",";
            printCommand += widthWide.ToString() + ",";
            printCommand += height.ToString() + ",";
            // Rotation comes before hri in this command, which is the reverse of their order in
            // the parameter list.
            printCommand += rotation.ToString() + ",";
            printCommand += hri.ToString() + ",";
            printCommand += quietZoneWidth.ToString() + ",";
            // The data is placed between single quotes exactly as given, and CR LF ends the
            // command line.
            printCommand += "'" + data + "'\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : printCommand = " + printCommand);
            // Here the whole command, data included, is encoded as UTF-8, whereas
            // drawTextDeviceFont encodes its text through getEncodedTextData.
            var writeBytes = Encoding.UTF8.GetBytes(printCommand);
            // The two true flags and the 3000 timeout are passed the same way by every method
            // here; the returned value is logged and tested as a count of written bytes.
            var result = await _MPosConnection.writeAsync(DeviceID, writeBytes, true, true, 3000u);
            MPosDebug.WriteLine("PrinterImplementation drawBarcode1D : written bytes = " + result);
            MPosDebug.WriteLine("PrinterImplementation drawBarcode1D : END");
            // Zero or a negative count becomes MPOS_FAIL_WRITE; any positive count is reported as
            // success, with no comparison against writeBytes.Length.
            if (result <= 0)
            {
                return MPosResult.MPOS_FAIL_WRITE;
            }
            else
            {
                return MPosResult.MPOS_SUCCESS;
            }
        }

        /// <summary>
        /// This hri is a bool, unlike the int hri of drawBarcode1D, Code49, MSI and Plessey. Sends
        /// "B2&lt;x&gt;,&lt;y&gt;,P,&lt;rows&gt;,&lt;columns&gt;,&lt;error correction&gt;,&lt;compression&gt;,&lt;0/1&gt;,&lt;origin&gt;,&lt;module width&gt;,&lt;bar height&gt;,&lt;rotation&gt;,'&lt;data&gt;'\r\n".
        /// </summary>
        public async Task<int> drawBarcodePDF417(string data, int xPos, int yPos, int maximumRowCount, int maximumColumnCount, int errorCorrectionLevel, int dataCompressionMethod, bool hri, int barcodeOriginPoint, int moduleWidth, int barHeight, int rotation)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePDF417 : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePDF417 : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePDF417 : maximumRowCount = " + maximumRowCount + ", maximumColumnCount = " + maximumColumnCount + ", errorCorrectionLevel = " + errorCorrectionLevel);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePDF417 : dataCompressionMethod = " + dataCompressionMethod + ", hri = " + hri + ", barcodeOriginPoint = " + barcodeOriginPoint);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePDF417 : moduleWidth = " + moduleWidth + ", barHeight = " + barHeight + ", rotation = " + rotation);
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePDF417 : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePDF417 : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }
            // Only rotation is checked here, because hri is a bool; the row, column,
            // error-correction, compression and origin values are sent unchecked.
            if ((Enum.GetValues(typeof(MPosLabelRotation))).Cast<int>().Any(x => x == rotation) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePDF417 : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePDF417 : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }
            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }
            // moduleWidth and barHeight are clamped to at least 1, but maximumRowCount and
            // maximumColumnCount are written as given, including 0 or negative values.
            if (moduleWidth < 1)
            {
                moduleWidth = 1;
            }
            if (barHeight < 1)
            {
                barHeight = 1;
            }
            string printCommand = "B2";
            printCommand += xPos.ToString() + "," + yPos.ToString() + ",";
            // The fixed letter P after the position separates this form of the shared B2 command
            // from the Q form that drawBarcodeQRCode builds.
            printCommand += "P,";
            printCommand += maximumRowCount.ToString() + ",";
            printCommand += maximumColumnCount.ToString() + ",";
            printCommand += errorCorrectionLevel.ToString() + ",";
            printCommand += dataCompressionMethod.ToString() + ",";
            // The bool becomes 1 or 0 and sits between the compression field and the origin point.
            if (hri == true)
            {
                printCommand += "1,";
            }
            else
            {
                printCommand += "0,";
            }
            printCommand += barcodeOriginPoint.ToString() + ",";
            printCommand += moduleWidth.ToString() + ",";
            printCommand += barHeight.ToString() + ",";
            // Here rotation is the last field before the data, while in drawBarcode1D hri and the
            // quiet zone still follow it.
            printCommand += rotation.ToString() + ",";
            printCommand += "'" + data + "'\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePDF417 : printCommand = " + printCommand);
            var writeBytes = Encoding.UTF8.GetBytes(printCommand);
            var result = await _MPosConnection.writeAsync(DeviceID, writeBytes, true, true, 3000u);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodePDF417 : written bytes = " + result);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodePDF417 : END");
            if (result <= 0)
            {
                return MPosResult.MPOS_FAIL_WRITE;
            }
            else
            {
                return MPosResult.MPOS_SUCCESS;
            }
        }

        /// <summary>
        /// Sends "B2&lt;x&gt;,&lt;y&gt;,Q,&lt;model&gt;,&lt;error correction&gt;,&lt;size&gt;,&lt;rotation&gt;,'&lt;data&gt;'\r\n".
        /// </summary>
        public async Task<int> drawBarcodeQRCode(string data, int xPos, int yPos, int size, int model, int errorCorrectionLevel, int rotation)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQRCode : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQRCode : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQRCode : size = " + size + ", model = " + model + ", errorCorrectionLevel = " + errorCorrectionLevel + ", rotation = " + rotation);
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQRCode : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQRCode : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }
            // Only rotation is validated; model and errorCorrectionLevel reach the printer
            // unchecked.
            if ((Enum.GetValues(typeof(MPosLabelRotation))).Cast<int>().Any(x => x == rotation) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQRCode : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQRCode : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }
            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }
            // A size of 0 or less is sent as 1.
            if (size < 1)
            {
                size = 1;
            }
            string printCommand = "B2";
            printCommand += xPos.ToString() + "," + yPos.ToString() + ",";
            printCommand += "Q,";
            // The command orders the fields model, error correction, size, unlike the parameter
            // order size, model, errorCorrectionLevel; for example size 4, model 2, level 1,
            // rotation 0 at x 10, y 20 give B210,20,Q,2,1,4,0,'abc' for data abc.
            printCommand += model.ToString() + ",";
            printCommand += errorCorrectionLevel.ToString() + ",";
            printCommand += size.ToString() + ",";
            printCommand += rotation.ToString() + ",";
            printCommand += "'" + data + "'\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQRCode : printCommand = " + printCommand);
            var writeBytes = Encoding.UTF8.GetBytes(printCommand);
            var result = await _MPosConnection.writeAsync(DeviceID, writeBytes, true, true, 3000u);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeQRCode : written bytes = " + result);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeQRCode : END");
            if (result <= 0)
            {
                return MPosResult.MPOS_FAIL_WRITE;
            }
            else
            {
                return MPosResult.MPOS_SUCCESS;
            }
        }

        /// <summary>
        /// checkDigitSelection and printCheckDigit are separate arguments, and both are sent as
        /// given. The HRI field is coded as in drawBarcodePlessey. Sends
        /// "B3&lt;x&gt;,&lt;y&gt;,M,&lt;narrow&gt;,&lt;wide&gt;,&lt;height&gt;,&lt;check digit selection&gt;,&lt;0/1&gt;,&lt;rotation&gt;,&lt;0/1/2&gt;,'&lt;data&gt;'\r\n".
        /// </summary>
        public async Task<int> drawBarcodeMSI(string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, int checkDigitSelection, bool printCheckDigit, int hri, int rotation)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMSI : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMSI : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMSI : narrowWidth = " + narrowWidth + ", wideWidth = " + wideWidth + ", height = " + height);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMSI : checkDigitSelection = " + checkDigitSelection + ", printCheckDigit = " + printCheckDigit + ", hri = " + hri + ", rotation = " + rotation);
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMSI : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMSI : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }
            // hri is validated against MPosLabelHRI here, so the switch below only ever receives
            // declared HRI values.
            bool[] isParameterCheck = new bool[] { true, true };
            isParameterCheck[0] = (Enum.GetValues(typeof(MPosLabelRotation))).Cast<int>().Any(x => x == rotation);
            isParameterCheck[1] = (Enum.GetValues(typeof(MPosLabelHRI))).Cast<int>().Any(x => x == hri);
            if (isParameterCheck.All(x => x == true) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMSI : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMSI : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }
            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }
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
            // MSI uses the B3 command with the fixed letter M and has no quiet-zone field.
            string printCommand = "B3";
            printCommand += xPos.ToString() + "," + yPos.ToString() + ",";
            printCommand += "M,";
            printCommand += narrowWidth.ToString() + ",";
            printCommand += wideWidth.ToString() + ",";
            printCommand += height.ToString() + ",";
            // checkDigitSelection is written without validation, and printCheckDigit follows it as
            // 1 or 0.
            printCommand += checkDigitSelection.ToString() + ",";
            if (printCheckDigit == true)
            {
                printCommand += "1,";
            }
            else
            {
                printCommand += "0,";
            }
            // As in drawBarcode1D, rotation comes before the HRI field.
            printCommand += rotation.ToString() + ",";
            // The HRI value is reduced to three codes: every text-below variant, whatever its font
            // size, sends 1; every text-above variant sends 2; any other declared value sends 0.
            // The font-size part of the enum is therefore not transmitted.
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
            printCommand += "'" + data + "'\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMSI : printCommand = " + printCommand);
            var writeBytes = Encoding.UTF8.GetBytes(printCommand);
            var result = await _MPosConnection.writeAsync(DeviceID, writeBytes, true, true, 3000u);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeMSI : written bytes = " + result);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeMSI : END");
            if (result <= 0)
            {
                return MPosResult.MPOS_FAIL_WRITE;
            }
            else
            {
                return MPosResult.MPOS_SUCCESS;
            }
        }

        /// <summary>
        /// This has no italic parameter, so rightToLeft is the eleventh argument here and the
        /// twelfth in drawTextVectorFont. A positional call copied from the vector variant does not
        /// compile, because it has one argument too many. Like drawTextVectorFont, the command
        /// starts with the character-set selection and the text is encoded with the current
        /// CodePage: "T&lt;x&gt;,&lt;y&gt;,&lt;font&gt;,&lt;w&gt;,&lt;h&gt;,&lt;±rs&gt;,&lt;B/N&gt;,&lt;R/N&gt;,&lt;rot&gt;,[&lt;L/R/C&gt;,]&lt;0/1&gt;,'&lt;text&gt;'\r\n".
        /// </summary>
        public async Task<int> drawTextDeviceFont(string data, int xPos, int yPos, char fontSelection, int fontWidth, int fontHeight, int rightSpace, int rotation, bool reverse, bool bold, bool rightToLeft, int alignment)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextDeviceFont : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextDeviceFont : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextDeviceFont : fontSelection = " + fontSelection + ", fontWidth = " + fontWidth + ", fontHeight = " + fontHeight);
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextDeviceFont : rightSpace = " + rightSpace + ", rotation = " + rotation + ", reverse = " + reverse);
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextDeviceFont : bold = " + bold + ", rightToLeft = " + rightToLeft + ", alignment = " + alignment);

            // The same open-before-validation order as the barcode methods applies here.
            if (false == this.IsOpen) {
                MPosDebug.WriteLine("LabelPrinterImplementation drawTextDeviceFont : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawTextDeviceFont : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }
            // Alignment is validated even when rightToLeft is true, although in that case the
            // alignment field is not sent.
            bool[] checkArray = { true, true };
            checkArray[0] = Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation);
            checkArray[1] = Enum.GetValues(typeof(MPosLabelAlignment)).Cast<int>().Any(x => x == alignment);
            if (checkArray.All(x => x) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawTextDeviceFont : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawTextDeviceFont : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            string printCommand;

            // Positions are clamped at 0, but rightSpace is not clamped because a negative spacing
            // is written with its own sign below.
            if (0 > xPos)
            {
                xPos = 0;
            }
            if (0 > yPos)
            {
                yPos = 0;
            }
            // The test 0 >= fontWidth turns 0 or any negative width into 1, the same floor the
            // barcode methods use for their sizes.
            if (0 >= fontWidth)
            {
                fontWidth = 1;
            }
            if (0 >= fontHeight)
            {
                fontHeight = 1;
            }

            // The character-set selection from ICS and CodePage goes ahead of T in the same
            // string, so both reach the device in one write.
            printCommand = this.getCharSetSelectCommand((int)this.ICS, (int)this.CodePage) + "T";
            printCommand += xPos.ToString() + "," + yPos.ToString() + ",";
            // fontSelection is a char, so ToString writes the character itself; '3' writes 3.
            printCommand += fontSelection.ToString() + ",";
            printCommand += fontWidth.ToString() + ",";
            printCommand += fontHeight.ToString() + ",";
            // The spacing always carries an explicit sign: 2 gives +2, 0 gives +0, and -3 is
            // negated and written as -3.
            if (0 <= rightSpace) {
                printCommand += "+" + rightSpace.ToString() + ",";
            } else {
                rightSpace *= -1;
                printCommand += "-" + rightSpace.ToString() + ",";
            }

            // Bold is written before reverse, the opposite of their parameter order, and N is the
            // off value for both.
            if (true == bold) {
                printCommand += "B" + ",";
            } else {
                printCommand += "N" + ",";
            }

            if (true == reverse) {
                printCommand += "R" + ",";
            } else {
                printCommand += "N" + ",";
            }

            printCommand += rotation.ToString() + ",";

            // An alignment letter is written only when rightToLeft is false; with rightToLeft true
            // the field is left out entirely, so the command has one field fewer.
            if (false == rightToLeft) {
                switch ((MPosLabelAlignment) alignment) {
                    case MPosLabelAlignment.MPOS_LABEL_ALIGNMENT_LEFT :     printCommand += "L" + ","; break;
                    case MPosLabelAlignment.MPOS_LABEL_ALIGNMENT_RIGHT :    printCommand += "R" + ","; break;
                    case MPosLabelAlignment.MPOS_LABEL_ALIGNMENT_CENTER :   printCommand += "C" + ","; break;
                    default: break;
                }
            }

            // The right-to-left flag is always written, as 1 or 0, directly before the quoted
            // text.
            if (true == rightToLeft)
            {
                printCommand += "1" + ",";
            }
            else
            {
                printCommand += "0" + ",";
            }

            // The opening quote ends the ASCII part of the command, and the text bytes are
            // appended separately after it.
            printCommand += "'";

            // The text is encoded by getEncodedTextData with -1 passed as given; when that call
            // returns null, nothing is written.
            byte[] text = getEncodedTextData(data, -1);

            // ret keeps MPOS_SUCCESS unless the write below reports zero or fewer bytes.
            int ret = MPosResult.MPOS_SUCCESS;
            if (null != text)
            {
                // The command prefix and the closing quote with CR LF are ASCII, the middle holds
                // the bytes returned by getEncodedTextData, and all three are joined into one
                // buffer that is sent in a single write.
                var byteData = MPosByteArrayHelper.concat(
                    Encoding.ASCII.GetBytes(printCommand),
                    text,
                    Encoding.ASCII.GetBytes("'\r\n")
                );
                // The write uses the same flags and the same 3000 timeout as the barcode methods,
                // with the timeout given as an int literal here.
                var wroteSize = await _MPosConnection.writeAsync(DeviceID, byteData, true, true, 3000);
                MPosDebug.WriteLine("PrinterImplementation drawTextDeviceFont : written bytes = " + wroteSize);
                // As in the barcode methods, only a count of zero or less counts as a failed
                // write.
                if (0 >= wroteSize) { ret = MPosResult.MPOS_FAIL_WRITE; }
            }
            MPosDebug.WriteLine("PrinterImplementation drawTextDeviceFont : END");

            return ret;
        }
    }
}
