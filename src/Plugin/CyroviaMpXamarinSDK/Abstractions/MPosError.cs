namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Result codes of the HID controller and the label printer's openService, as int constants.
    /// </summary>
    internal static class MPosError
    {
        public const int MPOS_SUCCESS = 0;
        public const int MPOS_ALREADY_OPEN = 1;
        public const int MPOS_FAIL_NO_OPEN = 1002;
        public const int MPOS_FAIL_INVALID_PARAMETER = 1004;
    }
}
