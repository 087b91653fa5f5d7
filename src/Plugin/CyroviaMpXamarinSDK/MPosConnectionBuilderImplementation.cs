/*
 * Keeps process-wide static state for building device connections: a list of registered device ids
 * plus two cached connections, one shared in BGATE command mode and one for DIRECT mode. Build
 * checks the interface type, then for Wi-Fi, Ethernet or Bluetooth returns or creates the cached
 * connection for the requested command mode, otherwise null. RemoveDevice drops the direct
 * connection on every call but the BGATE one only after the last registered device is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
  class MPosConnectionBuilderImplementation
  {
    public static IMPosConnection _connection = null;
    static IMPosConnection _bGateConnection = null;
    /// <summary>
    /// Holds at most one entry per id, since AddDevice removes any existing match before adding.
    /// </summary>
    static List<MPosDeviceOpenCloseInfo> _DeviceList = new List<MPosDeviceOpenCloseInfo>();

    internal class MPosDeviceOpenCloseInfo
    {
      public int DeviceId
      {
        get;
        set;
      } = -1;
    }

    public static void AddDevice(int id)
    {
      // Removing first makes repeated adds idempotent: AddDevice(3) twice leaves Count at 1, not
      // 2.
      _DeviceList.RemoveAll(x => x.DeviceId == id);
      _DeviceList.Add(new MPosDeviceOpenCloseInfo { DeviceId = id });
      MPosDebug.WriteLine("ConnectionBuilderImplementation AddDevice : _DeviceList.Count = " + _DeviceList.Count);
    }

    public static void RemoveDevice(int id)
    {
      _DeviceList.RemoveAll(x => x.DeviceId == id);

      // The BGATE connection is shared by all registered devices, so it is released only when none
      // remain.
      if (_DeviceList.Count <= 0)
      {
        MPosDebug.WriteLine("ConnectionBuilderImplementation RemoveDevice : _DeviceList.Count = " + _DeviceList.Count);
        _bGateConnection = null;
      }

      // The direct connection is cleared whatever id is removed, so the next DIRECT Build creates
      // a new one.
      _connection = null;
    }

    public static int GetDeviceCount()
    {
      MPosDebug.WriteLine("ConnectionBuilderImplementation GetDeviceCount : _DeviceList.Count = " + _DeviceList.Count);
      return _DeviceList.Count;
    }

    public static IMPosConnection Build(MPosInterfaceType connectionType, string connectionInfo, int commandMode)
    {
      MPosDebug.WriteLine("ConnectionBuilderImplementation Build : START");

      // Rejects values cast into the enum that match no member, e.g. (MPosInterfaceType)999,
      // returning null before any cache is touched.
      if (!Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == (int)connectionType))
      {
        MPosDebug.WriteLine("ConnectionBuilderImplementation Build : NOT MPosInterfaceType Member");
        MPosDebug.WriteLine("ConnectionBuilderImplementation Build : END");
        return null;
      }

      IMPosConnection connection = null;

      switch (connectionType)
      {
        case MPosInterfaceType.MPOS_INTERFACE_WIFI:
        case MPosInterfaceType.MPOS_INTERFACE_ETHERNET:
        case MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH:
          switch ((MPosCommandMode)commandMode)
          {
            case MPosCommandMode.MPOS_COMMAND_MODE_BGATE:
              // Once cached, the BGATE connection is returned for any later connectionInfo; with
              // no cache and empty info the result stays null.
              if (_bGateConnection == null)
              {
                if (!string.IsNullOrEmpty(connectionInfo))
                {
                  _bGateConnection = new MPosConnectionImplementation(connectionType, connectionInfo, commandMode);
                }
              }
              MPosDebug.WriteLine("ConnectionBuilderImplementation Build : _bGateConnection");
              connection = _bGateConnection;
              break;
            case MPosCommandMode.MPOS_COMMAND_MODE_DIRECT:
              if (_connection == null)
              {
                if (!string.IsNullOrEmpty(connectionInfo))
                {
                  connection = new MPosConnectionImplementation(connectionType, connectionInfo, commandMode);
                  _connection = connection;
                }
              }
              else if (_connection._ConnectionInfo == connectionInfo)
              {
                MPosDebug.WriteLine("ConnectionBuilderImplementation Build : _byPassConnection");
                connection = _connection;
              }
              break;
          }
          break;
      }

      MPosDebug.WriteLine("ConnectionBuilderImplementation Build : END");
      return connection;
    }
  }
}
