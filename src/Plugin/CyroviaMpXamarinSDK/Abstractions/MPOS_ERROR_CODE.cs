namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Result codes that the label printer's settings methods (setDensity, setOrientation, setOffset, setCuttingPosition, setAutoCutter) and drawCircle return.
    /// </summary>
    internal enum MPOS_ERROR_CODE
    {
        MPOS_SUCCESS = 0,
        MPOS_FAIL_PRINTER_WRITE = 1000,
        MPOS_FAIL_NO_OPEN = 1002,
        MPOS_FAIL_INVALID_PARAMETER = 1004
    }
}
