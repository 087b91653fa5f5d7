namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// The printer's code pages. Each is the number of its Windows code page, which text is encoded
    /// in; a page that has none is the number of the printer's own table, as the Cordova API passes it.
    /// </summary>
    internal enum MPosCodePage
    {
        MPOS_CODEPAGE_CP437 = 437,
        MPOS_CODEPAGE_KATAKANA = 1,
        MPOS_CODEPAGE_CP850 = 850,
        MPOS_CODEPAGE_CP860 = 860,
        MPOS_CODEPAGE_CP863 = 863,
        MPOS_CODEPAGE_CP865 = 865,
        MPOS_CODEPAGE_WPC1252 = 1252,
        MPOS_CODEPAGE_CP866 = 866,
        MPOS_CODEPAGE_CP852 = 852,
        MPOS_CODEPAGE_CP858 = 858,
        MPOS_CODEPAGE_CP862 = 862,
        MPOS_CODEPAGE_CP864 = 864,
        MPOS_CODEPAGE_THAI42 = 23,
        MPOS_CODEPAGE_WPC1253 = 1253,
        MPOS_CODEPAGE_WPC1254 = 1254,
        MPOS_CODEPAGE_WPC1257 = 1257,
        MPOS_CODEPAGE_FARSI = 27,
        MPOS_CODEPAGE_FARSI_II = 1098,
        MPOS_CODEPAGE_WPC1251 = 1251,
        MPOS_CODEPAGE_CP737 = 737,
        MPOS_CODEPAGE_CP775 = 775,
        MPOS_CODEPAGE_THAI14 = 31,
        MPOS_CODEPAGE_WPC1255 = 1255,
        MPOS_CODEPAGE_THAI11 = 34,
        MPOS_CODEPAGE_THAI18 = 35,
        MPOS_CODEPAGE_CP855 = 855,
        MPOS_CODEPAGE_CP857 = 857,
        MPOS_CODEPAGE_CP928 = 928,
        MPOS_CODEPAGE_THAI16 = 39,
        MPOS_CODEPAGE_WPC1256 = 1256,
        MPOS_CODEPAGE_WPC1258 = 1258,
        MPOS_CODEPAGE_KHMER = 42,
        MPOS_CODEPAGE_WPC1250 = 1250,
        MPOS_CODEPAGE_LATIN9 = 28605,
        MPOS_CODEPAGE_TCVN = 49,
        MPOS_CODEPAGE_TCVN_CAPTIAL = 50,
        MPOS_CODEPAGE_VISCII = 51
    }
}
