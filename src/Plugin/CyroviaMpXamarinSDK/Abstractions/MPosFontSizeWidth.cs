namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// The character width, in the high half of the size byte.
    /// </summary>
    internal enum MPosFontSizeWidth
    {
        MPOS_FONT_SIZE_WIDTH_1 = 0x00,
        MPOS_FONT_SIZE_WIDTH_2 = 0x10,
        MPOS_FONT_SIZE_WIDTH_3 = 0x20,
        MPOS_FONT_SIZE_WIDTH_4 = 0x30,
        MPOS_FONT_SIZE_WIDTH_5 = 0x40,
        MPOS_FONT_SIZE_WIDTH_6 = 0x50,
        MPOS_FONT_SIZE_WIDTH_7 = 0x60,
        MPOS_FONT_SIZE_WIDTH_8 = 0x70
    }
}
