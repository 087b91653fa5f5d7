namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Creates the device of a type.
    /// </summary>
    internal interface IMPosDeviceFactory
    {
        MPosControllerDevices createDevice(MPosDeviceType deviceType);
    }
}
