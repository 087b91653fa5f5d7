/*
 * Switches transaction mode on or off for this printer's open connection. It checks that the
 * device is open, validates the mode against MPosTransactionMode, and refuses to enter while the
 * connection is already in page mode or transaction mode. It then records the flag on both the
 * printer and the shared connection. Entering returns success at once; leaving calls
 * clearBufferStored for this device and returns its result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;
using Windows.Storage;
using System.Runtime.CompilerServices;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    /// <summary>
    /// Implementation for DeviceControllerPrinterDevice
    /// </summary>
    internal partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
    {
		#region Device Method
		/// <summary>
		/// setTransaction
		/// </summary>
		/// <param name="transactionMode"></param>
		/// <returns></returns>
		public async Task<int> setTransaction(int transactionMode)
        {
            MPosDebug.WriteLine("PrinterImplementation setTransaction : START", this._DebugId);

            // A closed device or missing connection is reported as a result code, not an
            // exception.
            if (!this.IsOpen || this._MPosConnection == null)
            {
                // NOT OPEN
                MPosDebug.WriteLine("PrinterImplementation setTransaction : MPOS_FAIL_NO_OPEN", this._DebugId);
                MPosDebug.WriteLine("PrinterImplementation setTransaction : END", this._DebugId);
                return (int)MPosResultCode.MPOS_FAIL_NO_OPEN;
            }

            MPosDebug.WriteLine("PrinterImplementation setTransaction : transactionMode = " + transactionMode.ToString(), this._DebugId);

            // パラメータチェック
            if (!Enum.GetValues(typeof(MPosTransactionMode)).Cast<Int32>().Any(x => x == transactionMode))
            {
                MPosDebug.WriteLine("PrinterImplementation setTransaction : MPOS_FAIL_INVALID_PARAMETER", this._DebugId);
                MPosDebug.WriteLine("PrinterImplementation setTransaction : END", this._DebugId);
                return (int)MPosResultCode.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Zero becomes false and any other value that passed the enum check becomes true.
            bool enable = Convert.ToBoolean(transactionMode);

            // PageMode In
            if (enable && this._MPosConnection._PageModeInOut)
            {
                MPosDebug.WriteLine("PrinterImplementation setTransaction : MPOS_PAGEMODE_ALREADY_IN", this._DebugId);
                MPosDebug.WriteLine("PrinterImplementation setTransaction : END", this._DebugId);
                // Unlike the checks above, this conflict throws, so callers must catch rather than
                // test the return code.
                throw new Exception("PAGEMODE_ALREADY_IN");
            }

            // TransactionMode In
            if (enable && this._MPosConnection._TransactionModeInOut)
            {
                MPosDebug.WriteLine("PrinterImplementation transactionMode : MPOS_TRANSACTION_ALREADY_IN", this._DebugId);
                MPosDebug.WriteLine("PrinterImplementation transactionMode : END", this._DebugId);
                // These checks read the connection's flags, not this printer's own copy.
                throw new Exception("TRANSACTION MODE ALREADY IN");
            }

            this._TransactionModeInOut = enable;
            // Both copies are set, because the checks above read the connection's flag.
            this._MPosConnection._TransactionModeInOut = enable;

            // This flag now equals enable, so only the enabling path returns here.
            if (this._MPosConnection._TransactionModeInOut)
            {
                MPosDebug.WriteLine("PrinterImplementation setTransaction : END", this._DebugId);
                return (int)MPosResultCode.MPOS_SUCCESS;
            }

            // Leaving is not checked against the current state, so this call also runs when
            // transaction mode was already off.
            var ret = await _MPosConnection.clearBufferStored(this.DeviceID);

            MPosDebug.WriteLine("PrinterImplementation transactionMode : END", this._DebugId);
            return ret;
        }
		#endregion
	}
}
