/*
 * Sends media and print-setting commands to an open label printer over the shared _MPosConnection,
 * addressed to DeviceID. Each public method follows the same path: it checks IsOpen, validates or
 * clamps its arguments, builds a two-letter ASCII command with comma-separated values, appends CR
 * LF, and writes it with writeAsync. Return codes are shared across methods: 0 on success, 1002
 * when the device is not open, 1004 when a character argument fails the enum check, and 1000 when
 * the write reports zero or fewer bytes. The methods do not depend on being called in any order
 * among themselves.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    /// <summary>
    /// Implementation for label printer
    /// </summary>
    partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {

        #region interface methods
        /// <summary>
        /// Set length
        /// </summary>
        /// <param name="labelLength">label length</param>
        /// <param name="gapLength">gap length</param>
        /// <param name="mediaType">media type</param>
        /// <param name="offsetLength">offset length</param>
        /// <returns>result</returns>
        public async Task<int> setLength(int labelLength, int gapLength, char mediaType, int offsetLength)
        {
            // Stays 0 unless the write below reports no bytes written.
            int ret = 0;

            MPosDebug.WriteLine("LabelPrinterImplementation setLength : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setLength : labelLength = " + labelLength + ", gapLength = " + gapLength);
            MPosDebug.WriteLine("LabelPrinterImplementation setLength : mediaType = " + mediaType + ", offsetLength = " + offsetLength);

            // This check runs before argument validation, so a closed device returns 1002 even
            // when mediaType is also invalid.
            if (!this.IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setLength : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setLength : END");
                return 1002;
            }

            // The char is compared with the numeric values of the enum members, so a character
            // passes only if some member's value equals its character code. For example, 'C'
            // passes only if a member has the value 67.
            if (!Enum.GetValues(typeof(MPosLabelMediaType)).Cast<int>().Any(x => x == mediaType))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setLength : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation setLength : END");
                return 1004;
            }

            // The model-specific maximum from getMaxLength is the first upper bound on
            // labelLength. Values at or below it pass unchanged.
            int maxLabelLength = this.getMaxLength(this._ModelName);
            if (labelLength > maxLabelLength)
                labelLength = maxLabelLength;

            // For every accepted media type except 'C', known models get a second, fixed cap: 3200
            // for SPP-L3000, SPP-L310, XM7-20 and XM7-30, and 4000 for the other listed models.
            // Trim lets a model name with surrounding spaces still match. Unknown names keep only
            // the getMaxLength cap. For example, SPP-L310 with labelLength 3500 after the first
            // cap becomes 3200, but stays 3500 when mediaType is 'C'.
            if (mediaType != 'C')
            {
                switch (this._ModelName.Trim())
                {
                    case "SPP-L3000":
                        labelLength = (labelLength > 3200) ? 3200 : labelLength;
                        break;
                    case "SPP-L310":
                        labelLength = (labelLength > 3200) ? 3200 : labelLength;
                        break;
                    case "SPP-L4000":
                        labelLength = (labelLength > 4000) ? 4000 : labelLength;
                        break;
                    case "SPP-L410":
                        labelLength = (labelLength > 4000) ? 4000 : labelLength;
                        break;
                    case "SPP-L410II":
                        labelLength = (labelLength > 4000) ? 4000 : labelLength;
                        break;
                    case "SPP-C200":
                        labelLength = (labelLength > 4000) ? 4000 : labelLength;
                        break;
                    case "XM7-40":
                        labelLength = (labelLength > 4000) ? 4000 : labelLength;
                        break;
                    case "XM7-40R":
                        labelLength = (labelLength > 4000) ? 4000 : labelLength;
                        break;
                    case "XM7-20":
                        labelLength = (labelLength > 3200) ? 3200 : labelLength;
                        break;
                    case "XM7-30":
                        labelLength = (labelLength > 3200) ? 3200 : labelLength;
                        break;
                    default:
                        break;
                }
            }

            // Negative values are clamped to 0 last, so labelLength ends at 0 or more even if an
            // earlier cap produced a negative bound.
            if (labelLength < 0)
                labelLength = 0;
            if (gapLength < 0)
                gapLength = 0;
            if (offsetLength < 0)
                offsetLength = 0;

            // mediaType is appended as a character, not as its code. For example, (800, 24, 'C',
            // 0) builds "SL800,24,C,0" and goes out as "SL800,24,C,0\r\n".
            string message = "SL";
            message += labelLength + ",";
            message += gapLength + ",";
            message += mediaType + ",";
            message += offsetLength;

            // Only the returned byte count is checked. Any exception thrown by writeAsync
            // propagates to the caller instead of becoming a return code.
            int writtenBytes = await this._MPosConnection.writeAsync(this.DeviceID, Encoding.ASCII.GetBytes(message + "\r\n"), true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation setLength : written bytes = " + writtenBytes);
            MPosDebug.WriteLine("PrinterImplementation setLength : END");
            // Any positive count counts as success, even one smaller than the message length.
            if (writtenBytes <= 0)
                ret = 1000;

            return ret;
        }

        /// <summary>
        /// Set width
        /// </summary>
        /// <param name="labelWidth">label width</param>
        /// <returns>result</returns>
        public async Task<int> setWidth(int labelWidth)
        {
            // Width has no upper limit here, unlike setLength. Only negative values are changed.
            int ret = 0;

            MPosDebug.WriteLine("LabelPrinterImplementation setWidth : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setWidth : labelWidth = " + labelWidth);

            if (!this.IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setWidth : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setWidth : END");
                return 1002;
            }

            // For example, -5 is sent as "SW0\r\n" and 832 as "SW832\r\n".
            if (labelWidth < 0)
                labelWidth = 0;

            string message = "SW";
            message += labelWidth;

            int writtenBytes = await this._MPosConnection.writeAsync(this.DeviceID, Encoding.ASCII.GetBytes(message + "\r\n"), true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation setWidth : written bytes = " + writtenBytes);
            MPosDebug.WriteLine("PrinterImplementation setWidth : END");
            if (writtenBytes <= 0)
                ret = 1000;

            return ret;
        }

        /// <summary>
        /// Set speed
        /// </summary>
        /// <param name="speed">speed</param>
        /// <returns>result</returns>
        public async Task<int> setSpeed(int speed)
        {
            // Speed is only floored at 0. Any larger value is passed to the printer unchanged.
            int ret = 0;

            MPosDebug.WriteLine("LabelPrinterImplementation setSpeed : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setSpeed : speed = " + speed);

            if (!this.IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setSpeed : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setSpeed : END");
                return 1002;
            }

            // For example, -1 becomes "SS0\r\n" and 4 becomes "SS4\r\n".
            if (speed < 0)
                speed = 0;

            string message = "SS";
            message += speed;

            int writtenBytes = await this._MPosConnection.writeAsync(this.DeviceID, Encoding.ASCII.GetBytes(message + "\r\n"), true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation setSpeed : written bytes = " + writtenBytes);
            MPosDebug.WriteLine("PrinterImplementation setSpeed : END");
            if (writtenBytes <= 0)
                ret = 1000;

            return ret;
        }

        /// <summary>
        /// Set backfeed option
        /// </summary>
        /// <param name="bEnable">enable</param>
        /// <param name="stepQuantity">step quantity</param>
        /// <returns>result</returns>
        public async Task<int> setBackFeedOption(bool bEnable, int stepQuantity)
        {
            // stepQuantity is used only when bEnable is true.
            int ret = 0;

            MPosDebug.WriteLine("LabelPrinterImplementation setBackFeedOption : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setBackFeedOption : bEnable = " + bEnable);
            MPosDebug.WriteLine("LabelPrinterImplementation setBackFeedOption : stepQuantity = " + stepQuantity);

            if (!this.IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setBackFeedOption : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setBackFeedOption : END");
                return 1002;
            }

            // Unlike the numeric arguments of the other methods, stepQuantity is not clamped. For
            // example, (true, 10) builds "SF1,10" and (true, -3) builds "SF1,-3". With bEnable
            // false the command is "SF0" whatever stepQuantity is.
            string message = "SF";
            if (bEnable)
            {
                message += "1,";
                message += stepQuantity;
            }
            else
            {
                message += "0";
            }

            int writtenBytes = await this._MPosConnection.writeAsync(this.DeviceID, Encoding.ASCII.GetBytes(message + "\r\n"), true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation setBackFeedOption : written bytes = " + writtenBytes);
            MPosDebug.WriteLine("PrinterImplementation setBackFeedOption : END");
            if (writtenBytes <= 0)
                ret = 1000;

            return ret;
        }

        /// <summary>
        /// Set buffer mode
        /// </summary>
        /// <param name="doubleBufferEnable">enable</param>
        /// <returns>result</returns>
        public async Task<int> setBufferMode(bool doubleBufferEnable)
        {
            // No argument validation is needed because the flag maps directly to one of two
            // commands.
            int ret = 0;

            MPosDebug.WriteLine("LabelPrinterImplementation setBufferMode : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setBufferMode : doubleBufferEnable = " + doubleBufferEnable);

            if (!this.IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setBufferMode : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setBufferMode : END");
                return 1002;
            }

            // true builds "SB1\r\n" and false builds "SB0\r\n".
            string message = "SB";
            if (doubleBufferEnable)
                message += "1";
            else
                message += "0";

            int writtenBytes = await this._MPosConnection.writeAsync(this.DeviceID, Encoding.ASCII.GetBytes(message + "\r\n"), true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation setBufferMode : written bytes = " + writtenBytes);
            MPosDebug.WriteLine("PrinterImplementation setBufferMode : END");
            if (writtenBytes <= 0)
                ret = 1000;

            return ret;
        }

        /// <summary>
        /// Set margin
        /// </summary>
        /// <param name="horizontalMargin">horizontal margin</param>
        /// <param name="verticalMargin">vertical margin</param>
        /// <returns>result</returns>
        public async Task<int> setMargin(int horizontalMargin, int verticalMargin)
        {
            // Each margin is floored at 0 independently, with no upper bound.
            int ret = 0;

            MPosDebug.WriteLine("LabelPrinterImplementation setMargin : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setMargin : horizontalMargin = " + horizontalMargin + ", verticalMargin = " + verticalMargin);

            if (!this.IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setMargin : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setMargin : END");
                return 1002;
            }

            // For example, (10, -4) is sent as "SM10,0\r\n".
            if (horizontalMargin < 0)
                horizontalMargin = 0;
            if (verticalMargin < 0)
                verticalMargin = 0;

            string message = "SM";
            message += horizontalMargin + ",";
            message += verticalMargin;

            int writtenBytes = await this._MPosConnection.writeAsync(this.DeviceID, Encoding.ASCII.GetBytes(message + "\r\n"), true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation setMargin : written bytes = " + writtenBytes);
            MPosDebug.WriteLine("PrinterImplementation setMargin : END");
            if (writtenBytes <= 0)
                ret = 1000;

            return ret;
        }

        /// <summary>
        /// Set printing type
        /// </summary>
        /// <param name="printingType">printing type</param>
        /// <returns>result</returns>
        public async Task<int> setPrintingType(char printingType)
        {
            // The same open-then-enum order as setLength applies, so a closed device returns 1002
            // before printingType is checked.
            int ret = 0;

            MPosDebug.WriteLine("LabelPrinterImplementation setPrintingType : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setPrintingType : printingType = " + printingType);

            if (!this.IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setPrintingType : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setPrintingType : END");
                return 1002;
            }

            // As in setLength, the char's code must equal the numeric value of some
            // MPosLabelPrintingType member. Otherwise the method returns 1004 and writes nothing.
            if (!Enum.GetValues(typeof(MPosLabelPrintingType)).Cast<int>().Any(x => x == printingType))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setPrintingType : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation setPrintingType : END");
                return 1004;
            }

            // The validated character follows "ST" directly, with no separator or numeric
            // conversion.
            string message = "ST" + printingType;

            int writtenBytes = await this._MPosConnection.writeAsync(this.DeviceID, Encoding.ASCII.GetBytes(message + "\r\n"), true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation setPrintingType : written bytes = " + writtenBytes);
            MPosDebug.WriteLine("PrinterImplementation setPrintingType : END");
            if (writtenBytes <= 0)
                ret = 1000;

            return ret;
        }
        #endregion
    }
}
