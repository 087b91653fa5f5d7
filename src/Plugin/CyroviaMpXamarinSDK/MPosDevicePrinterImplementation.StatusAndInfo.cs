/*
 * Queries the printer for battery level, model name, firmware version and code page, and opens a
 * cash drawer. Each of these writes a fixed command with writeAsync and, where a reply is
 * expected, reads it back through _DeviceDataProcessor. Every method that talks to the device
 * first requires IsOpen and a non-null _MPosConnection, and otherwise returns the not-open code.
 * Text replies are decoded as ASCII, trimmed and cached in fields, and the cached value reaches
 * the caller's delegate only on success. Status readings share _lastStatus with the rest of the
 * class and are reported through fireStatusUpdateEvent and the registered status handlers.
 */
using System;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    internal partial class MPosDevicePrinterImplementation : Abstractions.MPosControllerPrinter, Abstractions.MPosControllerDevices
    {
        /// <summary>
        /// Returns a status code: 0 for a normal level, 16, 32 or 64 for the reported level, 1002
        /// when not open, or 1000 when no usable reply was read. Nonzero levels are also raised
        /// through fireStatusUpdateEvent.
        /// </summary>
        public async System.Threading.Tasks.Task<uint> checkBattStatus()
		{
			System.Byte[] readData = null;
			// Starts as the failure code, so every path that finds no valid reply returns 1000
			// unchanged.
			uint result = 1000;
			// Stays -1 unless the reply contains the two-byte marker, and the parse below depends
			// on this sentinel.
			int indexStart = -1;

			MPosDebug.WriteLine("PrinterImplementation checkBattStatus : START");

			if (!IsOpen || _MPosConnection == null)
			{
				MPosDebug.WriteLine("PrinterImplementation checkBattStatus : MPOS_FAIL_NO_OPEN");
				MPosDebug.WriteLine("PrinterImplementation checkBattStatus : END");
				return (uint)MPosResult.MPOS_FAIL_NO_OPEN;
			}

			// If bit 64 is already set in the cached status, that status is returned without
			// querying the device. A low reading therefore persists until _lastStatus is changed
			// elsewhere.
			if ((_lastStatus & 64) != 0)
			{
				MPosDebug.WriteLine("PrinterImplementation checkBattStatus : MPOS_STATUS_BATT_LOW");
				MPosDebug.WriteLine("PrinterImplementation checkBattStatus : END");
				return _lastStatus;
			}

			Byte[] commStatus = new byte[] { 0x1d, (byte)'I', (byte)'b', 0x1d, (byte)'I', (byte)'B' };
			// A zero return from writeAsync skips the read and leaves readData null, so the length
			// check below returns 1000.
			if (await _MPosConnection.writeAsync(DeviceID, commStatus, true, true, 3000) != 0)
			{
				Byte[] data = await _DeviceDataProcessor.getDataFromMemoryStream(11, null, 2000);
				if (data == null)
				{
					MPosDebug.WriteLine("PrinterImplementation checkBattStatus : writeAsync failed.");
					MPosDebug.WriteLine("PrinterImplementation checkBattStatus : END");
					return result;
				}

				readData = data;

				// Finds the first 0x37 immediately followed by 0x45, and only that first pair is
				// used.
				for (int i = 0; i < data.Length; i++)
				{
					if (data[i] == 0x37)
					{
						// Stops when 0x37 is the last byte, so data[i + 1] is never read past the
						// end.
						if (i + 1 >= data.Length)
							break;

						if (data[i + 1] == 0x45)
						{
							indexStart = i;
							break;
						}
					}
				}
			}

			MPosDebug.WriteLine("PrinterImplementation checkBattStatus : readData.Length = " + (readData == null ? 0 : readData.Length));
			if (readData == null || readData.Length < 4)
			{
				MPosDebug.WriteLine("PrinterImplementation checkBattStatus : Less than 4 bytes");
				return result;
			}
			else
			{
				// A reply of at least 4 bytes with no 0x37 0x45 marker is not a battery reply, so
				// the failure code 1000 is returned.
				if (indexStart == -1)
				{
					MPosDebug.WriteLine("0x37, 0x45 not found. indexStart : " + indexStart);
					return result;
				}
				else
				{
					// The level byte sits two places after the marker and must be followed by
					// 0x00. For example, 0x37 0x45 0x32 0x00 starting at index 5 gives readData[7]
					// = 0x32, so result becomes 32 and the event fires. A level byte outside 0x30
					// to 0x33, or a missing 0x00, leaves result at 1000.
					if (indexStart + 3 < readData.Length && readData[indexStart] == 0x37 && readData[indexStart + 1] == 0x45 && readData[indexStart + 3] == 0x00)
					{
						MPosDebug.WriteLine("PrinterImplementation checkBattStatus : readData = " + readData[indexStart + 2]);
						switch (readData[indexStart + 2])
						{
							case 0x30:
								result = 0;
								break;
							case 0x31:
								result = 16;
								fireStatusUpdateEvent(result, false);
								break;
							case 0x32:
								result = 32;
								fireStatusUpdateEvent(result, false);
								break;
							case 0x33:
								result = 64;
								fireStatusUpdateEvent(result, false);
								break;
						}
					}
					MPosDebug.WriteLine("PrinterImplementation checkBattStatus : END");
					return result;
				}
			}
		}

		/// <summary>
		/// Sends nothing to the device and reports the cached _lastStatus, raising
		/// fireStatusUpdateEvent only when _AsbEnable is set.
		/// </summary>
		public async System.Threading.Tasks.Task<uint> checkPrinterStatus()
		{
			MPosDebug.WriteLine("PrinterImplementation checkPrinterStatus : START");

			if (_AsbEnable)
			{
				fireStatusUpdateEvent(_lastStatus, false);
				MPosDebug.WriteLine("PrinterImplementation checkPrinterStatus : _AsbEnable");
			}

			MPosDebug.WriteLine("PrinterImplementation checkPrinterStatus : _lastStatus = 0x" + _lastStatus.ToString("X2"));
			MPosDebug.WriteLine("PrinterImplementation checkPrinterStatus : END");

			// Invokes every Action<uint> registered in statusEventTokens with the cached status,
			// whether or not _AsbEnable is set. With no handlers the invocation list is null and
			// nothing is called.
			System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<System.Action<uint>>.GetOrCreateEventRegistrationTokenTable(ref statusEventTokens).InvocationList?.Invoke(_lastStatus);

			return _lastStatus;
		}

		public async System.Threading.Tasks.Task<int> openDrawer(int pinNumber, int onTimePulse, int offTimePulse)
		{
			int writeAsyncResult;
			int result;

			MPosDebug.WriteLine("PrinterImplementation openDrawer : START");

			if (!IsOpen || _MPosConnection == null)
			{
				MPosDebug.WriteLine("PrinterImplementation openDrawer : MPosResult.MPOS_FAIL_NO_OPEN");
				MPosDebug.WriteLine("PrinterImplementation openDrawer : END");
				result = MPosResult.MPOS_FAIL_NO_OPEN;
				return result;
			}

			// Each int argument is cast to a byte in an unchecked context, so only its low eight
			// bits are sent; for example, a pinNumber of 257 is sent as 1.
			Byte[] data = new Byte[] { 0x1b, 0x70, (Byte)pinNumber, (Byte)onTimePulse, (Byte)offTimePulse };
			writeAsyncResult = await _MPosConnection.writeAsync(DeviceID, data, true, true, 3000);
			MPosDebug.WriteLine("PrinterImplementation openDrawer : written bytes = " + writeAsyncResult);

			MPosDebug.WriteLine("PrinterImplementation openDrawer : END", _DebugId);
			// Success requires writeAsync to report all five command bytes written, and any
			// shorter count, including zero, gives MPOS_FAIL_WRITE.
			if (writeAsyncResult == data.Length)
			{
				result = MPosResult.MPOS_SUCCESS;
			}
			else
			{
				result = MPosResult.MPOS_FAIL_WRITE;
			}
			return result;
		}

		public async System.Threading.Tasks.Task<int> getModelName(System.Action<string> modelDelegate)
		{
			int writeAsyncResult;
			int result;

			MPosDebug.WriteLine("PrinterImplementation getModelName : START");

			if (!IsOpen || _MPosConnection == null)
			{
				MPosDebug.WriteLine("PrinterImplementation getModelName : MPosResult.MPOS_FAIL_NO_OPEN");
				MPosDebug.WriteLine("PrinterImplementation getModelName : END");
				result = MPosResult.MPOS_FAIL_NO_OPEN;
				return result;
			}

			Byte[] commModelName = new byte[] { 0x1d, (byte)'a', 0xff, 0x1d, (byte)'I', (byte)'C', 0x1d, (byte)'I', (byte)'B' };

			writeAsyncResult = await _MPosConnection.writeAsync(DeviceID, commModelName, true, true, 3000);
			// If nothing was written or the reply is null, _ModelName keeps whatever an earlier
			// call stored, so a previous model name can still be returned with success.
			if (writeAsyncResult != 0)
			{
				try
				{
					// Exceptions from the read are caught and turned into 1000 here. The firmware
					// and code page queries below have no such catch, so exceptions from their
					// reads reach the caller.
					Byte[] data = await _DeviceDataProcessor.getDataFromMemoryStream(new Byte[1], 2000);
					if (data != null)
					{
						_ModelName = System.Text.Encoding.ASCII.GetString(data).Trim();
						MPosDebug.WriteLine("PrinterImplementation getModelName : _ModelName = " + _ModelName, _DebugId);
					}
				}
				catch (Exception ex)
				{
					MPosDebug.WriteLine("PrinterImplementation getModelName : ex = " + ex.Message);
					result = 1000;
					return result;
				}
			}

			MPosDebug.WriteLine("PrinterImplementation getModelName : END");

			// An empty reply after trimming counts as failure, and the delegate is not called.
			if (string.IsNullOrEmpty(_ModelName))
			{
				result = 1000;
				return result;
			}

			modelDelegate?.Invoke(_ModelName);

			return MPosResult.MPOS_SUCCESS;
		}

		public async System.Threading.Tasks.Task<int> getFirmwareVersion(System.Action<string> versionDelegate)
		{
			int writeAsyncResult;
			int result;

			MPosDebug.WriteLine("PrinterImplementation getFirmwareVersion : START");

			if (!IsOpen || _MPosConnection == null)
			{
				MPosDebug.WriteLine("PrinterImplementation getFirmwareVersion : MPosResult.MPOS_FAIL_NO_OPEN");
				MPosDebug.WriteLine("PrinterImplementation getFirmwareVersion : END");
				result = MPosResult.MPOS_FAIL_NO_OPEN;
				return result;
			}

			Byte[] FirmwareVerCmd = new Byte[] { 0x1d, 0x49, 0x41, 0x1d, 0x49, 0x42 };
			writeAsyncResult = await _MPosConnection.writeAsync(DeviceID, FirmwareVerCmd, true, true, 3000);
			// Follows the same write, read, decode and cache steps as getModelName, so a query
			// that yields nothing falls back to the previously cached _FirmwareVersion.
			if (writeAsyncResult != 0)
			{
				Byte[] data = await _DeviceDataProcessor.getDataFromMemoryStream(new Byte[1], 2000);
				if (data != null)
				{
					_FirmwareVersion = System.Text.Encoding.ASCII.GetString(data).Trim();
				}
			}

			MPosDebug.WriteLine("PrinterImplementation getFirmwareVersion : _FirmwareVersion = " + _FirmwareVersion, _DebugId);
			MPosDebug.WriteLine("PrinterImplementation getFirmwareVersion : END");

			if (string.IsNullOrEmpty(_FirmwareVersion))
			{
				result = 1000;
				return result;
			}

			versionDelegate?.Invoke(_FirmwareVersion);

			return MPosResult.MPOS_SUCCESS;
		}

		public async System.Threading.Tasks.Task<int> getPrintBufferSize()
		{
			// Returns the not-supported code without touching the device or checking IsOpen.
			return (int)MPosErrorCode.MPOS_FAIL_NOT_SUPPORTED;
		}

		public async System.Threading.Tasks.Task<int> clearPrintBuffer()
		{
			// Like getPrintBufferSize, does no device I/O and does not check whether the device is
			// open.
			return (int)MPosErrorCode.MPOS_FAIL_NOT_SUPPORTED;
		}

		public async System.Threading.Tasks.Task<int> getCodePageName(System.Action<string> cpNameDelegate)
		{
			int writeAsyncResult;
			int result;

			MPosDebug.WriteLine("PrinterImplementation getCodePageName : START");

			if (!IsOpen || _MPosConnection == null)
			{
				MPosDebug.WriteLine("PrinterImplementation getCodePageName : MPosResult.MPOS_FAIL_NO_OPEN");
				MPosDebug.WriteLine("PrinterImplementation getCodePageName : END");
				result = MPosResult.MPOS_FAIL_NO_OPEN;
				return result;
			}

			Byte[] CodePageCmd = new Byte[] { 0x1d, 0x49, 0x45, 0x1d, 0x49, 0x42 };
			writeAsyncResult = await _MPosConnection.writeAsync(DeviceID, CodePageCmd, true, true, 3000);
			// Follows the same steps, and _CodePageName keeps its earlier value when the write or
			// read yields nothing.
			if (writeAsyncResult != 0)
			{
				Byte[] data = await _DeviceDataProcessor.getDataFromMemoryStream(new Byte[1], 2000);
				if (data != null)
				{
					_CodePageName = System.Text.Encoding.ASCII.GetString(data).Trim();
				}
			}

			MPosDebug.WriteLine("PrinterImplementation getCodePageName : _CodePageName = " + _CodePageName, _DebugId);
			MPosDebug.WriteLine("PrinterImplementation getCodePageName : END");

			if (string.IsNullOrEmpty(_CodePageName))
			{
				result = 1000;
				return result;
			}

			cpNameDelegate?.Invoke(_CodePageName);

			return MPosResult.MPOS_SUCCESS;
		}
    }
}
