namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Status of the HID device: 0 connected, 8 disconnected.
    /// </summary>
    internal enum MPosDevCapStatus
    {
        MPOS_DEVCAPSTATUS_DEVICE_ON = 0,
        MPOS_DEVCAPSTATUS_DEVICE_OFF = 8
    }
}
