namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Result codes that the label printer's printImageFile, drawImage and drawPDFFile return.
    /// </summary>
    internal static class MPosConstants
    {
        public const int MPOS_FAIL_NO_OPEN = 1002;
        public const int MPOS_FAIL_INVALID_PARAMETER = 1004;
        public const int MPOS_FAIL_CANT_OPEN = 1008;
        public const int MPOS_FAIL_NO_ACCESS = 5001;
    }
}
