/*
 * Holds the configuration, encoding and event plumbing for a label printer reached through an MPos
 * connection. A caller first picks an interface and address with selectInterface and a mode with
 * selectCommandMode, then opens the service; setTextEncoding and setCharacterset refuse to run
 * until IsOpen is true. setCharacterset records the code page and ICS, then sends a "CS" text
 * command through directIO, and getEncodedTextData turns strings into bytes using the stored
 * CodePage. Incoming bytes go through onDataReadEvent, which in MPOS_COMMAND_MODE_BGATE mode keeps
 * only data for this DeviceID, into a per-instance data processor. getMaxLength maps a trimmed
 * model name to a size cap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text;

using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;
using System.Runtime.InteropServices.WindowsRuntime;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        /// <summary>
        /// Set once in the constructor from DebugHelper.GetId(this) and not changed afterwards in
        /// this class.
        /// </summary>
        private string _DebugId;

        /// <summary>
        /// Written by setCharacterset as a direct cast of the caller's int, so it can hold a value
        /// that is not a named MPosICS member.
        /// </summary>
        public MPosICS ICS { get; set; }

        public string _ModelName { get; private set; }
        public string _FirmwareVersion { get; private set; }

        public int DeviceID { get; private set; }
        public MPosDeviceType DeviceType { get; private set; }
        public bool IsOpen { get; private set; }
        public bool TransactionModeInOut { get; private set; }
        public MPosCommandMode CommandMode { get; private set; }

        /// <summary>
        /// Bluetooth is the interface used until selectInterface stores a different valid value.
        /// </summary>
        public MPosInterfaceType InterfaceType { get; private set; } = MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH;
        /// <summary>
        /// Holds the address given to selectInterface; stays null until that call succeeds.
        /// </summary>
        public string _ConnectionString { get; private set; }
        public IMPosConnection _MPosConnection { get; private set; }

        /// <summary>
        /// Text is encoded as WPC1252 until setTextEncoding or setCharacterset changes it;
        /// getEncodedTextData reads this value whenever it is given no code page.
        /// </summary>
        public MPosLabelCodePage CodePage { get; set; } = MPosLabelCodePage.MPOS_CODEPAGE_WPC1252;

        /// <summary>
        /// Each instance owns its own processor, so bytes from one printer object never enter
        /// another object's buffer.
        /// </summary>
        private MPosDeviceDataProcessor _DeviceDataProcessor = new MPosDeviceDataProcessor();

        /// <summary>
        /// deviceType is cast to MPosDeviceType without a range check, and deviceId is the id later
        /// matched against incoming data in BGATE mode.
        /// </summary>
        public MPosDeviceLabelPrinterImplementation(int deviceType, int deviceId)
        {
            this.DeviceID = deviceId;
            this.DeviceType = (MPosDeviceType)deviceType;
            this._DebugId = DebugHelper.GetId(this);
        }

        public async Task<int> openService(uint timeout = 5)
        {
            // Opens with the address stored by selectInterface and the device id already set.
            return await openService((uint)DeviceID, timeout);
        }

        /// <summary>
        /// Only values that equal a member of MPosCommandMode are accepted; anything else leaves
        /// CommandMode unchanged and returns MPOS_FAIL_INVALID_PARAMETER. The port need not be
        /// open, and the chosen mode later decides whether onDataReadEvent filters by device id.
        /// </summary>
        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation selectCommandMode : START");
            MPosDebug.WriteLine("LabelPrinterImplementation selectCommandMode : commandMode = " + commandMode.ToString());

            // Enum.GetValues yields boxed enum values; Cast<int> unboxes them to their int values,
            // so the check compares raw numbers. For example, an int that no member uses matches
            // nothing and is rejected.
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

        /// <summary>
        /// Only stores the interface type and address for a later open; nothing is connected here
        /// and IsOpen is not checked.
        /// </summary>
        public int selectInterface(int interfaceType, string address)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation selectInterface : START");
            MPosDebug.WriteLine("LabelPrinterImplementation selectInterface : interfaceType = " + interfaceType.ToString());
            // address must not be null, because this log line calls ToString on it before any
            // validation runs.
            MPosDebug.WriteLine("LabelPrinterImplementation selectInterface : address = " + address.ToString());

            // When the type is rejected, neither InterfaceType nor _ConnectionString changes, so a
            // bad call keeps the previous address.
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

        /// <summary>
        /// Created on the first add or remove through GetOrCreateEventRegistrationTokenTable, which
        /// fills this ref field if it is still null.
        /// </summary>
        private EventRegistrationTokenTable<Action<byte[]>> DataEventTokens;
        public event Action<byte[]> dataEvent
        {
            add
            {
                // The token table keeps the delegate until the same delegate is removed.
                EventRegistrationTokenTable<Action<byte[]>>.GetOrCreateEventRegistrationTokenTable(ref DataEventTokens).AddEventHandler(value);
            }
            remove
            {
                // Removal uses the same lazily created table, so removing before any add still
                // just creates an empty table.
                EventRegistrationTokenTable<Action<byte[]>>.GetOrCreateEventRegistrationTokenTable(ref DataEventTokens).RemoveEventHandler(value);
            }
        }

        /// <summary>
        /// Same lazy token-table pattern as DataEventTokens, but for status values passed as uint.
        /// </summary>
        private EventRegistrationTokenTable<Action<uint>> statusUpdateEventTokens;
        public event Action<uint> statusUpdateEvent
        {
            add
            {
                EventRegistrationTokenTable<Action<uint>>.GetOrCreateEventRegistrationTokenTable(ref statusUpdateEventTokens).AddEventHandler(value);
            }
            remove
            {
                EventRegistrationTokenTable<Action<uint>>.GetOrCreateEventRegistrationTokenTable(ref statusUpdateEventTokens).RemoveEventHandler(value);
            }
        }

        /// <summary>
        /// Only writes a debug line; IsOpen and the connection fields are left as they are.
        /// </summary>
        private void onDisconnectedEvent()
        {
            MPosDebug.WriteLine("LabelPrinterImplementation onDisconnectedEvent");
        }


        /// <summary>
        /// Receives raw bytes together with the id of the device that produced them, and forwards
        /// accepted bytes to this instance's data processor.
        /// </summary>
        private void onDataReadEvent(int deviceId, byte[] data)
        {
            // A null buffer is dropped here so that writeData is never called with null.
            if (data == null)
            {
                return;
            }

            // Device-id filtering applies only in hub mode. In direct mode, data from any
            // device id is passed to the processor.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                if (deviceId != DeviceID)
                {
                    return;
                }
            }

            _DeviceDataProcessor.writeData(data);
        }

        /// <summary>
        /// Builds a line of the form "CS&lt;ics&gt;,&lt;n&gt;\r\n". For example,
        /// internationalCharSet 0 with WPC1252 gives "CS0,6\r\n", and CP858 with 3 gives
        /// "CS3,22\r\n". The number 7 is never produced.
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
                // A code page that has no case returns an empty string with no line ending;
                // setCharacterset then passes zero bytes to directIO.
                default:
                    {
                        return "";
                    }
            }

            command += "\r\n";

            return command;
        }

        /// <summary>
        /// Returns null for an empty string; a null string throws at the Length check. A negative
        /// codepage, which is the default, means the current CodePage property is used.
        /// </summary>
        private byte[] getEncodedTextData(string data, int codepage = -1)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation getEncodedTextData : START");
            byte[] encodedData = null;
            if (data.Length <= 0)
            {
                return null;
            }

            // Registering the code-pages provider makes single-byte pages such as 437 and 1253
            // available to Encoding.GetEncoding. The call is repeated on every encode.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            if (codepage < 0)
            {
                codepage = (int)CodePage;
            }

            // Outside the two special cases, the enum's int value is passed straight to
            // Encoding.GetEncoding as a code page number, so each enum value must equal a code
            // page that GetEncoding recognises or GetEncoding throws.
            MPosLabelCodePage labelCodePage = (MPosLabelCodePage)codepage;

            if (labelCodePage == MPosLabelCodePage.MPOS_CODEPAGE_CP864)
            {
                // For CP864 the caller's text is ignored and a fixed placeholder message, encoded
                // in code page 437, is returned instead.
                encodedData = Encoding.GetEncoding(437).GetBytes("NOT SUPPORTED CODEPAGE");
            }
            // CP928 (Greek) has no .NET encoding; its text is encoded with code page 1253.
            else if (labelCodePage == MPosLabelCodePage.MPOS_CODEPAGE_CP928)
            {
                encodedData = Encoding.GetEncoding(1253).GetBytes(data);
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

        /// <summary>
        /// Changes only the local CodePage used by getEncodedTextData; unlike setCharacterset, no
        /// command is sent to the printer. The call fails with MPOS_FAIL_NO_OPEN before open, and
        /// an unknown value leaves CodePage unchanged.
        /// </summary>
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

        /// <summary>
        /// The port must already be open. Only charset is validated; internationalCharset is stored
        /// in ICS and written into the command without any check.
        /// </summary>
        public async Task<int> setCharacterset(int charset, int internationalCharset)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : charset = " + charset.ToString());
            MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : internationalCharset = " + internationalCharset.ToString());

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : END");
                return MPosConst.MPOS_FAIL_NO_OPEN;
            }

            if (Enumerable.Cast<int>(Enum.GetValues(typeof(MPosLabelCodePage))).Any(x => x == charset))
            {
                // CodePage and ICS are updated before the command is sent, so later text encoding
                // uses the new page even if the printer rejects the command.
                CodePage = (MPosLabelCodePage)charset;
                ICS = (MPosICS)internationalCharset;
                String command = getCharSetSelectCommand(internationalCharset, charset);
                MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : command = " + command);
                // The command is ASCII text, so UTF-8 yields the same bytes. The method returns
                // MPOS_SUCCESS once directIO completes, whatever directIO returns.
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

        /// <summary>
        /// Looks up a per-model limit by exact, case-sensitive match on the trimmed name. For
        /// example, " XT3-43 " trims to "XT3-43" and gives 24000, while "xt3-43" falls through to
        /// 32000. modelName must not be null, since Trim is called on it.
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

                // Any model not listed gets the same 32000 used as the starting value.
                default:
                    maxLength = 32000;
                    break;
            }

            return maxLength;
        }
    }
}
