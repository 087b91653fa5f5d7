namespace WinRT.EltaTix
{
    /// <summary>
    /// A saved printer: its name, interface type ("0" Bluetooth, "1" Ethernet, "3" Wi-Fi) and
    /// address, as DeviceEntry.xml holds them.
    /// </summary>
    [global::Windows.Foundation.Metadata.MarshalingBehaviorAttribute(global::Windows.Foundation.Metadata.MarshalingType.Agile)]
    [global::Windows.Foundation.Metadata.ThreadingAttribute(global::Windows.Foundation.Metadata.ThreadingModel.Both)]
    [global::Windows.Foundation.Metadata.VersionAttribute(65540)]
    internal sealed class CyroviaDeviceInfoEntry
    {
        public string Name { get; set; }
        public string InterfaceType { get; set; }
        public string Address { get; set; }
    }
}
