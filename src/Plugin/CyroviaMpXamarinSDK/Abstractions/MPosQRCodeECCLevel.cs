namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Each level is the byte the printer takes for it.
    /// </summary>
    internal enum MPosQRCodeECCLevel
    {
        MPOS_QRCODE_ECC_LEVEL_L = 48,
        MPOS_QRCODE_ECC_LEVEL_M = 49,
        MPOS_QRCODE_ECC_LEVEL_Q = 50,
        MPOS_QRCODE_ECC_LEVEL_H = 51
    }
}
