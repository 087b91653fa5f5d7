namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Named by the HID controller's using static line; the status is MPosDevCapStatus.
    /// </summary>
    internal static class MPosDevCap
    {
    }
}
