using Windows.Devices.Enumeration;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// A paired Bluetooth device that offers the serial-port service.
    /// </summary>
    internal class MPosRfcommDevice
    {
        public MPosRfcommDevice(DeviceInformation deviceInformation)
        {
            DeviceInformation = deviceInformation;
        }

        public DeviceInformation DeviceInformation { get; private set; }
        public string Id => DeviceInformation.Id;
    }
}
