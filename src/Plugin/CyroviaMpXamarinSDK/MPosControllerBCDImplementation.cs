/*
 * Drives one customer display over an IMPosConnection by turning each call into a short byte
 * command and sending it with writeAsync. selectInterface and selectCommandMode only record
 * settings. openService builds the connection from those settings, attaches four handlers and
 * opens it. While open, the display methods write commands and map the written byte count to an
 * MPosResultCode. Connection callbacks are relayed to the dataEvent and statusUpdateEvent
 * subscribers. closeService drops the subscribers, detaches the handlers and releases the
 * connection. In BGATE command mode the device ID is registered with the connection builder on a
 * successful open, removed on close, and used to filter incoming data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
#pragma warning disable 1591
    /// <summary>
    /// Holds the settings, connection and open state of a single device, shared by every method.
    /// selectInterface and selectCommandMode must run before openService, because Build reads their
    /// values only at open time.
    /// </summary>
    class MPosControllerBCDImplementation : MPosControllerBCD, MPosControllerDevices
    {
        /// <summary>
        /// Set by the constructor and replaced by openService's deviceId argument on a successful
        /// open. It is the target ID for every writeAsync call and the key for BGATE registration
        /// and data filtering.
        /// </summary>
        public int DeviceID { get; private set; }
        /// <summary>
        /// Cast from the constructor's int without validation and passed to openAsync.
        /// </summary>
        public MPosDeviceType DeviceType { get; private set; }
        /// <summary>
        /// Set to true only after openAsync reports success, and set back to false by closeService.
        /// Every write method checks it together with _MPosConnection.
        /// </summary>
        public bool IsOpen { get; private set; } = false;

        /// <summary>
        /// Holds the enum's zero value until selectCommandMode is called. It is read live by
        /// closeService and the event handlers, not just at open.
        /// </summary>
        public MPosCommandMode CommandMode { get; private set; }
        /// <summary>
        /// Bluetooth unless selectInterface picks another defined member.
        /// </summary>
        public MPosInterfaceType InterfaceType { get; private set; } = MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH;
        /// <summary>
        /// Null before the first open, after a failed open and after closeService. The write
        /// methods test for null as well as IsOpen.
        /// </summary>
        public IMPosConnection _MPosConnection { get; private set; } = null;
        /// <summary>
        /// Address stored by selectInterface without checks and passed to the connection builder;
        /// null if selectInterface was never called.
        /// </summary>
        public string _ConnectionString { get; private set; }

        /// <summary>
        /// initDataStream is called on it at the start of each open attempt.
        /// </summary>
        MPosDeviceDataProcessor _DeviceDataProcessor = new MPosDeviceDataProcessor();

        /// <summary>
        /// Tag from DebugHelper.GetId, passed as the second argument to some log lines so they can
        /// be told apart per instance.
        /// </summary>
        private string _DebugId;
        /// <summary>
        /// Only records the IDs and logs them; no connection is made until openService.
        /// </summary>
        public MPosControllerBCDImplementation(int deviceType, int deviceId)
        {
            MPosDebug.WriteLine("BCDImplementation Constructor : START");

            DeviceID = deviceId;
            DeviceType = (MPosDeviceType)(deviceType);


            _DebugId = DebugHelper.GetId(this);

            MPosDebug.WriteLine("BCDImplementation Constructor : DeviceID = " + DeviceID);
            MPosDebug.WriteLine("BCDImplementation Constructor : DeviceType = " + DeviceType);

            MPosDebug.WriteLine("BCDImplementation Constructor : END", _DebugId);
            MPosDebug.WriteLine("BCDImplementation Constructor : END");
        }

        /// <summary>
        /// Keeps the current DeviceID by passing it through to the other overload, so on success
        /// the ID is unchanged.
        /// </summary>
        public async Task<int> openService(uint timeout = 5)
        {
            if (IsOpen == true)
            {
                MPosDebug.WriteLine("BCDImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("BCDImplementation openService : END");
                return (int)(MPosResultCode.MPOS_ALREADY_OPEN);
            }
            
            return await openService(DeviceID, timeout);
        }

        /// <summary>
        /// Builds the connection from the current InterfaceType, _ConnectionString and CommandMode,
        /// so selectInterface and selectCommandMode must be called before this to take effect.
        /// Like the parameterless overload, it returns MPOS_ALREADY_OPEN while open.
        /// </summary>
        public async Task<int> openService(int deviceId = 0, uint timeout = 5)
        {
            // Overwritten on every path that reaches the end, so this initial value is never
            // returned as is.
            MPosResultCode resultCode = MPosResultCode.MPOS_SUCCESS;

            MPosDebug.WriteLine("BCDImplementation openService : START");

            MPosDebug.WriteLine("BCDImplementation openService : ConnectionString = " + _ConnectionString);
            MPosDebug.WriteLine("BCDImplementation openService : CommandMode = " + CommandMode);
            if (IsOpen == true)
            {
                MPosDebug.WriteLine("BCDImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("BCDImplementation openService : END");
                return (int)(MPosResultCode.MPOS_ALREADY_OPEN);
            }
            // Uses the interface, address and command mode as they are now. A null result returns
            // MPOS_FAIL_OPEN before any handler is attached, leaving IsOpen false.
            _MPosConnection = MPosConnectionBuilderImplementation.Build(InterfaceType, _ConnectionString, (int)CommandMode);
            if (_MPosConnection == null)
            {
                MPosDebug.WriteLine("BCDImplementation openService : MPosConnectionBuilder.Current.Build failed.");
                MPosDebug.WriteLine("BCDImplementation openService : END");
                return (int)(MPosResultCode.MPOS_FAIL_OPEN);
            }
            
            try
            {
                // Resets the data processor on every attempt, including one that later fails.
                _DeviceDataProcessor.initDataStream();

                // Handlers are attached before openAsync, so any event the connection raises while
                // opening already reaches this instance.
                _MPosConnection.addDataReadEvent(onDataReadEvent);
                _MPosConnection.addDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.addConnectedEvent(onConnectedEvent);
                _MPosConnection.addDeviceListUpdateEvent(onDeviceListUpdateEvent);

                // A false result, like an exception, leaves IsOpen false and sends control to the
                // cleanup branch below.
                if (await _MPosConnection.openAsync(DeviceType, timeout) == true)
                {
                    IsOpen = true;
                    // The argument replaces the constructor's ID only on success. When a caller
                    // omits it, the default 0 becomes the ID.
                    DeviceID = deviceId;

                    // Called directly once open, so the read-mode command is sent and MPOS_SUCCESS
                    // reported. If the connection also raises its connected event, the handler
                    // runs a second time.
                    onConnectedEvent();
                }
            }
            catch (Exception ex)
            {
                // Exceptions from initDataStream, handler registration or openAsync are logged
                // here, not rethrown.
                MPosDebug.WriteLine("BCDImplementation openService : ex.Message = " + ex.Message);

                // Forces the cleanup branch even if the exception came after part of the setup.
                IsOpen = false;
            }

            if (IsOpen == false)
            {
                // The handlers are detached, as in closeService, before the connection is closed
                // and dropped.
                _MPosConnection.removeDataReadEvent(onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(onConnectedEvent);
                _MPosConnection.removeDeviceListUpdateEvent(onDeviceListUpdateEvent);
                // Closes with a fixed timeout of 3, not the timeout given to openService.
                await _MPosConnection.closeAsync(3);
                _MPosConnection = null;

                // A false openAsync and a thrown exception both end here as MPOS_FAIL_OPEN.
                resultCode = MPosResultCode.MPOS_FAIL_OPEN;
            }
            else
            {
                resultCode = MPosResultCode.MPOS_SUCCESS;
            }

            // Runs after DeviceID may have been replaced, so the registered ID is the one given to
            // this call.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE && resultCode == MPosResultCode.MPOS_SUCCESS)
            {
                // Paired with RemoveDevice in closeService, which uses DeviceID and CommandMode as
                // they are at close time.
                MPosConnectionBuilderImplementation.AddDevice(DeviceID);
            }


            MPosDebug.WriteLine("BCDImplementation openService : END");
            return (int)resultCode;
        }

        /// <summary>
        /// Can be called in any state and always returns MPOS_SUCCESS. closeTimeout is passed
        /// straight to closeAsync.
        /// </summary>
        public async Task<int> closeService(uint closeTimeout = 0)
        {
            MPosDebug.WriteLine("BCDImplementation closeService : START");

            // Runs whenever the current mode is BGATE, whether or not an open succeeded.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);
            }

            // Cleared first, so write methods started after this point return MPOS_FAIL_NO_OPEN.
            IsOpen = false;

            // Removes every subscriber of both events, so callers must subscribe again after a new
            // openService.
            statusUpdateEvent = null;
            dataEvent = null;

            // A failed open leaves the connection null, so this guard keeps a second close from
            // touching it.
            if (_MPosConnection != null)
            {
                _MPosConnection.removeDataReadEvent(onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(onConnectedEvent);
                _MPosConnection.removeDeviceListUpdateEvent(onDeviceListUpdateEvent);

                await _MPosConnection.closeAsync(closeTimeout);
                _MPosConnection = null;
            }

            MPosDebug.WriteLine("BCDImplementation closeService : END");
            return (int)(MPosResultCode.MPOS_SUCCESS);
        }

        /// <summary>
        /// Reports the same flag the write methods check.
        /// </summary>
        public bool isOpen()
        {
            return IsOpen;
        }

        /// <summary>
        /// Casts any int without validation and always succeeds. The new mode takes effect at the
        /// next openService, but event filtering and closeService read it immediately.
        /// </summary>
        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("BCDImplementation selectCommandMode : START");

            MPosDebug.WriteLine("BCDImplementation selectCommandMode : commandMode = " + commandMode);
            CommandMode = (MPosCommandMode)commandMode;

            MPosDebug.WriteLine("ScannerImplementation selectCommandMode : END");
            return (int)(MPosResultCode.MPOS_SUCCESS);
        }

        /// <summary>
        /// Changes only the stored settings. An open connection keeps its old interface and address
        /// until closeService and openService are called again.
        /// </summary>
        public int selectInterface(int interfaceType, string address)
        {
            MPosDebug.WriteLine("BCDImplementation selectInterface : START");

            MPosDebug.WriteLine("BCDImplementation selectInterface : interfaceType = " + interfaceType + " address = " + address);
            // Accepts only values defined in MPosInterfaceType. Any other value returns
            // MPOS_FAIL_INVALID_PARAMETER and keeps the previous interface and address; the
            // address itself is stored without checks, even if null.
            if (Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType))
            {
                InterfaceType = (MPosInterfaceType)interfaceType;
                _ConnectionString = address;

                MPosDebug.WriteLine("BCDImplementation selectInterface : _ConnectionString = " + _ConnectionString);
                MPosDebug.WriteLine("BCDImplementation selectInterface : END");
                return (int)(MPosResultCode.MPOS_SUCCESS);
            }
            else
            {
                MPosDebug.WriteLine("BCDImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("BCDImplementation selectInterface : END");
                return (int)(MPosResultCode.MPOS_FAIL_INVALID_PARAMETER);
            }

            
        }

        /// <summary>
        /// Always reports MPOS_FAIL_COMMAND_UNSUPPORTED. With no await, the returned task is
        /// already complete.
        /// </summary>
        public async Task<int> setTransaction(int transactionMode)
        {
            return (int)(MPosResultCode.MPOS_FAIL_COMMAND_UNSUPPORTED);
        }

        /// <summary>
        /// Sends caller bytes unchanged. Null data writes nothing, so nWritten stays 0 and the
        /// result is MPOS_FAIL_WRITE.
        /// </summary>
        public async Task<int> directIO(byte[] data)
        {
            MPosDebug.WriteLine("BCDImplementation directIO : START");

            if (IsOpen == false || _MPosConnection == null)
            {
                MPosDebug.WriteLine("BCDImplementation directIO : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("BCDImplementation directIO : END");

                return (int)(MPosResultCode.MPOS_FAIL_NO_OPEN);
            }

            int nWritten = 0;

            if (data != null)
            {
                MPosDebug.WriteLine("BCDImplementation directIO : data.Length = " + data.Length);

                // Uses false for the third flag, where the display methods pass true; the 3000
                // timeout matches theirs.
                nWritten = await _MPosConnection.writeAsync(DeviceID, data, false, true, 3000);

                MPosDebug.WriteLine("BCDImplementation directIO : written bytes = " + nWritten);
            }

            MPosDebug.WriteLine("BCDImplementation directIO : END");

            // Any positive count counts as success, even if fewer bytes than data.Length were
            // written.
            if (nWritten <= 0)
            {
                return (int)(MPosResultCode.MPOS_FAIL_WRITE);
            }
            else
            {
                return (int)(MPosResultCode.MPOS_SUCCESS);
            }
        }

        public async Task<int> displayString(string data, int codePage, int internationalCharacterSet, int line)
        {
            MPosDebug.WriteLine("BCDImplementation displayString : START", _DebugId);

            if (IsOpen == false || _MPosConnection == null)
            {
                MPosDebug.WriteLine("BCDImplementation displayString : MPOS_FAIL_NO_OPEN", _DebugId);
                MPosDebug.WriteLine("BCDImplementation displayString : END");

                return (int)(MPosResultCode.MPOS_FAIL_NO_OPEN);
            }


            var command = new List<byte>();

            // line is truncated to a byte, so 258 becomes row 2.
            command.AddRange(getMoveCursorPosCmd(1, (byte)line));
            command.AddRange(getInternationalCharSetCmd(internationalCharacterSet));
            // Null only for an empty string. The cursor and charset commands are then sent with no
            // text.
            byte[] textData = getEncodedTextData(data, codePage);
            if (textData != null)
            {
                command.AddRange(textData);
            }

            int nWritten = 0;

            if (command.Count > 0)
            {
                nWritten = await _MPosConnection.writeAsync(DeviceID, command.ToArray(), true, true, 3000);

                MPosDebug.WriteLine("BCDImplementation displayString : written bytes = " + nWritten);
            }

            MPosDebug.WriteLine("BCDImplementation displayString : END");

            // Any positive count is success, even a partial write.
            if (nWritten <= 0)
            {
                return (int)(MPosResultCode.MPOS_FAIL_WRITE);
            }
            else
            {
                return (int)(MPosResultCode.MPOS_SUCCESS);
            }
        }

        /// <summary>
        /// Returns the code-page select command followed by the encoded text, or null for an empty
        /// string. Both parts depend on the same codepage value, so the device table and the byte
        /// encoding are chosen together.
        /// </summary>
        private byte[] getEncodedTextData(string data, int codepage)
        {
            if (data.Length <= 0)
            {
                return null;
            }

            // Makes legacy code pages such as 437 and 1253 available to Encoding.GetEncoding,
            // which .NET Core based runtimes leave out by default. Runs on every call, before any
            // GetEncoding below.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

            // Null when codepage is neither an MPosCodePage member nor in 0 to 100. In that case
            // only the text bytes are returned, with no table select.
            byte[] controlCmd = getCharactersetCmd(codepage);

            byte[] characterData = null;
            // Farsi and Vietnamese pages use MPosCharacterEncoder's own mapping instead of a .NET
            // encoding.
            switch ((MPosCodePage)codepage)
            {
                case MPosCodePage.MPOS_CODEPAGE_FARSI:
                case MPosCodePage.MPOS_CODEPAGE_FARSI_II:
                    characterData = MPosCharacterEncoder.getFarsiEncodingData(data, (MPosCodePage)codepage);
                    break;

                case MPosCodePage.MPOS_CODEPAGE_VISCII:
                case MPosCodePage.MPOS_CODEPAGE_TCVN:
                case MPosCodePage.MPOS_CODEPAGE_TCVN_CAPTIAL:
                    characterData = MPosCharacterEncoder.getVietnamEncodingData(data, (MPosCodePage)codepage);
                    break;

                case MPosCodePage.MPOS_CODEPAGE_CP928:
                    // The device table is selected with 0x26 (see getCharactersetCmd), but the
                    // text is encoded with Windows code page 1253.
                    characterData = Encoding.GetEncoding(1253).GetBytes(data);
                    break;

                case MPosCodePage.MPOS_CODEPAGE_CP864:
                case MPosCodePage.MPOS_CODEPAGE_WPC1256:
                    // For these two pages the caller's text is replaced by a fixed CP437 message,
                    // sent after the table select command.
                    characterData = Encoding.GetEncoding(437).GetBytes("NOT SUPPORTED CODEPAGE");
                    break;

                // Any other value is passed to GetEncoding as a Windows code-page number. A raw
                // device table number (0 to 100) is none, so its text is encoded in the code page
                // that selects the same table, or CP437. An unknown number throws, and
                // displayString does not catch it.
                default:
                    // Numbers above 100 are used directly. For 0 to 100, each member above 100 is
                    // tried in turn, calling getCharactersetCmd on it, and the first whose select
                    // byte equals codepage wins. For example, raw 16 picks the member above 100
                    // that the switch maps to 0x10, if there is one. If none matches,
                    // FirstOrDefault yields 0.
                    int windowsCodePage = codepage > 100 ? codepage : Enum.GetValues(typeof(MPosCodePage)).Cast<int>().FirstOrDefault(m => m > 100 && getCharactersetCmd(m)?[2] == codepage);
                    // 0 falls back to code page 437.
                    characterData = Encoding.GetEncoding(windowsCodePage == 0 ? 437 : windowsCodePage).GetBytes(data);
                    break;
            }

            if (controlCmd != null)
            {
                // The select command goes first so the device switches tables before it receives
                // the text bytes.
                byte[] buffer = new byte[controlCmd.Length + characterData.Length];
                System.Buffer.BlockCopy(controlCmd, 0, buffer, 0, controlCmd.Length);
                System.Buffer.BlockCopy(characterData, 0, buffer, controlCmd.Length, characterData.Length);

                return buffer;
            }
            else
            {
                return characterData;
            }
        }

        /// <summary>
        /// Only WriteableBitmap is converted. A BitmapImage passes the type check below but leaves
        /// Commands null, so the call ends in MPOS_FAIL_WRITE.
        /// </summary>
        public async Task<int> storeImage(object platformImage, int width, int imageNumber)
        {
            MPosDebug.WriteLine("BCDImplementation storeImage : START");

            MPosDebug.WriteLine("BCDImplementation storeImage : width = " + width + ", imageNumber = " + imageNumber);

            if (IsOpen == false || _MPosConnection == null)
            {
                MPosDebug.WriteLine("BCDImplementation storeImage : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("BCDImplementation storeImage : END");

                return (int)(MPosResultCode.MPOS_FAIL_NO_OPEN);
            }

            // Zero is rejected here; other values go on to getPrintImageData(WriteableBitmap).
            if (width == 0)
            {
                MPosDebug.WriteLine("BCDImplementation storeImage : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("BCDImplementation storeImage : END");

                return (int)(MPosResultCode.MPOS_FAIL_INVALID_PARAMETER);
            }

            if (!(platformImage is Windows.UI.Xaml.Media.Imaging.BitmapImage)
                && !(platformImage is Windows.UI.Xaml.Media.Imaging.WriteableBitmap))
            {
                MPosDebug.WriteLine("BCDImplementation storeImage : Type not supported");
                MPosDebug.WriteLine("BCDImplementation storeImage : END");

                return (int)(MPosResultCode.MPOS_FAIL_INVALID_PARAMETER);
            }

            int nWritten = 0;
            byte[] Commands = null;
            try 
            {
                if (platformImage is Windows.UI.Xaml.Media.Imaging.WriteableBitmap)
                {
                    Commands = await getPrintImageData(platformImage as Windows.UI.Xaml.Media.Imaging.WriteableBitmap, width, imageNumber);
                }
                
            }
            catch (Exception ex)
            {
                // Conversion errors are logged and swallowed. Commands stays null and the result
                // is MPOS_FAIL_WRITE.
                MPosDebug.WriteLine("BCDImplementation storeImage : Exception = " + ex.ToString());
            }

            if (Commands != null)
            {
                nWritten = await _MPosConnection.writeAsync(DeviceID, Commands, true, true, 3000);
            }
            
            MPosDebug.WriteLine("BCDImplementation storeImage : written bytes = " + nWritten);

            MPosDebug.WriteLine("BCDImplementation storeImage : END");

            // Succeeds only if the whole command was written, which is stricter than the text
            // methods' positive-count test.
            if (Commands == null || nWritten != Commands.Length)
            {
                return (int)(MPosResultCode.MPOS_FAIL_WRITE);
            }
            else
            {
                return (int)(MPosResultCode.MPOS_SUCCESS);
            }
        }

        /// <summary>
        /// Checks run in this order: open, extension, width. An unsupported extension throws from
        /// outside the try, so it reaches the caller as an exception instead of a result code, even
        /// when width is also 0.
        /// </summary>
        public async Task<int> storeImageFile(string filePath, int width, int imageNumber)
        {
            // Kept as the result when an exception has an HResult other than the two checked
            // below.
            int resultCode = (int)MPosResultCode.MPOS_FAIL_WRITE;

            MPosDebug.WriteLine("BCDImplementation storeImageFile : START");
            MPosDebug.WriteLine("BCDImplementation storeImageFile : filePath = " + filePath + ", width = " + width + ", imageNumber = " + imageNumber);

            if (IsOpen == false || _MPosConnection == null)
            {
                MPosDebug.WriteLine("BCDImplementation storeImageFile : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("BCDImplementation storeImageFile : END");

                return (int)(MPosResultCode.MPOS_FAIL_NO_OPEN);
            }

            MPosDebug.WriteLine("BCDImplementation storeImageFile : filePath = " + filePath);
            MPosDebug.WriteLine("BCDImplementation storeImageFile : width = " + width);

            Guid decoderId;
            // The decoder comes from the extension at the end of the path, so "a.png.bmp" is
            // decoded as BMP.
            var up_filePath = filePath.ToUpper();
            // The match is case-insensitive because the path was upper-cased. JPG and JPEG share a
            // decoder.
            if (up_filePath.EndsWith(".JPG"))
            {
                decoderId = Windows.Graphics.Imaging.BitmapDecoder.JpegDecoderId;
            }
            else if (up_filePath.EndsWith(".JPEG"))
            {
                decoderId = Windows.Graphics.Imaging.BitmapDecoder.JpegDecoderId;
            }
            else if (up_filePath.EndsWith(".GIF"))
            {
                decoderId = Windows.Graphics.Imaging.BitmapDecoder.GifDecoderId;
            }
            else if (up_filePath.EndsWith(".PNG"))
            {
                decoderId = Windows.Graphics.Imaging.BitmapDecoder.PngDecoderId;
            }
            else if (up_filePath.EndsWith(".BMP"))
            {
                decoderId = Windows.Graphics.Imaging.BitmapDecoder.BmpDecoderId;
            }
            else
            {
                MPosDebug.WriteLine("BCDImplementation storeImageFile : MPOS_FAIL_NOT_SUPPORTED_IMAGE_TYPE");
                MPosDebug.WriteLine("BCDImplementation storeImageFile : END");
                // Thrown before the try below, so the catch there does not turn it into a result
                // code.
                throw new Exception("NOT SUPPORTED IMAGE TYPE");
            }

            if (width == 0)
            {
                MPosDebug.WriteLine("BCDImplementation storeImageFile : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("BCDImplementation storeImageFile : END");

                return (int)(MPosResultCode.MPOS_FAIL_INVALID_PARAMETER);
            }

            int nWritten = 0;
            byte[] Commands = null;

            try
            {
                Windows.Storage.StorageFile sf = null;

                // Contains is used, not StartsWith, so any path holding one of these scheme
                // strings is opened as an application URI. All other paths go to
                // GetFileFromPathAsync and need file-system access.
                if (filePath.Contains("ms-appx:///") || filePath.Contains("ms-appdata:///") || filePath.Contains("ms-appx-web:///"))
                {
                    sf = await Windows.Storage.StorageFile.GetFileFromApplicationUriAsync(new Uri(filePath));
                }
                else
                {
                    sf = await Windows.Storage.StorageFile.GetFileFromPathAsync(filePath);
                }

                // The stream is disposed in the finally below, even if decoding or writing throws.
                var fileStream = await sf.OpenAsync(Windows.Storage.FileAccessMode.Read);

                try
                {
                    var decoder = await Windows.Graphics.Imaging.BitmapDecoder.CreateAsync(decoderId, fileStream);
                    // This overload catches its own errors and returns null, which leads to
                    // MPOS_FAIL_WRITE.
                    Commands = await getPrintImageData(decoder, width, imageNumber);

                    if (Commands != null)
                    {
                        nWritten = await _MPosConnection.writeAsync(DeviceID, Commands, true, true, 3000);
                    }
                }
                finally
                {
                    fileStream.Dispose();
                }

                MPosDebug.WriteLine("BCDImplementation storeImageFile : written bytes = " + nWritten);

                // Success requires Commands to be non-null and fully written.
                resultCode = (int)MPosResultCode.MPOS_SUCCESS;
                if (Commands == null || nWritten != Commands.Length)
                {
                    resultCode = (int)MPosResultCode.MPOS_FAIL_WRITE;
                }
            }
            catch (Exception ex)
            {
                // Formats the HResult in hex for the log.
                MPosDebug.WriteLine("BCDImplementation storeImageFile : Exception Code = 0x" + ex.HResult.ToString("X2"));
                MPosDebug.WriteLine("BCDImplementation storeImageFile : Exception = " + ex.ToString());

                MPosDebug.WriteLine("BCDImplementation storeImageFile : END");

                // 0x80070005 is the access-denied HRESULT, reported as MPOS_FAIL_NOT_AUTHORITIY.
                if (ex.HResult == unchecked((int)0x80070005))
                {
                    resultCode = (int)(MPosResultCode.MPOS_FAIL_NOT_AUTHORITIY);
                    MPosDebug.WriteLine("BCDImplementation storeImageFile : UnauthorizedAccessException");
                }
                // 0x80070002 is the file-not-found HRESULT, reported as MPOS_FAIL_FILE_NOT_FOUND.
                if (ex.HResult == unchecked((int)0x80070002))
                {
                    MPosDebug.WriteLine("BCDImplementation storeImageFile : FileNotFoundException");
                    resultCode = (int)(MPosResultCode.MPOS_FAIL_FILE_NOT_FOUND);
                }
            }

            MPosDebug.WriteLine("BCDImplementation storeImageFile : END");

            return resultCode;
        }

        /// <summary>
        /// Shows an image already stored under imageNumber at the given position. For example,
        /// image 1 at (0, 0) sends 1B 49 03 00 00 01.
        /// </summary>
        public async Task<int> displayImage(int imageNumber, int xPos, int yPos)
        {
            MPosDebug.WriteLine("BCDImplementation displayImage : START", _DebugId);

            if (IsOpen == false || _MPosConnection == null)
            {
                MPosDebug.WriteLine("BCDImplementation displayImage : MPOS_FAIL_NO_OPEN", _DebugId);
                MPosDebug.WriteLine("BCDImplementation displayImage : END");

                return (int)(MPosResultCode.MPOS_FAIL_NO_OPEN);
            }

            var command = new List<byte>();

            command.AddRange(getImageDisplayCmd(imageNumber, xPos, yPos));

            int nWritten = 0;

            if (command.Count > 0)
            {
                nWritten = await _MPosConnection.writeAsync(DeviceID, command.ToArray(), true, true, 3000);

                MPosDebug.WriteLine("BCDImplementation displayImage : written bytes = " + nWritten);
            }

            MPosDebug.WriteLine("BCDImplementation displayImage : END");

            // Any positive count is success.
            if (nWritten <= 0)
            {
                return (int)(MPosResultCode.MPOS_FAIL_WRITE);
            }
            else
            {
                return (int)(MPosResultCode.MPOS_SUCCESS);
            }
        }

        /// <summary>
        /// Sends 1B 49 01 followed by the image number truncated to a byte. Image 5 gives 1B 49 01
        /// 05.
        /// </summary>
        public async Task<int> clearImage(int imageNumber)
        {
            MPosDebug.WriteLine("BCDImplementation clearImage : START", _DebugId);

            if (IsOpen == false || _MPosConnection == null)
            {
                MPosDebug.WriteLine("BCDImplementation clearImage : MPOS_FAIL_NO_OPEN", _DebugId);
                MPosDebug.WriteLine("BCDImplementation clearImage : END");

                return (int)(MPosResultCode.MPOS_FAIL_NO_OPEN);
            }

            int nWritten = await _MPosConnection.writeAsync(DeviceID, getClearImageCmd(imageNumber), true, true, 3000);

            MPosDebug.WriteLine("BCDImplementation clearImage : written bytes = " + nWritten);
            MPosDebug.WriteLine("BCDImplementation clearImage : END");

            // Any positive count is success.
            if (nWritten <= 0)
            {
                return (int)(MPosResultCode.MPOS_FAIL_WRITE);
            }
            else
            {
                return (int)(MPosResultCode.MPOS_SUCCESS);
            }
        }

        /// <summary>
        /// Sends 1F 43 and the cursor value truncated to a byte.
        /// </summary>
        public async Task<int> showCursor(int cursor)
        {
            MPosDebug.WriteLine("BCDImplementation showCursor : START", _DebugId);

            if (IsOpen == false || _MPosConnection == null)
            {
                MPosDebug.WriteLine("BCDImplementation showCursor : MPOS_FAIL_NO_OPEN", _DebugId);
                MPosDebug.WriteLine("BCDImplementation showCursor : END");

                return (int)(MPosResultCode.MPOS_FAIL_NO_OPEN);
            }

            int nWritten = await _MPosConnection.writeAsync(DeviceID, getShowCursorCmd(cursor), true, true, 3000);

            MPosDebug.WriteLine("BCDImplementation showCursor : written bytes = " + nWritten);
            MPosDebug.WriteLine("BCDImplementation showCursor : END");

            // Any positive count is success.
            if (nWritten <= 0)
            {
                return (int)(MPosResultCode.MPOS_FAIL_WRITE);
            }
            else
            {
                return (int)(MPosResultCode.MPOS_SUCCESS);
            }
        }

        /// <summary>
        /// Sends the single byte 0x0C.
        /// </summary>
        public async Task<int> clearScreen()
        {
            MPosDebug.WriteLine("BCDImplementation clearScreen : START", _DebugId);

            if (IsOpen == false || _MPosConnection == null)
            {
                MPosDebug.WriteLine("BCDImplementation clearScreen : MPOS_FAIL_NO_OPEN", _DebugId);
                MPosDebug.WriteLine("BCDImplementation clearScreen : END");

                return (int)(MPosResultCode.MPOS_FAIL_NO_OPEN);
            }

            int nWritten = await _MPosConnection.writeAsync(DeviceID, getClearScreenCmd(), true, true, 3000);

            MPosDebug.WriteLine("BCDImplementation clearScreen : written bytes = " + nWritten);
            MPosDebug.WriteLine("BCDImplementation clearScreen : END");

            // Any positive count is success.
            if (nWritten <= 0)
            {
                return (int)(MPosResultCode.MPOS_FAIL_WRITE);
            }
            else
            {
                return (int)(MPosResultCode.MPOS_SUCCESS);
            }
        }

        /// <summary>
        /// Raised by onDataReadEvent with the connection's raw bytes. closeService clears all
        /// subscribers.
        /// </summary>
        public event Action<byte[]> dataEvent;

        /// <summary>
        /// Carries MPOS_SUCCESS on connect or when the device list contains DeviceID, and
        /// MPOS_EXT_STATUS_DISCONNECT otherwise. closeService clears all subscribers.
        /// </summary>
        public event Action<uint> statusUpdateEvent;


        /// <summary>
        /// Declared async void, so openService does not wait for it, and exceptions after its first
        /// await never reach openService. It sends a read-mode command for DeviceID and then
        /// reports MPOS_SUCCESS.
        /// </summary>
        private async void onConnectedEvent()
        {
            MPosDebug.WriteLine("BCDImplementation onConnectedEvent");
            byte[] command = null;
            // In BGATE mode the command comes from MPosBgateCmdBuilder with AUTO_ENABLE. Otherwise
            // it is a fixed five-byte sequence carrying DeviceID.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                command = MPosBgateCmdBuilder.getReadModeCmd((uint)DeviceID, BgateDeviceReadMode.AUTO_ENABLE);
            }
            else
            {
                // For an ID of 255 or more outside BGATE mode, command stays null and is still
                // passed to writeAsync.
                if (DeviceID < 255)
                {
                    command = new byte[] { 0x08, 0x7E, 0x52, (byte)DeviceID, 0x01 };
                }
            }

            // The write result is ignored. The success status below fires whether or not the write
            // went through.
            await _MPosConnection.writeAsync(DeviceID, command, false, false, 3000);

            if (statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("BCDImplementation onConnectedEvent : statusUpdateEvent is null");
            }

            MPosDebug.WriteLine("BCDImplementation onConnectedEvent : fireStatusUpdateEvent");
            statusUpdateEvent?.Invoke((uint)MPosSuccessStatusCode.MPOS_SUCCESS);
        }

        /// <summary>
        /// Only reports the disconnect status. IsOpen and _MPosConnection stay as they are until
        /// closeService.
        /// </summary>
        private void onDisconnectedEvent()
        {
            MPosDebug.WriteLine("BCDImplementation onDisconnectedEvent");

            if (statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("BCDImplementation onDisconnectedEvent : statusUpdateEvent is null");
            }

            MPosDebug.WriteLine("BCDImplementation onDisconnectedEvent : fireStatusUpdateEvent");
            statusUpdateEvent?.Invoke((uint)MPosExternalStatusCode.MPOS_EXT_STATUS_DISCONNECT);
        }

        /// <summary>
        /// Forwards raw bytes to dataEvent. Null data is dropped.
        /// </summary>
        private void onDataReadEvent(int deviceId, byte[] data)
        {
            MPosDebug.WriteLine("BCDImplementation onDataReadEvent : deviceId = " + deviceId + ", DeviceID = " + DeviceID);

            if (data == null)
            {
                return;
            }


            // In BGATE mode, data tagged with another device ID is dropped. In other modes
            // deviceId is ignored.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE && deviceId != DeviceID)
            {
                return;
            }


            if (dataEvent == null)
            {
                MPosDebug.WriteLine("BCDImplementation onDataReadEvent : dataEvent is null");
            }
            
            dataEvent?.Invoke(data);
        }

        /// <summary>
        /// Runs on every list update, so subscribers may get the same status repeatedly. For
        /// example, with DeviceID 3, a list {1, 3} reports MPOS_SUCCESS and {1, 2} reports
        /// MPOS_EXT_STATUS_DISCONNECT. A null list throws inside Any.
        /// </summary>
        private void onDeviceListUpdateEvent(int[] devList)
        {
            if (!devList.Any(x => x == DeviceID))
            {
                statusUpdateEvent?.Invoke((uint)MPosExternalStatusCode.MPOS_EXT_STATUS_DISCONNECT);
            }
            else
            {
                statusUpdateEvent?.Invoke((uint)MPosSuccessStatusCode.MPOS_SUCCESS);
            }
        }

        /// <summary>
        /// posX is the column and posY the row. displayString always passes column 1.
        /// </summary>
        private byte[] getMoveCursorPosCmd(byte posX, byte posY)
        {
            // US $ - Set the cursor position on the customer display
            byte[] cmd = { 0x1F, (byte)'$', posX, posY };

            return cmd;
        }

        /// <summary>
        /// interCharSet is truncated to a byte without a range check.
        /// </summary>
        private byte[] getInternationalCharSetCmd(int interCharSet)
        {
            // ESC R - Select an international charset
            byte[] cmd = { 0x1B, (byte)'R', (byte)interCharSet };

            return cmd;
        }

        private byte[] getClearScreenCmd()
        {
            // FF - Clear the customer display
            byte[] cmd = { 0x0C };

            return cmd;
        }

        /// <summary>
        /// The third byte 0x01 distinguishes this from the display form that getImageDisplayCmd
        /// builds with 0x03.
        /// </summary>
        private byte[] getClearImageCmd(int imageNumber)
        {
            // ESC I - Manage image
            byte[] cmd = { 0x1B, 0x49, 0x01, (byte)imageNumber };

            return cmd;
        }

        private byte[] getShowCursorCmd(int cursor)
        {
            // US C - Turn cursor off/on
            byte[] cmd = { 0x1F, (byte)'C', (byte)cursor };

            return cmd;
        }

        /// <summary>
        /// Returns ESC t (1B 74) plus a table byte, or null when characterset is neither an
        /// MPosCodePage member nor in 0 to 100. Listed members map to fixed table bytes; both Farsi
        /// pages share 0x1B. Anything else goes out through the default, truncated to a byte.
        /// getEncodedTextData relies on these mappings both for the select command and to find a
        /// matching member for raw numbers.
        /// </summary>
        private byte[] getCharactersetCmd(int characterset)
        {
            MPosDebug.WriteLine("BCDImplementation getCharactersetCmd : START", _DebugId);

            MPosDebug.WriteLine("BCDImplementation getCharactersetCmd : characterset = " + characterset, _DebugId);
            bool bExist = Enum.GetValues(typeof(MPosCodePage)).Cast<int>().Any(x => x == characterset);
            // The 0 to 100 range matches the split in getEncodedTextData, where these values count
            // as raw device table numbers.
            if (characterset >= 0 && characterset <= 100)
            {
                bExist = true;
            }

            if (bExist == false)
            {
                MPosDebug.WriteLine("BCDImplementation getCharactersetCmd : END", _DebugId);
                return null;
            }

            byte[] cmd = { 0x1B, 0x74, 0x00 };
            switch ((MPosCodePage)characterset)
            {
                case MPosCodePage.MPOS_CODEPAGE_CP437:
                    cmd[2] = 0;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_KATAKANA:
                    cmd[2] = 1;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_CP850:
                    cmd[2] = 2;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_CP860:
                    cmd[2] = 3;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_CP863:
                    cmd[2] = 4;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_CP865:
                    cmd[2] = 5;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_WPC1252:
                    cmd[2] = 0x10;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_CP866:
                    cmd[2] = 0x11;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_CP852:
                    cmd[2] = 0x12;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_CP858:
                    cmd[2] = 0x13;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_CP862:
                    cmd[2] = 0x15;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_CP864:
                    cmd[2] = 0x16;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_WPC1253:
                    cmd[2] = 0x18;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_WPC1254:
                    cmd[2] = 0x19;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_WPC1257:
                    cmd[2] = 0x1A;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_FARSI:
                case MPosCodePage.MPOS_CODEPAGE_FARSI_II:
                    cmd[2] = 0x1B;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_WPC1251:
                    cmd[2] = 0x1C;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_CP737:
                    cmd[2] = 0x1D;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_CP775:
                    cmd[2] = 0x1E;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_WPC1255:
                    cmd[2] = 0x21;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_CP855:
                    cmd[2] = 0x24;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_CP857:
                    cmd[2] = 0x25;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_CP928:
                    cmd[2] = 0x26;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_WPC1256:
                    cmd[2] = 0x28;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_WPC1258:
                    cmd[2] = 0x29;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_WPC1250:
                    cmd[2] = 0x2F;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_LATIN9:
                    cmd[2] = 0x30;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_TCVN:
                    cmd[2] = 0x31;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_TCVN_CAPTIAL:
                    cmd[2] = 0x32;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_VISCII:
                    cmd[2] = 0x33;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_THAI42:
                    cmd[2] = 0x17;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_THAI14:
                    cmd[2] = 0x1F;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_THAI11:
                    cmd[2] = 0x22;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_THAI18:
                    cmd[2] = 0x23;
                    break;
                case MPosCodePage.MPOS_CODEPAGE_THAI16:
                    cmd[2] = 0x27;
                    break;

                default:
                    cmd[2] = (byte)characterset;
                    break;
            }

            if (cmd != null)
            {
                MPosDebug.WriteLine("BCDImplementation getCharactersetCmd : command[2] = " + cmd[2], _DebugId);
            }

            MPosDebug.WriteLine("BCDImplementation getCharactersetCmd : END", _DebugId);

            return cmd;
        }

        /// <summary>
        /// Tries six encoder and decoder pairs in turn. Each pass saves the bitmap to a temporary
        /// file, decodes and resizes it, and builds the store command. The loop never stops early,
        /// so all six passes run, and the command from the last pass that yielded pixels is
        /// returned. If every pass fails, the result is null.
        /// </summary>
        private async Task<byte[]> getPrintImageData(Windows.UI.Xaml.Media.Imaging.WriteableBitmap wb, int width, int num)
        {
            MPosDebug.WriteLine("BCDImplementation getPrintImageData : START");
            MPosDebug.WriteLine("BCDImplementation getPrintImageData : WriteableBitmap");

            byte[] resizedPixelData = null;
            byte[] printImageCmd = null;
            Windows.Storage.StorageFile tempFile = null;
            Guid imgEncoderId = Windows.Graphics.Imaging.BitmapEncoder.BmpEncoderId;
            Guid imgDecoderId = Windows.Graphics.Imaging.BitmapDecoder.BmpDecoderId;
            uint[] newSize = { 0, 0 };

            if (wb == null)
            {
                MPosDebug.WriteLine("BCDImplementation getPrintImageData : END");
                return null;
            }

            for (int i = 0; i < 6; i++)
            {
                switch (i)
                {
                    case 0:
                        imgEncoderId = Windows.Graphics.Imaging.BitmapEncoder.BmpEncoderId;
                        imgDecoderId = Windows.Graphics.Imaging.BitmapDecoder.BmpDecoderId;
                        break;
                    case 1:
                        imgEncoderId = Windows.Graphics.Imaging.BitmapEncoder.PngEncoderId;
                        imgDecoderId = Windows.Graphics.Imaging.BitmapDecoder.PngDecoderId;
                        break;
                    case 2:
                        imgEncoderId = Windows.Graphics.Imaging.BitmapEncoder.JpegEncoderId;
                        imgDecoderId = Windows.Graphics.Imaging.BitmapDecoder.JpegDecoderId;
                        break;
                    case 3:
                        imgEncoderId = Windows.Graphics.Imaging.BitmapEncoder.GifEncoderId;
                        imgDecoderId = Windows.Graphics.Imaging.BitmapDecoder.GifDecoderId;
                        break;
                    case 4:
                        imgEncoderId = Windows.Graphics.Imaging.BitmapEncoder.TiffEncoderId;
                        imgDecoderId = Windows.Graphics.Imaging.BitmapDecoder.TiffDecoderId;
                        break;
                    case 5:
                        imgEncoderId = Windows.Graphics.Imaging.BitmapEncoder.JpegXREncoderId;
                        imgDecoderId = Windows.Graphics.Imaging.BitmapDecoder.JpegXRDecoderId;
                        break;
                }

                // A null file skips decoding, so the command from an earlier pass, if any, is
                // kept.
                tempFile = await MPosImagePrintCommand.writeableBitmapToStorageFile(wb, imgEncoderId);

                if (tempFile != null)
                {
                    // newSize is passed in and then read as the width and height for getEscICmd.
                    resizedPixelData = await MPosImagePrintCommand.getResizedPixelData(tempFile, imgDecoderId, width, newSize);

                    tempFile = null;
                    // The temporary file is deleted after each pass, before the next format is
                    // tried.
                    await MPosImagePrintCommand.deleteTempImageFile();
                }

                if (resizedPixelData != null)
                {
                    // Uses the same fixed arguments as the decoder overload, so both image paths
                    // produce commands the same way.
                    printImageCmd = MPosImagePrintCommand.getEscICmd(resizedPixelData, newSize[0], newSize[1], num, 50, 0, false, 0x80);
                }

                // Cleared so a later pass that fails to decode cannot rebuild a command from this
                // pass's pixels.
                resizedPixelData = null;
            }

            MPosDebug.WriteLine("BCDImplementation getPrintImageData : END");
            return printImageCmd;
        }

        /// <summary>
        /// Scales the decoded image to the requested width, or keeps its original size for
        /// MPOS_IMAGE_WIDTH_ORIGIN_SIZE. It reads Bgra8 pixels and builds the store command for
        /// imageNumber. Any exception gives null.
        /// </summary>
        private async Task<byte[]> getPrintImageData(Windows.Graphics.Imaging.BitmapDecoder decoder, int width, int imageNumber)
        {
            MPosDebug.WriteLine("BCDImplementation getPrintImageData : START");

            byte[] printImageCmd = null;


            try
            {
                uint newWidth = 0, newHeight = 0;

                if (width == (int)MPosImageWidth.MPOS_IMAGE_WIDTH_ORIGIN_SIZE)
                {
                    newWidth = decoder.PixelWidth;
                    newHeight = decoder.PixelHeight;
                }
                else
                {
                    newWidth = (uint)width;
                    // Keeps the aspect ratio with integer division. For example, 640 by 480 at
                    // width 200 gives 480 * 200 / 640 = 150. The product is computed in uint
                    // before dividing.
                    newHeight = ((decoder.PixelHeight * newWidth) / decoder.PixelWidth);
                }


                var transform = new Windows.Graphics.Imaging.BitmapTransform()
                {
                    ScaledWidth = newWidth,
                    ScaledHeight = newHeight,
                };

                // Pixels come as Bgra8 with straight alpha. EXIF orientation is ignored and no
                // color management is applied, so the raw stored orientation is what the device
                // gets.
                var pixelData = await decoder.GetPixelDataAsync(
                    Windows.Graphics.Imaging.BitmapPixelFormat.Bgra8,
                    Windows.Graphics.Imaging.BitmapAlphaMode.Straight,
                    transform,
                    Windows.Graphics.Imaging.ExifOrientationMode.IgnoreExifOrientation,
                    Windows.Graphics.Imaging.ColorManagementMode.DoNotColorManage
                );


                byte[] resizedPixelData = pixelData.DetachPixelData();

                printImageCmd = MPosImagePrintCommand.getEscICmd(resizedPixelData, newWidth, newHeight, imageNumber, 50, 0, false, 0x80);

            }
            catch (Exception ex)
            {
                // Decode and conversion errors are logged and return null, which storeImageFile
                // reports as MPOS_FAIL_WRITE.
                MPosDebug.WriteLine("BCDImplementation getPrintImageData : ex = " + ex.Message);
            }

            MPosDebug.WriteLine("BCDImplementation getPrintImageData : END");
            return printImageCmd;
        }

        /// <summary>
        /// Builds 1B 49 03 followed by x, y and the image number, each truncated to a byte. For
        /// example, image 2 at (10, 0) gives 1B 49 03 0A 00 02.
        /// </summary>
        private byte[] getImageDisplayCmd(int nImageNumber, int posX, int posY)
        {
            byte[] cmd = new byte[]
            {
            (byte)'\x1b', (byte)'I', (byte)'\x03',
            (byte)posX, (byte)posY, (byte)nImageNumber
            };

            return cmd;
        }
    }
}
#pragma warning restore 1591
