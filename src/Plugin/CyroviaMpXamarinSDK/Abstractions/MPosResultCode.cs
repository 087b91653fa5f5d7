namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    internal enum MPosResultCode
    {
        MPOS_SUCCESS = 0,
        MPOS_FAIL_NO_OPEN = 1002,
        MPOS_FAIL_INVALID_PARAMETER = 1004
    }
}
