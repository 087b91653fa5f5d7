namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Result codes that the label printer's RFID methods return; not implemented is not supported.
    /// </summary>
    internal enum Result
    {
        MPOS_SUCCESS = 0,
        MPOS_FAIL_WRITE = 1000,
        MPOS_FAIL_NO_OPEN = 1002,
        MPOS_FAIL_NOT_IMPLEMENTED = 1003,
        MPOS_FAIL_INVALID_PARAMETER = 1004
    }
}
