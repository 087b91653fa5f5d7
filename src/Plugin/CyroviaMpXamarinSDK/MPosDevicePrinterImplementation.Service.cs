using System;
using System.Threading.Tasks;
using System.Collections;
using System.Linq;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Xaml.Media.Imaging;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    /// <summary>
    /// CYROVIA Printer Interface Implementation for Xamarin
    /// </summary>
    internal partial class MPosDevicePrinterImplementation : Abstractions.MPosControllerPrinter, Abstractions.MPosControllerDevices
    {
        #region "Public method"
        /// <summary>
        /// This function starts the interface I/F of specified printer and makes it available. Please execute this function before calling any other functions.
        /// </summary>
        /// <param name="deviceId">Device ID to communicate with specified printer. If the value is 0, the following device IDs will be set automatically.
        /// "AUTO_GEN_DEV_ID"=0 : Device ID will be set automatically. </param>
        /// <param name="timeout">Specifies the time in milliseconds to wait until we get the response from Printer. "TIME_NO_LIMIT"(0xFFFFFFFF) : Waits until it gets completion. </param>
        /// <returns> Value of errorcode
        /// "MPOS_SUCCESS"=0 : Success
        /// "MPOS_ALREADY_OPEN"=1 : Indicates openService function was executed in the past. It has not executed closeService function yet.
        /// "MPOS_ERR_OTHER"=1006 : Other unexpected failure was occurred.</returns>
        public async Task<int> openService(uint deviceId = 0, uint timeout = 3)
        {
            Abstractions.MPosDebug.WriteLine("PrinterImplementation openService : START");
            Abstractions.MPosDebug.WriteLine("PrinterImplementation openService : deviceId = " + deviceId + ", timeout = " + timeout);
            Abstractions.MPosDebug.WriteLine("PrinterImplementation openService : InterfaceType = " + InterfaceType + ", _ConnectionString = " + _ConnectionString);
            Abstractions.MPosDebug.WriteLine("PrinterImplementation openService : CommandMode = " + CommandMode);

            int ret = 0;
            if (IsOpen == true)
            {
                Abstractions.MPosDebug.WriteLine("PrinterImplementation openService : MPOS_ALREADY_OPEN", _DebugId);
                Abstractions.MPosDebug.WriteLine("PrinterImplementation openService : END", _DebugId);
                return (int)Defines.MPosError.MPOS_ALREADY_OPEN;
            }

            //start build
            _MPosConnection = MPosConnectionBuilderImplementation.Build(InterfaceType, _ConnectionString, (int)CommandMode);

            // No events were attached yet, so returning here needs no cleanup.
            if (null == _MPosConnection)
            {
                Abstractions.MPosDebug.WriteLine("PrinterImplementation openService : MPosConnectionBuilder.Current.Build failed.");
                Abstractions.MPosDebug.WriteLine("PrinterImplementation openService : END");
                return (int)Defines.MPosError.MPOS_ERR_OTHER;
            }

            try
            {
                // Adds extended events to the existing connection. 
                _DeviceDataProcessor.initDataStream();
                _MPosConnection.addDataReadEvent(onDataReadEvent);
                _MPosConnection.addDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.addConnectedEvent(onConnectedEvent);
                _MPosConnection.addStatusUpdateEvent(onStatusUpdateEvent);

                //open connection
                if (await _MPosConnection.openAsync(DeviceType, timeout) == true)
                {
                    IsOpen = true;

                    // In hub mode the device ID must be negotiated on the shared
                    // link; other modes take the passed ID as is.
                    if (CommandMode == Abstractions.MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
                    {
                        // 0 asks for automatic assignment, and anything above 254 is treated the
                        // same way, so the lowest free ID is queried from the link with a 1500 ms
                        // wait.
                        if (deviceId == 0 || deviceId > 254)
                        {
                            deviceId = (uint)await _MPosConnection.getLowestDeviceId(1500, this);
                        }
                        // The chosen ID, whether passed in or found, is checked once more with a
                        // 1000 ms wait; if it is taken, the open is undone below rather than
                        // sharing an ID.
                        if (await _MPosConnection.isAvailableDeviceId(this, deviceId, 1000))
                        {
                            DeviceID = (int)deviceId;
                        }
                        else
                        {
                            IsOpen = false;
                        }
                    }
                    else
                    {
                        DeviceID = (int)deviceId;
                    }

                    // Raised even when the ID check just cleared IsOpen, so listeners see a
                    // connect before the close that follows.
                    onConnectedEvent();
                    if (IsOpen == true)
                    {
                        // Cleared first so a failed query cannot leave the model of an earlier
                        // printer behind.
                        _ModelName = "";
                        // The model query doubles as a liveness check: a printer that does not
                        // answer fails the whole open. A model outside the listed families still
                        // counts as open.
                        if (Defines.MPOS_SUCCESS == await getModelName(null))
                        {
                            Abstractions.MPosDebug.WriteLine("PrinterImplementation openService : _ModelName = " + _ModelName, _DebugId);
                            if (_ModelName.Contains("SRP") || _ModelName.Contains("SPP") || _ModelName.Contains("STP") || _ModelName.Contains("BGT"))
                            {
                                IsOpen = true;
                            }
                        }
                        else
                        {
                            IsOpen = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Abstractions.MPosDebug.WriteLine("PrinterImplementation openService : ex.Message = " + ex.Message, _DebugId);
                IsOpen = false;
            }

            // Every failure after the connection was built ends here, including exceptions, so the
            // link is closed with a short timeout and the builder's cached connection is dropped;
            // a later open then builds afresh.
            if (IsOpen == false)
            {
                // The handlers go with the connection, as in closeService, so that the shared
                // connection events never reach this closed service.
                _MPosConnection.removeStatusUpdateEvent(onStatusUpdateEvent);
                _MPosConnection.removeDataReadEvent(onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(onConnectedEvent);
                await _MPosConnection.closeAsync(3);
                _MPosConnection = null;
                MPosConnectionBuilderImplementation._connection = null;
                ret = (int)Defines.MPosError.MPOS_ERR_OTHER;
            }
            else
            {
                ret = Defines.MPOS_SUCCESS;
            }

            //Set Device ID
            if (CommandMode == Abstractions.MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                // The ID is registered with the builder only after a successful open, so failed
                // attempts never hold an ID; closeService removes it again.
                if (ret == Defines.MPOS_SUCCESS)
                {
                    MPosConnectionBuilderImplementation.AddDevice(DeviceID);
                }
            }

            Abstractions.MPosDebug.WriteLine("PrinterImplementation openService : END", _DebugId);

            return ret;
        }

        /// <summary>
        /// Opens the interface with the current device ID unless it is already open.
        /// </summary>
        /// <param name="timeout">Specifies the time in milliseconds to wait until we get the response from Printer.</param>
        /// <returns> Value of errorcode</returns>
        public async Task<int> openService(uint timeout = 3)
        {
            // Checked here too so a repeated call reports already open without logging
            // openService's start lines.
            if (IsOpen == true)
            {
                Abstractions.MPosDebug.WriteLine("PrinterImplementation openService : MPOS_ALREADY_OPEN", _DebugId);
                Abstractions.MPosDebug.WriteLine("PrinterImplementation openService : END", _DebugId);
                return (int)Defines.MPosError.MPOS_ALREADY_OPEN;
            }

            // Reuses the ID from the last successful open; before any open this is whatever
            // DeviceID holds, and 0 triggers automatic assignment in hub mode.
            return await openService((uint)DeviceID, timeout);
        }

        /// <summary>
        /// This function stops the interface I/F of specified printer and makes it unavailable.
        /// </summary>
        /// <param name="closeTimeout">Specifies the time in number of milliseconds to wait until we get the response from Printer. TIME_NO_LIMIT(0xFFFFFFFF) : Waits until it gets completion. </param>
        /// <returns> Value of errorcode</returns>
        public async Task<int> closeService(uint closeTimeout = 0)
        {
            Abstractions.MPosDebug.WriteLine("PrinterImplementation closeService : START", _DebugId);

            //Remove Device ID
            MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);

            //close
            IsOpen = false;
            _AsbEnable = false;
            // Subscribers are dropped so a reopened service does not deliver to handlers from the
            // previous session.
            dataReceivedTokens = null;
            statusEventTokens = null;

            _DeviceDataProcessor.clearDataStream();
            if (null != _MPosConnection)
            {
                // Handlers are detached before closing so no read or status callback runs against
                // a half-closed service.
                _MPosConnection.removeStatusUpdateEvent(onStatusUpdateEvent);
                _MPosConnection.removeDataReadEvent(onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(onConnectedEvent);
                await _MPosConnection.closeAsync(closeTimeout);
                _MPosConnection = null;
            }

            Abstractions.MPosDebug.WriteLine("PrinterImplementation closeService : END", _DebugId);

            return (int)Defines.MPosError.MPOS_SUCCESS;
        }

        /// <summary>
        /// This function sends print data to specified device directly.
        /// </summary>
        /// <param name="data">The char type data to be printed</param>
        /// <returns> Value of errorcode</returns>
        public async Task<int> directIO(byte[] data)
        {
            Abstractions.MPosDebug.WriteLine("PrinterImplementation directIO : START", _DebugId);

            if (false == IsOpen || null == _MPosConnection)
            {
                Abstractions.MPosDebug.WriteLine("PrinterImplementation directIO : MPOS_FAIL_NO_OPEN", _DebugId);
                Abstractions.MPosDebug.WriteLine("PrinterImplementation directIO : END", _DebugId);
                return (int)Abstractions.MPosControllerPrinter.MPosStatusValue.MPOS_FAIL_NO_OPEN;
            }

            int ret = 0;
            if (null != data)
            {
                Abstractions.MPosDebug.WriteLine("PrinterImplementation directIO : data.Length = " + data.Length, _DebugId);
                // The return value is the number of bytes written; zero or less is reported as an
                // error after the reply check.
                ret = await _MPosConnection.writeAsync(DeviceID, data, true, true, 3000);

                Abstractions.MPosDebug.WriteLine("PrinterImplementation directIO : written bytes = " + ret, _DebugId);

                System.Collections.Generic.List<int> wMatches;
                int wMatchCount = 0;
                // Replies only come back for commands that ask the printer for data; searching for
                // these two byte sequences decides whether to wait up to 1500 ms for a response.
                wMatches = Abstractions.MPosByteArrayHelper.searchBytePattern(new byte[] { 29, 73 }, data);
                wMatchCount += wMatches.Count;
                wMatches = Abstractions.MPosByteArrayHelper.searchBytePattern(new byte[] { 16, 4 }, data);
                wMatchCount += wMatches.Count;

                if (0 < wMatchCount)
                {
                    _DeviceDataProcessor.getDataFromMemoryStream(0, RaiseDataReceived, 1500);
                }
            }

            Abstractions.MPosDebug.WriteLine("PrinterImplementation directIO : END", _DebugId);

            // A null data array leaves ret at 0 and therefore also returns the error code, not
            // success.
            if (0 >= ret)
            {
                return (int)Abstractions.MPosControllerPrinter.MPosStatusValue.MPOS_ERR_WRITE;
            }
            else
            {
                return Defines.MPOS_SUCCESS;
            }
        }

        /// <summary>
        /// Gets the command data for output image
        /// </summary>
        /// <param name="wb">The WriteableBitmap containing the image</param>
        /// <param name="width">Image width</param>
        /// <param name="compressType">Compress type</param>
        /// <param name="alignment">Set the sequence upon printing.</param>
        /// <param name="isDithering">Indicates whether or not to dithering</param>
        /// <param name="threshold">Threshold for value of getGrayscale interval</param>
        /// <returns></returns>
        private async Task<byte[]> getPrintImageData(WriteableBitmap wb, int width, int alignment, int threshold, bool isDithering = true, int compressType = 1)
        {
            Abstractions.MPosDebug.WriteLine("PrinterImplementation getPrintImageData : START");
            Abstractions.MPosDebug.WriteLine("PrinterImplementation getPrintImageData : WriteableBitmap");

            uint[] dimensions = new uint[2];
            byte[] pixelData = null;
            byte[] printCmd = null;
            Windows.Storage.StorageFile imageFile = null;

            Guid imageType = BitmapEncoder.BmpEncoderId;
            Guid exportType = BitmapDecoder.BmpDecoderId;

            if (wb == null)
            {
                Abstractions.MPosDebug.WriteLine("PrinterImplementation getPrintImageData : END");
                return null;
            }

            // The bitmap is written to a temporary file in each format in turn until one produces
            // pixel data; the first format that works wins, and the loop exits with null when all
            // six fail.
            for (int imageTypeCounter = 0; imageTypeCounter < 6; ++imageTypeCounter)
            {
                switch (imageTypeCounter)
                {
                    case 0:
                        imageType = BitmapEncoder.BmpEncoderId;
                        exportType = BitmapDecoder.BmpDecoderId;
                        break;
                    case 1:
                        imageType = BitmapEncoder.PngEncoderId;
                        exportType = BitmapDecoder.PngDecoderId;
                        break;
                    case 2:
                        imageType = BitmapEncoder.JpegEncoderId;
                        exportType = BitmapDecoder.JpegDecoderId;
                        break;
                    case 3:
                        imageType = BitmapEncoder.GifEncoderId;
                        exportType = BitmapDecoder.GifDecoderId;
                        break;
                    case 4:
                        imageType = BitmapEncoder.TiffEncoderId;
                        exportType = BitmapDecoder.TiffDecoderId;
                        break;
                    case 5:
                        imageType = BitmapEncoder.JpegXREncoderId;
                        exportType = BitmapDecoder.JpegXRDecoderId;
                        break;
                }

                imageFile = await MPosImagePrintCommand.writeableBitmapToStorageFile(wb, imageType);

                if (imageFile != null)
                {
                    // Resize and extract Pixel Data
                    pixelData = await MPosImagePrintCommand.getResizedPixelData(imageFile, exportType, width, dimensions);
                    // The temporary file is deleted right after reading so the next format attempt
                    // starts clean.
                    imageFile = null;
                    await MPosImagePrintCommand.deleteTempImageFile();
                }

                //PageMode does not use compression.
                compressType = _PageModeInOut ? GSV0_COMPRESS_NO : compressType;

                if (pixelData != null)
                {
                    // 1 selects RLE, 2 selects LZMA, and any other value falls back to the plain
                    // raster command; each branch leaves the loop on success.
                    if (compressType == GSV0_COMPRESS_RLE)
                    {
                        // dimensions holds the resized width and height filled in by
                        // getResizedPixelData.
                        printCmd = MPosImagePrintCommand.getRleCmd(pixelData, dimensions[0], dimensions[1], 50, alignment, isDithering, threshold);
                        break;
                    }
                    else if (compressType == GSV0_COMPRESS_LZMA)
                    {
                        printCmd = MPosImagePrintCommand.getLZMACmd(pixelData, dimensions[0], dimensions[1], 50, alignment, isDithering, threshold);
                        break;
                    }
                    else
                    {
                        printCmd = MPosImagePrintCommand.getGSv0Cmd(pixelData, dimensions[0], dimensions[1], 50, alignment, isDithering, threshold);
                        break;
                    }
                }
                else
                {
                    pixelData = null;
                }
            }

            Abstractions.MPosDebug.WriteLine("PrinterImplementation getPrintImageData : END");

            return printCmd;
        }
        #endregion
    }
}
