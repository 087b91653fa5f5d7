/*
 * Builds ESC/POS bytes for a directly reached printer: 1D barcode commands and styled text.
 * getPrint1DBarcodeCmd lays out a 19-byte header and hands it to getCode128SubsetData. That method
 * converts the data and may rewrite the header's last byte, so the header is built first and
 * joined to the data afterwards. getPrintTextCmd puts the 18-byte style block from
 * getFontAttributeCommand in front of text the caller has already encoded.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Builds the commands of a directly reached printer.
    /// </summary>
    internal static class MPosEscPosCmdBuilder
    {
        /// <summary>
        /// The printer's own security code is not known, so nothing is sent for it.
        /// </summary>
        public static byte[] getSecurityCode()
        {
            return new byte[0];
        }

        /// <summary>
        /// Builds a 1D barcode: alignment, text position, text font, height, module width, then
        /// the symbol with its data length at byte 18 and the data.
        /// </summary>
        public static byte[] getPrint1DBarcodeCmd(string data, int symbology, int width, int height, int alignment, int textPosition)
        {
            // One command per row. Width, height and data length are cast to a byte, so the data
            // length must stay within 255 for byte 18 to be right. The text-position byte is
            // MPOS_BARCODE_TEXT_NONE minus the given value.
            byte[] attributeCmd = new byte[] {
                0x1B, 0x61, getAlignmentValue(alignment),
                0x1D, 0x48, (byte)(MPos1dTextPosition.MPOS_BARCODE_TEXT_NONE - (MPos1dTextPosition)textPosition),
                0x1D, 0x66, 0x00,
                0x1D, 0x68, (byte)height,
                0x1D, 0x77, (byte)width,
                0x1D, 0x6B, getBarcodeSystem((MPos1dCodeType)symbology), (byte)data.Length
            };
            byte[] codeData = getCode128SubsetData(data, attributeCmd);
            return MPosByteArrayHelper.concat(attributeCmd, codeData);
        }

        /// <summary>
        /// The text bytes are sent as given; a null attribute makes the style block null.
        /// </summary>
        public static byte[] getPrintTextCmd(byte[] data, MPosFontAttribute attribute)
        {
            return MPosByteArrayHelper.concat(getFontAttributeCommand(attribute), data);
        }

        /// <summary>
        /// ESC a argument: center 1, right 2, and any other value, left included, 0.
        /// </summary>
        static byte getAlignmentValue(int alignment)
        {
            switch ((MPosAlignment)alignment)
            {
                case MPosAlignment.MPOS_ALIGNMENT_CENTER: return 0x01;
                case MPosAlignment.MPOS_ALIGNMENT_RIGHT: return 0x02;
                default: return 0x00;
            }
        }

        /// <summary>
        /// GS k numbers 65 to 73, the form that puts a length byte before the data; an unlisted
        /// symbology gets 73, Code 128.
        /// </summary>
        static byte getBarcodeSystem(MPos1dCodeType symbology)
        {
            switch (symbology)
            {
                case MPos1dCodeType.MPOS_BARCODE_UPCA: return 65;
                case MPos1dCodeType.MPOS_BARCODE_UPCE: return 66;
                case MPos1dCodeType.MPOS_BARCODE_JAN13: return 67;
                case MPos1dCodeType.MPOS_BARCODE_JAN8: return 68;
                case MPos1dCodeType.MPOS_BARCODE_CODE39: return 69;
                case MPos1dCodeType.MPOS_BARCODE_ITF: return 70;
                case MPos1dCodeType.MPOS_BARCODE_CODABAR: return 71;
                case MPos1dCodeType.MPOS_BARCODE_CODE93: return 72;
                default: return 73;
            }
        }

        /// <summary>
        /// Only data made of {C plus one or more digits, with an even total length, is packed two
        /// digits to a byte after the two ASCII bytes of {C. A bare {C, an odd length or any
        /// non-digit is sent as plain ASCII.
        /// </summary>
        internal static byte[] getCode128SubsetData(string data, byte[] attributeCmd)
        {
            int cvt = 0;
            int idx = 2;
            byte[] orgCodeData = null;
            byte[] parsedCodeData = null;
            if ((2 <= data.Length) && ("{C" == data.Substring(0, 2)) && Regex.IsMatch(data.Substring(2, data.Length - 2), @"\A[0-9]+\z") && (0 == data.Length % 2))
            {
                orgCodeData = Encoding.ASCII.GetBytes(data);
                // Two bytes for {C plus one per digit pair: 6 characters give 6/2+1 = 4.
                parsedCodeData = new byte[orgCodeData.Length / 2 + 1];
                Buffer.BlockCopy(orgCodeData, 0, parsedCodeData, 0, 2);
                for (int i = 2; i < data.Length; i += 2)
                {
                    // Pair to value: '1','2' gives 10*1 + 2 = 12, so {C1234 packs to '{', 'C', 12,
                    // 34.
                    cvt = (orgCodeData[i] * 10) - ('0' * 10);
                    cvt += orgCodeData[i + 1] - '0';
                    parsedCodeData[idx++] = (byte)cvt;
                }
                MPosDebug.WriteLine("PrinterImplementation getCode128SubsetData : parsedCodeData.Length = " + parsedCodeData.Length);
                // Byte 18 of the header now counts packed bytes: 4 for {C1234, not 6.
                attributeCmd[18] = (byte)parsedCodeData.Length;

            }
            else
            {
                parsedCodeData = Encoding.ASCII.GetBytes(data);
            }
            return parsedCodeData;
        }

        internal static byte[] getFontAttributeCommand(MPosFontAttribute attribute)
        {
            if (attribute == null)
            {
                return null;
            }

            // Six 3-byte commands with argument 0: ESC a alignment, ESC M font, ESC E bold, ESC -
            // underline, GS B reverse, GS ! size.
            byte[] attributeCmd = new byte[] {
                0x1B, 0x61, (byte)0x00, 0x1B, 0x4D, (byte)0x00,
                0x1B, 0x45, (byte)0x00, 0x1B, 0x2D, (byte)0x00,
                0x1D, 0x42, (byte)0x00, 0x1D, 0x21, (byte)0x00
            };

            switch (attribute.Alignment)
            {
                case MPosAlignment.MPOS_ALIGNMENT_LEFT:
                    attributeCmd[2] = 0x00;
                    break;
                case MPosAlignment.MPOS_ALIGNMENT_CENTER:
                    attributeCmd[2] = 0x01;
                    break;
                case MPosAlignment.MPOS_ALIGNMENT_RIGHT:
                    attributeCmd[2] = 0x02;
                    break;
                // An alignment outside the three clears the ESC a prefix, so the block opens with
                // three zero bytes.
                default:
                    attributeCmd[0] = 0x00;
                    attributeCmd[1] = 0x00;
                    break;
            }

            // Any other font type, MPOS_FONT_TYPE_NONE included, keeps argument 0.
            switch (attribute.FontType)
            {
                case MPosFontType.MPOS_FONT_TYPE_A:
                    attributeCmd[5] = 0x00;
                    break;
                case MPosFontType.MPOS_FONT_TYPE_B:
                    attributeCmd[5] = 0x01;
                    break;
                case MPosFontType.MPOS_FONT_TYPE_C:
                    attributeCmd[5] = 0x02;
                    break;
            }

            if (attribute.Bold)
            {
                attributeCmd[8] = 0x01;
            }

            switch (attribute.Underline)
            {
                case MPosFontUnderline.MPOS_FONT_UNDERLINE_1:
                    attributeCmd[11] = 0x01;
                    break;
                case MPosFontUnderline.MPOS_FONT_UNDERLINE_2:
                    attributeCmd[11] = 0x02;
                    break;
            }

            if (attribute.Reverse)
            {
                attributeCmd[14] = 0x01;
            }

            // Width fills the high half and height the low: WIDTH_2 (0x10) | HEIGHT_3 (0x02) =
            // 0x12.
            attributeCmd[17] = (byte)((System.Convert.ToInt32(attribute.Width)) | System.Convert.ToInt32(attribute.Height));

            return attributeCmd;
        }
    }
}
