namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// RSS (GS1 DataBar) types, sent as their number.
    /// </summary>
    internal enum MPosLabelRSSType
    {
        MPOS_LABEL_RSS_14 = 1,
        MPOS_LABEL_RSS_14_TRUNCATED = 2,
        MPOS_LABEL_RSS_14_STACKED = 3,
        MPOS_LABEL_RSS_14_STACKED_OMNIDIRECTIONAL = 4,
        MPOS_LABEL_RSS_LIMITED = 5,
        MPOS_LABEL_RSS_EXPANDED = 6
    }
}
