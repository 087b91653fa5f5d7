// Stand-in for Windows.Networking.Connectivity and the DatagramSocket of Windows.Networking.Sockets,
// over System.Net.Sockets. This stand-in's network is this machine: GetHostNames gives its loopback
// host as a connected Ethernet adapter (IANA type 6), and a datagram to 255.255.255.255 goes to the
// setting MPOS_BROADCAST_ADDRESS (default 127.0.0.1).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Networking.Connectivity
{
    public enum NetworkConnectivityLevel { None = 0, LocalAccess = 1, ConstrainedInternetAccess = 2, InternetAccess = 3 }

    public sealed class ConnectionProfile
    {
        /// <summary>
        /// Always LocalAccess in this stub; Windows reports the profile's actual level, which can
        /// go up to InternetAccess.
        /// </summary>
        public NetworkConnectivityLevel GetNetworkConnectivityLevel() => NetworkConnectivityLevel.LocalAccess;
    }

    public sealed class NetworkAdapter
    {
        internal NetworkAdapter(uint ianaInterfaceType) { IanaInterfaceType = ianaInterfaceType; }

        public uint IanaInterfaceType { get; }

        public IAsyncOperation<ConnectionProfile> GetConnectedProfileAsync()
        {
            return Task.FromResult(new ConnectionProfile()).AsAsyncOperation();
        }
    }

    public sealed class IPInformation
    {
        internal IPInformation(NetworkAdapter adapter) { NetworkAdapter = adapter; }

        public NetworkAdapter NetworkAdapter { get; }
    }

    public static class NetworkInformation
    {
        public static IReadOnlyList<HostName> GetHostNames()
        {
            // Only the loopback host is listed; Windows lists the host names of the machine's
            // actual adapters.
            return new[] { new HostName(IPAddress.Loopback.ToString()) { IPInformation = new IPInformation(new NetworkAdapter(6)) } };
        }
    }
}

namespace Windows.Networking.Sockets
{
    using Windows.Networking.Connectivity;
    using Windows.Storage.Streams;

    public sealed class DatagramSocketMessageReceivedEventArgs
    {
        readonly byte[] _data;
        internal DatagramSocketMessageReceivedEventArgs(byte[] data) { _data = data; }

        public DataReader GetDataReader() => new DataReader(_data);
    }

    /// <summary>Raises MessageReceived for each datagram that arrives, one after another.</summary>
    public sealed class DatagramSocket : IDisposable
    {
        UdpClient _udp;
        volatile bool _disposed;

        public event TypedEventHandler<DatagramSocket, DatagramSocketMessageReceivedEventArgs> MessageReceived;

        public IAsyncAction BindServiceNameAsync(string localServiceName)
        {
            return Bind(localServiceName).AsAsyncAction();
        }

        /// <summary>The only adapter here is this machine's, so the socket binds to all its addresses.</summary>
        public IAsyncAction BindServiceNameAsync(string localServiceName, NetworkAdapter adapter)
        {
            return Bind(localServiceName).AsAsyncAction();
        }

        async Task Bind(string localServiceName)
        {
            // The service name must be a port number here, so an empty name throws
            // FormatException, where Windows binds an empty name to a free ephemeral port.
            _udp = new UdpClient(new IPEndPoint(IPAddress.Any, int.Parse(localServiceName))) { EnableBroadcast = true };
            _ = Task.Run(() => ReceiveLoop(_udp));
        }

        async Task ReceiveLoop(UdpClient udp)
        {
            while (!_disposed)
            {
                UdpReceiveResult result;
                try { result = await udp.ReceiveAsync(); }
                catch (ObjectDisposedException) { return; }
                catch (SocketException) { continue; }
                MessageReceived?.Invoke(this, new DatagramSocketMessageReceivedEventArgs(result.Buffer));
            }
        }

        public IAsyncOperation<IOutputStream> GetOutputStreamAsync(HostName remoteHostName, string remoteServiceName)
        {
            string host = remoteHostName.RawName;
            if (host == "255.255.255.255") host = Environment.GetEnvironmentVariable("MPOS_BROADCAST_ADDRESS") ?? "127.0.0.1";
            return Task.FromResult<IOutputStream>(new DatagramOutputStream(_udp, host, int.Parse(remoteServiceName))).AsAsyncOperation();
        }

        public void Dispose()
        {
            _disposed = true;
            _udp?.Dispose();
        }

        sealed class DatagramOutputStream : IOutputStream, IByteSink
        {
            readonly UdpClient _udp;
            readonly string _host;
            readonly int _port;

            public DatagramOutputStream(UdpClient udp, string host, int port)
            {
                _udp = udp;
                _host = host;
                _port = port;
            }

            public Task<int> WriteAsync(byte[] data) => _udp.SendAsync(data, data.Length, _host, _port);
            public void Dispose() { }
        }
    }
}
