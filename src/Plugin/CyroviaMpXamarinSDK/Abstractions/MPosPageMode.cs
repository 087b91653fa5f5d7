/*
 * Page mode flag: 0 outside page mode, 1 inside.
 */
namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    internal enum MPosPageMode
    {
        MPOS_PAGEMODE_OUT = 0,
        MPOS_PAGEMODE_IN = 1
    }
}
