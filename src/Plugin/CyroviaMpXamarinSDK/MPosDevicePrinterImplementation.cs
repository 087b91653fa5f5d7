/*
 * Holds the connection settings for one printer device and turns inline text markup into raw
 * printer command bytes. The constructor records the device id, type and a debug id.
 * selectInterface and selectCommandMode check an integer code against the declared enum values
 * before storing it, and either can be called again to replace the setting. getEscapeCharCmd reads
 * one markup token from the start of a string passed by reference, returns that token's command
 * bytes and cuts the token off the string, so the same string can be passed again for the next
 * token. The other methods log their entry, inputs and exit through MPosDebug, tagged with the
 * instance's debug id.
 */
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
        /// <summary>
        /// Set only by the constructor through a plain cast of the int argument, so it can hold a
        /// number that is not a declared MPosDeviceType member.
        /// </summary>
        public MPosDeviceType DeviceType { get; private set; }
        public string _ModelName { get; private set; } = null;
        public string _FirmwareVersion { get; private set; } = null;
        public string _CodePageName { get; private set; } = null;

        public int DeviceID { get; private set; }
        /// <summary>
        /// Stays Bluetooth until selectInterface stores a validated interface type.
        /// </summary>
        public MPosInterfaceType InterfaceType { get; private set; } = MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH;
        public MPosCommandMode CommandMode { get; private set; }
        public bool IsOpen { get; private set; } = false;

        public bool _AsbEnable { get; private set; } = false;
        public bool _PageModeInOut { get; private set; } = false;
        public bool _TransactionModeInOut { get; private set; } = false;
        /// <summary>
        /// Address text from selectInterface, stored as given; it stays null until a
        /// selectInterface call with a valid type succeeds.
        /// </summary>
        public string _ConnectionString { get; private set; } = null;
        public IMPosConnection _MPosConnection { get; private set; }
        public int _TextEncoding { get; private set; } = 1252;
        private uint _lastStatus;

        private string _DebugId = null;
        private MPosDeviceDataProcessor _DeviceDataProcessor = new MPosDeviceDataProcessor();

        private EventRegistrationTokenTable<Action<byte[]>> dataReceivedTokens = null;
        private EventRegistrationTokenTable<Action<uint>> statusEventTokens = null;

        /// <summary>
        /// Stores the id and type as passed, without checking them, and then assigns the debug id
        /// used to tag every later log line from this instance.
        /// </summary>
        public MPosDevicePrinterImplementation(int deviceType, int deviceId)
        {
            // _DebugId is still null here, so this line is logged without the instance id.
            MPosDebug.WriteLine("DevicePrinterImplementation Constructor : START", _DebugId);

            DeviceID = deviceId;
            DeviceType = (MPosDeviceType)deviceType;

            _DebugId = DebugHelper.GetId(this);

            MPosDebug.WriteLine("DevicePrinterImplementation Constructor : DeviceID = " + DeviceID, _DebugId);
            MPosDebug.WriteLine("DevicePrinterImplementation Constructor : DeviceType = " + DeviceType, _DebugId);

            MPosDebug.WriteLine("DevicePrinterImplementation Constructor : END", _DebugId);
        }

        /// <summary>
        /// Returns MPOS_SUCCESS and stores both the type and the address only when interfaceType is
        /// a declared MPosInterfaceType value. Otherwise it returns MPOS_FAIL_INVALID_PARAMETER and
        /// leaves the earlier interface and address as they were.
        /// </summary>
        public int selectInterface(int interfaceType, string address)
        {
            MPosDebug.WriteLine("PrinterImplementation selectInterface : START", _DebugId);
            MPosDebug.WriteLine("PrinterImplementation selectInterface : interfaceType = " + interfaceType, _DebugId);
            MPosDebug.WriteLine("PrinterImplementation selectInterface : address = " + address, _DebugId);

            // Compares against each declared enum value instead of casting directly, because a
            // cast alone would accept any int.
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
        /// Same validation pattern as selectInterface: an undefined mode code returns
        /// MPOS_FAIL_INVALID_PARAMETER and keeps the previous CommandMode.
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
        /// Matches at most one token at the start of data. On a match it returns that token's bytes
        /// and replaces data with the text after the token. On no match it returns null and leaves
        /// data unchanged. Tokens either start with a decimal count followed by a command, or are
        /// fixed letter codes, some prefixed with '!' for the off form.
        /// </summary>
        private byte[] getEscapeCharCmd(ref string data)
        {
            MPosDebug.WriteLine("PrinterImplementation getEscapeCharCmd : data = " + data + ", length = " + data.Length, _DebugId);

            // Numeric-prefixed tokens need at least one digit plus one command character, hence
            // the minimum length of 2.
            if ((2 <= data.Length) && char.IsDigit(data[0]))
            {
                // data[0] is a digit, so the first run of digits found is the leading count; for
                // "12lF" lenStr is "12".
                string lenStr = Regex.Match(data, @"\d+").Value;
                string cmdStr;
                // Two-letter commands are tried first, and only when enough characters follow the
                // digits. An unknown pair falls through to the one-letter checks below.
                if (lenStr.Length + 2 <= data.Length)
                {
                    cmdStr = data.Substring(lenStr.Length, 2);
                    if ("lF" == cmdStr)
                    {
                        data = data.Substring(lenStr.Length + 2, data.Length - (lenStr.Length + 2));
                        // Emits the count as that many 0x0A bytes; for "3lFabc", data becomes
                        // "abc" and the result is three 0x0A bytes. A count of 0 gives an empty
                        // array, which is not null.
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
                        // The count is removed from data but does not change the bytes sent.
                        return new byte[] { (byte)0x1D, (byte)'V', (byte)'B', (byte)0x00 }; // Paper Cut
                    }
                    else if ("fT" == cmdStr)
                    {
                        data = data.Substring(lenStr.Length + 2, data.Length - (lenStr.Length + 2));
                        // Counts 0 to 2 pick the last byte 0x41 to 0x43, and any other count falls
                        // back to the 0x41 form.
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
                        // The count n from 1 to 8 becomes (n-1) in the high nibble with the low
                        // nibble zero; for "3hC" that is 0x20. Any other count sends 0x00.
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
                        // Same scheme as hC but (n-1) goes into the low nibble with the high
                        // nibble zero; for "3vC" that is 0x02. Each token sends a whole size byte,
                        // so the one sent later replaces the other's nibble.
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
                        // With a count, only 2 gives 0x02; 1 and every other count send 0x01.
                        switch (int.Parse(lenStr))
                        {
                            case 1: return new byte[] { 0x1B, (byte)'-', 0x01 }; // 実装上 0x01 送付を UNDERLINE_1
                            case 2: return new byte[] { 0x1B, (byte)'-', 0x02 }; // 実装上 0x02 送付を UNDERLINE_2

                            default: return new byte[] { 0x1B, (byte)'-', 0x01 }; // 実装上 0x01 送付を UNDERLINE_1
                        }
                    }
                }
                // Reached when no two-letter command matched; it checks the single character right
                // after the digits.
                if (lenStr.Length + 1 <= data.Length)
                {
                    cmdStr = data.Substring(lenStr.Length, 1);
                    if ("P" == cmdStr)
                    {
                        data = data.Substring(lenStr.Length + 1, data.Length - (lenStr.Length + 1));
                        // The count is consumed but ignored; this cut sequence differs from the
                        // one sent for "fP".
                        return new byte[] { 0x1D, (byte)'V', (byte)'1' }; // Paper Cut
                    }
                    else if ("C" == cmdStr)
                    {
                        data = data.Substring(lenStr.Length + 1, data.Length - (lenStr.Length + 1));
                        // Counts 1 to 4 set the nibbles 0x00, 0x10, 0x01 and 0x11; any other count
                        // sends 0x00.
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

            // From here on the tokens carry no count. Each test clamps the prefix length to
            // data.Length, so a string shorter than the token, including an empty string, compares
            // unequal instead of making Substring throw. A digit-prefixed string that matched
            // nothing above cannot match these letter tokens, so it ends with null.
            if ("!rvC" == data.Substring(0, 4 > data.Length ? data.Length : 4))
            {
                // When the token is the whole string, the remainder is set to an empty string.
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

            // "rvC" sends the same command as "!rvC" but with a final byte of 1 instead of 0.
            if ("rvC" == data.Substring(0, 3 > data.Length ? data.Length : 3))
            {
                data = 3 == data.Length ? "" : data.Substring(3, data.Length - 3);
                return new byte[] { 0x1D, 0x42, 0x01 };
            }

            // Without a count, underline-on sends 0x02, while the counted "uC" form defaults to
            // 0x01.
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
            // aM, bM and cM send the same byte sequences as the counted "fT" forms 0, 1 and 2.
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
            // Paired with "!bC", which sends the same command with 0x00.
            if ("bC" == data.Substring(0, 2 > data.Length ? data.Length : 2))
            {
                data = 2 == data.Length ? "" : data.Substring(2, data.Length - 2);
                return new byte[] { 0x1B, 0x45, 0x01 }; // Font_Emphasis_ON
            }
            // Joins the off or default sequences of other tokens into one array: aM, lA, !bC,
            // !rvC, !uC and size 0x00 as sent by "1C". This resets every attribute in a single
            // token.
            if ("N" == data.Substring(0, 1 > data.Length ? data.Length : 1))
            {
                data = 1 == data.Length ? "" : data.Substring(1, data.Length - 1);
                return new byte[] { 0x08, 0x4D, 0x00, 0x41, 0x1B, 0x61, 0x00, 0x1B, 0x45, 0x00, 0x1D, 0x42, 0x00, 0x1B, 0x2D, 0x00, 0x1D, 0x21, 0x00 }; // 各属性値の初期化
            }
            // Returning null with data untouched tells the caller that the start of the string is
            // not a known token.
            MPosDebug.WriteLine("PrinterImplementation getEscapeCharCmd : NO MATCH", _DebugId);
            return null;
        }

    }
}
