/*
 * Finds mPOS devices over Bluetooth, Wi-Fi or Ethernet and returns them as observable collections.
 * A caller first awaits refreshDeivcesList for one interface, which calls the matching private
 * refresh method, and then reads the results through getDeviceList or one of the per-interface
 * getters. Bluetooth results are kept in this singleton's own paired-device collection, built from
 * RFCOMM device entries. Wi-Fi and Ethernet results are read from one static collection on
 * MPosNetworkDeviceDiscovery, used by both network types. Status is reported as integer codes: 0
 * for success, 1001 for an unknown interface and 5000 when nothing was found.
 */
namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using global::Windows.ApplicationModel.Core;
    using global::Windows.Devices.Bluetooth;
    using global::Windows.Storage;
    using global::Windows.UI.Core;
    using global::WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

    /// <summary>
    /// Only reachable through Instance, since the constructor is private, so every caller shares
    /// the same two collections.
    /// </summary>
    internal sealed class MposLookupImplementation : MposLookup
    {
        private static MposLookupImplementation instance;

        private static object syncRoot = new object();

        private ObservableCollection<MposConnectionInformation> _pairedDeviceCollection = new ObservableCollection<MposConnectionInformation>();

        private ObservableCollection<MposConnectionInformation> _networkDeviceCollection = new ObservableCollection<MposConnectionInformation>();

        private MposLookupImplementation()
        {
        }

        /// <summary>
        /// Created lazily under syncRoot, so two threads reading this at the same moment for the
        /// first time still get one shared object.
        /// </summary>
        public static MposLookupImplementation Instance
        {
            get
            {
                lock (syncRoot)
                {
                    if (instance == null)
                    {
                        instance = new MposLookupImplementation();
                    }

                    return instance;
                }
            }
        }

        /// <summary>
        /// Retrieves a list of the names of devices available over the specified communication interface.
        /// </summary>
        /// <param name="interfaceType">Communication interface type (MPOS_INTERFACE_BLUETOOTH / MPOS_INTERFACE_WIFI / MPOS_INTERFACE_ETHERNET).</param>
        /// <param name="timeout">Specifies the time limit, in seconds, to collect device information (0 or greater).</param>
        /// <returns>0 if successful, otherwise an error code</returns>
        public async Task<int> refreshDeivcesList(int interfaceType, int timeout = 3)
        {
            MPosDebug.WriteLine("MposLookupImplementation refreshDeivcesList : START");
            int result = 0;

            MPosDebug.WriteLine("MposLookupImplementation refreshDeivcesList : interfaceType = " + interfaceType + ", timeout = " + timeout);

            // The raw int is checked against every defined MPosInterfaceType value. An undefined
            // value returns 1001 at once, and no collection is cleared or refreshed.
            if (!Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType))
            {
                MPosDebug.WriteLine("MposLookupImplementation refreshDeivcesList : MPOS_FAIL_INVALID_INTERFACE");
                MPosDebug.WriteLine("MposLookupImplementation refreshDeivcesList : END");
                return 1001;
            }

            // A negative timeout is clamped, so -5 is passed on as 0. The Bluetooth refresh takes
            // the value but does not read it.
            if (timeout < 0)
            {
                timeout = 0;
            }

            // Any exception from a refresh is only logged. result then keeps its starting value of
            // 0, which the return below turns into 5000.
            try
            {
                switch ((MPosInterfaceType)interfaceType)
                {
                    case MPosInterfaceType.MPOS_INTERFACE_WIFI:
                        {
                            result = await refreshWifiDevicesList(timeout);
                            break;
                        }

                    case MPosInterfaceType.MPOS_INTERFACE_ETHERNET:
                        {
                            result = await refreshEthernetDevicesList(timeout);
                            break;
                        }

                    case MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH:
                        {
                            result = await refreshBluetoothDevicesList(timeout);
                            break;
                        }

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("MposLookupImplementation refreshDeivcesList : ex = " + ex.Message);
            }

            MPosDebug.WriteLine("MposLookupImplementation refreshDeivcesList : count = " + result);
            MPosDebug.WriteLine("MposLookupImplementation refreshDeivcesList : END");

            // The device count is mapped to a status code. For example, 3 devices found gives 0,
            // while 0 devices or a caught exception gives 5000. Callers never receive the count
            // itself.
            return result <= 0 ? 5000 : 0;
        }

        private async Task<int> refreshBluetoothDevicesList(int timeout = 3)
        {
            MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList : START");

            ObservableCollection<MPosRfcommDevice> resultCollection = null;
            // Returns the RFCOMM entries found by MposRfcommDeviceWatcher. If this is null, the
            // method returns 0 before the Clear below, so the paired list from the previous
            // refresh is left unchanged.
            resultCollection = await MposRfcommDeviceWatcher.getRfcommDeviceCollection();

            if (resultCollection == null)
            {
                MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList : resultCollection is null");
                MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList : END");
                return 0;
            }

            // Cleared before the list is rebuilt, so a device missing from this scan also
            // disappears from the list.
            _pairedDeviceCollection.Clear();

            BluetoothDevice bluetoothDevice = null;

            foreach (MPosRfcommDevice rfcommInfoDisp in resultCollection)
            {
                // Each device is handled inside its own try block. A failure on one entry is
                // logged, and the loop moves on to the next entry.
                try
                {
                    // Entries with no Id are skipped, because BluetoothDevice.FromIdAsync needs an
                    // Id.
                    if (rfcommInfoDisp == null || rfcommInfoDisp.Id.Length == 0)
                    {
                        continue;
                    }

                    MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList: rfcommInfoDisp.Id = " + rfcommInfoDisp.Id);

                    // Resolves the RFCOMM Id to a BluetoothDevice. That object supplies the host
                    // name, the display name and the device Id kept in the list.
                    bluetoothDevice = await BluetoothDevice.FromIdAsync(rfcommInfoDisp.Id);

                    if (bluetoothDevice == null || bluetoothDevice.HostName == null)
                    {
                        continue;
                    }

                    MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList: HostName = " + bluetoothDevice.HostName.ToString());

                    string macAddress = bluetoothDevice.HostName.ToString();

                    // If the host name contains both brackets, the first and last characters are
                    // dropped. For example, "(AB)" has length 4, and Substring(1, 2) gives "AB".
                    if (macAddress.Contains("(") && macAddress.Contains(")"))
                    {
                        macAddress = macAddress.Substring(1, macAddress.Length - 2);
                    }

                    // The add runs on the main view's dispatcher and is awaited before the loop
                    // continues. The awaited call also means the lambda reads bluetoothDevice
                    // before the next iteration replaces it, and the count returned at the end
                    // includes every add.
                    await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(
                        CoreDispatcherPriority.Normal, () =>
                    {
                        // Entries are de-duplicated by MAC address. A second RFCOMM entry with the
                        // same address, such as another service on the same device, adds nothing.
                        if (!_pairedDeviceCollection.Any(o => o.MacAddress.Equals(macAddress)))
                        {
                            _pairedDeviceCollection.Add(new MposConnectionInformation
                            {
                                IntefaceType = MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH,
                                Name = bluetoothDevice.Name,
                                BluetoohDeviceId = bluetoothDevice.DeviceId,
                                MacAddress = macAddress
                            });
                        }
                    });

                    MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList: HostName = " + bluetoothDevice.HostName +
                        ", Name = " + bluetoothDevice.Name);

                    MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList: BluetoothAddress = " + bluetoothDevice.BluetoothAddress +
                        ", ClassOfDevice = " + bluetoothDevice.ClassOfDevice);

                    MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList: ConnectionStatus = " + bluetoothDevice.ConnectionStatus +
                        ", DeviceId = " + bluetoothDevice.DeviceId);
                }
                catch (Exception ex)
                {
                    MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList : ex = " + ex.Message);
                }
            }

            MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList : Count = " + _pairedDeviceCollection.Count);
            MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList : END");

            // This count becomes result in refreshDeivcesList, where 0 maps to 5000.
            return _pairedDeviceCollection.Count;
        }

        private async Task<int> refreshWifiDevicesList(int timeout = 2)
        {
            MPosDebug.WriteLine("MposLookupImplementation refreshWifiDevicesList : START");

            _networkDeviceCollection.Clear();
            // The timeout is handed to the discovery object, and startDiscover is awaited. The
            // number returned is then read from the static MPosNetworkDeviceDiscovery collection
            // rather than from _networkDeviceCollection.
            MPosNetworkDeviceDiscovery mposWiFiDeviceDiscovery = new MPosNetworkDeviceDiscovery(MPosInterfaceType.MPOS_INTERFACE_WIFI, timeout);
            await mposWiFiDeviceDiscovery.startDiscover();

            MPosDebug.WriteLine("MposLookupImplementation refreshWifiDevicesList : Count = " + MPosNetworkDeviceDiscovery.networkDeviceCollection.Count);
            MPosDebug.WriteLine("MposLookupImplementation refreshWifiDevicesList : END");

            return MPosNetworkDeviceDiscovery.networkDeviceCollection.Count;
        }

        private async Task<int> refreshEthernetDevicesList(int timeout = 2)
        {
            MPosDebug.WriteLine("MposLookupImplementation refreshEthernetDevicesList : START");

            _networkDeviceCollection.Clear();
            // Same flow as the Wi-Fi refresh, but with the Ethernet interface type. Its results go
            // into the same static collection, so the most recent network refresh decides what
            // that collection holds.
            MPosNetworkDeviceDiscovery mposEthernetDeviceDiscovery = new MPosNetworkDeviceDiscovery(MPosInterfaceType.MPOS_INTERFACE_ETHERNET, timeout);
            await mposEthernetDeviceDiscovery.startDiscover();

            MPosDebug.WriteLine("MposLookupImplementation refreshEthernetDevicesList : Count = " + MPosNetworkDeviceDiscovery.networkDeviceCollection.Count);
            MPosDebug.WriteLine("MposLookupImplementation refreshEthernetDevicesList : END");

            return MPosNetworkDeviceDiscovery.networkDeviceCollection.Count;
        }

        /// <summary>
        /// Returns the live field itself, not a snapshot, so a later refresh changes what the
        /// caller holds. An empty list is reported as null rather than as an empty collection.
        /// </summary>
        public ObservableCollection<MposConnectionInformation> getBluetoothDevicesList()
        {
            MPosDebug.WriteLine("MposLookupImplementation getBluetoothDevicesList : START");

            MPosDebug.WriteLine("MposLookupImplementation getBluetoothDevicesList : Count = " + _pairedDeviceCollection.Count);

            MPosDebug.WriteLine("MposLookupImplementation getBluetoothDevicesList : END");

            if (_pairedDeviceCollection.Count > 0)
            {
                return _pairedDeviceCollection;
            }

            return null;
        }

        public ObservableCollection<MposConnectionInformation> getEthernetDeviceList()
        {
            MPosDebug.WriteLine("MposLookupImplementation getEthernetDeviceList : START");

            MPosDebug.WriteLine("MposLookupImplementation getEthernetDeviceList : Count = " + MPosNetworkDeviceDiscovery.networkDeviceCollection.Count);

            MPosDebug.WriteLine("MposLookupImplementation getEthernetDeviceList : END");

            // Null is returned unless the list is non-empty and its first entry is Ethernet. For
            // example, if Wi-Fi was refreshed last, this returns null even though the static
            // collection holds devices.
            if (MPosNetworkDeviceDiscovery.networkDeviceCollection.Count > 0)
            {
                if (MPosNetworkDeviceDiscovery.networkDeviceCollection[0].IntefaceType != MPosInterfaceType.MPOS_INTERFACE_ETHERNET)
                {
                    return null;
                }

                return MPosNetworkDeviceDiscovery.networkDeviceCollection;
            }

            return null;
        }

        public ObservableCollection<MposConnectionInformation> getWifiDevicesList()
        {
            MPosDebug.WriteLine("MposLookupImplementation getWifiDevicesList : START");

            MPosDebug.WriteLine("MposLookupImplementation getWifiDevicesList : Count = " + MPosNetworkDeviceDiscovery.networkDeviceCollection.Count);

            MPosDebug.WriteLine("MposLookupImplementation getWifiDevicesList : END");

            if (MPosNetworkDeviceDiscovery.networkDeviceCollection.Count > 0)
            {
                // Only the first entry's type is checked. The whole shared collection is then
                // returned, as for Ethernet.
                if (MPosNetworkDeviceDiscovery.networkDeviceCollection[0].IntefaceType != MPosInterfaceType.MPOS_INTERFACE_WIFI)
                {
                    return null;
                }

                return MPosNetworkDeviceDiscovery.networkDeviceCollection;
            }

            return null;
        }

        /// <summary>
        /// Reads results only and does not start a scan, so refreshDeivcesList must be awaited
        /// first for the same interface. An undefined interface value, or an interface with no
        /// results, gives null.
        /// </summary>
        public ObservableCollection<MposConnectionInformation> getDeviceList(int interfaceType)
        {
            ObservableCollection<MposConnectionInformation> resultCollection = null;

            MPosDebug.WriteLine("MposLookupImplementation getDeviceList : START");

            if (!Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType))
            {
                MPosDebug.WriteLine("MposLookupImplementation getDeviceList : END");

                return null;
            }

            switch ((MPosInterfaceType)interfaceType)
            {
                case MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH:
                    resultCollection = getBluetoothDevicesList();
                    break;

                case MPosInterfaceType.MPOS_INTERFACE_ETHERNET:
                    resultCollection = getEthernetDeviceList();
                    break;

                case MPosInterfaceType.MPOS_INTERFACE_WIFI:
                    resultCollection = getWifiDevicesList();
                    break;

                default:
                    break;
            }

            MPosDebug.WriteLine("MposLookupImplementation getDeviceList : END");
            return resultCollection;
        }
    }
}
