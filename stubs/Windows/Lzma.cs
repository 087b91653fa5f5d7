// Stand-in for the embedded LZMA helper, handing compression on to SharpCompress's LZMA encoder.
// The output is the LZMA stream format: the 5 property bytes, the 8-byte little-endian input
// length, then the compressed data.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace WinRT.EltaTix.SevenZip.Compression.LZMA
{
    public static class SevenZipHelper
    {
        public static byte[] Compress(byte[] inputBytes)
        {
            var output = new MemoryStream();
            var compressed = new MemoryStream();
            byte[] properties;
            using (var lzma = new LzmaStream(new LzmaEncoderProperties(), false, compressed))
            {
                lzma.Write(inputBytes, 0, inputBytes.Length);
                properties = lzma.Properties;
            }
            output.Write(properties, 0, properties.Length);
            output.Write(BitConverter.GetBytes((long)inputBytes.Length), 0, 8);
            byte[] data = compressed.ToArray();
            output.Write(data, 0, data.Length);
            return output.ToArray();
        }
    }
}
