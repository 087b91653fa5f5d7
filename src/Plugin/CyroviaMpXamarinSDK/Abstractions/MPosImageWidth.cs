namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Image widths with a meaning of their own. -2 keeps the image's own size, as the printer's image paths test it.
    /// </summary>
    internal enum MPosImageWidth
    {
        MPOS_IMAGE_WIDTH_ORIGIN_SIZE = -2
    }
}
