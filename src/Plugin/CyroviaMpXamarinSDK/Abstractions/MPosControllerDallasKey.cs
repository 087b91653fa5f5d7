/*
 * Declares a Dallas key reader session: open it by device id with a timeout, send raw bytes with
 * directIO, and get incoming data and status through the two events.
 */
using System;
using System.Threading.Tasks;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// A Dallas key reader behind the hub.
    /// </summary>
    internal interface MPosControllerDallasKey
    {
        Task<int> openService(int deviceId, uint timeout);
        bool isOpen();
        Task<int> setTransaction(int transactionMode);
        Task<int> directIO(byte[] data);
        event Action<byte[]> dataEvent;
        event Action<uint> statusUpdateEvent;
    }
}
