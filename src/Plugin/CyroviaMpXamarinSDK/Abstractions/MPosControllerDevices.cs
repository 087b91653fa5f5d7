using System.Threading.Tasks;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// What every device behind the hub offers.
    /// </summary>
    internal interface MPosControllerDevices
    {
        int selectInterface(int interfaceType, string address);
        int selectCommandMode(int commandMode);
        Task<int> openService(uint timeout);
        Task<int> closeService(uint closeTimeout);
    }
}
