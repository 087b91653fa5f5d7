namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// The same numbers as the Cordova API's barcode and image alignments.
    /// </summary>
    internal enum MPosAlignment
    {
        MPOS_ALIGNMENT_LEFT = -1,
        MPOS_ALIGNMENT_CENTER = -2,
        MPOS_ALIGNMENT_RIGHT = -3
    }
}
