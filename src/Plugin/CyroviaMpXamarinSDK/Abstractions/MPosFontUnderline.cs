/*
 * Underline thickness; the style block sends 0, 1 or 2.
 */
namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    internal enum MPosFontUnderline
    {
        MPOS_FONT_UNDERLINE_NONE = 0,
        MPOS_FONT_UNDERLINE_1 = 1,
        MPOS_FONT_UNDERLINE_2 = 2
    }
}
