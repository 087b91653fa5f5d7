namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Result codes that the label printer's printBuffer, checkPrinterStatus, getModelName, getFirmwareVersion and setTransaction return.
    /// </summary>
    internal static class ReturnCode
    {
        public const int MPOS_SUCCESS = 0;
        public const int MPOS_FAIL = 1000;
        public const int MPOS_FAIL_NO_OPEN = 1002;
        public const int MPOS_FAIL_INVALID_PARAMETER = 1004;
    }
}
