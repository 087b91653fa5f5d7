using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using WinRT;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    internal partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
    {
        public MPosDeviceType DeviceType { get; private set; }
        public string _ModelName { get; private set; } = null;
        public string _FirmwareVersion { get; private set; } = null;
        public string _CodePageName { get; private set; } = null;

        public int DeviceID { get; private set; }
        public MPosInterfaceType InterfaceType { get; private set; } = MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH;
        public MPosCommandMode CommandMode { get; private set; }
        public bool IsOpen { get; private set; } = false;

        public bool _AsbEnable { get; private set; } = false;
        public bool _PageModeInOut { get; private set; } = false;
        public bool _TransactionModeInOut { get; private set; } = false;
        public string _ConnectionString { get; private set; } = null;
        public IMPosConnection _MPosConnection { get; private set; }
        /// <summary>
        /// The text code page number defaults to 1252.
        /// </summary>
        public int _TextEncoding { get; private set; } = 1252;
        /// <summary>
        /// The last raw 24-bit status delivered, used to suppress repeated status events.
        /// </summary>
        private uint _lastStatus;

        private string _DebugId = null;
        private MPosDeviceDataProcessor _DeviceDataProcessor = new MPosDeviceDataProcessor();

        private EventRegistrationTokenTable<Action<byte[]>> dataReceivedTokens = null;
        private EventRegistrationTokenTable<Action<uint>> statusEventTokens = null;

        public MPosDevicePrinterImplementation(int deviceType, int deviceId)
        {
            MPosDebug.WriteLine("DevicePrinterImplementation Constructor : START", _DebugId);

            DeviceID = deviceId;
            DeviceType = (MPosDeviceType)deviceType;

            _DebugId = DebugHelper.GetId(this);

            MPosDebug.WriteLine("DevicePrinterImplementation Constructor : DeviceID = " + DeviceID, _DebugId);
            MPosDebug.WriteLine("DevicePrinterImplementation Constructor : DeviceType = " + DeviceType, _DebugId);

            MPosDebug.WriteLine("DevicePrinterImplementation Constructor : END", _DebugId);
        }

        /// <summary>
        /// Opens the connection described by _ConnectionString. selectInterface has to run first,
        /// or the factory is given null. The method returns an MPosStatus code as an int, and a
        /// second call while open fails without touching the connection.
        /// </summary>
        public async Task<int> openService(uint deviceId = 0, uint timeout = 3)
        {
            MPosDebug.WriteLine("PrinterImplementation openService : START", _DebugId);
            MPosDebug.WriteLine("PrinterImplementation openService : DeviceID = " + DeviceID, _DebugId);

            if (IsOpen == true)
            {
                MPosDebug.WriteLine("PrinterImplementation openService : MPOS_FAIL_ALREADY_OPENED", _DebugId);
                MPosDebug.WriteLine("PrinterImplementation openService : END", _DebugId);
                return (int)MPosStatus.MPOS_FAIL_ALREADY_OPENED;
            }
            uint result;

            IMPosConnection connection = MPosConnectFactory.Create(_ConnectionString, DeviceType);
            if (connection != null)
            {
                _MPosConnection = connection;
                // The handler is installed before Open so that no reply arriving during or right
                // after the connect is lost.
                _MPosConnection.SetReceivedEventHandler((byte[] data) =>
                {
                    MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : " + BitConverter.ToString(data), _DebugId);
                    if (data != null && data.Length > 0)
                    {
                        if (MPosConstants.MPOS_RT_ACK == data[0])
                        {
                            _DeviceDataProcessor.SetReceiveData(data, data.Length);
                        }
                        else if (MPosConstants.MPOS_RT_TYPE_STATUS == data[0])
                        {
                            // This is skipped when no status handler is registered, and then
                            // _lastStatus is not updated. The first status after a handler
                            // attaches is compared against whatever was last delivered.
                            if (statusEventTokens != null && (data.Length == 4))
                            {
                                // Status replies are four bytes: a type byte, then three status
                                // bytes packed big-endian into the low 24 bits. For example, bytes
                                // 01 02 03 after the type give 0x010203.
                                uint status = (uint)((data[1] << 16) | (data[2] << 8) | (data[3]));
                                // An unchanged status is dropped, so subscribers see only
                                // transitions. _lastStatus starts at zero, so a first reply of all
                                // zero bits raises no event.
                                if (_lastStatus != status)
                                {
                                    MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : Status = " + status.ToString("X"), _DebugId);
                                    // Only flags tested below reach subscribers. Any other bit in
                                    // the raw status is filtered out, so a new flag needs its own
                                    // test here.
                                    int finalStatus = 0;
                                    if ((status & MPosConstants.MPOS_STS_RECEIPT_COVER_OPEN) == MPosConstants.MPOS_STS_RECEIPT_COVER_OPEN)
                                    {
                                        finalStatus |= MPosConstants.MPOS_STS_RECEIPT_COVER_OPEN;
                                        MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : MPOS_STS_RECEIPT_COVER_OPEN", _DebugId);
                                    }
                                    if ((status & MPosConstants.MPOS_STS_PAPER_BUZZER_RESPONSE) == MPosConstants.MPOS_STS_PAPER_BUZZER_RESPONSE)
                                    {
                                        finalStatus |= MPosConstants.MPOS_STS_PAPER_BUZZER_RESPONSE;
                                        MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : MPOS_STS_PAPER_BUZZER_RESPONSE", _DebugId);
                                    }
                                    if ((status & MPosConstants.MPOS_STS_SMARTCARD_START_SW_OFF) == MPosConstants.MPOS_STS_SMARTCARD_START_SW_OFF)
                                    {
                                        finalStatus |= MPosConstants.MPOS_STS_SMARTCARD_START_SW_OFF;
                                        MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : MPOS_STS_SMARTCARD_START_SW_OFF", _DebugId);
                                    }
                                    if ((status & MPosConstants.MPOS_STS_SMARTCARD_TEST_SW_OFF) == MPosConstants.MPOS_STS_SMARTCARD_TEST_SW_OFF)
                                    {
                                        finalStatus |= MPosConstants.MPOS_STS_SMARTCARD_TEST_SW_OFF;
                                        MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : MPOS_STS_SMARTCARD_TEST_SW_OFF", _DebugId);
                                    }
                                    if ((status & MPosConstants.MPOS_STS_SMARTCARD_RES_CARD_REMOVE) == MPosConstants.MPOS_STS_SMARTCARD_RES_CARD_REMOVE)
                                    {
                                        finalStatus |= MPosConstants.MPOS_STS_SMARTCARD_RES_CARD_REMOVE;
                                        MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : MPOS_STS_SMARTCARD_RES_CARD_REMOVE", _DebugId);
                                    }
                                    if ((status & MPosConstants.MPOS_STS_SMARTCARD_RES_CARD_SEAT) == MPosConstants.MPOS_STS_SMARTCARD_RES_CARD_SEAT)
                                    {
                                        finalStatus |= MPosConstants.MPOS_STS_SMARTCARD_RES_CARD_SEAT;
                                        MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : MPOS_STS_SMARTCARD_RES_CARD_SEAT", _DebugId);
                                    }
                                    if ((status & MPosConstants.MPOS_STS_CASH_DRAWER_CLOSE) == MPosConstants.MPOS_STS_CASH_DRAWER_CLOSE)
                                    {
                                        finalStatus |= MPosConstants.MPOS_STS_CASH_DRAWER_CLOSE;
                                        MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : MPOS_STS_CASH_DRAWER_CLOSE", _DebugId);
                                    }
                                    // The drawer-open code is tested as a whole mask. The
                                    // chip-attachment bit then chooses between reporting a plain
                                    // open drawer and an open error, and the two are never
                                    // reported together.
                                    if ((status & MPosConstants.MPOS_STS_CASH_DRAWER_OPEN_ERROR_CODE) == MPosConstants.MPOS_STS_CASH_DRAWER_OPEN_ERROR_CODE)
                                    {
                                        MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : MPOS_STS_CASH_DRAWER_OPEN", _DebugId);
                                        if ((status & MPosConstants.MPOS_STS_CHIP_ATTACHMENT_ERROR) == 0)
                                        {
                                            finalStatus |= MPosConstants.MPOS_STS_CASH_DRAWER_OPEN;
                                            MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : MPOS_STS_CASH_DRAWER_OPEN", _DebugId);
                                        }
                                        else
                                        {
                                            finalStatus |= MPosConstants.MPOS_STS_CASH_DRAWER_OPEN_ERROR;
                                            MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : DeviceID = " + DeviceID + "  MPOS_STS_CASH_DRAWER_OPEN_ERROR", _DebugId);
                                        }
                                    }
                                    if ((status & MPosConstants.MPOS_STS_RECEIPT_NEAR_END) == MPosConstants.MPOS_STS_RECEIPT_NEAR_END)
                                    {
                                        finalStatus |= MPosConstants.MPOS_STS_RECEIPT_NEAR_END;
                                        MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : MPOS_STS_RECEIPT_NEAR_END", _DebugId);
                                    }
                                    if ((status & MPosConstants.MPOS_STS_RECEIPT_EMPTY) == MPosConstants.MPOS_STS_RECEIPT_EMPTY)
                                    {
                                        finalStatus |= MPosConstants.MPOS_STS_RECEIPT_EMPTY;
                                        MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : MPOS_STS_RECEIPT_EMPTY", _DebugId);
                                    }
                                    if ((status & MPosConstants.MPOS_STS_SUPPLY_NEAR_END) == MPosConstants.MPOS_STS_SUPPLY_NEAR_END)
                                    {
                                        finalStatus |= MPosConstants.MPOS_STS_SUPPLY_NEAR_END;
                                        MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : MPOS_STS_SUPPLY_NEAR_END", _DebugId);
                                    }
                                    if ((status & MPosConstants.MPOS_STS_SUPPLY_EMPTY) == MPosConstants.MPOS_STS_SUPPLY_EMPTY)
                                    {
                                        finalStatus |= MPosConstants.MPOS_STS_SUPPLY_EMPTY;
                                        MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : MPOS_STS_SUPPLY_EMPTY", _DebugId);
                                    }
                                    if ((status & MPosConstants.MPOS_STS_BATTERY_UNDER_VOLTAGE) == MPosConstants.MPOS_STS_BATTERY_UNDER_VOLTAGE)
                                    {
                                        finalStatus |= MPosConstants.MPOS_STS_BATTERY_UNDER_VOLTAGE;
                                        MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : MPOS_STS_BATTERY_UNDER_VOLTAGE", _DebugId);
                                    }
                                    if ((status & MPosConstants.MPOS_STS_DBM_SWITCH_LEFT_ON) == MPosConstants.MPOS_STS_DBM_SWITCH_LEFT_ON)
                                    {
                                        finalStatus |= MPosConstants.MPOS_STS_DBM_SWITCH_LEFT_ON;
                                        MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : MPOS_STS_DBM_SWITCH_LEFT_ON", _DebugId);
                                    }
                                    if ((status & MPosConstants.MPOS_STS_DBM_SWITCH_RIGHT_ON) == MPosConstants.MPOS_STS_DBM_SWITCH_RIGHT_ON)
                                    {
                                        finalStatus |= MPosConstants.MPOS_STS_DBM_SWITCH_RIGHT_ON;
                                        MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : MPOS_STS_DBM_SWITCH_RIGHT_ON", _DebugId);
                                    }
                                    if ((status & MPosConstants.MPOS_STS_PAPER_FEED_SWITCH_ON) == MPosConstants.MPOS_STS_PAPER_FEED_SWITCH_ON)
                                    {
                                        finalStatus |= MPosConstants.MPOS_STS_PAPER_FEED_SWITCH_ON;
                                        MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : MPOS_STS_PAPER_FEED_SWITCH_ON", _DebugId);
                                    }
                                    if ((status & MPosConstants.MPOS_STS_READY_BUTTON_ON) == MPosConstants.MPOS_STS_READY_BUTTON_ON)
                                    {
                                        finalStatus |= MPosConstants.MPOS_STS_READY_BUTTON_ON;
                                        MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : MPOS_STS_READY_BUTTON_ON", _DebugId);
                                    }
                                    if ((status & MPosConstants.MPOS_STS_ONLINE_BUTTON_ON) == MPosConstants.MPOS_STS_ONLINE_BUTTON_ON)
                                    {
                                        finalStatus |= MPosConstants.MPOS_STS_ONLINE_BUTTON_ON;
                                        MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : MPOS_STS_ONLINE_BUTTON_ON", _DebugId);
                                    }
                                    if ((status & MPosConstants.MPOS_STS_JOB_SELECT_BUTTON_ON) == MPosConstants.MPOS_STS_JOB_SELECT_BUTTON_ON)
                                    {
                                        finalStatus |= MPosConstants.MPOS_STS_JOB_SELECT_BUTTON_ON;
                                        MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : MPOS_STS_JOB_SELECT_BUTTON_ON", _DebugId);
                                    }
                                    if ((status & MPosConstants.MPOS_STS_CLEANING_BUTTON_ON) == MPosConstants.MPOS_STS_CLEANING_BUTTON_ON)
                                    {
                                        finalStatus |= MPosConstants.MPOS_STS_CLEANING_BUTTON_ON;
                                        MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : MPOS_STS_CLEANING_BUTTON_ON", _DebugId);
                                    }
                                    if ((status & MPosConstants.MPOS_STS_CLEANING_BUTTON_PUSHING) == MPosConstants.MPOS_STS_CLEANING_BUTTON_PUSHING)
                                    {
                                        finalStatus |= MPosConstants.MPOS_STS_CLEANING_BUTTON_PUSHING;
                                        MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : MPOS_STS_CLEANING_BUTTON_PUSHING", _DebugId);
                                    }
                                    if ((status & MPosConstants.MPOS_STS_HEAD_DETECTED_SW_ON) == MPosConstants.MPOS_STS_HEAD_DETECTED_SW_ON)
                                    {
                                        finalStatus |= MPosConstants.MPOS_STS_HEAD_DETECTED_SW_ON;
                                        MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : MPOS_STS_HEAD_DETECTED_SW_ON", _DebugId);
                                    }
                                    if ((status & MPosConstants.MPOS_STS_COLOR_PAPER_SET) == MPosConstants.MPOS_STS_COLOR_PAPER_SET)
                                    {
                                        finalStatus |= MPosConstants.MPOS_STS_COLOR_PAPER_SET;
                                        MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : MPOS_STS_COLOR_PAPER_SET", _DebugId);
                                    }
                                    // _lastStatus is updated before subscribers are invoked, so a
                                    // handler that throws still leaves the new status recorded and
                                    // is not called again for it.
                                    _lastStatus = status;
                                    statusEventTokens.InvocationList?.Invoke((uint)finalStatus);
                                    MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : finalStatus = " + finalStatus.ToString("X"), _DebugId);
                                }
                            }
                            else
                            {
                                MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : STATUS not supported = " + data.ToString(), _DebugId);
                            }
                        }
                        else if (MPosConstants.MPOS_RT_TYPE_RESPONSE == data[0])
                        {
                            MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : MPOS_RT_TYPE_RESPONSE = " + data.ToString(), _DebugId);

                            // While page mode is in use, every response longer than three bytes
                            // goes straight to the data processor without being parsed.
                            if (_PageModeInOut == true)
                            {
                                if (data.Length > 3)
                                {
                                    _DeviceDataProcessor.SetReceiveData(data, data.Length);
                                }
                                else
                                {
                                    MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : data.Length is less than 3", _DebugId);
                                }
                            }
                            else
                            {
                                if (data.Length > 3)
                                {
                                    // The font reply is read at fixed offsets: 28, 49, 57, 65, 73
                                    // and 81. Requiring a length above 81 keeps the last read at
                                    // offset 81 inside the buffer.
                                    if ((data[1] == MPosConstants.MPOS_CMD_OP1_PRINTER) && (data[2] == MPosConstants.MPOS_CMD_OP2_FONTA) && (data.Length > 81))
                                    {
                                        MPosDebug.WriteLine("PrinterImplementation openService SetReceivedEventHandler : MPOS_RT_TYPE_RESPONSE MPOS_CMD_OP2_FONTA", _DebugId);
                                        MPosFontAttribute fontData = new MPosFontAttribute();
                                        fontData.Alignment = (MPosAlignment)data[28];

                                        string fontTypeStr = _DeviceDataProcessor.Ascii.GetString(data, 49, 1);
                                        if (MPosConstants.MPOS_FONT_TYPE_A == fontTypeStr)
                                        {
                                            fontData.FontType = MPosFontType.MPOS_FONT_TYPE_A;
                                            MPosDebug.WriteLine("PrinterImplementation getAttribute : MPOS_FONT_TYPE_A", _DebugId);
                                        }
                                        else if (MPosConstants.MPOS_FONT_TYPE_B == fontTypeStr)
                                        {
                                            fontData.FontType = MPosFontType.MPOS_FONT_TYPE_B;
                                            MPosDebug.WriteLine("PrinterImplementation getAttribute : MPOS_FONT_TYPE_B", _DebugId);
                                        }
                                        else if (MPosConstants.MPOS_FONT_TYPE_C == fontTypeStr)
                                        {
                                            fontData.FontType = MPosFontType.MPOS_FONT_TYPE_C;
                                            MPosDebug.WriteLine("PrinterImplementation getAttribute : MPOS_FONT_TYPE_C", _DebugId);
                                        }
                                        else
                                        {
                                            fontData.FontType = MPosFontType.MPOS_FONT_TYPE_NONE;
                                            MPosDebug.WriteLine("PrinterImplementation getAttribute : MPOS_FONT_TYPE_NONE", _DebugId);
                                        }
                                        MPosDebug.WriteLine("PrinterImplementation getAttribute : fontData.FontType = " + fontData.FontType, _DebugId);
                                        if (MPosConstants.MPOS_CMD_ON == _DeviceDataProcessor.Ascii.GetString(data, 57, 1))
                                        {
                                            fontData.Bold = true;
                                            MPosDebug.WriteLine("PrinterImplementation getAttribute : fontData.Bold = MPOS_CMD_ON", _DebugId);
                                        }
                                        else
                                        {
                                            fontData.Bold = false;
                                            MPosDebug.WriteLine("PrinterImplementation getAttribute : fontData.Bold = MPOS_CMD_OFF", _DebugId);
                                        }

                                        string underlineStr = _DeviceDataProcessor.Ascii.GetString(data, 65, 1);
                                        if (MPosConstants.MPOS_FONT_UNDERLINE_1 == underlineStr)
                                        {
                                            MPosDebug.WriteLine("PrinterImplementation getAttribute : fontData.Underline = MPOS_FONT_UNDERLINE_1", _DebugId);
                                            fontData.Underline = MPosFontUnderline.MPOS_FONT_UNDERLINE_1;
                                        }
                                        else if (MPosConstants.MPOS_FONT_UNDERLINE_2 == underlineStr)
                                        {
                                            MPosDebug.WriteLine("PrinterImplementation getAttribute : fontData.Underline = MPOS_FONT_UNDERLINE_2", _DebugId);
                                            fontData.Underline = MPosFontUnderline.MPOS_FONT_UNDERLINE_2;
                                        }
                                        else
                                        {
                                            MPosDebug.WriteLine("PrinterImplementation getAttribute : fontData.Underline = MPOS_FONT_UNDERLINE_NONE", _DebugId);
                                            fontData.Underline = MPosFontUnderline.MPOS_FONT_UNDERLINE_NONE;
                                        }

                                        if (MPosConstants.MPOS_CMD_ON == _DeviceDataProcessor.Ascii.GetString(data, 73, 1))
                                        {
                                            MPosDebug.WriteLine("PrinterImplementation getAttribute : fontData.Reverse = MPOS_CMD_ON", _DebugId);
                                            fontData.Reverse = true;
                                        }
                                        else
                                        {
                                            MPosDebug.WriteLine("PrinterImplementation getAttribute : fontData.Reverse = MPOS_CMD_OFF", _DebugId);
                                            fontData.Reverse = false;
                                        }
                                        string fontSizeStr = _DeviceDataProcessor.Ascii.GetString(data, 81, 1);
                                        // The size byte carries the width in its low nibble and
                                        // the height in its high nibble. For example, 0x21 gives
                                        // width 1 and height 2.
                                        fontData.Width = (fontSizeStr[0] & 0x0F);
                                        fontData.Height = (fontSizeStr[0] & 0xF0) >> 4;
                                        MPosDebug.WriteLine("PrinterImplementation getAttribute : fontData.Width = " + fontData.Width, _DebugId);
                                        MPosDebug.WriteLine("PrinterImplementation getAttribute : fontData.Height = " + fontData.Height, _DebugId);
                                        // The parsed attribute object is handed to the data
                                        // processor in place of the raw reply bytes.
                                        _DeviceDataProcessor.SetReceiveData(fontData, fontData.GetLength());
                                    }
                                    else if (((data[1] == MPosConstants.MPOS_CMD_OP1_STORAGE) && (data[2] == MPosConstants.MPOS_CMD_OP2_STORAGE_STAT)) && (data.Length > 6))
                                    {
                                        MPosDebug.WriteLine("PrinterImplementation getAttribute : MPOS_RT_TYPE_RESPONSE MPOS_CMD_OP2_STORAGE_STAT", _DebugId);
                                        // The reply carries a 32-bit big-endian length in bytes 3
                                        // to 6. A value with the top bit set comes out negative
                                        // and is rejected by the range check below.
                                        int storageLength = ((data[3] << 24) | (data[4] << 16) | (data[5] << 8) | (data[6]));
                                        // The data processor receives at most the number of bytes
                                        // actually received. An out-of-range length is only
                                        // logged, and nothing is delivered.
                                        if (storageLength >= 0 && storageLength <= data.Length)
                                        {
                                            _DeviceDataProcessor.SetReceiveData(data, storageLength);
                                        }
                                        else
                                        {
                                            MPosDebug.WriteLine("PrinterImplementation getAttribute : MPOS_CMD_OP2_STORAGE_STAT length out of range = " + storageLength, _DebugId);
                                        }
                                    }
                                    else
                                    {
                                        MPosDebug.WriteLine("PrinterImplementation getAttribute : MPOS_RT_TYPE_RESPONSE NO MATCH", _DebugId);
                                    }
                                }
                                else
                                {
                                    MPosDebug.WriteLine("PrinterImplementation getAttribute : data.Length is less than 3", _DebugId);
                                }
                            }
                        }
                        else if (MPosConstants.MPOS_RT_TYPE_ESCC == data[0])
                        {
                            MPosDebug.WriteLine("PrinterImplementation.AsbDevicePrinterImplementation openService SetReceivedEventHandler : MPOS_RT_TYPE_ESCC = " + data.ToString(), _DebugId);
                            _DeviceDataProcessor.SetReceiveData(data, data.Length);
                        }
                        else if (MPosConstants.MPOS_RT_TYPE_SENSOR == data[0])
                        {
                            MPosDebug.WriteLine("PrinterImplementation.AsbDevicePrinterImplementation openService SetReceivedEventHandler : MPOS_RT_TYPE_SENSOR is not supported = " + data.ToString(), _DebugId);
                        }
                    }
                    // Raw data subscribers get every packet, including null, empty and
                    // unrecognised ones, after any type-specific handling above.
                    if (dataReceivedTokens != null)
                    {
                        dataReceivedTokens.InvocationList?.Invoke(data);
                    }
                });
                // On failure the connection is dropped but not closed, and IsOpen stays false.
                result = _MPosConnection.Open(DeviceType, deviceId, timeout);
                MPosDebug.WriteLine("PrinterImplementation openService : connection.Open result = " + result, _DebugId);
                if ((uint)MPosStatus.MPOS_SUCCESS != result)
                {
                    _MPosConnection = null;
                    MPosDebug.WriteLine("PrinterImplementation openService : END", _DebugId);
                    return (int)result;
                }
            }
            else
            {
                MPosDebug.WriteLine("PrinterImplementation openService : MPOS_FAIL_INVALID_CONNECT_STR", _DebugId);
                MPosDebug.WriteLine("PrinterImplementation openService : END", _DebugId);
                return (int)MPosStatus.MPOS_FAIL_INVALID_CONNECT_STR;
            }
            // Once Open has succeeded, a failure to set the timeout closes the connection so that
            // it does not stay held.
            result = _MPosConnection.SetTimeout(timeout);
            MPosDebug.WriteLine("PrinterImplementation openService : SetTimeout result = " + result, _DebugId);
            if ((uint)MPosStatus.MPOS_SUCCESS != result)
            {
                _MPosConnection.Close();
                _MPosConnection = null;
                MPosDebug.WriteLine("PrinterImplementation openService : END", _DebugId);
                return (int)result;
            }
            // The init command is sent before IsOpen is set, and its result is not checked. Open
            // succeeds even if this write fails.
            sendCmdData(MPosConstants.MPOS_CMD_INIT, 0);
            IsOpen = true;
            MPosDebug.WriteLine("PrinterImplementation openService : MPOS_SUCCESS", _DebugId);
            MPosDebug.WriteLine("PrinterImplementation openService : END", _DebugId);
            return (int)MPosStatus.MPOS_SUCCESS;
        }

        /// <summary>
        /// This overload only checks the open state. It never creates a connection and never sets
        /// IsOpen.
        /// </summary>
        public async Task<int> openService(uint timeout = 3)
        {
            MPosDebug.WriteLine("PrinterImplementation openService : START", _DebugId);
            MPosDebug.WriteLine("PrinterImplementation openService : DeviceID = " + DeviceID, _DebugId);
            if (IsOpen == true)
            {
                MPosDebug.WriteLine("PrinterImplementation openService : MPOS_FAIL_ALREADY_OPENED", _DebugId);
                MPosDebug.WriteLine("PrinterImplementation openService : END", _DebugId);
                return (int)MPosStatus.MPOS_FAIL_ALREADY_OPENED;
            }
            return (int)MPosStatus.MPOS_SUCCESS;
        }

        /// <summary>
        /// Handlers are cleared on close, so callers must register them again after reopening.
        /// </summary>
        public async Task<int> closeService(uint closeTimeout = 0)
        {
            MPosDebug.WriteLine("PrinterImplementation closeService : START", _DebugId);
            MPosDebug.WriteLine("PrinterImplementation closeService : DeviceID = " + DeviceID, _DebugId);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("PrinterImplementation closeService : MPOS_FAIL_NOT_OPENED", _DebugId);
                MPosDebug.WriteLine("PrinterImplementation closeService : END", _DebugId);
                return (int)MPosStatus.MPOS_FAIL_NOT_OPENED;
            }

            // Don't shutdown printer. Just close connection.
            _MPosConnection.Close();
            _MPosConnection = null;
            dataReceivedTokens = null;
            statusEventTokens = null;
            IsOpen = false;

            MPosDebug.WriteLine("PrinterImplementation closeService : MPOS_SUCCESS", _DebugId);
            MPosDebug.WriteLine("PrinterImplementation closeService : END", _DebugId);
            return (int)MPosStatus.MPOS_SUCCESS;
        }

        /// <summary>
        /// Any value defined in MPosInterfaceType is accepted. The address is stored as given,
        /// without checks, and is used only at the next openService.
        /// </summary>
        public int selectInterface(int interfaceType, string address)
        {
            MPosDebug.WriteLine("PrinterImplementation selectInterface : START", _DebugId);
            MPosDebug.WriteLine("PrinterImplementation selectInterface : interfaceType = " + interfaceType, _DebugId);
            MPosDebug.WriteLine("PrinterImplementation selectInterface : address = " + address, _DebugId);

            // This is a membership test over the enum's defined values, so undefined numbers are
            // rejected rather than cast through.
            if ((Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType)))
            {
                InterfaceType = (MPosInterfaceType)interfaceType;
                _ConnectionString = address;
                MPosDebug.WriteLine("PrinterImplementation selectInterface : _ConnectionString = " + _ConnectionString, _DebugId);
                MPosDebug.WriteLine("PrinterImplementation selectInterface : END", _DebugId);
                return (int)MPosStatus.MPOS_SUCCESS;
            }

            MPosDebug.WriteLine("PrinterImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER", _DebugId);
            MPosDebug.WriteLine("PrinterImplementation selectInterface : END", _DebugId);
            return (int)MPosStatus.MPOS_FAIL_INVALID_PARAMETER;
        }

        /// <summary>
        /// This only records the mode. Nothing here sends it to the device.
        /// </summary>
        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("PrinterImplementation selectCommandMode : START", _DebugId);
            MPosDebug.WriteLine("PrinterImplementation selectCommandMode : commandMode = " + commandMode, _DebugId);

            if ((Enum.GetValues(typeof(MPosCommandMode)).Cast<int>().Any(x => x == commandMode)))
            {
                CommandMode = (MPosCommandMode)commandMode;
                MPosDebug.WriteLine("PrinterImplementation selectCommandMode : CommandMode = " + CommandMode, _DebugId);
                MPosDebug.WriteLine("PrinterImplementation selectCommandMode : END", _DebugId);
                return (int)MPosStatus.MPOS_SUCCESS;
            }

            MPosDebug.WriteLine("PrinterImplementation selectCommandMode : MPOS_FAIL_INVALID_PARAMETER", _DebugId);
            MPosDebug.WriteLine("PrinterImplementation selectCommandMode : END", _DebugId);
            return (int)MPosStatus.MPOS_FAIL_INVALID_PARAMETER;
        }

        public bool isOpen()
        {
            return this.IsOpen;
        }

        /// <summary>
        /// Bytes are written unchanged. The Write status is returned, and a missing connection
        /// reports a disconnect rather than throwing.
        /// </summary>
        public async Task<int> directIO(byte[] data)
        {
            MPosDebug.WriteLine("PrinterImplementation directIO : START", _DebugId);
            int result;
            if (_MPosConnection != null)
            {
                result = _MPosConnection.Write(data);
                if (MPosStatus.MPOS_SUCCESS != (MPosStatus)result)
                {
                    MPosDebug.WriteLine("PrinterImplementation directIO : _MPosConnection.Write result = " + result, _DebugId);
                }
            }
            else
            {
                MPosDebug.WriteLine("PrinterImplementation directIO : MPosStatus.MPOS_FAIL_DISCONNECT", _DebugId);
                result = (int)MPosStatus.MPOS_FAIL_DISCONNECT;
            }
            MPosDebug.WriteLine("PrinterImplementation directIO : END", _DebugId);
            return result;
        }

        /// <summary>
        /// Parses one shorthand code at the start of data and returns its command bytes. On a
        /// match, data is shortened past the code, and on no match it is left as it was and null is
        /// returned. The caller must pass a non-null string.
        /// </summary>
        private byte[] getEscapeCharCmd(ref string data)
        {
            MPosDebug.WriteLine("PrinterImplementation getEscapeCharCmd : data = " + data + ", length = " + data.Length, _DebugId);

            // Codes with a count start with one or more digits, for example "3lF" for three line
            // feeds. Two-letter suffixes are tried before one-letter ones, so that "2fP" is not
            // read as "2" followed by something else.
            if ((2 <= data.Length) && char.IsDigit(data[0])) // Ok
            {
                // The first digit run in the string is taken, and it starts at index 0 because
                // data[0] is a digit.
                string lenStr = Regex.Match(data, @"\d+").Value;
                string cmdStr;
                if (lenStr.Length + 2 <= data.Length) // Ok
                {
                    cmdStr = data.Substring(lenStr.Length, 2);
                    if ("lF" == cmdStr)
                    {
                        data = data.Substring(lenStr.Length + 2, data.Length - (lenStr.Length + 2));
                        // int.Parse throws on a digit run too long for an int. A count of 0 yields
                        // an empty command while still consuming the code.
                        byte[] cmd = new byte[int.Parse(lenStr)];
                        for (int i = 0; i < cmd.Length; i++)
                        {
                            cmd[i] = 0x0A;
                        }
                        return cmd;
                    }
                    else if ("fP" == cmdStr)
                    {
                        data = data.Substring(lenStr.Length + 2, data.Length - (lenStr.Length + 2));
                        return new byte[] { (byte)0x1D, (byte)'V', (byte)'B', (byte)0x00 }; // Paper Cut
                    }
                    else if ("fT" == cmdStr)
                    {
                        data = data.Substring(lenStr.Length + 2, data.Length - (lenStr.Length + 2));
                        // Unknown numbers fall back to the first entry, so a bad count never
                        // leaves the code unconsumed.
                        switch (int.Parse(lenStr))
                        {
                            case 0: return new byte[] { 0x08, (byte)'M', 0x00, 0x41 }; // Font_A
                            case 1: return new byte[] { 0x08, (byte)'M', 0x00, 0x42 }; // Font_B
                            case 2: return new byte[] { 0x08, (byte)'M', 0x00, 0x43 }; // Font_C
                            default: return new byte[] { 0x08, (byte)'M', 0x00, 0x41 }; // Font_A
                        }
                    }
                    else if ("hC" == cmdStr)
                    {
                        data = data.Substring(lenStr.Length + 2, data.Length - (lenStr.Length + 2));
                        switch (int.Parse(lenStr))
                        {
                            case 1: return new byte[] { 0x1D, (byte)'!', 0x00 };
                            case 2: return new byte[] { 0x1D, (byte)'!', 0x10 };
                            case 3: return new byte[] { 0x1D, (byte)'!', 0x20 };
                            case 4: return new byte[] { 0x1D, (byte)'!', 0x30 };
                            case 5: return new byte[] { 0x1D, (byte)'!', 0x40 };
                            case 6: return new byte[] { 0x1D, (byte)'!', 0x50 };
                            case 7: return new byte[] { 0x1D, (byte)'!', 0x60 };
                            case 8: return new byte[] { 0x1D, (byte)'!', 0x70 };

                            default: return new byte[] { 0x1D, (byte)'!', 0x00 };
                        }
                    }
                    else if ("vC" == cmdStr)
                    {
                        data = data.Substring(lenStr.Length + 2, data.Length - (lenStr.Length + 2));
                        switch (int.Parse(lenStr))
                        {
                            case 1: return new byte[] { 0x1D, (byte)'!', 0x00 };
                            case 2: return new byte[] { 0x1D, (byte)'!', 0x01 };
                            case 3: return new byte[] { 0x1D, (byte)'!', 0x02 };
                            case 4: return new byte[] { 0x1D, (byte)'!', 0x03 };
                            case 5: return new byte[] { 0x1D, (byte)'!', 0x04 };
                            case 6: return new byte[] { 0x1D, (byte)'!', 0x05 };
                            case 7: return new byte[] { 0x1D, (byte)'!', 0x06 };
                            case 8: return new byte[] { 0x1D, (byte)'!', 0x07 };

                            default: return new byte[] { 0x1D, (byte)'!', 0x00 };
                        }
                    }
                    else if ("uC" == cmdStr)
                    {
                        data = data.Substring(lenStr.Length + 2, data.Length - (lenStr.Length + 2));
                        switch (int.Parse(lenStr))
                        {
                            case 1: return new byte[] { 0x1B, (byte)'-', 0x01 }; // 実装上 0x01 送付を UNDERLINE_1
                            case 2: return new byte[] { 0x1B, (byte)'-', 0x02 }; // 実装上 0x02 送付を UNDERLINE_2

                            default: return new byte[] { 0x1B, (byte)'-', 0x01 }; // 実装上 0x01 送付を UNDERLINE_1
                        }
                    }
                }
                // This is reached when no two-letter suffix matched. Digits followed by an unknown
                // suffix fall through to the plain codes below with data unchanged.
                if (lenStr.Length + 1 <= data.Length) // Ok
                {
                    cmdStr = data.Substring(lenStr.Length, 1);
                    if ("P" == cmdStr)
                    {
                        data = data.Substring(lenStr.Length + 1, data.Length - (lenStr.Length + 1));
                        return new byte[] { 0x1D, (byte)'V', (byte)'1' }; // Paper Cut
                    }
                    else if ("C" == cmdStr)
                    {
                        data = data.Substring(lenStr.Length + 1, data.Length - (lenStr.Length + 1));
                        switch (int.Parse(lenStr))
                        {
                            case 1: return new byte[] { 0x1D, (byte)'!', 0x00 }; // Font_Size_1010
                            case 2: return new byte[] { 0x1D, (byte)'!', 0x10 }; // Font_Size_2010
                            case 3: return new byte[] { 0x1D, (byte)'!', 0x01 }; // Font_Size_1011
                            case 4: return new byte[] { 0x1D, (byte)'!', 0x11 }; // Font_Size_2011

                            default: return new byte[] { 0x1D, (byte)'!', 0x00 }; // Font_Size_1010
                        }
                    }
                }
            }

            // The negated forms are checked before their plain counterparts. Otherwise "!uC" and
            // "!bC" would never match, and "rvC" has to be tested before "uC"-style prefixes.
            if ("!rvC" == data.Substring(0, 4 > data.Length ? data.Length : 4))
            {
                // Each plain code consumes exactly its own length, and a code that fills the whole
                // string leaves an empty string.
                data = 4 == data.Length ? "" : data.Substring(4, data.Length - 4);
                return new byte[] { 0x1D, 0x42, 0x00 };
            }

            if ("!uC" == data.Substring(0, 3 > data.Length ? data.Length : 3))
            {
                data = 3 == data.Length ? "" : data.Substring(3, data.Length - 3);
                return new byte[] { 0x1B, 0x2D, 0x00 }; // Font_UnderLine _OFF
            }

            if ("!bC" == data.Substring(0, 3 > data.Length ? data.Length : 3))
            {
                data = 3 == data.Length ? "" : data.Substring(3, data.Length - 3);
                return new byte[] { 0x1B, 0x45, 0x00 }; // Font_Emphasis_OFF
            }

            if ("rvC" == data.Substring(0, 3 > data.Length ? data.Length : 3))
            {
                data = 3 == data.Length ? "" : data.Substring(3, data.Length - 3);
                return new byte[] { 0x1D, 0x42, 0x01 };
            }

            if ("uC" == data.Substring(0, 2 > data.Length ? data.Length : 2))
            {
                data = 2 == data.Length ? "" : data.Substring(2, data.Length - 2);
                return new byte[] { 0x1B, 0x2D, 0x02 }; // Font_UnderLine _ON
            }
            if ("lA" == data.Substring(0, 2 > data.Length ? data.Length : 2))
            {
                data = 2 == data.Length ? "" : data.Substring(2, data.Length - 2);
                return new byte[] { 0x1B, 0x61, 0x00 }; // Left
            }
            if ("cA" == data.Substring(0, 2 > data.Length ? data.Length : 2))
            {
                data = 2 == data.Length ? "" : data.Substring(2, data.Length - 2);
                return new byte[] { 0x1B, 0x61, 0x01 }; // Center
            }
            if ("rA" == data.Substring(0, 2 > data.Length ? data.Length : 2))
            {
                data = 2 == data.Length ? "" : data.Substring(2, data.Length - 2);
                return new byte[] { 0x1B, 0x61, 0x02 }; // Right
            }
            if ("aM" == data.Substring(0, 2 > data.Length ? data.Length : 2))
            {
                data = 2 == data.Length ? "" : data.Substring(2, data.Length - 2);
                return new byte[] { 0x08, 0x4D, 0x00, 0x41 }; // Font_A
            }
            if ("bM" == data.Substring(0, 2 > data.Length ? data.Length : 2))
            {
                data = 2 == data.Length ? "" : data.Substring(2, data.Length - 2);
                return new byte[] { 0x08, 0x4D, 0x00, 0x42 }; // Font_B
            }
            if ("cM" == data.Substring(0, 2 > data.Length ? data.Length : 2))
            {
                data = 2 == data.Length ? "" : data.Substring(2, data.Length - 2);
                return new byte[] { 0x08, 0x4D, 0x00, 0x43 }; // Font_C
            }
            if ("bC" == data.Substring(0, 2 > data.Length ? data.Length : 2))
            {
                data = 2 == data.Length ? "" : data.Substring(2, data.Length - 2);
                return new byte[] { 0x1B, 0x45, 0x01 }; // Font_Emphasis_ON
            }
            if ("N" == data.Substring(0, 1 > data.Length ? data.Length : 1))
            {
                data = 1 == data.Length ? "" : data.Substring(1, data.Length - 1);
                // "N" resets the attributes in one command. Because it is checked last, it never
                // shadows the longer codes above.
                return new byte[] { 0x08, 0x4D, 0x00, 0x41, 0x1B, 0x61, 0x00, 0x1B, 0x45, 0x00, 0x1D, 0x42, 0x00, 0x1B, 0x2D, 0x00, 0x1D, 0x21, 0x00 }; // 各属性値の初期化
            }
            MPosDebug.WriteLine("PrinterImplementation getEscapeCharCmd : NO MATCH", _DebugId);
            return null;
        }

        /// <summary>
        /// A "{C" prefix followed by an even number of digits is packed two digits per byte after
        /// the two prefix bytes. For example, "{C1234" becomes '{', 'C', 12, 34. Anything else is
        /// sent as plain ASCII.
        /// </summary>
        private byte[] getCode128SubsetData(string data, byte[] attributeCmd)
        {
            int cvt = 0;
            int idx = 2;
            byte[] orgCodeData = null;
            byte[] parsedCodeData = null;
            // The total length must be even. With the two-byte prefix, that means an even number
            // of digits, so the loop always has a digit pair at i and i+1.
            if ((2 <= data.Length) && ("{C" == data.Substring(0, 2)) && Regex.IsMatch(data.Substring(2, data.Length - 2), @"\A[0-9]+\z") && (0 == data.Length % 2))
            {
                orgCodeData = Encoding.ASCII.GetBytes(data);
                // The output is the two prefix bytes plus one byte per digit pair, which is
                // length/2 + 1. For example, 6 characters give 4 bytes.
                parsedCodeData = new byte[orgCodeData.Length / 2 + 1];
                Buffer.BlockCopy(orgCodeData, 0, parsedCodeData, 0, 2);
                for (int i = 2; i < data.Length; i += 2)
                {
                    cvt = (orgCodeData[i] * 10) - ('0' * 10);
                    cvt += orgCodeData[i + 1] - '0';
                    parsedCodeData[idx++] = (byte)cvt;
                }
                MPosDebug.WriteLine("PrinterImplementation getCode128SubsetData : parsedCodeData.Length = " + parsedCodeData.Length);
                attributeCmd[18] = (byte)parsedCodeData.Length;

            }
            else
            {
                parsedCodeData = Encoding.ASCII.GetBytes(data);
            }
            return parsedCodeData;
        }

        /// <summary>
        /// Builds the attribute commands from a template with every value at zero. Fields not set
        /// on the attribute keep the zero byte, and a null attribute gives null.
        /// </summary>
        private byte[] getFontAttributeCommand(MPosFontAttribute attribute)
        {
            if (attribute == null)
            {
                return null;
            }

            byte[] attributeCmd = new byte[] {
                0x1B, 0x61, (byte)0x00, 0x1B, 0x4D, (byte)0x00,
                0x1B, 0x45, (byte)0x00, 0x1B, 0x2D, (byte)0x00,
                0x1D, 0x42, (byte)0x00, 0x1D, 0x21, (byte)0x00
            };

            switch (attribute.Alignment)
            {
                case MPosAlignment.MPOS_ALIGNMENT_LEFT:
                    attributeCmd[2] = 0x00;
                    break;
                case MPosAlignment.MPOS_ALIGNMENT_CENTER:
                    attributeCmd[2] = 0x01;
                    break;
                case MPosAlignment.MPOS_ALIGNMENT_RIGHT:
                    attributeCmd[2] = 0x02;
                    break;
                default:
                    // An unknown alignment blanks the command's first two bytes and leaves the
                    // value byte at zero.
                    attributeCmd[0] = 0x00;
                    attributeCmd[1] = 0x00;
                    break;
            }

            // Font types not listed keep the template's zero value.
            switch (attribute.FontType)
            {
                case MPosFontType.MPOS_FONT_TYPE_A:
                    attributeCmd[5] = 0x00;
                    break;
                case MPosFontType.MPOS_FONT_TYPE_B:
                    attributeCmd[5] = 0x01;
                    break;
                case MPosFontType.MPOS_FONT_TYPE_C:
                    attributeCmd[5] = 0x02;
                    break;
            }

            if (attribute.Bold)
            {
                attributeCmd[8] = 0x01;
            }

            switch (attribute.Underline)
            {
                case MPosFontUnderline.MPOS_FONT_UNDERLINE_1:
                    attributeCmd[11] = 0x01;
                    break;
                case MPosFontUnderline.MPOS_FONT_UNDERLINE_2:
                    attributeCmd[11] = 0x02;
                    break;
            }

            if (attribute.Reverse)
            {
                attributeCmd[14] = 0x01;
            }

            // Width and height are combined by OR into a single byte. Callers therefore have to
            // supply them already positioned within that byte.
            attributeCmd[17] = (byte)((System.Convert.ToInt32(attribute.Width)) | System.Convert.ToInt32(attribute.Height));

            return attributeCmd;
        }
    }
}
