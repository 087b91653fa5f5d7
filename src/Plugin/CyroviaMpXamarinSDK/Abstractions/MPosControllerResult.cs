namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Result codes that the label printer's drawBlock and its MaxiCode, DataMatrix, Aztec and Code 49 barcode methods return.
    /// </summary>
    internal static class MPosControllerResult
    {
        public const int MPOS_SUCCESS = 0;
        public const int MPOS_FAIL_ERR_FAILURE = 1000;
        public const int MPOS_FAIL_NO_OPEN = 1002;
        public const int MPOS_FAIL_INVALID_PARAMETER = 1004;
    }
}
