/*
 * Buffers bytes arriving from a device and hands them out in chunks. writeData appends incoming
 * bytes to a shared MemoryStream under a lock. The two getDataFromMemoryStream overloads poll that
 * stream every 10 ms until a delimiter pattern or a given number of bytes is present, or until a
 * timeout passes. Each read removes the bytes it returns and writes any leftover bytes into a
 * fresh stream, so the next read starts where the previous one stopped. initDataStream resets the
 * buffer to empty; after clearDataStream the stream is null and writeData drops incoming data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    internal class MPosDeviceDataProcessor
    {
        // data storage
        private System.IO.MemoryStream _DataStream = new System.IO.MemoryStream();
        // synchronization lock
        private readonly object _Locker = new object();

        #region memory stream member function

        /// <summary> 
        /// clear a memory stream. 
        /// </summary> 
        public void clearDataStream()
        {
            lock (_Locker)
            {
                _DataStream?.Dispose();
                _DataStream = null;
            }
        }

        /// <summary> 
        /// initialise the memory stream. 
        /// </summary> 
        public void initDataStream()
        {
            MPosDebug.WriteLine("MPosDeviceDataProcessor initDataStream :  START");
            lock (_Locker)
            {
                _DataStream?.Dispose();
                _DataStream = null;
                _DataStream = new System.IO.MemoryStream();
                _DataStream.Position = 0;
            }
            MPosDebug.WriteLine("MPosDeviceDataProcessor initDataStream :  END");
        }

        /// <summary> 
        /// write data into the memory stream. 
        /// </summary> 
        /// <param name="data"> The data to be written to memory stream. </param> 
        public void writeData(byte[] data)
        {
            lock (_Locker)
            {
                MPosDebug.WriteLine("MPosDeviceDataProcessor onDataReadEvent : data in Hexa = " + MPosByteArrayHelper.hexaString(data));
                // Writes go to the current Position. Every swap of the stream leaves it positioned
                // at its end, so new data is appended after any bytes left over from an earlier
                // read.
                if ((data != null) && (_DataStream != null))
                {
                    _DataStream.Write(data, 0, data.Length);
                }
            }
        }        

        /// <summary> 
        /// get data from the memory data stream. 
        /// </summary> 
        /// <returns> The data read from memory data stream. </returns> 
        public async Task<byte[]> getDataFromMemoryStream(byte[] expectedData, int timeout = 2000)
        {
            MPosDebug.WriteLine("MPosDeviceDataProcessor getDataFromMemoryStream : _DataStream.Length-1 = " + (_DataStream?.Length ?? 0));
            // Returns the bytes before the first occurrence of expectedData and keeps the bytes
            // after it, dropping the pattern itself. If the pattern does not appear within timeout
            // milliseconds, the whole buffer is returned and cleared; an empty buffer gives null
            // and is left untouched.
            byte[] bytesToProcess = null;
            List<int> listIndex = null;
            var timer = new Stopwatch();

            timer.Start();

            do
            {
                await Task.Delay(10);
                // The stopwatch is paused while the buffer is copied and searched, and restarted
                // only if no match was found, so mostly the waiting time counts toward the
                // timeout.
                timer.Stop();
                // Polls every 10 ms over a full copy of the buffer, taken under the lock, looking
                // for each place where expectedData occurs.
                lock (_Locker)
                {
                    listIndex = MPosByteArrayHelper.searchBytePattern(expectedData, _DataStream.ToArray());
                }

                if (listIndex.Count<=0)
                {
                    if (timer.ElapsedMilliseconds > timeout)
                    {
                        MPosDebug.WriteLine("MPosDeviceDataProcessor getDataFromMemoryStream : TIME-OUT ");
                        break;
                    }
                    else
                    {
                        timer.Start();
                    }
                }
            } while (listIndex.Count <= 0);

            lock (_Locker)
            {
                if (_DataStream.Length == 0)
                {
                    MPosDebug.WriteLine("MPosDeviceDataProcessor getDataFromMemoryStream : no data read");
                    return null;
                }
                else
                {
                    byte[] tempByteArr = _DataStream.ToArray();
                    if (_DataStream != null)
                    {
                        _DataStream.Dispose();
                    }
                    _DataStream = new System.IO.MemoryStream();

                    if (listIndex.Count > 0)
                    {
                        // Example: with buffer A B X Y C and expectedData X Y, the first index is
                        // 2, so A B is returned and C is written back. Any later match stays
                        // inside the kept bytes for the next read.
                        bytesToProcess = tempByteArr.Take(listIndex.First()).ToArray();
                        var remainingData = tempByteArr.Skip(listIndex.First() + expectedData.Length).Take(tempByteArr.Length).ToArray();
                        _DataStream.Write(remainingData, 0, remainingData.Length);
                    }
                    else
                    {
                        // Reached only after a timeout, so the unmatched buffer is handed out
                        // whole.
                        bytesToProcess = tempByteArr;
                    }
                }
                
            }
            MPosDebug.WriteLine("MPosDeviceDataProcessor getDataFromMemoryStream : _DataStream.Length-2 = " + (_DataStream?.Length ?? 0));
            return bytesToProcess;
        }

        /// <summary> 
        /// get data from the memory data stream. 
        /// </summary> 
        /// <returns> The data read from memory data stream. </returns> 
        public async Task<byte[]> getDataFromMemoryStream(
            int expectedDataLength, 
            Action<byte[]> readEvent = null, 
            int timeout = 1500)
        {
            MPosDebug.WriteLine("MPosDeviceDataProcessor getDataFromMemoryStream : expectedDataLength = " + expectedDataLength + ", timeout = " + timeout);
            MPosDebug.WriteLine("MPosDeviceDataProcessor getDataFromMemoryStream : _DataStream.Length-1 = " + (_DataStream?.Length ?? 0));
            
            // Returns the first expectedDataLength bytes and keeps the rest. With
            // expectedDataLength zero or negative the loop ends only at the timeout, and the whole
            // buffer is then returned.
            var timer = new Stopwatch();
            timer.Start();
            // Position stands in for the number of buffered bytes, because writes and swaps leave
            // it at the end of the stream.
            while ((expectedDataLength <= 0) || (_DataStream.Position < expectedDataLength))
            {
                await Task.Delay(10);
                timer.Stop();
                if (timer.ElapsedMilliseconds > timeout)
                {                    
                    MPosDebug.WriteLine("MPosDeviceDataProcessor getDataFromMemoryStream : TIME-OUT ");
                    break;
                }               
                timer.Start();
            }

            byte[] bytesToProcess = null;
            lock (_Locker)
            {
                if (_DataStream.Length == 0)
                {                    
                    MPosDebug.WriteLine("MPosDeviceDataProcessor getDataFromMemoryStream : no data read");
                    return null;
                }
                else
                {
                    byte[] tempByteArr = _DataStream.ToArray();

                    if (_DataStream != null)
                    {
                        _DataStream.Dispose();
                    }
                    _DataStream = new System.IO.MemoryStream();

                    if (expectedDataLength > 0)
                    {
                        // Example: with expectedDataLength 4 and 6 bytes buffered, bytes 0 to 3
                        // are returned and bytes 4 and 5 become the new buffer. On a timeout with
                        // only 3 bytes, Take returns those 3 and the buffer ends empty.
                        bytesToProcess = tempByteArr.Take(expectedDataLength).ToArray();
                        var remainingData = tempByteArr.Skip(expectedDataLength).Take(tempByteArr.Length).ToArray();
                        _DataStream.Write(remainingData, 0, remainingData.Length);
                    }
                    else
                    {
                        bytesToProcess = tempByteArr;
                    }
                }         
            }

            // The callback runs after the lock is released and only when data was returned; the
            // early null return skips it.
            readEvent?.Invoke(bytesToProcess);
            
            MPosDebug.WriteLine("MPosDeviceDataProcessor getDataFromMemoryStream : _DataStream.Length-2 = " + (_DataStream?.Length ?? 0));
            return bytesToProcess;
        }
        #endregion

    }
}
