/*
 * Sends setting and circle-drawing commands to a label printer as short ASCII text lines. Each
 * method takes the same path: it first checks IsOpen, then checks its arguments against an enum or
 * limits them to a range, then builds a command from a fixed prefix and its values. The command is
 * ended with CR LF and written through _MPosConnection.writeAsync to DeviceID. The byte count that
 * comes back is turned into an MPOS_ERROR_CODE, so the device must be opened before any of these
 * calls can send anything.
 */
using System;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter , MPosControllerDevices
    {
        /// <summary>
        /// Sets the Penetration
        /// </summary>
        /// <param name="density">0 to 20</param>
        public async Task<int> setDensity(int density)
        {
            // Starts at 0, but every path that reaches the end sets it again, so this value is
            // never returned.
            int errCode = 0;
            MPosDebug.WriteLine("LabelPrinterImplementation setDensity : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setDensity : density = " + density.ToString());

            // Returns before any command is built, so nothing is written to a device that is not
            // open.
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setDensity : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setDensity : END");
                return (int)MPOS_ERROR_CODE.MPOS_FAIL_NO_OPEN;
            }

            // Out-of-range values are limited to the range rather than rejected. For example, 25
            // becomes 20 and -3 becomes 0.
            if (density < 0) density = 0;
            if (density > 20) density = 20;

            string sendCmd = "SD";
            sendCmd += density.ToString();
            // The number is written in plain decimal with no padding, so density 5 sends "SD5\r\n"
            // and density 20 sends "SD20\r\n".
            int written = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(sendCmd + "\r\n"), true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation setDensity : written bytes = " + written.ToString());
            MPosDebug.WriteLine("PrinterImplementation setDensity : END");


            // Any positive count is taken as success, even if fewer bytes were written than the
            // command holds. Zero or a negative result is reported as a write failure.
            if (written <= 0)
                errCode = (int)MPOS_ERROR_CODE.MPOS_FAIL_PRINTER_WRITE;
            else
                errCode = (int)MPOS_ERROR_CODE.MPOS_SUCCESS;

            return errCode;
        }


        /// <summary>
        /// Sets the Label printing direction
        /// </summary>
        /// <param name="orientation">A value of MPosLabelOrientation</param>
        public async Task<int> setOrientation(char orientation)
        {
            int errCode = 0;
            MPosDebug.WriteLine("LabelPrinterImplementation setOrientation : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setOrientation : orientation = " + orientation.ToString());

            // Same open check as setDensity, made before the orientation is looked at.
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setOrientation : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setOrientation : END");
                return (int)MPOS_ERROR_CODE.MPOS_FAIL_NO_OPEN;
            }

            // Is the data correct?
            if (Enum.GetValues(typeof(MPosLabelOrientation)).Cast<int>().Any(x => x == orientation) == false)
            {
                // Reached when the character code of orientation equals no value of
                // MPosLabelOrientation. The char is widened to int for this test, so an enum value
                // of 66 matches 'B'.
                MPosDebug.WriteLine("LabelPrinterImplementation setOrientation : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation setOrientation : END");
                return (int)MPOS_ERROR_CODE.MPOS_FAIL_INVALID_PARAMETER;
            }

            // The character itself is appended, not its numeric code, so an accepted 'B' is sent
            // as "SOB\r\n".
            string sendCmd = "SO";
            sendCmd += orientation.ToString();
            int written = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(sendCmd + "\r\n"), true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation setOrientation : written bytes = " + written.ToString());
            MPosDebug.WriteLine("PrinterImplementation setOrientation : END");


            if (written <= 0)
                errCode = (int)MPOS_ERROR_CODE.MPOS_FAIL_PRINTER_WRITE;
            else
                errCode = (int)MPOS_ERROR_CODE.MPOS_SUCCESS;

            return errCode;
        }


        /// <summary>
        /// Sets the Offset variable
        /// </summary>
        /// <param name="offset">-100 to 100</param>
        public async Task<int> setOffset(int offset)
        {
            // setOffset follows the same steps as setDensity, but its range is signed.
            int errCode = 0;
            MPosDebug.WriteLine("LabelPrinterImplementation setOffset : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setOffset : offset = " + offset.ToString());

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setOffset : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setOffset : END");
                return (int)MPOS_ERROR_CODE.MPOS_FAIL_NO_OPEN;
            }


            // Limits the offset to -100..100, so -150 becomes -100 and 130 becomes 100.
            if (offset < -100) offset = -100;
            if (offset > 100) offset = 100;

            string sendCmd = "SA";

            // A non-negative offset is appended as it is, so 42 gives "SA42".
            if (offset >= 0)
                sendCmd += offset.ToString();
            else
            {
                // A negative offset is turned positive and then written with a leading minus sign.
                // For example, -150 is first limited to -100 and then sent as "SA-100".
                offset = offset * -1;
                sendCmd = sendCmd + "-" + offset.ToString();
            }

            int written = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(sendCmd + "\r\n"), true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation setOffset : written bytes = " + written.ToString());
            MPosDebug.WriteLine("PrinterImplementation setOffset : END");


            if (written <= 0)
                errCode = (int)MPOS_ERROR_CODE.MPOS_FAIL_PRINTER_WRITE;
            else
                errCode = (int)MPOS_ERROR_CODE.MPOS_SUCCESS;

            return errCode;
        }


        /// <summary>
        /// This command is used to set the adjustment of the cutting position
        /// </summary>
        /// <param name="cuttingPosition">-100 to 100</param>
        public async Task<int> setCuttingPosition(int cuttingPosition)
        {
            // setCuttingPosition repeats the setOffset logic under the "TA" prefix.
            int errCode = 0;
            MPosDebug.WriteLine("LabelPrinterImplementation setCuttingPosition : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setCuttingPosition : cuttingPosition = " + cuttingPosition.ToString());

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setCuttingPosition : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setCuttingPosition : END");
                return (int)MPOS_ERROR_CODE.MPOS_FAIL_NO_OPEN;
            }


            // Same signed range as setOffset, so cuttingPosition 250 becomes 100.
            if (cuttingPosition < -100) cuttingPosition = -100;
            if (cuttingPosition > 100) cuttingPosition = 100;

            string sendCmd = "TA";

            if (cuttingPosition >= 0)
                sendCmd += cuttingPosition.ToString();
            else
            {
                // Negative values are written with a leading minus sign. For example, -7 gives
                // "TA-7\r\n".
                cuttingPosition = cuttingPosition * -1;
                sendCmd = sendCmd + "-" + cuttingPosition.ToString();
            }

            int written = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(sendCmd + "\r\n"), true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation setCuttingPosition : written bytes = " + written.ToString());
            MPosDebug.WriteLine("PrinterImplementation setCuttingPosition : END");


            if (written <= 0)
                errCode = (int)MPOS_ERROR_CODE.MPOS_FAIL_PRINTER_WRITE;
            else
                errCode = (int)MPOS_ERROR_CODE.MPOS_SUCCESS;

            return errCode;
        }


        /// <summary>
        /// This command is used to set the automatic cutter.
        /// </summary>
        public async Task<int> setAutoCutter(Boolean enable, int period = 1)
        {
            // setAutoCutter has no range limit apart from a floor on period.
            int errCode = 0;
            MPosDebug.WriteLine("LabelPrinterImplementation setAutoCutter : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setAutoCutter : enable = " + enable.ToString() + ", period = " + period);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setAutoCutter : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setAutoCutter : END");
                return (int)MPOS_ERROR_CODE.MPOS_FAIL_NO_OPEN;
            }

            // Zero or negative periods become 1, so period -4 is sent as 1. No upper limit is
            // applied.
            if (period <= 0) period = 1;

            // When enabled, the command is "CUTy," followed by the period, so period 3 gives
            // "CUTy,3". When disabled it is just "CUTn" and the period is not sent.
            string sendCmd = "CUT";
            if (enable == true)
                sendCmd = sendCmd + "y" + "," + period.ToString();
            else
                sendCmd = sendCmd + "n";

            // Uses the same write call and arguments as the other commands here.
            int written = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(sendCmd + "\r\n"), true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation setAutoCutter : written bytes = " + written.ToString());
            MPosDebug.WriteLine("PrinterImplementation setAutoCutter : END");


            // Same result mapping as the other setters: a positive byte count means success.
            if (written <= 0)
                errCode = (int)MPOS_ERROR_CODE.MPOS_FAIL_PRINTER_WRITE;
            else
                errCode = (int)MPOS_ERROR_CODE.MPOS_SUCCESS;

            return errCode;
        }

        /// <summary>
        /// This command is used to set the Circle Drawing.
        /// </summary>
        public async Task<int> drawCircle(int startPosX,
                               int startPosY,
                               int sizeSelection,
                               int multiplier)
        {
            // drawCircle checks sizeSelection first and only then limits the other values, so an
            // invalid size is rejected even when the other arguments are fine.
            int errCode = 0;
            MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : startPosX = " + startPosX + ", startPosY = " + startPosY + ", sizeSelection = " + sizeSelection + ", multiplier = " + multiplier);

            // Open check, made before any argument is looked at.
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : END");
                return (int)MPOS_ERROR_CODE.MPOS_FAIL_NO_OPEN;
            }

            // Is the data correct?
            if (Enum.GetValues(typeof(MPosLabelCircle)).Cast<int>().Any(x => x == sizeSelection) == false)
            {
                // Reached when sizeSelection equals no value of MPosLabelCircle. Unlike the
                // position and multiplier, it is not limited to a range.
                MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : END");
                return (int)MPOS_ERROR_CODE.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Negative coordinates are raised to 0. There is no upper limit, so large positions
            // are sent unchanged.
            if (startPosX < 0) startPosX = 0;
            if (startPosY < 0) startPosY = 0;

            // Limits multiplier to 1..4, so 0 becomes 1 and 7 becomes 4.
            if (multiplier < 1) multiplier = 1;
            if (multiplier > 4) multiplier = 4;



            // Builds "CD" followed by x, y, size and multiplier separated by commas. For example,
            // (10, -5, s, 7) is sent as "CD10,0," then s, then ",4".
            string sendCmd = "CD";
            sendCmd = sendCmd + startPosX.ToString() + ",";
            sendCmd = sendCmd + startPosY.ToString() + ",";
            sendCmd = sendCmd + sizeSelection.ToString() + ",";
            sendCmd = sendCmd + multiplier.ToString();

            // The command is ended with CR LF like the others and written to the same DeviceID.
            int written = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(sendCmd + "\r\n"), true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation drawCircle : written bytes = " + written.ToString());
            MPosDebug.WriteLine("PrinterImplementation drawCircle : END");


            // A zero or negative count returns MPOS_FAIL_PRINTER_WRITE, and any positive count
            // returns MPOS_SUCCESS.
            if (written <= 0)
                errCode = (int)MPOS_ERROR_CODE.MPOS_FAIL_PRINTER_WRITE;
            else
                errCode = (int)MPOS_ERROR_CODE.MPOS_SUCCESS;

            return errCode;
        }
    }
}
