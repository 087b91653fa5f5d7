using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text;

using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;
using Windows.Foundation;
using System.Runtime.InteropServices.WindowsRuntime;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        private string _DebugId;

        public MPosICS ICS { get; set; }

        public string _ModelName { get; private set; }
        public string _FirmwareVersion { get; private set; }

        public int DeviceID { get; private set; }
        public MPosDeviceType DeviceType { get; private set; }
        public bool IsOpen { get; private set; }
        public bool TransactionModeInOut { get; private set; }
        public MPosCommandMode CommandMode { get; private set; }

        public MPosInterfaceType InterfaceType { get; private set; } = MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH;
        public string _ConnectionString { get; private set; }
        public IMPosConnection _MPosConnection { get; private set; }

        /// <summary>
        /// Text is encoded with WPC1252 until setTextEncoding or setCharacterset changes it.
        /// </summary>
        public MPosLabelCodePage CodePage { get; set; } = MPosLabelCodePage.MPOS_CODEPAGE_WPC1252;

        private MPosDeviceDataProcessor _DeviceDataProcessor = new MPosDeviceDataProcessor();

        /// <summary>
        /// deviceType is cast without validation, so any integer becomes a DeviceType value.
        /// </summary>
        public MPosDeviceLabelPrinterImplementation(int deviceType, int deviceId)
        {
            this.DeviceID = deviceId;
            this.DeviceType = (MPosDeviceType)deviceType;
            this._DebugId = DebugHelper.GetId(this);
        }

        /// <summary>
        /// This overload takes a deviceId but does not use it. It forwards only the timeout.
        /// </summary>
        public async Task<int> openService(uint deviceId = 0, uint timeout = 5)
        {
            return await openService(timeout);
        }

        public async Task<int> openService(uint timeout = 5)
        {
            // Opens with the address stored by selectInterface, so selectInterface has to run
            // first. The timeout argument is not passed on to the connection.
            return await _MPosConnection.open(_ConnectionString);
        }

        public async Task<int> closeService(uint closeTimeout = 0)
        {
            return await _MPosConnection.close();
        }

        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation selectCommandMode : START");
            MPosDebug.WriteLine("LabelPrinterImplementation selectCommandMode : commandMode = " + commandMode.ToString());

            // Only values that are named members of MPosCommandMode are accepted. Any other
            // integer leaves CommandMode unchanged and returns MPOS_FAIL_INVALID_PARAMETER.
            if (Enumerable.Cast<int>(Enum.GetValues(typeof(MPosCommandMode))).Any(x => x == commandMode))
            {
                CommandMode = (MPosCommandMode)commandMode;
                MPosDebug.WriteLine("LabelPrinterImplementation selectCommandMode : END");
                return MPosConst.MPOS_SUCCESS;
            }
            else
            {
                MPosDebug.WriteLine("LabelPrinterImplementation selectCommandMode : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation selectCommandMode : END");
                return MPosConst.MPOS_FAIL_INVALID_PARAMETER;
            }
        }

        public int selectInterface(int interfaceType, string address)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation selectInterface : START");
            MPosDebug.WriteLine("LabelPrinterImplementation selectInterface : interfaceType = " + interfaceType.ToString());
            MPosDebug.WriteLine("LabelPrinterImplementation selectInterface : address = " + address.ToString());

            // The interface type and the address are stored together, and only when the type is a
            // defined MPosInterfaceType member. A rejected call keeps the previous address.
            if (Enumerable.Cast<int>(Enum.GetValues(typeof(MPosInterfaceType))).Any(x => x == interfaceType))
            {
                InterfaceType = (MPosInterfaceType)interfaceType;
                _ConnectionString = address;
                MPosDebug.WriteLine("LabelPrinterImplementation selectInterface : END");
                return MPosConst.MPOS_SUCCESS;
            }
            else
            {
                MPosDebug.WriteLine("LabelPrinterImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation selectInterface : END");
                return MPosConst.MPOS_FAIL_INVALID_PARAMETER;
            }
        }

        public bool isOpen()
        {
            return IsOpen;
        }

        public async Task<int> directIO(byte[] data)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation directIO : START");
            // If data is empty, nothing is written and this starting value, MPOS_FAIL_TIMEOUT, is
            // what the caller gets back.
            int returnValue = MPosConst.MPOS_FAIL_TIMEOUT;

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation directIO : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation directIO : END");
                return MPosConst.MPOS_FAIL_NO_OPEN;
            }

            if (data == null)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation directIO : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation directIO : END");
                return MPosConst.MPOS_FAIL_INVALID_PARAMETER;
            }

            // A zero-length array is skipped here rather than rejected. printRawData handles the
            // same case by returning MPOS_FAIL_INVALID_PARAMETER.
            if (0 < data.Length)
            {
                returnValue = await _MPosConnection.write(data);
            }

            MPosDebug.WriteLine("LabelPrinterImplementation directIO : returnValue = " + returnValue.ToString());
            MPosDebug.WriteLine("LabelPrinterImplementation directIO : END");

            return returnValue;
        }

        public async Task<int> printRawData(byte[] data)
        {
            int returnValue;

            if (IsOpen == false)
            {
                return MPosConst.MPOS_FAIL_NO_OPEN;
            }

            if (data == null)
            {
                return MPosConst.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Unlike directIO, an empty array counts as invalid input here.
            if (0 < data.Length)
            {
                returnValue = await _MPosConnection.write(data);
            }
            else
            {
                returnValue = MPosConst.MPOS_FAIL_INVALID_PARAMETER;
            }

            return returnValue;
        }

        /// <summary>
        /// These fields start as null. GetOrCreateEventRegistrationTokenTable creates the table on
        /// first use through the ref argument, so add and remove must both go through it.
        /// </summary>
        private EventRegistrationTokenTable<Action<byte[]>> DataEventTokens;
        public event Action<byte[]> dataEvent
        {
            add
            {
                // Under the Windows Runtime event pattern, add returns an EventRegistrationToken.
                // The token table maps that token back to the delegate when the handler is
                // removed.
                return EventRegistrationTokenTable<Action<byte[]>>.GetOrCreateEventRegistrationTokenTable(ref DataEventTokens).AddEventHandler(value);
            }
            remove
            {
                EventRegistrationTokenTable<Action<byte[]>>.GetOrCreateEventRegistrationTokenTable(ref DataEventTokens).RemoveEventHandler(value);
            }
        }

        private EventRegistrationTokenTable<Action<uint>> statusUpdateEventTokens;
        public event Action<uint> statusUpdateEvent
        {
            add
            {
                return EventRegistrationTokenTable<Action<uint>>.GetOrCreateEventRegistrationTokenTable(ref statusUpdateEventTokens).AddEventHandler(value);
            }
            remove
            {
                EventRegistrationTokenTable<Action<uint>>.GetOrCreateEventRegistrationTokenTable(ref statusUpdateEventTokens).RemoveEventHandler(value);
            }
        }

        /// <summary>
        /// Because this is async void, an exception thrown by the write cannot be awaited or caught
        /// by whoever raised the event.
        /// </summary>
        private async void onConnectedEvent()
        {
            MPosDebug.WriteLine("LabelPrinterImplementation onConnectedEvent : START");
            if (_MPosConnection != null)
            {
                int ret = MPosConst.MPOS_FAIL_TIMEOUT;
                // The open command is written before IsOpen is set. The result in ret is not
                // checked, so IsOpen becomes true whatever the write returned.
                ret = await _MPosConnection.write(System.Text.Encoding.UTF8.GetBytes(MPosConst.DirectIOforOpen));
                IsOpen = true;
            }
            MPosDebug.WriteLine("LabelPrinterImplementation onConnectedEvent : END");
        }

        private void onDisconnectedEvent()
        {
            MPosDebug.WriteLine("LabelPrinterImplementation onDisconnectedEvent");
        }


        private void onDataReadEvent(int deviceId, byte[] data)
        {
            // A null payload is dropped before it reaches the data processor.
            if (data == null)
            {
                return;
            }

            // Device-id filtering applies only in PJ mode. In every other mode, data from any
            // device id is passed to the processor.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_PJ)
            {
                if (deviceId != DeviceID)
                {
                    return;
                }
            }

            _DeviceDataProcessor.writeData(data);
        }

        public async Task<int> printBuffer(int numberOfCopies)
        {
            int returnValue = MPosConst.MPOS_SUCCESS;

            // Each copy sends the command again. The loop stops at the first result that is not
            // MPOS_SUCCESS. A count of zero or less sends nothing and returns MPOS_SUCCESS.
            for (int i = 0; i < numberOfCopies; i++)
            {
                returnValue = await directIO(MPosConst.EatCommand.ToArray());
                if (returnValue != MPosConst.MPOS_SUCCESS)
                {
                    return returnValue;
                }
            }
            return returnValue;
        }

        public async Task<uint> checkPrinterStatus()
        {
            uint value;

            // In normal command mode the printer is not queried, and a fixed constant is returned
            // instead of a live status.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_NORMAL)
            {
                value = MPosConst.MPOS_BATT_NORMALMODE;
                return value;
            }

            byte[] readData = new byte[MPosConst.MPOS_STATUS_CHECK_READ_DATA_SIZE];

            readData = MPosConst.StatusRequestCommand.ToArray();
            // The status request has to be written before checkStatus reads, because checkStatus
            // reads the reply that onDataReadEvent feeds into the processor. The result of
            // directIO is not checked.
            await directIO(readData);

            MPosPrinterStatus printerStatus = new MPosPrinterStatus();

            printerStatus = await _DeviceDataProcessor.checkStatus();

            // The parsed status is reduced to a single uint offline factor for the caller.
            value = await _DeviceDataProcessor.searchOfflineFactor(printerStatus);

            return value;
        }

        /// <summary>
        /// Builds "CS&lt;international&gt;,&lt;code&gt;\r\n". For example, international set 3 with
        /// WPC1252 gives "CS3,6\r\n". The printer codes are not the enum values, and code 7 is
        /// never produced.
        /// </summary>
        private String getCharSetSelectCommand(int internationalCharSet, int codepage)
        {
            String command = "CS" + internationalCharSet.ToString() + ",";

            switch ((MPosLabelCodePage)codepage)
            {
                case MPosLabelCodePage.MPOS_CODEPAGE_CP437:
                    {
                        command += "0";
                        break;
                    }
                case MPosLabelCodePage.MPOS_CODEPAGE_CP850:
                    {
                        command += "1";
                        break;
                    }
                case MPosLabelCodePage.MPOS_CODEPAGE_CP852:
                    {
                        command += "2";
                        break;
                    }
                case MPosLabelCodePage.MPOS_CODEPAGE_CP860:
                    {
                        command += "3";
                        break;
                    }
                case MPosLabelCodePage.MPOS_CODEPAGE_CP863:
                    {
                        command += "4";
                        break;
                    }
                case MPosLabelCodePage.MPOS_CODEPAGE_CP865:
                    {
                        command += "5";
                        break;
                    }
                case MPosLabelCodePage.MPOS_CODEPAGE_WPC1252:
                    {
                        command += "6";
                        break;
                    }
                case MPosLabelCodePage.MPOS_CODEPAGE_CP857:
                    {
                        command += "8";
                        break;
                    }
                case MPosLabelCodePage.MPOS_CODEPAGE_CP737:
                    {
                        command += "9";
                        break;
                    }
                case MPosLabelCodePage.MPOS_CODEPAGE_WPC1250:
                    {
                        command += "10";
                        break;
                    }
                case MPosLabelCodePage.MPOS_CODEPAGE_WPC1253:
                    {
                        command += "11";
                        break;
                    }
                case MPosLabelCodePage.MPOS_CODEPAGE_WPC1254:
                    {
                        command += "12";
                        break;
                    }
                case MPosLabelCodePage.MPOS_CODEPAGE_CP855:
                    {
                        command += "13";
                        break;
                    }
                case MPosLabelCodePage.MPOS_CODEPAGE_CP862:
                    {
                        command += "14";
                        break;
                    }
                case MPosLabelCodePage.MPOS_CODEPAGE_CP866:
                    {
                        command += "15";
                        break;
                    }
                case MPosLabelCodePage.MPOS_CODEPAGE_WPC1251:
                    {
                        command += "16";
                        break;
                    }
                case MPosLabelCodePage.MPOS_CODEPAGE_WPC1255:
                    {
                        command += "17";
                        break;
                    }
                case MPosLabelCodePage.MPOS_CODEPAGE_CP928:
                    {
                        command += "18";
                        break;
                    }
                case MPosLabelCodePage.MPOS_CODEPAGE_CP864:
                    {
                        command += "19";
                        break;
                    }
                case MPosLabelCodePage.MPOS_CODEPAGE_CP775:
                    {
                        command += "20";
                        break;
                    }
                case MPosLabelCodePage.MPOS_CODEPAGE_WPC1257:
                    {
                        command += "21";
                        break;
                    }
                case MPosLabelCodePage.MPOS_CODEPAGE_CP858:
                    {
                        command += "22";
                        break;
                    }
                // A code page that has no printer code gives an empty string and no CRLF. Sending
                // that empty string writes nothing.
                default:
                    {
                        return "";
                    }
            }

            command += "\r\n";

            return command;
        }

        /// <summary>
        /// When codepage is negative, the current CodePage is used. The enum value is passed
        /// straight to Encoding.GetEncoding, so each MPosLabelCodePage value has to equal a Windows
        /// code page number.
        /// </summary>
        private byte[] getEncodedTextData(string data, int codepage = -1)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation getEncodedTextData : START");
            byte[] encodedData = null;
            // Empty text gives null, not an empty array. A null string throws at data.Length.
            if (data.Length <= 0)
            {
                return null;
            }

            // On .NET Core, legacy code pages such as 437 or 1252 are only available after
            // CodePagesEncodingProvider is registered. Registering it again on every call is
            // harmless.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            if (codepage < 0)
            {
                codepage = (int)CodePage;
            }

            MPosLabelCodePage labelCodePage = (MPosLabelCodePage)codepage;

            // For CP864 the caller's text is not encoded. A fixed notice encoded with code page
            // 437 is returned in its place.
            if (labelCodePage == MPosLabelCodePage.MPOS_CODEPAGE_CP864)
            {
                encodedData = Encoding.GetEncoding(437).GetBytes("NOT SUPPORTED CODEPAGE");
            }
            else
            {
                encodedData = Encoding.GetEncoding(codepage).GetBytes(data);

            }

            if (encodedData != null)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation getEncodedTextData : encodedData.Length = " + encodedData.Length);
            }
            MPosDebug.WriteLine("LabelPrinterImplementation getEncodedTextData : END");

            return encodedData;
        }

        public async Task<int> getModelName(Action<string> modelDelegate)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation getModelName : START");
            int ret = MPosConst.MPOS_FAIL_TIMEOUT;
            byte[] readData = new byte[MPosConst.MPOS_MODEL_NAME_CHECK_READ_DATA_SIZE];

            // In PJ mode the model name is requested with the firmware command. The data processor
            // is expected to pull the model name out of that reply.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_PJ)
            {
                readData = MPosConst.GetFirmwareCommand.ToArray();
                MPosDebug.WriteLine("LabelPrinterImplementation getModelName : readData length = " + readData.Length);
                await directIO(readData);
            }
            else
            {
                readData = MPosConst.GetModelNameCommand.ToArray();

                await directIO(readData);
            }

            // The name is stored before the delegate runs because setLength later looks up the
            // label length limit from _ModelName.
            _ModelName = await _DeviceDataProcessor.getResponseModelName();
            MPosDebug.WriteLine("LabelPrinterImplementation getModelName : _ModelName = " + _ModelName);
            MPosDebug.WriteLine("LabelPrinterImplementation getModelName : END");
            modelDelegate(_ModelName);
            // The return value is the initial ret and does not depend on the reply. The model name
            // is delivered only through the delegate.
            return ret;
        }

        public async Task<int> getFirmwareVersion(Action<string> versionDelegate)
        {
            int ret = MPosConst.MPOS_FAIL_TIMEOUT;

            byte[] readData = new byte[MPosConst.MPOS_FIRMWARE_VERSION_CHECK_READ_DATA_SIZE];

            // Only PJ mode asks the printer for its firmware. Other modes report "0" without
            // sending anything.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_PJ)
            {
                readData = MPosConst.GetFirmwareCommand.ToArray();

                await directIO(readData);

                _FirmwareVersion = await _DeviceDataProcessor.getResponseFirmwareVersion();
            }
            else
            {
                _FirmwareVersion = "0";
                MPosDebug.WriteLine("LabelPrinterImplementation getModelName : _FirmwareVersion = " + _FirmwareVersion);
            }
            versionDelegate(_FirmwareVersion);
            return ret;
        }

        public async Task<int> setTransaction(int transactionMode)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : transactionMode = " + transactionMode.ToString());
            // Only 0 and 1 are valid. The mode is stored as a bool, where 1 means true.
            if (transactionMode < 0 || 1 < transactionMode)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : END");
                return MPosConst.MPOS_FAIL_INVALID_PARAMETER;
            }
            TransactionModeInOut = transactionMode != 0;
            MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : END");
            return MPosConst.MPOS_SUCCESS;
        }

        public int setTextEncoding(int textEncoding)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setTextEncoding : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setTextEncoding : textEncoding = " + textEncoding.ToString());
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setTextEncoding : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setTextEncoding : END");
                return MPosConst.MPOS_FAIL_NO_OPEN;
            }

            // This only records the code page used for text encoding. Unlike setCharacterset, no
            // command is sent to the printer.
            if (Enumerable.Cast<int>(Enum.GetValues(typeof(MPosLabelCodePage))).Any(x => x == textEncoding))
            {
                CodePage = (MPosLabelCodePage)textEncoding;
                MPosDebug.WriteLine("LabelPrinterImplementation setTextEncoding : END");
                return MPosConst.MPOS_SUCCESS;
            }
            else
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : END");
                return MPosConst.MPOS_FAIL_INVALID_PARAMETER;
            }
        }

        public async Task<int> setCharacterset(int charset, int internationalCharset)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : charset = " + charset.ToString());
            MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : internationalCharset = " + internationalCharset.ToString());
            int ret = MPosConst.MPOS_FAIL_TIMEOUT;

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : END");
                return MPosConst.MPOS_FAIL_NO_OPEN;
            }

            // CodePage changes before the command is built. A code page that is defined but has no
            // printer code still returns MPOS_SUCCESS, even though nothing is sent.
            if (Enumerable.Cast<int>(Enum.GetValues(typeof(MPosLabelCodePage))).Any(x => x == charset))
            {
                CodePage = (MPosLabelCodePage)charset;
                String command = getCharSetSelectCommand(internationalCharset, charset);
                MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : command = " + command);
                // The directIO result is ignored, so this method reports success even if the write
                // fails.
                await directIO(Encoding.UTF8.GetBytes(command));
                MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : END");
                return MPosConst.MPOS_SUCCESS;
            }
            else
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : END");
                return MPosConst.MPOS_FAIL_INVALID_PARAMETER;
            }
        }

        public async Task<int> setPrintingType(char printingType)
        {
            int ret = MPosConst.MPOS_FAIL_TIMEOUT;

            if (IsOpen == false)
            {
                return MPosConst.MPOS_FAIL_NO_OPEN;
            }

            // Sends the SetOutputMode bytes, then the printingType character, then the NewLine
            // character, all as one UTF-8 write.
            List<char> data = new List<char>(Encoding.UTF8.GetChars(MPosConst.SetOutputMode));
            data.Add(printingType);
            data.Add(Convert.ToChar(MPosConst.NewLine));
            ret = await directIO(Encoding.UTF8.GetBytes(data.ToArray()));

            return ret;
        }

        public async Task<int> setMargin(int horizontalMargin, int verticalMargin)
        {
            int ret = MPosConst.MPOS_FAIL_TIMEOUT;

            if (IsOpen == false)
            {
                return MPosConst.MPOS_FAIL_NO_OPEN;
            }

            string data = "";
            // Only the first two bytes of SetOriginCommand are used. They are followed by the
            // margins in decimal. For example, 10 and 20 give those two characters, then "10,20",
            // then NewLine.
            data = data + Convert.ToChar(MPosConst.SetOriginCommand[0]);
            data = data + Convert.ToChar(MPosConst.SetOriginCommand[1]);
            data = data + horizontalMargin;
            data = data + ",";
            data = data + verticalMargin;
            data = data + Convert.ToChar(MPosConst.NewLine);
            ret = await directIO(Encoding.UTF8.GetBytes(data));
            return ret;
        }

        public async Task<int> setBackFeedOption(bool bEnable, int stepQuantity = 0)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setBackFeedOption : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setBackFeedOption : enable = " + bEnable + ", stepQuantity = " + stepQuantity);
            int ret = MPosConst.MPOS_FAIL_TIMEOUT;

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setBackFeedOption : Not open");
                MPosDebug.WriteLine("LabelPrinterImplementation setBackFeedOption : END");
                return MPosConst.MPOS_FAIL_NO_OPEN;
            }
            string data = "";
            // "B" enables the back-feed option and "F" disables it. The step count is appended
            // only when it is not zero. For example, enabled with 5 steps gives "B5", and disabled
            // with 0 gives "F".
            data += bEnable ? "B" : "F";
            if (0 != stepQuantity)
            {
                data += stepQuantity.ToString();
            }
            MPosDebug.WriteLine("LabelPrinterImplementation setBackFeedOption : Print Option - " + data);

            ret = await directIO(Encoding.UTF8.GetBytes(data));

            MPosDebug.WriteLine("LabelPrinterImplementation setBackFeedOption : END");

            return ret;
        }

        /// <summary>
        /// The name is trimmed before lookup. An unlisted name falls back to 32000. A null name
        /// throws at Trim, so getModelName has to succeed before setLength is used.
        /// </summary>
        private int getMaxLength(string modelName)
        {
            int maxLength = 32000;
            switch (modelName.Trim())
            {
                case "SLP-TX220":
                    maxLength = 23640;
                    break;
                case "SLP-TX223":
                    maxLength = 23640;
                    break;
                case "SLP-TX420":
                    maxLength = 23640;
                    break;
                case "SLP-TX423":
                    maxLength = 23640;
                    break;
                case "SLP-DX420":
                    maxLength = 11820;
                    break;
                case "SLP-DX423":
                    maxLength = 11820;
                    break;
                case "SLP-DX220":
                    maxLength = 23640;
                    break;
                case "SLP-DX223":
                    maxLength = 23640;
                    break;
                case "SLP-DL410":
                    maxLength = 23640;
                    break;
                case "SLP-DL413":
                    maxLength = 23640;
                    break;
                case "SLP-TX400":
                    maxLength = 11820;
                    break;
                case "SLP-TX403":
                    maxLength = 11820;
                    break;
                case "SRP-770III":
                    maxLength = 8000;
                    break;
                case "SRP-E770III":
                    maxLength = 8000;
                    break;
                case "SLP-TX220B":
                    maxLength = 23640;
                    break;
                case "SLP-TX223B":
                    maxLength = 23640;
                    break;
                case "SLP-TX420B":
                    maxLength = 23640;
                    break;
                case "SLP-TX423B":
                    maxLength = 23640;
                    break;
                case "SLP-DX420B":
                    maxLength = 11820;
                    break;
                case "SLP-DX423B":
                    maxLength = 11820;
                    break;
                case "SLP-DX220B":
                    maxLength = 23640;
                    break;
                case "SLP-DX223B":
                    maxLength = 23640;
                    break;
                case "SLP-DL410B":
                    maxLength = 23640;
                    break;
                case "SLP-DL413B":
                    maxLength = 23640;
                    break;
                case "XD3-40d":
                    maxLength = 8000;
                    break;
                case "XD3-40t":
                    maxLength = 8000;
                    break;
                case "XD5-40d":
                    maxLength = 11820;
                    break;
                case "XD5-43d":
                    maxLength = 11820;
                    break;
                case "XD5-40t":
                    maxLength = 11820;
                    break;
                case "XD5-43t":
                    maxLength = 11820;
                    break;
                case "XL5-40":
                    maxLength = 11820;
                    break;
                case "XL5-43":
                    maxLength = 11820;
                    break;
                case "XD5-40tR":
                    maxLength = 11820;
                    break;
                case "XD5-43tR":
                    maxLength = 11820;
                    break;
                case "XT3-40":
                    maxLength = 32000;
                    break;
                case "XT3-43":
                    maxLength = 24000;
                    break;
                case "XT5-40":
                    maxLength = 32000;
                    break;
                case "XT5-43":
                    maxLength = 32000;
                    break;
                case "XT5-46":
                    maxLength = 24000;
                    break;
                case "XT5-40NR":
                    maxLength = 32000;
                    break;
                case "XT5-43NR":
                    maxLength = 32000;
                    break;
                case "XT5-46NR":
                    maxLength = 24000;
                    break;
                case "SRP-S3000_LABEL":
                    maxLength = 8000;
                    break;
                case "SPP-L3000":
                    maxLength = 8000;
                    break;
                case "SPP-L4000":
                    maxLength = 8000;
                    break;
                case "SPP-L310":
                    maxLength = 8000;
                    break;
                case "SPP-L410":
                    maxLength = 8000;
                    break;
                case "SPP-L410II":
                    maxLength = 8000;
                    break;
                case "SPP-C200":
                    maxLength = 8000;
                    break;
                case "SPP-C300":
                    maxLength = 8000;
                    break;
                case "XM7-40":
                    maxLength = 8000;
                    break;
                case "XM7-20":
                    maxLength = 8000;
                    break;
                case "XM7-30":
                    maxLength = 8000;
                    break;
                case "XM7-40R":
                    maxLength = 8000;
                    break;
                case "SRP-770":
                    maxLength = 2600;
                    break;
                case "SRP-770II":
                    maxLength = 2600;
                    break;
                case "SLP-T400":
                    maxLength = 8000;
                    break;
                case "SLP-D400":
                    maxLength = 8000;
                    break;
                case "SLP-T403":
                    maxLength = 5200;
                    break;
                case "SLP-D403":
                    maxLength = 5200;
                    break;
                case "SLP-D420":
                    maxLength = 8000;
                    break;
                case "SLP-D423":
                    maxLength = 5200;
                    break;
                case "SLP-D220":
                    maxLength = 8000;
                    break;
                case "SLP-D223":
                    maxLength = 5200;
                    break;

                default:
                    maxLength = 32000;
                    break;
            }

            return maxLength;
        }

        public async Task<int> setLength(int labelLength, int gapLength, char mediaType, int offsetLength)
        {
            int ret = MPosConst.MPOS_FAIL_TIMEOUT;

            if (IsOpen == false)
            {
                return MPosConst.MPOS_FAIL_NO_OPEN;
            }

            // The limit depends on the cached model name, so it reflects the last getModelName
            // call.
            int maxLength = getMaxLength(_ModelName);
            String command;
            String stringCommand = Encoding.UTF8.GetString(MPosConst.SetLengthCommand);
            // The begin position sent in the second parameter line is always 2.
            int beginPosition = 2;

            // Each bound is exclusive: a value equal to the model's limit is rejected as well.
            // Lower bounds are not checked here.
            if (maxLength <= labelLength || maxLength <= gapLength || maxLength <= offsetLength)
            {
                return MPosConst.MPOS_FAIL_INVALID_PARAMETER;
            }

            // With media 'G', label 400, gap 24 and offset 0, the text after the SetLengthCommand
            // prefix is "G\r\n400,24\r\n2,0\r\n".
            command = stringCommand +
                Convert.ToChar(mediaType) + "\r\n" +
                labelLength + "," +
                gapLength + "\r\n" +
                beginPosition + "," +
                offsetLength + "\r\n";
            ret = await directIO(Encoding.UTF8.GetBytes(command));

            {
                // The additional length command always follows the main one. ret holds only the
                // result of this second write, so a failure of the first write is not reported.
                ret = await directIO(MPosConst.SetLengthAdditionalCommand.ToArray());
            }
            return ret;
        }
    }
}
