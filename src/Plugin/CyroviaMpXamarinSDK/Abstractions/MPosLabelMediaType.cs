namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Label media; each value is the letter sent after the lengths.
    /// </summary>
    internal enum MPosLabelMediaType
    {
        MPOS_LABEL_MEDIA_GAP = 'G',
        MPOS_LABEL_MEDIA_CONTINUOUS = 'C'
    }
}
