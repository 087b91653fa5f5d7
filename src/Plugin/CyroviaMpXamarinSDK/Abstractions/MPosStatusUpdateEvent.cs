namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Status of the scanner: 0 connected, 8 disconnected.
    /// </summary>
    internal enum MPosStatusUpdateEvent
    {
        MPOS_STATUS_CONNECTED = 0,
        MPOS_STATUS_DISCONNECTED = 8
    }
}
