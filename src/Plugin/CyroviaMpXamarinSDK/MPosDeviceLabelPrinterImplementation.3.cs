using System;
using System.Text;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;

using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    /// <summary>
    /// This is Implementation class definition for MPosController's Label printer
    /// </summary>
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        #region Service control (override)

        /// <summary>
        /// This function is to open the service.
        /// </summary>
        /// <param name="timeout">timeout</param>
        /// <param name="deviceId">device id</param>
        /// <returns>0 : success, 1006 : MPOS_FAIL_PORT_OPEN</returns>
        public async Task<int> openService(UInt32 timeout, UInt32 deviceId)
        {
            int returnValue;

            MPosDebug.WriteLine("LabelPrinterImplementation openService : START");
            MPosDebug.WriteLine("LabelPrinterImplementation openService : ConnectionString = " + this._ConnectionString);
            MPosDebug.WriteLine("LabelPrinterImplementation openService : CommandMode = " + this.CommandMode.ToString());

            // A null connection from the builder is the only failure that returns before events
            // are wired; every later failure falls through to the shared close-and-reset path
            // below.
            this._MPosConnection = MPosConnectionBuilderImplementation.Build(this.InterfaceType, this._ConnectionString, (int)this.CommandMode);
            if (this._MPosConnection == null)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation openService : MPosConnectionBuilder.Current.Build failed.");
                MPosDebug.WriteLine("LabelPrinterImplementation openService : END");
                return MPosApiErrorCodeProvider.MPOS_FAIL_PORT_OPEN;
            }

            try
            {
                this._DeviceDataProcessor.initDataStream();

                this._MPosConnection.addDataReadEvent(new Action<int, byte[]>(this.onDataReadEvent));
                this._MPosConnection.addDisconnectedEvent(new Action(this.onDisconnectedEvent));
                this._MPosConnection.addConnectedEvent(new Action(this.onConnectedEvent));

                if (await this._MPosConnection.openAsync(this.DeviceType, timeout) == true)
                {
                    this.IsOpen = true;
                    this.DeviceID = (int)deviceId;

                    // Called directly so the read-mode command is sent before getModelName; the
                    // reply to the model query is read through the data stream set up above.
                    onConnectedEvent();
                    // Checked again because onConnectedEvent is async void and runs without being
                    // awaited, so an exception in the ordering above can change the state before
                    // this point.
                    if (this.IsOpen == true)
                    {
                        // The model name is cleared first so a name left over from a previous open
                        // cannot pass the model check below.
                        this._ModelName = "";
                        if (await this.getModelName(null) == MPosApiErrorCodeProvider.MPOS_SUCCESS)
                        {
                            MPosDebug.WriteLine("LabelPrinterImplementation openService : _ModelName = " + this._ModelName);

                            // A substring match on the reported model name decides support: any
                            // name containing one of these prefixes is accepted, anything else
                            // closes the port. If getModelName does not return success, this check
                            // is skipped and IsOpen stays true from the successful openAsync.
                            if (this._ModelName.Contains("SLP") ||
                                this._ModelName.Contains("SRP") ||
                                this._ModelName.Contains("SPP") ||
                                this._ModelName.Contains("XL5-") ||
                                this._ModelName.Contains("XT5-") ||
                                this._ModelName.Contains("XD3-") ||
                                this._ModelName.Contains("XD5-") ||
                                this._ModelName.Contains("XQ-") ||
                                this._ModelName.Contains("XM7-") ||
                                this._ModelName.Contains("XT3-") ||
                                this._ModelName.Contains("XT6-") ||
                                this._ModelName.Contains("BD5-") ||
                                this._ModelName.Contains("BT3-") ||
                                this._ModelName.Contains("BT5-") ||
                                this._ModelName.Contains("XM5-"))
                            {
                                this.IsOpen = true;
                            }
                            else
                            {
                                this.IsOpen = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation openService : ex.Message = " + ex.Message);
                this.IsOpen = false;
            }

            // IsOpen is false here if openAsync failed, the model check rejected the device, or an
            // exception was thrown. The connection is closed with a fixed timeout and dropped so a
            // later openService starts from a fresh Build.
            if (this.IsOpen == false)
            {
                await this._MPosConnection.closeAsync(3);
                this._MPosConnection = null;

                returnValue = MPosApiErrorCodeProvider.MPOS_FAIL_PORT_OPEN;
            }
            else
            {
                returnValue = MPosApiErrorCodeProvider.MPOS_SUCCESS;
            }

            // Only a successful open in SPP mode registers the device ID with the connection
            // builder; closeService removes it again for SPP mode, so the two must stay paired.
            if ((this.CommandMode == MPosCommandMode.SPP) && (returnValue == MPosApiErrorCodeProvider.MPOS_SUCCESS))
            {
                MPosConnectionBuilderImplementation.AddDevice(this.DeviceID);
            }

            MPosDebug.WriteLine("LabelPrinterImplementation openService : END");

            return returnValue;
        }

        /// <summary>
        /// This function is to open the service with model name.
        /// </summary>
        /// <param name="modelName">model name</param>
        /// <param name="deviceId">device id</param>
        /// <param name="timeout">timeout</param>
        /// <returns>0 : success, other : error</returns>
        public async Task<int> openService(String modelName, UInt32 deviceId, UInt32 timeout)
        {
            // When already open, this returns 1 and does not reopen. The modelName argument is not
            // used; the device ID already stored on the instance is passed on, not the deviceId
            // argument.
            if (IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation openService : END");
                return 1;
            }

            return await this.openService((uint)this.DeviceID, timeout);
        }

        /// <summary>
        /// This function is to close the service.
        /// </summary>
        /// <param name="closeTimeout">force close timeout</param>
        /// <returns>0 : success, other : error</returns>
        public async Task<int> closeService(UInt32 closeTimeout)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation closeService : START");

            // The device ID is removed before the connection is torn down, and whether or not the
            // connection is still present, so a failed or partial open never leaves a stale
            // registration.
            if (this.CommandMode == MPosCommandMode.SPP)
            {
                MPosConnectionBuilderImplementation.RemoveDevice(this.DeviceID);
            }

            this.IsOpen = false;

            // Both handlers are cleared before the connection is closed so that data or status
            // arriving during the close is not raised to the caller.
            this.statusUpdateEvent = null;

            this.dataEvent = null;

            this._DeviceDataProcessor.clearDataStream();

            if (this._MPosConnection != null)
            {
                // The handlers are removed with new delegate instances; this works because
                // delegate equality compares target and method, so these match the ones added in
                // openService.
                this._MPosConnection.removeDataReadEvent(new Action<int, byte[]>(this.onDataReadEvent));
                this._MPosConnection.removeDisconnectedEvent(new Action(this.onDisconnectedEvent));
                this._MPosConnection.removeConnectedEvent(new Action(this.onConnectedEvent));

                await this._MPosConnection.closeAsync(closeTimeout);

                this._MPosConnection = null;
            }

            MPosDebug.WriteLine("LabelPrinterImplementation closeService : END");

            return MPosApiErrorCodeProvider.MPOS_SUCCESS;
        }

        #endregion

        #region IO control (override)

        /// <summary>
        /// This function is to print data directly.
        /// </summary>
        /// <param name="data">data</param>
        /// <returns>0 : success, 1000 : MPOS_FAIL_WRITE, 1002 : MPOS_FAIL_NO_OPEN</returns>
        public async Task<int> directIO(Byte[] data)
        {
            int writtenBytes;
            int returnValue;

            MPosDebug.WriteLine("LabelPrinterImplementation directIO : START");

            // Checks both flags because IsOpen can be false with a live connection during open,
            // and the connection can be null after a failed open.
            if ((this.IsOpen == false) || (this._MPosConnection == null))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation directIO : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation directIO : END");

                return MPosApiErrorCodeProvider.MPOS_FAIL_NO_OPEN;
            }

            writtenBytes = 0;

            if (data != null)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation directIO : data.Length = " + data.Length.ToString());

                // isDuplicated is true only on this path; the RFID command methods below write
                // with it false.
                writtenBytes = await this._MPosConnection.writeAsync(this.DeviceID, data, isUnicode:true, isDuplicated:true);

                MPosDebug.WriteLine("LabelPrinterImplementation directIO : written bytes = " + writtenBytes.ToString());

                // Only data containing one of these command markers is treated as expecting a
                // reply. The reply is read from the data stream for up to 1500 and passed to
                // RaiseDataEvent; other data is written without waiting for a reply.
                if ((MPosByteArrayHelper.searchBytePattern(Encoding.ASCII.GetBytes("^cp"), data).Count > 0) ||
                    (MPosByteArrayHelper.searchBytePattern(Encoding.ASCII.GetBytes("^cu"), data).Count > 0) ||
                    (MPosByteArrayHelper.searchBytePattern(Encoding.ASCII.GetBytes("^PI"), data).Count > 0))
                {
                    // This wait happens after writtenBytes is set, so a reply timeout does not
                    // change the return value; only the byte count decides it.
                    await this._DeviceDataProcessor.getDataFromMemoryStream(0, this.RaiseDataEvent, 1500);
                }
            }

            MPosDebug.WriteLine("LabelPrinterImplementation directIO : END");

            // A null data array writes nothing, so it is reported as a write failure, not as
            // success.
            if (writtenBytes <= 0)
            {
                returnValue = MPosApiErrorCodeProvider.MPOS_FAIL_WRITE;
            }
            else
            {
                returnValue = MPosApiErrorCodeProvider.MPOS_SUCCESS;
            }

            return returnValue;
        }

        /// <summary>
        /// This function is to print a bytes array directly.
        /// </summary>
        /// <param name="data">data</param>
        /// <returns>0 : success, other : error code. please refer to the RECEPTMETA SDK's manual.</returns>
        public async Task<int> printRawData(Byte[] data)
        {
            int returnValue;

            MPosDebug.WriteLine("LabelPrinterImplementation printRawData : START");

            returnValue = await this.directIO(data);

            MPosDebug.WriteLine("LabelPrinterImplementation printRawData : END");

            return returnValue;
        }

        /// <summary>
        /// This function is to handling "onConnectedEvent" event.
        /// </summary>
        /// <returns>none</returns>
        public async void onConnectedEvent()
        {
            byte[] setBasicMode;

            MPosDebug.WriteLine("LabelPrinterImplementation onConnectedEvent");

            setBasicMode = null;

            // In SPP mode the read-mode command comes from the command builder. Otherwise a fixed
            // five-byte command carries the device ID in one byte, which is why IDs of 255 and
            // above get no command.
            if (this.CommandMode == MPosCommandMode.SPP)
            {
                setBasicMode = MPosBgateCmdBuilder.getReadModeCmd((uint)this.DeviceID, BgateDeviceReadMode.AUTO_ENABLE);
            }
            else
            {
                if (this.DeviceID < 255)
                {
                    setBasicMode = new byte[] { 0x08, 0x7E, 0x52, (byte)this.DeviceID, 0x01 };
                }
            }

            // setBasicMode stays null when the device ID is 255 or more outside SPP mode, and it
            // is still passed to writeAsync.
            await this._MPosConnection.writeAsync(this.DeviceID, setBasicMode, isUnicode:false, isDuplicated: false);

        }

        #endregion

        /// <summary>
        /// This function is to set the position for RFID labels.
        /// </summary>
        /// <param name="transPosition">position for moving</param>
        /// <returns>0 : success, 1000 : MPOS_FAIL_WRITE, 1003 : MPOS_FAIL_OUT_OF_PARAM</returns>
        public async Task<int> setRFIDPosition(int transPosition)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPosition : START");

            int returnValue = MPosApiErrorCodeProvider.MPOS_SUCCESS;
            string sendStr;
            byte[] sendByte = null;

            if (transPosition < 0)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPosition : MPOS_FAIL_OUT_OF_PARAM");
                MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPosition : END");

                return MPosApiErrorCodeProvider.MPOS_FAIL_OUT_OF_PARAM;
            }

            // _WrittenBytes is a shared field reset before every RFID command, so a count left by
            // an earlier call is not read as this call's result. If conversion returns null,
            // nothing is sent and the call reports MPOS_FAIL_WRITE.
            this._WrittenBytes = 0;

            // Example: a position of 12 gives the command "^RS 12". Negative positions are
            // rejected above; there is no upper bound here.
            sendStr = "^RS " + transPosition.ToString();
            sendByte = BgateDataConversion.bgateStringToHexByteArray(sendStr);

            if (sendByte != null)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPosition : sendByte.Length = " + sendByte.Length.ToString());

                // Unlike directIO, this path does not check IsOpen or whether _MPosConnection is
                // null before writing. The same holds for writeRFID, setRFIDPassword and
                // setEPCDataStructure.
                this._WrittenBytes = await this._MPosConnection.writeAsync(this.DeviceID, sendByte, isUnicode: true, isDuplicated: false);

                MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPosition : written bytes = " + this._WrittenBytes.ToString());
            }

            if (this._WrittenBytes <= 0)
            {
                returnValue = MPosApiErrorCodeProvider.MPOS_FAIL_WRITE;
            }

            MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPosition : END");

            return returnValue;
        }

        /// <summary>
        /// This function is to calibrate the RFID position.
        /// </summary>
        /// <returns>0 : success, other : error code. please refer to the RECEPTMETA SDK's manual.</returns>
        public async Task<int> calibrateRFID()
        {
            MPosDebug.WriteLine("LabelPrinterImplementation callbrateRFID : START");

            int returnValue;

            // Sent as UTF-8 text with a CRLF through printRawData rather than by converting a
            // command string, so it gets directIO's open check and write-count result.
            returnValue = await this.printRawData(Encoding.UTF8.GetBytes("^RC\r\n"));

            MPosDebug.WriteLine("LabelPrinterImplementation callbrateRFID : END");

            return returnValue;
        }

        /// <summary>
        /// This function is to write to the RFID tag memory.
        /// </summary>
        /// <param name="dataType">kill password: 0, access password: 1, EPC: 2, user data: 3, TID : 4</param>
        /// <param name="startingBlockNumber">starting block number</param>
        /// <param name="dataLength">data length</param>
        /// <param name="data">string to write</param>
        /// <returns>0 : success, 1000 : MPOS_FAIL_WRITE, 1003 : MPOS_FAIL_OUT_OF_PARAM</returns>
        public async Task<int> writeRFID(int dataType, int startingBlockNumber, int dataLength, String data)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation writeRFID : START");

            int returnValue = MPosApiErrorCodeProvider.MPOS_SUCCESS;
            String sendStr = "";
            byte[] sendByte = null;

            // Only the numeric fields are range-checked, and only against negatives.
            if ((dataType < 0) ||
                (startingBlockNumber < 0) ||
                (dataLength < 0))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation writeRFID : MPOS_FAIL_OUT_OF_PARAM");
                MPosDebug.WriteLine("LabelPrinterImplementation writeRFID : END");

                return MPosApiErrorCodeProvider.MPOS_FAIL_OUT_OF_PARAM;
            }

            this._WrittenBytes = 0;

            // Example: dataType 2, block 0, length 6 and data "ABC" give "^RW 2,0,6,ABC". The data
            // string is appended as given; a null data string becomes an empty field.
            sendStr = "^RW " + dataType.ToString() + "," + startingBlockNumber.ToString() + "," + dataLength.ToString() + "," + data;
            sendByte = BgateDataConversion.bgateStringToHexByteArray(sendStr);

            if (sendByte != null)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation writeRFID : sendByte.Length = " + sendByte.Length.ToString());

                this._WrittenBytes = await this._MPosConnection.writeAsync(this.DeviceID, sendByte, isUnicode: true, isDuplicated: false);

                MPosDebug.WriteLine("LabelPrinterImplementation writeRFID : written bytes = " + this._WrittenBytes.ToString());
            }

            if (this._WrittenBytes <= 0)
            {
                returnValue = MPosApiErrorCodeProvider.MPOS_FAIL_WRITE;
            }

            MPosDebug.WriteLine("LabelPrinterImplementation writeRFID : END");

            return returnValue;
        }

        /// <summary>
        /// This function is to set RFID tag password.
        /// </summary>
        /// <param name="oldAccessPwd">old access password</param>
        /// <param name="oldKillPwd">old kill password</param>
        /// <param name="newAccessPwd">new access password</param>
        /// <param name="newKillPwd">new kill password</param>
        /// <returns>0 : success, 1000 : MPOS_FAIL_WRITE, 1003 : MPOS_FAIL_OUT_OF_PARAM</returns>
        public async Task<int> setRFIDPassword(String oldAccessPwd, String oldKillPwd, String newAccessPwd, String newKillPwd)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPassword : START");

            int returnValue = MPosApiErrorCodeProvider.MPOS_SUCCESS;
            String sendStr;
            byte[] sendByte = null;

            if ((oldAccessPwd == null) ||
                (oldKillPwd == null) ||
                (newAccessPwd == null) ||
                (newKillPwd == null))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPassword : MPOS_FAIL_OUT_OF_PARAM");
                MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPassword : END");

                return MPosApiErrorCodeProvider.MPOS_FAIL_OUT_OF_PARAM;
            }

            this._WrittenBytes = 0;

            // All four passwords are required. Each is inserted as given and separated by commas,
            // so a comma inside a password value changes how the command's fields split.
            sendStr = "^RK " + oldAccessPwd + "," + oldKillPwd + "," + newAccessPwd + "," + newKillPwd;
            sendByte = BgateDataConversion.bgateStringToHexByteArray(sendStr);

            if (sendByte != null)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPassword : sendByte.Length = " + sendByte.Length.ToString());

                this._WrittenBytes = await this._MPosConnection.writeAsync(this.DeviceID, sendByte, isUnicode: true, isDuplicated: false);

                MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPassword : written bytes = " + this._WrittenBytes.ToString());
            }

            if (this._WrittenBytes <= 0)
            {
                returnValue = MPosApiErrorCodeProvider.MPOS_FAIL_WRITE;
            }

            MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPassword : END");

            return returnValue;
        }

        /// <summary>
        /// This function is to lock RFID tag.
        /// </summary>
        /// <returns>0 : success, 1000 : MPOS_FAIL_WRITE, 1002 : MPOS_FAIL_NO_OPEN</returns>
        public async Task<int> lockRFID()
        {
            int returnValue;

            MPosDebug.WriteLine("LabelPrinterImplementation lockRFID : START");

            // Goes through directIO, so unlike the other RFID commands it checks that the device
            // is open and returns MPOS_FAIL_NO_OPEN when it is not.
            returnValue = await this.printRawData(Encoding.UTF8.GetBytes("^RL\r\n"));

            MPosDebug.WriteLine("LabelPrinterImplementation lockRFID : END");

            return returnValue;
        }

        /// <summary>
        /// This function is to set RFID EPC data structure.
        /// </summary>
        /// <param name="totalSize">total data size in bytes</param>
        /// <param name="fieldSizes">sizes of each field</param>
        /// <returns>0 : success, 1000 : MPOS_FAIL_WRITE, 1003 : MPOS_FAIL_OUT_OF_PARAM</returns>
        public async Task<int> setEPCDataStructure(int totalSize, String fieldSizes)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setEPCDataStructure : START");

            int returnValue = MPosApiErrorCodeProvider.MPOS_SUCCESS;
            String sendStr;
            byte[] sendByte = null;

            // fieldSizes must be at least six characters; its contents are not validated further.
            if ((totalSize < 0) ||
                (fieldSizes == null) ||
                (fieldSizes.Length < 6))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setEPCDataStructure : MPOS_FAIL_OUT_OF_PARAM");
                MPosDebug.WriteLine("LabelPrinterImplementation setEPCDataStructure : END");

                return MPosApiErrorCodeProvider.MPOS_FAIL_OUT_OF_PARAM;
            }

            this._WrittenBytes = 0;

            // This command uses the same "^RL" prefix as lockRFID. The two differ only in the size
            // and field arguments that follow it here.
            sendStr = "^RL " + totalSize.ToString() + "," + fieldSizes;
            sendByte = BgateDataConversion.bgateStringToHexByteArray(sendStr);

            if (sendByte != null)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setEPCDataStructure : sendByte.Length = " + sendByte.Length.ToString());

                this._WrittenBytes = await this._MPosConnection.writeAsync(this.DeviceID, sendByte, isUnicode: true, isDuplicated: false);

                MPosDebug.WriteLine("LabelPrinterImplementation setEPCDataStructure : written bytes = " + this._WrittenBytes.ToString());
            }

            if (this._WrittenBytes <= 0)
            {
                returnValue = MPosApiErrorCodeProvider.MPOS_FAIL_WRITE;
            }

            MPosDebug.WriteLine("LabelPrinterImplementation setEPCDataStructure : END");

            return returnValue;
        }

        /// <summary>
        /// This function is to set PDF license key.
        /// </summary>
        /// <param name="key">license key</param>
        /// <returns>0 : success</returns>
        public async Task<int> setPDFLicenseKey(String key)
        {
            // Accepts any key and always returns success without sending anything to the device.
            MPosDebug.WriteLine("LabelPrinterImplementation setPDFLicenseKey : START");

            MPosDebug.WriteLine("LabelPrinterImplementation setPDFLicenseKey : END");

            return MPosApiErrorCodeProvider.MPOS_SUCCESS;
        }

        /// <summary>
        /// This function is to draw a PDF label.
        /// </summary>
        /// <param name="filePath">file path</param>
        /// <param name="xPos">x position</param>
        /// <param name="yPos">y position</param>
        /// <param name="width">width</param>
        /// <param name="pageNumber">page number</param>
        /// <param name="threshold">threshold</param>
        /// <param name="ditheringType">dithering type</param>
        /// <param name="compressType">compress type</param>
        /// <returns>0 : success, other : error code. please refer to the RECEPTMETA SDK's manual.</returns>
        public async Task<int> drawPDFFile(string filePath, int xPos, int yPos, int width, int pageNumber, int threshold, int ditheringType, int compressType)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawPDFFile : START");

            int returnValue = MPosApiErrorCodeProvider.MPOS_SUCCESS;

            // Always reports MPOS_FAIL_UNSUPPORTED; none of the arguments are read.
            returnValue = MPosApiErrorCodeProvider.MPOS_FAIL_UNSUPPORTED;

            MPosDebug.WriteLine("LabelPrinterImplementation drawPDFFile : END");

            return returnValue;
        }

        /// <summary>
        /// Raises the data event to every handler registered in the WinRT token table. The table is
        /// created if it does not yet exist, and the null-conditional skips the call when no
        /// handler is registered.
        /// </summary>
        private void RaiseDataEvent(Byte[] dataArray)
        {
            EventRegistrationTokenTable<Action<byte[]>>.GetOrCreateEventRegistrationTokenTable(ref this.DataEventTokens).InvocationList?.Invoke(dataArray);
        }
    }
}
