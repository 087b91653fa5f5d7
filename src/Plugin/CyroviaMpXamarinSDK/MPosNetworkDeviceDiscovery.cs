/*
 * Discovers POS printers on the local network by broadcasting a UDP probe on each Ethernet or
 * Wi-Fi adapter and collecting the replies. startDiscover walks the host's adapters and awaits
 * sendMessage for each one in turn. sendMessage binds a socket, broadcasts the probe and polls the
 * shared collection until the replies settle or the time runs out. Replies go through
 * socketOnMessageReceived into networkInfoReceived. That method parses them into
 * MposConnectionInformation entries and adds each new MAC to the static networkDeviceCollection on
 * the UI dispatcher. A static semaphore lets only one probe socket exist at a time.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Windows.Networking;
using Windows.Networking.Connectivity;
using Windows.Networking.Sockets;
using System.Threading.Tasks;
using Windows.Storage.Streams;
using System.Text;
using System.Threading;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    class MPosNetworkDeviceDiscovery
    {
        /// <summary>
        /// Static, so every instance fills and clears the same list. Entries are keyed by
        /// MacAddress string and are only added from the UI dispatcher, which keeps the
        /// collection's change notifications on the UI thread.
        /// </summary>
        public static ObservableCollection<MposConnectionInformation> networkDeviceCollection = new ObservableCollection<MposConnectionInformation>();

        /// <summary>
        /// Upper bound in seconds for one sendMessage wait loop. Adapters are probed one after
        /// another, so a full discovery can take about SearchTime times the number of matching host
        /// names.
        /// </summary>
        public int SearchTime { get; set; }
        public MPosInterfaceType InterfaceType { get; set; }

        /// <summary>
        /// time is the per-adapter wait in seconds, compared against the whole elapsed time.
        /// </summary>
        public MPosNetworkDeviceDiscovery(MPosInterfaceType type, int time = 2)
        {
            this.InterfaceType = type;
            this.SearchTime = time;
        }

        public async Task<bool> startDiscover()
        {

            // Results from an earlier run are dropped before probing, so the collection reflects
            // only this run.
            networkDeviceCollection.Clear();

            foreach (HostName name in Windows.Networking.Connectivity.NetworkInformation.GetHostNames())
            {
                // Host names without IPInformation, such as DNS names, have no adapter to bind to
                // and are skipped.
                if (name.IPInformation != null)
                {

                    // The try sits inside the loop, so a failure on one adapter is logged and the
                    // next adapter is still probed.
                    try
                    {
                        MPosDebug.WriteLine("StartDiscover : DisplayName = " + name.DisplayName);
                        MPosDebug.WriteLine("StartDiscover : IanaInterfaceType = " + name.IPInformation.NetworkAdapter.IanaInterfaceType);

                        uint currentInterface = name.IPInformation.NetworkAdapter.IanaInterfaceType;

                        //IANA interface types: 6 = Ethernet, 71 = IEEE 802.11 wireless
                        if (currentInterface == 6 || currentInterface == 71)
                        {
                            // The interface type picks the probe text and port pair. Any other
                            // type sends nothing, and the method still reports true.
                            if (this.InterfaceType == MPosInterfaceType.MPOS_INTERFACE_ETHERNET)
                            {
                                await sendMessage("FIND", 48780, 48781, name.IPInformation.NetworkAdapter);
                            }
                            else if (this.InterfaceType == MPosInterfaceType.MPOS_INTERFACE_WIFI)
                            {
                                await sendMessage("__[I_F]__[PRT_REG]", 9000, 3337, name.IPInformation.NetworkAdapter);
                            }
                        }

                    }
                    catch (Exception x)
                    {
                        MPosDebug.WriteLine("StartDiscover : ex.Message = " + x.Message);
                    }
                }

            }

            // Returns true whatever was found or failed; callers read the outcome from
            // networkDeviceCollection.
            return true;
        }

        /// <summary>
        /// One permit, shared across instances: it serialises sendMessage so two sockets never try
        /// to bind the same local port at once.
        /// </summary>
        private static SemaphoreSlim _SocketSemaphore = new SemaphoreSlim(1, 1);

        private async Task<uint> sendMessage(string message, int localPort, int remotePort, NetworkAdapter adapter = null)
        {

            MPosDebug.WriteLine("sendMessage : START");
            await _SocketSemaphore.WaitAsync();

            DatagramSocket listenerSocket;

            uint writtenBytes = 0;

            listenerSocket = new DatagramSocket();
            // The handler is attached before binding so no reply that arrives right after the
            // broadcast is missed.
            listenerSocket.MessageReceived += socketOnMessageReceived;

            try
            {

                if (adapter != null)
                {
                    // Binding to the given adapter makes the broadcast leave through that adapter
                    // rather than the default route.
                    await listenerSocket.BindServiceNameAsync(localPort.ToString(), adapter);

                    var profile = await adapter.GetConnectedProfileAsync();
                    if (profile != null)
                    {
                        var networkConnectivityLevel = profile.GetNetworkConnectivityLevel();
                        MPosDebug.WriteLine("sendMessage : NetworkConnectivityLevel = " + networkConnectivityLevel);
                        // An adapter with no connectivity gets no probe. The early return of 0
                        // still passes through the finally block, which releases the semaphore and
                        // disposes the socket.
                        if (networkConnectivityLevel == NetworkConnectivityLevel.None)
                        {
                            return 0;
                        }
                    }
                }
                else
                {
                    await listenerSocket.BindServiceNameAsync(localPort.ToString());
                }

                // send find printer
                var outputStream = await listenerSocket.GetOutputStreamAsync(new HostName("255.255.255.255"), remotePort.ToString());
                // The output stream is disposed here, after the writer has finished with it.
                using (outputStream)
                {
                    using (DataWriter writer = new DataWriter(outputStream))
                    {
                        writer.WriteBytes(Encoding.UTF8.GetBytes(message));
                        writtenBytes = await writer.StoreAsync();
                        MPosDebug.WriteLine("SendMessage : writtenBytes = " + writtenBytes);
                        await writer.FlushAsync();

                        // Detaching lets the writer be disposed without closing the stream, so the
                        // stream is closed only by the outer using.
                        writer.DetachStream();
                    }

                }

                // The wait loop runs only if StoreAsync reports bytes sent; otherwise the method
                // returns at once with 0.
                if (writtenBytes > 0)
                {
                    var sw = new Stopwatch();
                    sw.Start();

                    while (true)
                    {
                        // The count is captured before the 100 ms delay, so the comparison below
                        // detects whether any device was added during that delay.
                        int currentCount = networkDeviceCollection.Count;

                        // TotalSeconds is the whole elapsed time, so with the default of 2 the
                        // loop ends once 2 s have passed.
                        if (sw.Elapsed.TotalSeconds >= SearchTime)
                        {
                            break;
                        }

                        // Awaiting here frees the thread so the dispatcher can run the queued adds
                        // from networkInfoReceived.
                        await Task.Delay(100);

                        //if after 0.5sec, no additional device is found, break
                        if ((currentCount > 0) && (currentCount == networkDeviceCollection.Count))
                        {
                            // TotalMilliseconds is the whole elapsed time, so this ends the search
                            // once 0.5 s have passed.
                            if (sw.Elapsed.TotalMilliseconds >= 500)
                            {
                                break;
                            }
                        }
                    }

                    MPosDebug.WriteLine("sendMessage : end");
                    sw = null;

                }

            }
            catch (Exception x)
            {
                MPosDebug.WriteLine("sendMessage : ex.Message = " + x.Message);
            }
            finally
            {
                // listenerSocket is assigned before the try, so this branch runs on every exit
                // path and the permit is always returned.
                if (listenerSocket != null)
                {
                    MPosDebug.WriteLine("sendMessage : _SocketSemaphore.Release, listenerSocket.Dispose");
                    _SocketSemaphore.Release();
                    listenerSocket.Dispose();
                }

            }

            MPosDebug.WriteLine("sendMessage : END");
            return writtenBytes;
        }

        private void socketOnMessageReceived(DatagramSocket socket, DatagramSocketMessageReceivedEventArgs eventArguments)
        {
            MPosDebug.WriteLine("SocketOnMessageReceived : START");

            try
            {

                // UnconsumedBufferLength gives the full datagram size, so one ReadBytes call
                // copies the whole reply.
                var dataLength = eventArguments.GetDataReader().UnconsumedBufferLength;
                if (dataLength > 0)
                {
                    MPosDebug.WriteLine("SocketOnMessageReceived : bufLength = " + dataLength);

                    var dataInBytes = new byte[dataLength];
                    eventArguments.GetDataReader().ReadBytes(dataInBytes);
                    // networkInfoReceived is async void, so this call returns at its first await
                    // and its errors are caught only inside it.
                    this.networkInfoReceived(dataInBytes);
                }
            }
            catch (Exception x)
            {
                MPosDebug.WriteLine("SocketOnMessageReceived : ex = " + x.Message);
            }

            MPosDebug.WriteLine("SocketOnMessageReceived : END");
        }


        private async void networkInfoReceived(byte[] byData)
        {
            //listening for responses from printer
            MPosDebug.WriteLine("networkInfoReceived : START");

            if (byData != null)
            {

                try
                {

                    //check if data is network data
                    if (byData.Length >= 30 && byData[0] == 0x49 && byData[1] == 0x4d && byData[2] == 0x49 && byData[3] == 0x4e)
                    {
                        MPosEthernetInfo ethernetInfo = new MPosEthernetInfo(byData);

                        MposConnectionInformation connectionInfo = new MposConnectionInformation();
                        connectionInfo.IntefaceType = MPosInterfaceType.MPOS_INTERFACE_ETHERNET;

                        // IpAddress starts null; C# concatenation treats null as empty. Ip
                        // {192,168,0,10} builds "192.168.0.10.", and the trailing dot is removed
                        // below.
                        for (int i = 0; i < 4; i++)
                        {
                            connectionInfo.IpAddress += ethernetInfo.Ip[i].ToString() + ".";
                        }

                        for (int i = 0; i < 6; i++)
                        {
                            // X2 gives two uppercase hex digits per byte, for example 0x0A becomes
                            // "0A:". The trailing colon is cut further down.
                            connectionInfo.MacAddress += ethernetInfo.MacAddr[i].ToString("X2") + ":";
                        }

                        MPosDebug.WriteLine("networkInfoReceived : IpAddress = " + connectionInfo.IpAddress + ", MacAddress = " + connectionInfo.MacAddress);

                        connectionInfo.IpAddress = connectionInfo.IpAddress.Remove(connectionInfo.IpAddress.Length - 1, 1);
                        connectionInfo.MacAddress = connectionInfo.MacAddress.Remove(connectionInfo.MacAddress.Length - 1, 1);

                        // The two port bytes are read big-endian: {0x23, 0x8C} gives 35*256+140 =
                        // 9100.
                        connectionInfo.PortNumber = (ethernetInfo.Port[0] * 256 + ethernetInfo.Port[1]).ToString();

                        connectionInfo.Name = "Ethernet (" + connectionInfo.MacAddress + ")";


                        // This first check runs off the UI thread and only avoids dispatching for
                        // a MAC already listed.
                        if (!networkDeviceCollection.Any(x => x.MacAddress == connectionInfo.MacAddress))
                        {
                            //validation checking to prevent reference the model object from another thread
                            await Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
                            {
                                MPosDebug.WriteLine("networkInfoReceived : Ethernet Name = " + connectionInfo.Name + ", Address = " + connectionInfo.Address);
                                // Checked again here, as an earlier reply's add may have run in the meantime.
                                if (!networkDeviceCollection.Any(x => x.MacAddress == connectionInfo.MacAddress))
                                    networkDeviceCollection.Add(connectionInfo);
                            });
                        }
                    }
                    //wifi information response contains unique string "__[I_F]__[REG_RSP]"
                    else if (byData.Length >= 47 && byData[0] == 0x5F && byData[1] == 0x5F && byData[2] == 0x5B && byData[3] == 0x49 && byData[4] == 0x5F && byData[5] == 0x46 && byData[6] == 0x5D &&
                        byData[7] == 0x5F && byData[8] == 0x5F && byData[9] == 0x5B && byData[10] == 0x52 && byData[11] == 0x45 && byData[12] == 0x47 && byData[13] == 0x5F &&
                        byData[14] == 0x52 && byData[15] == 0x53 && byData[16] == 0x50 && byData[17] == 0x5D)
                    {
                        // At least 47 bytes are required before MPosWifiInfo parses the reply.
                        MPosWifiInfo wifiInfo = new MPosWifiInfo(byData);

                        MposConnectionInformation connectionInfo = new MposConnectionInformation();
                        connectionInfo.IntefaceType = MPosInterfaceType.MPOS_INTERFACE_WIFI;

                        for (int i = 0; i < 4; i++)
                        {
                            connectionInfo.IpAddress += wifiInfo.Ip[i].ToString() + ".";
                        }

                        for (int i = 0; i < 6; i++)
                        {
                            connectionInfo.MacAddress += wifiInfo.MacAddr[i].ToString("X2") + ":";
                        }

                        connectionInfo.IpAddress = connectionInfo.IpAddress.Remove(connectionInfo.IpAddress.Length - 1, 1);
                        connectionInfo.MacAddress = connectionInfo.MacAddress.Remove(connectionInfo.MacAddress.Length - 1, 1);

                        connectionInfo.PortNumber = (wifiInfo.Port[0] * 256 + wifiInfo.Port[1]).ToString();

                        // This is the fallback name, used when the reply carries no SystemName.
                        connectionInfo.Name = "WiFi (" + connectionInfo.MacAddress + ")";

                        //grab the name from SystemName if not null
                        if (wifiInfo.SystemName != null)
                        {
                            connectionInfo.Name = "";

                            int endOfChar = 0;
                            // Counts bytes up to the first zero terminator. If there is no zero,
                            // the whole array is used.
                            foreach (byte t in wifiInfo.SystemName)
                            {
                                if (t == 0x00)
                                    break;
                                else
                                    ++endOfChar;
                            }

                            byte[] filteredSystemName = new byte[endOfChar];
                            MPosDebug.WriteLine("networkInfoReceived : endOfChar = " + endOfChar);
                            Array.Copy(wifiInfo.SystemName, filteredSystemName, filteredSystemName.Length);

                            // For example, bytes "PRN 1 \0\0" become "PRN 1", and after trimming
                            // and adding the MAC the name is "PRN 1(00:1A:...)" with no space. An
                            // empty name yields just "(MAC)".
                            connectionInfo.Name = Encoding.ASCII.GetString(filteredSystemName);

                            connectionInfo.Name = connectionInfo.Name.Trim();

                            connectionInfo.Name = connectionInfo.Name + "(" + connectionInfo.MacAddress + ")";

                        }

                        // Duplicates are judged only by MAC, so a device whose IP or name changes
                        // keeps its first entry for this run.
                        if (!networkDeviceCollection.Any(x => x.MacAddress == connectionInfo.MacAddress))
                        {
                            MPosDebug.WriteLine("networkInfoReceived : Wi-Fi Name = " + connectionInfo.Name + ", Address = " + connectionInfo.Address);

                            //validation checking to prevent reference the model object from another thread
                            await Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
                            {
                                // The MAC is re-checked on the UI thread, because another reply
                                // for the same MAC may have been added after the outer check.
                                if (!networkDeviceCollection.Any(x => x.MacAddress == connectionInfo.MacAddress))
                                    networkDeviceCollection.Add(connectionInfo);
                            });

                        }

                    }
                }
                catch (Exception x)
                {
                    // Parse or dispatch failures are logged and the reply is dropped, so one
                    // malformed datagram does not stop discovery.
                    MPosDebug.WriteLine("networkInfoReceived : Exception.Message = " + x.Message);
                }

            }

            MPosDebug.WriteLine("networkInfoReceived : END");
        }

    }


}
