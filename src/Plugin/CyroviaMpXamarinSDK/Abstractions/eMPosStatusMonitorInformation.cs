namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Status of the RFID reader: 0 connected, 8 disconnected.
    /// </summary>
    internal enum eMPosStatusMonitorInformation
    {
        MPOS_CONNECTED = 0,
        MPOS_DISCONNECTED = 8
    }
}
