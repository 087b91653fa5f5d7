/*
 * Status results: 0 success, 1004 invalid parameter, as elsewhere.
 */
namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    internal enum MPosStatus
    {
        MPOS_SUCCESS = 0,
        MPOS_FAIL_INVALID_PARAMETER = 1004
    }
}
