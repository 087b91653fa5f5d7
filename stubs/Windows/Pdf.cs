// Stand-in for Windows.Data.Pdf, handing rendering on to PDFtoImage. A page's size is in device
// independent pixels (1/96 inch), as on Windows; a page renders to a PNG.
using System;
using System.IO;
using System.Threading.Tasks;
using PDFtoImage;
using SkiaSharp;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Foundation
{
    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}

namespace Windows.Data.Pdf
{
    public sealed class PdfPageRenderOptions
    {
        public uint DestinationWidth { get; set; }
        public uint DestinationHeight { get; set; }
        public Guid BitmapEncoderId { get; set; }
    }

    public sealed class PdfDocument
    {
        readonly byte[] _pdf;

        PdfDocument(byte[] pdf)
        {
            _pdf = pdf;
            PageCount = (uint)Conversion.GetPageCount(pdf);
        }

        public uint PageCount { get; }

        public static IAsyncOperation<PdfDocument> LoadFromStreamAsync(IRandomAccessStream inputStream)
        {
            return Task.Run(() => new PdfDocument(((RandomAccessStream)inputStream).ToArray())).AsAsyncOperation();
        }

        public static IAsyncOperation<PdfDocument> LoadFromFileAsync(global::Windows.Storage.StorageFile file)
        {
            return Task.Run(() => new PdfDocument(File.ReadAllBytes(file.Path))).AsAsyncOperation();
        }

        public PdfPage GetPage(uint pageIndex)
        {
            return new PdfPage(_pdf, (int)pageIndex);
        }
    }

    public sealed class PdfPage : IDisposable
    {
        readonly byte[] _pdf;
        readonly int _index;

        internal PdfPage(byte[] pdf, int index)
        {
            _pdf = pdf;
            _index = index;
            var points = Conversion.GetPageSize(pdf, index);
            Size = new Size(points.Width * 96 / 72, points.Height * 96 / 72);
        }

        public uint Index => (uint)_index;
        public Size Size { get; }

        public IAsyncAction RenderToStreamAsync(IRandomAccessStream outputStream)
        {
            return RenderToStreamAsync(outputStream, new PdfPageRenderOptions());
        }

        public IAsyncAction RenderToStreamAsync(IRandomAccessStream outputStream, PdfPageRenderOptions options)
        {
            return Task.Run(() =>
            {
                var render = new RenderOptions(Dpi: 96, Width: options.DestinationWidth > 0 ? (int)options.DestinationWidth : null,
                    Height: options.DestinationHeight > 0 ? (int)options.DestinationHeight : null, WithAspectRatio: true, BackgroundColor: SKColors.White);
                using SKBitmap bitmap = Conversion.ToImage(_pdf, _index, null, render);
                Stream target = ((RandomAccessStream)outputStream).Stream;
                bitmap.Encode(target, SKEncodedImageFormat.Png, 100);
                target.Flush();
            }).AsAsyncAction();
        }

        public void Dispose() { }
    }
}
