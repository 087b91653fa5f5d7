namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Where a 1D barcode's text goes; the same numbers as the Cordova API's.
    /// </summary>
    internal enum MPos1dTextPosition
    {
        MPOS_BARCODE_TEXT_NONE = -11,
        MPOS_BARCODE_TEXT_ABOVE = -12,
        MPOS_BARCODE_TEXT_BELOW = -13,
        MPOS_BARCODE_TEXT_BOTH = -14
    }
}
