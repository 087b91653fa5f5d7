using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;
using Windows.Foundation.Metadata;
using Windows.Graphics.Imaging;
using Windows.UI.Xaml.Media.Imaging;
using System.Threading.Tasks;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    internal partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
    {
        //////////////////////////////////////////////////////////////////////
        /// PrintData Function
        //////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////

        //
        // Command
        //

        private byte[] getCharactersetCmd(int characterset)
        {
            // Returns the ESC t command (1B 74 n) that selects a printer code page, or null when
            // no single-byte command applies.
            MPosDebug.WriteLine("PrinterImplementation getCharactersetCmd : START", _DebugId);
            MPosDebug.WriteLine("PrinterImplementation getCharactersetCmd : characterset = " + characterset, _DebugId);

            // A value counts as known if it appears in either code page enum.
            bool found = ((System.Collections.IEnumerable)Enum.GetValues(typeof(MPosCodePage))).Cast<int>().Any(x => x == characterset);
            found |= ((System.Collections.IEnumerable)Enum.GetValues(typeof(MPosEastAsiaCodePage))).Cast<int>().Any(x => x == characterset);

            // Any value from 0 to 100 is also accepted, even if neither enum names it; such values
            // are sent as the raw table number.
            if (characterset >= 0 && characterset <= 100)
            {
                found = true;
            }

            // Unknown values above 100 or below 0 yield null, so the caller sends no code page
            // command at all.
            if (found == false)
            {
                MPosDebug.WriteLine("PrinterImplementation getCharactersetCmd : END", _DebugId);
                return null;
            }

            // ESC t n; only the third byte changes below.
            byte[] cmd = { 0x1b, 0x74, 0x00 };

            // Maps the enum value to the printer's table number. Both Farsi pages share table 27.
            // Values not listed pass through unchanged, e.g. 60 becomes n = 60; anything above 255
            // would be truncated by the byte cast.
            switch ((MPosCodePage)characterset)
            {
                case MPosCodePage.MPOS_CODEPAGE_CP437:          cmd[2] = 0;     break;
                case MPosCodePage.MPOS_CODEPAGE_KATAKANA:       cmd[2] = 1;     break;
                case MPosCodePage.MPOS_CODEPAGE_CP850:          cmd[2] = 2;     break;
                case MPosCodePage.MPOS_CODEPAGE_CP860:          cmd[2] = 3;     break;
                case MPosCodePage.MPOS_CODEPAGE_CP863:          cmd[2] = 4;     break;
                case MPosCodePage.MPOS_CODEPAGE_CP865:          cmd[2] = 5;     break;
                case MPosCodePage.MPOS_CODEPAGE_WPC1252:        cmd[2] = 16;    break;
                case MPosCodePage.MPOS_CODEPAGE_CP866:          cmd[2] = 17;    break;
                case MPosCodePage.MPOS_CODEPAGE_CP852:          cmd[2] = 18;    break;
                case MPosCodePage.MPOS_CODEPAGE_CP858:          cmd[2] = 19;    break;
                case MPosCodePage.MPOS_CODEPAGE_CP862:          cmd[2] = 21;    break;
                case MPosCodePage.MPOS_CODEPAGE_CP864:          cmd[2] = 22;    break;
                case MPosCodePage.MPOS_CODEPAGE_THAI42:         cmd[2] = 23;    break;
                case MPosCodePage.MPOS_CODEPAGE_WPC1253:        cmd[2] = 24;    break;
                case MPosCodePage.MPOS_CODEPAGE_WPC1254:        cmd[2] = 25;    break;
                case MPosCodePage.MPOS_CODEPAGE_WPC1257:        cmd[2] = 26;    break;
                case MPosCodePage.MPOS_CODEPAGE_FARSI:          cmd[2] = 27;    break;
                case MPosCodePage.MPOS_CODEPAGE_FARSI_II:       cmd[2] = 27;    break;
                case MPosCodePage.MPOS_CODEPAGE_WPC1251:        cmd[2] = 28;    break;
                case MPosCodePage.MPOS_CODEPAGE_CP737:          cmd[2] = 29;    break;
                case MPosCodePage.MPOS_CODEPAGE_CP775:          cmd[2] = 30;    break;
                case MPosCodePage.MPOS_CODEPAGE_THAI14:         cmd[2] = 31;    break;
                case MPosCodePage.MPOS_CODEPAGE_WPC1255:        cmd[2] = 33;    break;
                case MPosCodePage.MPOS_CODEPAGE_THAI11:         cmd[2] = 34;    break;
                case MPosCodePage.MPOS_CODEPAGE_THAI18:         cmd[2] = 35;    break;
                case MPosCodePage.MPOS_CODEPAGE_CP855:          cmd[2] = 36;    break;
                case MPosCodePage.MPOS_CODEPAGE_CP857:          cmd[2] = 37;    break;
                case MPosCodePage.MPOS_CODEPAGE_CP928:          cmd[2] = 38;    break;
                case MPosCodePage.MPOS_CODEPAGE_THAI16:         cmd[2] = 39;    break;
                case MPosCodePage.MPOS_CODEPAGE_WPC1256:        cmd[2] = 40;    break;
                case MPosCodePage.MPOS_CODEPAGE_WPC1258:        cmd[2] = 41;    break;
                case MPosCodePage.MPOS_CODEPAGE_KHMER:          cmd[2] = 42;    break;
                case MPosCodePage.MPOS_CODEPAGE_WPC1250:        cmd[2] = 47;    break;
                case MPosCodePage.MPOS_CODEPAGE_LATIN9:         cmd[2] = 48;    break;
                case MPosCodePage.MPOS_CODEPAGE_TCVN:           cmd[2] = 49;    break;
                case MPosCodePage.MPOS_CODEPAGE_TCVN_CAPTIAL:   cmd[2] = 50;    break;
                case MPosCodePage.MPOS_CODEPAGE_VISCII:         cmd[2] = 51;    break;
                default:                                        cmd[2] = (byte)characterset;   break;
            }

            // Checked after the first switch, so an East Asian match overrides whatever byte was
            // chosen above.
            switch ((MPosEastAsiaCodePage)characterset)
            {
                // Shift-JIS reuses table 1, the same table as Katakana.
                case MPosEastAsiaCodePage.MPOS_CODEPAGE_SHIFTJIS:
                    cmd[2] = 1;
                    break;
                // These multi-byte pages have no ESC t table, so the command is dropped and null
                // is returned.
                case MPosEastAsiaCodePage.MPOS_CODEPAGE_GB2312:
                case MPosEastAsiaCodePage.MPOS_CODEPAGE_KSC5601:
                case MPosEastAsiaCodePage.MPOS_CODEPAGE_BIG5:
                    cmd = null;
                    break;
                default:
                    break;
            }

            if( cmd != null ) {
                MPosDebug.WriteLine("PrinterImplementation getCharactersetCmd : command[2] = " + cmd[2], _DebugId);
            }
            MPosDebug.WriteLine("PrinterImplementation getCharactersetCmd : END", _DebugId);
            return cmd;
        }

        //
        // Image
        //

        private async Task<byte[]> getPrintImageData(WriteableBitmap wb, int width, int alignment, int threshold, bool isDithering = true, int compressType = 1)
        {
            // The App instance does the bitmap-to-print-data conversion; a new one is created on
            // each call.
            App page = new App();


            MPosDebug.WriteLine("PrinterImplementation getPrintImageData : START", _DebugId);

            byte[] buffer = await page.ConvertTo2ndPrintData(wb, width, alignment, threshold, isDithering, compressType);

            MPosDebug.WriteLine("PrinterImplementation getPrintImageData : END", _DebugId);
            return buffer;
        }

        /// <summary>
        /// This overload takes brightness and an on/off compression flag instead of a threshold and
        /// a compression type.
        /// </summary>
        private async Task<byte[]> getPrintImageData(WriteableBitmap wb, int width, int alignment, int brightness, bool isDithering = true, bool isCompress = true)
        {
            App page = new App();


            MPosDebug.WriteLine("PrinterImplementation getPrintImageData : START", _DebugId);

            byte[] buffer = await page.ConvertTo2ndPrintData(wb, width, alignment, brightness, isDithering, isCompress);

            MPosDebug.WriteLine("PrinterImplementation getPrintImageData : END", _DebugId);
            return buffer;
        }

        /// <summary>
        /// Same conversion as the bitmap overloads, but reads the pixels from a decoder.
        /// </summary>
        private async Task<byte[]> getPrintImageData(BitmapDecoder decoder, int width, int alignment, int threshold, bool isDithering = true, int compressType = 1)
        {
            App page = new App();


            MPosDebug.WriteLine("PrinterImplementation getPrintImageData_Decoder : START", _DebugId);

            byte[] buffer = await page.ConvertTo2ndPrintData(decoder, width, alignment, threshold, isDithering, compressType);

            MPosDebug.WriteLine("PrinterImplementation getPrintImageData_Decoder : END", _DebugId);
            return buffer;
        }

        private async Task<byte[]> getPrintImageData(BitmapDecoder decoder, int width, int alignment, int brightness, bool isDithering = true, bool isCompress = true)
        {
            App page = new App();


            MPosDebug.WriteLine("PrinterImplementation getPrintImageData_Decoder : START", _DebugId);

            byte[] buffer = await page.ConvertTo2ndPrintData(decoder, width, alignment, brightness, isDithering, isCompress);

            MPosDebug.WriteLine("PrinterImplementation getPrintImageData_Decoder : END", _DebugId);
            return buffer;
        }

        //
        // Event Handler
        //

        public event Action<byte[]> dataEvent
        {
            add
            {
                return System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<Action<byte[]>>.GetOrCreateEventRegistrationTokenTable(ref dataReceivedTokens).AddEventHandler(value);
            }
            remove
            {
                System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<Action<byte[]>>.GetOrCreateEventRegistrationTokenTable(ref dataReceivedTokens).RemoveEventHandler(value);
            }
        }

        public event Action<uint> statusUpdateEvent
        {
            add
            {
                // The token returned here is what the runtime uses to remove this handler later.
                return System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<Action<uint>>.GetOrCreateEventRegistrationTokenTable(ref statusEventTokens).AddEventHandler(value);
            }
            remove
            {
                System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<Action<uint>>.GetOrCreateEventRegistrationTokenTable(ref statusEventTokens).RemoveEventHandler(value);
            }
        }
        //////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////
        

        private bool isDataEventHandlerRegistered(Delegate prospectiveHandler) {
            if(dataReceivedTokens?.InvocationList != null) {
                foreach(Delegate existingHandler in dataReceivedTokens.InvocationList.GetInvocationList()) {
                    if(existingHandler == prospectiveHandler) {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Same check as above, for the status event list.
        /// </summary>
        private bool isStatusEventHandlerRegistered(Delegate prospectiveHandler) {
            if(statusEventTokens?.InvocationList != null) {
                foreach(Delegate existingHandler in statusEventTokens.InvocationList.GetInvocationList()) {
                    if(existingHandler == prospectiveHandler) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Turns a raw status reply into the status bit mask used by this layer. The reply must
        /// hold at least three bytes: byte 0 for battery and drawer scan, byte 1 for the drawer pin
        /// and byte 2 for paper.
        /// </summary>
        private uint interpreteStatusData( byte[] statusBufferArray ) {
            uint status = 0;

            //
            // Battery Status
            //
            if ((statusBufferArray[0] & 0x20) != 0) {
                status |= 0x01;
            }

            //
            // DrawerScan Status
            //
            if ((statusBufferArray[0] & 0x04) != 0) {
                status |= 0x100;
            } else {
                status |= 0x80;   // drawer close
            }

            //
            // Cash Drawer Status
            //
            if ((statusBufferArray[1] & 0x01) != 0) {  // pin = Low => NG
                status |= 0x40;
            }

            //
            // Paper Status
            //
            if ((statusBufferArray[2] & 0x0C) != 0) {
                if ((status & 0x01) == 0) {
                    status |= 0x02;
                }
            } else if ((statusBufferArray[2] & 0x01) != 0 && (statusBufferArray[2] & 0x02) != 0) {
                status |= 0x04;
            }

            MPosDebug.WriteLine("PrinterImplementation interpreteStatusData : status + 0x" + status.ToString( "X2") );
            return status;
        }


        /// <summary>
        /// For models whose name contains "SPP", both drawer scan bits (0x100 and 0x80) are cleared
        /// from the stored status before it is reported.
        /// </summary>
        private void removeCashDrawerStatus()
        {
            if (!string.IsNullOrWhiteSpace(this._ModelName) && this._ModelName.Contains("SPP"))
            {
                _lastStatus &= ~0x100u;
                _lastStatus &= ~0x80u;
            }
        }

        /// <summary>
        /// The status is always stored, and SPP drawer bits are stripped, before the ASB check.
        /// This means _lastStatus stays current even while events are turned off.
        /// </summary>
        private void fireStatusUpdateEvent(uint status, bool forceFireEvent = false) {
            MPosDebug.WriteLine("PrinterImplementation: status = " + status);
            _lastStatus = status;
            removeCashDrawerStatus();

            // Events fire only when automatic status (ASB) is on, unless the caller forces it, as
            // on connect.
            if(!_AsbEnable && !forceFireEvent) {
                return;
            }
            if (statusEventTokens?.InvocationList == null) {
                MPosDebug.WriteLine("PrinterImplementation statusUpdateEvent is null");
            }
            MPosDebug.WriteLine("PrinterImplementation fireStatusUpdateEvent");
            // The stored value is sent, not the argument, so listeners see it after any SPP drawer
            // bits have been removed.
            statusEventTokens?.InvocationList?.Invoke(_lastStatus);
        }

        /// <summary>
        /// Handles unsolicited status data from the device.
        /// </summary>
        private async void onStatusUpdateEvent(int deviceId, byte[] data) {

            if (data == null) {
                return;
            }
            // While a status query is running, waits up to 10 × 200 ms = 2 s for it to finish, so
            // that the query's own result is reported first. The task is never completed, so each
            // Wait is just a 200 ms timed block.
            if(_GetStatus) {
                var     tcs = new TaskCompletionSource<bool>();
                int     waitCount = 10;

                while( _GetStatus && waitCount > 0) {
                    _ = tcs.Task.Wait(200); // msec
                    waitCount -= 1;
                }
            }
            fireStatusUpdateEvent( interpreteStatusData(data) );
        }

        private async void onConnectedEvent() {
            // Forced, so a connection is reported even when ASB is off.
            fireStatusUpdateEvent(MPosDefine.MPOS_PRINTER_STATUS_OK_CONNECTION, true);
        }

        private void onDisconnectedEvent()
        {
            MPosDebug.WriteLine("PrinterImplementation onDisconnectedEvent");
            // Bit 0x08 reports disconnection. This call is not forced, so nothing fires while ASB
            // is off, but _lastStatus is still updated.
            fireStatusUpdateEvent(0x08);
        }

        private void onDataReadEvent(int deviceId, byte[] data) {
            MPosDebug.WriteLine("PrinterImplementation onDataReadEvent : deviceId = " + deviceId + ", DeviceID = " + DeviceID);
            if (data == null) {
                return;
            }

            // In command mode, data from any other device id is ignored; in other modes all data
            // is passed on.
            if(CommandMode == MPosControllerPrinter.COMMAND_MODE && deviceId != DeviceID) {
                return;
            }

            _DeviceDataProcessor.writeData(data);
        }

        //////////////////////////////////////////////////////////////////////
        /// PUBLIC METHOD
        //////////////////////////////////////////////////////////////////////
        public async Task<int> cutPaper(bool feed, bool fullCut)
        {
            MPosDebug.WriteLine("PrinterImplementation cutPaper Async : CutPaper start");

            // Cut type depening on parameters passed
            byte cutType = MPosDefine.MPOS_CUT_PARTIAL;
            if (fullCut) {
                cutType = MPosDefine.MPOS_CUT_FULL;
                // Full cut with feed is the full-cut code plus 2.
                if (feed) {
                    cutType += 2;
                }
            } else
                if (feed) {
                cutType = MPosDefine.MPOS_CUT_PARTIAL_FEED;
            }

            MPosDebug.WriteLine("PrinterImplementation cutPaper Async : End");
            return await outputCommand("1B 69 " + cutType.ToString( "X2"));
        }

        /// <summary>
        /// Only sets the flag that fireStatusUpdateEvent checks; nothing is sent to the printer.
        /// </summary>
        public async Task<int> asbEnable(bool enable)
        {
            MPosDebug.WriteLine("PrinterImplementation asbEnable start");
            _AsbEnable = enable;
            MPosDebug.WriteLine("PrinterImplementation asbEnable end");
            return MPosDefine.MPOS_SUCCESS;
        }

        public async Task<uint> checkBattStatus()
        {
            uint        status = MPosDefine.MPOS_SUCCESS;
            byte[]      rbuffer;

            MPosDebug.WriteLine("PrinterImplementation CheckBattStatus start");
            // _GetStatus makes onStatusUpdateEvent wait while this query is running. It is cleared
            // right after the reply, and on failure too, because the status check comes after it.
            _GetStatus = true;
            status = await getStatusData(MPosDefine.MPOS_PRINTER_STATUS_BATT, out rbuffer);
            _GetStatus = false;
            if (status != MPosDefine.MPOS_SUCCESS) {
                return status;
            }
            // The returned value is the result code with the low-battery bit added. It is not the
            // interpreted status mask.
            if ((rbuffer[0] & MPosDefine.MPOS_PRINTER_STATUS_0_BATTERY) != 0) {
                status |= MPosDefine.MPOS_PRINTER_STATUS_LOWBATT_BIT;
            }
            // The event receives the fully interpreted mask, and follows the usual ASB rule.
            fireStatusUpdateEvent( interpreteStatusData(rbuffer));
            return status;
        }

        /// <summary>
        /// Unlike checkBattStatus, this returns the interpreted mask directly and fires no event.
        /// </summary>
        public async Task<uint> checkPrinterStatus() {
            uint        status = MPosDefine.MPOS_SUCCESS;
            byte[]      rbuffer;

            MPosDebug.WriteLine("PrinterImplementation checkPrinterStatus start");
            _GetStatus = true;
            status = await getStatusData(MPosDefine.MPOS_PRINTER_STATUS_PAPER, out rbuffer);
            _GetStatus = false;
            if (status != MPosDefine.MPOS_SUCCESS) {
                return status;
            }
            return interpreteStatusData(rbuffer);
       }

        public async Task<int> openDrawer(int pinNumber, int onTimePulse, int offTimePulse)
        {
            // ESC p m t1 t2: pin select, then on time and off time pulses.
            byte[] scmd = { 0x1B, 0x70, 0x00, 0x00, 0x00 };

            MPosDebug.WriteLine("PrinterImplementation OpenDrawer");
            List<byte> sendbytes = new List<byte>();
            sendbytes.AddRange(scmd);

            // Any pin value other than 2-pin falls back to the 5-pin byte 0x00.
            switch (pinNumber) {
                case MPosDefine.MPOS_CD_5PIN:   sendbytes[2] = 0x00;    break;
                case MPosDefine.MPOS_CD_2PIN:   sendbytes[2] = 0x01;    break;
                default:                        sendbytes[2] = 0x00;    break;
            }
            // A pulse of 0 is raised to 1 and values above 255 are capped at 255, so each fits in
            // one command byte.
            if (onTimePulse == 0) {
                onTimePulse = 1;
            } else if (onTimePulse > 0xFF) {
                onTimePulse = 0xFF;
            }
            sendbytes[3] = (byte)onTimePulse;

            if (offTimePulse == 0) {
                offTimePulse = 1;
            } else if (offTimePulse > 0xFF) {
                offTimePulse = 0xFF;
            }

            sendbytes[4] = (byte)offTimePulse;
            return await outputCommand(sendbytes.ToArray());
        }

        public async Task<int> getModelName( Action<string> modelDelegate )
        {
            uint        status = MPosDefine.MPOS_SUCCESS;

            MPosDebug.WriteLine("PrinterImplementation getModelName Async : start");
            // The result is passed to modelDelegate; the return value is only the status code.
            status = await getDeviceInformation(MPosDefine.MPOS_DEVICE_INFO_MODEL_NAME, modelDelegate);
            MPosDebug.WriteLine("PrinterImplementation getModelName Async : End");
            return (int)status;
        }


        public async Task<int> getFirmwareVersion(Action<string> versionDelegate)
        {
            uint        status = MPosDefine.MPOS_SUCCESS;

            MPosDebug.WriteLine("PrinterImplementation getFirmwareVersion Async : start");
            status = await getDeviceInformation(MPosDefine.MPOS_DEVICE_INFO_FIRM_VERSION, versionDelegate);
            MPosDebug.WriteLine("PrinterImplementation getFirmwareVersion Async : end");
            return (int)status;
        }

        public async Task<int> getPrintBufferSize(Action<int> bufferSizeDelegate)
        {
            uint        status = MPosDefine.MPOS_SUCCESS;

            MPosDebug.WriteLine("PrinterImplementation getPrintBufferSize Async : start");
            MPosDebug.WriteLine("PrinterImplementation getPrintBufferSize Async : end");
            return (int)status;
        }

        public async Task<int> clearPrintBuffer(Action<int> clearBufferResultDelegate)
        {
            uint        status = MPosDefine.MPOS_SUCCESS;

            MPosDebug.WriteLine("PrinterImplementation clearPrintBuffer Async : start");
            MPosDebug.WriteLine("PrinterImplementation clearPrintBuffer Async : start");
            return (int)status;
        }

        public async Task<int> getCodePageName(Action<string> cpNameDelegate)
        {
            uint        status = MPosDefine.MPOS_SUCCESS;

            MPosDebug.WriteLine("PrinterImplementation getCodePageName Async : start");
            status = await getDeviceInformation(MPosDefine.MPOS_DEVICE_INFO_CODEPAGE_NAME, cpNameDelegate);
            MPosDebug.WriteLine("PrinterImplementation getCodePageName Async : end");
            return (int)status;
        }

        //
        // Barcode & 2D Code
        //
        public async Task<int> printDataMatrix(string data, int alignment, int moduleSize)
        {
            MPosDebug.WriteLine("PrinterImplementation printDataMatrix : Start");
            byte[] sendData =
            {
                (byte) '<',
                (byte) 'c',
                (byte) '>',
            };

            List<byte> sd = new List<byte>();
            sd.AddRange(sendData);
            sd.AddRange(Encoding.UTF8.GetBytes(data));

            MPosDebug.WriteLine("PrinterImplementation printDataMatrix : End");
            // The length passed counts the 3 prefix bytes plus the string's character count. This
            // equals the byte count only when the data is ASCII.
            return await outputBarcode(MPosDefine.MPOS_BARCODE_DATAMATRIX, sd.ToArray(), sendData.Length + data.Length, alignment, moduleSize, 0);
        }

        public async Task<int> printGS1Databar(string data, int symbology, int alignment, int moduleSize)
        {
            MPosDebug.WriteLine("PrinterImplementation printGS1Databar : Start");
            int     type = 0;

            // The type byte is the ASCII digit '0' to '6'. An unlisted symbology leaves the type
            // byte as 0.
            switch (symbology) {
                case MPosDefine.MPOS_GS1DATABAR_OMNIDIRECTONAL:             type = 0x30;    break;
                case MPosDefine.MPOS_GS1DATABAR_TRUNCATED:                  type = 0x31;    break;
                case MPosDefine.MPOS_GS1DATABAR_STACKED:                    type = 0x32;    break;
                case MPosDefine.MPOS_GS1DATABAR_STACKED_OMNIDIRECTIONAL:    type = 0x33;    break;
                case MPosDefine.MPOS_GS1DATABAR_LIMITED:                    type = 0x34;    break;
                case MPosDefine.MPOS_GS1DATABAR_EXPANDED:                   type = 0x35;    break;
                case MPosDefine.MPOS_GS1DATABAR_EXPANDED_STACKED:           type = 0x36;    break;
            }
            // Header is "<00" + type + ">", e.g. "<000>" for omnidirectional.
            byte[] sendData =
            {
                (byte) '<',
                (byte) '0',
                (byte) '0',
                (byte) type,
                (byte) '>',
            };

            List<byte> sd = new List<byte>();
            sd.AddRange(sendData);
            sd.AddRange(Encoding.UTF8.GetBytes(data));

            MPosDebug.WriteLine("PrinterImplementation printGS1Databar : End");
            return await outputBarcode(MPosDefine.MPOS_BARCODE_GS1DATABAR, sd.ToArray(), sendData.Length + data.Length, alignment, moduleSize, 0);
        }

        public async Task<int> printQRCode(string data, int model, int alignment, int moduleSize, int eccLevel)
        {
            MPosDebug.WriteLine("PrinterImplementation printQRCode : Start");
            // Same "<c>" prefix as Data Matrix. Model is not used here; only the ECC level goes to
            // outputBarcode.
            byte[] sendData =
            {
                (byte) '<',
                (byte) 'c',
                (byte) '>',
            };

            List<byte> sd = new List<byte>();
            sd.AddRange(sendData);
            sd.AddRange(Encoding.UTF8.GetBytes(data));

            MPosDebug.WriteLine("PrinterImplementation printQRCode : End");
            return await outputBarcode(MPosDefine.MPOS_BARCODE_QRCODE, sd.ToArray(), sendData.Length + data.Length, alignment, moduleSize, eccLevel);
        }
    }
}
