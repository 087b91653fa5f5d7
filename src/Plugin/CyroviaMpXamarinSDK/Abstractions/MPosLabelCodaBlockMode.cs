namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// CodaBlock modes; each value is the letter sent in the command.
    /// </summary>
    internal enum MPosLabelCodaBlockMode
    {
        MPOS_LABEL_CODABLOCK_MODE_A = 'A',
        MPOS_LABEL_CODABLOCK_MODE_E = 'E',
        MPOS_LABEL_CODABLOCK_MODE_F = 'F'
    }
}
