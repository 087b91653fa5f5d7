namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Result codes that the label printer's openService, closeService, directIO and setPDFLicenseKey return.
    /// </summary>
    internal static class MPosApiErrorCodeProvider
    {
        public const int MPOS_SUCCESS = 0;
        public const int MPOS_FAIL_WRITE = 1000;
        public const int MPOS_FAIL_NO_OPEN = 1002;
        public const int MPOS_FAIL_UNSUPPORTED = 1003;
        public const int MPOS_FAIL_PORT_OPEN = 1006;
    }
}
