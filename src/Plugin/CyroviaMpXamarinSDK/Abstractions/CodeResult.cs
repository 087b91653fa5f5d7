/*
 * Integer result codes as constants: 0 is success, and each value in the 1000 range is a kind of
 * failure.
 */
namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    internal static class CodeResult
    {
        public const int MPOS_SUCCESS = 0;
        public const int MPOS_FAIL = 1000;
        public const int MPOS_FAIL_NO_OPEN = 1002;
        public const int MPOS_FAIL_INVALID_PARAMETER = 1004;
    }
}
