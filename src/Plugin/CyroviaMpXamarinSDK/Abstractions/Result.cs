namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Result codes that the label printer's RFID methods return; not implemented is not supported.
    /// </summary>
    internal static class Result
    {
        public const int MPOS_SUCCESS = 0;
        public const int MPOS_FAIL_WRITE = 1000;
        public const int MPOS_FAIL_NO_OPEN = 1002;
        public const int MPOS_FAIL_NOT_IMPLEMENTED = 1003;
        public const int MPOS_FAIL_INVALID_PARAMETER = 1004;
    }
}
