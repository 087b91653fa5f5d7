// Temporary: the device classes that MPosConnectionImplementation tests for, until their own files
// join the build. Each issue that brings one in deletes its line here.
namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    internal class MPosControllerScannerImplementation { }
    internal class MPosControllerBCDImplementation { }
    internal class MPosControllerUSBSerialImplementation { }
}
