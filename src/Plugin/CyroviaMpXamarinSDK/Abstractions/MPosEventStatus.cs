namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Status of the scale: 0 connected, 8 disconnected.
    /// </summary>
    internal enum MPosEventStatus
    {
        CONNECTED = 0,
        DISCONNECTED = 8
    }
}
