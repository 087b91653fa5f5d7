namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// The character height, in the low half of the size byte.
    /// </summary>
    internal enum MPosFontSizeHeight
    {
        MPOS_FONT_SIZE_HEIGHT_1 = 0x00,
        MPOS_FONT_SIZE_HEIGHT_2 = 0x01,
        MPOS_FONT_SIZE_HEIGHT_3 = 0x02,
        MPOS_FONT_SIZE_HEIGHT_4 = 0x03,
        MPOS_FONT_SIZE_HEIGHT_5 = 0x04,
        MPOS_FONT_SIZE_HEIGHT_6 = 0x05,
        MPOS_FONT_SIZE_HEIGHT_7 = 0x06,
        MPOS_FONT_SIZE_HEIGHT_8 = 0x07
    }
}
