/*
 * Enum form of CodeResult's four codes, plus MPOS_FAIL_SDK_EXCEPTION at 5003.
 */
namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    internal enum MPOS
    {
        MPOS_SUCCESS = 0,
        MPOS_FAIL = 1000,
        MPOS_FAIL_NO_OPEN = 1002,
        MPOS_FAIL_INVALID_PARAMETER = 1004,
        MPOS_FAIL_SDK_EXCEPTION = 5003
    }
}
