/*
 * Builds line-based text commands for a label printer and writes them to the device: one block
 * command and four barcode commands (MaxiCode, Data Matrix, Aztec, Code49). Each method follows
 * the same path. It logs its arguments and returns the not-open code if IsOpen is false. It then
 * rejects any enumerated argument that is not a defined value of its enum, and clamps numeric
 * arguments into range rather than rejecting them. Finally it builds a comma-separated command
 * ending in CR LF, encodes it and sends it through the shared _MPosConnection using this.DeviceID.
 * The only state read is IsOpen, DeviceID and the connection, so the methods need no particular
 * call order once the device is open.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Text;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK {
    internal partial class MPosDeviceLabelPrinterImplementation
        : MPosControllerLabelPrinter, MPosControllerDevices {
        /// <summary>
        /// Sends one "BD" command made of two corner points and the option character, plus a
        /// thickness field for two of the option groups. The open check runs before the option
        /// check, so a closed device reports not-open even when the option is also invalid.
        /// </summary>
        public async Task<Int32> drawBlock(
            Int32 startPosX, Int32 startPosY, Int32 endPosX, Int32 endPosY,
            char option = 'B', Int32 thickness = 2) {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : startPosX = " + startPosX.ToString()
                + ", startPosY = " + startPosY.ToString());
            MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : endPosX = " + endPosX.ToString()
                + ", endPosY = " + endPosY.ToString()
                + ", option = " + option.ToString()
                + ", thickness = " + thickness);

            if (!this.IsOpen) {
                // The device has not been opened yet.
                MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : END");
                return (Int32)MPosControllerResult.MPOS_FAIL_NO_OPEN;
            }

            // The char option widens to its character code in this comparison, so it passes only
            // when some MPosLabelBlock value equals that code. The switch below casts the same
            // enum members back to char.
            if (!Enum.GetValues(typeof(MPosLabelBlock)).Cast<Int32>().Any(x => x == option)) {
                // Parameter error
                MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : END");
                return (Int32)MPosControllerResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Negative coordinates are raised to 0 instead of failing. There is no upper bound, so
            // coordinates past the label edge are sent unchanged.
            if (startPosX < 0) {
                startPosX = 0;
            }
            if (startPosY < 0) {
                startPosY = 0;
            }
            if (endPosX < 0) {
                endPosX = 0;
            }
            if (endPosY < 0) {
                endPosY = 0;
            }
            // Thickness below 1 becomes 1, for example 0 or -4 both become 1. It is only written
            // out for the box and slope options.
            if (thickness < 1) {
                thickness = 1;
            }

            string printCommand = "";
            byte[] data = null;

            // With start (-5, 20) and end (200, 40), clamping gives the prefix "BD0,20,200,40,"
            // before the option is appended.
            printCommand = "BD";
            printCommand = printCommand + startPosX.ToString() + ","
                + startPosY.ToString() + ",";
            printCommand = printCommand + endPosX.ToString() + ","
                + endPosY.ToString() + ",";

            // The three line options end the command with the option character alone, while box
            // and slope append the option, a comma and the thickness. For example, thickness 3
            // gives "BD0,20,200,40,<option>,3".
            switch (option) {
                case (char)MPosLabelBlock.MPOS_LABEL_DRAW_BLOCK_OPTION_LINE_DELETE:
                case (char)MPosLabelBlock.MPOS_LABEL_DRAW_BLOCK_OPTION_LINE_EXCLUSIVE_OR:
                case (char)MPosLabelBlock.MPOS_LABEL_DRAW_BLOCK_OPTION_LINE_OVERWRITING:
                    printCommand = printCommand + option.ToString();
                    break;
                case (char)MPosLabelBlock.MPOS_LABEL_DRAW_BLOCK_OPTION_BOX:
                case (char)MPosLabelBlock.MPOS_LABEL_DRAW_BLOCK_OPTION_SLOPE:
                    printCommand = printCommand + option.ToString() + ",";
                    printCommand = printCommand + thickness.ToString();
                    break;
                // An option that passed the enum check but is not listed above leaves the command
                // ending in the trailing comma after endPosY.
                default:
                    break;
            }

            // Unlike the barcode methods, this command is encoded as ASCII; the CR LF marks the
            // end of the command line.
            data = Encoding.ASCII.GetBytes(printCommand + "\r\n");

            Int32 writeRet = await this._MPosConnection.writeAsync(
                this.DeviceID, data, true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation drawBlock : written bytes = " + writeRet.ToString());
            MPosDebug.WriteLine("PrinterImplementation drawBlock : END");

            // Only the sign of the write result is checked: zero or a negative value maps to a
            // general failure, and any positive value counts as success.
            if (writeRet <= 0) {
                return (Int32)MPosControllerResult.MPOS_FAIL_ERR_FAILURE;
            }

            return (Int32)MPosControllerResult.MPOS_SUCCESS;
        }


        /// <summary>
        /// Sends a MaxiCode barcode as a "B2" command with symbology letter "M", a mode and the
        /// quoted data. Only the mode is validated; the position is clamped.
        /// </summary>
        public async Task<Int32> drawBarcodeMaxiCode(
            string data,
            Int32 xPos,
            Int32 yPos,
            Int32 mode) {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : data = " + data
                + ", xPos = " + xPos
                + ", yPos = " + yPos);

            if (!this.IsOpen) {
                // The device has not been opened yet.
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : END");
                return (Int32)MPosControllerResult.MPOS_FAIL_NO_OPEN;
            }

            // The mode must be a defined MPosLabelMaxicodeMode value, and it is written as its
            // decimal number.
            if (!Enum.GetValues(typeof(MPosLabelMaxicodeMode)).Cast<Int32>().Any(x => x == mode)) {
                // Parameter error
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : END");
                return (Int32)MPosControllerResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Negative positions become 0, and there is no upper limit.
            if (xPos < 0) {
                xPos = 0;
            }
            if (yPos < 0) {
                yPos = 0;
            }

            string printCommand = "";
            byte[] printCommandData = null;

            // The x position follows "B2" with no separator. For example, x 50, y -3, mode m and
            // data "ABC" give "B250,0,M,m,'ABC'" plus CR LF.
            printCommand = "B2";
            printCommand += (xPos.ToString() + "," + yPos.ToString() + ",");
            printCommand += ("M" + ",");
            printCommand += (mode.ToString() + ",");
            // The data is placed between single quotes exactly as given. A null data concatenates
            // as an empty string, giving ''.
            printCommand += ("'" + data + "'\r\n");

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : printCommand = " + printCommand);

            // UTF-8 encoding lets non-ASCII characters in the data reach the device as multi-byte
            // sequences.
            printCommandData = Encoding.UTF8.GetBytes(printCommand);

            Int32 writeRet = await this._MPosConnection.writeAsync(
                this.DeviceID, printCommandData, true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeMaxiCode : written bytes = " + writeRet);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeMaxiCode : END");

            if (writeRet <= 0) {
                return (Int32)MPosControllerResult.MPOS_FAIL_ERR_FAILURE;
            }

            return (Int32)MPosControllerResult.MPOS_SUCCESS;
        }


        /// <summary>
        /// Sends a Data Matrix barcode as a "B2" command with symbology letter "D". Only rotation
        /// is validated; position and size are clamped.
        /// </summary>
        public async Task<Int32> drawBarcodeDataMatrix(
            string data,
            Int32 xPos,
            Int32 yPos,
            Int32 size,
            Boolean reverse,
            Int32 rotation) {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : data = " + data
                + ", xPos = " + xPos.ToString()
                + ", yPos = " + yPos.ToString());

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : size = " + size.ToString()
                + ", reverse = " + reverse.ToString());

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : rotation = " + rotation.ToString());

            if (!this.IsOpen) {
                // The device has not been opened yet.
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : END");
                return (Int32)MPosControllerResult.MPOS_FAIL_NO_OPEN;
            }

            // Rotation must be a defined MPosLabelRotation value and is written as its number.
            if (!Enum.GetValues(typeof(MPosLabelRotation)).Cast<Int32>().Any(x => x == rotation)) {
                // Parameter error
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : END");
                return (Int32)MPosControllerResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            if (xPos < 0) {
                xPos = 0;
            }
            if (yPos < 0) {
                yPos = 0;
            }

            // Size is limited to the range 1 to 4, so 0 becomes 1 and 9 becomes 4.
            if (size < 1) {
                size = 1;
            }
            if (size > 4) {
                size = 4;
            }

            string printCommand = "";
            byte[] printCommandData = null;

            // The field order is position, "D", size, the R or N flag, rotation, then the quoted
            // data. For example, size 9 with reverse true gives "B210,10,D,4,R,<rotation>,'...'".
            printCommand = "B2";
            printCommand += (xPos.ToString() + "," + yPos.ToString() + ",");
            printCommand += ("D" + ",");
            printCommand += (size.ToString() + ",");
            // The reverse flag is sent as the letter R when true and N when false.
            if (reverse) {
                printCommand += ("R" + ",");
            }
            else {
                printCommand += ("N" + ",");
            }
            printCommand += (rotation.ToString() + ",");
            printCommand += ("'" + data + "'\r\n");

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : printCommand = " + printCommand);

            printCommandData = Encoding.UTF8.GetBytes(printCommand);

            Int32 writeRet = await this._MPosConnection.writeAsync(
                this.DeviceID, printCommandData, true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeDataMatrix : written bytes = " + writeRet);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeDataMatrix : END");

            if (writeRet <= 0) {
                return (Int32)MPosControllerResult.MPOS_FAIL_ERR_FAILURE;
            }

            return (Int32)MPosControllerResult.MPOS_SUCCESS;
        }


        /// <summary>
        /// Sends an Aztec barcode as a "B2" command with symbology letter "A". Only rotation is
        /// validated; every numeric setting is clamped into its range instead.
        /// </summary>
        public async Task<Int32> drawBarcodeAztec(
            string data,
            Int32 xPos,
            Int32 yPos,
            Int32 size,
            Boolean extendedChannel,
            Int32 errorCorrectionLevel,
            Boolean menuSymbol,
            Int32 numberOfSymbols,
            string optionalID,
            Int32 rotation) {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : data = " + data
                + ", xPos = " + xPos.ToString()
                + ", yPos = " + yPos.ToString()
            + ", size = " + size.ToString());

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : extendedChannel = " + extendedChannel.ToString()
                + ",  errorCorrectionLevel = " + errorCorrectionLevel.ToString());

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : menuSymbol = " + menuSymbol.ToString()
                + ",  numberOfSymbols = " + numberOfSymbols.ToString());
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : optionalID = " + optionalID
                + ", rotation = " + rotation.ToString());

            if (!this.IsOpen) {
                // The device has not been opened yet.
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : END");
                return (Int32)MPosControllerResult.MPOS_FAIL_NO_OPEN;
            }

            if (!Enum.GetValues(typeof(MPosLabelRotation)).Cast<Int32>().Any(x => x == rotation)) {
                // Parameter error
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : END");
                return (Int32)MPosControllerResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            if (xPos < 0) {
                xPos = 0;
            }
            if (yPos < 0) {
                yPos = 0;
            }
            // The clamps hold size to 1–10, error correction to 0–300 and number of symbols to
            // 1–26. For example, size 12 becomes 10 and numberOfSymbols 0 becomes 1.
            if (size < 1) {
                size = 1;
            }
            if (size > 10) {
                size = 10;
            }

            if (errorCorrectionLevel < 0) {
                errorCorrectionLevel = 0;
            }
            if (errorCorrectionLevel > 300) {
                errorCorrectionLevel = 300;
            }

            if (numberOfSymbols < 1) {
                numberOfSymbols = 1;
            }
            if (numberOfSymbols > 26) {
                numberOfSymbols = 26;
            }

            string printCommand = "";
            byte[] printCommandData = null;

            // The field order is position, "A", size, extended-channel flag, error correction
            // level, menu flag, symbol count, optional ID, rotation, then the quoted data.
            printCommand = "B2";
            printCommand += (xPos.ToString() + "," + yPos.ToString() + ",");
            printCommand += ("A" + ",");
            printCommand += (size.ToString() + ",");
            // Both boolean settings are written as the digits 1 and 0 rather than as letters.
            if (extendedChannel) {
                printCommand += ("1" + ",");
            }
            else {
                printCommand += ("0" + ",");
            }
            printCommand += (errorCorrectionLevel.ToString() + ",");
            if (menuSymbol) {
                printCommand += ("1" + ",");
            }
            else {
                printCommand += ("0" + ",");
            }
            printCommand += (numberOfSymbols.ToString() + ",");
            // optionalID is written as given without checks. A null value concatenates as empty,
            // leaving an empty field between two commas, so the fields after it keep their
            // positions.
            printCommand += (optionalID + ",");
            printCommand += (rotation.ToString() + ",");
            printCommand += ("'" + data + "'\r\n");

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : printCommand = " + printCommand);

            printCommandData = Encoding.UTF8.GetBytes(printCommand);

            Int32 writeRet = await this._MPosConnection.writeAsync(
                this.DeviceID, printCommandData, true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeAztec : written bytes = " + writeRet);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeAztec : END");

            if (writeRet <= 0) {
                return (Int32)MPosControllerResult.MPOS_FAIL_ERR_FAILURE;
            }

            return (Int32)MPosControllerResult.MPOS_SUCCESS;
        }


        /// <summary>
        /// Sends a Code49 barcode as a "B2" command with symbology letter "K". Starting mode,
        /// rotation and HRI must each be defined values of their enums, checked in that order, and
        /// any failure returns the same invalid-parameter code.
        /// </summary>
        public async Task<Int32> drawBarcodeCode49(
            string data,
            Int32 xPos,
            Int32 yPos,
            Int32 widthNarrow,
            Int32 widthWide,
            Int32 height,
            Int32 hri,
            Int32 startingMode,
            Int32 rotation) {
            // The log line calls data.ToString(), unlike the other methods, which concatenate data
            // directly.
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCode49 : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCode49 : data = " + data.ToString()
                + ", xPos = " + xPos.ToString()
                + ", yPos = " + yPos.ToString()
            + ", widthNarrow = " + widthNarrow.ToString()
            + ",  widthWide = " + widthWide.ToString()
            + ",  height = " + height.ToString()
            + ", startingMode = " + startingMode.ToString()
            + ", rotation = " + rotation.ToString()
            + ", hri = " + hri.ToString());

            if (!this.IsOpen) {
                // The device has not been opened yet.
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCode49 : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCode49 : END");
                return (Int32)MPosControllerResult.MPOS_FAIL_NO_OPEN;
            }

            if (!Enum.GetValues(typeof(MPosLabelCodabarStartingMode)).Cast<Int32>().Any(x => x == startingMode)) {
                // Parameter error
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCode49 : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCode49 : END");
                return (Int32)MPosControllerResult.MPOS_FAIL_INVALID_PARAMETER;
            }
            if (!Enum.GetValues(typeof(MPosLabelRotation)).Cast<Int32>().Any(x => x == rotation)) {
                // Parameter error
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCode49 : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCode49 : END");
                return (Int32)MPosControllerResult.MPOS_FAIL_INVALID_PARAMETER;
            }
            if (!Enum.GetValues(typeof(MPosLabelHRI)).Cast<Int32>().Any(x => x == hri)) {
                // Parameter error
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCode49 : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCode49 : END");
                return (Int32)MPosControllerResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Positions below 0 become 0, and widths and height below 1 become 1; none of them has
            // an upper limit.
            if (xPos < 0) {
                xPos = 0;
            }
            if (yPos < 0) {
                yPos = 0;
            }
            if (widthNarrow < 1) {
                widthNarrow = 1;
            }
            if (widthWide < 1) {
                widthWide = 1;
            }
            if (height < 1) {
                height = 1;
            }

            string printCommand = "";
            byte[] printCommandData = null;

            // The field order is position, "K", narrow width, wide width, height, starting mode,
            // rotation, HRI, then the quoted data. For example, widths 0 and 3 with height 20 give
            // "B2<x>,<y>,K,1,3,20,<mode>,<rotation>,<hri>,'...'".
            printCommand = "B2";
            printCommand += (xPos.ToString() + "," + yPos.ToString() + ",");
            printCommand += ("K" + ",");
            printCommand += (widthNarrow.ToString() + ",");
            printCommand += (widthWide.ToString() + ",");
            printCommand += (height.ToString() + ",");
            printCommand += (startingMode.ToString() + ",");
            printCommand += (rotation.ToString() + ",");
            printCommand += (hri.ToString() + ",");
            printCommand += ("'" + data + "'\r\n");

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCode49 : printCommand = " + printCommand);

            printCommandData = Encoding.UTF8.GetBytes(printCommand);

            // As in the other methods, a write result of zero or less becomes a general failure,
            // and any positive result counts as success.
            Int32 writeRet = await this._MPosConnection.writeAsync(
                this.DeviceID, printCommandData, true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeCodabar : written bytes = " + writeRet);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeCodabar : END");

            if (writeRet <= 0) {
                return (Int32)MPosControllerResult.MPOS_FAIL_ERR_FAILURE;
            }

            return (Int32)MPosControllerResult.MPOS_SUCCESS;
        }
    }
}
