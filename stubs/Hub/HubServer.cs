// Stand-in for the hub and the devices behind it. It listens on 127.0.0.1 only, logs every payload
// it receives per device id, answers only what the SDK waits for (computed from the request), and
// sends data pushed for a device to every connected SDK, framed for the link's mode.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Hub
{
    public sealed class HubServer : IDisposable
    {
        static readonly byte[] Marker = { 0x42, 0x58, 0x4C };
        readonly TcpListener _listener;
        readonly List<Client> _clients = new List<Client>();
        readonly Dictionary<int, byte[]> _serialConfig = new Dictionary<int, byte[]>();
        readonly List<(int deviceId, byte[] data)> _received = new List<(int, byte[])>();
        readonly List<UdpClient> _discovery = new List<UdpClient>();
        readonly CancellationTokenSource _cts = new CancellationTokenSource();

        /// <param name="direct">null for hub mode; "printer" or "label" to play that device reached directly.</param>
        public HubServer(int port, IEnumerable<int> devices, string direct = null)
        {
            Devices = devices.ToArray();
            Direct = direct;
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int[] Devices { get; }
        public string Direct { get; }
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
        public string SerialNumber => "HUB" + Port.ToString("D5");
        /// <summary>The name a Wi-Fi discovery reply carries.</summary>
        public string SystemName => "HUB" + Port;
        /// <summary>The hardware address discovery replies carry, made from the TCP port.</summary>
        public byte[] MacAddress => new byte[] { 0x02, 0x00, 0x00, 0x00, (byte)(Port >> 8), (byte)Port };
        /// <summary>The device a directly reached hub plays.</summary>
        public int DirectDeviceId => Direct == "label" ? 1 : 10;
        public event Action<string> Log;

        /// <summary>Every payload received for a device, in order.</summary>
        public List<(int deviceId, byte[] data)> Received
        {
            get { lock (_received) return _received.ToList(); }
        }

        public void ClearReceived()
        {
            lock (_received) _received.Clear();
        }

        /// <summary>All bytes received for one device, joined.</summary>
        public byte[] ReceivedFor(int deviceId)
        {
            return Received.Where(r => r.deviceId == deviceId).SelectMany(r => r.data).ToArray();
        }

        public HubServer Start()
        {
            _listener.Start();
            Task.Run(AcceptLoop);
            StartDiscovery(48781);
            StartDiscovery(3337);
            return this;
        }

        async Task AcceptLoop()
        {
            while (!_cts.IsCancellationRequested)
            {
                TcpClient tcp;
                try { tcp = await _listener.AcceptTcpClientAsync(_cts.Token); }
                catch (Exception) { return; }
                tcp.NoDelay = true;
                var client = new Client { Stream = tcp.GetStream(), Tcp = tcp };
                lock (_clients) _clients.Add(client);
                Write("link opened from " + tcp.Client.RemoteEndPoint);
                _ = Task.Run(() => ReadLoop(client));
            }
        }

        async Task ReadLoop(Client client)
        {
            var buffer = new List<byte>();
            var chunk = new byte[8192];
            try
            {
                while (true)
                {
                    int n = await client.Stream.ReadAsync(chunk, 0, chunk.Length, _cts.Token);
                    if (n <= 0) break;
                    buffer.AddRange(chunk.Take(n));
                    if (Direct == null) ParseHubStream(client, buffer);
                    else ParseDirectStream(client, buffer);
                }
            }
            catch (Exception) { }
            lock (_clients) _clients.Remove(client);
            client.Tcp.Dispose();
            Write("link closed");
        }

        // ---------------------------------------------------------------- hub mode

        void ParseHubStream(Client client, List<byte> buffer)
        {
            while (buffer.Count > 0)
            {
                if (StartsWith(buffer, Marker))
                {
                    if (buffer.Count < 6) return;
                    int len = buffer[4] * 256 + buffer[5];
                    if (buffer.Count < 6 + len) return;
                    int channel = buffer[3];
                    byte[] payload = buffer.Skip(6).Take(len).ToArray();
                    buffer.RemoveRange(0, 6 + len);
                    OnFrame(client, channel, payload);
                }
                else if (StartsWith(buffer, new byte[] { 0x08, 0x7E, 0x50 }))
                {
                    if (buffer.Count < 4) return;
                    buffer.RemoveRange(0, 4);
                    Write("hub <- device list request");
                    SendDeviceList(client);
                }
                else
                {
                    // Bytes outside a frame run up to the next marker.
                    int next = IndexOf(buffer, Marker, 1);
                    int count = next < 0 ? buffer.Count : next;
                    Record(-1, buffer.Take(count).ToArray());
                    buffer.RemoveRange(0, count);
                }
            }
        }

        void OnFrame(Client client, int channel, byte[] payload)
        {
            // A frame whose payload is itself a frame is unwrapped.
            if (payload.Length >= 6 && StartsWith(payload, Marker))
            {
                ParseHubStream(client, payload.ToList());
                return;
            }
            if (channel != 0)
            {
                OnDeviceData(client, channel, payload);
                return;
            }
            if (payload.Length == 0) return;
            switch (payload[0])
            {
                case 0x50:
                    Write("hub <- PnP " + (payload.Length > 1 && payload[1] != 0 ? "enable" : "disable"));
                    if (payload.Length > 1 && payload[1] != 0) SendDeviceList(client);
                    break;
                case 0x70:
                case 0x71:
                    break;
                case 0x52:
                    Write("hub <- read mode " + payload.ElementAtOrDefault(2) + " for device " + payload.ElementAtOrDefault(1));
                    // No acknowledgement in hub mode: the SDK waits for none.
                    break;
                case 0x18:
                    Write("hub <- serial number read");
                    Send(client, 0, new byte[] { 0x18 }.Concat(Encoding.ASCII.GetBytes(SerialNumber)).ToArray());
                    break;
                case 0x03:
                    {
                        int dev = payload.ElementAtOrDefault(1);
                        Write("hub <- serial config read for device " + dev);
                        byte[] config;
                        lock (_serialConfig) config = _serialConfig.TryGetValue(dev, out var c) ? c : new byte[5];
                        Send(client, 0, new byte[] { 0x03, (byte)dev }.Concat(config).ToArray());
                        break;
                    }
                case 0x04:
                    if (payload.Length >= 7)
                    {
                        Write("hub <- serial config write for device " + payload[1] + ": " + Hex(payload.Skip(2).ToArray()));
                        lock (_serialConfig) _serialConfig[payload[1]] = payload.Skip(2).Take(5).ToArray();
                    }
                    break;
                default:
                    Write("hub <- unknown command " + Hex(payload));
                    break;
            }
        }

        void SendDeviceList(Client client)
        {
            if (Direct == null)
                Send(client, 0xFF, Devices.Select(d => (byte)d).ToArray());
            else
                SendRaw(client, new byte[] { 0x08, 0x7E, 0x50, 0x00, (byte)Devices.Length }.Concat(Devices.Select(d => (byte)d)).ToArray());
        }

        // ---------------------------------------------------------------- direct mode

        void ParseDirectStream(Client client, List<byte> buffer)
        {
            while (buffer.Count > 0)
            {
                if (StartsWith(buffer, new byte[] { 0x08, 0x7E, 0x64 }))
                {
                    if (buffer.Count < 8) return;
                    int id = buffer[3];
                    long len = BitConverter.ToUInt32(buffer.Skip(4).Take(4).ToArray(), 0);
                    if (buffer.Count < 8 + len) return;
                    byte[] payload = buffer.Skip(8).Take((int)len).ToArray();
                    buffer.RemoveRange(0, 8 + (int)len);
                    OnDeviceData(client, id, payload);
                }
                else if (StartsWith(buffer, new byte[] { 0x08, 0x7E, 0x52 }))
                {
                    if (buffer.Count < 5) return;
                    Write("hub <- read mode " + buffer[4] + " for device " + buffer[3]);
                    // Acknowledged as the six bytes the SDK's parser skips: 08 7E 52 id mode 00.
                    SendRaw(client, buffer.Take(5).Concat(new byte[] { 0x00 }).ToArray());
                    buffer.RemoveRange(0, 5);
                }
                else if (StartsWith(buffer, new byte[] { 0x08, 0x7E, 0x50 }))
                {
                    if (buffer.Count < 4) return;
                    buffer.RemoveRange(0, 4);
                    Write("hub <- device list request");
                    SendDeviceList(client);
                }
                else
                {
                    // Raw bytes are the played device's own, up to the next header.
                    int next = IndexOf(buffer, new byte[] { 0x08, 0x7E }, 1);
                    int count = next < 0 ? buffer.Count : next;
                    byte[] payload = buffer.Take(count).ToArray();
                    buffer.RemoveRange(0, count);
                    OnDeviceData(client, DirectDeviceId, payload);
                }
            }
        }

        // ---------------------------------------------------------------- devices

        void OnDeviceData(Client client, int deviceId, byte[] payload)
        {
            Record(deviceId, payload);
            if (deviceId >= 10 && deviceId < 20) AnswerPrinter(client, deviceId, payload);
            if (deviceId >= 1 && deviceId <= 9) AnswerLabelPrinter(client, deviceId, payload);
        }

        // The receipt printer's answers; none holds a run of bytes that reads as a status block.
        public string PrinterModelName = "BGT STAND-IN";
        public string PrinterFirmware = "V1.01";
        public string PrinterCodePageName = "PC437";
        /// <summary>The battery level byte (30 to 33) and the 4-byte status block the printer reports.</summary>
        public byte PrinterBatteryLevel = 0x31;
        public byte[] PrinterStatus = { 0x10, 0x00, 0x00, 0x0F };

        void AnswerPrinter(Client client, int deviceId, byte[] p)
        {
            for (int i = 0; i + 2 < p.Length; i++)
            {
                if (p[i] == 0x1D && p[i + 1] == 0x49)
                {
                    switch (p[i + 2])
                    {
                        case 0x43: Send(client, deviceId, Encoding.ASCII.GetBytes(PrinterModelName + "\0")); break;
                        case 0x41: Send(client, deviceId, Encoding.ASCII.GetBytes(PrinterFirmware + "\0")); break;
                        case 0x45: Send(client, deviceId, Encoding.ASCII.GetBytes(PrinterCodePageName + "\0")); break;
                        case 0x62: Send(client, deviceId, new byte[] { 0x37, 0x45, PrinterBatteryLevel, 0x00 }); break;
                    }
                }
                else if (p[i] == 0x1D && p[i + 1] == 0x61 && p[i + 2] != 0)
                {
                    // Automatic status back on: the printer reports its status at once.
                    Send(client, deviceId, PrinterStatus);
                }
                else if (p[i] == 0x10 && p[i + 1] == 0x04)
                {
                    // Real-time status: fixed bits only, all well.
                    Send(client, deviceId, new byte[] { 0x12 });
                }
            }
        }

        /// <summary>The label printer's model name, one its code accepts.</summary>
        public string LabelModelName { get; set; } = "XD5-STAND-IN";

        /// <summary>The label printer's two status bytes; 00 00 is ready.</summary>
        public byte[] LabelStatus { get; set; } = { 0x00, 0x00 };

        /// <summary>
        /// A label printer (ids 1 to 9) answers the first "^PI0" line of a write (after any "CB@"
        /// prefix) with its model name ending CR LF, and "^cp" with its two status bytes.
        /// </summary>
        void AnswerLabelPrinter(Client client, int deviceId, byte[] payload)
        {
            string text = Encoding.ASCII.GetString(payload);
            string query = text.Split(new[] { "\r\n" }, StringSplitOptions.None).FirstOrDefault(l => l.Contains("^PI"));
            if (query != null && query.Substring(query.IndexOf("^PI")) == "^PI0")
            {
                Write("label printer <- model name query");
                Send(client, deviceId, Encoding.ASCII.GetBytes(LabelModelName + "\r\n"));
            }
            if (text.Contains("^cp"))
            {
                Write("label printer <- status query");
                Send(client, deviceId, LabelStatus);
            }
        }

        void Record(int deviceId, byte[] payload)
        {
            lock (_received) _received.Add((deviceId, payload));
            string text = new string(payload.Select(b => b >= 0x20 && b < 0x7F ? (char)b : '.').ToArray());
            Write("device " + deviceId + " <- " + Hex(payload) + " | " + text);
        }

        /// <summary>Sends data as the given device's, to every connected SDK.</summary>
        public void Push(int deviceId, byte[] data)
        {
            Client[] clients;
            lock (_clients) clients = _clients.ToArray();
            foreach (var c in clients) Send(c, deviceId, data);
        }

        void Send(Client client, int channel, byte[] data)
        {
            if (Direct == null)
                SendRaw(client, Marker.Concat(new byte[] { (byte)channel, (byte)(data.Length >> 8), (byte)data.Length }).Concat(data).ToArray());
            else if (channel == DirectDeviceId || channel == 0)
                SendRaw(client, data);
            else
                SendRaw(client, new byte[] { 0x08, 0x7E, 0x44, (byte)channel, (byte)data.Length, (byte)(data.Length >> 8), (byte)(data.Length >> 16), (byte)(data.Length >> 24) }.Concat(data).ToArray());
        }

        void SendRaw(Client client, byte[] bytes)
        {
            lock (client)
            {
                try
                {
                    client.Stream.Write(bytes, 0, bytes.Length);
                    client.Stream.Flush();
                    // One answer per read on the SDK's side: it polls about every 120 ms.
                    Thread.Sleep(150);
                }
                catch (Exception) { }
            }
            Write("hub -> " + Hex(bytes));
        }

        // ---------------------------------------------------------------- discovery

        /// <summary>Answers discovery requests on a UDP port; a port another hub holds is left to it.</summary>
        void StartDiscovery(int udpPort)
        {
            UdpClient udp;
            try { udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, udpPort)); }
            catch (SocketException ex)
            {
                Write("discovery on UDP port " + udpPort + " not answered: " + ex.Message);
                return;
            }
            lock (_discovery) _discovery.Add(udp);
            Task.Run(() => DiscoveryLoop(udp));
        }

        async Task DiscoveryLoop(UdpClient udp)
        {
            while (!_cts.IsCancellationRequested)
            {
                UdpReceiveResult request;
                try { request = await udp.ReceiveAsync(_cts.Token); }
                catch (SocketException) { continue; }
                catch (Exception) { return; }
                string text = Encoding.ASCII.GetString(request.Buffer);
                Write("discovery <- " + Hex(request.Buffer) + " | " + text + " from " + request.RemoteEndPoint);
                byte[] ip = IPAddress.Loopback.GetAddressBytes();
                byte[] port = { (byte)(Port >> 8), (byte)Port };
                byte[] reply;
                if (text == "FIND")
                    // Ethernet reply (30 bytes): marker, MAC, IP, port high byte first, zeros.
                    reply = new byte[] { 0x49, 0x4D, 0x49, 0x4E }.Concat(MacAddress).Concat(ip).Concat(port).Concat(new byte[14]).ToArray();
                else if (text == "__[I_F]__[PRT_REG]")
                    // Wi-Fi reply (47 bytes): marker, IP, MAC, port high byte first, system name padded with zeros.
                    reply = Encoding.ASCII.GetBytes("__[I_F]__[REG_RSP]").Concat(ip).Concat(MacAddress).Concat(port).Concat(Encoding.ASCII.GetBytes(SystemName.PadRight(17, '\0'))).ToArray();
                else
                    continue;
                try { await udp.SendAsync(reply, reply.Length, request.RemoteEndPoint); }
                catch (Exception) { }
                Write("discovery -> " + Hex(reply));
            }
        }

        // ---------------------------------------------------------------- helpers

        void Write(string line)
        {
            Log?.Invoke(line);
        }

        static bool StartsWith(IList<byte> data, byte[] prefix)
        {
            if (data.Count < prefix.Length) return prefix.Take(data.Count).SequenceEqual(data);
            for (int i = 0; i < prefix.Length; i++) if (data[i] != prefix[i]) return false;
            return true;
        }

        static int IndexOf(List<byte> data, byte[] pattern, int from)
        {
            for (int i = from; i + pattern.Length <= data.Count; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }

        public static string Hex(byte[] data) => string.Join(" ", data.Select(b => b.ToString("X2")));

        public static byte[] ParseHex(string hex)
        {
            hex = new string(hex.Where(Uri.IsHexDigit).ToArray());
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }

        public void Dispose()
        {
            _cts.Cancel();
            _listener.Stop();
            lock (_discovery) foreach (var u in _discovery) u.Dispose();
            lock (_clients) foreach (var c in _clients) c.Tcp.Dispose();
        }

        sealed class Client
        {
            public TcpClient Tcp;
            public NetworkStream Stream;
        }
    }
}
