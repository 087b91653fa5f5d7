/*
 * Carries one discovered device's connection details across the Windows Runtime boundary as plain
 * settable properties, and derives one address string from them. Address reads the interface type
 * on every call, so the type should be set before Address is read.
 */
namespace WinRT.EltaTix.UwpWrapper
{
    [global::Windows.Foundation.Metadata.MarshalingBehaviorAttribute(global::Windows.Foundation.Metadata.MarshalingType.Agile)]
    [global::Windows.Foundation.Metadata.ThreadingAttribute(global::Windows.Foundation.Metadata.ThreadingModel.Both)]
    [global::Windows.Foundation.Metadata.VersionAttribute(65540)]
    [global::Windows.Foundation.Metadata.ActivatableAttribute(65540)]
    [global::System.Runtime.CompilerServices.SpecialName]
    public sealed class MposConnectionInfo : global::WinRT.EltaTix.UwpWrapper.IMposConnectionInformationClass
    {
        public int IntefaceType { get; set; }
        public string Name { get; set; }
        public string MacAddress { get; set; }
        public string IpAddress { get; set; }
        public string PortNumber { get; set; }
        public string BluetoohDeviceId { get; set; }

        public string Address
        {
            get
            {
                // A Bluetooth device is addressed by its MAC alone, so the IP and port fields are
                // ignored for it.
                if (IntefaceType == (int)global::WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions.MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH) return MacAddress;
                return IpAddress + ":" + PortNumber;
            }
        }

        public MposConnectionInfo()
        {
        }
    }
}
