namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Monochrome images are sent uncompressed.
    /// </summary>
    internal enum MPosPrinterCompress
    {
        COMPRESS_MONOCHROME = 0
    }
}
