/*
 * Declares the Windows Runtime interface, exclusive to MposWrapper, that holds nine readable and
 * writable text settings: seven as Int32 and Bold and Reverse as Boolean. This declaration puts no
 * range on any of the int values.
 */
namespace WinRT.EltaTix.UwpWrapper
{
    [global::Windows.Foundation.Metadata.GuidAttribute(3122810837u, 64555, 17702, 159, 5, 30, 242, 235, 240, 245, 8)]
    [global::Windows.Foundation.Metadata.ExclusiveToAttribute(typeof(global::WinRT.EltaTix.UwpWrapper.MposWrapper))]
    [global::Windows.Foundation.Metadata.VersionAttribute(65540)]
    interface IMPosWrapperConstantClass
    {
        global::System.Int32 FontType { get; set; }
        global::System.Int32 Width { get; set; }
        global::System.Int32 Height { get; set; }
        global::System.Int32 Underline { get; set; }
        global::System.Int32 Alignment { get; set; }
        global::System.Boolean Bold { get; set; }
        global::System.Boolean Reverse { get; set; }
        global::System.Int32 Color { get; set; }
        global::System.Int32 CodePage { get; set; }
    }
}
