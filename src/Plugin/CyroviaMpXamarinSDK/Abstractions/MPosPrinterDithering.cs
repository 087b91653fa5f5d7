namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// The default prints without dithering.
    /// </summary>
    internal enum MPosPrinterDithering
    {
        DITHERING_DEFAULT = 0
    }
}
