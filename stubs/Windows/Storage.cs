// Stand-in for Windows.Storage and the random-access streams of Windows.Storage.Streams, over
// System.IO. LocalFolder is the setting MPOS_LOCAL_FOLDER, else <LocalApplicationData>/WinRT.EltaTix;
// TemporaryFolder is under the system temp folder. Missing files and denied access throw the
// standard exceptions (HResults 0x80070002 and 0x80070005).
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Storage
{
    using Windows.Storage.Streams;

    public enum CreationCollisionOption { GenerateUniqueName = 0, ReplaceExisting = 1, FailIfExists = 2, OpenIfExists = 3 }
    public enum FileAccessMode { Read = 0, ReadWrite = 1 }
    public enum StorageDeleteOption { Default = 0, PermanentDelete = 1 }

    public sealed class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        public StorageFolder LocalFolder => new StorageFolder(Environment.GetEnvironmentVariable("MPOS_LOCAL_FOLDER")
            ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WinRT.EltaTix"));

        public StorageFolder TemporaryFolder => new StorageFolder(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "WinRT.EltaTix"));
    }

    public sealed class StorageFolder
    {
        internal StorageFolder(string path)
        {
            Directory.CreateDirectory(path);
            Path = path;
        }

        public string Path { get; }

        public IAsyncOperation<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            string path = System.IO.Path.Combine(Path, desiredName);
            if (options == CreationCollisionOption.FailIfExists && File.Exists(path)) throw new IOException("The file exists: " + path);
            if (options == CreationCollisionOption.ReplaceExisting || !File.Exists(path)) File.WriteAllBytes(path, new byte[0]);
            return Task.FromResult(new StorageFile(path)).AsAsyncOperation();
        }

        public IAsyncOperation<StorageFile> GetFileAsync(string name)
        {
            return StorageFile.GetFileFromPathAsync(System.IO.Path.Combine(Path, name));
        }
    }

    public sealed class StorageFile
    {
        internal StorageFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
        public string Name => System.IO.Path.GetFileName(Path);

        public static IAsyncOperation<StorageFile> GetFileFromPathAsync(string path)
        {
            return Task.Run(() =>
            {
                if (!File.Exists(path))
                {
                    if (Directory.Exists(path)) throw new UnauthorizedAccessException("Access is denied: " + path);
                    throw new FileNotFoundException("The system cannot find the file specified.", path);
                }
                return new StorageFile(System.IO.Path.GetFullPath(path));
            }).AsAsyncOperation();
        }

        /// <summary>ms-appdata:///local/ and ms-appdata:///temp/ are the app's folders; ms-appx is the program's folder.</summary>
        public static IAsyncOperation<StorageFile> GetFileFromApplicationUriAsync(Uri uri)
        {
            string relative = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/');
            string folder = AppContext.BaseDirectory;
            if (uri.Scheme == "ms-appdata")
            {
                int slash = relative.IndexOf('/');
                string root = slash < 0 ? relative : relative.Substring(0, slash);
                relative = slash < 0 ? "" : relative.Substring(slash + 1);
                folder = root == "temp" ? ApplicationData.Current.TemporaryFolder.Path : ApplicationData.Current.LocalFolder.Path;
            }
            return GetFileFromPathAsync(System.IO.Path.Combine(folder, relative));
        }

        public IAsyncOperation<IRandomAccessStream> OpenAsync(FileAccessMode accessMode)
        {
            return Task.Run<IRandomAccessStream>(() => new RandomAccessStream(accessMode == FileAccessMode.Read
                ? new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)
                : new FileStream(Path, FileMode.OpenOrCreate, FileAccess.ReadWrite))).AsAsyncOperation();
        }

        public IAsyncOperation<IRandomAccessStreamWithContentType> OpenReadAsync()
        {
            return Task.Run<IRandomAccessStreamWithContentType>(() => new RandomAccessStream(new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))).AsAsyncOperation();
        }

        public IAsyncAction DeleteAsync()
        {
            return Task.Run(() => File.Delete(Path)).AsAsyncAction();
        }

        public IAsyncAction DeleteAsync(StorageDeleteOption option)
        {
            return DeleteAsync();
        }
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStorageExtensions
    {
        public static Task<Stream> OpenStreamForWriteAsync(this global::Windows.Storage.StorageFile windowsRuntimeFile)
        {
            return Task.FromResult<Stream>(new FileStream(windowsRuntimeFile.Path, FileMode.OpenOrCreate, FileAccess.ReadWrite));
        }
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStreamExtensions
    {
        public static Stream AsStreamForWrite(this global::Windows.Storage.Streams.IRandomAccessStream windowsRuntimeStream)
        {
            return ((global::Windows.Storage.Streams.RandomAccessStream)windowsRuntimeStream).Stream;
        }
    }
}

namespace Windows.Storage.Streams
{
    public interface IRandomAccessStream : IInputStream, IOutputStream
    {
        ulong Size { get; }
        void Seek(ulong position);
    }

    public interface IRandomAccessStreamWithContentType : IRandomAccessStream
    {
    }

    /// <summary>A random-access stream over a System.IO stream.</summary>
    public class RandomAccessStream : IRandomAccessStreamWithContentType, IByteSource, IByteSink
    {
        internal RandomAccessStream(Stream stream)
        {
            Stream = stream;
        }

        /// <summary>The bytes behind it, for the stand-in decoders.</summary>
        internal Stream Stream { get; }
        public ulong Size => (ulong)Stream.Length;
        public void Seek(ulong position) => Stream.Position = (long)position;

        public async Task<byte[]> ReadAsync(int count)
        {
            var buffer = new byte[count];
            int n = await Stream.ReadAsync(buffer, 0, count);
            Array.Resize(ref buffer, n);
            return buffer;
        }

        public async Task<int> WriteAsync(byte[] data)
        {
            await Stream.WriteAsync(data, 0, data.Length);
            return data.Length;
        }

        /// <summary>All the bytes, read from position 0 whatever the current position.</summary>
        internal byte[] ToArray()
        {
            long position = Stream.Position;
            Stream.Position = 0;
            var copy = new MemoryStream();
            Stream.CopyTo(copy);
            Stream.Position = position;
            return copy.ToArray();
        }

        public void Dispose() => Stream.Dispose();
    }

    public sealed class InMemoryRandomAccessStream : RandomAccessStream
    {
        public InMemoryRandomAccessStream() : base(new MemoryStream())
        {
        }
    }

    public sealed class RandomAccessStreamReference
    {
        readonly Uri _uri;
        RandomAccessStreamReference(Uri uri) { _uri = uri; }

        public static RandomAccessStreamReference CreateFromUri(Uri uri) => new RandomAccessStreamReference(uri);

        public IAsyncOperation<IRandomAccessStreamWithContentType> OpenReadAsync()
        {
            return Open().AsAsyncOperation();
        }

        async Task<IRandomAccessStreamWithContentType> Open()
        {
            if (_uri.IsFile) return await (await global::Windows.Storage.StorageFile.GetFileFromPathAsync(_uri.LocalPath)).OpenReadAsync();
            if (_uri.Scheme.StartsWith("ms-app")) return await (await global::Windows.Storage.StorageFile.GetFileFromApplicationUriAsync(_uri)).OpenReadAsync();
            using var client = new HttpClient();
            return new RandomAccessStream(new MemoryStream(await client.GetByteArrayAsync(_uri)));
        }
    }
}
