/*
 * Declares the Windows Runtime interface exclusive to MposConfigWrapper. It has the same events,
 * open, close, select and isOpen calls as the device controller interfaces, but none of directIO,
 * setTransaction or getDeviceId. It adds a device search, a serial-settings read and write, and a
 * serial number read, all run as asynchronous operations.
 */
namespace WinRT.EltaTix.UwpWrapper
{
    [global::Windows.Foundation.Metadata.GuidAttribute(2838466383u, 38291, 18138, 143, 61, 207, 74, 181, 44, 37, 194)]
    [global::Windows.Foundation.Metadata.ExclusiveToAttribute(typeof(global::WinRT.EltaTix.UwpWrapper.MposConfigWrapper))]
    [global::Windows.Foundation.Metadata.VersionAttribute(65540)]
    interface IMposConfigImplClass
    {
        event global::System.EventHandler<global::System.String> statusUpdateEvent;
        event global::System.EventHandler<global::System.String> dataEvent;
        global::Windows.Foundation.IAsyncOperation<global::System.Int32> openService([global::System.Runtime.InteropServices.InAttribute()] global::System.UInt32 deviceId, [global::System.Runtime.InteropServices.InAttribute()] global::System.UInt32 timeout);
        global::Windows.Foundation.IAsyncOperation<global::System.Int32> closeService([global::System.Runtime.InteropServices.InAttribute()] global::System.UInt32 closeTimeout);
        global::System.Int32 selectInterface([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 interfaceType, [global::System.Runtime.InteropServices.InAttribute()] global::System.String address);
        global::System.Int32 selectCommandMode([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 commandMode);
        /// <summary>
        /// searchDevices and getSerialConfig return their ints as an IList inside the asynchronous
        /// operation, so the list exists only once the operation completes.
        /// </summary>
        global::Windows.Foundation.IAsyncOperation<global::System.Collections.Generic.IList<global::System.Int32>> searchDevices();
        global::System.Boolean isOpen();
        global::Windows.Foundation.IAsyncOperation<global::System.Collections.Generic.IList<global::System.Int32>> getSerialConfig([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 targetDeviceID);
        /// <summary>
        /// The device id comes first, then each serial setting as its own Int32: baud rate, data
        /// bits, stop bits, parity, flow control. Because all six share one type, swapped arguments
        /// still compile.
        /// </summary>
        global::Windows.Foundation.IAsyncOperation<global::System.Int32> setSerialConfig([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 devID, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 baudRate, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 dataBit, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 stopBit, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 parityBit, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 flowControl);
        global::Windows.Foundation.IAsyncOperation<global::System.String> getBgateSerialNumber();
    }
}
