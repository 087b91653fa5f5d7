namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Status of the card reader: 0 connected, 8 disconnected.
    /// </summary>
    internal enum MposDeviceStatusUpdate
    {
        MPOS_DEVICE_STATUS_CONNECTED = 0,
        MPOS_DEVICE_STATUS_DISCONNECTED = 8
    }
}
