namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// The style of printed text. Width and Height sit in their own halves of one command byte,
    /// so that the two together form it.
    /// </summary>
    internal class MPosFontAttribute
    {
        public MPosAlignment Alignment { get; set; }
        public MPosFontType FontType { get; set; }
        public bool Bold { get; set; }
        public MPosFontUnderline Underline { get; set; }
        public bool Reverse { get; set; }
        public MPosFontSizeWidth Width { get; set; }
        public MPosFontSizeHeight Height { get; set; }
        public int Color { get; set; }
        public int CodePage { get; set; }
    }
}
