namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// One device found by a scan.
    /// </summary>
    internal class MposConnectionInformation
    {
        public MPosInterfaceType IntefaceType { get; set; }
        public string Name { get; set; }
        public string MacAddress { get; set; }
        public string IpAddress { get; set; }
        public string PortNumber { get; set; }
        public string BluetoohDeviceId { get; set; }

        /// <summary>
        /// What selectInterface takes: the MAC for Bluetooth, "ip:port" otherwise.
        /// </summary>
        public string Address
        {
            get
            {
                if (IntefaceType == MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH) return MacAddress;
                return IpAddress + ":" + PortNumber;
            }
        }
    }
}
