namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Model
{
    /// <summary>
    /// Image dithering: none (0) or on (1).
    /// </summary>
    internal enum MPosImagePrintCommandFactoryDitheringType
    {
        NONE = 0,
        DITHERING = 1
    }
}
