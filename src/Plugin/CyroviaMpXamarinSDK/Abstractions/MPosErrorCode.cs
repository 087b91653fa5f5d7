namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    internal enum MPosErrorCode
    {
        MPOS_ERROR_CODE_NO_ERROR = 0,
        MPOS_ERROR_CODE_FAIL = 1000,
        MPOS_ERROR_CODE_FAIL_NO_OPEN = 1002,
        MPOS_ERROR_CODE_FAIL_INVALID_PARAMETER = 1004
    }
}
