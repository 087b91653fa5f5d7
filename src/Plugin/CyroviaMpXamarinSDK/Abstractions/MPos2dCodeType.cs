namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// The same numbers as the Cordova API's 2D barcode types.
    /// </summary>
    internal enum MPos2dCodeType
    {
        MPOS_BARCODE_PDF417 = 201,
        MPOS_BARCODE_QRCODE_MODEL1 = 204,
        MPOS_BARCODE_QRCODE_MODEL2 = 205,
        MPOS_BARCODE_PDF417_SIMPLIFIED = 207
    }
}
