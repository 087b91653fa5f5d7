/*
 * Declares the Windows Runtime surface of a printer component. It holds value sets for barcode HRI
 * text placement, barcode symbology, barcode, text and image alignment, and four result codes. An
 * interface lists the printer operations, and a sealed activatable class implements it. Every
 * member of that class, including its IStringable.ToString, throws the same COMException with
 * HRESULT 0x80000003 and a fixed message, so no call on it returns a value, starts an async
 * operation or changes any state. All but two interface methods return IAsyncOperation, while Open
 * and SetCharacterSet return Int32 directly.
 */
using System;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK;

namespace WinRT.EltaTix
{
    /// <summary>
    /// HRI placement values are all negative, from -11 to -14, so none of them equals a value in
    /// any other value set in this file: alignments use -3 to 2, symbologies 101 and up, and result
    /// codes 6000 and up.
    /// </summary>
    internal enum UposHriPosition
    {
        PTR_BC_TEXT_NONE = -11,
        PTR_BC_TEXT_ABOVE = -12,
        PTR_BC_TEXT_BELOW = -13,
        PTR_BC_TEXT_BOTH = -14
    }
    /// <summary>
    /// Two pairs of members share a value: JAN8 and EAN8 are both 103, and JAN13 and EAN13 are both
    /// 104. Enum.ToString or a debugger therefore cannot tell the two names of a pair apart, and a
    /// switch with case labels for both names of a pair fails to compile as a duplicate case.
    /// </summary>
    internal enum UposCodeType
    {
        PTR_BCS_UPCA = 101,
        PTR_BCS_UPCE = 102,
        PTR_BCS_JAN8 = 103,
        PTR_BCS_EAN8 = 103,
        PTR_BCS_JAN13 = 104,
        PTR_BCS_EAN13 = 104,
        /// <summary>
        /// No member has the value 105, so casting 105 to this type gives an undefined value that
        /// Enum.IsDefined rejects.
        /// </summary>
        PTR_BCS_ITF = 106,
        PTR_BCS_CODABAR = 107,
        PTR_BCS_CODE39 = 108,
        PTR_BCS_CODE93 = 109,
        PTR_BCS_CODE128 = 110,
        PTR_BCS_CODE128_PARSED = 123,
        PTR_BCS_GS1DATABAR = 131,
        /// <summary>
        /// A member without an initializer takes the previous value plus one, so GS1DATABAR_E is
        /// 132, GS1DATABAR_S is 133 and GS1DATABAR_E_S is 134. Moving or inserting a line in this
        /// group shifts every value after it.
        /// </summary>
        PTR_BCS_GS1DATABAR_E,
        PTR_BCS_GS1DATABAR_S,
        PTR_BCS_GS1DATABAR_E_S,
        PTR_BCS_PDF417 = 201,
        /// <summary>
        /// Implicit numbering continues from PDF417 = 201: MAXICODE is 202, DATAMATRIX 203, QRCODE
        /// 204, UQRCODE 205, AZTEC 206 and UPDF417 207. As above, reordering these lines renumbers
        /// them silently.
        /// </summary>
        PTR_BCS_MAXICODE,
        PTR_BCS_DATAMATRIX,
        PTR_BCS_QRCODE,
        PTR_BCS_UQRCODE,
        PTR_BCS_AZTEC,
        PTR_BCS_UPDF417
    }
    /// <summary>
    /// Barcode alignment uses -1, -2 and -3, while UposAlignment uses 0, 1 and 2. An int cast from
    /// a text alignment does not land on the matching member here. For example, ALIGNMENT_CENTER
    /// (1) becomes 1, which is no member, not PTR_BC_CENTER (-2).
    /// </summary>
    internal enum UposCodeAlignment
    {
        PTR_BC_LEFT = -1,
        PTR_BC_CENTER = -2,
        PTR_BC_RIGHT = -3
    }
    internal enum UposAlignment
    {
        ALIGNMENT_LEFT = 0,
        /// <summary>
        /// CENTER and RIGHT take 1 and 2 by implicit numbering after the explicit 0 on LEFT.
        /// </summary>
        ALIGNMENT_CENTER,
        ALIGNMENT_RIGHT
    }
    /// <summary>
    /// The numbers match UosCodeAlignment member for member, so an int cast between the two types
    /// keeps left, center and right paired. For example, PTR_BC_CENTER (-2) becomes PTR_BM_CENTER
    /// (-2).
    /// </summary>
    internal enum UposImageAlignment
    {
        PTR_BM_LEFT = -1,
        PTR_BM_CENTER = -2,
        PTR_BM_RIGHT = -3
    }

    /// <summary>
    /// Result codes run from 6000 to 6003. They are far above every other value set in this file,
    /// so a code can be told apart from a symbology, alignment or HRI number by value alone.
    /// </summary>
    internal enum cordovaResult
    {
        MPOS_FAIL_DEVICE_DISABLE = 6000,
        MPOS_FAIL_NOT_CLAIMED = 6001,
        MPOS_FAIL_IMAGE_DECODE = 6002,
        MPOS_FAIL_IMAGE_CREATION = 6003
    }

    /// <summary>
    /// ExclusiveTo ties this interface to CyroviaPrinterAPIs alone. It should change only together
    /// with that class.
    /// </summary>
    [global::Windows.Foundation.Metadata.GuidAttribute(1870052832u, 23947, 21900, 85, 216, 22, 61, 9, 39, 156, 106)]
    [global::Windows.Foundation.Metadata.ExclusiveToAttribute(typeof(global::WinRT.EltaTix.CyroviaPrinterAPIs))]
    [global::Windows.Foundation.Metadata.VersionAttribute(65540)]
    interface ICyroviaPrinterAPIsClass
    {
        /// <summary>
        /// Apart from Open and SetCharacterSet, each method hands back an IAsyncOperation. A .NET
        /// caller awaits it, for example after AsTask, to obtain the Int32, Boolean or String
        /// result.
        /// </summary>
        global::Windows.Foundation.IAsyncOperation<global::System.Int32> AddEntry([global::System.Runtime.InteropServices.InAttribute()] global::System.String deviceName, [global::System.Runtime.InteropServices.InAttribute()] global::System.String interfaceType, [global::System.Runtime.InteropServices.InAttribute()] global::System.String address);
        global::Windows.Foundation.IAsyncOperation<global::System.Int32> CheckHealth([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 level);
        global::Windows.Foundation.IAsyncOperation<global::System.Int32> Claim([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 timeout);
        global::Windows.Foundation.IAsyncOperation<global::System.Int32> Close();
        global::Windows.Foundation.IAsyncOperation<global::System.Int32> CutPaper([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 percentage);
        /// <summary>
        /// Windows Runtime requires an array parameter to be marked ReadOnlyArray or
        /// WriteOnlyArray. ReadOnlyArray declares that the callee only reads the bytes, and changes
        /// it makes do not reach the caller's array.
        /// </summary>
        global::Windows.Foundation.IAsyncOperation<global::System.Int32> DirectIO([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.WindowsRuntime.ReadOnlyArray] global::System.Byte[] data);
        /// <summary>
        /// GetDeviceEnable is the only member whose async result is Boolean. GetNetworkDevice and
        /// GetPairedDevice are the only ones yielding a String; every other async member yields an
        /// Int32.
        /// </summary>
        global::Windows.Foundation.IAsyncOperation<global::System.Boolean> GetDeviceEnable();
        global::Windows.Foundation.IAsyncOperation<global::System.String> GetNetworkDevice([global::System.Runtime.InteropServices.InAttribute()] global::System.Boolean wireless, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 searchTime);
        global::Windows.Foundation.IAsyncOperation<global::System.String> GetPairedDevice();
        global::Windows.Foundation.IAsyncOperation<global::System.Int32> GetPrinterStatus();
        global::Windows.Foundation.IAsyncOperation<global::System.Int32> MarkFeed();
        /// <summary>
        /// Open returns its Int32 at once, with no async operation to await, so the caller's thread
        /// waits until the call returns.
        /// </summary>
        global::System.Int32 Open([global::System.Runtime.InteropServices.InAttribute()] global::System.String deviceName);
        global::Windows.Foundation.IAsyncOperation<global::System.Int32> PageModePrint([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 mode);
        /// <summary>
        /// The symbology, alignment and hriPosition parameters are plain Int32 values. Nothing in
        /// this signature ties them to UposCodeType, UposCodeAlignment or UposHriPosition, so the
        /// boundary accepts any Int32 for them.
        /// </summary>
        global::Windows.Foundation.IAsyncOperation<global::System.Int32> PrintBarCode([global::System.Runtime.InteropServices.InAttribute()] global::System.String data, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 symbology, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 height, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 width, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 alignment, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 hriPosition);
        /// <summary>
        /// printBitmapWithBase64 and printBitmapWithURL begin with a lower-case letter, unlike the
        /// other members. Renaming either one means renaming it in CyroviaPrinterAPIs as well,
        /// since that class implements this interface member by member.
        /// </summary>
        global::Windows.Foundation.IAsyncOperation<global::System.Int32> printBitmapWithBase64([global::System.Runtime.InteropServices.InAttribute()] global::System.String base64String, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 width, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 alignment);
        global::Windows.Foundation.IAsyncOperation<global::System.Int32> printBitmapWithURL([global::System.Runtime.InteropServices.InAttribute()] global::System.String url, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 width, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 alignment);
        global::Windows.Foundation.IAsyncOperation<global::System.Int32> PrintNormal([global::System.Runtime.InteropServices.InAttribute()] global::System.String data);
        global::Windows.Foundation.IAsyncOperation<global::System.Int32> Release();
        /// <summary>
        /// SetCharacterSet is, with Open, one of the only two synchronous members, so it too
        /// returns its Int32 directly.
        /// </summary>
        global::System.Int32 SetCharacterSet([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 characterSet);
        global::Windows.Foundation.IAsyncOperation<global::System.Int32> SetDeviceEnable([global::System.Runtime.InteropServices.InAttribute()] global::System.Boolean enable);
        global::Windows.Foundation.IAsyncOperation<global::System.Int32> SetPageModeHorizontalPosition([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 x);
        /// <summary>
        /// The print area is given as four separate Int32 values (x, y, width, height) rather than
        /// as one structure.
        /// </summary>
        global::Windows.Foundation.IAsyncOperation<global::System.Int32> SetPageModePrintArea([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 x, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 y, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 width, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 height);
        global::Windows.Foundation.IAsyncOperation<global::System.Int32> SetPageModePrintDirection([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 direction);
        global::Windows.Foundation.IAsyncOperation<global::System.Int32> SetPageModeVerticalPosition([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 y);
        global::Windows.Foundation.IAsyncOperation<global::System.Int32> TransactionPrint([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 mode);
    }
    /// <summary>
    /// Agile marshaling with ThreadingModel.Both lets an instance be called from any apartment
    /// without a proxy. ActivatableAttribute given only a version declares a parameterless
    /// activation factory, so consumers create the class with new.
    /// </summary>
    [global::Windows.Foundation.Metadata.MarshalingBehaviorAttribute(global::Windows.Foundation.Metadata.MarshalingType.Agile)]
    [global::Windows.Foundation.Metadata.ThreadingAttribute(global::Windows.Foundation.Metadata.ThreadingModel.Both)]
    [global::Windows.Foundation.Metadata.VersionAttribute(65540)]
    [global::Windows.Foundation.Metadata.ActivatableAttribute(65540)]
    public sealed class CyroviaPrinterAPIs : global::WinRT.EltaTix.ICyroviaPrinterAPIsClass, global::Windows.Foundation.IStringable
    {
        /// <summary>
        /// Each member from here down is an expression-bodied throw, not an async method. The
        /// COMException is therefore raised at the moment of the call, before any IAsyncOperation
        /// exists, not later as a failed operation. A caller writing await obj.AddEntry(...) sees
        /// it thrown at that line, with HRESULT 0x80000003 in its HResult property.
        /// </summary>
        public global::Windows.Foundation.IAsyncOperation<global::System.Int32> AddEntry([global::System.Runtime.InteropServices.InAttribute()] global::System.String deviceName, [global::System.Runtime.InteropServices.InAttribute()] global::System.String interfaceType, [global::System.Runtime.InteropServices.InAttribute()] global::System.String address) => throw new global::System.Runtime.InteropServices.COMException("Getting a projection for this instance is intentionally not providedfor this component", unchecked((int)(0x80000003)));
        public global::Windows.Foundation.IAsyncOperation<global::System.Int32> CheckHealth([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 level) => throw new global::System.Runtime.InteropServices.COMException("Getting a projection for this instance is intentionally not providedfor this component", unchecked((int)(0x80000003)));
        public global::Windows.Foundation.IAsyncOperation<global::System.Int32> Claim([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 timeout) => throw new global::System.Runtime.InteropServices.COMException("Getting a projection for this instance is intentionally not providedfor this component", unchecked((int)(0x80000003)));
        /// <summary>
        /// Close and Release throw as well. A cleanup path that calls either one inside a finally
        /// block throws from that block, and that new exception replaces any exception already
        /// propagating.
        /// </summary>
        public global::Windows.Foundation.IAsyncOperation<global::System.Int32> Close() => throw new global::System.Runtime.InteropServices.COMException("Getting a projection for this instance is intentionally not providedfor this component", unchecked((int)(0x80000003)));
        public global::Windows.Foundation.IAsyncOperation<global::System.Int32> CutPaper([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 percentage) => throw new global::System.Runtime.InteropServices.COMException("Getting a projection for this instance is intentionally not providedfor this component", unchecked((int)(0x80000003)));
        /// <summary>
        /// The byte array is never read, because the throw runs before the body could touch it. A
        /// null or empty array gives the same COMException as any other input.
        /// </summary>
        public global::Windows.Foundation.IAsyncOperation<global::System.Int32> DirectIO([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.WindowsRuntime.ReadOnlyArray] global::System.Byte[] data) => throw new global::System.Runtime.InteropServices.COMException("Getting a projection for this instance is intentionally not providedfor this component", unchecked((int)(0x80000003)));
        /// <summary>
        /// GetDeviceEnable fails the same way, so no Boolean state can be read back after
        /// SetDeviceEnable, which throws too.
        /// </summary>
        public global::Windows.Foundation.IAsyncOperation<global::System.Boolean> GetDeviceEnable() => throw new global::System.Runtime.InteropServices.COMException("Getting a projection for this instance is intentionally not providedfor this component", unchecked((int)(0x80000003)));
        public global::Windows.Foundation.IAsyncOperation<global::System.String> GetNetworkDevice([global::System.Runtime.InteropServices.InAttribute()] global::System.Boolean wireless, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 searchTime) => throw new global::System.Runtime.InteropServices.COMException("Getting a projection for this instance is intentionally not providedfor this component", unchecked((int)(0x80000003)));
        public global::Windows.Foundation.IAsyncOperation<global::System.String> GetPairedDevice() => throw new global::System.Runtime.InteropServices.COMException("Getting a projection for this instance is intentionally not providedfor this component", unchecked((int)(0x80000003)));
        public global::Windows.Foundation.IAsyncOperation<global::System.Int32> GetPrinterStatus() => throw new global::System.Runtime.InteropServices.COMException("Getting a projection for this instance is intentionally not providedfor this component", unchecked((int)(0x80000003)));
        public global::Windows.Foundation.IAsyncOperation<global::System.Int32> MarkFeed() => throw new global::System.Runtime.InteropServices.COMException("Getting a projection for this instance is intentionally not providedfor this component", unchecked((int)(0x80000003)));
        /// <summary>
        /// Open and SetCharacterSet throw instead of returning an Int32 status, so there is no
        /// return code to check. The exception propagates unless the caller catches it.
        /// </summary>
        public global::System.Int32 Open([global::System.Runtime.InteropServices.InAttribute()] global::System.String deviceName) => throw new global::System.Runtime.InteropServices.COMException("Getting a projection for this instance is intentionally not providedfor this component", unchecked((int)(0x80000003)));
        public global::Windows.Foundation.IAsyncOperation<global::System.Int32> PageModePrint([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 mode) => throw new global::System.Runtime.InteropServices.COMException("Getting a projection for this instance is intentionally not providedfor this component", unchecked((int)(0x80000003)));
        /// <summary>
        /// All six arguments are ignored. Any data, symbology, size, alignment or HRI value gives
        /// the same exception.
        /// </summary>
        public global::Windows.Foundation.IAsyncOperation<global::System.Int32> PrintBarCode([global::System.Runtime.InteropServices.InAttribute()] global::System.String data, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 symbology, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 height, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 width, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 alignment, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 hriPosition) => throw new global::System.Runtime.InteropServices.COMException("Getting a projection for this instance is intentionally not providedfor this component", unchecked((int)(0x80000003)));
        /// <summary>
        /// Neither bitmap method reads its string, so an invalid base64 text or URL gives the same
        /// exception and not an image-decode result.
        /// </summary>
        public global::Windows.Foundation.IAsyncOperation<global::System.Int32> printBitmapWithBase64([global::System.Runtime.InteropServices.InAttribute()] global::System.String base64String, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 width, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 alignment) => throw new global::System.Runtime.InteropServices.COMException("Getting a projection for this instance is intentionally not providedfor this component", unchecked((int)(0x80000003)));
        public global::Windows.Foundation.IAsyncOperation<global::System.Int32> printBitmapWithURL([global::System.Runtime.InteropServices.InAttribute()] global::System.String url, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 width, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 alignment) => throw new global::System.Runtime.InteropServices.COMException("Getting a projection for this instance is intentionally not providedfor this component", unchecked((int)(0x80000003)));
        public global::Windows.Foundation.IAsyncOperation<global::System.Int32> PrintNormal([global::System.Runtime.InteropServices.InAttribute()] global::System.String data) => throw new global::System.Runtime.InteropServices.COMException("Getting a projection for this instance is intentionally not providedfor this component", unchecked((int)(0x80000003)));
        public global::Windows.Foundation.IAsyncOperation<global::System.Int32> Release() => throw new global::System.Runtime.InteropServices.COMException("Getting a projection for this instance is intentionally not providedfor this component", unchecked((int)(0x80000003)));
        public global::System.Int32 SetCharacterSet([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 characterSet) => throw new global::System.Runtime.InteropServices.COMException("Getting a projection for this instance is intentionally not providedfor this component", unchecked((int)(0x80000003)));
        public global::Windows.Foundation.IAsyncOperation<global::System.Int32> SetDeviceEnable([global::System.Runtime.InteropServices.InAttribute()] global::System.Boolean enable) => throw new global::System.Runtime.InteropServices.COMException("Getting a projection for this instance is intentionally not providedfor this component", unchecked((int)(0x80000003)));
        public global::Windows.Foundation.IAsyncOperation<global::System.Int32> SetPageModeHorizontalPosition([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 x) => throw new global::System.Runtime.InteropServices.COMException("Getting a projection for this instance is intentionally not providedfor this component", unchecked((int)(0x80000003)));
        public global::Windows.Foundation.IAsyncOperation<global::System.Int32> SetPageModePrintArea([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 x, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 y, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 width, [global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 height) => throw new global::System.Runtime.InteropServices.COMException("Getting a projection for this instance is intentionally not providedfor this component", unchecked((int)(0x80000003)));
        public global::Windows.Foundation.IAsyncOperation<global::System.Int32> SetPageModePrintDirection([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 direction) => throw new global::System.Runtime.InteropServices.COMException("Getting a projection for this instance is intentionally not providedfor this component", unchecked((int)(0x80000003)));
        public global::Windows.Foundation.IAsyncOperation<global::System.Int32> SetPageModeVerticalPosition([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 y) => throw new global::System.Runtime.InteropServices.COMException("Getting a projection for this instance is intentionally not providedfor this component", unchecked((int)(0x80000003)));
        public global::Windows.Foundation.IAsyncOperation<global::System.Int32> TransactionPrint([global::System.Runtime.InteropServices.InAttribute()] global::System.Int32 mode) => throw new global::System.Runtime.InteropServices.COMException("Getting a projection for this instance is intentionally not providedfor this component", unchecked((int)(0x80000003)));
        /// <summary>
        /// IStringable.ToString is implemented explicitly, so it does not replace Object.ToString.
        /// Only a caller that holds the instance as IStringable reaches this throw; a plain
        /// ToString call from .NET uses the inherited implementation.
        /// </summary>
        global::System.String global::Windows.Foundation.IStringable.ToString() => throw new global::System.Runtime.InteropServices.COMException("Getting a projection for this instance is intentionally not providedfor this component", unchecked((int)(0x80000003)));
    }
}
