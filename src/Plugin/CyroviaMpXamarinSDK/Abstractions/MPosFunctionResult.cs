/*
 * Result codes: 0 is success and the rest are failures, numbered as in MPosResultCode.
 */
namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    internal enum MPosFunctionResult
    {
        SUCCESS = 0,
        FAILURE = 1000,
        FAILURE_NO_OPEN = 1002,
        FAILURE_INVALID_PARAMETER = 1004,
        FAILURE_INVALID_FILE = 1008,
        FAILURE_GENERAL_DEVICE_RIGHTS = 5001
    }
}
