/*
 * Wraps one Dallas key device behind the MPosControllerDallasKey interface, driving it through a
 * connection object obtained from MPosConnectionBuilderImplementation. Callers first set the
 * interface and connection string with selectInterface and the command mode with
 * selectCommandMode, then call openService, which builds the connection, attaches four handlers
 * and opens it; on success it sends a read-mode command and reports the connected status. While
 * open, directIO writes raw bytes to the device, incoming data is passed on through dataEvent, and
 * connection changes become statusUpdateEvent values 0 (connected) or 8 (disconnected).
 * closeService detaches the handlers, clears both client events and drops the connection. In BGATE
 * command mode the device ID is also added to and removed from the builder's device list.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    /// <summary>
    /// MPosControllerDallasKey.cs用の実装
    /// </summary>
    internal class MPosControllerDallasKeyImplementation : MPosControllerDallasKey, MPosControllerDevices
    {
        #region 初期化

        /// <summary>
        /// MPosControllerDallasKeyImplementation
        /// </summary>
        public MPosControllerDallasKeyImplementation(int deviceType, int deviceId)
        {
            MPosDebug.WriteLine("DallasKeyImplementation Constructor : START");

            // This ID is what the parameterless openService passes on, so it is the one used
            // unless the other overload is called with a different ID.
            this.DeviceID = deviceId;
            // The int is cast without a range check, so any value is stored and later handed to
            // openAsync as the device type.
            this.DeviceType = (MPosDeviceType)deviceType;

            MPosDebug.WriteLine($"DallasKeyImplementation Constructor : DeviceID = {this.DeviceID}");
            MPosDebug.WriteLine($"DallasKeyImplementation Constructor : DeviceType = {this.DeviceType}");

            MPosDebug.WriteLine("DallasKeyImplementation Constructor : END");
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// デバイスID
        /// </summary>
        public int DeviceID
        {
            get;
            private set;
        }

        /// <summary>
        /// デバイスタイプ
        /// </summary>
        public MPosDeviceType DeviceType
        {
            get;
            private set;
        }

        /// <summary>
        /// オープンフラグ
        /// </summary>
        public bool IsOpen
        {
            // Becomes true only after openAsync succeeds, and false again in closeService or when
            // an open fails.
            get;
            private set;
        }

        /// <summary>
        /// コマンドモード
        /// </summary>
        public MPosCommandMode CommandMode
        {
            // Holds the enum's zero value until selectCommandMode is called; it is read live by
            // open, close, onConnectedEvent and onDataReadEvent.
            get;
            private set;
        }

        /// <summary>
        /// 通信ライブラリ操作オブジェクト
        /// </summary>
        public IMPosConnection _MPosConnection
        {
            // Null before the first open, after a failed open and after closeService; directIO
            // checks for null as well as IsOpen.
            get;
            private set;
        }

        /// <summary>
        /// 接続文字列
        /// </summary>
        public string _ConnectionString
        {
            // Stays null until selectInterface succeeds; it is passed to Build unchanged.
            get;
            private set;
        }

        /// <summary>
        /// インターフェースの種類
        /// </summary>
        public MPosInterfaceType InterfaceType
        {
            // Bluetooth is used when selectInterface has never been called successfully.
            get;
            private set;
        } = MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH;

        #endregion

        #region インターフェース

        /// <summary>
        /// サービスを開く
        /// </summary>
        /// <param name="timeout">接続完了タイムアウト時間(単位：ｓ)</param>
        /// <returns>結果コード</returns>
        public async Task<int> openService(uint timeout = 5)
        {
            if (IsOpen)
            {
                // オープン済みの場合は何もしない
                MPosDebug.WriteLine("DallasKeyImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("DallasKeyImplementation openService : END");
                return ResultAlreadyOpen;
            }

            // Passing the stored DeviceID means the assignment after a successful open writes back
            // the same value.
            return await openService(this.DeviceID, timeout);
        }

        /// <summary>
        /// サービスを開く
        /// </summary>
        /// <param name="deviceId">デバイスID(RFIDはこのパラメータ使用しない)</param>
        /// <param name="timeout">接続完了タイムアウト時間(単位：ｓ)</param>
        /// <returns>結果コード</returns>
        public async Task<int> openService(int deviceId = 0, uint timeout = 5)
        {
            MPosDebug.WriteLine("DallasKeyImplementation openService : START");

            MPosDebug.WriteLine("DallasKeyImplementation openService : ConnectionString = " + this._ConnectionString);
            MPosDebug.WriteLine($"DallasKeyImplementation openService : CommandMode = {this.CommandMode}");
            if (IsOpen)
            {
                MPosDebug.WriteLine("DallasKeyImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("DallasKeyImplementation openService : END");
                return ResultAlreadyOpen;
            }
            // The command mode is passed to Build as its int value, so it must be selected before
            // opening to take effect on the connection.
            _MPosConnection = MPosConnectionBuilderImplementation.Build(this.InterfaceType, this._ConnectionString, (int)this.CommandMode);

            // A failed build returns 1006 before any handler is attached, leaving IsOpen false and
            // _MPosConnection null.
            if (_MPosConnection == null)
            {
                MPosDebug.WriteLine($"DallasKeyImplementation openService : MPosConnectionBuilder.Current.Build failed.");
                MPosDebug.WriteLine("DallasKeyImplementation openService : END");
                return ResultDeviceOpenError;
            }
            // An exception from handler registration or openAsync is logged and handled the same
            // way as openAsync returning false, falling through to the cleanup below.
            try
            {
                // イベントの登録
                _MPosConnection.addDataReadEvent(this.onDataReadEvent);
                _MPosConnection.addDisconnectedEvent(this.onDisconnectedEvent);
                _MPosConnection.addConnectedEvent(this.onConnectedEvent);
                _MPosConnection.addDeviceListUpdateEvent(this.onDeviceListUpdateEvent);

                // 通信ライブラリのオープン
                if (await _MPosConnection.openAsync(DeviceType, timeout))
                {
                    // IsOpen and DeviceID are set before onConnectedEvent runs, because that
                    // handler builds its command from DeviceID and writes through the connection.
                    this.IsOpen = true;
                    this.DeviceID = deviceId;
                    // onConnectedEvent is async void, so openService returns without waiting for
                    // the read-mode write or the connected status callback.
                    this.onConnectedEvent();
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("DallasKeyImplementation openService : ex.Message = " + ex.Message);
                this.IsOpen = false;
            }

            // Reached both when openAsync returned false and when it threw.
            if (!this.IsOpen)
            {
                // Cleanup detaches the handlers, closes with a fixed three-second timeout whatever
                // timeout was passed to open, and drops the connection so directIO reports
                // ResultNotOpen.
                _MPosConnection.removeDataReadEvent(this.onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(this.onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(this.onConnectedEvent);
                _MPosConnection.removeDeviceListUpdateEvent(this.onDeviceListUpdateEvent);
                await this._MPosConnection.closeAsync(3);
                this._MPosConnection = null;
                MPosDebug.WriteLine("DallasKeyImplementation openService : END");
                return ResultDeviceOpenError;
            }
            // The device is added only after a successful open; closeService removes it again in
            // the same mode.
            if (this.CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                // Bgateコマンドモード時のみデバイス追加
                MPosConnectionBuilderImplementation.AddDevice(this.DeviceID);
            }
            MPosDebug.WriteLine("DallasKeyImplementation openService : END");
            return ResultSuccess;
        }

        /// <summary>
        /// サービスを閉じる
        /// </summary>
        /// <param name="closeTimeout">接続切断タイムアウト時間(0以上の値を指定で指定秒数待ってから切断)</param>
        /// <returns>結果コード</returns>
        public async Task<int> closeService(uint closeTimeout = 0)
        {
            MPosDebug.WriteLine("DallasKeyImplementation closeService : START");

            // RemoveDevice runs whether or not the service was ever opened.
            if (this.CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                // Bgateコマンドモード時のみデバイス削除
                MPosConnectionBuilderImplementation.RemoveDevice(this.DeviceID);
            }

            // IsOpen is cleared before the close is awaited, so a directIO call made meanwhile
            // returns ResultNotOpen.
            this.IsOpen = false;

            // クライアント側のステータス更新と受信処理のイベントを削除
            this.statusUpdateEvent = null;
            // Clearing both events drops every subscriber, so a client must subscribe again after
            // reopening.
            this.dataEvent = null;

            // The connection is null when the service was never opened or the last open failed;
            // the method still returns success.
            if (this._MPosConnection != null)
            {
                // イベントを削除
                _MPosConnection.removeDataReadEvent(this.onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(this.onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(this.onConnectedEvent);
                _MPosConnection.removeDeviceListUpdateEvent(this.onDeviceListUpdateEvent);

                // 通信ライブラリのクローズ
                await _MPosConnection.closeAsync(closeTimeout);
                // closeTimeout defaults to 0, which is passed to closeAsync unchanged.
                this._MPosConnection = null;
            }

            MPosDebug.WriteLine("DallasKeyImplementation closeService : END");
            // Always returns ResultSuccess; failures inside closeAsync surface only as exceptions.
            return ResultSuccess;
        }

        /// <summary>
        /// サービスのオープン状態を取得します
        /// </summary>
        /// <returns>サービスがオープンしているかどうか</returns>
        public bool isOpen()
        {
            return this.IsOpen;
        }

        /// <summary>
        /// コマンドモードの選択
        /// </summary>
        /// <param name="commandMode">コマンドモード</param>
        /// <returns>結果コード</returns>
        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("DallasKeyImplementation selectCommandMode : START");
            MPosDebug.WriteLine($"DallasKeyImplementation selectCommandMode : commandMode = {commandMode}");
            // Unlike selectInterface, the value is not checked against the enum; Build sees it at
            // the next open, while the data filter and read-mode command use it immediately.
            this.CommandMode = (MPosCommandMode)commandMode;
            MPosDebug.WriteLine("DallasKeyImplementation selectCommandMode : END");
            return ResultSuccess;
        }

        /// <summary>
        /// インターフェースの種類を選択する
        /// </summary>
        /// <param name="interfaceType">インターフェースの種類</param>
        /// <param name="address">Bluetooth MACアドレス</param>
        /// <returns>結果コード</returns>
        public int selectInterface(int interfaceType, string address)
        {
            MPosDebug.WriteLine("DallasKeyImplementation selectInterface : START");
            MPosDebug.WriteLine("DallasKeyImplementation selectInterface : interfaceType = " + interfaceType + " address = " + address);
            // 不正なパラメータ指定チェック
            if (Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType))
            {
                // Reached only when interfaceType equals a defined MPosInterfaceType value;
                // otherwise neither field changes and 1004 is returned.
                this.InterfaceType = (MPosInterfaceType)interfaceType;
                // The address is stored as given, null included, and used as the connection string
                // at the next open.
                this._ConnectionString = address;
                MPosDebug.WriteLine("DallasKeyImplementation selectInterface : _ConnectionString = " + this._ConnectionString);
                MPosDebug.WriteLine("DallasKeyImplementation selectInterface : END");
                return ResultSuccess;
            }
            MPosDebug.WriteLine("DallasKeyImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER");
            MPosDebug.WriteLine("DallasKeyImplementation selectInterface : END");
            return ResultInvalidParameter;
        }

        /// <summary>
        /// 取引モードの選択を行う
        /// </summary>
        /// <param name="transactionMode">取引モード</param>
        /// <returns>結果コード</returns>
        public async Task<int> setTransaction(int transactionMode)
        {
            // Dallaskeyでは非対応の為、結果に未対応を返却
            return ResultUnsupported;
        }

        /// <summary>
        /// データ送受信を行う
        /// </summary>
        /// <param name="data">コマンド</param>
        /// <returns>結果コード</returns>
        public async Task<int> directIO(byte[] data)
        {
            MPosDebug.WriteLine("DallasKeyImplementation directIO : START");
            // Both conditions are needed: IsOpen alone could be true while the connection is being
            // torn down.
            if (!IsOpen || _MPosConnection == null)
            {
                // 未接続時はエラーを返却
                MPosDebug.WriteLine("DallasKeyImplementation directIO : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("DallasKeyImplementation directIO : END");
                return ResultNotOpen;
            }

            // ret stays 0 for null data, so a null command yields ResultDeviceSendError (1000)
            // without any write.
            var ret = 0;
            if (data != null)
            {
                MPosDebug.WriteLine($"DallasKeyImplementation directIO : data.Length = {data.Length}");
                // writeAsync returns the number of bytes written; for a 5-byte command a result of
                // 5 gives ResultSuccess, and any count of zero or less gives 1000.
                ret = await this._MPosConnection.writeAsync(this.DeviceID, data, false, true, 3000);
                MPosDebug.WriteLine($"DallasKeyImplementation directIO : written bytes = {ret}");
            }

            MPosDebug.WriteLine("DallasKeyImplementation directIO : END");
            if (ret <= 0)
            {
                // データ送信エラーで終了
                return ResultDeviceSendError;
            }

            return ResultSuccess;
        }

        /// <summary>
        /// データ読み取りイベントの登録
        /// </summary>
        public event Action<byte[]> dataEvent;

        /// <summary>
        /// ステータス更新イベント
        /// </summary>
        public event Action<uint> statusUpdateEvent;

        #endregion

        #region 内部変数

        /// <summary>
        /// 結果コード：成功
        /// </summary>
        private const int ResultSuccess = 0;

        /// <summary>
        /// 結果コード：オープン済み
        /// </summary>
        private const int ResultAlreadyOpen = 1;

        /// <summary>
        /// 結果コード：データ送信エラー
        /// </summary>
        private const int ResultDeviceSendError = 1000;

        /// <summary>
        /// 結果コード：未オープン
        /// </summary>
        private const int ResultNotOpen = 1002;

        /// <summary>
        /// 結果コード：未対応
        /// </summary>
        private const int ResultUnsupported = 1003;

        /// <summary>
        /// 結果コード：不正なパラメータ
        /// </summary>
        private const int ResultInvalidParameter = 1004;

        /// <summary>
        /// 結果コード：オープンエラー
        /// </summary>
        private const int ResultDeviceOpenError = 1006;

        /// <summary>
        /// ステータス：接続
        /// </summary>
        private const uint StatusConnected = 0;

        /// <summary>
        /// ステータス：切断
        /// </summary>
        private const uint StatusDisconnected = 8;

        #endregion

        #region 内部メソッド

        /// <summary>
        /// 接続完了イベント
        /// </summary>
        private async void onConnectedEvent()
        {
            MPosDebug.WriteLine("DallasKeyImplementation onConnectedEvent");
            // cmd stays null when the mode is not BGATE and DeviceID is 255 or more; that null is
            // still passed to writeAsync below.
            byte[] cmd = null;
            if (this.CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                // In BGATE mode the builder produces a command that turns on automatic reading for
                // this device ID.
                cmd = MPosBgateCmdBuilder.getReadModeCmd((uint)this.DeviceID, BgateDeviceReadMode.AUTO_ENABLE);
            }
            else if (this.DeviceID < 255)
            {
                // Outside BGATE mode the ID is embedded as the fourth byte; for DeviceID 3 the
                // bytes are 08 7E 52 03 01.
                cmd = new byte[] { 0x08, 0x7E, 0x52, (byte)this.DeviceID, 0x01 };
            }
            // The write is awaited before the status is reported, so subscribers see status 0 only
            // after the command has been sent.
            await _MPosConnection.writeAsync(this.DeviceID, cmd, false, false, 3000);

            if (this.statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("DallasKeyImplementation onConnectedEvent : statusUpdateEvent is null");
            }
            MPosDebug.WriteLine("DallasKeyImplementation onConnectedEvent : fireStatusUpdateEvent");
            // StatusConnected (0) is reported both on the initial open and whenever the connection
            // raises its connected event.
            this.statusUpdateEvent?.Invoke(StatusConnected);
        }

        /// <summary>
        /// 切断イベント
        /// </summary>
        private void onDisconnectedEvent()
        {
            MPosDebug.WriteLine("DallasKeyImplementation onDisconnectedEvent");
            if (this.statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("DallasKeyImplementation onDisconnectedEvent : statusUpdateEvent is null");
            }
            MPosDebug.WriteLine("DallasKeyImplementation onDisconnectedEvent : fireStatusUpdateEvent");
            // Only status 8 is reported; IsOpen and the connection stay as they are, so directIO
            // keeps trying until closeService is called.
            this.statusUpdateEvent?.Invoke(StatusDisconnected);
        }

        /// <summary>
        /// データ読み取りイベント
        /// </summary>
        /// <param name="deviceId">デバイスID</param>
        /// <param name="data">受信データ</param>
        private void onDataReadEvent(int deviceId, byte[] data)
        {
            MPosDebug.WriteLine($"DallasKeyImplementation onDataReadEvent : deviceId = {deviceId}, DeviceID = {DeviceID}");
            // Null packets are dropped without notifying subscribers.
            if (data == null)
            {
                return;
            }
            // In BGATE mode one connection can carry data for several device IDs, so only packets
            // for this DeviceID are forwarded; in other modes every non-null packet is forwarded
            // whatever its deviceId.
            if (this.CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE && deviceId != this.DeviceID)
            {
                return;
            }
            if (this.dataEvent == null)
            {
                MPosDebug.WriteLine("DallasKeyImplementation onDataReadEvent : dataEvent is null");
            }
            this.dataEvent?.Invoke(data);
        }

        /// <summary>
        /// 接続済みデバイスリスト更新イベント
        /// </summary>
        /// <param name="devList">接続済みデバイスリスト</param>
        private void onDeviceListUpdateEvent(int[] devList)
        {
            // With DeviceID 2, a list of {1, 3} reports 8 and a list of {2} reports 0; a status is
            // fired on every update, even when it has not changed.
            if (!devList.Any(x => x == this.DeviceID))
            {
                this.statusUpdateEvent?.Invoke(StatusDisconnected);
                return;
            }

            this.statusUpdateEvent?.Invoke(StatusConnected);
        }
        #endregion
    }
}
