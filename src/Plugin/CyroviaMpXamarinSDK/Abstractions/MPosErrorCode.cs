/*
 * Two name sets alias the same numbers, so 0, 1000, 1002 and 1004 each have two names, and
 * ToString on such a value may return either name.
 */
namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Result codes of the printer and the scale.
    /// </summary>
    internal enum MPosErrorCode
    {
        MPOS_ERROR_CODE_NO_ERROR = 0,
        MPOS_ERROR_CODE_FAIL = 1000,
        MPOS_ERROR_CODE_FAIL_NO_OPEN = 1002,
        MPOS_ERROR_CODE_FAIL_INVALID_PARAMETER = 1004,
        MPOS_RESULT_SUCCESS = 0,
        MPOS_ALREADY_OPEN = 1,
        MPOS_FAIL_COMM_ERROR = 1000,
        MPOS_FAIL_NO_OPEN = 1002,
        MPOS_FAIL_NOT_SUPPORTED = 1003,
        MPOS_FAIL_INVALID_PARAMETER = 1004,
        MPOS_FAIL_OPEN_ERROR = 1006
    }
}
