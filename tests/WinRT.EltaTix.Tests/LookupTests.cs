/*
 * Drives device discovery through MposLookup2 and checks what each scan lists. Each test calls
 * refreshDevicesList with an interface number and a timeout, expecting 0 on success, then reads
 * the result back with getDeviceList for the same number. Some Ethernet scans go through
 * ScanAgainst. It points the broadcast at a local responder through the MPOS_BROADCAST_ADDRESS
 * environment variable and feeds it crafted replies, so reply filtering and duplicate handling can
 * be tested without a real hub.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using WinRT.EltaTix.UwpWrapper;
using Xunit;

namespace WinRT.EltaTix.Tests
{
    public class LookupTests
    {
        [Fact]
        public async Task EthernetScanFindsTheHubAndItsAddressOpensTheConfigurationDevice()
        {
            var hub = TestHub.Hub;
            var lookup = new MposLookup2();
            // Interface 2 is the Ethernet scan. The found entry's Address is reused below as the
            // interface address of the configuration device, so the scan result must be usable as
            // given.
            Assert.Equal(0, await lookup.refreshDevicesList(2, 3));
            var found = Assert.Single(lookup.getDeviceList(2));
            Assert.Equal("Ethernet (" + TestHub.Mac + ")", found.Name);
            Assert.Equal(TestHub.Address, found.Address);

            TestHub.NewLink();
            var config = new MposConfigWrapper();
            // The first argument of openService is the device id, as PrinterTests shows with
            // openService(10, …) and getDeviceId() returning 10.
            Assert.Equal(0, config.selectInterface(2, found.Address));
            Assert.Equal(0, await config.openService(0, 3));
            await config.closeService(3);
        }

        [Fact]
        public async Task WifiScanNamesTheHubAfterItsSystemName()
        {
            var hub = TestHub.Hub;
            var lookup = new MposLookup2();
            Assert.Equal(0, await lookup.refreshDevicesList(1, 3));
            var found = Assert.Single(lookup.getDeviceList(1));
            // Wifi names join the system name and MAC with no space, while Ethernet names put a
            // space before the parenthesis.
            Assert.Equal(hub.SystemName + "(" + TestHub.Mac + ")", found.Name);
            Assert.Equal(TestHub.Address, found.Address);
        }

        [Fact]
        public async Task BluetoothListIsThePairedDevices()
        {
            TestHub.NewLink();
            var lookup = new MposLookup2();
            Assert.Equal(0, await lookup.refreshDevicesList(4, 3));
            var found = Assert.Single(lookup.getDeviceList(4));
            Assert.Equal("Hub", found.Name);
            // Bluetooth entries carry the MAC itself as Address, with no IP or port.
            Assert.Equal(TestHub.Mac, found.Address);
        }

        [Fact]
        public async Task ScanRejectsWhatTheCodeChecks()
        {
            var lookup = new MposLookup2();
            // Interface 3 is not accepted for a scan and gives 1001.
            Assert.Equal(1001, await lookup.refreshDevicesList(3, 1));
            var watch = Stopwatch.StartNew();
            // With no replies, a scan with timeout 1 ends with 5000, and it returns within 3000 ms
            // instead of waiting on.
            Assert.Equal(5000, await ScanAgainst(1, new byte[0][]));
            Assert.True(watch.ElapsedMilliseconds < 3000);
        }

        [Fact]
        public async Task RepliesTooShortOrWithAWrongMarkerAreIgnored()
        {
            // EthernetReply is 30 bytes, so taking 29 leaves a reply one byte short.
            byte[] shortReply = EthernetReply(0x11, 9100).Take(29).ToArray();
            byte[] wrongMarker = EthernetReply(0x22, 9100);
            // Index 3 is the last of the four leading marker bytes; the rest of the reply stays
            // valid, so only the marker check can reject it.
            wrongMarker[3] = 0x00;
            Assert.Equal(5000, await ScanAgainst(1, shortReply, wrongMarker));
        }

        [Fact]
        public async Task TheSameMacIsListedOnce()
        {
            // The first two replies share the last MAC byte 0x33 and differ only in port; the
            // third has 0x44.
            Assert.Equal(0, await ScanAgainst(1, EthernetReply(0x33, 9101), EthernetReply(0x33, 9102), EthernetReply(0x44, 9103)));
            // A fresh MposLookup2 returns the list filled by the scan inside ScanAgainst, so the
            // list outlives the instance that built it.
            var list = new MposLookup2().getDeviceList(2);
            // The first reply for a MAC wins and reply order is kept: 9101 stays, 9102 is dropped,
            // 9103 follows.
            Assert.Equal(new[] { "127.0.0.1:9101", "127.0.0.1:9103" }, list.Select(d => d.Address).ToArray());
        }

        static byte[] EthernetReply(byte macLast, int port)
        {
            return new byte[] { 0x49, 0x4D, 0x49, 0x4E, 0x02, 0, 0, 0, 0, macLast, 127, 0, 0, 1, (byte)(port >> 8), (byte)port }
                .Concat(new byte[14]).ToArray();
        }

        /// <summary>
        /// Runs an Ethernet scan whose broadcast goes to a responder on 127.0.0.3 that answers
        /// with the given replies, in order.
        /// </summary>
        static async Task<int> ScanAgainst(int timeout, params byte[][] replies)
        {
            // Bound before the scan starts, so the request sent to port 48781 of the redirected
            // address has a listener when it arrives.
            using var responder = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.3"), 48781));
            var answering = Task.Run(async () =>
            {
                var request = await responder.ReceiveAsync();
                // Every reply goes back to the request's source endpoint, in the order given.
                foreach (var reply in replies) await responder.SendAsync(reply, reply.Length, request.RemoteEndPoint);
            });
            Environment.SetEnvironmentVariable("MPOS_BROADCAST_ADDRESS", "127.0.0.3");
            try
            {
                return await new MposLookup2().refreshDevicesList(2, timeout);
            }
            finally
            {
                // Cleared in finally, so later scans fall back to their usual broadcast address
                // even if this scan throws.
                Environment.SetEnvironmentVariable("MPOS_BROADCAST_ADDRESS", null);
            }
        }
    }
}
