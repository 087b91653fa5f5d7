/*
 * Checks how the two stream parsers cut raw reads into per-device frames. MPosBgateDataParser
 * handles frames relayed by the hub, and MPosDataParser handles a device's own headers. Each test
 * feeds byte chunks through dataEnqueue and then inspects what the parser handed to its two
 * callbacks. The Parser helper wires those callbacks to drain the parser's status and data queues
 * into _status and _data, each entry tagged with the id the parser reported.
 */
using System.Collections.Generic;
using System.Linq;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK;
using Xunit;

namespace WinRT.EltaTix.Tests
{
    public class ParserTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so both lists start empty each time.
        /// </summary>
        readonly List<(int id, byte[] data)> _data = new List<(int, byte[])>();
        readonly List<(int id, byte[] status)> _status = new List<(int, byte[])>();

        T Parser<T>(System.Func<System.Action<int>, System.Action<int>, T> create) where T : MPosDataParser
        {
            // The callbacks close over this local, which is set only after create returns; a
            // parser that called back from its constructor would meet null here.
            T parser = null;
            parser = create(id =>
            {
                var s = new byte[4];
                // A status callback takes exactly four bytes from the status queue.
                for (int i = 0; i < 4; i++) s[i] = parser._statusQueue.Dequeue();
                _status.Add((id, s));
            }, id =>
            {
                // A data callback takes everything queued and then clears it, so each _data entry
                // holds only the bytes delivered since the previous callback.
                _data.Add((id, parser._dataQueue.ToArray()));
                parser._dataQueue.Clear();
            });
            return parser;
        }

        static void Same(int id, byte[] data, (int id, byte[] data) got)
        {
            Assert.Equal(id, got.id);
            Assert.Equal(data, got.data);
        }

        /// <summary>
        /// MPosBgateDataParser meets the MPosDataParser constraint, so it derives from that class.
        /// </summary>
        MPosBgateDataParser Hub() => Parser((s, d) => new MPosBgateDataParser(s, d));
        MPosDataParser Direct() => Parser((s, d) => new MPosDataParser(s, d));

        [Fact]
        public void HubFrameSplitAcrossTwoReadsIsJoined()
        {
            var parser = Hub();
            // Hub frame as traced: marker 42 58 4C, one id byte, a two-byte big-endian length,
            // then the payload. Here id 0x28 is 40 and the length is 3, but only one payload byte
            // has arrived, so nothing is delivered yet.
            parser.dataEnqueue(new byte[] { 0x42, 0x58, 0x4C, 0x28, 0x00, 0x03, 0x41 });
            Assert.Empty(_data);
            // These two bytes complete the payload even though 0x42 is also the first marker byte;
            // the declared length decides.
            parser.dataEnqueue(new byte[] { 0x42, 0x43 });
            Same(40, new byte[] { 0x41, 0x42, 0x43 }, _data.Single());
            // A complete frame followed by the first bytes of the next marker keeps them for the next read.
            parser.dataEnqueue(new byte[] { 0x42, 0x58, 0x4C, 0x28, 0x00, 0x01, 0x44, 0x42, 0x58 });
            // The last delivery is 0x45, so the held 42 58 joined this read to form the second
            // frame.
            parser.dataEnqueue(new byte[] { 0x4C, 0x28, 0x00, 0x01, 0x45 });
            Assert.Equal(new byte[] { 0x45 }, _data.Last().data);
        }

        [Fact]
        public void TwoHubFramesInOneReadGoToTheirChannels()
        {
            var parser = Hub();
            // The leading 0xEE belongs to no marker and is skipped. Next come id 0 with length 2
            // and id 0x1E (30) with length 0, back to back.
            parser.dataEnqueue(new byte[] { 0xEE, 0x42, 0x58, 0x4C, 0x00, 0x00, 0x02, 0x18, 0x31, 0x42, 0x58, 0x4C, 0x1E, 0x00, 0x00 });
            Assert.Equal(new[] { 0, 30 }, _data.Select(d => d.id));
            Assert.Equal(new byte[] { 0x18, 0x31 }, _data[0].data);
            // A complete frame with an empty payload is not held back for more data.
            Assert.Empty(_data[1].data);
        }

        [Fact]
        public void HubDeviceListFrameAndPrinterStatusAreSeparated()
        {
            var parser = Hub();
            // Id 0xFF is delivered on channel 255.
            parser.dataEnqueue(new byte[] { 0x42, 0x58, 0x4C, 0xFF, 0x00, 0x02, 0x0A, 0x78 });
            Same(255, new byte[] { 0x0A, 0x78 }, _data.Single());
            // The five-byte payload for id 10 splits into one data byte 0x41 and a four-byte
            // status block.
            parser.dataEnqueue(new byte[] { 0x42, 0x58, 0x4C, 0x0A, 0x00, 0x05, 0x41, 0x14, 0x00, 0x00, 0x0F });
            Same(10, new byte[] { 0x14, 0x00, 0x00, 0x0F }, _status.Single());
            Assert.Equal(new byte[] { 0x41 }, _data.Last().data);
        }

        [Fact]
        public void DirectHeadersGiveTheDeviceListAndTheDevicesData()
        {
            var parser = Direct();
            // A direct header starts with 08 7E; with 0x50 as its third byte, the payload 01 0A
            // goes out on id 255.
            parser.dataEnqueue(new byte[] { 0x08, 0x7E, 0x50, 0x00, 0x02, 0x01, 0x0A });
            Same(255, new byte[] { 0x01, 0x0A }, _data[0]);
            // With 0x44 as the third byte, the fourth byte (0x28) is the id, and the payload
            // starts after three zero bytes.
            parser.dataEnqueue(new byte[] { 0x08, 0x7E, 0x44, 0x28, 0x02, 0x00, 0x00, 0x00, 0x41, 0x42 });
            Same(0x28, new byte[] { 0x41, 0x42 }, _data[1]);
        }

        [Fact]
        public void BytesAfterADirectHeaderAreAllKept()
        {
            var parser = Direct();
            // The header declares length 2, yet all four bytes after it are passed on; the last
            // delivery holds CC DD.
            parser.dataEnqueue(new byte[] { 0x08, 0x7E, 0x44, 0x0A, 0x02, 0x00, 0x00, 0x00, 0xAA, 0xBB, 0xCC, 0xDD });
            Assert.Equal(new byte[] { 0xCC, 0xDD }, _data.Last().data);
            // A 0x52 header is two bytes shorter than a 0x44 one: the payload 0x41 follows right
            // after 0A 01 00.
            parser.dataEnqueue(new byte[] { 0x08, 0x7E, 0x52, 0x0A, 0x01, 0x00, 0x41 });
            Assert.Equal(new byte[] { 0x41 }, _data.Last().data);
        }
    }
}
