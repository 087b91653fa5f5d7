/*
 * Declares the switch-description types of a command-line parser as Windows Runtime types: the
 * SwitchKind enum, SwitchFormSpec with six settable properties, SwitchResult with ThereIs, and one
 * interface per class that the ExclusiveTo attribute ties to that class alone. The class
 * properties repeat the interface members name for name and type for type. Each Guid attribute
 * fixes an interface's identity, so editing its values makes it a different interface to anything
 * bound to the old one.
 */
namespace WinRT.EltaTix.SevenZip.CommandLineParser
{
    /// <summary>
    /// How a switch takes what follows its name.
    /// </summary>
    [global::Windows.Foundation.Metadata.VersionAttribute(65540)]
    internal enum SwitchKind
    {
        /// <summary>
        /// The members take the default values 0 to 4 in declaration order, so inserting one in the
        /// middle renumbers every member after it.
        /// </summary>
        Simple,
        PostMinus,
        LimitedPostString,
        UnLimitedPostString,
        PostChar
    }

    [global::Windows.Foundation.Metadata.GuidAttribute(1841646286u, 44420, 18753, 137, 98, 149, 70, 24, 201, 223, 38)]
    [global::Windows.Foundation.Metadata.ExclusiveToAttribute(typeof(global::WinRT.EltaTix.SevenZip.CommandLineParser.SwitchFormSpec))]
    [global::Windows.Foundation.Metadata.VersionAttribute(65540)]
    interface ISwitchFormClass
    {
        global::System.String IDString { get; set; }
        global::WinRT.EltaTix.SevenZip.CommandLineParser.SwitchKind Type { get; set; }
        global::System.Boolean Multi { get; set; }
        global::System.Int32 MinLen { get; set; }
        global::System.Int32 MaxLen { get; set; }
        global::System.String PostCharSet { get; set; }
    }

    [global::Windows.Foundation.Metadata.GuidAttribute(1110807939u, 16382, 16957, 166, 176, 191, 30, 85, 72, 91, 171)]
    [global::Windows.Foundation.Metadata.ExclusiveToAttribute(typeof(global::WinRT.EltaTix.SevenZip.CommandLineParser.SwitchFormSpec))]
    [global::Windows.Foundation.Metadata.VersionAttribute(65540)]
    interface ISwitchFormFactory
    {
    }

    [global::Windows.Foundation.Metadata.GuidAttribute(3540628184u, 12686, 20010, 184, 173, 66, 45, 221, 136, 148, 56)]
    [global::Windows.Foundation.Metadata.ExclusiveToAttribute(typeof(global::WinRT.EltaTix.SevenZip.CommandLineParser.SwitchResult))]
    [global::Windows.Foundation.Metadata.VersionAttribute(65540)]
    interface ISwitchResultClass
    {
        global::System.Boolean ThereIs { get; set; }
        global::System.Int32 AddPostStrings([global::System.Runtime.InteropServices.InAttribute()] global::System.String post);
    }

    internal sealed partial class SwitchFormSpec
    {
        public string IDString { get; set; }
        public SwitchKind Type { get; set; }
        public bool Multi { get; set; }
        public int MinLen { get; set; }
        public int MaxLen { get; set; }
        public string PostCharSet { get; set; }
    }

    internal sealed partial class SwitchResult
    {
        public bool ThereIs { get; set; }
    }
}
