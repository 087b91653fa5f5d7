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
        /// <param name="deviceId">device id</param>
        /// <param name="timeout">timeout</param>
        /// <returns>0 : success, 1006 : MPOS_FAIL_PORT_OPEN</returns>
        public async Task<int> openService(UInt32 deviceId, UInt32 timeout)
        {
            int returnValue;

            MPosDebug.WriteLine("LabelPrinterImplementation openService : START");
            MPosDebug.WriteLine("LabelPrinterImplementation openService : ConnectionString = " + this._ConnectionString);
            MPosDebug.WriteLine("LabelPrinterImplementation openService : CommandMode = " + this.CommandMode.ToString());
            if (IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation openService : END");
                return MPosError.MPOS_ALREADY_OPEN;
            }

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

                this._MPosConnection.addDataReadEvent(this.onDataReadEvent);
                this._MPosConnection.addDisconnectedEvent(this.onDisconnectedEvent);
                this._MPosConnection.addConnectedEvent(this.onConnectedEvent);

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
            // exception was thrown. The handlers are detached and the connection is closed with a
            // fixed timeout and dropped so a later openService starts from a fresh Build.
            if (this.IsOpen == false)
            {
                this._MPosConnection.removeDataReadEvent(this.onDataReadEvent);
                this._MPosConnection.removeDisconnectedEvent(this.onDisconnectedEvent);
                this._MPosConnection.removeConnectedEvent(this.onConnectedEvent);
                await this._MPosConnection.closeAsync(3);
                this._MPosConnection = null;

                returnValue = MPosApiErrorCodeProvider.MPOS_FAIL_PORT_OPEN;
            }
            else
            {
                returnValue = MPosApiErrorCodeProvider.MPOS_SUCCESS;
            }

            // Only a successful open in hub mode registers the device ID with the connection
            // builder; closeService removes it again in hub mode, so the two must stay paired.
            if ((this.CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE) && (returnValue == MPosApiErrorCodeProvider.MPOS_SUCCESS))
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
            // used.
            if (IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation openService : END");
                return MPosError.MPOS_ALREADY_OPEN;
            }

            return await this.openService(deviceId, timeout);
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
            if (this.CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                MPosConnectionBuilderImplementation.RemoveDevice(this.DeviceID);
            }

            this.IsOpen = false;

            // Both handlers are cleared before the connection is closed so that data or status
            // arriving during the close is not raised to the caller.
            this.statusUpdateEventTokens = null;

            this.DataEventTokens = null;

            this._DeviceDataProcessor.clearDataStream();

            if (this._MPosConnection != null)
            {
                // The handlers are removed with new delegate instances; this works because
                // delegate equality compares target and method, so these match the ones added in
                // openService.
                this._MPosConnection.removeDataReadEvent(this.onDataReadEvent);
                this._MPosConnection.removeDisconnectedEvent(this.onDisconnectedEvent);
                this._MPosConnection.removeConnectedEvent(this.onConnectedEvent);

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

                // addBgtHeader is true on this path; the read-mode command below is written
                // without a header.
                writtenBytes = await this._MPosConnection.writeAsync(this.DeviceID, data, storeData:true, addBgtHeader:true);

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

            // In hub mode the read-mode command comes from the command builder. Otherwise a fixed
            // five-byte command carries the device ID in one byte, which is why IDs of 255 and
            // above get no command.
            if (this.CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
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

            // setBasicMode stays null when the device ID is 255 or more outside hub mode, and it
            // is still passed to writeAsync.
            await this._MPosConnection.writeAsync(this.DeviceID, setBasicMode, storeData:false, addBgtHeader: false);

        }

        #endregion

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
