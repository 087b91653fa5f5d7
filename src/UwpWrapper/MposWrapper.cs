/*
 * Holds a set of text-style values as plain settable properties that Windows Runtime callers fill
 * in and pass on. No value is checked or converted here, so an out-of-range number is kept exactly
 * as given.
 */
namespace WinRT.EltaTix.UwpWrapper
{
    [global::Windows.Foundation.Metadata.MarshalingBehaviorAttribute(global::Windows.Foundation.Metadata.MarshalingType.Agile)]
    [global::Windows.Foundation.Metadata.ThreadingAttribute(global::Windows.Foundation.Metadata.ThreadingModel.Both)]
    [global::Windows.Foundation.Metadata.VersionAttribute(65540)]
    [global::Windows.Foundation.Metadata.ActivatableAttribute(65540)]
    [global::System.Runtime.CompilerServices.SpecialName]
    public sealed class MposWrapper : global::WinRT.EltaTix.UwpWrapper.IMPosWrapperConstantClass
    {
        public MposWrapper()
        {
        }

        /// <summary>
        /// The text style that printText reads; each number is cast to its printer enum.
        /// </summary>
        public int FontType { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Underline { get; set; }
        public int Alignment { get; set; }
        /// <summary>
        /// Bold and Reverse are the only on/off flags; every other style value is stored as an
        /// integer code.
        /// </summary>
        public bool Bold { get; set; }
        public bool Reverse { get; set; }
        public int Color { get; set; }
        public int CodePage { get; set; }
    }
}
