/*
 * Sends RFID setup and tag-writing commands to an open label printer as single ASCII text lines.
 * Each RFID method returns MPOS_FAIL_NO_OPEN while IsOpen is false. Otherwise it validates or
 * clamps its arguments and builds a line of the form ">CODE,arg,arg...\r\n". It then hands the
 * bytes to the shared _MPosConnection under this.DeviceID. The byte count reported by writeAsync
 * becomes MPOS_SUCCESS or MPOS_FAIL_WRITE. No call order between these methods is enforced here;
 * each command stands alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;
using System.Threading.Tasks;

using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices.WindowsRuntime;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    /// <summary>
    /// device api support
    /// </summary>
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        /// <summary>
        /// Sends the RFID transponder position as a signed integer after "&gt;RFTP,". For example,
        /// -5 and 12 produce "&gt;RFTP,-5\r\n" and "&gt;RFTP,12\r\n".
        /// </summary>
        public async Task<int> setRFIDPosition(int transPosition)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPosition : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPosition : transPosition = " + transPosition);
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPosition : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPosition : END");
                return (int)Result.MPOS_FAIL_NO_OPEN;
            }
            string printCommand = ">RFTP,";
            // A negative position is negated and the minus sign is added back by hand. For
            // ordinary values the text matches what ToString would give directly.
            if (transPosition >= 0)
            {
                printCommand = printCommand + transPosition.ToString();
            }
            else
            {
                transPosition = transPosition * -1;
                printCommand = printCommand + "-" + transPosition.ToString();
            }
            printCommand = printCommand + "\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPosition : printCommand = " + printCommand);

            // Encoding.ASCII turns any non-ASCII character into '?'. The same pattern of write and
            // result mapping repeats in every command method below.
            int result = await _MPosConnection.writeAsync(this.DeviceID, System.Text.Encoding.ASCII.GetBytes(printCommand), true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation setRFIDPosition : written bytes = " + result);
            MPosDebug.WriteLine("PrinterImplementation setRFIDPosition : END");
            // A reported byte count of zero or less is treated as a failed write.
            return (result > 0 ? (int)Result.MPOS_SUCCESS : (int)Result.MPOS_FAIL_WRITE);
        }

        /// <summary>
        /// Sends old and new access and kill passwords in one "&gt;RFZ," command. The passwords are
        /// not checked for length or content before sending.
        /// </summary>
        public async Task<int> setRFIDPassword(string oldAccessPwd, string oldKillPwd, string newAccessPwd, string newKillPwd)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPassword : START");
            // The debug output masks the passwords so that their values never reach the log.
            MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPassword : " +
                                "oldAccessPwd = ***" +
                                ", oldKillPwd = ***" +
                                ", newAccessPwd = ***" +
                                ", newKillPwd = ***");
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPassword : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPassword : END");
                return (int)Result.MPOS_FAIL_NO_OPEN;
            }
            // All four values go inside a single pair of single quotes, separated by commas. For
            // example, "a", "b", "c", "d" gives ">RFZ,'a,b,c,d'\r\n".
            string printCommand = ">RFZ,";
            printCommand = printCommand + "'" + oldAccessPwd + ",";
            printCommand = printCommand + oldKillPwd + ",";
            printCommand = printCommand + newAccessPwd + ",";
            printCommand = printCommand + newKillPwd + "'\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPassword : printCommand = >RFZ,'***'");

            int result = await _MPosConnection.writeAsync(this.DeviceID, System.Text.Encoding.ASCII.GetBytes(printCommand), true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation setRFIDPassword : written bytes = " + result);
            MPosDebug.WriteLine("PrinterImplementation setRFIDPassword : END");
            return (result > 0 ? (int)Result.MPOS_SUCCESS : (int)Result.MPOS_FAIL_WRITE);
        }

        /// <summary>
        /// Configures the transponder type, retry count, label count and radio power with one
        /// "&gt;RFS," command. The type must be valid, while the three counts are clamped instead
        /// of rejected.
        /// </summary>
        public async Task<int> setupRFID(int rfidType, int numberOfRetries, int numberOfLabel, int radioPower)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setupRFID : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setupRFID : " +
                                "rfidType = " + rfidType +
                                ", numberOfRetries = " + numberOfRetries +
                                ", numberOfLabel = " + numberOfLabel +
                                ", radioPower = " + radioPower);
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setupRFID : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setupRFID : END");
                return (int)Result.MPOS_FAIL_NO_OPEN;
            }
            // The type must equal one of the integer values of MPosLabelRfidTransponderType. Any
            // other number returns MPOS_FAIL_INVALID_PARAMETER before anything is sent.
            if (System.Enum.GetValues(typeof(MPosLabelRfidTransponderType)).Cast<int>().Any(x => x == rfidType) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setupRFID : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation setupRFID : END");
                return (int)Result.MPOS_FAIL_INVALID_PARAMETER;
            }
            // Retries are clamped into 1..10, so 0 becomes 1 and 15 becomes 10.
            if (numberOfRetries < 1)
            {
                numberOfRetries = 1;
            }
            else if (numberOfRetries > 10)
            {
                numberOfRetries = 10;
            }
            // The label count is clamped into 1..5, so 7 becomes 5.
            if (numberOfLabel < 1)
            {
                numberOfLabel = 1;
            }
            else if (numberOfLabel > 5)
            {
                numberOfLabel = 5;
            }
            // Radio power is clamped into 0..30, so 40 becomes 30 and -3 becomes 0.
            if (radioPower < 0)
            {
                radioPower = 0;
            }
            else if (radioPower > 30)
            {
                radioPower = 30;
            }
            // With retries 0, labels 7 and power 40, the arguments after the type are sent as
            // "1,5,30".
            string printCommand = ">RFS,";
            printCommand = printCommand + rfidType + "," + numberOfRetries + ",";
            printCommand = printCommand + numberOfLabel + "," + radioPower + "\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation setupRFID : printCommand = " + printCommand);

            int result = await _MPosConnection.writeAsync(this.DeviceID, System.Text.Encoding.ASCII.GetBytes(printCommand), true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation setupRFID : written bytes = " + result);
            MPosDebug.WriteLine("PrinterImplementation setupRFID : END");
            return (result > 0 ? (int)Result.MPOS_SUCCESS : (int)Result.MPOS_FAIL_WRITE);
        }

        /// <summary>
        /// Declares the EPC field layout. fieldSizes is a comma-separated list of integer sizes,
        /// and their sum must equal totalSize.
        /// </summary>
        public async Task<int> setEPCDataStructure(int totalSize, string fieldSizes)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setEPCDataStructure : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setEPCDataStructure : " +
                                "dataType = " + totalSize +
                                ", fieldSizes = " + fieldSizes);
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setEPCDataStructure : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setEPCDataStructure : END");
                return (int)Result.MPOS_FAIL_NO_OPEN;
            }
            // Each comma-separated piece goes through int.Parse. An empty string, an empty piece
            // or a non-numeric piece throws FormatException, which is not caught here, so the
            // method faults instead of returning a result code.
            string[] sizes = fieldSizes.Split(',');
            int fieldSizeTotal = 0;
            foreach (string s in sizes)
            {
                fieldSizeTotal += int.Parse(s);
            }
            // For example, "8,16,8" sums to 32. A totalSize of 32 passes, while 30 returns
            // MPOS_FAIL_INVALID_PARAMETER without sending anything.
            if (totalSize != fieldSizeTotal)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setEPCDataStructure : fieldCount = " + fieldSizeTotal);
                MPosDebug.WriteLine("LabelPrinterImplementation setEPCDataStructure : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation setEPCDataStructure : END");
                return (int)Result.MPOS_FAIL_INVALID_PARAMETER;
            }
            // The list goes out as the caller wrote it, quoted. With 32 and "8,16,8" the line is
            // ">RFES,32,'8,16,8'\r\n".
            string printCommand = ">RFES,";
            printCommand = printCommand + totalSize + ",";
            printCommand = printCommand + "'" + fieldSizes + "'\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation setEPCDataStructure : printCommand = " + printCommand);

            int result = await _MPosConnection.writeAsync(this.DeviceID, System.Text.Encoding.ASCII.GetBytes(printCommand), true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation setEPCDataStructure : written bytes = " + result);
            MPosDebug.WriteLine("PrinterImplementation setEPCDataStructure : END");
            return (result > 0 ? (int)Result.MPOS_SUCCESS : (int)Result.MPOS_FAIL_WRITE);
        }

        /// <summary>
        /// Writes data to a tag with one "&gt;RFW," command. dataType picks the encoding and
        /// decides whether block and length fields appear.
        /// </summary>
        public async Task<int> writeRFID(int dataType, int startingBlockNumber, int dataLength, string data)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation writeRFID : START");
            MPosDebug.WriteLine("LabelPrinterImplementation writeRFID : " +
                                "dataType = " + dataType +
                                ", startingBlockNumber = " + startingBlockNumber +
                                ", dataLength = " + dataLength +
                                ", data = " + data);
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation writeRFID : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation writeRFID : END");
                return (int)Result.MPOS_FAIL_NO_OPEN;
            }
            // dataType must match a value of MPosLabelRfidDataType before the switch below can
            // cast it.
            if (System.Enum.GetValues(typeof(MPosLabelRfidDataType)).Cast<int>().Any(x => x == dataType) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation writeRFID : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation writeRFID : END");
                return (int)Result.MPOS_FAIL_INVALID_PARAMETER;
            }
            // For ASCII and both hex types, the caller's dataLength is replaced by a length worked
            // out from data, so data must not be null. ASCII counts characters, so "ABC" gives 3.
            // Hex counts two characters per byte, so "0A1B2C" gives 3. Any other type keeps the
            // dataLength it was given.
            switch ((MPosLabelRfidDataType)dataType)
            {
                case MPosLabelRfidDataType.MPOS_LABEL_RFID_DATA_TYPE_ASCII:
                    dataLength = data.Length;
                    break;
                case MPosLabelRfidDataType.MPOS_LABEL_RFID_DATA_TYPE_HEX:
                case MPosLabelRfidDataType.MPOS_LABEL_RFID_DATA_TYPE_USER_HEX:
                    dataLength = data.Length / 2;
                    break;
            }
            // The starting block is clamped into 4..10, so 2 becomes 4 and 12 becomes 10.
            if (startingBlockNumber < 4)
            {
                startingBlockNumber = 4;
            }
            else if (startingBlockNumber > 10)
            {
                startingBlockNumber = 10;
            }
            string printCommand = ">RFW,";
            // The type goes on the line as the single character whose code is dataType, not as its
            // decimal digits.
            printCommand = printCommand + (char)dataType + ",";
            // The EPC type leaves out the block and length fields, giving
            // ">RFW,<type>,'data'\r\n". Other types give ">RFW,<type>,4,3,'ABC'\r\n" for ASCII
            // "ABC" at block 2.
            if (dataType != (int)MPosLabelRfidDataType.MPOS_LABEL_RFID_DATA_TYPE_EPC)
            {
                printCommand = printCommand + startingBlockNumber + "," + dataLength + ",";
            }
            printCommand = printCommand + "'" + data + "'\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation writeRFID : printCommand = " + printCommand);

            int result = await _MPosConnection.writeAsync(this.DeviceID, System.Text.Encoding.ASCII.GetBytes(printCommand), true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation writeRFID : written bytes = " + result);
            MPosDebug.WriteLine("PrinterImplementation writeRFID : END");
            return (result > 0 ? (int)Result.MPOS_SUCCESS : (int)Result.MPOS_FAIL_WRITE);
        }

        /// <summary>
        /// Sends the fixed lock command "&gt;RFLK,\r\n", which takes no arguments. Only the open
        /// check can stop it.
        /// </summary>
        public async Task<int> lockRFID()
        {
            MPosDebug.WriteLine("LabelPrinterImplementation lockRFID : START");
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation lockRFID : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation lockRFID : END");
                return (int)Result.MPOS_FAIL_NO_OPEN;
            }
            string printCommand = ">RFLK,";
            printCommand = printCommand + "\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation lockRFID : printCommand = " + printCommand);

            int result = await _MPosConnection.writeAsync(this.DeviceID, System.Text.Encoding.ASCII.GetBytes(printCommand), true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation lockRFID : written bytes = " + result);
            MPosDebug.WriteLine("PrinterImplementation lockRFID : END");
            return (result > 0 ? (int)Result.MPOS_SUCCESS : (int)Result.MPOS_FAIL_WRITE);
        }

        /// <summary>
        /// Sends the fixed calibration command "&gt;RFCP,\r\n", which takes no arguments. Like the
        /// lock command, it only checks that the device is open.
        /// </summary>
        public async Task<int> calibrateRFID()
        {
            MPosDebug.WriteLine("LabelPrinterImplementation calibrateRFID : START");
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation calibrateRFID : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation calibrateRFID : END");
                return (int)Result.MPOS_FAIL_NO_OPEN;
            }
            string printCommand = ">RFCP,";
            printCommand = printCommand + "\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation calibrateRFID : printCommand = " + printCommand);

            int result = await _MPosConnection.writeAsync(this.DeviceID, System.Text.Encoding.ASCII.GetBytes(printCommand), true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation calibrateRFID : written bytes = " + result);
            MPosDebug.WriteLine("PrinterImplementation calibrateRFID : END");
            return (result > 0 ? (int)Result.MPOS_SUCCESS : (int)Result.MPOS_FAIL_WRITE);
        }

        public async Task<int> _debug_channel_move_up()
        {
            return (int)Result.MPOS_FAIL_NOT_IMPLEMENTED;
        }
    }



}
