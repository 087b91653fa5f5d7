namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Line and box options; each value is the letter sent in the "BD" command.
    /// </summary>
    internal enum MPosLabelBlock
    {
        MPOS_LABEL_DRAW_BLOCK_OPTION_LINE_OVERWRITING = 'O',
        MPOS_LABEL_DRAW_BLOCK_OPTION_LINE_EXCLUSIVE_OR = 'E',
        MPOS_LABEL_DRAW_BLOCK_OPTION_LINE_DELETE = 'D',
        MPOS_LABEL_DRAW_BLOCK_OPTION_SLOPE = 'S',
        MPOS_LABEL_DRAW_BLOCK_OPTION_BOX = 'B'
    }
}
