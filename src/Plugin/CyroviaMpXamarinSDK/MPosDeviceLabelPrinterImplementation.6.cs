using System;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.UI;
using Windows.UI.Xaml.Media.Imaging;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

using Windows.UI.Xaml;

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
            int errCode = 0;
            MPosDebug.WriteLine("LabelPrinterImplementation setDensity : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setDensity : density = " + density.ToString());

            // Each command checks IsOpen first and returns MPOS_FAIL_NO_OPEN without writing
            // anything.
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setDensity : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setDensity : END");
                return (int)MPOS_ERROR_CODE.MPOS_FAIL_NO_OPEN;
            }

            // Out-of-range densities are clamped rather than rejected. For example, 25 is sent as
            // "SD20" and -3 as "SD0".
            if (density < 0) density = 0;
            if (density > 20) density = 20;

            string sendCmd = "SD";
            sendCmd += density.ToString();
            // Every text command ends in CR LF. A written count of 0 or less is reported as
            // MPOS_FAIL_PRINTER_WRITE.
            int written = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(sendCmd + "\r\n"), true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation setDensity : written bytes = " + written.ToString());
            MPosDebug.WriteLine("PrinterImplementation setDensity : END");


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

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setOrientation : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setOrientation : END");
                return (int)MPOS_ERROR_CODE.MPOS_FAIL_NO_OPEN;
            }

            // Is the data correct?
            if (Enum.GetValues(typeof(MPosLabelOrientation)).Cast<int>().Any(x => x == orientation) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setOrientation : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation setOrientation : END");
                return (int)MPOS_ERROR_CODE.MPOS_FAIL_INVALID_PARAMETER;
            }

            string sendCmd = "SO";
            // Appends the orientation character itself, not its numeric code.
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
            int errCode = 0;
            MPosDebug.WriteLine("LabelPrinterImplementation setOffset : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setOffset : offset = " + offset.ToString());

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setOffset : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setOffset : END");
                return (int)MPOS_ERROR_CODE.MPOS_FAIL_NO_OPEN;
            }


            // Clamping to -100..100 happens before negation, so the sign flip can never overflow.
            // Out-of-range values are sent as the nearest limit instead of being rejected.
            if (offset < -100) offset = -100;
            if (offset > 100) offset = 100;

            string sendCmd = "SA";

            // A negative value is written as "-" plus its magnitude. For example, -5 gives "SA-5"
            // and 30 gives "SA30".
            if (offset >= 0)
                sendCmd += offset.ToString();
            else
            {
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
            int errCode = 0;
            MPosDebug.WriteLine("LabelPrinterImplementation setCuttingPosition : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setCuttingPosition : cuttingPosition = " + cuttingPosition.ToString());

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setCuttingPosition : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setCuttingPosition : END");
                return (int)MPOS_ERROR_CODE.MPOS_FAIL_NO_OPEN;
            }


            // Applies the same clamping and sign handling as setOffset, so -5 gives "TA-5".
            if (cuttingPosition < -100) cuttingPosition = -100;
            if (cuttingPosition > 100) cuttingPosition = 100;

            string sendCmd = "TA";

            if (cuttingPosition >= 0)
                sendCmd += cuttingPosition.ToString();
            else
            {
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
        public async Task<int> setAutoCutter(Boolean enable, int period)
        {
            int errCode = 0;
            MPosDebug.WriteLine("LabelPrinterImplementation setAutoCutter : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setAutoCutter : enable = " + enable.ToString() + ", period = " + period);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setAutoCutter : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setAutoCutter : END");
                return (int)MPOS_ERROR_CODE.MPOS_FAIL_NO_OPEN;
            }

            // A period of zero or less becomes 1. The period is only sent when the cutter is
            // enabled.
            if (period <= 0) period = 1;

            string sendCmd = "CUT";
            // An enabled cutter with period 3 sends "CUTy,3", and a disabled cutter sends "CUTn".
            if (enable == true)
                sendCmd = sendCmd + "y" + "," + period.ToString();
            else
                sendCmd = sendCmd + "n";

            int written = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(sendCmd + "\r\n"), true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation setAutoCutter : written bytes = " + written.ToString());
            MPosDebug.WriteLine("PrinterImplementation setAutoCutter : END");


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
            int errCode = 0;
            MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : startPosX = " + startPosX + ", startPosY = " + startPosY + ", sizeSelection = " + sizeSelection + ", multiplier = " + multiplier);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : END");
                return (int)MPOS_ERROR_CODE.MPOS_FAIL_NO_OPEN;
            }

            // Is the data correct?
            if (Enum.GetValues(typeof(MPosLabelCircle)).Cast<int>().Any(x => x == sizeSelection) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : END");
                return (int)MPOS_ERROR_CODE.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Negative coordinates are clamped to 0, and there is no upper limit.
            if (startPosX < 0) startPosX = 0;
            if (startPosY < 0) startPosY = 0;

            // The multiplier is clamped to 1..4.
            if (multiplier < 1) multiplier = 1;
            if (multiplier > 4) multiplier = 4;



            // Fields are sent comma-separated in the order X, Y, size, multiplier. For example,
            // (10, 20, 1, 2) gives "CD10,20,1,2".
            string sendCmd = "CD";
            sendCmd = sendCmd + startPosX.ToString() + ",";
            sendCmd = sendCmd + startPosY.ToString() + ",";
            sendCmd = sendCmd + sizeSelection.ToString() + ",";
            sendCmd = sendCmd + multiplier.ToString();

            int written = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(sendCmd + "\r\n"), true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation drawCircle : written bytes = " + written.ToString());
            MPosDebug.WriteLine("PrinterImplementation drawCircle : END");


            if (written <= 0)
                errCode = (int)MPOS_ERROR_CODE.MPOS_FAIL_PRINTER_WRITE;
            else
                errCode = (int)MPOS_ERROR_CODE.MPOS_SUCCESS;

            return errCode;
        }


        /// <summary>
        /// This command is used to set the image Drawing.
        /// </summary>
        public async Task<int> drawBitmap(int startPosX,
                                    int startPosY,
                                    int brightness,
                                    Object bitmapSrc,
                                    int width,
                                    Boolean isCompress,
                                    Boolean isDithering)
        {
            int errCode = 0;
            MPosDebug.WriteLine("LabelPrinterImplementation drawBitmap : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBitmap : startPosX = " + startPosX + ", startPosY = " + startPosY + ", brightness = " + brightness + ", width = " + width + ", isCompress = " + isCompress + ", isDithering = " + isDithering);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBitmap : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBitmap : END");
                return (int)MPOS_ERROR_CODE.MPOS_FAIL_NO_OPEN;
            }


            // Start Procedure _ Create printer data        
            WriteableBitmap WBitmap = null;

            MPosDebug.WriteLine("LabelPrinterImplementation drawBitmap : Bitmap size= " + WBitmap.PixelWidth + " x " + WBitmap.PixelHeight);

            WBitmap = new WriteableBitmap(width, (width * WBitmap.PixelHeight) / WBitmap.PixelWidth);

            Guid bitmapEncoderGuid = BitmapEncoder.BmpEncoderId;  // set bmp format fix.

            try
            {
                uint[] XYRGBAPixelData = null;
                byte[] PrinterDrawableData = null;
                int y, x;
                uint PixelData;
                byte R, G, B, A;
                int TempData;
                int BrightnessVal;
                int headerChar;
                int headerSize;
                int printerDataSize;
                int w_index;
                string TempString;

                // Brightness is clamped to 0..100 before it is scaled.
                if (brightness < 0) brightness = 0;
                if (brightness > 100) brightness = 100;

                // If the pixel data cannot be read, the method returns the image-failure code. The
                // debug text says UNKNOWN, but the code returned is
                // MPOS_FAIL_AVAILABLE_PRINTING_IMAGE.
                if (drawBitmap_getBitmapInfomation(WBitmap, ref XYRGBAPixelData) == false)
                {
                    MPosDebug.WriteLine("LabelPrinterImplementation drawBitmap : MPOS_FAIL_UNKNOWN");
                    MPosDebug.WriteLine("LabelPrinterImplementation drawBitmap : END");
                    return (int)MPOS_ERROR_CODE.MPOS_FAIL_AVAILABLE_PRINTING_IMAGE;
                }

                // Start Procedure _ Create printer data

                // <<Label Printer Graphic>>
                // [1] Common
                // ESC '1'

                // [2] Transfer data
                //  xL   Bytes        = 2 + XL + XH *256  
                //  xH   Constant     = 10
                //  yL   Bytes        = 10 + 2 + 4 +(2+n)+1+1*X*Y
                //  yH   Bytes        = 0 + ( (<color number> *bytesPerline + 2 + 4 + (2+n)+1+1*X*Y) /256 ) )
                //  x    Constant     = 0
                //  y    Constant     = 0
                //  Type Constant     = 0
                //       Color        = 0=White 1=Black

                headerSize = 16;
                // [3] Setting information
                // StartPosX
                // StartPosY
                // Number of colors     = 0=White，1=Black，2=i；3=undefined; 

                // [4] Image information
                //  yL   Bytes        = Number of data rows                                                               
                //  yH                = 16384 + ((Number of data columns ,in bytes,in 1 line)-1 / 256) 
                //  multiple width    = 1
                //  multiple height   = 1

                printerDataSize = headerSize;
                // The total is the 16-byte header, plus 2 + 8 bytes of settings, plus 2 + 8 bytes
                // of image information and one byte per pixel. An 8 x 2 image gives 16 + 10 + (10
                // + 16) = 52.
                printerDataSize = printerDataSize + (2 + 8);   // setting info = 2+8
                printerDataSize = printerDataSize + (2 + 8 + (int)(WBitmap.PixelWidth * WBitmap.PixelHeight));

                // Allocates one byte more than printerDataSize, but the send loop only transmits
                // printerDataSize bytes.
                PrinterDrawableData = new byte[printerDataSize + 1];

                TempData = WBitmap.PixelWidth;
                PrinterDrawableData[0x00] = (byte)ASCII.ESCAPE; // 0x1B <- ' '
                PrinterDrawableData[0x01] = (byte)(0x30 | 0x01);  //  ESC '1'

                // The width is split little-endian into a low byte and a high byte, so 300 becomes
                // 0x2C followed by 0x01.
                PrinterDrawableData[0x02] = (byte)(((TempData & 0x00FF) & 0xFF));  //  xL
                PrinterDrawableData[0x03] = (byte)(((TempData & 0xFF00) >> 8) & 0xFF);    // xH =1*X;
                PrinterDrawableData[0x04] = (byte)(10 + 2 + 8 + (2 + 8) + 1 + 1 * WBitmap.PixelWidth * WBitmap.PixelHeight);  //  yL
                PrinterDrawableData[0x05] = (byte)((0 + ((printerDataSize + 1 + 1 * WBitmap.PixelWidth * WBitmap.PixelHeight) / 256)) & 0xFF);  //  yH 
                PrinterDrawableData[0x06] = 0;
                PrinterDrawableData[0x07] = 0;  //  y
                PrinterDrawableData[0x08] = 0x00;  // Type
                PrinterDrawableData[0x09] = (byte)0x01;  // Color

                // Setting Information
                TempData = 2 + 8;
                PrinterDrawableData[0x0A] = (byte)((TempData & 0x00FF) & 0xFF);  //  xL
                PrinterDrawableData[0x0B] = (byte)((((TempData) & 0xFF00) >> 8) & 0xFF);    // xH =1*X;

                TempData = startPosX;
                PrinterDrawableData[0x0C] = (byte)(((TempData & 0x00FF) >> 8) & 0xFF);  //  yL
                PrinterDrawableData[0x0D] = (byte)((TempData)& 0xFF);  //  yH 

                TempData = startPosY;
                PrinterDrawableData[0x0E] = (byte)(((TempData & 0x00FF) >> 8) & 0xFF);  //  yL
                PrinterDrawableData[0x0F] = (byte)((TempData)& 0xFF);  //  yH 

                TempData = 8;
                PrinterDrawableData[0x10] = (byte)((TempData & 0x00FF) & 0xFF);  //  xL
                PrinterDrawableData[0x11] = (byte)((((TempData) & 0xFF00) >> 8) & 0xFF);    // xH =1*X;

                PrinterDrawableData[0x12] = (byte)1;  //  Number of colors     = 0=White，1=Black，2=i；3=undefined;
                PrinterDrawableData[0x13] = (byte)1;  //  ERFG 1Bite;
                PrinterDrawableData[0x14] = (byte)0;  //  ERFG 2Bite;
                PrinterDrawableData[0x15] = (byte)16;  //  ERFG 34Bite;
                PrinterDrawableData[0x16] = (byte)0;
                PrinterDrawableData[0x17] = (byte)0;
                PrinterDrawableData[0x18] = (byte)0;
                PrinterDrawableData[0x19] = (byte)0;

                // Image Information 
                TempData = 2 + 8 + (int)(WBitmap.PixelWidth * WBitmap.PixelHeight);
                PrinterDrawableData[0x1A] = (byte)((TempData & 0x00FF) & 0xFF);  //  xL
                PrinterDrawableData[0x1B] = (byte)((((TempData) & 0xFF00) >> 8) & 0xFF);    // xH =1*X;

                // Only the low byte of the height is kept, so heights above 255 wrap around.
                PrinterDrawableData[0x1C] = (byte)((WBitmap.PixelHeight & 0x00FF) & 0xFF);  //  yL
                // Bytes per line rounds the width up to whole bytes of 8 pixels. A width of 10
                // gives 2 and a width of 16 gives 2.
                w_index = WBitmap.PixelWidth / 8;
                if ((WBitmap.PixelWidth % 8) > 0) w_index += 1;
                // Bit 0x40 is always set here. Only the high byte of the bytes-per-line count is
                // merged into the lower bits.
                PrinterDrawableData[0x1D] = (byte)(0x40 | (((w_index)& 0xFF00) >> 8) & 0xFF);    // xH =1*X;

                PrinterDrawableData[0x1E] = (byte)(01 & 0xFF);  //  xL
                PrinterDrawableData[0x1F] = (byte)(01 & 0xFF); //  yL

                // Seeds a one-byte sum and adds the character code of each digit in the width and
                // height strung together. For an 8 x 2 image the text is "82". The seed is (0x20 +
                // 0xC0 + 32 + 16) & 0xFF = 0x10, then 0x10 + 56 + 50 = 122.
                TempString = "" + WBitmap.PixelWidth + WBitmap.PixelHeight;
                headerChar = (int)((0x20 + 0xC0 + 32 + 16) & 0xFF);
                for (var i = 0; i < TempString.Length; i++)
                {
                    headerChar = (headerChar + (int)Convert.ToChar(TempString.Substring(i, 1))) & 0xFF;
                }

                // Stores the low byte of 0x1000 + sum and then the high byte. With a sum of 122
                // that gives 0x7A followed by 0x10, because the sum never exceeds 0xFF.
                PrinterDrawableData[0x20] = (byte)((0x1000 + headerChar) & 0xFF);
                PrinterDrawableData[0x21] = (byte)((((0x1000 + headerChar) & 0xFF00) >> 8) & 0xFF);

                headerSize = headerSize + (2 + 8);

                // Scales the clamped 0..100 brightness to 0..255 with integer division. For
                // example, 50 gives 127 and 100 gives 255.
                BrightnessVal = (255 * brightness / 100);

                for (y = 0; y < WBitmap.PixelHeight; ++y)
                {
                    headerChar = (int)0x0;

                    for (x = 0; x < WBitmap.PixelWidth; ++x)
                    {
                        PixelData = XYRGBAPixelData[x + (y * WBitmap.PixelWidth)];

                        A = (byte)((PixelData & 0xFF000000) >> 24);
                        R = (byte)((PixelData & 0x00FF0000) >> 16);
                        G = (byte)((PixelData & 0x0000FF00) >> 8);
                        B = (byte)((PixelData & 0x000000FF));

                        // Adds R, G and B and shifts right by 2, which divides by four, so even
                        // pure white only reaches 765 >> 2 = 191. At brightness 50 the threshold
                        // is 127, so white maps to 0x00 and black (0) maps to 0x01. Alpha is not
                        // used in this test.
                        if (((int)(B + G + R) >> 2) >= BrightnessVal)
                        {
                            // Writes one byte per pixel, row by row, starting right after the
                            // header. The index is headerSize + y * PixelWidth + x.
                            PrinterDrawableData[headerSize + (y * WBitmap.PixelWidth + x)] = 0x00;
                        }
                        else
                        {
                            PrinterDrawableData[headerSize + (y * WBitmap.PixelWidth + x)] = 0x01;  // Black
                        }
                    }
                }

                // datasend
                int tempsendsize;
                int AlreadySendSize = 0;
                int TransferSize = 0;

                tempsendsize = printerDataSize;

                // Sends the buffer in chunks of at most 80 bytes, each from offset
                // AlreadySendSize. A 200-byte buffer goes out as 80, 80 and 40.
                while (tempsendsize > 0)
                {
                    if (tempsendsize > 80)
                    {
                        TransferSize = 80;
                    }
                    else
                    {
                        TransferSize = tempsendsize;
                    }

                    int written = await _MPosConnection.writeAsync(DeviceID, PrinterDrawableData, AlreadySendSize, TransferSize, 3000);

                    // A short or failed write stops the loop. Any bytes that were not sent are
                    // simply dropped.
                    if (written != TransferSize)
                    {
                        break;
                    }

                    // tempsendsize is always positive inside the loop, so this branch always runs
                    // and advances both counters by TransferSize.
                    if (tempsendsize > 0)
                    {
                        tempsendsize = tempsendsize - TransferSize;
                        AlreadySendSize = AlreadySendSize + TransferSize;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception raised while building or sending the data is reported as
                // MPOS_FAIL_AVAILABLE_PRINTING_IMAGE.
                string no_log = ex.ToString();
                return errCode = (int)MPOS_ERROR_CODE.MPOS_FAIL_AVAILABLE_PRINTING_IMAGE;
            }

            // Success is returned whenever no exception occurs, even if the chunk loop stopped
            // early.
            return errCode = (int)MPOS_ERROR_CODE.MPOS_SUCCESS;
        }
    }
}
