/*
 * Declares one factory method that builds an IMPosConnection from a connection type, connection
 * info, device id and an int command mode.
 */
#region using

#endregion
namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    internal interface IMPosConnectionBuilder
    {
        global::WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions.IMPosConnection Build(global::WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions.MPosInterfaceType connectionType, string connectionInfo, int deviceId, int commandMode);
    }
}
