// Stands in for cssys.SBytes from the author's cssys library, which is not in the repository.
// Written from its callers in SxBinary/src/SBinaryWindow.cs and the undo history: a byte range
// held in memory, or spilled to a cache file when it is large.
using System;
using System.IO;

namespace cssys
{
    public class SBytes
    {
        private readonly byte[] _bytes;
        private readonly string _cachePath;
        // A cache file made by this object is held open with DeleteOnClose, so it is deleted when
        // the object is collected or the process ends. A wrapped file belongs to the caller.
        private readonly FileStream _ownedCacheFile;

        /// <summary>
        /// Copies src[offset..offset+size). With useCacheFile the copy goes to a temporary file
        /// instead of memory.
        /// </summary>
        public SBytes(byte[] src, int offset, int size, bool useCacheFile)
        {
            Size = size;
            if (useCacheFile)
            {
                _cachePath = Path.GetTempFileName();
                _ownedCacheFile = new FileStream(_cachePath, FileMode.Create, FileAccess.Write,
                    FileShare.Read | FileShare.Delete, 4096, FileOptions.DeleteOnClose);
                _ownedCacheFile.Write(src, offset, size);
                _ownedCacheFile.Flush();
            }
            else
            {
                _bytes = new byte[size];
                Buffer.BlockCopy(src, offset, _bytes, 0, size);
            }
        }

        /// <summary>
        /// Wraps an existing cache file holding size bytes.
        /// </summary>
        public SBytes(string cachePath, long size)
        {
            _cachePath = cachePath;
            Size = size;
        }

        public long Size { get; }

        /// <summary>
        /// True when the data is in memory (Bytes); false when it is in the cache file.
        /// </summary>
        public bool IsRawBytes => _bytes != null;

        /// <summary>
        /// The bytes in memory, Bytes[0] being the first byte of the range; null for a cache file.
        /// </summary>
        public byte[] Bytes => _bytes;

        /// <summary>
        /// Reads the whole cache file.
        /// </summary>
        public byte[] LoadBytesFromCachePath()
        {
            using (var fs = CacheStream)
            {
                var bytes = new byte[fs.Length];
                fs.ReadExactly(bytes);
                return bytes;
            }
        }

        /// <summary>
        /// A new read stream on the cache file at position 0 on each get; the caller closes it.
        /// </summary>
        public FileStream CacheStream =>
            new FileStream(_cachePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
    }
}
