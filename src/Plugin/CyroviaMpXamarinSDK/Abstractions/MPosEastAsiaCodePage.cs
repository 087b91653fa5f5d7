namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// The East Asian code pages, by their Windows code page numbers.
    /// </summary>
    internal enum MPosEastAsiaCodePage
    {
        MPOS_CODEPAGE_SHIFTJIS = 932,
        MPOS_CODEPAGE_GB2312 = 936,
        MPOS_CODEPAGE_KSC5601 = 949,
        MPOS_CODEPAGE_BIG5 = 950
    }
}
