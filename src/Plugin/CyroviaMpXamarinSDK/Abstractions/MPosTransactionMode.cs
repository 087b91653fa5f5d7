/*
 * Transaction modes as plain numbers: 0 out, 1 in.
 */
namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    internal enum MPosTransactionMode
    {
        MPOS_TRANSACTION_OUT = 0,
        MPOS_TRANSACTION_IN = 1
    }
}
