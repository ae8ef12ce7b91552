// Stand-in for the Windows Runtime API on machines without it: Windows.Storage
// over System.IO.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage.Search;
using Windows.Storage.Streams;

namespace Windows.Storage
{
    public enum FileAccessMode
    {
        Read,
        ReadWrite
    }

    public enum CreationCollisionOption
    {
        ReplaceExisting
    }

    public enum NameCollisionOption
    {
        ReplaceExisting
    }

    public sealed class StorageFile
    {
        internal StorageFile(string path)
        {
            Path = System.IO.Path.GetFullPath(path);
        }

        public string Path { get; private set; }

        public string Name => System.IO.Path.GetFileName(Path);

        /// <summary>
        /// Gets the file at the path; it must exist.
        /// </summary>
        public static Task<StorageFile> GetFileFromPathAsync(string path)
        {
            return Task.Run(() =>
            {
                if (!File.Exists(path))
                {
                    throw new FileNotFoundException("File not found", path);
                }
                return new StorageFile(path);
            });
        }

        internal static StorageFile Create(string path)
        {
            File.Create(path).Dispose();
            return new StorageFile(path);
        }

        /// <summary>
        /// Opens the file's content as a stream.
        /// </summary>
        public Task<IRandomAccessStream> OpenAsync(FileAccessMode accessMode)
        {
            return Task.Run(() => (IRandomAccessStream)new RandomAccessStream(accessMode == FileAccessMode.Read
                ? new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)
                : new FileStream(Path, FileMode.OpenOrCreate, FileAccess.ReadWrite)));
        }

        /// <summary>
        /// Renames the file within its folder, replacing a file of that name.
        /// </summary>
        public Task RenameAsync(string desiredName, NameCollisionOption option)
        {
            return Task.Run(() =>
            {
                string newPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Path), desiredName);
                File.Delete(newPath);
                File.Move(Path, newPath);
                Path = newPath;
            });
        }

        /// <summary>
        /// Deletes the file.
        /// </summary>
        public Task DeleteAsync()
        {
            return Task.Run(() => File.Delete(Path));
        }
    }

    public sealed class StorageFolder
    {
        private StorageFolder(string path)
        {
            Path = System.IO.Path.GetFullPath(path);
        }

        public string Path { get; }

        /// <summary>
        /// Gets the folder at the path; it must exist.
        /// </summary>
        public static Task<StorageFolder> GetFolderFromPathAsync(string path)
        {
            return Task.Run(() =>
            {
                if (!Directory.Exists(path))
                {
                    throw new DirectoryNotFoundException("Folder not found: " + path);
                }
                return new StorageFolder(path);
            });
        }

        /// <summary>
        /// Creates an empty file in the folder.
        /// </summary>
        public Task<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            return Task.Run(() => StorageFile.Create(System.IO.Path.Combine(Path, desiredName)));
        }

        /// <summary>
        /// Creates a query for the folder's files with the options' file types.
        /// </summary>
        public StorageFileQueryResult CreateFileQueryWithOptions(QueryOptions queryOptions)
        {
            return new StorageFileQueryResult(this, queryOptions);
        }
    }

    public static class FileIO
    {
        /// <summary>
        /// Writes the bytes into the file, replacing its content.
        /// </summary>
        public static Task WriteBytesAsync(StorageFile file, byte[] buffer)
        {
            return Task.Run(() => File.WriteAllBytes(file.Path, buffer));
        }

        /// <summary>
        /// Writes the text into the file, replacing its content.
        /// </summary>
        public static Task WriteTextAsync(StorageFile file, string contents)
        {
            return Task.Run(() => File.WriteAllText(file.Path, contents));
        }
    }
}

namespace Windows.Storage.Search
{
    public enum CommonFileQuery
    {
        DefaultQuery
    }

    public sealed class QueryOptions
    {
        /// <summary>
        /// Creates options that take the files whose extension is in the filter.
        /// </summary>
        public QueryOptions(CommonFileQuery query, IEnumerable<string> fileTypeFilter)
        {
            FileTypeFilter = fileTypeFilter.Select(x => x.Trim().ToLowerInvariant()).ToList();
        }

        public IList<string> FileTypeFilter { get; }
    }

    public sealed class StorageFileQueryResult
    {
        private readonly StorageFolder _Folder;
        private readonly QueryOptions _QueryOptions;

        internal StorageFileQueryResult(StorageFolder folder, QueryOptions queryOptions)
        {
            _Folder = folder;
            _QueryOptions = queryOptions;
        }

        /// <summary>
        /// Gets the folder's matching files, by name, from the start index on.
        /// </summary>
        public Task<IReadOnlyList<StorageFile>> GetFilesAsync(uint startIndex, uint maxNumberOfItems)
        {
            return Task.Run(() => (IReadOnlyList<StorageFile>)Directory.GetFiles(_Folder.Path)
                .Where(x => _QueryOptions.FileTypeFilter.Contains(Path.GetExtension(x).ToLowerInvariant()))
                .OrderBy(x => x, System.StringComparer.Ordinal)
                .Skip((int)startIndex)
                .Take((int)System.Math.Min(maxNumberOfItems, int.MaxValue))
                .Select(x => new StorageFile(x))
                .ToList());
        }
    }
}

namespace Windows.Storage.Streams
{
    public interface IRandomAccessStream : System.IDisposable
    {
    }

    internal sealed class RandomAccessStream : IRandomAccessStream
    {
        internal RandomAccessStream(Stream stream)
        {
            Stream = stream;
        }

        internal Stream Stream { get; }

        public void Dispose()
        {
            Stream.Dispose();
        }
    }
}
