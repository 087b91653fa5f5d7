namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Vector fonts; each value is the letter sent in the "V" command.
    /// </summary>
    internal enum MPosLabelVectorFont
    {
        MPOS_LABEL_VECTOR_FONT_ASCII = 'U',
        MPOS_LABEL_VECTOR_FONT_KS5601 = 'K',
        MPOS_LABEL_VECTOR_FONT_BIG5 = 'B',
        MPOS_LABEL_VECTOR_FONT_GB2312 = 'G',
        MPOS_LABEL_VECTOR_FONT_SHIFT_JIS = 'J',
        MPOS_LABEL_VECTOR_FONT_OCR_A = 'a',
        MPOS_LABEL_VECTOR_FONT_OCR_B = 'b'
    }
}
