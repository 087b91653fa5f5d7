namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Named by the HID controller's using static line; the codes are in MPosError.
    /// </summary>
    internal static class MPosErrors
    {
    }
}
