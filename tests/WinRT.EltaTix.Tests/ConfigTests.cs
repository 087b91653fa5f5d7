/*
 * Drives the configuration device end to end against the shared test hub. Open selects an
 * interface by type number and address, opens the service and returns the wrapper, and each test
 * then reads or writes hub state through it before closing. Interface 2 takes a host:port address
 * and interface 4 takes TestHub.Mac, and both reach the same serial number. The last three tests
 * use their own listeners to cover closing and reopening, an open with nothing listening (1006)
 * and a link that is reset before the start command goes out.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;
using WinRT.EltaTix.UwpWrapper;
using Xunit;

namespace WinRT.EltaTix.Tests
{
    public class ConfigTests
    {
        /// <summary>
        /// Asserts 0 from both selectInterface and openService, so a failing setup stops the test
        /// here rather than at a later, less clear step.
        /// </summary>
        static async Task<MposConfigWrapper> Open(int interfaceType, string address)
        {
            TestHub.NewLink();
            var config = new MposConfigWrapper();
            Assert.Equal(0, config.selectInterface(interfaceType, address));
            Assert.Equal(0, await config.openService(0, 3));
            return config;
        }

        [Fact]
        public async Task ConfigDeviceOverEthernetReadsAndWritesTheHub()
        {
            var config = await Open(2, TestHub.Address);
            Assert.True(config.isOpen());
            Assert.Equal(TestHub.Hub.Devices, (await config.searchDevices()).ToArray());
            Assert.Equal(TestHub.Hub.SerialNumber, await config.getBgateSerialNumber());
            // The five settings written for port 120 come back from getSerialConfig in the same
            // order: 3, 1, 0, 2, 1.
            Assert.Equal(0, await config.setSerialConfig(120, 3, 1, 0, 2, 1));
            Assert.Equal(new[] { 3, 1, 0, 2, 1 }, (await config.getSerialConfig(120)).ToArray());
            Assert.Equal(0, await config.closeService(3));
            Assert.False(config.isOpen());
        }

        [Fact]
        public async Task ConfigDeviceOverBluetoothReachesTheSameHub()
        {
            var config = await Open(4, TestHub.Mac);
            Assert.Equal(TestHub.Hub.SerialNumber, await config.getBgateSerialNumber());
            await config.closeService(3);
        }

        [Fact]
        public async Task ConfigDeviceRejectsWhatTheCodeChecks()
        {
            var config = await Open(2, TestHub.Address);
            // An 8 in the first setting and a 3 in the fourth are each refused with 1004, while
            // the values 3 and 2 in those places were accepted in the test above.
            Assert.Equal(1004, await config.setSerialConfig(120, 8, 0, 0, 0, 0));
            Assert.Equal(1004, await config.setSerialConfig(120, 0, 0, 0, 3, 0));
            // A port the hub does not report has no serial settings to read.
            Assert.Null(await config.getSerialConfig(121));
            await config.closeService(3);
            // After closeService, the serial number query yields null rather than a value kept
            // from before.
            Assert.Null(await config.getBgateSerialNumber());
        }

        [Fact]
        public async Task CloseServiceClosesTheLinkAndAReopenConnectsAgain()
        {
            // TestHub.Hub starts first, so that it keeps the discovery ports.
            using (var hub = new Hub.HubServer(0, TestHub.Hub.Devices).Start())
            {
                var closed = new TaskCompletionSource<bool>();
                hub.Log += line => { if (line == "link closed") closed.TrySetResult(true); };
                // The link goes to this second hub's own port, so the "link closed" log line can
                // only come from this test's close.
                var config = await Open(2, "127.0.0.1:" + hub.Port);
                Assert.Equal(0, await config.closeService(3));
                // Waits at most 3 seconds; WhenAny returning the log task rather than the delay
                // shows the hub saw the link drop.
                Assert.Same(closed.Task, await Task.WhenAny(closed.Task, Task.Delay(3000)));
                Assert.Equal(0, await config.openService(0, 3));
                Assert.Equal(hub.SerialNumber, await config.getBgateSerialNumber());
                await config.closeService(3);
            }
        }

        [Fact]
        public async Task OpenWithNoHubListeningFailsPromptly()
        {
            TestHub.NewLink();
            var config = new MposConfigWrapper();
            // Port 1 on loopback has no listener, so the connect fails; the 5 second bound checks
            // that openService reports 1006 without a long wait.
            config.selectInterface(2, "127.0.0.1:1");
            var watch = Stopwatch.StartNew();
            Assert.Equal(1006, await config.openService(0, 3));
            Assert.True(watch.ElapsedMilliseconds < 5000);
            Assert.False(config.isOpen());
        }

        [Fact]
        public async Task OpenFailsWhenTheStartCommandIsNotWritten()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var accepted = listener.AcceptSocketAsync();
            // The link class is used directly so that the connected event can be hooked before the
            // start command is written.
            var link = new MPosConnectionImplementation(MPosInterfaceType.MPOS_INTERFACE_ETHERNET, "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, 0);
            // The far end resets the link once it is up, before the start command goes out.
            Action reset = () => { accepted.Result.LingerState = new LingerOption(true, 0); accepted.Result.Close(); };
            // LingerOption(true, 0) makes Close send a TCP reset instead of a graceful shutdown,
            // so the link is torn down before its first write; accepted.Result waits for the
            // accept to complete.
            link.addConnectedEvent(reset);
            try
            {
                Assert.False(await link.openAsync(MPosDeviceType.MPOS_DEVICE_CONFIG, 3));
                Assert.False(link.isConnected());
            }
            finally
            {
                // The handler is removed in finally so it is not left on the link when an
                // assertion above fails.
                link.removeConnectedEvent(reset);
                listener.Stop();
            }
        }
    }
}
