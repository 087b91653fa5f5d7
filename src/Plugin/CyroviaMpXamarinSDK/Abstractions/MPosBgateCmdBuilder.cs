/*
 * Builds hub request frames as bytes. Each public builder puts a command code and one-byte
 * arguments into a payload. The private command helper then frames that payload on the hub's
 * command channel through addMPosHeaderData, which callers can also use directly to frame data for
 * any device id. Nothing here sends a frame or reads a reply.
 */
namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Builds the hub's commands. Each is one frame: the marker 42 58 4C, the channel, a big-endian
    /// length and the payload, as the hub frames its own replies. Commands to the hub itself go on
    /// channel 0 and start with their command code.
    /// </summary>
    internal static class MPosBgateCmdBuilder
    {
        const byte CMD_TTY_USB_SERIAL_CONFIG_READ = 0x03;
        const byte CMD_TTY_USB_SERIAL_CONFIG_WRITE = 0x04;
        const byte CMD_BGATE_SERIAL_NUMBER_READ = 0x18;
        const byte CMD_PNP_ENABLE_DISABLE = 0x50;
        const byte CMD_READ_MODE = 0x52;

        /// <summary>
        /// Every header value is cut to one byte. deviceId keeps only its low byte, and the length
        /// is split high byte first, so a 300-byte payload gets 0x01 0x2C; a payload over 65535
        /// bytes loses the high bits of its length.
        /// </summary>
        public static byte[] addMPosHeaderData(uint deviceId, byte[] data)
        {
            byte[] frame = new byte[6 + data.Length];
            frame[0] = 0x42;
            frame[1] = 0x58;
            frame[2] = 0x4C;
            frame[3] = (byte)deviceId;
            frame[4] = (byte)(data.Length >> 8);
            frame[5] = (byte)data.Length;
            System.Buffer.BlockCopy(data, 0, frame, 6, data.Length);
            return frame;
        }

        static byte[] command(params byte[] payload)
        {
            return addMPosHeaderData((uint)BgateDeviceId.COMMAND, payload);
        }

        /// <summary>
        /// The page value itself serves as the command code, followed by the device id's low byte.
        /// </summary>
        public static byte[] getPageStartEndCmd(uint deviceId, BgateMultiConnectionPage page)
        {
            return command((byte)page, (byte)deviceId);
        }

        public static byte[] getPnpEnableDisableCmd(bool enable)
        {
            return command(CMD_PNP_ENABLE_DISABLE, (byte)(enable ? 1 : 0));
        }

        public static byte[] getReadModeCmd(uint deviceId, BgateDeviceReadMode mode)
        {
            return command(CMD_READ_MODE, (byte)deviceId, (byte)mode);
        }

        public static byte[] getBgateSerialNumberReadCmd()
        {
            return command(CMD_BGATE_SERIAL_NUMBER_READ);
        }

        public static byte[] getTTYUSBSerialConfigReadCmd(int devID)
        {
            return command(CMD_TTY_USB_SERIAL_CONFIG_READ, (byte)devID);
        }

        /// <summary>
        /// Each setting is sent as one byte, so each must be a code under 256; a baudRate of 9600
        /// would go out as 128.
        /// </summary>
        public static byte[] getTTYUSBSerialConfigWriteCmd(int devID, int baudRate, int dataBit, int stopBit, int parityBit, int flowControl)
        {
            return command(CMD_TTY_USB_SERIAL_CONFIG_WRITE, (byte)devID, (byte)baudRate, (byte)dataBit, (byte)stopBit, (byte)parityBit, (byte)flowControl);
        }
    }
}
