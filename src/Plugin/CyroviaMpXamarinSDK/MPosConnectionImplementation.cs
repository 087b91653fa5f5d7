/*
 * Manages one socket link to a device, TCP for Wi-Fi and Ethernet or RFCOMM for Bluetooth, and
 * passes what it reads to a data parser whose callbacks feed shared events. openAsync parses the
 * host and port and connects under a static semaphore. It then sends a first command through
 * startReadTask and starts a background loop that keeps reading and reconnects whenever the
 * connected flag is false. Writes go out in 1024-byte chunks with an optional per-device header,
 * or are held in a buffer while page or transaction mode is on. The semaphore, the read task and
 * all five events are static, so every instance shares them. Device ids reported by the parser
 * fill a sorted list that the id lookups poll.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading;
using System.Threading.Tasks;

using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Rfcomm;
using Windows.Networking;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;

using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    /// <summary>
    /// openAsync must succeed before reads or writes reach a socket, because readAsync returns null
    /// and writeAsync returns 0 while the socket field is null.
    /// </summary>
    internal class MPosConnectionImplementation : IMPosConnection
    {
        // ---------------------------------
        // Private
        // ---------------------------------
        // debug
        string _DebugId;
        // ---------------------------------
        // デバイス種別
        MPosDeviceType _DeviceType { get; set; }
        // ---------------------------------
        // データバッファ（書込み時／読取り時）
        public MPosDataParser _DataParser { get; private set; }
        // ---------------------------------
        // 通信先情報
        public MPosInterfaceType _ConnectionType { get; private set; }
        // コマンド方式
        public MPosCommandMode _CommandMode { get; set; }
        // ---------------------------------
        // IPアドレス
        string _HostAddress { get; set; }
        // ポート
        string _ServiceName { get; set; }
        // WiFiビルダー／ブルートゥースビルダーに指定した情報(IPアドレスor ポート / デバイス情報)
        public string _ConnectionInfo { get; set; }
        // ---------------------------------
        // ソケット
        StreamSocket _Streamsocket { get; set; }
        // ---------------------------------
        // 接続済み
        bool _IsConnected { get; set; }
        // データ書き込み中
        bool _WritingInProgress { get; set; }
        // ---------------------------------
        static SemaphoreSlim _SocketSemaphore = new SemaphoreSlim(1, 1);
        // ---------------------------------
        // 接続デバイスのIDリスト
        List<int> _DeviceIdList = new List<int>();
        // ---------------------------------
        public bool _PageModeInOut { get; set; }
        /// <summary>
        /// If the caller passes storeData, either this flag or _PageModeInOut makes writeAsync
        /// append data to _DataStored instead of sending it.
        /// </summary>
        public bool _TransactionModeInOut { get; set; }
        /// <summary>
        /// This event is static, like the other four, so a handler added through any instance
        /// receives notifications raised by every instance.
        /// </summary>
        static event Action<int[]> _DevListUpdateEvent;
        /// <summary>
        /// Raised with a device id and exactly four status bytes taken from the parser's status
        /// queue.
        /// </summary>
        static event Action<int, byte[]> _StatusUpdateEvent;
        /// <summary>
        /// Raised with a device id and all bytes drained from the parser's normal queue, for every
        /// id except the device-list id.
        /// </summary>
        static event Action<int, byte[]> _DataEvent;
        /// <summary>
        /// Raised by fireDisconnectedEvent, which runs only for the three socket error codes
        /// handled in onReadWriteErrorEvent.
        /// </summary>
        static event Action _DisconnectedEvent;
        /// <summary>
        /// Raised by fireConnectedEvent after each successful connectSocketAsync, and again by the
        /// read loop after it reconnects.
        /// </summary>
        static event Action _ConnectedEvent;
        // ---------------------------------
        // 受信タスク
        static Task _StatusEventTask = null;
        /// <summary>
        /// Together with _StatusEventTask, this holds the single background read loop;
        /// cancelAllTasks cancels and clears both, whichever instance started the loop.
        /// </summary>
        static CancellationTokenSource _StatusEventCts = null;
        // ---------------------------------

        public MPosConnectionImplementation(MPosInterfaceType connectionType, string connectionInfo, int commandMode) 
        {
            // The id from DebugHelper is passed to most log calls of this instance.
            _DebugId = DebugHelper.GetId(this);

            _ConnectionType = connectionType;
            _CommandMode = (MPosCommandMode)commandMode;

            // A null or empty connectionInfo leaves _ConnectionInfo unset, and openAsync reads it
            // when it parses the address.
            if (String.IsNullOrEmpty(connectionInfo) == false)
            {
                _ConnectionInfo = connectionInfo;
            }

            // The integer is cast without a range check; a parser is created only for the two
            // listed modes, and any other value leaves _DataParser null.
            switch ((MPosCommandMode)commandMode)
            {
                case MPosCommandMode.MPOS_COMMAND_MODE_BGATE:
                    // Both parser kinds get the same two callbacks: status bytes go to
                    // onStatusDataQueueUpdateEvent and other bytes to
                    // onNormalDataQueueUpdateEvent, each with the device id the parser reports.
                    _DataParser = new MPosBgateDataParser(onStatusDataQueueUpdateEvent, onNormalDataQueueUpdateEvent);
                    break;
                case MPosCommandMode.MPOS_COMMAND_MODE_DIRECT:
                    _DataParser = new MPosDataParser(onStatusDataQueueUpdateEvent, onNormalDataQueueUpdateEvent);
                    break;
            }
        }

        // --------------------------------------------------------------------------
        // 接続済み確認
        // --------------------------------------------------------------------------
        public bool isConnected() {
            // This returns the flag as last set by fireConnectedEvent, fireDisconnectedEvent,
            // closeSocket or openAsync; it does not check the socket itself.
            return _IsConnected;
        }

        // --------------------------------------------------------------------------
        // 接続
        // --------------------------------------------------------------------------
        public async Task<bool> openAsync(MPosDeviceType deviceType, uint timeout = 3)
        {
            MPosDebug.WriteLine("ConnectionImplementation openAsync : START");

            // 接続対象のタイプを記録しておく
            _DeviceType = deviceType;

            // すでに開いている場合
            MPosDebug.WriteLine("ConnectionImplementation openAsync : _IsConnected = " + _IsConnected);
            // An open connection is returned as it is, but _DeviceType has already been replaced
            // by the new argument, and that changes how readAsync flags incoming data for the
            // parser.
            if (_IsConnected == true)
            {
                MPosDebug.WriteLine("ConnectionImplementation openAsync : END", _DebugId);
                return _IsConnected;
            }

            // 接続先IPアドレス(IPアドレス[:ポート])／Bluetoothデバイス情報(名称#アドレス)
            switch (_ConnectionType)
            {
                case MPosInterfaceType.MPOS_INTERFACE_WIFI:
                    _HostAddress = _ConnectionInfo;
                    _ServiceName = "9100";
                    if (_ConnectionInfo.Contains(":"))
                    {
                        string[] ipArr = _ConnectionInfo.Split(':');
                        _HostAddress = ipArr[0];
                        _ServiceName = ipArr[1];
                    }
                    break;
                case MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH:
                    // For Bluetooth the whole string is passed on as hostName. connectSocketAsync
                    // resolves it to an RFCOMM service and falls back to service name "1" only
                    // when no device id is found.
                    _HostAddress = _ConnectionInfo;
                    _ServiceName = "1";
                    break;
                case MPosInterfaceType.MPOS_INTERFACE_ETHERNET:
                    // Ethernet uses the same host and port parsing and the same default port as
                    // the Wi-Fi case.
                    _HostAddress = _ConnectionInfo;
                    _ServiceName = "9100";
                    if (_ConnectionInfo.Contains(":"))
                    {
                        string[] ipArr = _ConnectionInfo.Split(':');
                        _HostAddress = ipArr[0];
                        _ServiceName = ipArr[1];
                    }
                    break;
            }
            MPosDebug.WriteLine("ConnectionImplementation openAsync : _HostAddress = " + _HostAddress, _DebugId);
            MPosDebug.WriteLine("ConnectionImplementation openAsync : _ServiceName = " + _ServiceName, _DebugId);

            // The value -1 stays only if connectSocketAsync throws past its own catch; its return
            // codes are 0, 1000 and 5001.
            int result = -1;
            try
            {
                // The static semaphore makes this connect wait for closeSocket calls from any
                // instance, and the reverse. SemaphoreSlim is not reentrant, so nothing inside
                // this block may call closeSocket.
                await _SocketSemaphore.WaitAsync();
                result = await connectSocketAsync(_HostAddress, _ServiceName, timeout);
                if (result == 0)
                {
                    // 受信タスク起動
                    if (await startReadTask(deviceType) == true)
                    {
                        // 接続完了
                        _IsConnected = true;
                    }
                    else
                    {
                        // connectSocketAsync already set the flag, so it is cleared here for the
                        // cleanup below.
                        _IsConnected = false;
                    }
                }
                else
                {
                    MPosDebug.WriteLine("ConnectionImplementation openAsync : connectSocketAsync failed. result = " + result, _DebugId);
                    // Returning inside the try still runs the finally, so the semaphore is
                    // released; on the 1000 path connectSocketAsync has already disposed the
                    // socket and set the field to null.
                    return false;
                }
            }
            finally
            {
                _SocketSemaphore.Release();
            }

            // 接続処理に失敗した場合は念の為切断しておく
            if (_IsConnected == false)
            {
                // 送信待ち・受信待ちバッファクリア
                // 初期化
                cancelAllTasks();
                // This cleanup comes after the finally because closeSocket waits on the same
                // semaphore and would block forever if it were called while the semaphore is held.
                await closeSocket();
            }

            MPosDebug.WriteLine("ConnectionImplementation openAsync : _IsConnected = " + _IsConnected, _DebugId);
            MPosDebug.WriteLine("ConnectionImplementation openAsync : END", _DebugId);

            return _IsConnected;
        }

        // --------------------------------------------------------------------------
        // 接続(Bluetooth:RFCOMM/Ethernet:TCP)
        // --------------------------------------------------------------------------
        async Task<int> connectSocketAsync(string hostName, string serviceName, uint timeout)
        {
            // Result codes: 0 means connected, 1000 means the connect failed or timed out, and
            // 5001 means the Bluetooth check said no. Both paths of the inner try overwrite the
            // starting value.
            int result = 1000;

            MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : START");
            MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : hostName = " + hostName + ", serviceName = " + serviceName);

            try
            {
                // Links other than Bluetooth skip the check and keep true. An exception thrown by
                // the check is only logged, so the connect attempt goes ahead as if permitted.
                bool enabledStatusBluetooth = true;
                if (_ConnectionType == MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH)
                {
                    // Bluetoothの場合は接続先のデバイス情報が取得できるか確認する
                    enabledStatusBluetooth = await MPosRfcommBluetoothHelper.checkBluetoothPermission(hostName);
                }

                if (enabledStatusBluetooth == false)
                {
                    // Bluetoothの権限がない場合
                    MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : NO PERMISSION", _DebugId);
                    MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : END", _DebugId);
                    return 5001;
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : ex = " + ex.Message, _DebugId);
            }

            try
            {
                try
                {
                    // BluetoothのRfcommサービスを取得する
                    string deviceid = null;
                    RfcommDeviceService rfcommDeviceService = null;

                    MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : SocketSemaphore BEFORE ENTER", _DebugId);
                    MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : SocketSemaphore ENTERED", _DebugId);
                    // ソケット準備
                    if (_Streamsocket != null)
                    {
                        // A socket left from an earlier attempt is disposed and replaced, so each
                        // attempt starts with a new StreamSocket.
                        _Streamsocket.Dispose();
                    }
                    _Streamsocket = new StreamSocket();
                    // This buffer size equals the 1024-byte chunk size used by writeSocketAsync.
                    _Streamsocket.Control.OutboundBufferSizeInBytes = 1024;

                    if (_ConnectionType == MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH)
                    {
                        // If the name resolves to a device id, the device's Serial Port service
                        // list is read without the cache and its first entry is used; an empty
                        // list throws here and ends in result 1000.
                        deviceid = await MPosRfcommBluetoothHelper.getRfcommId(hostName);
                        if (deviceid != null)
                        {
                            var device = await BluetoothDevice.FromIdAsync(deviceid);
                            var services = await device.GetRfcommServicesForIdAsync(RfcommServiceId.FromUuid(RfcommServiceId.SerialPort.Uuid), BluetoothCacheMode.Uncached);
                            rfcommDeviceService = services.Services[0];
                        }
                    }

                    using (CancellationTokenSource cts = new CancellationTokenSource())
                    {
                        // The timeout is in seconds: the default 3 becomes 3000 ms. When it
                        // expires, AsTask throws, and the catch below turns that into result 1000.
                        cts.CancelAfter((int)timeout * 1000);

                        // 接続
                        MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : ConnectAsync-1", _DebugId);
                        if (_ConnectionType == MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH)
                        {
                            if (rfcommDeviceService != null)
                            {
                                await _Streamsocket.ConnectAsync(rfcommDeviceService.ConnectionHostName, rfcommDeviceService.ConnectionServiceName).AsTask(cts.Token);
                            }
                            else
                            {
                                // Without a resolved RFCOMM service, the raw string and service
                                // name "1" from openAsync are tried directly.
                                await _Streamsocket.ConnectAsync(new HostName(hostName), serviceName).AsTask(cts.Token);
                            }
                        }
                        else
                        {
                            await _Streamsocket.ConnectAsync(new HostName(hostName), serviceName).AsTask(cts.Token);
                        }
                        MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : ConnectAsync-2", _DebugId);
                    }

                    MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : Information.LocalAddress = " + _Streamsocket.Information.LocalAddress, _DebugId);
                    MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : Information.LocalPort = " + _Streamsocket.Information.LocalPort, _DebugId);
                    MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : Information.RemoteHostName = " + _Streamsocket.Information.RemoteHostName, _DebugId);
                    MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : Information.RemoteAddress = " + _Streamsocket.Information.RemoteAddress, _DebugId);
                    MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : Information.RemotePort = " + _Streamsocket.Information.RemotePort, _DebugId);
                    MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : Information.RemoteServiceName = " + _Streamsocket.Information.RemoteServiceName, _DebugId);
                    MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : OutboundBufferSizeInBytes = " + _Streamsocket.Control.OutboundBufferSizeInBytes, _DebugId);
                    MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : NoDelay = " + _Streamsocket.Control.NoDelay, _DebugId);
                    await Task.Delay(100);

                    // From here on, isConnected reports true and the connected handlers have
                    // already run, before openAsync has started the read loop.
                    fireConnectedEvent();

                    result = 0;

                }
                catch (Exception ex)
                {
                    result = 1000;
                    MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : ex = " + ex.Message + ", ex.HResult = " + ex.HResult, _DebugId);
                    // Disposing the failed socket and setting the field to null makes readAsync,
                    // readSocketAsync and writeAsync return at once at their null checks.
                    if (_Streamsocket != null)
                    {
                        _Streamsocket.Dispose();
                    }
                    _Streamsocket = null;
                }
            }
            finally
            {
                MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : SocketSemaphore LEAVE");
            }

            MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : END", _DebugId);

            return result;
        }

        // --------------------------------------------------------------------------
        // 切断
        // --------------------------------------------------------------------------
        public async Task<bool> closeAsync(uint timeout = 3)
        {
            MPosDebug.WriteLine("ConnectionImplementation closeAsync : START");

            // In BGATE mode, a device count above zero from the builder makes this return true at
            // once; the socket, the read loop and isConnected stay as they are.
            if (_CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                if (MPosConnectionBuilderImplementation.GetDeviceCount() > 0)
                {
                    MPosDebug.WriteLine("ConnectionImplementation closeAsync : END");
                    return true;
                }
                MPosDebug.WriteLine("ConnectionImplementation closeAsync : other device is using: count = " + MPosConnectionBuilderImplementation.GetDeviceCount());
            }

            // 送信待ち・受信待ちバッファクリア
            // 初期化
            cancelAllTasks();

            // The read loop is cancelled first because, once closeSocket sets _IsConnected to
            // false, a running loop would treat the link as dropped and reconnect.
            Task<bool> closeTask = closeSocket();

            MPosDebug.WriteLine("ConnectionImplementation closeAsync : END");

            // This is always true, because closeSocket has no failing return path.
            return await closeTask;
        }

        // --------------------------------------------------------------------------
        // 切断(Bluetooth:RFCOMM/Ethernet:TCP)
        // --------------------------------------------------------------------------
        async Task<bool> closeSocket()
        {
            MPosDebug.WriteLine("ConnectionImplementation closeSocket : START");

            try
            {
                // A 250 ms wait comes before the semaphore is taken and another comes inside the
                // finally before it is released, so each close holds off other connects and closes
                // for at least that long.
                await Task.Delay(250);

                await _SocketSemaphore.WaitAsync();

                // Data held back by page or transaction mode is dropped here and never sent.
                _DataStored = null;
                _IsConnected = false;

                MPosDebug.WriteLine("ConnectionImplementation closeSocket : Semaphore ENTER", _DebugId);

                // Rfcomm&Bluetooth で使用しているソケットの終了
                if (_Streamsocket != null)
                {
                    MPosDebug.WriteLine("ConnectionImplementation closeSocket : _streamsocket Dispose", _DebugId);
                    _Streamsocket.Dispose();
                    // With the field set to null, readAsync and writeAsync stop at their null
                    // checks until a new connect creates a socket.
                    _Streamsocket = null;
                }
            }
            finally
            {
                MPosDebug.WriteLine("ConnectionImplementation closeSocket : Semaphore LEAVE", _DebugId);

                await Task.Delay(250);

                _SocketSemaphore.Release();
            }

            MPosDebug.WriteLine("ConnectionImplementation closeSocket : END", _DebugId);

            return true;
        }

        // --------------------------------------------------------------------------
        // 読取
        // --------------------------------------------------------------------------
        public async Task<byte[]> readAsync(uint timeoutInmilliseconds = 3000)
        {
            MPosDebug.WriteLine("ConnectionImplementation readAsync : START", _DebugId);

            // 返却するバッファ
            byte[] readResult = null;

            // Returns null when there is no socket, when nothing was read, or on timeout or error;
            // otherwise it returns the received bytes.
            if (_Streamsocket == null)
            {
                MPosDebug.WriteLine("ConnectionImplementation readAsync : Socket is null", _DebugId);
                MPosDebug.WriteLine("ConnectionImplementation readAsync : END", _DebugId);
                return null;
            }

            // 受信データをパーサーに渡す
            await readSocketAsync((readData) => {
                // A new array receives the bytes. That same array is both queued in the parser and
                // returned, so the caller and the parser share it.
                readResult = new byte[readData.Length];
                System.Buffer.BlockCopy(readData, 0, readResult, 0, readData.Length);

                bool isAddMPosStatus = false;
                // Only label-printer connections pass true as the parser's isAddMPosStatus flag;
                // every other device type passes false.
                if (this._DeviceType == MPosDeviceType.MPOS_DEVICE_LABEL_PRINTER)
                {
                    isAddMPosStatus = true;
                }

                _DataParser.dataEnqueue(readResult, isAddMPosStatus);
            }, timeoutInmilliseconds);

            MPosDebug.WriteLine("ConnectionImplementation readAsync : END", _DebugId);

            return readResult;
        }

        // --------------------------------------------------------------------------
        // 読取(Bluetooth:RFCOMM/Ethernet:TCP)
        // --------------------------------------------------------------------------
        async Task<int> readSocketAsync(Action<byte[]> resultAction, uint timeoutInmilliseconds = 3000)
        {
            MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : START", _DebugId);
            MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : timeoutInmilliseconds = " + timeoutInmilliseconds, _DebugId);

            // Returns the number of bytes handed to resultAction, or 0 when the socket is null,
            // nothing arrived, or the load failed.
            int result = 0;

            if (_Streamsocket == null)
            {
                MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : _streamsocket is null", _DebugId);
                MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : END", _DebugId);
                return result;
            }

            // Each read starts with a fixed 100 ms wait, so with the read loop's 20 ms pause one
            // loop pass takes at least 120 ms.
            await Task.Delay(100);

            using (DataReader dataReader = new DataReader(_Streamsocket.InputStream))
            {
                // With Partial, LoadAsync completes as soon as some bytes are available and
                // returns up to 4096, instead of waiting for the full 4096.
                dataReader.InputStreamOptions = InputStreamOptions.Partial;

                using (CancellationTokenSource cts = new CancellationTokenSource())
                {
                    //timeout値が有効な場合は、その時間を設定
                    //リトライなしの場合はtimeoutを0として指定するため、タイムアウトしないようにする
                    if (timeoutInmilliseconds > 0)
                    {
                        cts.CancelAfter((int)timeoutInmilliseconds);
                    }

                    try
                    {
                        uint inBufferCnt = 0;

                        MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : LoadAsync-1", _DebugId);
                        // The token is attached only when a timeout is set. dataReadTask passes 0,
                        // so its read waits until data arrives or the stream fails.
                        if (timeoutInmilliseconds > 0)
                        {
                            inBufferCnt = await dataReader.LoadAsync(4096).AsTask(cts.Token);
                        }
                        else
                        {
                            inBufferCnt = await dataReader.LoadAsync(4096);
                        }
                        MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : LoadAsync-2", _DebugId);

                        MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : inBufferCnt = " + inBufferCnt, _DebugId);
                        // A load of 0 bytes skips the callback, so result stays 0 and readAsync
                        // returns null.
                        if (inBufferCnt > 0)
                        {
                            byte[] data = new byte[inBufferCnt];
                            MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : ReadBytes-1", _DebugId);
                            dataReader.ReadBytes(data);
                            MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : ReadBytes-2", _DebugId);
                            MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : hexaString = " + MPosByteArrayHelper.hexaString(data), _DebugId);
                            resultAction(data);

                            result = data.Length;
                        }
                    }
                    catch (Exception ex)
                    {
                        MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : onReadWriteErrorEvent");
                        // Only the three error codes in onReadWriteErrorEvent mark the link as
                        // dropped; any other error just ends this read with 0.
                        onReadWriteErrorEvent((uint)ex.HResult, ex.Message);
                        // Detaching before the reader is disposed keeps the socket's input stream
                        // open, because disposing a DataReader otherwise closes the stream it
                        // wraps.
                        dataReader.DetachStream();
                        if (ex is TaskCanceledException)
                        {
                            MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : System.Threading.Tasks.TaskCanceledException");
                        }
                    }
                }

                // This runs on the success path too, so the stream is detached before the using
                // block disposes the reader.
                dataReader.DetachStream();
            }

            MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : END", _DebugId);

            return result;
        }

        // --------------------------------------------------------------------------
        // 書込
        // --------------------------------------------------------------------------
        public async Task<int> writeAsync(int deviceId, byte[] data, bool storeData = true, bool addHeader = true, uint timeoutInmilliseconds = 3000)
        {
            MPosDebug.WriteLine("ConnectionImplementation writeAsync : START", _DebugId);
            // A null socket or null data returns 0 without buffering anything.
            if ((_Streamsocket == null) || (data == null))
            {
                MPosDebug.WriteLine("ConnectionImplementation writeAsync : Socket is null or data is null", _DebugId);
                MPosDebug.WriteLine("ConnectionImplementation writeAsync : END", _DebugId);
                return 0;
            }

            MPosDebug.WriteLine("ConnectionImplementation writeAsync : data.length = " + data.Length, _DebugId);

            MPosDebug.WriteLine("ConnectionImplementation writeAsync : _CommandMode = " + _CommandMode, _DebugId);
            MPosDebug.WriteLine("ConnectionImplementation writeAsync : _PageModeInOut = " + _PageModeInOut + " _TransactionModeInOut = " + _TransactionModeInOut, _DebugId);
            // Buffering needs storeData plus page or transaction mode. Nothing is sent, and the
            // full input length is reported as written. Example: 10 stored bytes plus a 5-byte
            // call give a 15-byte buffer and a return of 5.
            if ((_TransactionModeInOut && storeData) || (_PageModeInOut && storeData))
            {
                // データを結合
                if (_DataStored != null)
                {
                    byte[] tempData = new byte[_DataStored.Length + data.Length];
                    System.Buffer.BlockCopy(_DataStored, 0, tempData, 0, _DataStored.Length);
                    System.Buffer.BlockCopy(data, 0, tempData, _DataStored.Length, data.Length);
                    _DataStored = tempData;
                }
                else
                {
                    // The first call keeps the caller's array itself rather than a copy, until the
                    // next append replaces it with a new array.
                    _DataStored = data;
                }
                MPosDebug.WriteLine("ConnectionImplementation writeAsync : Data size to add  (" + data.Length + ") bytes", _DebugId);
                MPosDebug.WriteLine("ConnectionImplementation writeAsync : stored data size to add  (" + _DataStored.Length + ") bytes", _DebugId);
                MPosDebug.WriteLine("ConnectionImplementation writeAsync : END", _DebugId);
                return data.Length;
            }

            // Otherwise the data is sent now, and the returned count covers payload bytes only;
            // header bytes are not counted.
            int bytesWritten = await writeSocketAsync(deviceId, data, addHeader, timeoutInmilliseconds);
            MPosDebug.WriteLine("ConnectionImplementation writeAsync : bytesWritten = " + bytesWritten, _DebugId);
            MPosDebug.WriteLine("ConnectionImplementation writeAsync : END", _DebugId);

            return bytesWritten;
        }

        // --------------------------------------------------------------------------
        // 書込(Bluetooth:RFCOMM/Ethernet:TCP)
        // --------------------------------------------------------------------------
        async Task<int> writeSocketAsync(int deviceId, byte[] data, bool addHeader, uint timeoutInmilliseconds)
        {
            MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : START", _DebugId);
            MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : timeoutInmilliseconds = " + timeoutInmilliseconds, _DebugId);
            if ((_Streamsocket == null) || (data == null))
            {
                MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : _Streamsocket is null or data is null", _DebugId);
                MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : END", _DebugId);
                return 0;
            }

            int writtenBytes = 0;
            int totalWrittenBytes = 0;
            int index = 0;
            int restCount = data.Length;
            int mPosHeaderLength = 0;
            // The flag is set while chunks go out so that connectableStateTask skips its probe. It
            // is cleared after the loop on every path, because the catch below does not rethrow.
            _WritingInProgress = true;

            // Data goes out in chunks of at most 1024 bytes. Example: 2500 bytes go as 1024, 1024
            // and 452, and index and restCount move by each chunk's count.
            while (restCount > 0)
            {
                byte[] wVal = null;

                int nWriteLen = 0;
                MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : nRestCount = " + restCount, _DebugId);
                if (1024 < restCount)
                {
                    nWriteLen = 1024;
                }
                else
                {
                    nWriteLen = restCount;
                }

                // Skip and Take copy the chunk starting at index into a new array, so the caller's
                // array is left unchanged.
                wVal = data.Skip(index).Take(nWriteLen).ToArray();

                // Framing applies only when addHeader is set and deviceId is below 255.
                // startReadTask passes addHeader false, so its command goes out unframed.
                if ((addHeader == true) && (deviceId < 255))
                {
                    if (_CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
                    {
                        // In BGATE mode each chunk is wrapped as a page: a start command, then the
                        // chunk with the header from addMPosHeaderData, then an end command, all
                        // for the same device id.
                        wVal = MPosByteArrayHelper.concat(new byte[][] { // start
                            MPosBgateCmdBuilder.getPageStartEndCmd((uint)deviceId, BgateMultiConnectionPage.START),
                            // payload
                            MPosBgateCmdBuilder.addMPosHeaderData((uint)deviceId, wVal),
                            // end
                            MPosBgateCmdBuilder.getPageStartEndCmd((uint)deviceId, BgateMultiConnectionPage.END)
                        });
                    }
                    else
                    {
                        // The header carries the length of this chunk, which follows it.
                        int length = wVal.Length;

                        // The chunk length is split into four bytes by powers of 256. Example: a
                        // 1024-byte chunk gives len0 0, len1 0, len2 4, len3 0, which the header
                        // carries as 00 04 00 00.
                        var len0 = length / 16777216;
                        var len0Remain = length % 16777216;
                        var len1 = len0Remain / 65536;
                        var len1Remain = len0Remain % 65536;
                        var len2 = len1Remain / 256;
                        var len3 = len1Remain % 256;

                        byte[] header = new byte[] {
                            0x08,   // 0x08:固定データ
                            // header
                            0x7e,   // 0x7e:固定データ
                            0x64,   // 0x64:固定データ
                            // デバイスID
                            (byte)deviceId,
                            // dataLen(下位バイトから)
                            (byte)len3,
                            (byte)len2,
                            (byte)len1,
                            (byte)len0
                        };

                        // The header goes in front of the chunk, so the framed array is eight
                        // bytes longer than the payload.
                        wVal = MPosByteArrayHelper.concat(new byte[][] { // header
                            header,
                            // payload
                            wVal
                        });
                    }
                    // This is recomputed for every chunk, and the log after the loop shows the
                    // value from the last chunk.
                    mPosHeaderLength = wVal.Length - nWriteLen;
                }

                // Each chunk uses its own DataWriter, which is detached before disposal so the
                // socket's output stream stays open for the next chunk and later writes.
                using (DataWriter dataWriter = new DataWriter(_Streamsocket.OutputStream))
                {
                    using (CancellationTokenSource cts = new CancellationTokenSource())
                    {
                        // The timeout covers StoreAsync only; FlushAsync below runs without a
                        // token.
                        cts.CancelAfter((int)timeoutInmilliseconds);
                        try
                        {
                            dataWriter.WriteBytes(wVal);

                            // StoreAsync returns how many bytes of wVal were committed to the
                            // stream.
                            writtenBytes = (int)await dataWriter.StoreAsync().AsTask(cts.Token);
                            await dataWriter.FlushAsync();

                            MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : writtenBytes = " + writtenBytes, _DebugId);

                            // When a framed chunk is fully stored, its header bytes (22 in hub mode,
                            // 8 in direct mode) are taken off the count. The count then advances
                            // index and restCount by the payload instead of the framed length. A
                            // partial store is counted as is.
                            if ((addHeader == true) && (deviceId < 255))
                            {
                                if (writtenBytes == wVal.Length)
                                {
                                    writtenBytes -= mPosHeaderLength;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : onReadWriteErrorEvent");
                            onReadWriteErrorEvent((uint)ex.HResult, ex.Message);

                            dataWriter.DetachStream();

                            MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : ex = " + ex.Message + ", ex.HResult = " + ex.HResult.ToString("X2"), _DebugId);

                            // 送信失敗のため、ループから抜ける
                            writtenBytes = 0;
                            // With zero written for this chunk and nothing left, the loop ends, so
                            // the return covers only the payload bytes stored before the failure.
                            restCount = 0;
                        }
                    }

                    dataWriter.DetachStream();
                }

                totalWrittenBytes += writtenBytes;

                index += writtenBytes;
                restCount -= writtenBytes;

                wVal = null;
            }

            _WritingInProgress = false;

            MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : total writtenBytes = " + totalWrittenBytes + ", mPosHeaderLength = " + mPosHeaderLength, _DebugId);

            MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : END", _DebugId);

            // A full send returns data.Length whether framed or not, because header bytes were
            // taken off each full chunk; anything less means a partial store or an error.
            return totalWrittenBytes;
        }

        // --------------------------------------------------------------------------
        // 接続可能になるデバイスIDを待つ
        // --------------------------------------------------------------------------
        async Task<int> waitForDeviceIdToBeAdded(uint timeout = 1000)
        {
            // If the list already holds ids, the current count is returned at once; otherwise the
            // list is polled every 10 ms.
            if (_DeviceIdList.Count == 0)
            {
                // 接続可能ポートが空になったら設定されるまで待機
                System.Diagnostics.Stopwatch s = new System.Diagnostics.Stopwatch();
                s.Start();
                // Only the device-list branch of onNormalDataQueueUpdateEvent fills the list, so
                // this wait depends on the read loop receiving that reply. Example: with the
                // default 1000 ms and no reply, about 100 polls pass before 0 is returned.
                while (_DeviceIdList.Count == 0)
                {
                    await Task.Delay(10);
                    s.Stop();
                    if (s.ElapsedMilliseconds > timeout)
                    {
                        MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : TIME-OUT", _DebugId);
                        return 0;
                    }
                    s.Start();
                }
                s = null;
            }
            return this._DeviceIdList.Count;
        }

        // --------------------------------------------------------------------------
        // 接続しているデバイスIDを取得
        // --------------------------------------------------------------------------
        public int[] getAllDeviceId() {
            // Returns a copy, so callers cannot change the list; the ids come in the ascending
            // order the device-list handler stores.
            return _DeviceIdList.ToArray();
        }

        // --------------------------------------------------------------------------
        // 指定されたデバイス種別に応じて接続可能なデバイスIDを取得する
        // （デバイス種別と指定デバイスID種別の組み合わせが間違っていても処理を実施する）
        // --------------------------------------------------------------------------
        public async Task<int> getLowestDeviceId(uint timeout = 1500, Object deviceType = null)
        {
            MPosDebug.WriteLine("ConnectionImplementation getLowestDeviceId : START");

            int deviceCount;
            // Without a device type, the first id is returned, and it is the lowest because the
            // list is stored sorted.
            if (deviceType == null)
            {
                // 接続先バッファに登録されるまで一定時間スリープする
                deviceCount = await waitForDeviceIdToBeAdded(timeout);
                if (deviceCount > 0)
                {
                    var devId = this._DeviceIdList.First();
                    MPosDebug.WriteLine("ConnectionImplementation getLowestDeviceId : id = " + devId);
                    MPosDebug.WriteLine("ConnectionImplementation getLowestDeviceId : END");
                    return devId;
                }
            }

            // 指定デバイスIDの検索範囲を切り分ける
            int lowestDevId = -1;
            int startIndex = 0;
            int endIndex = 0;

            // If the null-type wait timed out, the code gets here and waits a second time; with
            // both indexes still at 0 the filter matches nothing and -1 is returned.
            deviceCount = await waitForDeviceIdToBeAdded(timeout);
            if (deviceCount > 0)
            {
                // デバイスの接続可能ポート数を取得する
                if (deviceType is MPosDeviceLabelPrinterImplementation)
                {
                    startIndex = 1;
                    endIndex = 10;
                }
                else if (deviceType is MPosDevicePrinterImplementation)
                {
                    startIndex = 10;
                    endIndex = 20;
                }
                else if (deviceType is MPosControllerScannerImplementation)
                {
                    startIndex = 40;
                    endIndex = 50;
                }
                else if (deviceType is MPosControllerBCDImplementation)
                {
                    startIndex = 110;
                    endIndex = 120;
                }
                else if (deviceType is MPosControllerUSBSerialImplementation)
                {
                    startIndex = 120;
                    endIndex = 130;
                }
            }
            // An unmatched type or an empty list leaves both indexes at 0, so no id passes the
            // filter and the result is -1.
            var filteredDeviceIDlist = from x in this._DeviceIdList
                                       where x >= startIndex && x < endIndex
                                       select x;
            lowestDevId = filteredDeviceIDlist.Count() > 0 ? filteredDeviceIDlist.First() : -1;

            MPosDebug.WriteLine("ConnectionImplementation getLowestDeviceId : devId = " + lowestDevId);
            MPosDebug.WriteLine("ConnectionImplementation getLowestDeviceId : END");
            return lowestDevId;
        }

        // --------------------------------------------------------------------------
        // 指定されたデバイス種別に応じて接続可能なデバイスIDが有効確認する
        // （デバイス種別と指定デバイスID種別の組み合わせが間違っていても処理を実施する）
        // --------------------------------------------------------------------------
        public async Task<bool> isAvailableDeviceId(Object deviceType, uint deviceId, uint timeout = 1000)
        {
            MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : START", _DebugId);
            MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : deviceId = " + deviceId, _DebugId);

            bool result = false;
            // Id 0 and ids of 255 and above return false before any waiting.
            if ((deviceId == 0) || (deviceId >= 255))
            {
                MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : END", _DebugId);
                return result;
            }

            // 接続先バッファに登録されるまで一定時間スリープする
            int deviceCount = await waitForDeviceIdToBeAdded(timeout);
            // Ids outside the five ranges below always give false here.
            if (deviceCount > 0)
            {
                // デバイスの接続可能ポート数を取得する
                if ((deviceId >= 1) && (deviceId <= 9)) // MPOS_DEVICEID_LABEL_PRINTER_START ～ MPOS_DEVICEID_LABEL_PRINTER_END
                {
                    MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : Label Printer, deviceId = " + deviceId, _DebugId);
                    // In each branch, true needs both the device object's class for that id range
                    // and the id's presence in the current list; the right id with the wrong
                    // object type gives false.
                    var p = (deviceType as MPosDeviceLabelPrinterImplementation);
                    result = (p != null) && (this._DeviceIdList.Any(x => x == deviceId));
                }
                else if ((deviceId >= 10) && (deviceId <= 19)) // MPOS_DEVICEID_POS_PRINTER_START ～ MPOS_DEVICEID_POS_PRINTER_END
                {
                    MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : POS Printer, deviceId = " + deviceId, _DebugId);
                    var p = (deviceType as MPosDevicePrinterImplementation);
                    result = (p != null) && (this._DeviceIdList.Any(x => x == deviceId));
                }
                else if ((deviceId >= 40) && (deviceId <= 49)) // MPOS_DEVICEID_CONTROLLER_SCANNER_START ～ MPOS_DEVICEID_CONTROLLER_SCANNER_END
                {
                    MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : Barcode Scanner, deviceId = " + deviceId, _DebugId);
                    var p = (deviceType as MPosControllerScannerImplementation);
                    result = (p != null) && (this._DeviceIdList.Any(x => x == deviceId));
                }
                else if ((deviceId >= 110) && (deviceId <= 119)) // MPOS_DEVICEID_CONTROLLER_BCD_START ～ MPOS_DEVICEID_CONTROLLER_BCD_END
                {
                    MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : BCD, deviceId = " + deviceId, _DebugId);
                    var p = (deviceType as MPosControllerBCDImplementation);
                    result = (p != null) && (this._DeviceIdList.Any(x => x == deviceId));
                }
                else if ((deviceId >= 120) && (deviceId <= 129)) // MPOS_DEVICEID_CONTROLLER_USBSERIAL_START ～ MPOS_DEVICEID_CONTROLLER_USBSERIAL_END
                {
                    MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : USB Serial, deviceId = " + deviceId, _DebugId);
                    var p = (deviceType as MPosControllerUSBSerialImplementation);
                    result = (p != null) && (this._DeviceIdList.Any(x => x == deviceId));
                }
            }

            MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : result = " + result, _DebugId);
            MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : END", _DebugId);

            return result;
        }

        // --------------------------------------------------------------------------
        // イベント通知
        // --------------------------------------------------------------------------
        #region Port change event

        public void addDataReadEvent(Action<int, byte[]> dataDelegate)
        {
            MPosDebug.WriteLine("ConnectionImplementation addDataReadEvent", _DebugId);

            // Removing before adding keeps one registration per delegate, even if this is called
            // again. Because the event is static, the handler stays registered across instances
            // until it is removed.
            removeDataReadEvent(dataDelegate);
            _DataEvent += dataDelegate;
        }

        public void removeDataReadEvent(Action<int, byte[]> dataDelegate)
        {
            MPosDebug.WriteLine("ConnectionImplementation removeDataReadEvent", _DebugId);

            // The null check only skips removal when no handler is set; removing a delegate that
            // was never added leaves the event as it is.
            if (_DataEvent != null)
            {
                _DataEvent -= dataDelegate;
            }
        }

        public void removeDisconnectedEvent(Action disconnectedDelegate)
        {
            MPosDebug.WriteLine("ConnectionImplementation removeDisconnectedEvent", _DebugId);

            if (_DisconnectedEvent != null)
            {
                _DisconnectedEvent -= disconnectedDelegate;
            }
        }

        public void addDisconnectedEvent(Action disconnectedDelegate)
        {
            MPosDebug.WriteLine("ConnectionImplementation addDisconnectedEvent", _DebugId);

            // The same remove-then-add pattern as addDataReadEvent, so a repeat call does not make
            // the handler run twice.
            removeDisconnectedEvent(disconnectedDelegate);
            _DisconnectedEvent += disconnectedDelegate;
        }

        public void addStatusUpdateEvent(Action<int, byte[]> statusDelegate)
        {
            MPosDebug.WriteLine("ConnectionImplementation addStatusUpdateEvent", _DebugId);

            // 重複登録になるため削除してから追加する
            removeStatusUpdateEvent(statusDelegate);
            _StatusUpdateEvent += statusDelegate;
        }

        public void addDeviceListUpdateEvent(Action<int[]> devListDelegate)
        {
            MPosDebug.WriteLine("ConnectionImplementation addDeviceListUpdateEvent");
            // Remove then add, so a device-list handler is never registered twice by repeat calls.
            removeDeviceListUpdateEvent(devListDelegate);
            _DevListUpdateEvent += devListDelegate;
        }

        public void addConnectedEvent(Action connectedDelegate)
        {
            MPosDebug.WriteLine("ConnectionImplementation addConnectedEvent");
            removeConnectedEvent(connectedDelegate);
            _ConnectedEvent += connectedDelegate;
        }

        public void removeConnectedEvent(Action connectedDelegate)
        {
            MPosDebug.WriteLine("ConnectionImplementation removeStatusUpdateEvent");

            if (_ConnectedEvent != null)
            {
                _ConnectedEvent -= connectedDelegate;
            }
        }

        public void removeStatusUpdateEvent(Action<int, byte[]> statusDelegate)
        {
            MPosDebug.WriteLine("ConnectionImplementation removeStatusUpdateEvent");
            if (_StatusUpdateEvent != null)
            {
                _StatusUpdateEvent -= statusDelegate;
            }
        }

        public void removeDeviceListUpdateEvent(Action<int[]> devListDelegate)
        {
            MPosDebug.WriteLine("ConnectionImplementation removeDeviceListUpdateEvent");

            if (_DevListUpdateEvent != null)
            {
                _DevListUpdateEvent -= devListDelegate;
            }
        }

        void fireConnectedEvent()
        {
            // The flag is set before the handlers run, so a handler that calls isConnected sees
            // true.
            _IsConnected = true;
            MPosDebug.WriteLine("ConnectionImplementation fireConnectedEvent : _IsConnected = " + _IsConnected, _DebugId);
            if (_ConnectedEvent != null)
            {
                _ConnectedEvent();
            }
        }

        void fireDisconnectedEvent()
        {
            // Once the flag is false, the read loop's next pass closes the socket and tries to
            // reconnect.
            _IsConnected = false;
            MPosDebug.WriteLine("ConnectionImplementation fireDisconnectedEvent : _IsConnected = " + _IsConnected, _DebugId);
            if (_DisconnectedEvent != null)
            {
                _DisconnectedEvent();
            }
        }

        void onReadWriteErrorEvent(uint exceptionResult, string message)
        {
            MPosDebug.WriteLine("ConnectionImplementation onReadWriteErrorEvent : message = " + message + " (0x" + exceptionResult.ToString("x2") + ")", _DebugId);

            // Other codes are only logged, and the connection state stays the same.
            switch (exceptionResult)
            {
                case 0x80000013: // オブジェクトがクローズされた
                case 0x800703E3: // 操作が中止された (995/ERROR_OPERATION_ABORTED)
                case 0x80072745: // 接続が中止された (10053/WSAECONNABORTED)
                    fireDisconnectedEvent();
                    break;
            }
        }

        void onNormalDataQueueUpdateEvent(int deviceId)
        {
            MPosDebug.WriteLine("ConnectionImplementation onNormalDataQueueUpdateEvent : _dataQueue.Count =" + _DataParser._dataQueue.Count, _DebugId);
            if (_DataParser._dataQueue.Count == 0)
            {
                return;
            }

            // The whole normal queue is drained into one array, so each callback delivers all
            // bytes queued so far.
            byte[] data = new byte[_DataParser._dataQueue.Count];

            for (int i = 0; i < data.Length; i++)
            {
                data[i] = _DataParser._dataQueue.Dequeue();
            }

            switch (deviceId)
            {
                // Command replies and the default branch both go to the data handlers with the
                // same id and bytes; they differ only in their log line.
                case (int)(BgateDeviceId.COMMAND):
                    MPosDebug.WriteLine("ConnectionImplementation onNormalDataQueueUpdateEvent : BgateDeviceId.COMMAND");
                    if (_DataEvent == null)
                    {
                        MPosDebug.WriteLine("ConnectionImplementation onNormalDataQueueUpdateEvent : _DataEvent is null");
                    }
                    if (_DataEvent != null)
                    {
                        _DataEvent(deviceId, data);
                    }
                    break;

                case (int)(BgateDeviceId.PNP_COMMAND):
                    MPosDebug.WriteLine("ConnectionImplementation onNormalDataQueueUpdateEvent : BgateDeviceId.PNP_COMMAND");
                    // For the device-list id, each received byte is a device id. The list is
                    // replaced, not merged. Example: bytes 12, 1 and 41 give the list [1, 12, 41].
                    _DeviceIdList.Clear();
                    foreach (var t in data.OrderBy(x => x).ToArray())
                    {
                        _DeviceIdList.Add(t);
                    }
                    if (_DevListUpdateEvent != null)
                    {
                        // Handlers receive a copy from getAllDeviceId, and waiting id lookups see
                        // the new list on their next poll.
                        _DevListUpdateEvent(getAllDeviceId());
                    }
                    break;
                default:
                    MPosDebug.WriteLine("ConnectionImplementation onNormalDataQueueUpdateEvent : deviceId = " + deviceId);
                    if (_DataEvent != null)
                    {
                        _DataEvent(deviceId, data);
                    }
                    break;
            }
        }

        void onStatusDataQueueUpdateEvent(int deviceId)
        {
            MPosDebug.WriteLine("ConnectionImplementation onStatusDataQueueUpdateEvent : deviceId = " + deviceId + ", _statusQueue.Count =" + _DataParser._statusQueue.Count, _DebugId);

            // Status is taken only in whole four-byte groups, one group per callback. Example:
            // with six bytes queued, four are delivered and two stay until a later callback finds
            // at least four again.
            if (_DataParser._statusQueue.Count >= 4)
            {
                byte[] data = new byte[4];
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = _DataParser._statusQueue.Dequeue();
                }

                if (_StatusUpdateEvent != null)
                {
                    _StatusUpdateEvent(deviceId, data);
                }
            }
        }

        /// <summary>
        /// 受信処理のスレッドを起動する
        /// </summary>
        async Task<bool> startReadTask(MPosDeviceType deviceType)
        {
            MPosDebug.WriteLine("ConnectionImplementation startReadTask : START");

            bool result = true;

            // 受信中だった場合は一度キャンセルしておく
            cancelAllTasks();

            byte[] sendCmd = null;
            // The first command depends on the mode: BGATE sends getPnpEnableDisableCmd(true),
            // while direct mode sends the security code only for the POS printer type and an empty
            // command otherwise.
            switch (this._CommandMode)
            {
                case MPosCommandMode.MPOS_COMMAND_MODE_BGATE:
                    sendCmd = MPosBgateCmdBuilder.getPnpEnableDisableCmd(true);
                    break;
                default:
                    switch (deviceType)
                    {
                        case MPosDeviceType.MPOS_DEVICE_PRINTER:
                            sendCmd = MPosEscPosCmdBuilder.getSecurityCode();
                            break;
                        default:
                            // An empty command makes writeAsync return 0, which equals the length
                            // of 0, so the loop still starts.
                            sendCmd = new byte[0];
                            break;
                    }
                    break;
            }

            // The command is sent to the device-list id with storeData and addHeader both false,
            // so it is never buffered and never framed.
            int writeResult = await writeAsync((int)BgateDeviceId.PNP_COMMAND, sendCmd, false, false, 3000);
            // The loop starts only when every byte was stored; a short or failed write makes
            // openAsync treat the whole open as failed.
            if(writeResult == sendCmd.Length)
            {
                // ステータス取得用のタスクを生成
                _StatusEventCts = new CancellationTokenSource();
                // LongRunning asks for a dedicated thread, but dataReadTask is async void, so this
                // Task completes when that method first awaits, not when its loop ends.
                _StatusEventTask = Task.Factory.StartNew(() => dataReadTask(_StatusEventCts.Token), _StatusEventCts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
            else
            {
                MPosDebug.WriteLine("ConnectionImplementation startReadTask : failed to start read-task");
                result = false;
            }

            MPosDebug.WriteLine("ConnectionImplementation startReadTask : END");

            return result;
        }

        /// <summary>
        /// 全タスクキャンセル
        /// </summary>
        void cancelAllTasks()
        {
            MPosDebug.WriteLine("ConnectionImplementation cancelAllTasks : START");
            try
            {
                // PNPの切断
                if (_StatusEventCts != null)
                {
                    // キャンセル
                    _StatusEventCts.Cancel();
                }
                // タスクの実行待ち(キャンセルされれば抜けてくる)
                if (_StatusEventTask != null)
                {
                    // Because of that, Wait does not wait for the loop to end; the loop stops the
                    // next time it reaches its cancellation check, after any read in progress
                    // returns. Exceptions from the wait are swallowed.
                    _StatusEventTask.Wait();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Both static fields are cleared even when an exception occurred, so the next
                // startReadTask always creates a new pair.
                _StatusEventCts = null;
                _StatusEventTask = null;
            }
            MPosDebug.WriteLine("ConnectionImplementation cancelAllTasks : END");
        }

        /// <summary>ステータス受信&データ処理をするスレッド
        /// 20ms間隔でTCP受信データが来たかをチェックする
        /// </summary>
        async void dataReadTask(CancellationToken token)
        {
            MPosDebug.WriteLine("ConnectionImplementation dataReadTask : START");

            while (true)
            {
                // Cancellation is checked only here, at the top of each pass.
                if (token.IsCancellationRequested == true)
                {
                    MPosDebug.WriteLine("ConnectionImplementation dataReadTask : token.IsCancellationRequested");
                    MPosDebug.WriteLine("ConnectionImplementation dataReadTask : END");
                    break;
                }

                // Each pass pauses 20 ms, on top of the 100 ms wait inside readSocketAsync.
                await Task.Delay(20);

                try
                {
                    // 受信待ちの間接続が切れている場合
                    MPosDebug.WriteLine("ConnectionImplementation dataReadTask : _IsConnected = " + this._IsConnected, _DebugId);
                    // While the flag is false, each pass closes the socket and tries to reconnect
                    // with a 3-second timeout, so retries continue until one succeeds or the loop
                    // is cancelled.
                    if (_IsConnected == false)
                    {
                        // ソケットを閉じて再接続する
                        await closeSocket();
                        // 接続
                        int result = await connectSocketAsync(_HostAddress, _ServiceName, 3);
                        if (result == 0)
                        {
                            await Task.Delay(100);

                            // 接続完了イベントを発火する
                            if(MPosConnectionImplementation._ConnectedEvent != null)
                            {
                                // connectSocketAsync has already raised this event through
                                // fireConnectedEvent, so handlers run twice for each reconnect
                                // made here.
                                MPosConnectionImplementation._ConnectedEvent();
                            }
                        }
                        continue;
                    }

                    // ソケットからデータ読み込み
                    MPosDebug.WriteLine("ConnectionImplementation dataReadTask : readAsync-1");
                    // A timeout of 0 makes the read wait without limit, so one pass can block
                    // until bytes arrive or the socket fails.
                    byte[] readData = await readAsync(0);
                    if (readData == null)
                    {
                        MPosDebug.WriteLine("ConnectionImplementation dataReadTask : no data read");
                    }
                    MPosDebug.WriteLine("ConnectionImplementation dataReadTask : readAsync-2");
                    continue;
                }
                catch (Exception ex)
                {
                    // Exceptions are logged, and the loop goes on with its next pass.
                    MPosDebug.WriteLine("ConnectionImplementation dataReadTask : " + ex.Message);
                }
            }

            MPosDebug.WriteLine("ConnectionImplementation dataReadTask : END");
        }

        // --------------------------------------------------------------------------
        // Ethernet用の接続可否確認タスク
        // --------------------------------------------------------------------------

        /// <summary>
        /// Ethernet用の接続可否確認タスクを起動
        /// </summary>
        async void connectableStateTask(CancellationToken token)
        {
            MPosDebug.WriteLine("ConnectionImplementation connectableStateTask : START");
            while (true)
            {
                if (token.IsCancellationRequested == true)
                {
                    MPosDebug.WriteLine("ConnectionImplementation connectableStateTask : token.IsCancellationRequested");
                    MPosDebug.WriteLine("ConnectionImplementation connectableStateTask : END");
                    break;
                }

                // Only Wi-Fi and Ethernet links are probed; for any other interface the loop ends
                // at once.
                if ((this._ConnectionType != MPosInterfaceType.MPOS_INTERFACE_WIFI) && (this._ConnectionType != MPosInterfaceType.MPOS_INTERFACE_ETHERNET))
                {
                    MPosDebug.WriteLine("ConnectionImplementation connectableStateTask : END");
                    break;
                }
                // A probe runs every 500 ms, but only while connected and while no write is in
                // progress.
                if ((this._IsConnected == true) && (this._WritingInProgress == false))
                {
                    await Task.Delay(500);

                    try
                    {
                        // Sokcet作成
                        using (var tmpStreamsocket = new Windows.Networking.Sockets.StreamSocket())
                        {
                            using (var cts = new CancellationTokenSource())
                            {
                                cts.CancelAfter(2500);

                                MPosDebug.WriteLine("ConnectionImplementation connectableStateTask : ConnectAsync-1, _HostAddress = " + _HostAddress);
                                // A separate socket connects to port 80 on the same host with a
                                // 2.5-second limit; on success only that socket is closed and the
                                // main link is left alone.
                                await tmpStreamsocket.ConnectAsync(new Windows.Networking.HostName(this._HostAddress), "80", Windows.Networking.Sockets.SocketProtectionLevel.PlainSocket).AsTask(cts.Token);
                                MPosDebug.WriteLine("ConnectionImplementation connectableStateTask : ConnectAsync-2");
                                tmpStreamsocket.Dispose();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MPosDebug.WriteLine("ConnectionImplementation connectableStateTask : message = " + ex.Message + " (0x" + ex.HResult.ToString("x2") + ")", _DebugId);
                        if (_Streamsocket != null)
                        {
                            switch ((uint)ex.HResult)
                            {
                                // A refused connection leaves the main socket alone. Any other
                                // failure, the 2.5-second timeout included, disposes the main
                                // socket without setting the field to null.
                                case 0x8007274D: // 接続が拒否された (10061/WSAECONNREFUSED)
                                    break;
                                default:
                                    MPosDebug.WriteLine("ConnectionImplementation connectableStateTask : _streamsocket Dispose", _DebugId);
                                    _Streamsocket.Dispose();
                                    break;
                            }
                        }
                    }
                }
            }
        }

        #endregion

        // --------------------------------------------------------------------------
        // CloudOm用 書込途中データ
        // --------------------------------------------------------------------------

        #region CloudOm code
        byte[] _DataStored { get; set; }

        /// <summary>
        /// データを書込バッファに追加する
        /// </summary>
        /// <param name="data">書込みデータ</param>
        /// <param name="addHeader">未使用</param>
        public void setBufferStored(byte[] data, bool addHeader = true)
        {
            // Appends data to the same buffer that writeAsync fills in page or transaction mode,
            // building a new combined array each time. Example: 8 stored bytes plus 4 give a
            // 12-byte buffer.
            if (_DataStored != null)
            {
                MPosDebug.WriteLine("setBufferStored : old buffer size = " + _DataStored.Length, _DebugId);
            }
            if (data != null)
            {
                MPosDebug.WriteLine("setBufferStored : buffer size to add= " + data.Length, _DebugId);
            }
            // データを結合
            if ((_DataStored != null) && (data != null))
            {
                byte[] tempData = new byte[_DataStored.Length + data.Length];
                System.Buffer.BlockCopy(_DataStored, 0, tempData, 0, _DataStored.Length);
                System.Buffer.BlockCopy(data, 0, tempData, _DataStored.Length, data.Length);
                _DataStored = tempData;
            }
            else
            {
                // With no stored buffer, the caller's array itself is kept, not a copy.
                _DataStored = data;
            }
            MPosDebug.WriteLine("setBufferStored : current buffer size = " + _DataStored.Length, _DebugId);
        }

        /// <summary>
        /// 書込情報バッファを取得する
        /// </summary>
        /// <returns></returns>
        public byte[] getBufferStored()
        {
            // Returns the stored array itself, or null when nothing is buffered.
            return _DataStored;
        }

        /// <summary>
        /// 書込情報バッファを送信してクリアする
        /// </summary>
        /// <returns></returns>
        public async Task<int> clearBufferStored(int deviceId)
        {
            MPosDebug.WriteLine("MPosConnectionImplementation clearBufferStored : START", _DebugId);

            int writeResult = 0;

            // The buffer is sent with storeData true, so page and transaction mode must both be
            // off first; otherwise writeAsync appends the buffer to itself instead of sending it.
            if (this._DataStored != null)
            {
                int result = await writeAsync(deviceId, this._DataStored, true, true, 3000);

                // Returns 0 when the reported count matches the buffer length and 1000 otherwise;
                // writeSocketAsync has already left header bytes out of that count.
                if (result != this._DataStored.Length)
                {
                    writeResult = 1000;
                }
                MPosDebug.WriteLine("MPosConnectionImplementation clearBufferStored : _DataStored = " + this._DataStored.Length + ", writtenBytes = " + result, _DebugId);
            }
            // The buffer is dropped whether or not the send succeeded.
            _DataStored = null;

            MPosDebug.WriteLine("MPosConnectionImplementation clearBufferStored : END", _DebugId);

            return writeResult;
        }
        #endregion // CloudOm code
        // --------------------------------------------------------------------------
    }
}
