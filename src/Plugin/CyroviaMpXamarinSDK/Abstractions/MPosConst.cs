namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Result codes that the label printer's selectCommandMode, selectInterface, setTextEncoding and setCharacterset return; a timeout is a failure.
    /// </summary>
    internal static class MPosConst
    {
        public const int MPOS_SUCCESS = 0;
        public const int MPOS_FAIL_NO_OPEN = 1002;
        public const int MPOS_FAIL_INVALID_PARAMETER = 1004;
        public const int MPOS_FAIL_TIMEOUT = 1000;
    }
}
