/*
 * Drives PrinterWrapper against the test hub servers and checks the exact bytes that reach device
 * 10. Open connects over the network interface to either the hub or the directly attached printer,
 * opens device id 10, and clears whatever the open itself sent. Sent then waits until enough
 * writes for device 10 have arrived and returns them as one array for hex comparison. Most
 * expectations are ESC/POS command sequences, so each test calls a wrapper method and pins down
 * exactly how it is encoded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Hub;
using SkiaSharp;
using WinRT.EltaTix.UwpWrapper;
using Xunit;

namespace WinRT.EltaTix.Tests
{
    public class PrinterTests
    {
        static async Task<PrinterWrapper> Open(HubServer hub)
        {
            TestHub.NewLink();
            var printer = new PrinterWrapper();
            // Only the direct printer has command mode 1 selected, and it must be selected before
            // the interface.
            if (hub.Direct != null) Assert.Equal(0, printer.selectCommandMode(1));
            Assert.Equal(0, printer.selectInterface(2, "127.0.0.1:" + hub.Port));
            Assert.Equal(0, await printer.openService(10, 3));
            // Clearing here keeps the bytes exchanged during open out of every later assertion.
            hub.ClearReceived();
            return printer;
        }

        static byte[] Sent(HubServer hub, int count = 1)
        {
            // Waits until at least count separate writes to device 10 are recorded, so a test that
            // makes several calls passes their count instead of racing the hub; a timed-out wait
            // fails the assertion.
            Assert.True(TestHub.WaitFor(() => hub.Received.Count(r => r.deviceId == 10) >= count));
            return hub.ReceivedFor(10);
        }

        /// <summary>
        /// Hex writes each byte as two digits with one space between, so a substring match can only
        /// line up on byte boundaries.
        /// </summary>
        static bool Contains(byte[] data, params byte[] part) => Hex(data).Contains(Hex(part));
        static string Hex(byte[] data) => HubServer.Hex(data);

        static string Png(int width, int height)
        {
            using var bitmap = new SKBitmap(width, height);
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.White);
                // DrawRect takes a width and a height, so the left half of the image is black and
                // the right half white.
                canvas.DrawRect(0, 0, width / 2, height, new SKPaint { Color = SKColors.Black });
            }
            // A fresh GUID name keeps parallel tests from sharing a file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var file = File.Create(path)) bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
            return path;
        }

        [Fact]
        public async Task OpenAndCloseBehindTheHubAndDirectly()
        {
            foreach (var hub in new[] { TestHub.Hub, TestHub.DirectPrinter })
            {
                var printer = await Open(hub);
                Assert.True(printer.isOpen());
                // getDeviceId reports the id that Open passed to openService.
                Assert.Equal(10, printer.getDeviceId());
                Assert.Equal(0, await printer.closeService(3));
                Assert.False(printer.isOpen());
            }
        }

        [Fact]
        public async Task PrintTextSendsItsStyleBeforeTheText()
        {
            var printer = await Open(TestHub.Hub);
            var style = new MposWrapper { Bold = true, Width = 0x10, Height = 0x01, Underline = 1, Alignment = -2 };
            Assert.Equal(0, await printer.printText("Big", style));
            // Trace: ESC a 1 for Alignment -2, ESC M 0, ESC E 1 for Bold, ESC - 1 for Underline,
            // GS B 0, then GS ! 0x11 (Width 0x10 or'ed with Height 0x01), and last the text bytes.
            Assert.Equal("1B 61 01 1B 4D 00 1B 45 01 1B 2D 01 1D 42 00 1D 21 11 42 69 67", Hex(Sent(TestHub.Hub)));
            await printer.closeService(3);
        }

        [Fact]
        public async Task BarcodesSendTheirSymbolWithTheData()
        {
            var printer = await Open(TestHub.Hub);
            Assert.Equal(0, await printer.print1DBarcode("12345678", 110, 2, 60, -2, -13));
            // Trace: ESC a 1 for alignment -2, GS H 2, GS f 0, GS h 0x3C for height 60, GS w 2 for
            // width 2, then GS k with type 0x49 for symbology 110 and length 8 before the eight
            // digits.
            Assert.Equal("1B 61 01 1D 48 02 1D 66 00 1D 68 3C 1D 77 02 1D 6B 49 08 31 32 33 34 35 36 37 38", Hex(Sent(TestHub.Hub)));
            Assert.Equal(0, await printer.printQRCode("qr", 205, -1, 4, 49));
            Assert.Equal(0, await printer.printPDF417("pdf", 201, -1, 0, 0, 2, 3, 50));
            Assert.Equal(0, await printer.printDataMatrix("dm", -1, 3));
            Assert.Equal(0, await printer.printGS1Databar("0123", 72, -1, 2));
            // The 2D symbols are checked only by the blocks that carry their data, which may sit
            // anywhere in the five writes.
            byte[] sent = Sent(TestHub.Hub, 5);
            // In GS ( k, the two-byte length counts the three bytes after it plus the data: 3 + 2
            // for "qr" gives 05 00.
            Assert.True(Contains(sent, 0x1D, 0x28, 0x6B, 0x05, 0x00, 0x31, 0x50, 0x30, (byte)'q', (byte)'r'));
            Assert.True(Contains(sent, 0x1D, 0x28, 0x6B, 0x04, 0x00, 0x30, 0x45, 0x30, 0x32));
            Assert.True(Contains(sent, 0x30, 0x50, 0x30, (byte)'p', (byte)'d', (byte)'f'));
            Assert.True(Contains(sent, 0x50, 0x30, (byte)'d', (byte)'m'));
            // The GS1 type 72 appears as 0x48 just before the digits.
            Assert.True(Contains(sent, 0x33, 0x50, 0x30, 0x48, (byte)'0', (byte)'1', (byte)'2', (byte)'3'));
            await printer.closeService(3);
        }

        [Fact]
        public async Task BarcodeParametersOutsideTheirSetsAreRefused()
        {
            var printer = await Open(TestHub.Hub);
            // Symbology 120, QR type 999 and GS1 type 74 are each outside the accepted sets and
            // give 1004.
            Assert.Equal(1004, await printer.print1DBarcode("1", 120, 2, 60, -1, -11));
            Assert.Equal(1004, await printer.printQRCode("qr", 999, -1, 4, 49));
            Assert.Equal(1004, await printer.printGS1Databar("1", 74, -1, 2));
            await printer.closeService(3);
        }

        [Fact]
        public async Task ImagesPrintAsRasterOfTheWidthAsked()
        {
            var printer = await Open(TestHub.DirectPrinter);
            // One 64 by 32 image is used for every print below, so each expected size can be
            // traced from it.
            string png = Png(64, 32);
            string base64 = Convert.ToBase64String(File.ReadAllBytes(png));
            // RLE and plain raster carry the width in bytes and the height in dots.
            Assert.Equal(0, await printer.printBitmapFile(png, 32, -1, 50, false, true));
            Assert.StartsWith("1B 61 00 08 43 52 00 00 00 00 00 20 00 10 00", Hex(Sent(TestHub.DirectPrinter)));
            TestHub.DirectPrinter.ClearReceived();
            Assert.Equal(0, await printer.printBitmapWithBase64(base64, 64, -1, 50, false, false));
            // At the image's own 64 dots the raster is 64 / 8 = 8 bytes wide and keeps its 32
            // rows, so GS v 0 carries 08 00 and 20 00.
            Assert.StartsWith("1B 61 00 1D 76 30 00 08 00 20 00", Hex(Sent(TestHub.DirectPrinter)));
            TestHub.DirectPrinter.ClearReceived();
            var image = new Windows.UI.Xaml.Media.Imaging.BitmapImage { UriSource = new Uri(png) };
            Assert.Equal(0, await printer.printBitmap(image, 16, -1, 50, false, false));
            // Scaled to 16 dots, the width is 2 bytes and the height 32 × 16 / 64 = 8 dots.
            Assert.StartsWith("1B 61 00 1D 76 30 00 02 00 08 00", Hex(Sent(TestHub.DirectPrinter)));
            TestHub.DirectPrinter.ClearReceived();
            Assert.Equal(0, await printer.printBitmapFileLZMA(png, 32, -1, 128, 0));
            Assert.Equal(0, await printer.printBitmapWithBase64LZMA(base64, 32, -1, 128, 0));
            Sent(TestHub.DirectPrinter, 2);
            // Every write since the last clear, meaning both LZMA prints, must start with left
            // alignment and the same 08 43 4C header.
            foreach (var (id, data) in TestHub.DirectPrinter.Received)
                Assert.StartsWith("1B 61 00 08 43 4C 00 00", Hex(data));
            // A path with no file behind it gives 1008.
            Assert.Equal(1008, await printer.printBitmapFile("/nonexistent/none.png", 32, -1, 50, false, true));
            await printer.closeService(3);
        }

        [Fact]
        public void EscStarDotsBelowTheImageStayWhite()
        {
            // One black pixel in a one-row image: only the strip's top dot is set.
            byte[] cmd = WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.MPosImagePrintCommand.getEscStarCmd(new byte[] { 0, 0, 0, 255 }, 1, 1, 50, -1, false);
            // ESC * mode 1 with a width of 1 sends one byte per column. 0x80 sets only the top
            // bit, and ESC J 8 then feeds past the strip.
            Assert.Equal("1B 61 00 1B 72 00 1B 2A 01 01 00 80 1B 4A 08", Hex(cmd));
        }

        [Fact]
        public async Task PdfPrintsEachPageOfTheRangeAsked()
        {
            var printer = await Open(TestHub.DirectPrinter);
            // Each pair is the last page index and the expected page count: range 0 to 0 prints
            // one page, and 0 to 1 prints both, including the blank second page.
            foreach (var (end, pages) in new[] { (0, 1), (1, 2) })
            {
                string pdf = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
                using (var document = SKDocument.CreatePdf(pdf))
                {
                    document.BeginPage(200, 100).DrawRect(10, 10, 50, 50, new SKPaint { Color = SKColors.Black });
                    document.EndPage();
                    document.BeginPage(200, 100);
                    document.EndPage();
                }
                TestHub.DirectPrinter.ClearReceived();
                Assert.Equal(0, await printer.printPDFfile(pdf, 0, end, 64, -1, 50, false, false));
                // Counts raster headers 8 bytes wide, the 64-dot width asked for; splitting on the
                // header gives one more piece than there are matches.
                Func<int> printed = () => Hex(TestHub.DirectPrinter.ReceivedFor(10)).Split("1B 61 00 1D 76 30 00 08 00").Length - 1;
                // The wait result is not asserted because the count is checked right after.
                TestHub.WaitFor(() => printed() == pages);
                Assert.Equal(pages, printed());
            }
            await printer.closeService(3);
        }

        [Fact]
        public async Task CutAndDrawerSendTheirCommands()
        {
            var printer = await Open(TestHub.Hub);
            Assert.Equal(0, await printer.cutPaper(1));
            Assert.Equal(0, await printer.openDrawer(0));
            // GS V 1 cuts, and ESC p 0 pulses drawer pin 0 with times 0x19 and 0xFF; the two
            // writes come back joined in order.
            Assert.Equal("1D 56 01 1B 70 00 19 FF", Hex(Sent(TestHub.Hub, 2)));
            await printer.closeService(3);
        }

        [Fact]
        public async Task StatusPushedByThePrinterReachesTheHost()
        {
            var printer = await Open(TestHub.Hub);
            var statuses = new List<string>();
            printer.statusUpdateEvent += (s, message) => { lock (statuses) statuses.Add(message); };
            Assert.Equal(0, await printer.asbEnable(true));
            Assert.True(TestHub.WaitFor(() => statuses.Count == 1));
            // The first event after asbEnable reports status 128 for device 10.
            Assert.Equal("[{\"deviceid\": 10,\"status\": 128}]", statuses[0]);
            // The printer answers the enable with its status too; let that land first.
            System.Threading.Thread.Sleep(500);
            // Paper out: byte 2 of the status block.
            TestHub.Hub.Push(10, new byte[] { 0x10, 0x00, 0x0C, 0x0F });
            // Paper out adds 2 to the earlier 128, giving 130.
            Assert.True(TestHub.WaitFor(() => statuses.Contains("[{\"deviceid\": 10,\"status\": 130}]")));
            Assert.Equal(130u, await printer.checkPrinterStatus());
            // The battery value 16 is the first byte, 0x10, of the pushed block.
            Assert.Equal(16u, await printer.checkBattStatus());
            await printer.closeService(3);
        }

        [Fact]
        public async Task TextIsEncodedInTheCodePageSet()
        {
            var printer = await Open(TestHub.Hub);
            Assert.Equal(0, await printer.setCharacterset(866));
            Assert.Equal(0, await printer.setInternationalCharacterset(2));
            Assert.Equal(0, await printer.printText("Ж", null));
            Assert.Equal(0, printer.setTextEncoding(1252));
            Assert.Equal(0, await printer.printText("é", null));
            // Four writes: the two settings and the two texts. 866 is sent as ESC t 0x11, while
            // setTextEncoding sends nothing and only changes how later text is encoded, so Ж
            // becomes 0x86 under 866 and é becomes 0xE9 under 1252.
            Assert.Equal("1B 74 11 1B 52 02 86 E9", Hex(Sent(TestHub.Hub, 4)));
            await printer.closeService(3);
        }

        [Fact]
        public async Task PageAndTransactionModesSendOneWriteEach()
        {
            var printer = await Open(TestHub.Hub);
            Assert.Equal(0, await printer.setPagemode(1));
            Assert.Equal(0, printer.setPagemodePrintArea(0, 0, 384, 200));
            Assert.Equal(0, printer.setPagemodeDirection(1));
            Assert.Equal(0, printer.setPagemodePosition(10, -1));
            Assert.Equal(0, await printer.printText("P", null));
            // In page mode the text is held, so nothing has reached the hub yet.
            Assert.Empty(TestHub.Hub.Received);
            Assert.Equal(0, await printer.setPagemode(0));
            // Trace: ESC L; ESC W with x 0, y 0, width 384 as 80 01 and height 200 as C8 00,
            // little-endian; ESC T 1; ESC $ 0A 00 for x 10, with no vertical move for -1; the text
            // P; then form feed 0C.
            Assert.Equal("1B 4C 1B 57 00 00 00 00 80 01 C8 00 1B 54 01 1B 24 0A 00 50 0C", Hex(Sent(TestHub.Hub)));
            TestHub.Hub.ClearReceived();
            Assert.Equal(0, await printer.setTransaction(1));
            Assert.Equal(0, await printer.printText("A", null));
            Assert.Equal(0, await printer.cutPaper(1));
            // A transaction holds both the text and the cut.
            Assert.Empty(TestHub.Hub.Received);
            Assert.Equal(0, await printer.setTransaction(0));
            Sent(TestHub.Hub);
            // Single proves the whole transaction went out as one write.
            Assert.Equal("41 1D 56 01", Hex(TestHub.Hub.Received.Single().data));
            await printer.closeService(3);
        }

        [Fact]
        public async Task DirectIOQueryRepliesAsDataEvent()
        {
            var printer = await Open(TestHub.Hub);
            var data = new List<string>();
            printer.dataEvent += (s, message) => { lock (data) data.Add(message); };
            Assert.Equal(0, await printer.directIO(new byte[] { 0x1D, 0x49, 0x41 }));
            Assert.True(TestHub.WaitFor(() => data.Count == 1));
            // The reply bytes arrive as decimal numbers in a JSON array under device 10.
            Assert.Equal("[{\"deviceid\": 10,\"data\": [86,49,46,48,49,0]}]", data[0]);
            await printer.closeService(3);
        }

        [Fact]
        public async Task PrintingBeforeOpenIsRefused()
        {
            var printer = new PrinterWrapper();
            // Both calls on a printer that was never opened give 1002.
            Assert.Equal(1002, await printer.printText("x", null));
            Assert.Equal(1002, await printer.directIO(new byte[] { 0x0A }));
        }

        [Fact]
        public async Task TextBeforeTheFirstEscapeIsPrintedWhole()
        {
            var printer = await Open(TestHub.Hub);
            // The text before the first escape is sent unchanged, and ESC|bC becomes ESC E 1.
            // ESC|N expands to a run that ends with left alignment, bold off, reverse off,
            // underline off and normal size before End.
            Assert.Equal(0, await printer.printText("Name \u001b|bCBold\u001b|NEnd", null));
            Assert.Equal(Hex(Encoding.ASCII.GetBytes("Name ").Concat(new byte[] { 0x1B, 0x45, 0x01 }).Concat(Encoding.ASCII.GetBytes("Bold"))
                .Concat(new byte[] { 0x08, 0x4D, 0x00, 0x41, 0x1B, 0x61, 0x00, 0x1B, 0x45, 0x00, 0x1D, 0x42, 0x00, 0x1B, 0x2D, 0x00, 0x1D, 0x21, 0x00 })
                .Concat(Encoding.ASCII.GetBytes("End")).ToArray()), Hex(Sent(TestHub.Hub)));
            await printer.closeService(3);
        }
    }
}
