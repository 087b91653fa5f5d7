/*
 * Builds the printer's character-set selection command, exposes the data and status events, and
 * turns raw status bytes into a status bit mask. Incoming bytes enter through onDataReadEvent,
 * which filters them by device id in hub mode and hands them to the shared _DeviceDataProcessor;
 * RaiseDataReceived passes data on to dataEvent subscribers. Status goes from interpreteStatusData
 * into fireStatusUpdateEvent, which always records _lastStatus and strips the drawer bits for some
 * models. It notifies subscribers only when _AsbEnable is set or the caller forces it. Handlers
 * live in lazily created token tables, and the registration checks read the same tables that the
 * event accessors write.
 */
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
            MPosDebug.WriteLine("PrinterImplementation getCharactersetCmd : START", _DebugId);
            MPosDebug.WriteLine("PrinterImplementation getCharactersetCmd : characterset = " + characterset, _DebugId);

            // A value is accepted if it matches any member of either code-page enum; these two
            // checks run before the range check, so a value outside 0..100 still passes when an
            // enum names it.
            bool found = Enum.GetValues(typeof(MPosCodePage)).Cast<int>().Any(x => x == characterset);
            found |= Enum.GetValues(typeof(MPosEastAsiaCodePage)).Cast<int>().Any(x => x == characterset);

            // Any value from 0 to 100 passes even if no enum names it, so callers can pass a raw
            // table number straight through.
            if (characterset >= 0 && characterset <= 100)
            {
                found = true;
            }

            // Unknown values produce no command at all, and callers must handle a null result.
            if (found == false)
            {
                MPosDebug.WriteLine("PrinterImplementation getCharactersetCmd : END", _DebugId);
                return null;
            }

            // Three-byte command whose last byte holds the table number; the first two bytes stay
            // fixed and only index 2 is changed below.
            byte[] cmd = { 0x1b, 0x74, 0x00 };

            // Maps each named code page to its table byte, and some names share a byte (both FARSI
            // values give 27). Running this switch on an east-Asian value falls to the default
            // unless the numbers happen to match.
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
                // Unnamed values are sent as their own byte, for example 60 becomes cmd[2] = 60.
                // The cast keeps only the low eight bits.
                default:                                        cmd[2] = (byte)characterset;   break;
            }

            // This second switch runs after the first and wins over it: SHIFTJIS forces byte 1,
            // and three east-Asian pages have no command.
            switch ((MPosEastAsiaCodePage)characterset)
            {
                case MPosEastAsiaCodePage.MPOS_CODEPAGE_SHIFTJIS:
                    cmd[2] = 1;
                    break;
                case MPosEastAsiaCodePage.MPOS_CODEPAGE_GB2312:
                case MPosEastAsiaCodePage.MPOS_CODEPAGE_KSC5601:
                case MPosEastAsiaCodePage.MPOS_CODEPAGE_BIG5:
                    // Null here tells the caller that no table-select command is sent for these
                    // pages.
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

        //
        // Event Handler
        //

        public event Action<byte[]> dataEvent
        {
            add
            {
                // GetOrCreate builds the table in dataReceivedTokens on first use, so the field
                // can stay null until someone subscribes.
                System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<Action<byte[]>>.GetOrCreateEventRegistrationTokenTable(ref dataReceivedTokens).AddEventHandler(value);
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
                System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<Action<uint>>.GetOrCreateEventRegistrationTokenTable(ref statusEventTokens).AddEventHandler(value);
            }
            remove
            {
                System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<Action<uint>>.GetOrCreateEventRegistrationTokenTable(ref statusEventTokens).RemoveEventHandler(value);
            }
        }
        /// <summary>
        /// Raises dataEvent with data the printer sent back.
        /// </summary>
        private void RaiseDataReceived(byte[] data)
        {
            // InvocationList is null when no handler is registered, and the null-conditional calls
            // then skip the raise quietly.
            dataReceivedTokens?.InvocationList?.Invoke(data);
        }
        //////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////
        

        private bool isDataEventHandlerRegistered(Delegate prospectiveHandler) {
            if(dataReceivedTokens?.InvocationList != null) {
                // Walks the single delegates of the combined list; delegate equality matches
                // handlers with the same target and method, not just the same instance.
                foreach(Delegate existingHandler in dataReceivedTokens.InvocationList.GetInvocationList()) {
                    if(existingHandler == prospectiveHandler) {
                        return true;
                    }
                }
            }
            return false;
        }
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
        /// Needs at least three bytes. Each input bit sets a distinct output bit, except the drawer
        /// scan, which always sets one of 0x100 or 0x80.
        /// </summary>
        private uint interpreteStatusData( byte[] statusBufferArray ) {
            uint status = 0;

            //
            // Battery Status
            //
            if ((statusBufferArray[0] & 0x20) != 0) {
                // Bit 0x20 of byte 0 sets 0x01, which later suppresses the 0x02 paper bit.
                status |= 0x01;
            }

            //
            // DrawerScan Status
            //
            if ((statusBufferArray[0] & 0x04) != 0) {
                // Exactly one of 0x100 and 0x80 is set for every input, so a mask with neither can
                // only come from removeCashDrawerStatus.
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
                // Paper bit 0x02 is added only when 0x01 is clear. For example, bytes {0x20, 0x00,
                // 0x04} give 0x01 | 0x80 = 0x81 with no 0x02.
                if ((status & 0x01) == 0) {
                    status |= 0x02;
                }
            } else if ((statusBufferArray[2] & 0x01) != 0 && (statusBufferArray[2] & 0x02) != 0) {
                // Reached only when byte 2 has neither 0x04 nor 0x08. For example, bytes {0x04,
                // 0x01, 0x03} give 0x100 | 0x40 | 0x04 = 0x144.
                status |= 0x04;
            }

            MPosDebug.WriteLine("PrinterImplementation interpreteStatusData : status + 0x" + status.ToString( "X2") );
            return status;
        }


        private void removeCashDrawerStatus()
        {
            // Only models whose name contains "SPP" lose both drawer-scan bits; a null or blank
            // model name leaves the status unchanged.
            if (!string.IsNullOrWhiteSpace(this._ModelName) && this._ModelName.Contains("SPP"))
            {
                _lastStatus &= ~0x100u;
                _lastStatus &= ~0x80u;
            }
        }

        private void fireStatusUpdateEvent(uint status, bool forceFireEvent = false) {
            MPosDebug.WriteLine("PrinterImplementation: status = " + status);
            // _lastStatus is updated even when no event fires, so later reads see the newest
            // status whether or not _AsbEnable is set.
            _lastStatus = status;
            // Must run after the assignment above and before the invoke below, so that subscribers
            // get the mask with the drawer bits removed.
            removeCashDrawerStatus();

            if(!_AsbEnable && !forceFireEvent) {
                return;
            }
            if (statusEventTokens?.InvocationList == null) {
                MPosDebug.WriteLine("PrinterImplementation statusUpdateEvent is null");
            }
            MPosDebug.WriteLine("PrinterImplementation fireStatusUpdateEvent");
            // Sends _lastStatus rather than the status argument; the two differ when drawer bits
            // were stripped.
            statusEventTokens?.InvocationList?.Invoke(_lastStatus);
        }

        private void onDisconnectedEvent()
        {
            MPosDebug.WriteLine("PrinterImplementation onDisconnectedEvent");
            // Not forced, so the 0x08 disconnect status reaches subscribers only when _AsbEnable
            // is set; otherwise it is only stored in _lastStatus.
            fireStatusUpdateEvent(0x08);
        }

        private void onDataReadEvent(int deviceId, byte[] data) {
            MPosDebug.WriteLine("PrinterImplementation onDataReadEvent : deviceId = " + deviceId + ", DeviceID = " + DeviceID);
            // Null reads are dropped before the mode check and never reach the processor.
            if (data == null) {
                return;
            }

            // In hub mode, data from any other device id is ignored; in other modes all data
            // is passed on.
            if(CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE && deviceId != DeviceID) {
                return;
            }

            // Accepted data goes to _DeviceDataProcessor instead of straight to dataEvent
            // subscribers.
            _DeviceDataProcessor.writeData(data);
        }


        public async Task<int> getPrintBufferSize(Action<int> bufferSizeDelegate)
        {
            uint        status = MPosDefine.MPOS_SUCCESS;

            MPosDebug.WriteLine("PrinterImplementation getPrintBufferSize Async : start");
            MPosDebug.WriteLine("PrinterImplementation getPrintBufferSize Async : end");
            // The method has no await, so the returned task has already finished and holds
            // MPOS_SUCCESS cast to int.
            return (int)status;
        }

        public async Task<int> clearPrintBuffer(Action<int> clearBufferResultDelegate)
        {
            uint        status = MPosDefine.MPOS_SUCCESS;

            MPosDebug.WriteLine("PrinterImplementation clearPrintBuffer Async : start");
            MPosDebug.WriteLine("PrinterImplementation clearPrintBuffer Async : start");
            // Like getPrintBufferSize, this completes at once and returns MPOS_SUCCESS cast to
            // int.
            return (int)status;
        }

    }
}
