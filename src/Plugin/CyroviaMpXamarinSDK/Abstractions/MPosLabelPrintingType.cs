namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Printing methods; each value is the letter sent after "ST".
    /// </summary>
    internal enum MPosLabelPrintingType
    {
        MPOS_LABEL_PRINTING_TYPE_DIRECT_THERMAL = 'd',
        MPOS_LABEL_PRINTING_TYPE_THERMAL_TRANSFER = 't'
    }
}
