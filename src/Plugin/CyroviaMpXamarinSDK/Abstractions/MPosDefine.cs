/*
 * Success code 0, typed as uint unlike the int constants elsewhere.
 */
namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    internal static class MPosDefine
    {
        public const uint MPOS_SUCCESS = 0;
    }
}
