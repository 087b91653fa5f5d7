namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Result codes of the NFC reader, as int constants.
    /// </summary>
    internal static class MPosDef
    {
        public const int MPOS_SUCCESS = 0;
    }
}
