/*
 * Manages the configuration connection to a device. Callers set the link with selectInterface and
 * optionally selectCommandMode, then call openService, which builds the connection, subscribes
 * onDataReadEvent and sends a start-up command. The query methods write a command, then poll
 * _CmdDictionary until onDataReadEvent has stored a reply under the expected key byte, or until
 * about 1.5 seconds pass. That dictionary is the only state shared between the read callback and
 * the waiting queries. closeService detaches the callback, closes the connection and drops all
 * event subscribers.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
  // --------------------------------------------------------------------
  /// <summary>
  /// Implements the <see cref="MposConfig"/> interface.
  /// </summary>
  class MposConfigurationImplementation : MposConfig, MPosControllerDevices
  {
    #region Result Codes
    /// <summary>
    /// Every public method returns one of these codes. A second open returns MPOS_ALREADY_OPEN (1)
    /// rather than failing.
    /// </summary>
    private const int MPOS_SUCCESS = 0;
    private const int MPOS_ALREADY_OPEN = 1;
    private const int MPOS_FAIL = 1000;
    private const int MPOS_FAIL_NO_OPEN = 1002;
    private const int MPOS_FAIL_COMMAND = 1003;
    private const int MPOS_FAIL_INVALID_PARAMETER = 1004;
    private const int MPOS_FAIL_CONNECT = 1006;
    #endregion

    #region Properties
    public int DeviceID { get; private set; } 
    public MPosDeviceType DeviceType { get; private set; } 
    public bool IsOpen { get; private set; }
    public MPosCommandMode CommandMode { get; private set; }
    public MPosInterfaceType InterfaceType { get; private set; } = MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH;
    public IMPosConnection _MPosConnection { get; private set; }
    public string _ConnectionString { get; private set; }
    /// <summary>
    /// Holds replies from the command channel, keyed by the reply's first byte, with the remaining
    /// bytes as the value. onDataReadEvent writes to it and the query methods read and then remove
    /// entries. There is no locking around it.
    /// </summary>
    public Dictionary<byte, byte[]> _CmdDictionary { get; private set; } = new Dictionary<byte, byte[]>();
    #endregion

    #region Construstor & Destructor
    /// <summary>
    /// deviceType is cast to MPosDeviceType without a range check. DeviceID is later used by the
    /// one-argument openService and as the write target of every query.
    /// </summary>
    public MposConfigurationImplementation(int deviceType, int deviceId)
    {
      MPosDebug.WriteLine("ConfigurationImplementation Constructor : START");
      DeviceID = deviceId;
      DeviceType = (MPosDeviceType)deviceType;
      MPosDebug.WriteLine("ConfigurationImplementation Constructor : DeviceID = " + DeviceID);
      MPosDebug.WriteLine("ConfigurationImplementation Constructor : DeviceType = " + DeviceType);
      MPosDebug.WriteLine("ConfigurationImplementation Constructor : END");
    }
    #endregion

    #region Public API and Implementation
    /// <summary>
    /// By C# overload rules, a call with exactly one argument binds here rather than to the
    /// two-parameter overload, so that argument is the timeout and not a device id.
    /// </summary>
    async public Task<int> openService(uint timeout = 5)
    {
      if (IsOpen)
      {
        MPosDebug.WriteLine("ConfigurationImplementation openService : MPOS_ALREADY_OPEN");
        MPosDebug.WriteLine("ConfigurationImplementation openService : END");
        return MPOS_ALREADY_OPEN;
      }
      // The deviceId passed on is only written to the log. The connection itself is built from
      // InterfaceType, _ConnectionString and CommandMode.
      return await openService((uint)DeviceID, timeout);
    }

    async public Task<int> openService(uint deviceId = 0, uint timeout = 5)
    {
      MPosDebug.WriteLine("ConfigurationImplementation openService : START");
      MPosDebug.WriteLine("ConfigurationImplementation openService : deviceId = " + deviceId + ", timeout = " + timeout);
      MPosDebug.WriteLine("ConfigurationImplementation openService : InterfaceType = " + InterfaceType + ", _ConnectionString = " + _ConnectionString);
      MPosDebug.WriteLine("ConfigurationImplementation openService : CommandMode = " + CommandMode);
      if (IsOpen)
      {
        MPosDebug.WriteLine("ConfigurationImplementation openService : MPOS_ALREADY_OPEN");
        MPosDebug.WriteLine("ConfigurationImplementation openService : END");
        return MPOS_ALREADY_OPEN;
      }
      // This uses whatever selectInterface last stored. Without that call, InterfaceType is
      // Bluetooth and _ConnectionString is null. A null result returns MPOS_FAIL_CONNECT without
      // calling closeService, because there is nothing to close.
      _MPosConnection = MPosConnectionBuilderImplementation.Build(InterfaceType, _ConnectionString, (int)CommandMode);
      if (_MPosConnection == null)
      {
        MPosDebug.WriteLine("ConfigurationImplementation openService : MPosConnectionBuilder.Current.Build failed.");
        MPosDebug.WriteLine("ConfigurationImplementation openService : END");
        return MPOS_FAIL_CONNECT;
      }

      int result = MPOS_SUCCESS;

      try
      {
        // The handler is attached before openAsync so that replies triggered by the start-up
        // command below are not missed.
        _MPosConnection.addDataReadEvent(onDataReadEvent);
        bool opened = await _MPosConnection.openAsync(DeviceType, timeout);
        if (opened)
        {
          // IsOpen becomes true only after openAsync succeeds and both awaited calls complete. Any
          // exception along the way leaves it false and sends control to the failure path below.
          byte[] cmd = new byte[4] { 0x08, 0x7E, 0x50, 0x01 };
          await _MPosConnection.writeAsync((int)BgateDeviceId.PNP_COMMAND, cmd);
          await _MPosConnection.getLowestDeviceId();
          IsOpen = true;
        }
      }
      catch (Exception e)
      {
        MPosDebug.WriteLine("ConfigurationImplementation openService : ex.Message = " + e.Message);
        IsOpen = false;
      }

      // This path covers both openAsync returning false and a thrown exception. closeService
      // detaches the handler, closes the connection and clears both events, and the caller
      // receives MPOS_FAIL_CONNECT.
      if (!IsOpen)
      {
        result = MPOS_FAIL_CONNECT;
        await closeService();
      }

      MPosDebug.WriteLine("ConfigurationImplementation openService : END");
      return result;
    }

    async public Task<int> closeService(uint closeTimeout = 0)
    {
      MPosDebug.WriteLine("ConfigurationImplementation closeService : START");
      // The connection is closed here, though a hub link that open devices still use stays
      // open. Before any openService has built one there is nothing to close.
      if (_MPosConnection != null)
      {
        _MPosConnection.removeDataReadEvent(onDataReadEvent);
        await _MPosConnection.closeAsync(closeTimeout);
      }

      IsOpen = false;

      // Clearing the events drops every subscriber, so callers must subscribe again after
      // reopening.
      statusUpdateEvent = null;
      dataEvent = null;
      MPosDebug.WriteLine("ConfigurationImplementation closeService : END");
      return MPOS_SUCCESS;
    }

    public bool isOpen() { return IsOpen; }

    /// <summary>
    /// The value is not validated. It takes effect at the next openService and also gates
    /// onDataReadEvent. Outside MPOS_COMMAND_MODE_BGATE no reply is stored, so the query methods
    /// wait their full timeout and return MPOS_FAIL.
    /// </summary>
    public int selectCommandMode(int commandMode)
    {
      MPosDebug.WriteLine("ConfigurationImplementation selectCommandMode : START");
      MPosDebug.WriteLine("ConfigurationImplementation selectCommandMode : commandMode = " + commandMode);
      CommandMode = (MPosCommandMode)commandMode;

      MPosDebug.WriteLine("ConfigurationImplementation selectCommandMode : END");
      return MPOS_SUCCESS;
    }

    public int selectInterface(int interfaceType, string address)
    {
      MPosDebug.WriteLine("ConfigurationImplementation selectInterface : START");
      MPosDebug.WriteLine("ConfigurationImplementation selectInterface : interfaceType = " + interfaceType + " address = " + address);

      // The value must match a defined MPosInterfaceType member. An undefined value returns
      // MPOS_FAIL_INVALID_PARAMETER and keeps the previous interface and address. The address
      // itself is not checked, and neither change touches a connection that is already open.
      if (System.Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType))
      {
        InterfaceType = (MPosInterfaceType)interfaceType;
        _ConnectionString = address;

        MPosDebug.WriteLine("ConfigurationImplementation selectInterface : _ConnectionString = " + _ConnectionString);
        MPosDebug.WriteLine("ConfigurationImplementation selectInterface : END");
        return MPOS_SUCCESS;
      }
      else
      {
        MPosDebug.WriteLine("ConfigurationImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER");
        MPosDebug.WriteLine("ConfigurationImplementation selectInterface : END");
        return MPOS_FAIL_INVALID_PARAMETER;
      }
    }

    async public Task<int> setTransaction(int transactionMode)
    {
      return MPOS_FAIL_COMMAND;
    }

    async public Task<int> directIO(byte[] data)
    {
      return MPOS_FAIL_COMMAND;
    }

    async public Task<int> searchDevices(Action<int[]> devIdListDelegate)
    {
      MPosDebug.WriteLine("ConfigurationImplementation searchDevices : START");
      if (!IsOpen || _MPosConnection == null)
      {
        MPosDebug.WriteLine("ConfigurationImplementation searchDevices : MPOS_FAIL_NO_OPEN");
        MPosDebug.WriteLine("ConfigurationImplementation searchDevices : END");
        return MPOS_FAIL_NO_OPEN;
      }

      // An empty list returns MPOS_FAIL without invoking the delegate. A null delegate still
      // returns MPOS_SUCCESS when at least one id is found.
      int[] devIdList = _MPosConnection.getAllDeviceId();
      MPosDebug.WriteLine("ConfigurationImplementation searchDevices : devIdList.Length = " + devIdList.Length);

      if (devIdList.Length > 0)
      {
        if (devIdListDelegate != null)
          devIdListDelegate(devIdList);

        MPosDebug.WriteLine("ConfigurationImplementation searchDevices : END");
        return MPOS_SUCCESS;
      }

      MPosDebug.WriteLine("ConfigurationImplementation searchDevices : END");
      return MPOS_FAIL;
    }

    async public Task<int> setSerialConfig(int devID, int baudRate, int dataBit, int stopBit, int parityBit, int flowControl)
    {
      MPosDebug.WriteLine("ConfigurationImplementation setSerialConfig : START");
      MPosDebug.WriteLine("ConfigurationImplementation setSerialConfig : devID = " + devID + " baudRate = " + baudRate + " dataBit = " + dataBit);
      MPosDebug.WriteLine("ConfigurationImplementation setSerialConfig : stopBit = " + stopBit + " parityBit = " + parityBit + " flowControl = " + flowControl);
      if (!IsOpen || _MPosConnection == null)
      {
        MPosDebug.WriteLine("ConfigurationImplementation setSerialConfig : MPOS_FAIL_NO_OPEN");
        MPosDebug.WriteLine("ConfigurationImplementation setSerialConfig : END");
        return MPOS_FAIL_NO_OPEN;
      }

      // These are index ranges rather than physical values. For example, baudRate 9600 is
      // rejected, while 0 through 7 are accepted and passed to the command builder. devID is not
      // range-checked here.
      if (baudRate < 0 || baudRate > 7 || dataBit < 0 || dataBit > 1 || stopBit < 0 || stopBit > 1 ||
        parityBit < 0 || parityBit > 2 || flowControl < 0 || flowControl > 1)
      {
        MPosDebug.WriteLine("ConfigurationImplementation setSerialConfig : END");
        return MPOS_FAIL_INVALID_PARAMETER;
      }

      byte[] cmd = MPosBgateCmdBuilder.getTTYUSBSerialConfigWriteCmd(devID, baudRate, dataBit, stopBit, parityBit, flowControl);
      // The command is written to the DeviceID channel, and devID travels inside the command
      // bytes. Success means only that more than zero bytes were written; no reply is awaited.
      var bytes = await _MPosConnection.writeAsync(DeviceID, cmd);

      if (bytes > 0)
      {
        MPosDebug.WriteLine("ConfigurationImplementation setSerialConfig : END");
        return MPOS_SUCCESS;
      }

      MPosDebug.WriteLine("ConfigurationImplementation setSerialConfig : END");
      return MPOS_FAIL;
    }

    async public Task<int> getSerialConfig(int devID, Action<int[]> serialConfig)
    {
      MPosDebug.WriteLine("ConfigurationImplementation getSerialConfig : START");
      if (!IsOpen || _MPosConnection == null)
      {
        MPosDebug.WriteLine("ConfigurationImplementation getSerialConfig : MPOS_FAIL_NO_OPEN");
        MPosDebug.WriteLine("ConfigurationImplementation getSerialConfig : END");
        return MPOS_FAIL_NO_OPEN;
      }

      // This returns MPOS_FAIL_INVALID_PARAMETER when devID is not among the ids listed by the
      // connection. The read command is sent only for an id that is in that list.
      if (!_MPosConnection.getAllDeviceId().Any(x => x == devID))
      {
        MPosDebug.WriteLine("ConfigurationImplementation getSerialConfig : END");
        return MPOS_FAIL_INVALID_PARAMETER;
      }

      byte[] cmd = MPosBgateCmdBuilder.getTTYUSBSerialConfigReadCmd(devID);
      var bytes = await _MPosConnection.writeAsync(DeviceID, cmd);

      if (bytes <= 0)
      {
        MPosDebug.WriteLine("ConfigurationImplementation getSerialConfig : END");
        return MPOS_FAIL;
      }

      Stopwatch stopwatch = new Stopwatch();
      stopwatch.Start();

      // The loop polls every 10 ms for about 1500 ms, waiting for onDataReadEvent on the
      // connection's side to store a reply. An entry already present under this key from an
      // earlier reply ends the wait at once.
      while (stopwatch.ElapsedMilliseconds <= 1500 && !_CmdDictionary.ContainsKey(0x03))
        await Task.Delay(10);

      if (_CmdDictionary.ContainsKey(0x03))
      {
        int i = 0;
        // The stored value already lacks the key byte, and Skip(1) drops one more byte. For
        // example, the reply 03 A B C D is stored as A B C D, and the callback receives B, C and D
        // as ints.
        int[] arr = new int[_CmdDictionary[0x03].Skip(1).ToArray().Length];
        foreach (byte b in _CmdDictionary[0x03].Skip(1).ToArray())
        {
          arr[i++] = b;
        }
        if (serialConfig != null)
          serialConfig(arr);

        // The entry is removed so that the next call waits for a new reply instead of reusing this
        // one.
        _CmdDictionary.Remove(0x03);

        MPosDebug.WriteLine("ConfigurationImplementation getSerialConfig : END");
        return MPOS_SUCCESS;
      }

      MPosDebug.WriteLine("ConfigurationImplementation getSerialConfig : END");
      return MPOS_FAIL;
    }

    async public Task<int> getBgateSerialNumber(Action<string> serialNumberDelegate)
    {
      MPosDebug.WriteLine("ConfigurationImplementation getBgateSerialNumber : START");
      if (!IsOpen || _MPosConnection == null)
      {
        MPosDebug.WriteLine("ConfigurationImplementation getBgateSerialNumber : MPOS_FAIL_NO_OPEN");
        MPosDebug.WriteLine("ConfigurationImplementation getBgateSerialNumber : END");
        return MPOS_FAIL_NO_OPEN;
      }

      byte[] cmd = MPosBgateCmdBuilder.getBgateSerialNumberReadCmd();
      var bytes = await _MPosConnection.writeAsync(DeviceID, cmd);

      if (bytes <= 0)
      {
        MPosDebug.WriteLine("ConfigurationImplementation getBgateSerialNumber : END");
        return MPOS_FAIL;
      }

      Stopwatch stopwatch = new Stopwatch();
      stopwatch.Start();

      while (stopwatch.ElapsedMilliseconds <= 1500 && !_CmdDictionary.ContainsKey(0x18))
        await Task.Delay(10);

      if (_CmdDictionary.ContainsKey(0x18))
      {
        // The whole stored value, with the key byte already stripped, is decoded as ASCII. Bytes
        // above 0x7F become '?' under the default ASCII decoder.
        byte[] resultData = _CmdDictionary[0x18].ToArray();
        String sn = Encoding.ASCII.GetString(resultData);
        MPosDebug.WriteLine("ConfigurationImplementation getBgateSerialNumber : sn = " + sn);

        if (serialNumberDelegate != null) serialNumberDelegate(sn);
        _CmdDictionary.Remove(0x18);

        MPosDebug.WriteLine("ConfigurationImplementation getBgateSerialNumber : END");
        return MPOS_SUCCESS;
      }
      MPosDebug.WriteLine("ConfigurationImplementation getBgateSerialNumber : END");
      return MPOS_FAIL;
    }

    public event Action<byte[]> dataEvent;
    public event Action<uint> statusUpdateEvent;

    /// <summary>
    /// Data is stored only when it is non-null, CommandMode is BGATE, and it arrives on the COMMAND
    /// channel. Everything else is logged at most and then ignored.
    /// </summary>
    void onDataReadEvent(int deviceId, byte[] data)
    {
      MPosDebug.WriteLine("ConfigurationImplementation onDataReadEvent : deviceId = " + deviceId);
      if (data == null || CommandMode != MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
        return;

      if (deviceId != (int)BgateDeviceId.COMMAND) return;

      foreach (byte d in data)
      {
        MPosDebug.WriteLine("ConfigurationImplementation onDataReadEvent : " + "0x" + d.ToString("X2"));
      }

      MPosDebug.WriteLine("ConfigurationImplementation onDataReadEvent : KEY = " + "0x" + data[0].ToString("X2") + " , Length = " + data.Length);

      // Removing the key first turns Add into an overwrite, since Add throws on a duplicate key.
      // If two replies keyed 0x18 arrive before a query reads them, only the later one is kept.
      if (_CmdDictionary.ContainsKey(data[0]))
        _CmdDictionary.Remove(data[0]);

      // This stores every byte after the first. A one-byte reply therefore stores an empty array
      // under its key.
      _CmdDictionary.Add(data[0], data.Skip(1).Take(data.Length - 1).ToArray());
    }
    #endregion
  }
}
