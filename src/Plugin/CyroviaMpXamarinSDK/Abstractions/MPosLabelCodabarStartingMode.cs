namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Starting modes of a Code49 barcode, sent as their number.
    /// </summary>
    internal enum MPosLabelCodabarStartingMode
    {
        MPOS_LABEL_STARTING_MODE_0 = 0,
        MPOS_LABEL_STARTING_MODE_1 = 1,
        MPOS_LABEL_STARTING_MODE_2 = 2,
        MPOS_LABEL_STARTING_MODE_3 = 3,
        MPOS_LABEL_STARTING_MODE_4 = 4,
        MPOS_LABEL_STARTING_MODE_5 = 5,
        MPOS_LABEL_STARTING_MODE_6 = 6,
        MPOS_LABEL_STARTING_MODE_7 = 7
    }
}
