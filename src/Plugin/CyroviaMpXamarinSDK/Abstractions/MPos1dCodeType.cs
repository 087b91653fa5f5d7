namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// The same numbers as the Cordova API's barcode types.
    /// </summary>
    internal enum MPos1dCodeType
    {
        MPOS_BARCODE_UPCA = 101,
        MPOS_BARCODE_UPCE = 102,
        MPOS_BARCODE_JAN8 = 103,
        MPOS_BARCODE_JAN13 = 104,
        MPOS_BARCODE_ITF = 106,
        MPOS_BARCODE_CODABAR = 107,
        MPOS_BARCODE_CODE39 = 108,
        MPOS_BARCODE_CODE93 = 109,
        MPOS_BARCODE_CODE128 = 110
    }
}
