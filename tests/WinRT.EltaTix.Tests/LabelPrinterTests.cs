/*
 * Checks the label printer's text command language byte for byte: each call must produce the shown
 * command lines for device 1. The lines are read back from a hub's record as Latin-1 text, so
 * binary image bytes map one to one onto characters. Open selects the address-port interface on
 * either the shared TestHub.Hub or DirectHub, a second hub with device 1 only, and records status
 * and data events into lists. The rule tests expect 1002 before open, 1004 with nothing sent for
 * rejected parameters, and a single write for a transaction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Hub;
using SharpCompress.Compressors.LZMA;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK;
using WinRT.EltaTix.UwpWrapper;
using Xunit;

namespace WinRT.EltaTix.Tests
{
    public class LabelPrinterTests
    {
        /// <summary>A label printer reached directly, played by a second hub stand-in.</summary>
        static readonly HubServer DirectHub = new HubServer(0, new[] { 1 }, "label").Start();

        /// <summary>A 16 x 8 PNG: the left half black, the right half white.</summary>
        const string Png = "iVBORw0KGgoAAAANSUhEUgAAABAAAAAICAIAAAB/FOjAAAAAFUlEQVR4nGNgwAH+4wC41I9qoEgDAH+Pv0EjWq6DAAAAAElFTkSuQmCC";

        /// <summary>
        /// xUnit creates a new class instance for each test, so these lists start empty in every
        /// test; each handler appends the JSON string it receives.
        /// </summary>
        readonly List<string> _status = new List<string>();
        readonly List<string> _data = new List<string>();

        async Task<LabelPrinterComponent> Open(HubServer hub = null)
        {
            hub = hub ?? TestHub.Hub;
            TestHub.NewLink();
            var printer = new LabelPrinterComponent();
            printer.statusUpdateEvent += (s, json) => _status.Add(json);
            printer.dataEvent += (s, json) => _data.Add(json);
            Assert.Equal(0, printer.selectInterface(2, "127.0.0.1:" + hub.Port));
            // Command mode 1 is chosen only when the hub has a Direct value, and before
            // openService, so the open already runs in that mode.
            if (hub.Direct != null) Assert.Equal(0, printer.selectCommandMode(1));
            Assert.Equal(0, await printer.openService(1, 3));
            // Cleared after open, so the commands sent while opening are not part of the text Sent
            // returns.
            hub.ClearReceived();
            return printer;
        }

        /// <summary>What device 1 received, as text, once it ends with the given command.</summary>
        static Task<string> Sent(string last, HubServer hub = null)
        {
            return Sent(text => text.EndsWith(last), hub);
        }

        static async Task<string> Sent(Func<string, bool> done, HubServer hub = null)
        {
            hub = hub ?? TestHub.Hub;
            var watch = Stopwatch.StartNew();
            string text;
            // Polls every 20 ms for up to 3 seconds and returns the text either way, so a timeout
            // shows up as a mismatch that includes the received text.
            while (!done(text = Encoding.Latin1.GetString(hub.ReceivedFor(1))) && watch.ElapsedMilliseconds < 3000)
                await Task.Delay(20);
            return text;
        }

        static string PngFile()
        {
            // The same fixed path is rewritten on each call, always with the same PNG bytes.
            string path = Path.Combine(Path.GetTempPath(), "label-test-half.png");
            File.WriteAllBytes(path, Convert.FromBase64String(Png));
            return path;
        }

        // ------------------------------------------------------------------ jobs

        [Fact]
        public async Task OpenAndCloseInHubAndDirectMode()
        {
            TestHub.Hub.ClearReceived();
            var printer = await Open();
            Assert.True(printer.isOpen());
            Assert.Equal(0, await printer.closeService(3));
            Assert.False(printer.isOpen());

            DirectHub.ClearReceived();
            TestHub.NewLink();
            printer = new LabelPrinterComponent();
            printer.selectInterface(2, "127.0.0.1:" + DirectHub.Port);
            printer.selectCommandMode(1);
            Assert.Equal(0, await printer.openService(1, 3));
            // The model query went out framed for device 1, the id given first to openService.
            Assert.Equal("CB@^PI0\r\n^PI02\r\n", await Sent("^PI02\r\n", DirectHub));
            Assert.Equal(0, await printer.closeService(3));
        }

        [Fact]
        public async Task SettingsSendTheirCommands()
        {
            var p = await Open();
            Assert.Equal(0, await p.setDensity(14));
            Assert.Equal(0, await p.setSpeed(3));
            Assert.Equal(0, await p.setWidth(832));
            Assert.Equal(0, await p.setLength(400, 24, 'G', 0));
            Assert.Equal(0, await p.setOrientation('T'));
            Assert.Equal(0, await p.setMargin(10, 20));
            Assert.Equal(0, await p.setOffset(-5));
            Assert.Equal(0, await p.setCuttingPosition(7));
            Assert.Equal(0, await p.setAutoCutter(true, 3));
            Assert.Equal(0, await p.setBackFeedOption(true, 5));
            Assert.Equal(0, await p.setBufferMode(false));
            Assert.Equal(0, await p.setPrintingType('t'));
            Assert.Equal(0, await p.setCharacterset(1252, 3));
            Assert.Equal(0, p.setTextEncoding(850));
            // Traced: setAutoCutter(true, 3) becomes CUTy,3, setBackFeedOption(true, 5) becomes
            // SF1,5 and setBufferMode(false) becomes SB0. setCharacterset(1252, 3) ends the list
            // as CS3,6, and setTextEncoding(850) adds no line of its own.
            Assert.Equal("SD14\r\nSS3\r\nSW832\r\nSL400,24,G,0\r\nSOT\r\nSM10,20\r\nSA-5\r\nTA7\r\nCUTy,3\r\nSF1,5\r\nSB0\r\nSTt\r\nCS3,6\r\n",
                await Sent("CS3,6\r\n"));
            await p.closeService(3);
        }

        [Fact]
        public async Task DrawingSendsTextBarcodeShapeAndImageCommands()
        {
            var p = await Open();
            // drawTextDeviceFont sends a CS line before its T command and writes an
            // inter-character space of 0 as +0.
            Assert.Equal(0, await p.drawTextDeviceFont("Hi", 1, 2, '0', 1, 1, 0, 0, false, true, false, 0));
            Assert.Equal(0, await p.drawTextVectorFont("Hi", 1, 2, 'U', 20, 20, -2, 1, true, false, true, false, 2));
            Assert.Equal(0, await p.drawBarcode1D("123", 1, 2, 1, 2, 6, 50, 1, 0, 0));
            Assert.Equal(0, await p.drawBarcodeMaxiCode("M", 1, 2, 2));
            Assert.Equal(0, await p.drawBarcodePDF417("P", 1, 2, 3, 4, 1, 0, true, 0, 2, 10, 0));
            Assert.Equal(0, await p.drawBarcodeQRCode("Q", 1, 2, 4, 2, 1, 0));
            Assert.Equal(0, await p.drawBarcodeDataMatrix("D", 1, 2, 2, true, 0));
            Assert.Equal(0, await p.drawBarcodeAztec("A", 1, 2, 3, false, 23, true, 1, "ID", 0));
            Assert.Equal(0, await p.drawBarcodeCode49("K", 1, 2, 2, 6, 40, 1, 0, 0));
            Assert.Equal(0, await p.drawBarcodeCodaBlock("C", 1, 2, 2, 6, 40, true, 10, 'A', 5));
            Assert.Equal(0, await p.drawBarcodeMicroPDF("B", 1, 2, 3, 4, 5, 0));
            Assert.Equal(0, await p.drawBarcodeIMB("I", 1, 2, true, 0));
            Assert.Equal(0, await p.drawBarcodeMSI("M", 1, 2, 2, 6, 40, 1, true, 2, 0));
            Assert.Equal(0, await p.drawBarcodePlessey("P", 1, 2, 2, 6, 40, true, 1, 0));
            Assert.Equal(0, await p.drawBarcodeTLC39("T", 1, 2, 2, 6, 40, 4, 2, 0));
            Assert.Equal(0, await p.drawBarcodeRSS("R", 1, 2, 1, 2, 1, 40, 22, 0));
            Assert.Equal(0, await p.drawBlock(10, 20, 100, 200, 'B', 3));
            Assert.Equal(0, await p.drawCircle(10, 20, 1, 2));
            // drawImageFile scales the 16 x 8 PNG to width 8 and height 4, so each row is one
            // byte: F0, from four black dots then four white. The LD header gives width 1 byte and
            // height 4 as little-endian words.
            Assert.Equal(0, await p.drawImageFile(PngFile(), 0, 0, 8, 50, false, false));
            // At width 16 the image stays 2 bytes by 8 rows; with compression on, each row goes as
            // the same four bytes, repeated eight times in the LCR command.
            Assert.Equal(0, await p.drawImageWithBase64(Png, 0, 0, 16, 50, false, true));
            Assert.Equal(0, await p.drawImageFileLZMA(PngFile(), 0, 0, 16, 128, 0));
            Assert.Equal(0, await p.drawImageWithBase64LZMA(Png, 0, 0, 16, 128, 0));
            // The LZMA output is not a fixed byte string, so the wait is for two LCL commands and
            // a final line end, and the fixed part is compared as a prefix.
            string sent = await Sent(text => text.Split("LCL").Length == 3 && text.EndsWith("\r\n"));
            string[] expected =
            {
                "CS0,6\r\nT1,2,0,1,1,+0,B,N,0,L,0,'Hi'\r\n",
                "CS0,6\r\nV1,2,U,20,20,-2,N,R,I,1,C,0,'Hi'\r\n",
                "B11,2,1,2,6,50,0,1,0,'123'\r\n",
                "B21,2,M,2,'M'\r\n",
                "B21,2,P,3,4,1,0,1,0,2,10,0,'P'\r\n",
                "B21,2,Q,2,1,4,0,'Q'\r\n",
                "B21,2,D,2,R,0,'D'\r\n",
                "B21,2,A,3,0,23,1,1,ID,0,'A'\r\n",
                "B21,2,K,2,6,40,0,0,1,'K'\r\n",
                "B21,2,C,2,6,40,1,10,A,5,0,'C'\r\n",
                "B21,2,B,3,4,5,0,'B'\r\n",
                "B31,2,I,0,1,'I'\r\n",
                "B31,2,M,2,6,40,1,1,0,2,'M'\r\n",
                "B31,2,P,2,6,40,1,0,1,'P'\r\n",
                "B31,2,T,2,6,40,4,2,0,'T'\r\n",
                "B31,2,R,1,2,1,40,22,0,'R'\r\n",
                "BD10,20,100,200,B,3\r\n",
                "CD10,20,1,2\r\n",
                "LD\0\0\0\0\u0001\0\u0004\0\u00F0\u00F0\u00F0\u00F0\r\n",
                "LCR\0\0\0\0\0\u0002\0\u0008\0" + string.Concat(Enumerable.Repeat("\u00FF\u0001\0\u0001", 8)) + "\r\n",
            };
            string text = string.Concat(expected);
            Assert.StartsWith(text, sent);
            // Both LZMA forms send the same LCL command.
            string rest = sent.Substring(text.Length);
            // Splitting on LCL gives one more piece than there are matches, hence the minus one.
            Assert.Equal(2, rest.Split("LCL").Length - 1);
            await p.closeService(3);
        }

        [Fact]
        public async Task PrintBufferPrintsTheCopies()
        {
            var p = await Open();
            Assert.Equal(0, await p.printBuffer(2));
            Assert.Equal("P2\r\n", await Sent("P2\r\n"));
            await p.closeService(3);
        }

        [Fact]
        public async Task ModelNameOpenTakesTheIdGivenAndOneCopyIsTheDefault()
        {
            // Only the plugin offers the model-name open and printBuffer's default.
            TestHub.NewLink();
            var p = new MPosDeviceLabelPrinterImplementation(1, 600);
            p.selectInterface(2, "127.0.0.1:" + DirectHub.Port);
            p.selectCommandMode(1);
            Assert.Equal(0, await p.openService("XD5", 1, 3));
            // openService with a model name keeps the id 1 it was given as DeviceID.
            Assert.Equal(1, p.DeviceID);
            DirectHub.ClearReceived();
            // printBuffer with no argument prints one copy, sent as P1.
            Assert.Equal(0, await p.printBuffer());
            Assert.Equal("P1\r\n", await Sent("\r\n", DirectHub));
            await p.closeService(3);
        }

        [Fact]
        public async Task StatusAndDirectIOGiveTheDevicesAnswers()
        {
            var p = await Open(DirectHub);
            // No paper, paper eject, head failure and paper detected: their bits combine.
            DirectHub.LabelStatus = new byte[] { 0x0C, 0xA0 };
            // The four bits add up to 0x20 + 0x10 + 0x40 + 0x100 = 32 + 16 + 64 + 256 = 368, the
            // value carried by the single status event.
            Assert.Equal(0x20 | 0x10 | 0x40 | 0x100, await p.checkPrinterStatus());
            // DirectHub is shared, so its status bytes are set back to zeros right away, before a
            // later assertion can fail and leave them set.
            DirectHub.LabelStatus = new byte[] { 0x00, 0x00 };
            Assert.Equal("[{\"deviceid\": 1,\"status\": 368}]", _status.Single());
            // The answer to the raw query arrives as one data event, holding the model name and CR
            // LF as decimal bytes.
            Assert.Equal(0, await p.directIO(Encoding.ASCII.GetBytes("^PI0\r\n")));
            string name = string.Join(",", Encoding.ASCII.GetBytes(DirectHub.LabelModelName + "\r\n"));
            Assert.Equal("[{\"deviceid\": 1,\"data\": [" + name + "]}]", _data.Single());
            // Status was queried with ^cp before the directIO bytes went out unchanged.
            Assert.Equal("^cp\r\n^PI0\r\n", await Sent("^PI0\r\n", DirectHub));
            await p.closeService(3);
        }

        [Fact]
        public async Task RfidMethodsSendTheirCommands()
        {
            var p = await Open();
            Assert.Equal(0, await p.setupRFID(1, 0, 9, 45));
            Assert.Equal(0, await p.setRFIDPosition(-5));
            Assert.Equal(0, await p.calibrateRFID());
            Assert.Equal(0, await p.writeRFID('H', 2, 0, "0A1B2C"));
            // For type E the two numbers are dropped and only the data is sent.
            Assert.Equal(0, await p.writeRFID('E', 5, 9, "3000"));
            // The four passwords go out joined by commas inside one quoted field.
            Assert.Equal(0, await p.setRFIDPassword("a", "b", "c", "d"));
            Assert.Equal(0, await p.lockRFID());
            Assert.Equal(0, await p.setEPCDataStructure(96, "32,32,32"));
            Assert.Equal(">RFS,1,1,5,30\r\n>RFTP,-5\r\n>RFCP,\r\n>RFW,H,4,3,'0A1B2C'\r\n>RFW,E,'3000'\r\n>RFZ,'a,b,c,d'\r\n>RFLK,\r\n>RFES,96,'32,32,32'\r\n",
                await Sent(">RFES,96,'32,32,32'\r\n"));
            await p.closeService(3);
        }

        [Fact]
        public async Task TransactionSendsTheDrawingsInOneWrite()
        {
            var p = await Open();
            // Transaction mode 1 holds back the drawing and print commands; the 300 ms wait below
            // shows that nothing reached the hub.
            Assert.Equal(0, await p.setTransaction(1));
            Assert.Equal(0, await p.drawCircle(1, 2, 1, 1));
            Assert.Equal(0, await p.drawBlock(1, 2, 3, 4, 'O', 1));
            Assert.Equal(0, await p.printBuffer(1));
            await Task.Delay(300);
            Assert.Empty(TestHub.Hub.ReceivedFor(1));
            Assert.Equal(0, await p.setTransaction(0));
            await Sent("P1\r\n");
            // Single proves the three commands arrived as one record; drawBlock with shape O
            // leaves out the thickness, giving BD1,2,3,4,O.
            Assert.Equal("CD1,2,1,1\r\nBD1,2,3,4,O\r\nP1\r\n", Encoding.ASCII.GetString(TestHub.Hub.Received.Single(r => r.deviceId == 1).data));
            await p.closeService(3);
        }

        // ------------------------------------------------------------------ rules

        [Fact]
        public async Task MethodsBeforeOpenReturnNotOpen()
        {
            // A component that was never opened returns 1002 from drawing, settings, RFID and
            // print calls alike.
            var p = new LabelPrinterComponent();
            Assert.Equal(1002, await p.setDensity(3));
            Assert.Equal(1002, await p.drawBarcodeQRCode("Q", 0, 0, 1, 2, 1, 0));
            Assert.Equal(1002, await p.drawImageWithBase64(Png, 0, 0, 16, 50, false, true));
            Assert.Equal(1002, await p.lockRFID());
            Assert.Equal(1002, await p.printBuffer(1));
        }

        [Fact]
        public async Task ParametersOutOfRangeReturnInvalidParameter()
        {
            var p = await Open();
            Assert.Equal(1004, await p.setOrientation('X'));
            Assert.Equal(1004, await p.setLength(400, 24, 'Z', 0));
            Assert.Equal(1004, await p.drawCircle(0, 0, 99, 1));
            Assert.Equal(1004, await p.drawBlock(0, 0, 1, 1, 'Z', 1));
            Assert.Equal(1004, await p.drawBarcodeDataMatrix("D", 0, 0, 1, false, 9));
            Assert.Equal(1004, await p.drawBarcodePlessey("P", 0, 0, 1, 1, 1, false, 99, 0));
            Assert.Equal(1004, await p.drawTextVectorFont("x", 0, 0, 'Z', 1, 1, 0, 0, false, false, false, false, 0));
            Assert.Equal(1004, await p.setupRFID(7, 1, 1, 1));
            Assert.Equal(1004, await p.setEPCDataStructure(96, "32,32"));
            Assert.Equal(1004, p.setTextEncoding(12345));
            // An image width of 0 is refused like the other bad values.
            Assert.Equal(1004, await p.drawImageFile(PngFile(), 0, 0, 0, 50, false, false));
            // The 300 ms wait and the empty record confirm that none of the refused calls sent
            // anything.
            await Task.Delay(300);
            Assert.Empty(TestHub.Hub.ReceivedFor(1));
            await p.closeService(3);
        }

        [Fact]
        public async Task TextIsEncodedWithTheCodePageAndCharacterSetChosen()
        {
            var p = await Open();
            // Greek (the printer's code 18); its international set stays for the text that follows.
            Assert.Equal(0, await p.setCharacterset(928, 2));
            // The Greek letters encode under 928 as E1 E2 E3, and the text command repeats the
            // CS2,18 line before itself.
            Assert.Equal(0, await p.drawTextVectorFont("αβγ", 0, 0, 'U', 1, 1, 0, 0, false, false, false, false, 0));
            // setTextEncoding(866) sends nothing at once; the next text command carries CS2,15
            // with the kept set 2, and ЖЯ goes out as 86 9F.
            Assert.Equal(0, p.setTextEncoding(866));
            Assert.Equal(0, await p.drawTextDeviceFont("ЖЯ", 0, 0, '0', 1, 1, 0, 0, false, false, false, 0));
            string sent = await Sent("\u0086\u009F'\r\n");
            Assert.Equal("CS2,18\r\n"
                + "CS2,18\r\nV0,0,U,1,1,+0,N,N,N,0,L,0,'\u00E1\u00E2\u00E3'\r\n"
                + "CS2,15\r\nT0,0,0,1,1,+0,N,N,0,L,0,'\u0086\u009F'\r\n", sent);
            await p.closeService(3);
        }

        [Fact]
        public async Task LzmaImageCommandHoldsTheCompressedRows()
        {
            var p = await Open();
            Assert.Equal(0, await p.drawImageFileLZMA(PngFile(), 3, 4, 16, 128, 0));
            byte[] sent = Encoding.Latin1.GetBytes(await Sent("\r\n"));
            // Header traced: LCL, a 00 byte, x 3 and y 4 as little-endian words, then 2 bytes per
            // row and 8 rows.
            Assert.Equal(new byte[] { 0x4C, 0x43, 0x4C, 0x00, 3, 0, 4, 0, 2, 0, 8, 0 }, sent.Take(12).ToArray());
            // The compressed length is three little-endian bytes, and the whole command is the 15
            // header bytes, that length and the closing CR LF.
            int length = sent[12] | (sent[13] << 8) | (sent[14] << 16);
            Assert.Equal(15 + length + 2, sent.Length);
            byte[] lzma = sent.Skip(15).Take(length).ToArray();
            // LZMA-alone: 5 property bytes, the 8-byte length of the rows, then the stream.
            long size = BitConverter.ToInt64(lzma, 5);
            var rows = new byte[size];
            // The decoder gets the 5 property bytes, the stream from offset 13 and the row size
            // read from the header.
            using (var decoder = new LzmaStream(lzma.Take(5).ToArray(), new MemoryStream(lzma, 13, lzma.Length - 13), lzma.Length - 13, size))
                decoder.ReadExactly(rows);
            // Each of the 8 rows of 16 dots is FF 00: the black left half sets all 8 bits of the
            // first byte, and the white half sets none of the second.
            Assert.Equal(Enumerable.Repeat(new byte[] { 0xFF, 0x00 }, 8).SelectMany(b => b), rows);
            await p.closeService(3);
        }
    }
}
