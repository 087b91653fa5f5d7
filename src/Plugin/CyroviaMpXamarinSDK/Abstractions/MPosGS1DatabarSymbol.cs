namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Each symbol is the type byte the printer takes for it.
    /// </summary>
    internal enum MPosGS1DatabarSymbol
    {
        MPOS_BARCODE_GS1_RSS14STACKEDOMNIDIRECTIONAL = 72,
        MPOS_BARCODE_GS1_RSS14STACKED = 73
    }
}
