// Stand-in for Windows.Devices.Bluetooth, Windows.Devices.Bluetooth.Rfcomm and
// Windows.Devices.Enumeration. The paired devices are the setting MPOS_BLUETOOTH_DEVICES, entries
// "Name=AA:BB:CC:DD:EE:FF@host:port" separated by ";"; each offers the serial-port RFCOMM service,
// and a link to it is a TCP link to its host:port. Access is allowed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Networking;

namespace Windows.Devices.Bluetooth
{
    using Windows.Devices.Bluetooth.Rfcomm;

    internal sealed class PairedDevice
    {
        public string Name;
        public string Mac;
        public string Host;
        public string Port;
        /// <summary>The id of the device's serial-port service, holding its address in lower case.</summary>
        public string ServiceId => "Bluetooth#Bluetooth" + Mac.ToLowerInvariant() + "#RFCOMM:{" + RfcommServiceId.SerialPort.Uuid + "}";
        public string DeviceId => "Bluetooth#Bluetooth" + Mac.ToLowerInvariant();
    }

    internal static class PairedDevices
    {
        public static List<PairedDevice> All()
        {
            var list = new List<PairedDevice>();
            string setting = Environment.GetEnvironmentVariable("MPOS_BLUETOOTH_DEVICES") ?? "";
            foreach (string entry in setting.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                int eq = entry.IndexOf('=');
                int at = entry.LastIndexOf('@');
                int colon = entry.LastIndexOf(':');
                if (eq <= 0 || at < eq || colon < at) continue;
                list.Add(new PairedDevice
                {
                    Name = entry.Substring(0, eq),
                    Mac = entry.Substring(eq + 1, at - eq - 1).ToUpperInvariant(),
                    Host = entry.Substring(at + 1, colon - at - 1),
                    Port = entry.Substring(colon + 1)
                });
            }
            return list;
        }

        /// <summary>The paired device whose address, device id or service id this is.</summary>
        public static PairedDevice Find(string key)
        {
            if (string.IsNullOrEmpty(key)) return null;
            string k = key.Trim('(', ')');
            return All().FirstOrDefault(d => string.Equals(d.Mac, k, StringComparison.OrdinalIgnoreCase)
                || string.Equals(d.DeviceId, k, StringComparison.OrdinalIgnoreCase)
                || string.Equals(d.ServiceId, k, StringComparison.OrdinalIgnoreCase));
        }
    }

    public enum BluetoothCacheMode { Cached = 0, Uncached = 1 }
    public enum BluetoothConnectionStatus { Disconnected = 0, Connected = 1 }

    public sealed class BluetoothClassOfDevice
    {
        /// <summary>
        /// RawValue is never set here, so every device reports class 0x000000; on Windows it holds
        /// the class of device the device announces.
        /// </summary>
        public uint RawValue { get; internal set; }
        public override string ToString() => "0x" + RawValue.ToString("X6");
    }

    public sealed class BluetoothDevice
    {
        readonly PairedDevice _device;

        BluetoothDevice(PairedDevice device)
        {
            _device = device;
        }

        public string Name => _device.Name;
        public string DeviceId => _device.DeviceId;
        public HostName HostName => new HostName("(" + _device.Mac + ")");
        public ulong BluetoothAddress => Convert.ToUInt64(_device.Mac.Replace(":", ""), 16);
        public BluetoothClassOfDevice ClassOfDevice { get; } = new BluetoothClassOfDevice();
        /// <summary>
        /// Always Disconnected in this stub, whatever links are open; Windows reports whether the
        /// device is currently connected.
        /// </summary>
        public BluetoothConnectionStatus ConnectionStatus => BluetoothConnectionStatus.Disconnected;

        public static IAsyncOperation<BluetoothDevice> FromIdAsync(string deviceId)
        {
            var device = PairedDevices.Find(deviceId);
            return Task.FromResult(device == null ? null : new BluetoothDevice(device)).AsAsyncOperation();
        }

        /// <summary>
        /// The cache mode is ignored, and only the serial-port id yields a service; Windows looks
        /// up the RFCOMM services the device offers, from its cache or by asking the device.
        /// </summary>
        public IAsyncOperation<RfcommDeviceServicesResult> GetRfcommServicesForIdAsync(RfcommServiceId serviceId, BluetoothCacheMode cacheMode)
        {
            var services = new List<RfcommDeviceService>();
            if (serviceId.Uuid == RfcommServiceId.SerialPort.Uuid)
                services.Add(new RfcommDeviceService(_device));
            return Task.FromResult(new RfcommDeviceServicesResult(services)).AsAsyncOperation();
        }
    }
}

namespace Windows.Devices.Bluetooth.Rfcomm
{
    public sealed class RfcommServiceId
    {
        RfcommServiceId(Guid uuid) { Uuid = uuid; }

        public Guid Uuid { get; }
        public static RfcommServiceId SerialPort { get; } = new RfcommServiceId(new Guid("00001101-0000-1000-8000-00805f9b34fb"));
        public static RfcommServiceId FromUuid(Guid uuid) => new RfcommServiceId(uuid);
    }

    public sealed class RfcommDeviceServicesResult
    {
        internal RfcommDeviceServicesResult(IReadOnlyList<RfcommDeviceService> services) { Services = services; }
        public IReadOnlyList<RfcommDeviceService> Services { get; }
    }

    public sealed class RfcommDeviceService
    {
        readonly PairedDevice _device;
        internal RfcommDeviceService(PairedDevice device) { _device = device; }

        public HostName ConnectionHostName => new HostName(_device.Host);
        public string ConnectionServiceName => _device.Port;

        /// <summary>The selector that DeviceInformation.FindAllAsync takes to list the devices offering a service.</summary>
        public static string GetDeviceSelector(RfcommServiceId serviceId) => "RFCOMM:{" + serviceId.Uuid + "}";
    }
}

namespace Windows.Devices.Enumeration
{
    using Windows.Devices.Bluetooth;

    public enum DeviceAccessStatus { Unspecified = 0, Allowed = 1, DeniedByUser = 2, DeniedBySystem = 3 }

    public sealed class DeviceAccessInformation
    {
        public DeviceAccessStatus CurrentStatus { get; private set; }

        public static DeviceAccessInformation CreateFromId(string deviceId)
        {
            // The id is ignored and access is always Allowed; Windows reports the consent state
            // that the user or system has set for that device.
            return new DeviceAccessInformation { CurrentStatus = DeviceAccessStatus.Allowed };
        }
    }

    public sealed class DeviceInformation
    {
        public string Id { get; private set; }
        public string Name { get; private set; }
        public IReadOnlyDictionary<string, object> Properties { get; private set; } = new Dictionary<string, object>();

        static DeviceInformation From(PairedDevice d, IEnumerable<string> properties)
        {
            var props = new Dictionary<string, object>();
            foreach (var p in properties ?? Enumerable.Empty<string>())
                if (p == "System.Devices.Aep.IsConnected") props[p] = false;
            return new DeviceInformation { Id = d.ServiceId, Name = d.Name, Properties = props };
        }

        /// <summary>Lists the paired devices that offer the RFCOMM service the selector names.</summary>
        public static IAsyncOperation<IReadOnlyList<DeviceInformation>> FindAllAsync(string aqsFilter)
        {
            IReadOnlyList<DeviceInformation> list = PairedDevices.All()
                .Where(d => aqsFilter == Windows.Devices.Bluetooth.Rfcomm.RfcommDeviceService.GetDeviceSelector(Windows.Devices.Bluetooth.Rfcomm.RfcommServiceId.SerialPort))
                .Select(d => From(d, null)).ToList();
            return Task.FromResult(list).AsAsyncOperation();
        }

        public static IAsyncOperation<DeviceInformation> CreateFromIdAsync(string deviceId, IEnumerable<string> additionalProperties)
        {
            var d = PairedDevices.Find(deviceId);
            return Task.FromResult(d == null ? null : From(d, additionalProperties)).AsAsyncOperation();
        }
    }
}
