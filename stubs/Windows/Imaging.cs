// Stand-in for Windows.Graphics.Imaging, Windows.UI.Xaml.Media.Imaging and the pixel buffer of a
// WriteableBitmap, handing decoding, scaling and encoding on to SkiaSharp. Pixels are BGRA8 with
// straight alpha. A decoder reads its stream from position 0.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using SkiaSharp;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Graphics.Imaging
{
    public enum BitmapPixelFormat { Unknown = 0, Rgba16 = 12, Rgba8 = 30, Gray16 = 57, Gray8 = 62, Bgra8 = 87, Nv12 = 103, Yuy2 = 107 }
    public enum BitmapAlphaMode { Premultiplied = 0, Straight = 1, Ignore = 2 }
    public enum ExifOrientationMode { IgnoreExifOrientation = 0, RespectExifOrientation = 1 }
    public enum ColorManagementMode { DoNotColorManage = 0, ColorManageToSRgb = 1 }

    public sealed class BitmapTransform
    {
        public uint ScaledWidth { get; set; }
        public uint ScaledHeight { get; set; }
    }

    public sealed class PixelDataProvider
    {
        readonly byte[] _pixels;
        internal PixelDataProvider(byte[] pixels) { _pixels = pixels; }
        public byte[] DetachPixelData() => _pixels;
    }

    public sealed class SoftwareBitmap
    {
        internal SoftwareBitmap(int width, int height) { PixelWidth = width; PixelHeight = height; }
        public int PixelWidth { get; }
        public int PixelHeight { get; }
    }

    public sealed class BitmapDecoder
    {
        public static Guid BmpDecoderId { get; } = new Guid("6b462062-7cbf-400d-9fdb-813dd10f2778");
        public static Guid PngDecoderId { get; } = new Guid("389ea17b-5078-4cde-b6ef-25c15175c751");
        public static Guid JpegDecoderId { get; } = new Guid("9456a480-e88b-43ea-9e73-0b2d9b71b1ca");
        public static Guid GifDecoderId { get; } = new Guid("381dda3c-9ce9-4834-a23e-1f98f8fc52be");
        public static Guid TiffDecoderId { get; } = new Guid("b54e85d9-fe23-499f-8b88-6acea713752b");
        public static Guid JpegXRDecoderId { get; } = new Guid("a26cec36-234c-4950-ae16-e34aace71d0d");

        readonly SKBitmap _bitmap;

        BitmapDecoder(SKBitmap bitmap)
        {
            _bitmap = bitmap;
        }

        public uint PixelWidth => (uint)_bitmap.Width;
        public uint PixelHeight => (uint)_bitmap.Height;

        public static IAsyncOperation<BitmapDecoder> CreateAsync(IRandomAccessStream stream)
        {
            return Task.Run(() => new BitmapDecoder(Decode(((RandomAccessStream)stream).ToArray()))).AsAsyncOperation();
        }

        public static IAsyncOperation<BitmapDecoder> CreateAsync(Guid decoderId, IRandomAccessStream stream)
        {
            // The decoder id is ignored in this stub; Windows uses that codec and fails on data of
            // another format.
            return CreateAsync(stream);
        }

        internal static SKBitmap Decode(byte[] data)
        {
            using var decoded = SKBitmap.Decode(data) ?? throw new COMException("The component cannot be found.", unchecked((int)0x88982F50));
            return decoded.Copy(SKColorType.Bgra8888);
        }

        /// <summary>The pixels scaled to the transform's size (the image's own where it gives none), as BGRA8.</summary>
        public IAsyncOperation<PixelDataProvider> GetPixelDataAsync(BitmapPixelFormat pixelFormat, BitmapAlphaMode alphaMode, BitmapTransform transform, ExifOrientationMode exifOrientationMode, ColorManagementMode colorManagementMode)
        {
            // The pixel format, alpha mode, orientation and colour management are ignored: this
            // stub always gives straight BGRA8, whereas Windows converts to what is asked.
            int width = transform?.ScaledWidth > 0 ? (int)transform.ScaledWidth : _bitmap.Width;
            int height = transform?.ScaledHeight > 0 ? (int)transform.ScaledHeight : _bitmap.Height;
            return Task.Run(() => new PixelDataProvider(Pixels(_bitmap, width, height))).AsAsyncOperation();
        }

        internal static byte[] Pixels(SKBitmap bitmap, int width, int height)
        {
            var info = new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Unpremul);
            using var scaled = bitmap.Resize(info, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None));
            return scaled.Bytes;
        }

        public IAsyncOperation<SoftwareBitmap> GetSoftwareBitmapAsync()
        {
            // This stub's bitmap carries only the size, no pixels.
            return Task.FromResult(new SoftwareBitmap(_bitmap.Width, _bitmap.Height)).AsAsyncOperation();
        }
    }

    public sealed class BitmapEncoder
    {
        public static Guid BmpEncoderId { get; } = new Guid("69be8bb4-d66d-47c8-865a-ed1589433782");
        public static Guid PngEncoderId { get; } = new Guid("27949969-876a-41d7-9447-568f6a35a4dc");
        public static Guid JpegEncoderId { get; } = new Guid("1a34f5c1-4a5a-46dc-b644-1f4567e7a676");
        public static Guid GifEncoderId { get; } = new Guid("114f5598-0b22-40a0-86a1-c83ea495adbd");
        public static Guid TiffEncoderId { get; } = new Guid("0131be10-2001-4c5f-a9b0-cc88fab64ce8");
        public static Guid JpegXREncoderId { get; } = new Guid("ac4ce3cb-e1c1-44cd-8215-5a1665509ec2");

        readonly SKEncodedImageFormat _format;
        readonly IRandomAccessStream _stream;
        SKBitmap _bitmap;

        BitmapEncoder(SKEncodedImageFormat format, IRandomAccessStream stream)
        {
            _format = format;
            _stream = stream;
        }

        /// <summary>PNG and JPEG are written; the other formats are not supported here.</summary>
        public static IAsyncOperation<BitmapEncoder> CreateAsync(Guid encoderId, IRandomAccessStream stream)
        {
            if (encoderId == PngEncoderId) return Task.FromResult(new BitmapEncoder(SKEncodedImageFormat.Png, stream)).AsAsyncOperation();
            if (encoderId == JpegEncoderId) return Task.FromResult(new BitmapEncoder(SKEncodedImageFormat.Jpeg, stream)).AsAsyncOperation();
            throw new COMException("No imaging component suitable to complete this operation was found.", unchecked((int)0x88982F50));
        }

        public void SetPixelData(BitmapPixelFormat pixelFormat, BitmapAlphaMode alphaMode, uint width, uint height, double dpiX, double dpiY, byte[] pixels)
        {
            // The pixel format and dpi are ignored in this stub; the pixels are always taken as
            // BGRA8.
            _bitmap = new SKBitmap(new SKImageInfo((int)width, (int)height, SKColorType.Bgra8888, alphaMode == BitmapAlphaMode.Ignore ? SKAlphaType.Opaque : SKAlphaType.Unpremul));
            Marshal.Copy(pixels, 0, _bitmap.GetPixels(), Math.Min(pixels.Length, _bitmap.ByteCount));
        }

        public IAsyncAction FlushAsync()
        {
            var target = ((RandomAccessStream)_stream).Stream;
            target.SetLength(0);
            _bitmap.Encode(target, _format, 100);
            target.Flush();
            return Task.CompletedTask.AsAsyncAction();
        }
    }
}

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    internal sealed class ByteBuffer : IBuffer
    {
        public ByteBuffer(byte[] bytes) { Bytes = bytes; }
        public byte[] Bytes;
        public uint Length => (uint)Bytes.Length;
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static Stream AsStream(this global::Windows.Storage.Streams.IBuffer source)
        {
            return new MemoryStream(((global::Windows.Storage.Streams.ByteBuffer)source).Bytes, true);
        }
    }
}

namespace Windows.UI.Xaml.Media.Imaging
{
    using Windows.Graphics.Imaging;

    public class BitmapSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }
    }

    public sealed class BitmapImage : BitmapSource
    {
        public Uri UriSource { get; set; }
    }

    public sealed class WriteableBitmap : BitmapSource
    {
        ByteBuffer _buffer;

        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            _buffer = new ByteBuffer(new byte[pixelWidth * pixelHeight * 4]);
        }

        public IBuffer PixelBuffer => _buffer;

        /// <summary>Decodes the image in the stream; the bitmap takes its size.</summary>
        public IAsyncAction SetSourceAsync(IRandomAccessStream streamSource)
        {
            return Task.Run(() =>
            {
                using var bitmap = BitmapDecoder.Decode(((RandomAccessStream)streamSource).ToArray());
                PixelWidth = bitmap.Width;
                PixelHeight = bitmap.Height;
                _buffer = new ByteBuffer(BitmapDecoder.Pixels(bitmap, bitmap.Width, bitmap.Height));
            }).AsAsyncAction();
        }
    }
}
