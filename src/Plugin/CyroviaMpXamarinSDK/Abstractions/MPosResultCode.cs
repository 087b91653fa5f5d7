namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Result codes of the customer display and the scanner.
    /// </summary>
    internal enum MPosResultCode
    {
        MPOS_SUCCESS = 0,
        MPOS_ALREADY_OPEN = 1,
        MPOS_FAIL_WRITE = 1000,
        MPOS_FAIL_NO_OPEN = 1002,
        MPOS_FAIL_COMMAND_UNSUPPORTED = 1003,
        MPOS_FAIL_NO_SUPPORT = 1003,
        MPOS_FAIL_INVALID_PARAMETER = 1004,
        MPOS_FAIL_OPEN = 1006,
        MPOS_FAIL_INIT = 1006,
        MPOS_FAIL_FILE_NOT_FOUND = 1008,
        MPOS_FAIL_NOT_AUTHORITIY = 5001
    }
}
