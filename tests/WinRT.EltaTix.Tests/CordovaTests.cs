/*
 * Exercises the printer API the way a host calls it, against TestHub.DirectPrinter, whose bytes
 * for device 10 are compared as spaced hex strings. Claimed runs the full setup: it saves an
 * entry, opens it by name, claims and enables it, then clears the printer's record so each test
 * sees only its own output. Sent returns whatever has arrived once anything has; Expect waits for
 * an exact total, for output spread over several writes. The static constructor points
 * MPOS_LOCAL_FOLDER at a fresh temporary folder, and DeviceEntry.xml is read and written there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Hub;
using SkiaSharp;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions;
using Xunit;

namespace WinRT.EltaTix.Tests
{
    public class CordovaTests
    {
        static readonly HubServer Printer = TestHub.DirectPrinter;

        static CordovaTests()
        {
            // A new Guid per run keeps DeviceEntry.xml files from earlier runs out of these tests.
            Environment.SetEnvironmentVariable("MPOS_LOCAL_FOLDER", Path.Combine(Path.GetTempPath(), "mpos-tests-" + Guid.NewGuid()));
        }

        /// <summary>A saved, opened, claimed and enabled printer, as a host drives it.</summary>
        static async Task<CyroviaPrinterApi> Claimed()
        {
            TestHub.NewLink();
            var api = new CyroviaPrinterApi();
            // Release comes first, so whatever an earlier test left claimed or open is let go
            // before the entry is added.
            await api.Release();
            Assert.Equal(0, await api.AddEntry("P1", "1", "127.0.0.1:" + Printer.Port));
            Assert.Equal(0, api.Open("P1"));
            Assert.Equal(0, await api.Claim(3000));
            Assert.Equal(0, await api.SetDeviceEnable(true));
            // Cleared after enabling, so bytes sent while claiming and enabling do not count in
            // the comparisons.
            Printer.ClearReceived();
            return api;
        }

        static string Sent()
        {
            // Waits only until at least one record for device 10 exists, so output that arrives in
            // later writes may be missing; Expect covers that case.
            Assert.True(TestHub.WaitFor(() => Printer.Received.Count(r => r.deviceId == 10) >= 1));
            return HubServer.Hex(Printer.ReceivedFor(10));
        }

        /// <summary>Waits for the printer to have received these bytes in all.</summary>
        static void Expect(string hex)
        {
            // The result of WaitFor is ignored here; if the wait runs out, the Assert.Equal that
            // follows reports the bytes actually received.
            TestHub.WaitFor(() => HubServer.Hex(Printer.ReceivedFor(10)) == hex);
            Assert.Equal(hex, HubServer.Hex(Printer.ReceivedFor(10)));
        }

        static string Png()
        {
            // The image is 64 x 32 and all black, so its 2 to 1 aspect sets the scaled heights the
            // bitmap test checks.
            using var bitmap = new SKBitmap(64, 32);
            using (var canvas = new SKCanvas(bitmap)) canvas.Clear(SKColors.Black);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var file = File.Create(path)) bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
            return path;
        }

        [Fact]
        public async Task AddedEntryIsSavedAndFoundAgain()
        {
            var api = new CyroviaPrinterApi();
            Assert.Equal(0, await api.AddEntry("Saved", "1", "127.0.0.1:9"));
            // A name that is no XML name is saved too, and the entries before it stay.
            Assert.Equal(0, await api.AddEntry("2 Saved", "1", "127.0.0.1:9"));
            // The file is read from the folder set in the static constructor.
            string xml = File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("MPOS_LOCAL_FOLDER"), "DeviceEntry.xml"));
            Assert.Contains("<address>127.0.0.1:9</address>", xml);
            // Release empties the entries in memory, so Open reads them back from the file.
            await api.Release();
            Assert.Equal(0, api.Open("Saved"));
            Assert.Equal(0, api.Open("2 Saved"));
        }

        [Fact]
        public async Task TheFirstSavedEntryOfANameIsTheOneClaimed()
        {
            TestHub.NewLink();
            var api = new CyroviaPrinterApi();
            await api.Release();
            string entry = "<E><deviceName>Dup</deviceName><interfaceType>1</interfaceType><address>{0}</address></E>";
            // Two entries share the name Dup. The first points at the printer and the second at
            // port 1, where nothing listens, so a successful Claim shows the first entry was used.
            File.WriteAllText(Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, "DeviceEntry.xml"),
                "<devices>" + string.Format(entry, "127.0.0.1:" + Printer.Port) + string.Format(entry, "127.0.0.1:1") + "</devices>");
            Assert.Equal(0, api.Open("Dup"));
            Assert.Equal(0, await api.Claim(3000));
            await api.Release();
        }

        [Fact]
        public async Task ClaimOpensThePrinterAndEnableIsKept()
        {
            var api = await Claimed();
            Assert.True(await api.GetDeviceEnable());
            Assert.Equal(0, await api.Release());
            Assert.Equal(0, await api.Close());
        }

        [Fact]
        public async Task PrintNormalSendsTheStylesItsEscapesAsk()
        {
            var api = await Claimed();
            // Each escape maps to bytes: bC to 1B 45 01, cA to 1B 61 01, 2C to 1D 21 10, 2lF to
            // two 0A and 1fP to 1D 56 42 00. The letters "Hi " and B go out as 48 69 20 and 42.
            Assert.Equal(0, await api.PrintNormal("Hi \u001b|bCB\u001b|cA\u001b|2C\u001b|2lF\u001b|1fP"));
            Assert.Equal("48 69 20 1B 45 01 42 1B 61 01 1D 21 10 0A 0A 1D 56 42 00", Sent());
            await api.Release();
        }

        [Fact]
        public async Task PrintBarCodeMapsTheUposNumbersToTheDevice()
        {
            var api = await Claimed();
            // Height, width, center alignment and text below.
            Assert.Equal(0, await api.PrintBarCode("12345678", 110, 60, 2, 1, 2));
            // Traced: alignment 1 gives 1B 61 01, text position 2 gives 1D 48 02, height 60 gives
            // 1D 68 3C and width 2 gives 1D 77 02. Symbology 110 sends 1D 6B 49, then the length 8
            // and the eight ASCII digits 31 to 38.
            Assert.Equal("1B 61 01 1D 48 02 1D 66 00 1D 68 3C 1D 77 02 1D 6B 49 08 31 32 33 34 35 36 37 38", Sent());
            Printer.ClearReceived();
            Assert.Equal(0, await api.PrintBarCode("pdf", 201, 0, 0, 2, 0));
            // Symbologies 201 and 204 send 1D 28 6B blocks that carry the data; this call also
            // shows alignment 2 as 1B 61 02.
            Assert.Contains("1B 61 02 1D 28 6B 06 00 30 50 30 70 64 66", Sent());
            Printer.ClearReceived();
            Assert.Equal(0, await api.PrintBarCode("qr", 204, 0, 0, 0, 0));
            Assert.Contains("1D 28 6B 05 00 31 50 30 71 72", Sent());
            // An unknown symbology number, 999, is refused with 1004.
            Assert.Equal(1004, await api.PrintBarCode("x", 999, 0, 0, 0, 0));
            await api.Release();
        }

        [Fact]
        public async Task BitmapsFromBase64AndFromAUrlPrint()
        {
            var api = await Claimed();
            string png = Png();
            Assert.Equal(0, await api.printBitmapWithBase64(Convert.ToBase64String(File.ReadAllBytes(png)), 32, 1));
            // RLE raster, centered, 4 bytes wide and 16 dots high: the height keeps the aspect.
            Assert.StartsWith("1B 61 01 08 43 52 00 00 00 00 00 20 00 10 00", Sent());
            Printer.ClearReceived();
            var http = new HttpListener();
            // A free port is found by starting a TcpListener on port 0 and stopping it at once;
            // HttpListener then needs that fixed port in its prefix.
            var free = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            // Serves the PNG for one request only, then closes the response.
            _ = Task.Run(async () =>
            {
                var context = await http.GetContextAsync();
                byte[] body = File.ReadAllBytes(png);
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            // The query is not part of the downloaded file's name.
            string name = Guid.NewGuid() + ".png";
            Assert.Equal(0, await api.printBitmapWithURL("http://127.0.0.1:" + port + "/" + name + "?size=32", 32, 2));
            Assert.StartsWith("1B 61 02 08 43 52", Sent());
            // The downloaded file is kept in the temporary folder under the name taken from the
            // URL path.
            Assert.True(File.Exists(Path.Combine(Windows.Storage.ApplicationData.Current.TemporaryFolder.Path, name)));
            http.Stop();
            await api.Release();
        }

        [Fact]
        public async Task CutFeedAndDirectIO()
        {
            var api = await Claimed();
            var data = new List<object>();
            api._dataEvent += (s, value) => { lock (data) data.Add(value); };
            // Traced from the Expect call below: CutPaper(100) sends 08 56 01, CutPaper(50) sends
            // 1D 56 00 and MarkFeed sends 0C.
            Assert.Equal(0, await api.CutPaper(100));
            Assert.Equal(0, await api.CutPaper(50));
            Assert.Equal(0, await api.MarkFeed());
            Expect("08 56 01 1D 56 00 0C");
            // The printer's answer to these three bytes comes back once, as a byte array, through
            // _dataEvent.
            Assert.Equal(0, await api.DirectIO(new byte[] { 0x1D, 0x49, 0x41 }));
            Assert.True(TestHub.WaitFor(() => data.Count == 1));
            Assert.Equal(new byte[] { 0x56, 0x31, 0x2E, 0x30, 0x31, 0x00 }, (byte[])data[0]);
            await api.Release();
        }

        [Fact]
        public async Task TransactionAndPageModeSendOneWriteEach()
        {
            var api = await Claimed();
            // TransactionPrint(11) holds output back, so nothing reaches the printer until
            // TransactionPrint(12) sends the T and the cut together as 54 1D 56 00.
            Assert.Equal(0, await api.TransactionPrint(11));
            Assert.Equal(0, await api.PrintNormal("T"));
            Assert.Equal(0, await api.CutPaper(50));
            Assert.Empty(Printer.Received);
            Assert.Equal(0, await api.TransactionPrint(12));
            Assert.Equal("54 1D 56 00", Sent());
            Printer.ClearReceived();
            Assert.Equal(0, await api.PageModePrint(1));
            Assert.Equal(0, await api.SetPageModePrintArea(0, 0, 384, 200));
            Assert.Equal(0, await api.SetPageModePrintDirection(0));
            Assert.Equal(0, await api.SetPageModeHorizontalPosition(10));
            Assert.Equal(0, await api.SetPageModeVerticalPosition(20));
            Assert.Equal(0, await api.PrintNormal("P"));
            Assert.Empty(Printer.Received);
            Assert.Equal(0, await api.PageModePrint(0));
            // Traced: 1B 4C enters page mode, and the area 0, 0, 384, 200 goes as little-endian
            // words, with 384 as 80 01 and 200 as C8 00. Direction 0 is 1B 54 00, and positions 10
            // and 20 are 1B 24 0A 00 and 1D 24 14 00. P is 50, and 0C ends the page.
            Assert.Equal("1B 4C 1B 57 00 00 00 00 80 01 C8 00 1B 54 00 1B 24 0A 00 1D 24 14 00 50 0C", Sent());
            await api.Release();
        }

        [Fact]
        public async Task SetCharacterSetEncodesTheText()
        {
            var api = await Claimed();
            // Under code page 866, Ж becomes 86 and é, which has no byte in that page, goes out as
            // 65; under 1252, é is E9.
            Assert.Equal(0, api.SetCharacterSet(866));
            Assert.Equal(0, await api.PrintNormal("Жé"));
            Assert.Equal(0, api.SetCharacterSet(1252));
            Assert.Equal(0, await api.PrintNormal("é"));
            Expect("86 65 E9");
            await api.Release();
        }

        [Fact]
        public async Task StatusHealthAndPushedStatus()
        {
            var api = await Claimed();
            var statuses = new List<object>();
            api._statusUpdateEvent += (s, value) => { lock (statuses) statuses.Add(value); };
            Assert.Equal(0, await api.CheckHealth(2));
            Assert.EndsWith(HubServer.Hex(System.Text.Encoding.ASCII.GetBytes("CheckHealth: Successful\r\n")), Sent());
            // Level 1 returns 1000, while level 2 printed a report and returned 0.
            Assert.Equal(1000, await api.CheckHealth(1));
            // Paper out, pushed by the printer, is what the next status query reports.
            Printer.Push(10, new byte[] { 0x10, 0x00, 0x0C, 0x0F });
            System.Threading.Thread.Sleep(500);
            Assert.Equal(2, await api.GetPrinterStatus());
            Assert.True(TestHub.WaitFor(() => statuses.Contains(130u)));
            await api.Release();
        }

        [Fact]
        public async Task NetworkAndPairedDevicesAreListed()
        {
            TestHub.NewLink();
            var api = new CyroviaPrinterApi();
            string network = await api.GetNetworkDevice(false, 3);
            // GetNetworkDevice lists the test hub by its loopback address and port, and
            // GetPairedDevice lists TestHub.Mac.
            Assert.Contains("{\"address\": \"127.0.0.1\",\"portNumber\": \"" + TestHub.Hub.Port + "\"", network);
            string paired = await api.GetPairedDevice();
            Assert.Contains("\"address\": \"" + TestHub.Mac + "\"", paired);
        }

        [Fact]
        public async Task MistakesTheApiChecks()
        {
            TestHub.NewLink();
            var api = new CyroviaPrinterApi();
            // Traced: an unknown name gives 1000, Claim without Open gives 5000, and PrintNormal
            // after a Claim without SetDeviceEnable gives 6000.
            Assert.Equal(1000, api.Open("never-added"));
            Assert.Equal(5000, await api.Claim(3000));
            Assert.Equal(0, await api.AddEntry("P2", "1", "127.0.0.1:" + Printer.Port));
            Assert.Equal(0, api.Open("P2"));
            Assert.Equal(0, await api.Claim(3000));
            Assert.Equal(6000, await api.PrintNormal("x"));
            await api.Release();
        }

        [Fact]
        public void TheHelpersPrinterComesFromTheFactory()
        {
            Assert.IsType<MPosDeviceFactoryImplementation>(MPosDeviceFactory.Current);
            // The factory returns no device for the HID type, while the helper's device is the
            // printer implementation.
            Assert.Null(MPosDeviceFactory.Current.createDevice(MPosDeviceType.MPOS_DEVICE_HID));
            Assert.IsType<MPosDevicePrinterImplementation>(CyroviaCordovaSDKHelper.MposDeviceObj);
        }
    }
}
