namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Circle sizes, sent as their number.
    /// </summary>
    internal enum MPosLabelCircle
    {
        MPOS_LABEL_CIRCLE_SIZE1 = 1,
        MPOS_LABEL_CIRCLE_SIZE2 = 2,
        MPOS_LABEL_CIRCLE_SIZE3 = 3,
        MPOS_LABEL_CIRCLE_SIZE4 = 4,
        MPOS_LABEL_CIRCLE_SIZE5 = 5,
        MPOS_LABEL_CIRCLE_SIZE6 = 6
    }
}
