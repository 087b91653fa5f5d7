/*
 * Declares the Windows Runtime interface exclusive to MposConnectionInfo, with six settable
 * properties and a read-only Address. IntefaceType is a plain Int32 here, whereas the Abstractions
 * class MposConnectionInformation types it as the MPosInterfaceType enum.
 */
namespace WinRT.EltaTix.UwpWrapper
{
    [global::Windows.Foundation.Metadata.GuidAttribute(1585459313u, 44610, 18375, 171, 21, 53, 54, 240, 115, 36, 150)]
    [global::Windows.Foundation.Metadata.ExclusiveToAttribute(typeof(global::WinRT.EltaTix.UwpWrapper.MposConnectionInfo))]
    [global::Windows.Foundation.Metadata.VersionAttribute(65540)]
    interface IMposConnectionInformationClass
    {
        global::System.Int32 IntefaceType { get; set; }
        global::System.String Name { get; set; }
        global::System.String MacAddress { get; set; }
        global::System.String IpAddress { get; set; }
        global::System.String PortNumber { get; set; }
        global::System.String BluetoohDeviceId { get; set; }
        global::System.String Address { get; }
    }
}
