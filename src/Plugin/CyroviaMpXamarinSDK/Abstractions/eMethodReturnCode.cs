/*
 * Result codes for the RFID reader; 1002 and 1004 match the values in this folder's other result
 * enums.
 */
namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Result codes of the RFID reader.
    /// </summary>
    internal enum eMethodReturnCode
    {
        MPOS_SUCCESS = 0,
        /// <summary>
        /// This is the only nonzero code below 1000.
        /// </summary>
        MPOS_ALREADY_OPEN = 1,
        MPOS_FAIL_DISCONNECT = 1000,
        MPOS_FAIL_NO_OPEN = 1002,
        MPOS_FAIL_COMMAND_NOT_SUPPORTED = 1003,
        MPOS_FAIL_INVALID_PARAMETER = 1004,
        MPOS_FAIL_NO_CONNECTION = 1006
    }
}
