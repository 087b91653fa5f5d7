namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// A reply to the Ethernet discovery request (30 bytes): marker [0..3], MAC [4..9], IP [10..13],
    /// port [14..15] high byte first, zeros.
    /// </summary>
    internal class MPosEthernetInfo
    {
        public MPosEthernetInfo(byte[] data)
        {
            MacAddr = MPosByteArrayHelper.getSubDataArray(data, 4, 6);
            Ip = MPosByteArrayHelper.getSubDataArray(data, 10, 4);
            Port = MPosByteArrayHelper.getSubDataArray(data, 14, 2);
        }

        public byte[] MacAddr { get; private set; }
        public byte[] Ip { get; private set; }
        public byte[] Port { get; private set; }
    }
}
