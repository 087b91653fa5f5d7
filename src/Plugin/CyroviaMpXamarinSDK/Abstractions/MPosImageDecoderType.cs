namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// The image formats, in the order a bitmap is tried in.
    /// </summary>
    internal enum MPosImageDecoderType
    {
        BMP_DECODER = 0,
        PNG_DECODER = 1,
        JPEG_DECODER = 2,
        GIF_DECODER = 3,
        TIFF_DECODER = 4,
        JPEGXR_DECODER = 5,
        MAX_IMAGE_DECODER = 6
    }
}
