/*
 * Font choices; NONE gets no style-block case and stays 0 there.
 */
namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    internal enum MPosFontType
    {
        MPOS_FONT_TYPE_NONE = -1,
        MPOS_FONT_TYPE_A = 0,
        MPOS_FONT_TYPE_B = 1,
        MPOS_FONT_TYPE_C = 2
    }
}
