/*
 * Turns strings into single-byte printer text. getVietnamEncodingData picks a table by code page
 * and, on first use, has load build that table's char-to-byte dictionary from the packed string,
 * keeping it in a static field. encode then composes the text and maps each char, writing '?'
 * where the dictionary has no entry. getFarsiEncodingData needs no table and keeps only 7-bit
 * characters.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Encodes text for the device code pages that have no .NET encoding. Vietnamese follows the
    /// VISCII (RFC 1456) and TCVN 5712 tables; a character a table does not hold becomes '?'.
    /// </summary>
    internal static class MPosCharacterEncoder
    {
        // Byte and Unicode character, for each byte that is not the character of the same number.
        const string VisciiTable =
            "021EB2 051EB4 061EAA 141EF6 191EF8 1E1EF4 801EA0 811EAE 821EB0 831EB6 841EA4 851EA6 861EA8 871EAC " +
            "881EBC 891EB8 8A1EBE 8B1EC0 8C1EC2 8D1EC4 8E1EC6 8F1ED0 901ED2 911ED4 921ED6 931ED8 941EE2 951EDA " +
            "961EDC 971EDE 981ECA 991ECE 9A1ECC 9B1EC8 9C1EE6 9D0168 9E1EE4 9F1EF2 A000D5 A11EAF A21EB1 A31EB7 " +
            "A41EA5 A51EA7 A61EA9 A71EAD A81EBD A91EB9 AA1EBF AB1EC1 AC1EC3 AD1EC5 AE1EC7 AF1ED1 B01ED3 B11ED5 " +
            "B21ED7 B31EE0 B401A0 B51ED9 B61EDD B71EDF B81ECB B91EF0 BA1EE8 BB1EEA BC1EEC BD01A1 BE1EDB BF01AF " +
            "C41EA2 C50102 C61EB3 C71EB5 CB1EBA CE0128 CF1EF3 D00110 D11EE9 D51EA1 D61EF7 D71EEB D81EED DB1EF9 " +
            "DC1EF5 DE1EE1 DF01B0 E41EA3 E50103 E61EEF E71EAB EB1EBB EE0129 EF1EC9 F00111 F11EF1 F61ECF F71ECD " +
            "F81EE5 FB0169 FC1EE7 FE1EE3 FF1EEE ";

        /// <summary>
        /// Same entry layout as VisciiTable: two hex digits for the byte, then the character's code
        /// in the rest of the entry.
        /// </summary>
        const string TcvnTable =
            "0100DA 021EE4 041EEA 051EEC 061EEE 111EE8 121EF0 131EF2 141EF6 151EF8 1600DD 171EF4 8000C0 811EA2 " +
            "8200C3 8300C1 841EA0 851EB6 861EAC 8700C8 881EBA 891EBC 8A00C9 8B1EB8 8C1EC6 8D00CC 8E1EC8 8F0128 " +
            "9000CD 911ECA 9200D2 931ECE 9400D5 9500D3 961ECC 971ED8 981EDC 991EDE 9A1EE0 9B1EDA 9C1EE2 9D00D9 " +
            "9E1EE6 9F0168 A10102 A200C2 A300CA A400D4 A501A0 A601AF A70110 A80103 A900E2 AA00EA AB00F4 AC01A1 " +
            "AD01B0 AE0111 AF1EB0 B00300 B10309 B20303 B30301 B40323 B500E0 B61EA3 B700E3 B800E1 B91EA1 BA1EB2 " +
            "BB1EB1 BC1EB3 BD1EB5 BE1EAF BF1EB4 C01EAE C11EA6 C21EA8 C31EAA C41EA4 C51EC0 C61EB7 C71EA7 C81EA9 " +
            "C91EAB CA1EA5 CB1EAD CC00E8 CD1EC2 CE1EBB CF1EBD D000E9 D11EB9 D21EC1 D31EC3 D41EC5 D51EBF D61EC7 " +
            "D700EC D81EC9 D91EC4 DA1EBE DB1ED2 DC0129 DD00ED DE1ECB DF00F2 E01ED4 E11ECF E200F5 E300F3 E41ECD " +
            "E51ED3 E61ED5 E71ED7 E81ED1 E91ED9 EA1EDD EB1EDF EC1EE1 ED1EDB EE1EE3 EF00F9 F01ED6 F11EE7 F20169 " +
            "F300FA F41EE5 F51EEB F61EED F71EEF F81EE9 F91EF1 FA1EF3 FB1EF7 FC1EF9 FE1EF5 FF1ED0 ";

        /// <summary>
        /// Built lazily by getVietnamEncodingData and reused by every later call; null until the
        /// first call that needs its table.
        /// </summary>
        static Dictionary<char, byte> _viscii;
        static Dictionary<char, byte> _tcvn;

        /// <summary>
        /// The table's entries are added first. Then each of the 256 byte values maps to the
        /// same-numbered char, unless a table entry already uses that byte or already maps that
        /// char. A byte the table gives to another character therefore never also stands for its
        /// own number, and that number's character becomes '?' unless the table gives it some byte.
        /// </summary>
        static Dictionary<char, byte> load(string table)
        {
            var map = new Dictionary<char, byte>();
            var moved = new HashSet<int>();
            foreach (string pair in table.Trim().Split(' '))
            {
                byte b = byte.Parse(pair.Substring(0, 2), NumberStyles.HexNumber);
                map[(char)int.Parse(pair.Substring(2), NumberStyles.HexNumber)] = b;
                moved.Add(b);
            }
            for (int b = 0; b < 256; b++)
            {
                if (!moved.Contains(b) && !map.ContainsKey((char)b)) map[(char)b] = (byte)b;
            }
            return map;
        }

        static byte[] encode(string data, Dictionary<char, byte> map)
        {
            // Composing first means a letter typed as a base plus combining marks is looked up as
            // the single composed char. The result has one byte per UTF-16 char of the composed
            // text, so it can be shorter than data; a null data throws.
            string text = data.Normalize(NormalizationForm.FormC);
            byte[] result = new byte[text.Length];
            for (int i = 0; i < text.Length; i++)
            {
                result[i] = map.TryGetValue(text[i], out byte b) ? b : (byte)'?';
            }
            return result;
        }

        /// <summary>
        /// VISCII for MPOS_CODEPAGE_VISCII, TCVN 5712 for MPOS_CODEPAGE_TCVN and TCVN_CAPTIAL.
        /// </summary>
        public static byte[] getVietnamEncodingData(string data, MPosCodePage codePage)
        {
            // Only MPOS_CODEPAGE_VISCII takes this branch; every other code page, Vietnamese or
            // not, is encoded with the TCVN table.
            if (codePage == MPosCodePage.MPOS_CODEPAGE_VISCII)
            {
                return encode(data, _viscii ?? (_viscii = load(VisciiTable)));
            }
            return encode(data, _tcvn ?? (_tcvn = load(TcvnTable)));
        }

        /// <summary>
        /// Only ASCII is carried for the Farsi pages; every other character becomes '?'.
        /// </summary>
        public static byte[] getFarsiEncodingData(string data, MPosCodePage codePage)
        {
            byte[] result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                // Characters below 0x80 keep their value as the byte, and the output has exactly
                // one byte per char of data.
                result[i] = data[i] < 0x80 ? (byte)data[i] : (byte)'?';
            }
            return result;
        }
    }
}
