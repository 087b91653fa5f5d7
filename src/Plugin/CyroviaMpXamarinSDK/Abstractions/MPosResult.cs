/*
 * Int result codes for writes; 1000 marks a failed write, matching MPosResultCode.
 */
namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    internal static class MPosResult
    {
        public const int MPOS_SUCCESS = 0;
        public const int MPOS_FAIL_WRITE = 1000;
        public const int MPOS_FAIL_NO_OPEN = 1002;
        public const int MPOS_FAIL_INVALID_PARAMETER = 1004;
    }
}
