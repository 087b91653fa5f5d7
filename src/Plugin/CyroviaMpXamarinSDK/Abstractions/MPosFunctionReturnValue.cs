namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Port.Based
{
    /// <summary>
    /// Result codes of the scale component.
    /// </summary>
    internal static class MPosFunctionReturnValue
    {
        public const int MPOS_SUCCESS = 0;
    }
}
