namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Where a barcode's human-readable text goes, and its size.
    /// </summary>
    internal enum MPosLabelHRI
    {
        MPOS_BARCODE_TEXT_NONE = 0,
        MPOS_BARCODE_TEXTBELOW = 1,
        MPOS_BARCODE_TEXTABOVE = 2,
        MPOS_BARCODE_TEXTBELOW_FONTSIZE2 = 3,
        MPOS_BARCODE_TEXTABOVE_FONTSIZE2 = 4,
        MPOS_BARCODE_TEXTBELOW_FONTSIZE3 = 5,
        MPOS_BARCODE_TEXTABOVE_FONTSIZE3 = 6,
        MPOS_BARCODE_TEXTBELOW_FONTSIZE4 = 7,
        MPOS_BARCODE_TEXTABOVE_FONTSIZE4 = 8
    }
}
