namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// MaxiCode modes, sent as their number.
    /// </summary>
    internal enum MPosLabelMaxicodeMode
    {
        MPOS_LABEL_MAXICODE_MODE2 = 2,
        MPOS_LABEL_MAXICODE_MODE3 = 3,
        MPOS_LABEL_MAXICODE_MODE4 = 4,
        MPOS_LABEL_MAXICODE_MODE5 = 5,
        MPOS_LABEL_MAXICODE_MODE6 = 6
    }
}
