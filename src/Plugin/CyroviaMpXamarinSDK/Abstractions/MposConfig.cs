namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// The hub's configuration device.
    /// </summary>
    internal interface MposConfig
    {
    }
}
