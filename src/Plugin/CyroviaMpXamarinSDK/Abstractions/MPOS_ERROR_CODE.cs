namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Result codes that the label printer's settings methods (setDensity, setOrientation, setOffset, setCuttingPosition, setAutoCutter) and drawCircle return.
    /// </summary>
    internal static class MPOS_ERROR_CODE
    {
        public const int MPOS_SUCCESS = 0;
        public const int MPOS_FAIL_PRINTER_WRITE = 1000;
        public const int MPOS_FAIL_NO_OPEN = 1002;
        public const int MPOS_FAIL_INVALID_PARAMETER = 1004;
    }
}
