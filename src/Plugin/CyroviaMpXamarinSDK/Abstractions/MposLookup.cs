using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Device discovery: a scan over one interface, then the list it found.
    /// </summary>
    internal interface MposLookup
    {
        Task<int> refreshDeivcesList(int interfaceType, int timeout);
        ObservableCollection<MposConnectionInformation> getDeviceList(int interfaceType);
    }
}
