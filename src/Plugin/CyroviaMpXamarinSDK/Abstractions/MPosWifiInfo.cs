namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// A reply to the Wi-Fi discovery request (47 bytes): marker [0..17], IP [18..21], MAC [22..27],
    /// port [28..29] high byte first, system name [30..46] padded with zeros.
    /// </summary>
    internal class MPosWifiInfo
    {
        public MPosWifiInfo(byte[] data)
        {
            Ip = MPosByteArrayHelper.getSubDataArray(data, 18, 4);
            MacAddr = MPosByteArrayHelper.getSubDataArray(data, 22, 6);
            Port = MPosByteArrayHelper.getSubDataArray(data, 28, 2);
            SystemName = MPosByteArrayHelper.getSubDataArray(data, 30, 17);
        }

        public byte[] Ip { get; private set; }
        public byte[] MacAddr { get; private set; }
        public byte[] Port { get; private set; }
        public byte[] SystemName { get; private set; }
    }
}
