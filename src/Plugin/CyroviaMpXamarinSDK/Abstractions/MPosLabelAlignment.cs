/*
 * Label alignment numbers; note that right is 1 and center is 2, not the reverse.
 */
namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Text alignments.
    /// </summary>
    internal enum MPosLabelAlignment
    {
        MPOS_LABEL_ALIGNMENT_LEFT = 0,
        MPOS_LABEL_ALIGNMENT_RIGHT = 1,
        MPOS_LABEL_ALIGNMENT_CENTER = 2
    }
}
