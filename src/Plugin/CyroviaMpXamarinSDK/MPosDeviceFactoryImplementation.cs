/*
 * Builds device objects for the SDK from an MPosDeviceType value. Values outside the enum and most
 * defined types yield null. Only the label printer, printer, scanner and USB-to-serial types get a
 * new implementation with its own id from a shared counter. The configuration lookup type gets an
 * object built with zeros instead.
 */
using System;
using System.Linq;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    /// <summary> 
    /// Device Factory Implementation Class
    /// </summary> 
    internal class MPosDeviceFactoryImplementation : IMPosDeviceFactory
    {
        /// <summary>
        /// Shared by every factory instance and raised once per device built, so device ids start
        /// at 256. The increment is atomic, so two threads building devices at once get different
        /// ids.
        /// </summary>
        private static int _uniqueDeviceId = 256;

        /// <summary> 
        /// create device function
        /// </summary> 
        public MPosControllerDevices createDevice(MPosDeviceType deviceType)
        {            
            // Left null by every case that does not assign it, so types such as HID, MSR or NFC
            // return null.
            MPosControllerDevices device = default;

            MPosDebug.WriteLine("createDevice : START");
            MPosDebug.WriteLine("createDevice : deviceType = " + deviceType.ToString());

            // Deviceタイプのリストに情報がない場合はnullを返す
            if ((Enum.GetValues(typeof(MPosDeviceType)).Cast<int>()).Any(x => x == (int)deviceType) != true)
            {
                // Reached for an integer cast to MPosDeviceType that matches no named enum value.
                // The switch below has no default case, so such a value would also have produced
                // null.
                MPosDebug.WriteLine("createDevice : END");
                return null;
            }                
                      
            switch (deviceType)
            {
                // デバイスタイプに合わせて、デバイスを設定する
                case MPosDeviceType.MPOS_DEVICE_CONFIG:
                    break;
                case MPosDeviceType.MPOS_DEVICE_LABEL_PRINTER:
                    // Interlocked.Increment returns the new value, so subtracting 1 gives the
                    // value before the increment. The first device gets 256 and leaves the counter
                    // at 257.
                    device = new MPosDeviceLabelPrinterImplementation((int)deviceType, System.Threading.Interlocked.Increment(ref _uniqueDeviceId) - 1);
                    break;
                case MPosDeviceType.MPOS_DEVICE_PRINTER:
                    device = new MPosDevicePrinterImplementation((int)deviceType, System.Threading.Interlocked.Increment(ref _uniqueDeviceId) - 1);
                    break;
                case MPosDeviceType.MPOS_DEVICE_HID:
                    break;
                case MPosDeviceType.MPOS_DEVICE_MSR:
                    break;
                case MPosDeviceType.MPOS_DEVICE_SCANNER:
                    device = new MPosControllerScannerImplementation((int)deviceType, System.Threading.Interlocked.Increment(ref _uniqueDeviceId) - 1);
                    break;
                case MPosDeviceType.MPOS_DEVICE_RESERVED1:
                    break;
                case MPosDeviceType.MPOS_DEVICE_RFID:
                    break;
                case MPosDeviceType.MPOS_DEVICE_DALLAS_KEY:
                    break;
                case MPosDeviceType.MPOS_DEVICE_NFC:
                    break;
                case MPosDeviceType.MPOS_DEVICE_RESERVED2:
                    break;
                case MPosDeviceType.MPOS_DEVICE_UN_USBSERIAL:
                    break;
                case MPosDeviceType.MPOS_DEVICE_USB_TO_SERIAL:
                    device = new MPosControllerUSBSerialImplementation((int)deviceType, System.Threading.Interlocked.Increment(ref _uniqueDeviceId) - 1);
                    break;
                case MPosDeviceType.MPOS_DEVICE_CONFIG_LOOKUP:
                    // Passes 0 for both constructor values and does not draw from _uniqueDeviceId,
                    // so configuration lookups never use up device ids.
                    device = new MposConfigurationImplementation(0, 0);
                    break;
                case MPosDeviceType.MPOS_DEVICE_DISPLAY:
                    break;
                case MPosDeviceType.MPOS_DEVICE_SCALE:
                    break;
                case MPosDeviceType.MPOS_DEVICE_RESERVED3:
                    break;
                case MPosDeviceType.MPOS_DEVICE_KNOWN:
                    break;
            }
                
            MPosDebug.WriteLine("createDevice : END");
            // Deviceを返す
            return device;
        }
    } 
}
