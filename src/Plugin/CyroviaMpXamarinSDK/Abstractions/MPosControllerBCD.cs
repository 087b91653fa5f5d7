/*
 * Declares a hub customer display session. openService takes a device id and a timeout, and most
 * calls return Task<int> result codes. Text, image, cursor and clear-screen calls drive the
 * screen, directIO sends raw bytes, and the two events carry incoming bytes and a uint status.
 */
using System;
using System.Threading.Tasks;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// A customer display behind the hub.
    /// </summary>
    internal interface MPosControllerBCD
    {
        Task<int> openService(int deviceId, uint timeout);
        bool isOpen();
        Task<int> setTransaction(int transactionMode);
        Task<int> directIO(byte[] data);
        Task<int> displayString(string data, int codePage, int internationalCharacterSet, int line);
        Task<int> storeImage(object platformImage, int width, int imageNumber);
        Task<int> storeImageFile(string filePath, int width, int imageNumber);
        Task<int> displayImage(int imageNumber, int xPos, int yPos);
        Task<int> clearImage(int imageNumber);
        Task<int> showCursor(int cursor);
        Task<int> clearScreen();
        event Action<byte[]> dataEvent;
        event Action<uint> statusUpdateEvent;
    }
}
