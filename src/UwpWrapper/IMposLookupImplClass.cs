/*
 * Declares the Windows Runtime interface exclusive to MposLookup2 for device discovery.
 * refreshDevicesList runs as an asynchronous operation that yields an Int32, while getDeviceList
 * returns the list of MposConnectionInfo for one interface type at once, without waiting.
 */
namespace WinRT.EltaTix.UwpWrapper
{
    [global::Windows.Foundation.Metadata.GuidAttribute(1994026559u, 41909, 17284, 176, 244, 62, 195, 231, 23, 220, 172)]
    [global::Windows.Foundation.Metadata.ExclusiveToAttribute(typeof(global::WinRT.EltaTix.UwpWrapper.MposLookup2))]
    [global::Windows.Foundation.Metadata.VersionAttribute(65540)]
    interface IMposLookupImplClass
    {
        global::Windows.Foundation.IAsyncOperation<global::System.Int32> refreshDevicesList([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 interfaceType, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 timeout);
        global::System.Collections.Generic.IList<global::WinRT.EltaTix.UwpWrapper.MposConnectionInfo> getDeviceList([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 interfaceType);
    }
}
