/*
 * Builds label-printer commands for three drawing operations (a TLC39 barcode, an RSS barcode and
 * vector-font text) and writes them to the open device. Each method does the same steps in order:
 * it returns MPOS_FAIL_NO_OPEN if IsOpen is false, checks its enum-valued arguments against the
 * enum's defined values, clamps the numeric arguments into range, and builds one comma-separated
 * command line ending in CR LF. It then sends the bytes through _MPosConnection.writeAsync for
 * DeviceID. A written count of zero or less becomes MPOS_FAIL_WRITE. The methods share only the
 * connection, the device id, the open flag and, for text, the ICS and CodePage settings.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Text;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        /// <summary>
        /// Builds and sends a TLC39 barcode command ("B3" header with type letter T) and returns an
        /// MPosResult code. Only rotation is checked as an enum member. Every other number is
        /// clamped rather than rejected, so bad sizes still print with the nearest allowed value.
        /// The data is not checked, and an empty string gives an empty quoted field.
        /// </summary>
        public async Task<int> drawBarcodeTLC39(
            string data, 
            int xPos,
            int yPos,
            int narrowWidth,
            int wideWidth,
            int height,
            int rowHeightOfMicroPDF417,
            int narrowWidthOfMicroPDF417,
            int rotation
            )
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : narrowWidth = " + narrowWidth + ", wideWidth = " + wideWidth);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : height = " + height + ", narrowWidthOfMicroPDF417 = " + narrowWidthOfMicroPDF417);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : rowHeightOfMicroPDF417 = " + rowHeightOfMicroPDF417 + ", rotation = " + rotation);

            // The open check comes first, so a closed device reports MPOS_FAIL_NO_OPEN even when
            // rotation is also invalid.
            if (false == this.IsOpen) {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }
            else if (
                (Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation) == false)
            ) {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            } 
            else {

                string printCommand;
                // Coordinates below zero become 0. The bar sizes and heights below have a floor of
                // 1, so a zero or negative size never reaches the printer.
                if (0 > xPos)
                {
                    xPos = 0;
                }    
                if (0 > yPos)
                {
                    yPos = 0;
                }    
                if (1 > narrowWidth)
                {
                    narrowWidth = 1;
                }    
                if (1 > wideWidth)
                {
                    wideWidth = 1;
                }
                if (1 > height)
                {
                    height = 1;
                }    
                if (1 > rowHeightOfMicroPDF417)
                {
                    rowHeightOfMicroPDF417 = 1;
                }
                // Row height is held to 1–255, so 300 becomes 255 and 0 becomes 1. The MicroPDF417
                // narrow width is held to 1–10, so 15 becomes 10.
                if (255 < rowHeightOfMicroPDF417)
                {
                    rowHeightOfMicroPDF417 = 255;
                }
                if (1 > narrowWidthOfMicroPDF417)
                {
                    narrowWidthOfMicroPDF417 = 1;
                }    
                if (10 < narrowWidthOfMicroPDF417)
                {
                    narrowWidthOfMicroPDF417 = 10;
                }    

                // Field order is fixed by the command: x, y, T, narrow, wide, height, row height,
                // MicroPDF417 narrow width, rotation, then the quoted data.
                printCommand = "B3";
                // For example, xPos 10, yPos 20, narrow 2, wide 5, height 40, row height 4 and
                // MicroPDF417 narrow 2 give "B310,20,T,2,5,40,4,2,". The rotation number and
                // "'ABC'\r\n" for data "ABC" follow.
                printCommand += xPos.ToString() + "," + yPos.ToString() +",";
                printCommand += "T" +",";
                printCommand += narrowWidth.ToString()  +",";
                printCommand += wideWidth.ToString()  +",";
                printCommand += height.ToString()  +",";
                printCommand += rowHeightOfMicroPDF417.ToString()  + ",";
                printCommand += narrowWidthOfMicroPDF417.ToString()  +",";
                printCommand += rotation.ToString() + ",";
                // The data sits between single quotes and goes through unchanged. The CR LF ends
                // the command line.
                printCommand += "'" + data + "'\r\n";

                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : printCommand = " + printCommand);
                // The whole command, data included, is UTF-8 encoded, so a non-ASCII character in
                // data is sent as several bytes.
                var byteData = Encoding.UTF8.GetBytes(printCommand);
                var wroteSize = await _MPosConnection.writeAsync(DeviceID, byteData, true, true, 3000);
                MPosDebug.WriteLine("PrinterImplementation drawBarcodeTLC39 : written bytes = " + wroteSize);
                MPosDebug.WriteLine("PrinterImplementation drawBarcodeTLC39 : END");

                // Only a written count of zero or less counts as failure, so a partial write still
                // returns success.
                if (0 >= wroteSize) { 
                    return MPosResult.MPOS_FAIL_WRITE; 
                }

            }

            return MPosResult.MPOS_SUCCESS;
        }


        /// <summary>
        ///     Print RSS in the standard label.
        /// </summary>
        /// <param name="data"> Data. </param>
        /// <param name="xPos">The x coordinate. Unit: dot. </param>
        /// <param name="yPos">The y coordinate. Unit: dot. </param>
        /// <param name="barcodeType"> Barcode type. See MPosLabelRSSType.</param>
        /// <param name="magnification">Magnification. Unit: number of magnifications. 1 - 10. </param>
        /// <param name="separatorHeight">Height of separator for composite barcode. Unit: Dot. 1 - 2. </param>
        /// <param name="barcodeHeight">Height of barcode. Unit: Dot. </param>
        /// <param name="segmentWidth">Length of Segment: in expand stack or stack. 1 - 22.</param>
        /// <param name="rotation">Barcode rotation. See MPosLabelRotation. </param>
        /// <returns> 0 : Successful.
        ///           other : Failed.  Please check return code.
        /// </returns>
        public async Task<int> drawBarcodeRSS(
            string data, 
            int xPos,
            int yPos,
            int barcodeType,
            int magnification,
            int separatorHeight,
            int barcodeHeight,
            int segmentWidth,
            int rotation
            )
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : magnification = " + magnification + ", separatorHeight = " + separatorHeight);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : barcodeHeight = " + barcodeHeight + ", segmentWidth = " + segmentWidth);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : rotation = " + rotation);

            if (false == this.IsOpen) {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // Both checks are computed before testing, and either one failing gives the same
            // MPOS_FAIL_INVALID_PARAMETER result. barcodeType goes into the command unchanged once
            // it matches an MPosLabelRSSType value.
            bool[] checkArray = new bool[] {
                Enum.GetValues(typeof(MPosLabelRSSType)).Cast<int>().Any(x => x == barcodeType),
                Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation),
            };
            if (checkArray.All(x => x) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            } 
            else {


                string printCommand;
                if (0 > xPos)
                {
                    xPos = 0;
                }    
                if (0 > yPos)
                {
                    yPos = 0;
                }
                // Unlike the TLC39 heights, barcode height may be 0, and only negatives are raised
                // to 0.
                if (0 > barcodeHeight)
                {
                    barcodeHeight = 0;
                }    
                // These limits follow the documented ranges: segment width 1–22, separator height
                // 1–2 and magnification 1–10. For example, segmentWidth 30 is sent as 22 and
                // magnification 0 as 1.
                if (1 > segmentWidth)
                {
                    segmentWidth = 1;
                }    
                if (22 < segmentWidth)
                {
                    segmentWidth = 22;
                }    
                if (1 > separatorHeight)
                {
                    separatorHeight = 1;
                }
                if (2 < separatorHeight)
                {
                    separatorHeight = 2;
                }    
                if (1 > magnification)
                {
                    magnification = 1;
                }    
                if (10 < magnification)
                {
                    magnification = 10;
                }

                // The header matches the TLC39 command except for the type letter R. The fields
                // after it are barcode type, magnification, separator height, barcode height,
                // segment width and rotation, then the quoted data.
                printCommand = "B3";
                printCommand += xPos.ToString() + "," + yPos.ToString() +",";
                printCommand += "R" +",";
                printCommand += barcodeType.ToString() + ",";
                printCommand += magnification.ToString() +",";
                printCommand += separatorHeight.ToString() +",";
                printCommand += barcodeHeight.ToString() +",";
                printCommand += segmentWidth.ToString() +",";
                printCommand += rotation.ToString() + ",";
                printCommand += "'" + data + "'\r\n";

                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : printCommand = " + printCommand);
                var byteData = Encoding.UTF8.GetBytes(printCommand);
                var wroteSize = await _MPosConnection.writeAsync(DeviceID, byteData, true, true, 3000);
                MPosDebug.WriteLine("PrinterImplementation drawBarcodeRSS : written bytes = " + wroteSize);
                MPosDebug.WriteLine("PrinterImplementation drawBarcodeRSS : END");

                if (0 >= wroteSize) { 
                    return MPosResult.MPOS_FAIL_WRITE; 
                }

            }

            return MPosResult.MPOS_SUCCESS;
        }

        /// <summary>
        /// Builds and sends a vector-font text command ("V" header) and returns an MPosResult code.
        /// The command header is ASCII-encoded, while the text itself is encoded with a code page
        /// chosen by fontSelection, so the two parts are joined as bytes rather than as a string.
        /// </summary>
        public async Task<int> drawTextVectorFont(
            string data,
            int xPos,
            int yPos,
            char fontSelection,
            int fontWidth,
            int fontHeight,
            int rightSpace,
            int rotation,
            bool reverse,
            bool bold,
            bool italic,
            bool rightToLeft,
            int alignment
        )
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : fontSelection = " + fontSelection + ", fontWidth = " + fontWidth + ", fontHeight = " + fontHeight);
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : rightSpace = " + rightSpace + ", rotation = " + rotation + ", reverse = " + reverse);
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : bold = " + bold + ", italic = " + italic + ", rightToLeft = " + rightToLeft +  ", alignment = " + alignment);
            
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : test-start");
            
            if (false == this.IsOpen) {
                MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : test-0");
            bool[] checkArray = { true, true, true };
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : test-1");
            // fontSelection is a char, so its numeric character code is compared with the enum
            // values. The command later writes the character itself, so a member whose value is 65
            // appears in the command as "A".
            checkArray[0] = Enum.GetValues(typeof(MPosLabelVectorFont)).Cast<int>().Any(x => x == fontSelection);
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : test-2");
            checkArray[1] = Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation);
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : test-3");
            checkArray[2] = Enum.GetValues(typeof(MPosLabelAlignment)).Cast<int>().Any(x => x == alignment);
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : test-4");
            if (checkArray.All(x => x) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // check pram end

            string printCommand;

            if (0 > xPos)
            {
                xPos = 0;
            }    
            if (0 > yPos)
            {
                yPos = 0;
            }    
            // Font sizes of zero or less become 1, and positive sizes have no upper limit here.
            if (0 >= fontWidth)
            {
                fontWidth = 1;
            }    
            if (0 >= fontHeight)
            {
                fontHeight = 1;
            }    

            
            // The string from getCharSetSelectCommand, built from the current ICS and CodePage, is
            // placed before the "V" header, so it is sent in the same write as the text command.
            printCommand = this.getCharSetSelectCommand((int)this.ICS, (int)this.CodePage) + "V";
            printCommand += xPos.ToString() + "," + yPos.ToString() + ",";
            printCommand += fontSelection.ToString() + ",";
            printCommand += fontWidth.ToString() + ",";
            printCommand += fontHeight.ToString() + ",";
            // Right spacing always carries an explicit sign. 3 is written as "+3,", 0 as "+0,",
            // and -3 is negated and written as "-3,".
            if(0 <= rightSpace) {
                printCommand += "+" + rightSpace.ToString() + ",";
            } else {
                rightSpace *= -1;
                printCommand += "-" + rightSpace.ToString()+ ",";
            }
            
            // The three style flags are always present, in the order bold, reverse, italic. Each
            // is written as its letter (B, R, I) or as N when off, so turning all three off gives
            // "N,N,N,".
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
            
            if (true == italic) {
                printCommand += "I" + ",";
            } else {
                printCommand += "N" + ",";
            }
            
            printCommand += rotation.ToString() + ",";

            // The alignment field is written only for left-to-right text. With rightToLeft set,
            // the command has no alignment letter and goes straight from rotation to "1,".
            if (false == rightToLeft) {
                switch((MPosLabelAlignment) alignment) {
                    case MPosLabelAlignment.MPOS_LABEL_ALIGNMENT_LEFT :     printCommand += "L" + ","; break;
                    case MPosLabelAlignment.MPOS_LABEL_ALIGNMENT_RIGHT :    printCommand += "R" + ","; break;
                    case MPosLabelAlignment.MPOS_LABEL_ALIGNMENT_CENTER :   printCommand += "C" + ","; break;
                    default: break;
                }
            }
            
            if (true == rightToLeft)
            {
                printCommand += "1" + ",";
            }
            else
            {
                printCommand += "0" + ",";
            }
            
            printCommand += "'";
                
            byte[] text = null;
            // The numbers are standard Windows code pages: 950 Big5, 936 GB2312, 932 Shift-JIS,
            // 949 Korean and 1252 Western European, the last shared by both OCR fonts. ASCII
            // passes -1 to getEncodedTextData.
            switch ((MPosLabelVectorFont) fontSelection)
            {
                case MPosLabelVectorFont.MPOS_LABEL_VECTOR_FONT_BIG5:
                    MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : MPOS_CODEPAGE_CHINA_BIG5");
                    text = getEncodedTextData(data, 950);
                    break;
                case MPosLabelVectorFont.MPOS_LABEL_VECTOR_FONT_GB2312:
                    MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : MPOS_CODEPAGE_CHINA_GB2312");
                    text = getEncodedTextData(data, 936);
                    break;
                case MPosLabelVectorFont.MPOS_LABEL_VECTOR_FONT_SHIFT_JIS:
                    MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : MPOS_CODEPAGE_JAPAN_SHIFTJIS");
                    text = getEncodedTextData(data, 932);
                    break;
                case MPosLabelVectorFont.MPOS_LABEL_VECTOR_FONT_KS5601:
                    MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : MPOS_CODEPAGE_KOREA_KS5601");
                    text = getEncodedTextData(data, 949);
                    break;
                case MPosLabelVectorFont.MPOS_LABEL_VECTOR_FONT_ASCII:
                    text = getEncodedTextData(data, -1);
                    break;
                case MPosLabelVectorFont.MPOS_LABEL_VECTOR_FONT_OCR_A:
                    MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : MPOS_LABEL_VECTOR_FONT_OCR");
                    text = getEncodedTextData(data, 1252);
                    break;
                case MPosLabelVectorFont.MPOS_LABEL_VECTOR_FONT_OCR_B:
                    MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : MPOS_LABEL_VECTOR_FONT_OCR");
                    text = getEncodedTextData(data, 1252);
                    break;
                default:
                    break;
            }

            int ret = MPosResult.MPOS_SUCCESS;
            // text stays null only when no case above matched. In that case the write is skipped
            // and ret keeps its initial success value.
            if (null != text)
            {
                // The final bytes are the ASCII header (which ends with the opening quote), then
                // the encoded text, then the closing quote with CR LF.
                var byteData = MPosByteArrayHelper.concat(
                    Encoding.ASCII.GetBytes(printCommand),
                    text,
                    Encoding.ASCII.GetBytes("'\r\n")
                );
                var wroteSize = await _MPosConnection.writeAsync(DeviceID, byteData, true, true, 3000);
                MPosDebug.WriteLine("PrinterImplementation drawTextVectorFont : written bytes = " + wroteSize);
                // A failed write only sets ret, so the END log line is still written before the
                // method returns.
                if (0 >= wroteSize) { ret = MPosResult.MPOS_FAIL_WRITE; }
            }
            MPosDebug.WriteLine("PrinterImplementation drawTextVectorFont : END");

            return ret;
        }
    }
}
