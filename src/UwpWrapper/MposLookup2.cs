/*
 * Exposes device discovery from the lookup singleton to Windows Runtime callers.
 * refreshDevicesList runs the singleton's scan and returns its integer result as an async
 * operation. getDeviceList copies the singleton's current list for an interface type into wrapper
 * objects. Both methods delegate to the same singleton instance and keep no state of their own.
 */
using global::System;
namespace WinRT.EltaTix.UwpWrapper
{
    [global::Windows.Foundation.Metadata.MarshalingBehaviorAttribute(global::Windows.Foundation.Metadata.MarshalingType.Agile)]
    [global::Windows.Foundation.Metadata.ThreadingAttribute(global::Windows.Foundation.Metadata.ThreadingModel.Both)]
    [global::Windows.Foundation.Metadata.VersionAttribute(65540)]
    [global::Windows.Foundation.Metadata.ActivatableAttribute(65540)]
    [global::System.Runtime.CompilerServices.SpecialName]
    public sealed class MposLookup2 : global::WinRT.EltaTix.UwpWrapper.IMposLookupImplClass
    {

        public global::Windows.Foundation.IAsyncOperation<int> refreshDevicesList(int interfaceType, int timeout)
        {
            global::WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions.MPosDebug.WriteLine("WinRT.EltaTix.UwpWrapper.refreshDeivcesList");
            // Task.Run puts the scan on a thread-pool thread, and AsAsyncOperation turns the
            // Task<int> into the IAsyncOperation<int> that a Windows Runtime method must return;
            // an exception from the scan surfaces when the caller awaits the operation.
            return System.WindowsRuntimeSystemExtensions.AsAsyncOperation(global::System.Threading.Tasks.Task.Run(async () =>
             {
                 return await global::WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.MposLookupImplementation.Instance.refreshDeivcesList(interfaceType, timeout);
             }));
        }

        public global::System.Collections.Generic.IList<global::WinRT.EltaTix.UwpWrapper.MposConnectionInfo> getDeviceList(int interfaceType)
        {
            global::WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions.MPosDebug.WriteLine("WinRT.EltaTix.UwpWrapper.getDeviceList");
            global::System.Collections.ObjectModel.ObservableCollection<global::WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions.MposConnectionInformation> deviceList = null;
            deviceList =  global::WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.MposLookupImplementation.Instance.getDeviceList(interfaceType);
            // A null list from the singleton is returned as null, while an empty list yields an
            // empty result, so callers must handle both cases.
            if (deviceList == null) return null;
            global::System.Collections.Generic.List<global::WinRT.EltaTix.UwpWrapper.MposConnectionInfo> list =
                new global::System.Collections.Generic.List<global::WinRT.EltaTix.UwpWrapper.MposConnectionInfo>();
            foreach (global::WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions.MposConnectionInformation s in deviceList)
            {
                // Each library entry is copied field by field into a new wrapper object, because a
                // public Windows Runtime method can only return types that are themselves Windows
                // Runtime types.
                global::WinRT.EltaTix.UwpWrapper.MposConnectionInfo o = new global::WinRT.EltaTix.UwpWrapper.MposConnectionInfo();
                // The library's interface type is cast to an integer so the address getter can
                // compare it with the Bluetooth type.
                o.IntefaceType = (int)s.IntefaceType;
                o.Name = s.Name;
                o.MacAddress = s.MacAddress;
                o.IpAddress = s.IpAddress;
                o.PortNumber = s.PortNumber;
                o.BluetoohDeviceId = s.BluetoohDeviceId;
                // Address is read after the interface type has been copied, so the log shows the
                // MAC for Bluetooth entries and host:port for all others.
                global::WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions.MPosDebug.WriteLine("WinRT.EltaTix.UwpWrapper.getDeviceList : name = " + o.Name + " address = " + o.Address);
                list.Add(o);
            }
            return list;
        }

        public MposLookup2()
        {
        }
    }
}
