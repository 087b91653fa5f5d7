#region

using System;
using System.Threading.Tasks;

#endregion
namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// The three modes are fixed at 0, 1 and 2.
    /// </summary>
    internal enum BgateDeviceReadMode
    {
        ONETIME = 0,
        AUTO_ENABLE = 1,
        AUTO_DISABLE = 2
    }
    [global::Windows.Foundation.Metadata.VersionAttribute(65540)]
    internal enum MPosCommandMode
    {
        MPOS_COMMAND_MODE_BGATE = 0,    // use BGATE command        (mPOS proprietary command type)
        /// <summary>
        /// This member is implicit and equals 1.
        /// </summary>
        MPOS_COMMAND_MODE_DIRECT        // use Hex direct command   (generic command type)
    }


    [global::Windows.Foundation.Metadata.VersionAttribute(65540)]
    internal enum MPosDeviceType
    {
        MPOS_DEVICE_CONFIG                  = 0,
        MPOS_DEVICE_LABEL_PRINTER           = 1,
        MPOS_DEVICE_PRINTER                 = 10,
        MPOS_DEVICE_HID                     = 20,
        MPOS_DEVICE_MSR                     = 30,
        MPOS_DEVICE_SCANNER                 = 40,
        MPOS_DEVICE_RESERVED1               = 50,
        MPOS_DEVICE_RFID                    = 60,
        MPOS_DEVICE_DALLAS_KEY              = 70,
        MPOS_DEVICE_NFC                     = 80,
        MPOS_DEVICE_RESERVED2               = 90,
        MPOS_DEVICE_UN_USBSERIAL            = 100, // device type unknown
        /// <summary>
        /// This member is implicit and equals 101, one past UN_USBSERIAL.
        /// </summary>
        MPOS_DEVICE_KNOWN                   ,
        MPOS_DEVICE_DISPLAY                 = 110,
        MPOS_DEVICE_USB_TO_SERIAL           = 120,
        MPOS_DEVICE_SCALE 					= 130,
        MPOS_DEVICE_RESERVED3 				= 140,
        MPOS_DEVICE_CONFIG_LOOKUP			= 255
    }

    /// <summary>
    /// LOCAL_PRINTER shares 10 with MPOS_DEVICE_PRINTER, but the two are distinct enum types.
    /// </summary>
    internal enum BgateDeviceId
    {
        COMMAND			    = 0,
        LOCAL_PRINTER	    = 10,
        PNP_COMMAND		    = 255
    }

    // Defines the connection type used to connect to peripherals
    [global::Windows.Foundation.Metadata.VersionAttribute(65540)]
    internal enum MPosInterfaceType
    {
        // Uses the Wifi connection
        MPOS_INTERFACE_WIFI = 0x1,

        // Uses the Ethernet connection
        MPOS_INTERFACE_ETHERNET = 0x2,

        // Uses the Bluetooth connection
        MPOS_INTERFACE_BLUETOOTH = 0x4,
    }

    /// <summary>
    /// START and END differ by one, 0x70 and 0x71.
    /// </summary>
    internal enum BgateMultiConnectionPage
    {
        /// <summary>
        ///     First byte of multi connection start commands sequence.
        /// </summary>
        START = 0x70,

        /// <summary>
        ///     First byte of multi connection end commands sequence.
        /// </summary>
        END = 0x71
    }

    // The interface that defines methods for communications
    internal interface IMPosConnection
    {
        // Property that returns the connection type of the current connection
        MPosInterfaceType _ConnectionType{ get;}

        // Property that specifies the command mode 
        MPosCommandMode _CommandMode { get; set; }

        // Property that returns the connection info in string format
        string _ConnectionInfo { get; set; }

        // Property that specifies whether Page Mode set or not 
        bool _PageModeInOut { set; get; }

        // Property that specifies whether Transaction Mode set or not 
        bool _TransactionModeInOut { set; get; }

        // Method that checks the connection status
        bool isConnected();

        // Method that opens the connection
        Task<bool> openAsync(MPosDeviceType deviceType, uint timeout = 3);

        // Method that closes the connection  
        Task<bool> closeAsync(uint timeout = 3);

        // Method that write data
        Task<int> writeAsync(int deviceId, byte[] data, bool storeData = true, bool addBgtHeader = true, uint timeoutInmilliseconds = 3000);

        // Method that reads data from device
        Task<byte[]> readAsync(uint timeoutInmilliseconds = 3000);
        /// <summary>
        /// Each add has a matching remove. To unsubscribe, pass the same delegate instance that was
        /// added, because a fresh lambda is a different delegate.
        /// </summary>
        void addStatusUpdateEvent(Action<int, byte[]> statusDelegate);
        void removeStatusUpdateEvent(Action<int, byte[]> statusDelegate);
        void addDataReadEvent(Action<int, byte[]> dataDelegate);
        void removeDataReadEvent(Action<int, byte[]> dataDelegate);
        void addDisconnectedEvent(Action disconnectedDelegate);
        void removeDisconnectedEvent(Action disconnectedDelegate);
        void addConnectedEvent(Action connectedDelegate);
        void removeConnectedEvent(Action connectedDelegate);
        void addDeviceListUpdateEvent(Action<int[]> devListDelegate);
        void removeDeviceListUpdateEvent(Action<int[]> devListDelegate);
        /// <summary>
        /// Device type is typed as Object, so nothing checks at compile time that it is an
        /// MPosDeviceType. It comes first here but last in getLowestDeviceId, where it defaults to
        /// null.
        /// </summary>
        Task<bool> isAvailableDeviceId(Object deviceType, uint deviceId, uint timeout = 1000);
        Task<int> getLowestDeviceId(uint timeout = 1000, Object deviceType = null);
        /// <summary>
        /// The header flag defaults to true, as addBgtHeader does on writeAsync.
        /// </summary>
        void setBufferStored(byte[] data, bool addHeader = true);
        byte[] getBufferStored();
        int[] getAllDeviceId();
        Task<int> clearBufferStored(int deviceId);
    }
}
