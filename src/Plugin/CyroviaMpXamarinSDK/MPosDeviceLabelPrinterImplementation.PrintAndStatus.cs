/*
 * Drives a label printer over a shared connection by sending short ASCII commands and, where a
 * reply is expected, reading it back through the device data processor. printBuffer sends a
 * copy-count command, and checkPrinterStatus turns a two-byte reply into a flag mask that it also
 * raises to status subscribers. getModelName and getFirmwareVersion cache each device reply in a
 * field, so later calls return the stored text without any device traffic. setTransaction keeps a
 * transaction flag on both this object and the connection, clearing the connection's stored buffer
 * when the mode is left. Each method returns MPOS_FAIL_NO_OPEN unless the device is already open.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        /// <summary>
        /// Sends "P" followed by the copy count and CR LF as plain ASCII; success means only that
        /// the connection reported writing at least one byte, not that printing finished.
        /// </summary>
        public async Task<int> printBuffer(int numberOfCopies = 1)
        {
            int ret;

            MPosDebug.WriteLine("LabelPrinterImplementation printBuffer : START");
            MPosDebug.WriteLine("LabelPrinterImplementation printBuffer : numberOfCopies = " + numberOfCopies);

            // Only IsOpen is checked here, so _MPosConnection is dereferenced below without its
            // own null test.
            if (! this.IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation printBuffer : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation printBuffer : END");

                return (int)ReturnCode.MPOS_FAIL_NO_OPEN;
            }

            // Clamps the count into 1..65535: 0 or -3 become 1 and send "P1", and 70000 becomes
            // 65535 and sends "P65535".
            if (numberOfCopies < 1) numberOfCopies = 1;
            if (numberOfCopies > 65535) numberOfCopies = 65535;

            String strPrinter = "P" + numberOfCopies;

            int writtenDataSize = await this._MPosConnection.writeAsync(this.DeviceID,
                Encoding.ASCII.GetBytes(strPrinter + "\r\n"), true, true);

            MPosDebug.WriteLine("PrinterImplementation printBuffer : written bytes = " + writtenDataSize);
            MPosDebug.WriteLine("PrinterImplementation printBuffer : END");

            // A written size of zero or below maps to MPOS_FAIL, and any positive size maps to
            // MPOS_SUCCESS.
            if (writtenDataSize <= 0)
            {
                ret = (int)ReturnCode.MPOS_FAIL;
            }
            else
            {
                ret = (int)ReturnCode.MPOS_SUCCESS;
            }

            return ret;
        }

        /// <summary>
        /// <para lang="en">Get printer status</para>
        /// <para lang="ja">プリンター状態取得</para>
        /// </summary>
        /// <returns>
        /// <para lang="en">error code</para>
        /// <para lang="ja">エラーコード</para>
        /// </returns>
        /// <remarks>
        /// <para lang="en">
        /// When 1002 error code, please connect before execution.
        /// </para>
        /// <para lang="ja">
        /// 戻り値が1002の場合は、接続してから実行してください。
        /// </para>
        /// </remarks>
        public async Task<uint> checkPrinterStatus()
        {
            uint ret;
            byte[] readData;

            MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : START");

            // Both the open state and the connection are checked, so a closed device returns
            // MPOS_FAIL_NO_OPEN before anything is written.
            if ((!this.IsOpen) || (this._MPosConnection == null))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : END");

                return (uint)ReturnCode.MPOS_FAIL_NO_OPEN;
            }

            byte[] writeCommandData = Encoding.ASCII.GetBytes("^cp\r\n");

            // In hub mode the request is preceded by a read-mode command that turns on
            // automatic reads and is wrapped in a device header; otherwise the raw ASCII text is
            // sent as is.
            if (this.CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                byte[] readModeCommandData = MPosBgateCmdBuilder.getReadModeCmd((uint)this.DeviceID, BgateDeviceReadMode.AUTO_ENABLE);
                byte[] addMPosHeaderCommandData = MPosBgateCmdBuilder.addMPosHeaderData((uint)this.DeviceID, writeCommandData);
                writeCommandData = MPosByteArrayHelper.concat(new byte[][] { readModeCommandData, addMPosHeaderCommandData });
            }

            // The write result is ignored, so a failed send is detected only by the read below
            // returning nothing.
            await this._MPosConnection.writeAsync(this.DeviceID, writeCommandData, false);

            // Waits for two status bytes for up to 1500 ms; a null result means no usable reply
            // arrived in time.
            readData = await this._DeviceDataProcessor.getDataFromMemoryStream(2, null, 1500);

            if (readData == null)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : NO DATA READ");
                MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : END");

                return (uint)ReturnCode.MPOS_FAIL;
            }

            // Fewer than two bytes cannot hold both status bytes indexed below, so the reply is
            // rejected rather than read out of range.
            if (readData.Length < 2)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : NOT EXPECTED DATA");
                MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : END");

                return (uint)ReturnCode.MPOS_FAIL;
            }

            MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : readData[" +
                (readData.Length - 2) + "] = " + readData[readData.Length - 2]);
            MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : readData[" +
                (readData.Length - 1) + "] = " + readData[readData.Length - 1]);

            // The flag mask and failure codes share this uint return value, and a reply with none
            // of the tested bits set yields 0.
            ret = 0;
            // Each flag found is OR-ed into ret, so several status codes can come back together.
            // The status is read from the last two bytes received, so a longer reply is tolerated.
            if ((readData[readData.Length - 2] & (Byte)0x04) != 0) ret |= 0x20;      // No paper
            if ((readData[readData.Length - 2] & (Byte)0x08) != 0) ret |= 0x10;      // Paper eject
            if ((readData[readData.Length - 2] & (Byte)0x10) != 0) ret |= 0x08;      // Paper preparation
            if ((readData[readData.Length - 2] & (Byte)0x20) != 0) ret |= 0x04;      // Head preparation
            if ((readData[readData.Length - 2] & (Byte)0x40) != 0) ret |= 0x02;      // Head un preparation
            if ((readData[readData.Length - 2] & (Byte)0x80) != 0) ret |= 0x01;      // Barcode sequence exception response
            // The last byte supplies three more flags. For example, a reply ending 0x24, 0xA0 sets
            // 0x20 and 0x04 from the first byte and 0x40 and 0x100 from the last, so ret becomes
            // 0x164.
            if ((readData[readData.Length - 1] & (Byte)0x80) != 0) ret |= 0x40;      // Head failure
            if ((readData[readData.Length - 1] & (Byte)0x40) != 0) ret |= 0x80;      // RXOFLA
            if ((readData[readData.Length - 1] & (Byte)0x20) != 0) ret |= 0x100;     // Paper detected

            // Subscribers hear only about replies that were decoded; the token table is created on
            // first use, and the null-conditional call skips the step when no handler is
            // registered.
            EventRegistrationTokenTable<Action<uint>>.GetOrCreateEventRegistrationTokenTable(ref this.statusUpdateEventTokens).InvocationList?.Invoke(ret);

            MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : END");

            return ret;
        }

        /// <summary>
        /// <para lang="en">Get model name</para>
        /// <para lang="ja">モデル名を取得</para>
        /// </summary>
        /// <returns>
        /// <para lang="en">error code</para>
        /// <para lang="ja">エラーコード</para>
        /// </returns>
        /// <remarks>
        /// <para lang="en">
        /// When 1002 error code, please connect before execution.
        /// </para>
        /// <para lang="ja">
        /// 戻り値が1002の場合は、接続してから実行してください。
        /// </para>
        /// </remarks>
        public async Task<int> getModelName(Action<string> modelDelegate)
        {
            int ret;

            MPosDebug.WriteLine("LabelPrinterImplementation getModelName : START");

            if ((!this.IsOpen) || (this._MPosConnection == null))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation getModelName : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation getModelName : END");

                return (int)ReturnCode.MPOS_FAIL_NO_OPEN;
            }

            // A stored name that is not blank answers the call immediately, and the delegate
            // receives that cached text.
            if (!String.IsNullOrWhiteSpace(this._ModelName))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation getModelName : not Null Or Empty, _ModelName = " + this._ModelName);
                MPosDebug.WriteLine("LabelPrinterImplementation getModelName : _ModelName = " + this._ModelName);
                MPosDebug.WriteLine("LabelPrinterImplementation getModelName : END");

                modelDelegate?.Invoke(this._ModelName);

                return (int)ReturnCode.MPOS_SUCCESS;
            }

            // Sends two query lines in one write; the reply is read up to the first CR LF.
            byte[] writeCommandData = Encoding.ASCII.GetBytes("CB@^PI0\r\n^PI02\r\n");

            int writeResult = await this._MPosConnection.writeAsync(this.DeviceID, writeCommandData, true, true);

            // Any nonzero write result leads to the read, and on a zero result the method falls
            // through to the empty-name check.
            if (writeResult != 0)
            {
                byte[] readData;

                // Collects reply bytes until the CR LF terminator appears, giving up after 2000
                // ms.
                readData = await this._DeviceDataProcessor.getDataFromMemoryStream(new byte[] { 0x0d, 0x0a }, 2000);

                if (readData != null)
                {
                    // The reply is cached for later calls. A reply of only spaces is stored and
                    // reported as success below, but the blank check above ignores it, so the next
                    // call queries the device again.
                    this._ModelName = Encoding.ASCII.GetString(readData);
                }
            }

            MPosDebug.WriteLine("LabelPrinterImplementation getModelName : _ModelName = " + this._ModelName);

            MPosDebug.WriteLine("LabelPrinterImplementation getModelName : END");

            // If nothing was read and no name was stored, the delegate is not called and MPOS_FAIL
            // is returned.
            if (String.IsNullOrEmpty(this._ModelName))
            {
                ret = (int)ReturnCode.MPOS_FAIL;
            }
            else
            {
                modelDelegate?.Invoke(this._ModelName);
                ret = (int)ReturnCode.MPOS_SUCCESS;
            }

            return ret;
        }

        /// <summary>
        /// <para lang="en">Get firmware version</para>
        /// <para lang="ja">ファームウェアバージョンを取得</para>
        /// </summary>
        /// <returns>
        /// <para lang="en">error code</para>
        /// <para lang="ja">エラーコード</para>
        /// </returns>
        /// <remarks>
        /// <para lang="en">
        /// When 1002 error code, please connect before execution.
        /// </para>
        /// <para lang="ja">
        /// 戻り値が1002の場合は、接続してから実行してください。
        /// </para>
        /// </remarks>
        public async Task<int> getFirmwareVersion(Action<string> versionDelegate)
        {
            int ret;

            MPosDebug.WriteLine("LabelPrinterImplementation getFirmwareVersion : START");

            if ((!this.IsOpen) || (this._MPosConnection == null))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation getFirmwareVersion : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation getFirmwareVersion : END");

                return (int)ReturnCode.MPOS_FAIL_NO_OPEN;
            }

            // Same caching rule as the model name: text that is not blank is handed to the
            // delegate without contacting the device.
            if (!String.IsNullOrWhiteSpace(this._FirmwareVersion))
            {
                versionDelegate?.Invoke(this._FirmwareVersion);
                MPosDebug.WriteLine("LabelPrinterImplementation getFirmwareVersion : _FirmwareVersion = " + this._FirmwareVersion);
                MPosDebug.WriteLine("LabelPrinterImplementation getFirmwareVersion : END");

                return (int)ReturnCode.MPOS_SUCCESS;
            }

            // The two query lines come in the opposite order from the model-name request.
            byte[] writeCommandData = Encoding.ASCII.GetBytes("CB@^PI2\r\n^PI0\r\n");

            // In hub mode the query gets the same read-mode command and device header as the
            // status request.
            if (this.CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                byte[] readModeCommandData = MPosBgateCmdBuilder.getReadModeCmd((uint)this.DeviceID, BgateDeviceReadMode.AUTO_ENABLE);
                byte[] addMPosHeaderCommandData = MPosBgateCmdBuilder.addMPosHeaderData((uint)this.DeviceID, writeCommandData);
                writeCommandData = MPosByteArrayHelper.concat(new byte[][] { readModeCommandData, addMPosHeaderCommandData });
            }

            int writeResult = await this._MPosConnection.writeAsync(this.DeviceID, writeCommandData, true, true);

            if (writeResult != 0)
            {
                // Reads up to CR LF with a 2000 ms limit, as for the model name.
                byte[] readData = await this._DeviceDataProcessor.getDataFromMemoryStream(new byte[] { 0x0d, 0x0a }, 2000);

                if (readData != null)
                {
                    // Caches the raw ASCII reply; a blank reply still counts as success below but
                    // is fetched again on the next call.
                    this._FirmwareVersion = Encoding.ASCII.GetString(readData);
                }
            }

            MPosDebug.WriteLine("LabelPrinterImplementation getFirmwareVersion : _FirmwareVersion = " + this._FirmwareVersion);

            MPosDebug.WriteLine("LabelPrinterImplementation getFirmwareVersion : END");

            // The delegate is called only when a version string exists, and an empty or missing
            // reply returns MPOS_FAIL.
            if (String.IsNullOrEmpty(this._FirmwareVersion))
            {
                ret = (int)ReturnCode.MPOS_FAIL;
            }
            else
            {
                versionDelegate?.Invoke(this._FirmwareVersion);
                ret = (int)ReturnCode.MPOS_SUCCESS;
            }

            return ret;
        }
        
        /// <summary>
        /// Enters or leaves transaction mode for this device and its connection, returning a
        /// ReturnCode value or throwing when already in the mode.
        /// </summary>
        public async Task<int> setTransaction(int transactionMode)
        {
            int ret;

            MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : START");

            if ((!this.IsOpen) || (this._MPosConnection == null))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : END");

                return (int)ReturnCode.MPOS_FAIL_NO_OPEN;
            }

            MPosDebug.WriteLine("PrinterImplementation setTransaction : transactionMode = " + transactionMode);

            // Accepts only values defined in MPosTransactionMode; anything else returns
            // MPOS_FAIL_INVALID_PARAMETER without changing any state.
            if (!Enum.GetValues(typeof(MPosTransactionMode)).Cast<int>().Any(x => x == transactionMode))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : END");

                return (int)ReturnCode.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Zero means leave and any other accepted value means enter.
            bool isIn = Convert.ToBoolean(transactionMode);
            // The check reads the connection's flag, not this object's. Entering while that flag
            // is already set throws instead of returning a code, and both flags stay unchanged.
            if (isIn && this._MPosConnection._TransactionModeInOut)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation transactionMode : MPOS_TRANSACTION_ALREADY_IN");
                MPosDebug.WriteLine("LabelPrinterImplementation transactionMode : END");

                throw new Exception("TRANSACTION MODE ALREADY IN");
            }
            // Both flags are set together so this object and its connection agree on the current
            // mode.
            this.TransactionModeInOut = isIn;
            this._MPosConnection._TransactionModeInOut = isIn;

            // Entering the mode succeeds at once with no device traffic.
            if (this._MPosConnection._TransactionModeInOut)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : END");

                return (int)ReturnCode.MPOS_SUCCESS;
            }

           // Leaving the mode, even when it was not entered, clears the buffer stored for this
           // device, and the result of that call becomes the return value.
           ret = await this._MPosConnection.clearBufferStored(this.DeviceID);
           MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : END");

            return ret;
        }
  }
}
