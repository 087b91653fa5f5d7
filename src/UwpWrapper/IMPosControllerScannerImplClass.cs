/*
 * Declares the Windows Runtime interface that the ExclusiveTo attribute gives to ScannerWrapper
 * alone, with two string events and eight methods. openService, closeService, setTransaction and
 * directIO finish asynchronously and yield an Int32. The other four return their Int32 or Boolean
 * immediately. Its Guid attribute is the fixed interface identity that callers bind to.
 */
namespace WinRT.EltaTix.UwpWrapper
{
    [global::Windows.Foundation.Metadata.GuidAttribute(3486986967u, 421, 19462, 134, 161, 128, 39, 255, 124, 5, 229)]
    [global::Windows.Foundation.Metadata.ExclusiveToAttribute(typeof(global::WinRT.EltaTix.UwpWrapper.ScannerWrapper))]
    [global::Windows.Foundation.Metadata.VersionAttribute(65540)]
    interface IMPosControllerScannerImplClass
    {
        /// <summary>
        /// statusUpdateEvent and dataEvent share the String argument type, so handlers receive
        /// every payload as text.
        /// </summary>
        event global::System.EventHandler<global::System.String> statusUpdateEvent;
        event global::System.EventHandler<global::System.String> dataEvent;
        global::Windows.Foundation.IAsyncOperation<global::System.Int32> openService([global::System.Runtime.InteropServices.InAttribute()] global::System.UInt32 deviceId, [global::System.Runtime.InteropServices.InAttribute()] global::System.UInt32 timeout);
        global::Windows.Foundation.IAsyncOperation<global::System.Int32> closeService([global::System.Runtime.InteropServices.InAttribute()] global::System.UInt32 closeTimeout);
        global::System.Int32 selectInterface([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 interfaceType, [global::System.Runtime.InteropServices.InAttribute()] global::System.String address);
        global::System.Int32 selectCommandMode([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 commandMode);
        global::System.Boolean isOpen();
        global::Windows.Foundation.IAsyncOperation<global::System.Int32> setTransaction([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 transactionMode);
        global::System.Int32 getDeviceId();
        /// <summary>
        /// ReadOnlyArray marks the data as input only: the caller's array receives no changes made
        /// by the implementation.
        /// </summary>
        global::Windows.Foundation.IAsyncOperation<global::System.Int32> directIO([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.WindowsRuntime.ReadOnlyArray] global::System.Byte[] data);
    }
}
