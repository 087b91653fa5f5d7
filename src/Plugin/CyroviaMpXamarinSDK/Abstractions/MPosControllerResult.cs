namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Result codes that the label printer's drawBlock and its MaxiCode, DataMatrix, Aztec and Code 49 barcode methods return.
    /// </summary>
    internal enum MPosControllerResult
    {
        MPOS_SUCCESS = 0,
        MPOS_FAIL_ERR_FAILURE = 1000,
        MPOS_FAIL_NO_OPEN = 1002,
        MPOS_FAIL_INVALID_PARAMETER = 1004
    }
}
