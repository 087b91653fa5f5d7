namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Printing directions; each value is the letter sent after "SO".
    /// </summary>
    internal enum MPosLabelOrientation
    {
        MPOS_LABEL_ORIENTATION_TOP_TO_BOTTOM = 'T',
        MPOS_LABEL_ORIENTATION_BOTTOM_TO_TOP = 'B'
    }
}
