/*
 * Opens the individual device controllers through the shared test hub on the address-port
 * interface and checks traffic in both directions. Bytes a controller writes for its device id are
 * read back from the hub's record for that id. Bytes the hub pushes for an id arrive as a JSON
 * data event, but only on the controller opened for that id. HubReceived and OpenDisplay hold the
 * polling and setup the display tests share; OpenDisplay clears the hub's record first, so only
 * each test's own commands are compared. Expected bytes are written as hex and parsed by the hub's
 * ParseHex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SkiaSharp;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;
using WinRT.EltaTix.UwpWrapper;
using Xunit;

namespace WinRT.EltaTix.Tests
{
    public class ControllerTests
    {
        /// <summary>Waits until the hub has received count bytes for the device, then returns them.</summary>
        static async Task<byte[]> HubReceived(int deviceId, int count)
        {
            // Polls every 50 ms until count bytes are there or 5 seconds pass, then waits 200 ms
            // more. Any bytes sent beyond the expected ones then also show up and make the
            // equality check fail.
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (TestHub.Hub.ReceivedFor(deviceId).Length < count && watch.ElapsedMilliseconds < 5000) await Task.Delay(50);
            await Task.Delay(200);
            return TestHub.Hub.ReceivedFor(deviceId);
        }

        static byte[] Hex(string hex) => Hub.HubServer.ParseHex(hex);

        static async Task<MPosControllerBCDImplementation> OpenDisplay()
        {
            TestHub.NewLink();
            TestHub.Hub.ClearReceived();
            // The display controller is built for id 110 and opened on 110, the id whose received
            // bytes the display tests read.
            var display = new MPosControllerBCDImplementation(110, 110);
            Assert.Equal(0, display.selectInterface(2, TestHub.Address));
            Assert.Equal(0, await display.openService(110, 3));
            return display;
        }

        [Fact]
        public async Task ControllerOpensAndClosesOnItsIdBehindTheHub()
        {
            TestHub.NewLink();
            var log = new List<string>();
            Action<string> onLog = line => { lock (log) log.Add(line); };
            TestHub.Hub.Log += onLog;
            try
            {
                var scanner = new ScannerWrapper();
                Assert.Equal(0, scanner.selectInterface(2, TestHub.Address));
                Assert.Equal(0, await scanner.openService(40, 3));
                Assert.True(scanner.isOpen());
                Assert.Equal(40, scanner.getDeviceId());
                // A second open while open is refused, as the open without an id refuses it.
                Assert.Equal(1, await scanner.openService(40, 3));
                await Task.Delay(500);
                // The hub logs the read-mode command it received while id 40 was opening; the 500
                // ms delay gives that line time to arrive.
                lock (log) Assert.Contains("hub <- read mode 1 for device 40", log);
                Assert.Equal(0, await scanner.closeService(3));
                Assert.False(scanner.isOpen());
            }
            finally
            {
                // The handler is removed in finally because TestHub.Hub is shared, and it would
                // otherwise keep collecting lines from later tests.
                TestHub.Hub.Log -= onLog;
            }
        }

        [Fact]
        public async Task DataPushedForTheDeviceArrivesAsJson()
        {
            TestHub.NewLink();
            var msr = new MposMsrController();
            var got = new TaskCompletionSource<string>();
            msr.dataEvent += (s, json) => got.TrySetResult(json);
            msr.selectInterface(2, TestHub.Address);
            Assert.Equal(0, await msr.openService(30, 3));
            TestHub.Hub.Push(30, Hex("25 42 31 0D"));
            Assert.Same(got.Task, await Task.WhenAny(got.Task, Task.Delay(5000)));
            // The pushed hex bytes appear as decimals in the JSON: 0x25 is 37, 0x42 is 66, 0x31 is
            // 49 and 0x0D is 13.
            Assert.Equal("[{\"deviceid\": 30,\"data\": [37,66,49,13]}]", got.Task.Result);
            await msr.closeService(3);
        }

        [Fact]
        public async Task DataOfAnotherDeviceIsNotDelivered()
        {
            TestHub.NewLink();
            var scale = new ScaleControllerComponent();
            var got = new List<string>();
            scale.dataEvent += (s, json) => { lock (got) got.Add(json); };
            scale.selectInterface(2, TestHub.Address);
            Assert.Equal(0, await scale.openService(130, 3));
            // Data for id 40 is pushed first, so if filtering by id failed, that data would reach
            // the handler before the id 130 data.
            TestHub.Hub.Push(40, Hex("39 38 0D"));
            TestHub.Hub.Push(130, Hex("30 2E 35 0D"));
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (got.Count == 0 && watch.ElapsedMilliseconds < 5000) await Task.Delay(50);
            // After the first event, 300 ms more lets any second, wrong event arrive before the
            // list is checked for exactly one entry.
            await Task.Delay(300);
            lock (got) Assert.Equal(new[] { "[{\"deviceid\": 130,\"data\": [48,46,53,13]}]" }, got);
            await scale.closeService(3);
        }

        [Fact]
        public async Task DirectIOBytesReachTheDevice()
        {
            TestHub.NewLink();
            TestHub.Hub.ClearReceived();
            var port = new UsbSerialControllerWrapper();
            port.selectInterface(2, TestHub.Address);
            Assert.Equal(0, await port.openService(120, 3));
            Assert.Equal(0, await port.directIO(Hex("41 54 0D 0A")));
            // The four directIO bytes arrive unchanged in the hub's record for device 120.
            Assert.Equal(Hex("41 54 0D 0A"), await HubReceived(120, 4));
            await port.closeService(3);
        }

        [Fact]
        public async Task UsbSerialIdFoundOnTheLinkIsAvailable()
        {
            TestHub.NewLink();
            var link = new MPosConnectionImplementation(MPosInterfaceType.MPOS_INTERFACE_ETHERNET, TestHub.Address, 0);
            Assert.True(await link.openAsync(MPosDeviceType.MPOS_DEVICE_USB_TO_SERIAL, 3));
            var port = new MPosControllerUSBSerialImplementation(120, 120);
            // With a 1500 ms timeout, the link reports 120 as the lowest id it finds for a
            // USB-to-serial controller.
            Assert.Equal(120, await link.getLowestDeviceId(1500, port));
            Assert.True(await link.isAvailableDeviceId(port, 120));
            await link.closeAsync(3);
        }

        [Fact]
        public async Task DisplayMethodsSendTheirCommands()
        {
            var display = await OpenDisplay();
            string png = Path.Combine(Path.GetTempPath(), "bcd-test-" + Guid.NewGuid().ToString("N") + ".png");
            // 8x2: the first row black and white in turn, the second row white.
            using (var bitmap = new SKBitmap(8, 2))
            {
                // Even x in the first row is black, so that row packs MSB first as 1010 1010, the
                // AA both image stores send; the white second row packs as 00.
                for (int x = 0; x < 8; x++)
                {
                    bitmap.SetPixel(x, 0, x % 2 == 0 ? SKColors.Black : SKColors.White);
                    bitmap.SetPixel(x, 1, SKColors.White);
                }
                using (var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100))
                    File.WriteAllBytes(png, data.ToArray());
            }
            try
            {
                Assert.Equal(0, await display.clearScreen());
                Assert.Equal(0, await display.displayString("HI", 437, 0, 1));
                Assert.Equal(0, await display.showCursor(1));
                Assert.Equal(0, await display.storeImageFile(png, 8, 1));
                // The WriteableBitmap is filled with the same pattern: 16 pixels of 4 bytes each,
                // black for the even ones among the first 8 and white for the rest.
                var wb = new Windows.UI.Xaml.Media.Imaging.WriteableBitmap(8, 2);
                using (var pixels = System.Runtime.InteropServices.WindowsRuntime.WindowsRuntimeBufferExtensions.AsStream(wb.PixelBuffer))
                    for (int i = 0; i < 16; i++)
                        pixels.Write(i < 8 && i % 2 == 0 ? new byte[] { 0, 0, 0, 255 } : new byte[] { 255, 255, 255, 255 });
                Assert.Equal(0, await display.storeImage(wb, 8, 2));
                Assert.Equal(0, await display.displayImage(1, 2, 3));
                Assert.Equal(0, await display.clearImage(1));
                // Traced: clearScreen sends 0C. displayString puts its last argument, 1, in the
                // fourth byte of 1F 24, code page 437 selects table 00, and "HI" goes out as 48
                // 49. storeImageFile and storeImage differ only in the image number byte, 01 and
                // 02, taken from their last argument. displayImage(1, 2, 3) sends its arguments as
                // 02 03 01, and clearImage(1) ends with 01.
                byte[] expected = Hex(
                    "0C" +
                    "1F 24 01 01 1B 52 00 1B 74 00 48 49" +
                    "1F 43 01" +
                    "1B 49 00 01 01 02 AA 00" +
                    "1B 49 00 02 01 02 AA 00" +
                    "1B 49 03 02 03 01" +
                    "1B 49 01 01");
                Assert.Equal(expected, await HubReceived(110, expected.Length));
            }
            finally
            {
                File.Delete(png);
                await display.closeService(3);
            }
        }

        [Fact]
        public async Task DisplayTextIsEncodedInTheChosenCodePage()
        {
            var display = await OpenDisplay();
            // Code page 1252 selects table 0x10 and writes é as E9; code page 51 appears as table
            // byte 0x33, which is 51, with Ư sent as BF.
            Assert.Equal(0, await display.displayString("\u00E9", 1252, 0, 2));
            Assert.Equal(0, await display.displayString("\u01AF", 51, 0, 2));
            byte[] expected = Hex("1F 24 01 02 1B 52 00 1B 74 10 E9" + "1F 24 01 02 1B 52 00 1B 74 33 BF");
            Assert.Equal(expected, await HubReceived(110, expected.Length));
            await display.closeService(3);
        }

        [Fact]
        public async Task DisplayRawTableNumberSelectsThatTable()
        {
            var display = await OpenDisplay();
            // A raw table number of 16 is used as the table itself, 0x10, and é is still sent as
            // E9, just as under code page 1252.
            Assert.Equal(0, await display.displayString("OKé", 16, 0, 1));
            byte[] expected = Hex("1F 24 01 01 1B 52 00 1B 74 10 4F 4B E9");
            Assert.Equal(expected, await HubReceived(110, expected.Length));
            await display.closeService(3);
        }

        [Fact]
        public async Task ControllerRejectsWhatTheCodeChecks()
        {
            TestHub.NewLink();
            var hid = new MPosControllerHidAdapter();
            // directIO before any open returns 1002, and selectInterface refuses interface type 3
            // with 1004.
            Assert.Equal(1002, await hid.directIO(Hex("41")));
            Assert.Equal(1004, hid.selectInterface(3, TestHub.Address));
        }
    }
}
