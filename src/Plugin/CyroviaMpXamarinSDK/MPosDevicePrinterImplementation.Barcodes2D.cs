/*
 * Builds byte command sequences for DataMatrix, GS1 DataBar and QR Code symbols and sends them to
 * the connected printer. Each method first checks that the device is open. It then fills a preset
 * settings command from its arguments (module size clamped to a range, alignment, and
 * symbol-specific options) and puts that command in front of a store command. The store command
 * carries the UTF-8 data with a two-byte length field and is followed by a print command. The
 * whole buffer goes out in one writeAsync call over the shared _MPosConnection to DeviceID, and
 * the byte count it returns is mapped to a CodeResult value.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace  WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    /// <summary>
    /// Implementation for MPos Device Printer
    /// </summary>
    internal partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
    {
        /// <summary>
        /// Returns MPOS_FAIL_NO_OPEN before building anything if the printer is not open. It
        /// returns MPOS_FAIL when the write throws or reports zero or fewer bytes, and MPOS_SUCCESS
        /// otherwise. Exceptions from building or writing the buffer are logged and not rethrown.
        /// </summary>
        public async Task<int> printDataMatrix ( string data, int alignment, int moduleSize )
        {
            MPosDebug.WriteLine( "PrinterImplementation printDataMatrix : START" );
            MPosDebug.WriteLine("PrinterImplementation printDataMatrix : data = " + data + ", moduleSize = " + moduleSize);

            if ( !IsOpen || _MPosConnection == null )
            {
                MPosDebug.WriteLine("PrinterImplementation printDataMatrix : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation printDataMatrix : END");
                return CodeResult.MPOS_FAIL_NO_OPEN;
            }

            // ESC/POS Command INIT, STATUS-C
            byte[] initCommand = new byte[] { 0x1d, 0x28, 0x6b, 0x00, 0x00, 0x33, 0x50, 0x30 };
            byte[] statusCCommand = new byte[] { 0x1d, 0x28, 0x6b, 0x03, 0x00, 0x33, 0x51, 0x30 };

            // ESC/POS Command AREASIZE / ALIGN
            byte[] paraCommand = new byte[] { 0x1d, 0x28, 0x6b, 0x03, 0x00, 0x33, 0x43, 0x03, 0x1b, 0x61, 0x00 };
            // For model names containing SRP, STP or BGT, byte 5 of all three commands is switched
            // to the same alternate value in one statement, so the settings, store and print
            // commands stay matched. Other models keep the preset byte.
            if ( _ModelName.Contains( "SRP" ) || _ModelName.Contains( "STP" ) || _ModelName.Contains( "BGT" ) )
            {
                paraCommand[ 5 ] = initCommand[ 5 ] = statusCCommand[ 5 ] = 0x3d;
            }
            // The cast happens before clamping, so only the low 8 bits of moduleSize count. For
            // example, 1 becomes 2, 5 becomes 3, 258 wraps to 2 and stays 2, 256 wraps to 0 and is
            // raised to 2, and -1 wraps to 255 and is lowered to 3.
            paraCommand[ 7 ] = ( byte ) moduleSize;

            if ( paraCommand [ 7 ] < 2 )
            {
                paraCommand [ 7 ] = 2;
            }
            else if ( paraCommand [ 7 ] > 3 )
            {
                paraCommand [ 7 ] = 3;
            }

            // Left, center and right set the last byte of paraCommand to 0, 1 or 2. Any other
            // value instead zeroes the two bytes before it and leaves the last byte at its preset
            // 0.
            switch ( ( MPosAlignment ) alignment ) {
            case MPosAlignment.MPOS_ALIGNMENT_LEFT:
                    paraCommand [ paraCommand.Length - 1 ] = 0x00;
                    break;
            case MPosAlignment.MPOS_ALIGNMENT_CENTER:
                    paraCommand [ paraCommand.Length - 1 ] = 0x01;
                    break;
            case MPosAlignment.MPOS_ALIGNMENT_RIGHT:
                    paraCommand [ paraCommand.Length - 1 ] = 0x02;
                    break;
            default:
                    paraCommand [ paraCommand.Length - 2 ] = 0x00;
                    paraCommand [ paraCommand.Length - 3 ] = 0x00;
                    break;
            }

            // Data
            byte[] dataTransfer = Encoding.UTF8.GetBytes(data);

            // ESC/POS Command PRINT
            initCommand[3] = ( byte )  ( ( dataTransfer.Length + 3 ) % 0x100 );
            // Bytes 3 and 4 hold the low and high byte of the count of bytes that follow them: the
            // three command bytes at indices 5 to 7 plus the data. For example, 300 data bytes
            // give 303, stored as 47 and 1.
            initCommand[4] = ( byte ) ( ( dataTransfer.Length + 3 ) / 0x100 );

            // Stays 0 if building or writing the buffer throws, and the check below turns that 0
            // into MPOS_FAIL.
            int writeBytes = 0;
            try
            {
                // Command Buffer
                byte[] beforeCommandBuffer = new byte[initCommand.Length + dataTransfer.Length + statusCCommand.Length];
                // Assembled as store command, data, then print command. The settings command is
                // placed in front of this block below, so the printer gets size and alignment
                // before the symbol is stored and printed.
                Buffer.BlockCopy(initCommand, 0, beforeCommandBuffer, 0, initCommand.Length);
                Buffer.BlockCopy(dataTransfer, 0, beforeCommandBuffer, initCommand.Length, dataTransfer.Length);
                Buffer.BlockCopy(statusCCommand, 0, beforeCommandBuffer, initCommand.Length + dataTransfer.Length, statusCCommand.Length);

                // Command AREASIZE / ALIGN
                byte[] setCommandBuffer = new byte[beforeCommandBuffer.Length + paraCommand.Length];
                // The total length is the 11-byte settings command plus 8 + data + 8 bytes; for
                // example, 3 data bytes give a 30-byte buffer.
                Buffer.BlockCopy(paraCommand, 0, setCommandBuffer, 0, paraCommand.Length);
                Buffer.BlockCopy(beforeCommandBuffer, 0, setCommandBuffer, paraCommand.Length, beforeCommandBuffer.Length);

                // Write Data
                writeBytes = await _MPosConnection.writeAsync( DeviceID, setCommandBuffer, true, true, 3000 );
            }
            catch ( Exception ex ) {
                MPosDebug.WriteLine( "PrinterImplementation printDataMatrix : Exception = " + ex );
            }

            MPosDebug.WriteLine("PrinterImplementation printDataMatrix : written bytes = " + writeBytes);
            MPosDebug.WriteLine("PrinterImplementation printDataMatrix : END");

            // Any non-positive result, including the 0 left after an exception, is reported as a
            // failure. The byte count is not compared with the buffer length.
            if ( writeBytes <= 0 )
            {
                return CodeResult.MPOS_FAIL;
            }

            return CodeResult.MPOS_SUCCESS;
        }

        /// <summary>
        /// Follows the same flow as printDataMatrix, but with a nine-byte store command whose last
        /// byte selects the stacked DataBar variant. An unrecognized symbology returns
        /// MPOS_FAIL_INVALID_PARAMETER before any data is encoded or written. The data itself is
        /// not logged, and the exception log keeps only ex.Message.
        /// </summary>
        public async Task<int> printGS1Databar ( string data, int symbology, int alignment, int moduleSize )
        {
            MPosDebug.WriteLine("PrinterImplementation printGS1Databar : START");
            MPosDebug.WriteLine("PrinterImplementation printGS1Databar : symbology = " + symbology + ", alignment = " + alignment);
            MPosDebug.WriteLine("PrinterImplementation printGS1Databar : moduleSize = " + moduleSize);

            if ( !IsOpen || _MPosConnection == null )
            {
                MPosDebug.WriteLine("PrinterImplementation printGS1Databar : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation printGS1Databar : END");
                return CodeResult.MPOS_FAIL_NO_OPEN;
            }

            // ESC/POS Command INIT, STATUS-C
            byte[] initCommand = new byte[] { 0x1d, 0x28, 0x6b, 0x00, 0x00, 0x33, 0x50, 0x30, 0x48 };
            byte[] statusCCommand = new byte[] { 0x1d, 0x28, 0x6b, 0x03, 0x00, 0x33, 0x51, 0x30 };

            // ESC/POS Command AREASIZE / ALIGN
            byte[] paraCommand = new byte[] { 0x1d, 0x28, 0x6b, 0x03, 0x00, 0x33, 0x43, 0x02, 0x1b, 0x61, 0x00 };
            // Clamped to 1 to 8 after the byte cast, so 0 becomes 1, 12 becomes 8, and 260 wraps
            // to 4 and is kept. Unlike printDataMatrix, there is no model-name adjustment here.
            paraCommand[7] = ( byte ) moduleSize;

            if ( paraCommand [ 7 ] < 1 )
            {
                paraCommand [ 7 ] = 1;
            }
            else if ( paraCommand [ 7 ] > 8 )
            {
                paraCommand [ 7 ] = 8;
            }

            // Symbol Type
            switch ( ( MPosGS1DatabarSymbol ) symbology ) {
            // The chosen code goes into index 8 of the store command, directly after the preset
            // bytes, so it lies inside the length-counted part.
            case MPosGS1DatabarSymbol.MPOS_BARCODE_GS1_RSS14STACKEDOMNIDIRECTIONAL:
                    initCommand[ 8 ] = 0x48;
                    break;
            case MPosGS1DatabarSymbol.MPOS_BARCODE_GS1_RSS14STACKED:
                    initCommand[ 8 ] = 0x49;
                    break;
            default:
                    MPosDebug.WriteLine("PrinterImplementation printGS1Databar : MPOS_FAIL_INVALID_PARAMETER");
                    MPosDebug.WriteLine("PrinterImplementation printGS1Databar : END");
                    return CodeResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Alignment
            switch ( ( MPosAlignment ) alignment ) {
            case MPosAlignment.MPOS_ALIGNMENT_LEFT:
                    paraCommand [ paraCommand.Length - 1 ] = 0x00;
                    break;
            case MPosAlignment.MPOS_ALIGNMENT_CENTER:
                    paraCommand [ paraCommand.Length - 1 ] = 0x01;
                    break;
            case MPosAlignment.MPOS_ALIGNMENT_RIGHT:
                    paraCommand [ paraCommand.Length - 1 ] = 0x02;
                    break;
            default:
                    paraCommand [ paraCommand.Length - 2 ] = 0x00;
                    paraCommand [ paraCommand.Length - 3 ] = 0x00;
                    break;
            }

            // Data
            byte[] dataTransfer = Encoding.UTF8.GetBytes( data );

            // ESC/POS Command PRINT
            initCommand[3] = ( byte ) ( ( dataTransfer.Length + 4 ) % 0x100 );
            // The count is data length plus 4 here, because the store command carries four bytes
            // after its length field (indices 5 to 8). For example, 10 data bytes give 14, stored
            // as 14 and 0.
            initCommand[4] = ( byte ) ( ( dataTransfer.Length + 4 ) / 0x100 );

            int writeBytes = 0;

            try
            {
                // Command Buffer
                byte[] beforeCommandBuffer = new byte[initCommand.Length + dataTransfer.Length + statusCCommand.Length];
                // Same layout as in printDataMatrix: settings command first, then the store
                // command with the symbol code and data, then the print command.
                Buffer.BlockCopy(initCommand, 0, beforeCommandBuffer, 0, initCommand.Length);
                Buffer.BlockCopy(dataTransfer, 0, beforeCommandBuffer, initCommand.Length, dataTransfer.Length);
                Buffer.BlockCopy(statusCCommand, 0, beforeCommandBuffer, initCommand.Length + dataTransfer.Length, statusCCommand.Length);

                // Command AREASIZE / ALIGN
                byte[] setCommandBuffer = new byte[beforeCommandBuffer.Length + paraCommand.Length];
                Buffer.BlockCopy(paraCommand, 0, setCommandBuffer, 0, paraCommand.Length);
                Buffer.BlockCopy(beforeCommandBuffer, 0, setCommandBuffer, paraCommand.Length, beforeCommandBuffer.Length);

                // Write Data
                writeBytes = await _MPosConnection.writeAsync( DeviceID, setCommandBuffer, true, true, 3000 );
            }
            catch ( Exception ex ) {
                MPosDebug.WriteLine("PrinterImplementation printGS1Databar : Exception = " + ex.Message);
            }

            MPosDebug.WriteLine("PrinterImplementation printGS1Databar : written bytes = " + writeBytes);
            MPosDebug.WriteLine("PrinterImplementation printGS1Databar : END");

            if ( writeBytes <= 0 )
            {
                return CodeResult.MPOS_FAIL;
            }

            return CodeResult.MPOS_SUCCESS;
        }

        /// <summary>
        /// Patches the QR model, module size, error-correction level and alignment into one 28-byte
        /// settings block made of four commands, and sends that block ahead of the store and print
        /// commands. An unrecognized model returns MPOS_FAIL_INVALID_PARAMETER before any encoding.
        /// The not-open check and the result mapping match the other two methods.
        /// </summary>
        public async Task<int> printQRCode ( string data, int model, int alignment, int moduleSize, int eccLevel )
        {
            MPosDebug.WriteLine("PrinterImplementation printQRCode : START");
            MPosDebug.WriteLine("PrinterImplementation printQRCode : model = " + model + ", alignment = " + alignment);
            MPosDebug.WriteLine("PrinterImplementation printQRCode : moduleSize = " + moduleSize + ", eccLevel = " + eccLevel);

            if ( !IsOpen || _MPosConnection == null ) {
                MPosDebug.WriteLine("PrinterImplementation printQRCode : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation printQRCode : END");
                return CodeResult.MPOS_FAIL_NO_OPEN;
            }

            // ESC/POS Command INIT, STATUS-C
            byte[] initCommand = new byte[] { 0x1d, 0x28, 0x6b, 0x00, 0x00, 0x31, 0x50, 0x30 };
            byte[] statusCCommand = new byte[] { 0x1d, 0x28, 0x6b, 0x03, 0x00, 0x31, 0x51, 0x30 };

            // ESC/POS Command QRCODE
            byte[] functionCommand = new byte[] { 0x1d, 0x28, 0x6b, 0x04, 0x00, 0x31, 0x41, 0x31, 0x00,
                                                0x1d, 0x28, 0x6b, 0x03, 0x00, 0x31, 0x43, 0x03,
                                                0x1d, 0x28, 0x6b, 0x03, 0x00, 0x31, 0x45, 0x30,
                                                0x1b, 0x61, 0x00 };

            // Data
            MPosDebug.WriteLine("PrinterImplementation printQRCode : data = " + data);
            MPosDebug.WriteLine("PrinterImplementation printQRCode : model = " + model);
            MPosDebug.WriteLine("PrinterImplementation printQRCode : alignment = " + alignment);
            MPosDebug.WriteLine("PrinterImplementation printQRCode : moduleSize = " + moduleSize);
            MPosDebug.WriteLine("PrinterImplementation printQRCode : eccLevel = " + eccLevel);

            switch ( ( MPos2dCodeType ) model )
            {
            // Index 7 of the settings block takes the model selector, and both valid cases
            // overwrite the preset value there.
            case MPos2dCodeType.MPOS_BARCODE_QRCODE_MODEL1:
                    functionCommand[7] = 0x31;
                    break;
            case MPos2dCodeType.MPOS_BARCODE_QRCODE_MODEL2:
                    functionCommand[7] = 0x32;
                    break;
            default:
                    MPosDebug.WriteLine("PrinterImplementation printQRCode : MPOS_FAIL_INVALID_PARAMETER");
                    MPosDebug.WriteLine("PrinterImplementation printQRCode : END");
                    return CodeResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Index 16 is the last byte of the second command in the block. As above, the cast
            // comes before clamping, so 0 or 256 becomes 1 and 9 becomes 8.
            functionCommand[16] = ( byte ) moduleSize;

            if ( functionCommand [ 16 ] < 1 )
            {
                functionCommand [ 16 ] = 1;
            }
            else if ( functionCommand [ 16 ] > 8 )
            {
                functionCommand [ 16 ] = 8;
            }

            // Index 24 ends the third command. A level that matches no case leaves the preset
            // 0x30, which is the same byte the L case writes, so unknown levels produce the same
            // bytes as L.
            switch ( ( MPosQRCodeECCLevel ) eccLevel )
            {
            case MPosQRCodeECCLevel.MPOS_QRCODE_ECC_LEVEL_L:
                    functionCommand[24] = 0x30;
                    break;
            case MPosQRCodeECCLevel.MPOS_QRCODE_ECC_LEVEL_M:
                    functionCommand[24] = 0x31;
                    break;
            case MPosQRCodeECCLevel.MPOS_QRCODE_ECC_LEVEL_Q:
                    functionCommand[24] = 0x32;
                    break;
            case MPosQRCodeECCLevel.MPOS_QRCODE_ECC_LEVEL_H:
                    functionCommand[24] = 0x33;
                    break;
            }

            // Alignment
            switch ( ( MPosAlignment ) alignment )
            {
            // Patches the last three bytes of the block in the same way as the other two methods.
            case MPosAlignment.MPOS_ALIGNMENT_LEFT:
                    functionCommand [ functionCommand.Length - 1 ] = 0x00;
                    break;
            case MPosAlignment.MPOS_ALIGNMENT_CENTER:
                    functionCommand [ functionCommand.Length - 1 ] = 0x01;
                    break;
            case MPosAlignment.MPOS_ALIGNMENT_RIGHT:
                    functionCommand [ functionCommand.Length - 1 ] = 0x02;
                    break;
            default:
                    functionCommand [ functionCommand.Length - 2 ] = 0x00;
                    functionCommand [ functionCommand.Length - 3 ] = 0x00;
                    break;
            }

            byte[] dataTransfer = Encoding.UTF8.GetBytes(data);

            // ESC/POS Command PRINT
            initCommand[3] = ( byte ) ( ( dataTransfer.Length + 3 ) % 0x100 );
            // The count adds 3 for the three store-command bytes after the length field; for
            // example, 70 data bytes give 73, stored as 73 and 0.
            initCommand[4] = ( byte ) ( ( dataTransfer.Length + 3 ) / 0x100 );

            int writeBytes = 0;
            try
            {
                // Data
                byte[] commandBuffer = new byte[initCommand.Length + dataTransfer.Length + statusCCommand.Length];
                Buffer.BlockCopy(initCommand, 0, commandBuffer, 0, initCommand.Length);
                Buffer.BlockCopy(dataTransfer, 0, commandBuffer, initCommand.Length, dataTransfer.Length);
                Buffer.BlockCopy(statusCCommand, 0, commandBuffer, initCommand.Length + dataTransfer.Length, statusCCommand.Length);

                // Command QRCODE
                byte[] setCommandBuffer = new byte[commandBuffer.Length + functionCommand.Length];
                // The 28-byte settings block goes first, so model, size, level and alignment are
                // set before the store and print commands. For example, 5 data bytes give 28 + 8 +
                // 5 + 8 = 49 bytes.
                Buffer.BlockCopy(functionCommand, 0, setCommandBuffer, 0, functionCommand.Length);
                Buffer.BlockCopy(commandBuffer, 0, setCommandBuffer, functionCommand.Length, commandBuffer.Length);

                writeBytes = await _MPosConnection.writeAsync( DeviceID, setCommandBuffer, true, true, 3000 );
            }
            catch ( Exception ex )
            {
                MPosDebug.WriteLine( "PrinterImplementation printQRCode : Exception = " + ex );
            }

            MPosDebug.WriteLine("PrinterImplementation printQRCode : written bytes = " + writeBytes);
            MPosDebug.WriteLine("PrinterImplementation printQRCode : END");

            // writeAsync gets the same 3000 value and two true flags as in the other methods, and
            // its return is only checked for being positive.
            if ( writeBytes <= 0 ) {
                return CodeResult.MPOS_FAIL;
            }

            return CodeResult.MPOS_SUCCESS;
        }
    }
}
