namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Model
{
    /// <summary>
    /// Image compression: none (0), RLE (1) or LZMA (2).
    /// </summary>
    internal enum MPosImagePrintCommandFactoryCompressType
    {
        NONE = 0,
        RLE = 1,
        LZMA = 2
    }
}
