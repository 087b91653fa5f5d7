namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Result codes that the label printer's printBuffer, checkPrinterStatus, getModelName, getFirmwareVersion and setTransaction return.
    /// </summary>
    internal enum ReturnCode
    {
        MPOS_SUCCESS = 0,
        MPOS_FAIL = 1000,
        MPOS_FAIL_NO_OPEN = 1002,
        MPOS_FAIL_INVALID_PARAMETER = 1004
    }
}
