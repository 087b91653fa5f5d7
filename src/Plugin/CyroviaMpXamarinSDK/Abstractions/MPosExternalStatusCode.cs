namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Status of the customer display when disconnected.
    /// </summary>
    internal enum MPosExternalStatusCode
    {
        MPOS_EXT_STATUS_DISCONNECT = 8
    }
}
