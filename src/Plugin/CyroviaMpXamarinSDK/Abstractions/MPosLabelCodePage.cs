/*
 * Each enum number is the identifier .NET's Encoding uses for that code page, for example 437 or
 * 1252, so no lookup table is needed to pick an encoding. Entries are not in numeric order, so
 * don't rely on neighbouring members having adjacent numbers.
 */
namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Code pages of label text. Each value is its Windows code page number.
    /// </summary>
    internal enum MPosLabelCodePage
    {
        MPOS_CODEPAGE_CP437 = 437,
        MPOS_CODEPAGE_CP850 = 850,
        MPOS_CODEPAGE_CP852 = 852,
        MPOS_CODEPAGE_CP860 = 860,
        MPOS_CODEPAGE_CP863 = 863,
        MPOS_CODEPAGE_CP865 = 865,
        MPOS_CODEPAGE_WPC1252 = 1252,
        MPOS_CODEPAGE_CP857 = 857,
        MPOS_CODEPAGE_CP737 = 737,
        MPOS_CODEPAGE_WPC1250 = 1250,
        MPOS_CODEPAGE_WPC1253 = 1253,
        MPOS_CODEPAGE_WPC1254 = 1254,
        MPOS_CODEPAGE_CP855 = 855,
        MPOS_CODEPAGE_CP862 = 862,
        MPOS_CODEPAGE_CP866 = 866,
        MPOS_CODEPAGE_WPC1251 = 1251,
        MPOS_CODEPAGE_WPC1255 = 1255,
        MPOS_CODEPAGE_CP928 = 928,
        MPOS_CODEPAGE_CP864 = 864,
        MPOS_CODEPAGE_CP775 = 775,
        MPOS_CODEPAGE_WPC1257 = 1257,
        MPOS_CODEPAGE_CP858 = 858
    }
}
