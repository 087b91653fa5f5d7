namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Result codes of the card reader.
    /// </summary>
    internal enum MposRetValue
    {
        MPOS_SUCCESS = 0,
        MPOS_FAIL_NO_OPEN = 1002,
        MPOS_FAIL_INVALID_PARAMETER = 1004
    }
}
