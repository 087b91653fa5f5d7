namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Each level is the byte the printer takes for it.
    /// </summary>
    internal enum MPosPDF417ECCLevel
    {
        MPOS_PDF417_ECC_LEVEL_0 = 48,
        MPOS_PDF417_ECC_LEVEL_1 = 49,
        MPOS_PDF417_ECC_LEVEL_2 = 50,
        MPOS_PDF417_ECC_LEVEL_3 = 51,
        MPOS_PDF417_ECC_LEVEL_4 = 52,
        MPOS_PDF417_ECC_LEVEL_5 = 53,
        MPOS_PDF417_ECC_LEVEL_6 = 54,
        MPOS_PDF417_ECC_LEVEL_7 = 55,
        MPOS_PDF417_ECC_LEVEL_8 = 56
    }
}
