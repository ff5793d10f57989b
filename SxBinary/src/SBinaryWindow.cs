/*
 * Holds a binary document for editing, either wholly in one byte array when its size is at or
 * below the settings threshold, or split into chunk files in a temporary folder when it is larger.
 * Reads go through GetBytes and GetRawBytes; in chunk mode they are served from a window-aligned
 * cache that ReadCache refills. InsertBytes, OverBytes and DeleteBytes edit either form and record
 * history unless the ignore flag is set, and an edit that would pass the threshold first moves the
 * data into chunks. Chunk positions are found by summing node sizes, so each node's Size has to
 * match its file. The two searches run a Sunday-style matcher over the array or over windows read
 * from the chunks.
 */
using cssys;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace SxBinary;

public class SBinaryWindow : IDisposable
{
    /// <summary>
    /// One chunk file. Its Size is read from the file whenever Path is set, so code that rewrites a
    /// chunk assigns Path again or builds a new Node to keep the size in step.
    /// </summary>
    private class Node
    {
        private string _path;
        public string Path
        {
            get => _path;
            set
            {
                _path = value;
                // The length is read once, at assignment. Later writes to the same file leave Size
                // at the old value until Path is set again, which InsertBytes relies on when it
                // rolls back a chunk.
                Size = (int)new FileInfo(value).Length;
            }
        }
        public int Size { get; set; }

        public Node(string path)
        {
            Path = path;
        }
    }
    /// <summary>
    /// True when the whole document is in _cache; false when it lives in the _nodes chunk files.
    /// </summary>
    private bool _onMemory;
    /// <summary>
    /// The chunk folder. It is set only while in chunk mode, or while switching to it.
    /// </summary>
    private string? _directory;
    private List<Node>? _nodes;
    private Histories _histories;
    /// <summary>
    /// In memory mode this is the whole document plus spare capacity, with length _reserve. In
    /// chunk mode it is a copy of part of the document, starting at _cacheAddress.
    /// </summary>
    private byte[] _cache;
    /// <summary>
    /// The document address of _cache[0] in chunk mode.
    /// </summary>
    private long _cacheAddress;
    /// <summary>
    /// The logical document length. In memory mode _cache can be longer than this, so bytes past
    /// _size are spare space.
    /// </summary>
    private long _size;
    /// <summary>
    /// The capacity of _cache in memory mode. Inserts that fit within it shift bytes in place
    /// instead of reallocating.
    /// </summary>
    private long _reserve;
    /// <summary>
    /// While set, the edit methods record no history. Undo and Redo set it around replay so that
    /// the edits they replay are not recorded again.
    /// </summary>
    private bool _historyIgnore;
    /// <summary>
    /// Set by chunk edits so that the next ReadCache reloads from the files even when the range is
    /// already cached.
    /// </summary>
    private bool _isEdited;
    /// <summary>
    /// The pattern used by SearchNext and SearchPrevious; while it is null, both return null.
    /// </summary>
    private byte[]? _search;

    /// <summary>
    /// Static and set by every constructor, so all instances share the same history folder under
    /// MainWindow.TemporaryFolder.
    /// </summary>
    public static string HistoryFolder { get; private set; }

    public SBinaryWindow()
    {
        _histories = new Histories(this);
        HistoryFolder = Path.Combine(MainWindow.TemporaryFolder, Constants.HistoryFolderName);
        Directory.CreateDirectory(HistoryFolder);
        Clear();
    }
    ~SBinaryWindow()
    {
        Dispose();
    }

    /// <summary>
    /// Raised after inserts and deletes with the kind, the address and the length. OverBytes does
    /// not raise it, and the memory-to-chunk switch raises it once, from the repeated call.
    /// </summary>
    public Action<History.Kinds, long, long>? OnChanged { get; set; }
    /// <summary>
    /// Receives the sender, a fraction from 0 to 1, and a stage: 0 at start, 1 after each chunk and
    /// 2 at the end. Only SplitFile raises it, and only when called with hasProgress, which
    /// LoadBinary does.
    /// </summary>
    public Action<object, double, int>? OnProgress { get; set; }

    public long CurrentAddress => _cacheAddress;
    /// <summary>
    /// The raw array, not trimmed to Size. In chunk mode it holds only the cached window.
    /// </summary>
    public byte[] Cache => _cache;
    public long Size => _size;
    public bool EnableUndo => _histories.EnableUndo;
    public bool EnableRedo => _histories.EnableRedo;

    /// <summary>
    /// Returns to an empty memory-mode document and deletes the chunk folder together with its
    /// files.
    /// </summary>
    public void Clear()
    {
        if (_directory != null)
        {
            Directory.Delete(_directory, true);
            _directory = null;
        }
        _onMemory = true;
        _cache = new byte[0];
        _size = 0;
        _reserve = 0;
    }

    /// <summary>
    /// Picks the storage mode from the file size. Large files are copied into chunks with progress
    /// reports; small ones are read whole. Returns false with Size at 0 when reading or splitting
    /// fails.
    /// </summary>
    public bool LoadBinary(string path)
    {
        Clear();
        _size = new FileInfo(path).Length;
        _onMemory = (_size <= MainWindow.Settings.OnMemorySizeThreshold);

        if (!_onMemory)
        {
            // The tick count makes the folder name differ between loads.
            _directory = Path.Combine(MainWindow.TemporaryFolder, $"file{DateTime.Now.Ticks}");
            Directory.CreateDirectory(_directory);
            _nodes = new List<Node>();
            bool ret = SplitFile(path, 0, true) >= 0;
            if (!ret)
            {
                _size = 0;
            }
            return ret;
        }
        _cache = SFiles.ReadBinaryFile(path);
        if (_cache == null)
        {
            _cache = new byte[0];
            _size = 0;
            return false;
        }
        // Spare capacity is added so that later inserts can grow in place. For example, a
        // 1000-byte file gets an array of 1000 + ReserveBufferSize bytes, of which only the first
        // 1000 are data.
        _reserve = _size + Constants.ReserveBufferSize;
        {
            var cache = new byte[_reserve];
            Buffer.BlockCopy(_cache, 0, cache, 0, (int)_size);
            _cache = cache;
        }
        return true;
    }

    /// <summary>
    /// Returns up to size bytes from address, cut at the end of the document; a negative address
    /// throws. For example, with _size 100, a request for 20 bytes at 90 yields 10. In chunk mode,
    /// requests above BytesFileSizeThreshold are copied into a temporary file; smaller ones are a
    /// view into the refreshed cache.
    /// </summary>
    public SBytes GetBytes(long address, long size)
    {
        if (address < 0)
        {
            throw new ArgumentOutOfRangeException("The address is more little than 0.");
        }
        if (address + size > _size)
        {
            size = _size - address;
        }
        if (_onMemory)
        {
            // A view into _cache at the same offset. The last argument is true for requests above
            // the file-size threshold.
            return new SBytes(_cache, (int)address, (int)size, (size > Constants.BytesFileSizeThreshold));
        }
        long offset;
        int index = GetNodeIndex(address, out offset);
        if (size > Constants.BytesFileSizeThreshold)
        {
            // The requested length is kept here because size counts down as chunks are copied.
            long size2 = size;
            string path = TemporaryFile;
            using (var fs2 = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                for (; size > 0 && index < _nodes!.Count; index++)
                {
                    using (var fs = new FileStream(_nodes[index].Path, FileMode.Open, FileAccess.Read))
                    {
                        // Only the first chunk is entered partway through; later ones are read
                        // from their start.
                        if (offset > 0)
                        {
                            fs.Position = offset;
                            offset = 0;
                        }
                        size -= CopyStream(fs, fs2, size);
                    }
                }
            }
            return new SBytes(path, size2);
        }
        // ReadCache makes the cache cover the request, so the view's offset is measured from
        // _cacheAddress rather than from 0.
        ReadCache(address, size);
        // The cache is short when the chunks ran out before the window was filled. This throws
        // rather than return a shorter view.
        if (_cache.Length < address - _cacheAddress + size)
        {
            throw new IOException();
        }
        return new SBytes(_cache, (int)(address - _cacheAddress), (int)size, false);
    }

    /// <summary>
    /// Fills the caller's buffer from address. An address at or past the end returns with the
    /// buffer untouched, and a range that runs past the end fills only its first part. The end
    /// check runs before the negative check.
    /// </summary>
    public void GetRawBytes(long address, byte[] bytes)
    {
        int size = bytes.Length;
        if (address >= _size)
        {
            return;
        }
        if (address < 0)
        {
            throw new ArgumentOutOfRangeException("The address is more little than 0.");
        }
        if (address + size > _size)
        {
            size = (int)(_size - address);
        }
        if (_onMemory)
        {
            Buffer.BlockCopy(_cache, (int)address, bytes, 0, size);
            return;
        }
        ReadCache(address, size);
        if (_cache.Length < address - _cacheAddress + size)
        {
            throw new IOException();
        }
        Buffer.BlockCopy(_cache, (int)(address - _cacheAddress), bytes, 0, size);
    }

    public void InsertBytes(SBytes bytes, long address)
    {
        if (!_historyIgnore)
        {
            // History is recorded before the data changes, so the memory-to-chunk branch can
            // remove this entry before the repeated call records it again.
            _histories.AddInsert(address, bytes);
        }
        if (_onMemory)
        {
            // Crossing the threshold writes the current bytes to a temporary file, splits it into
            // chunks, switches to chunk mode and runs the same insert again there.
            if (_size + bytes.Size > MainWindow.Settings.OnMemorySizeThreshold)
            {
                _histories.DeleteLastHistory();
                _directory = Path.Combine(MainWindow.TemporaryFolder, $"file{DateTime.Now.Ticks}");
                Directory.CreateDirectory(_directory);
                _nodes = new List<Node>();
                string path = TemporaryFile;
                SFiles.WriteBinaryFile(path, _cache, 0, (int)_size);
                if (SplitFile(path, 0, false) < 0)
                {
                    // The data stays in memory as it was; the chunk folder is removed.
                    Directory.Delete(_directory, true);
                    _directory = null;
                    throw new IOException();
                }
                File.Delete(path);
                _onMemory = false;
                // The memory array is dropped so that ReadCache loads a fresh window in chunk
                // mode.
                _cache = null;
                InsertBytes(bytes, address);
                SBinaryEdit.Self.Focus();
                return;
            }
            // The array is rebuilt in one pass: the prefix, then the new bytes, then the old tail.
            // For example, inserting 3 bytes at 4 into 10 bytes copies bytes 0 to 3, puts the new
            // bytes at 4 to 6, and moves old bytes 4 to 9 to 7 to 12.
            if (_size + bytes.Size > _reserve)
            {
                _reserve = _size + bytes.Size + Constants.ReserveBufferSize;
                var cache = new byte[_reserve];
                Buffer.BlockCopy(_cache, 0, cache, 0, (int)address);
                if (bytes.IsRawBytes)
                {
                    Buffer.BlockCopy(bytes.Bytes!, 0, cache, (int)address, (int)bytes.Size);
                }
                else
                {
                    Buffer.BlockCopy(bytes.LoadBytesFromCachePath()!, 0, cache, (int)address, (int)bytes.Size);
                }
                Buffer.BlockCopy(_cache, (int)address, cache, (int)(address + bytes.Size), (int)(_size - address));
                _cache = cache;
            }
            else
            {
                // The tail moves right first, opening the gap that the new bytes are then written
                // into.
                Buffer.BlockCopy(_cache, (int)address, _cache, (int)(address + bytes.Size), (int)(_size - address));
                if (bytes.IsRawBytes)
                {
                    Buffer.BlockCopy(bytes.Bytes!, 0, _cache, (int)address, (int)bytes.Size);
                }
                else
                {
                    Buffer.BlockCopy(bytes.LoadBytesFromCachePath()!, 0, _cache, (int)address, (int)bytes.Size);
                }
            }
            _size += bytes.Size;
        }
        else
        {
            long offset;
            // An address at the end of the document gives an index equal to the chunk count, in
            // which case an empty chunk is appended to take the insert.
            int index = GetNodeIndex(address, out offset);
            Node node;
            bool bNewFile;
            if (index < _nodes!.Count)
            {
                node = _nodes[index];
                bNewFile = false;
            }
            else
            {
                string path = TemporaryFile;
                using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                }
                node = new Node(path);
                _nodes.Add(node);
                offset = 0;
                bNewFile = true;
            }

            // The part of the chunk from the insert point to its end, which has to follow the
            // inserted bytes.
            byte[] riseBytes;
            if (!bNewFile)
            {
                using (var fs3 = new FileStream(node.Path, FileMode.Open, FileAccess.Read))
                {
                    fs3.Position = offset;
                    int size = (int)(node.Size - offset);
                    riseBytes = new byte[size];
                    fs3.Read(riseBytes, 0, size);
                }
            }
            else
            {
                riseBytes = new byte[0];
            }

            bool bAdd;
            string path2;
            int index2;
            // Either way, path2 ends up holding the whole chunk with the insert in it. When the
            // new data is longer than the tail, the chunk file itself is extended from the offset;
            // otherwise a new file is built from the prefix, the new bytes and the tail.
            if (node.Size - offset < bytes.Size)
            {
                path2 = node.Path;
                using (var fs2 = new FileStream(path2, FileMode.Open, FileAccess.ReadWrite))
                {
                    fs2.Position = offset;
                    if (bytes.IsRawBytes)
                    {
                        fs2.Write(bytes.Bytes!, 0, (int)bytes.Size);
                    }
                    else
                    {
                        var fs = bytes.CacheStream!;
                        CopyStream(fs, fs2, bytes.Size);
                        fs.Close();
                    }
                    fs2.Write(riseBytes, 0, riseBytes.Length);
                }
                bAdd = true;
            }
            else
            {
                path2 = TemporaryFile;
                using (var fs2 = new FileStream(path2, FileMode.Create, FileAccess.Write))
                {
                    using (var fs = new FileStream(node.Path, FileMode.Open, FileAccess.Read))
                    {
                        CopyStream(fs, fs2, offset);
                    }
                    if (bytes.IsRawBytes)
                    {
                        fs2.Write(bytes.Bytes!, 0, (int)bytes.Size);
                    }
                    else
                    {
                        var fs = bytes.CacheStream!;
                        CopyStream(fs, fs2, bytes.Size);
                        fs.Close();
                    }
                    fs2.Write(riseBytes, 0, riseBytes.Length);
                }
                bAdd = false;
            }

            // The count is kept so that a failed split can remove exactly the chunks it added.
            int count = _nodes.Count;
            // Cuts path2 into window-sized chunks placed right after the old chunk. The result is
            // the index after the last chunk added, or -1.
            index2 = SplitFile(path2, index + 1, false);
            if (index2 < 0)
            {
                // The chunks split before the failure are dropped and a chunk extended in place
                // is cut back, so the data and the history stay as before the insert.
                while (_nodes.Count > count)
                {
                    File.Delete(_nodes[index + 1].Path);
                    _nodes.RemoveAt(index + 1);
                }
                // node.Size still holds the old length, because Path was not set again, so writing
                // the tail back and truncating to it restores the chunk.
                if (bAdd)
                {
                    using (var fs2 = new FileStream(path2, FileMode.Open, FileAccess.Write))
                    {
                        fs2.Position = offset;
                        fs2.Write(riseBytes, 0, riseBytes.Length);
                        fs2.SetLength(node.Size);
                    }
                }
                else
                {
                    File.Delete(path2);
                }
                _histories.DeleteLastHistory();
                throw new IOException();
            }
            // The last new chunk is merged with the following one when both are small, which takes
            // in the short piece that splitting leaves at the end.
            ConcatenateNextBlock(index2 - 1);
            if (!bAdd)
            {
                File.Delete(path2);
            }
            // The old chunk's content now lives in the new chunks. In the extend-in-place case
            // this is the same file as path2.
            File.Delete(node.Path);
            _nodes.RemoveAt(index);
            // When appending, the new chunks follow the previous last chunk, which may merge with
            // the first of them.
            if (bNewFile && index > 0)
            {
                ConcatenateNextBlock(index - 1);
            }
            _size += bytes.Size;
            // Forces the next ReadCache to reload, since chunk contents and boundaries have
            // changed.
            _isEdited = true;
        }

        OnChanged?.Invoke(History.Kinds.Insert, address, bytes.Size);
    }

    /// <summary>
    /// Overwrites bytes from address. If the new data runs past the end, the document grows to
    /// address + length, and the old bytes recorded for history are cut at the old end.
    /// </summary>
    public void OverBytes(SBytes bytes, long address)
    {
        if (!_historyIgnore)
        {
            var bytesOrigin = GetBytes(address, bytes.Size);
            _histories.AddOver(address, bytes, bytesOrigin);
        }

        // The number of bytes from address to the end that the new data can replace.
        var orgSize = _size - address;
        if (_onMemory)
        {
            if (orgSize < bytes.Size)
            {
                // The threshold is tested against address + length, since the overwrite replaces
                // the whole tail.
                if (address + bytes.Size > MainWindow.Settings.OnMemorySizeThreshold)
                {
                    _histories.DeleteLastHistory();
                    _directory = Path.Combine(MainWindow.TemporaryFolder, $"file{DateTime.Now.Ticks}");
                    Directory.CreateDirectory(_directory);
                    _nodes = new List<Node>();
                    string path = TemporaryFile;
                    SFiles.WriteBinaryFile(path, _cache, 0, (int)_size);
                    if (SplitFile(path, 0, false) < 0)
                    {
                        // The data stays in memory as it was; the chunk folder is removed.
                        Directory.Delete(_directory, true);
                        _directory = null;
                        throw new IOException();
                    }
                    File.Delete(path);
                    _onMemory = false;
                    _cache = null;
                    OverBytes(bytes, address);
                    SBinaryEdit.Self.Focus();
                    return;
                }
                // Only the prefix is copied, because everything from address onward is overwritten
                // or lies past the old end.
                if ((address + bytes.Size) > _reserve)
                {
                    _reserve = address + bytes.Size + Constants.ReserveBufferSize;
                    var cache = new byte[_reserve];
                    Buffer.BlockCopy(_cache, 0, cache, 0, (int)address);
                    if (bytes.IsRawBytes)
                    {
                        Buffer.BlockCopy(bytes.Bytes!, 0, cache, (int)address, (int)bytes.Size);
                    }
                    else
                    {
                        Buffer.BlockCopy(bytes.LoadBytesFromCachePath()!, 0, cache, (int)address, (int)bytes.Size);
                    }
                    _cache = cache;
                }
                else
                {
                    if (bytes.IsRawBytes)
                    {
                        Buffer.BlockCopy(bytes.Bytes!, 0, _cache, (int)address, (int)bytes.Size);
                    }
                    else
                    {
                        Buffer.BlockCopy(bytes.LoadBytesFromCachePath()!, 0, _cache, (int)address, (int)bytes.Size);
                    }
                }
                // For example, overwriting 5 bytes at 8 in a 10-byte document leaves Size at 13.
                _size = address + bytes.Size;
            }
            else
            {
                if (bytes.IsRawBytes)
                {
                    Buffer.BlockCopy(bytes.Bytes!, 0, _cache, (int)address, (int)bytes.Size);
                }
                else
                {
                    Buffer.BlockCopy(bytes.LoadBytesFromCachePath()!, 0, _cache, (int)address, (int)bytes.Size);
                }
            }
        }
        else
        {
            long size = bytes.Size;
            long offset;
            int index = GetNodeIndex(address, out offset);
            // The chunk holding the position just after the new data. When that position is past
            // the end, this equals the chunk count.
            int index2 = GetNodeIndex(address + bytes.Size, out _);
            // Existing chunks from index onward are overwritten, each taking the lesser of its
            // remaining room and the remaining input, and the rest goes into new chunks at the
            // end. With chunks of 100 and 100, 80 bytes at 150 write 50 bytes into chunk 1, and
            // the last 30 bytes go to a new chunk, giving 230.
            if (orgSize < size)
            {
                long offset2 = 0;
                for (int i = index; i <= index2; i++)
                {
                    if (i >= _nodes!.Count)
                    {
                        break;
                    }
                    var node = _nodes[i];
                    // Writing into the files without changing their length keeps each Node.Size
                    // correct.
                    using (var fs = new FileStream(node.Path, FileMode.Open, FileAccess.ReadWrite))
                    {
                        int size2 = node.Size;
                        if (offset > 0)
                        {
                            size2 -= (int)offset;
                            fs.Position = offset;
                            offset = 0;
                        }
                        if (bytes.IsRawBytes)
                        {
                            fs.Write(bytes.Bytes!, (int)offset2, Math.Min(size2, (int)size));
                        }
                        else
                        {
                            var fs2 = bytes.CacheStream!;
                            fs2.Position = offset2;
                            CopyStream(fs2, fs, Math.Min(size2, (int)size));
                            fs2.Close();
                        }
                        // offset2 tracks how far into the input data the writes have reached.
                        offset2 += size2;
                        size -= size2;
                    }
                }
                string path = TemporaryFile;
                using (var fs2 = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    if (bytes.IsRawBytes)
                    {
                        fs2.Write(bytes.Bytes!, (int)offset2, (int)size);
                    }
                    else
                    {
                        var fs = bytes.CacheStream!;
                        fs.Position = offset2;
                        CopyStream(fs, fs2, size);
                        fs.Close();
                    }
                }
                SplitFile(path, index2, false);
                File.Delete(path);
                _size = address + bytes.Size;
                _isEdited = true;
            }
            else
            {
                // Same walk over the chunks as above, but the data fits inside the document, so
                // the loop stops once size reaches zero.
                long offset3 = 0;
                for (int i = index; size > 0 && i <= index2; i++)
                {
                    if (i >= _nodes!.Count)
                    {
                        break;
                    }
                    var node = _nodes[i];
                    using (var fs = new FileStream(node.Path, FileMode.Open, FileAccess.ReadWrite))
                    {
                        int size2 = node.Size;
                        if (offset > 0)
                        {
                            size2 -= (int)offset;
                            fs.Position = offset;
                            offset = 0;
                        }
                        if (bytes.IsRawBytes)
                        {
                            fs.Write(bytes.Bytes!, (int)offset3, Math.Min(size2, (int)size));
                        }
                        else
                        {
                            var fs2 = bytes.CacheStream!;
                            fs2.Position = offset3;
                            CopyStream(fs2, fs, Math.Min(size2, (int)size));
                            fs2.Close();
                        }
                        offset3 += size2;
                        size -= size2;
                    }
                }
                _isEdited = true;
            }
        }
    }

    /// <summary>
    /// Removes size bytes at address, cut at the end of the document. The removed bytes are read
    /// for history before anything changes.
    /// </summary>
    public void DeleteBytes(long address, long size)
    {
        if (!_historyIgnore)
        {
            var bytes = GetBytes(address, size);
            _histories.AddDelete(address, bytes);
        }
        var orgSize = _size - address;
        if (orgSize - size < 0)
        {
            size = orgSize;
        }
            
        if (_onMemory)
        {
            // The tail moves left over the removed range.
            Buffer.BlockCopy(_cache, (int)(address + size), _cache, (int)address, (int)(orgSize - size));
            _size -= size;
            long reserve = _size + 4096;
            if (reserve < _reserve)
            {
                _reserve = reserve - Constants.ReserveBufferSize;
                var cache = new byte[_reserve];
                Buffer.BlockCopy(_cache, 0, cache, 0, (int)_size);
                _cache = cache;
            }
        }
        else
        {
            long offset;
            int index = GetNodeIndex(address, out offset);
            // Finds the chunk and offset of the first byte after the removed range.
            int index2 = GetNodeIndex(address + size, out long offset2);
            // When the range lies within one chunk, that chunk is rebuilt from its prefix and the
            // part after the range. Setting Path refreshes its Size.
            if (index == index2)
            {
                Node node = _nodes![index];
                string path = TemporaryFile;
                using (var fs2 = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    using (var fs = new FileStream(node.Path, FileMode.Open, FileAccess.Read))
                    {
                        CopyStream(fs, fs2, offset);
                        long offset3 = offset + size;
                        fs.Position = offset3;
                        CopyStream(fs, fs2, node.Size - offset3);
                    }
                }
                File.Delete(node.Path);
                node.Path = path;
            }
            else
            {
                // Across several chunks: the first is cut to its prefix, or removed when the range
                // starts at its beginning; middle chunks are removed; and the last keeps only the
                // bytes from offset2. After each removal, i and index2 step back so the next chunk
                // is seen at the same index, and index is set to -1 so no later chunk takes the
                // first-chunk branch.
                for (int i = index; i <= index2; i++)
                {
                    if (i >= _nodes!.Count)
                    {
                        break;
                    }
                    var node = _nodes[i];
                    if (i == index)
                    {
                        if (offset == 0)
                        {
                            File.Delete(node.Path);
                            _nodes.RemoveAt(i);
                            i--;
                            index = -1;
                            index2--;
                        }
                        else
                        {
                            string path = TemporaryFile;
                            using (var fs2 = new FileStream(path, FileMode.Create, FileAccess.Write))
                            {
                                using (var fs = new FileStream(node.Path, FileMode.Open, FileAccess.Read))
                                {
                                    CopyStream(fs, fs2, offset);
                                }
                                File.Delete(node.Path);
                            }
                            node.Path = path;
                        }
                    }
                    else if (i == index2)
                    {
                        // When offset2 is 0, the range ends exactly at this chunk's start, so the
                        // chunk is kept whole.
                        if (offset2 > 0)
                        {
                            string path = TemporaryFile;
                            using (var fs2 = new FileStream(path, FileMode.Create, FileAccess.Write))
                            {
                                using (var fs = new FileStream(node.Path, FileMode.Open, FileAccess.Read))
                                {
                                    fs.Position = offset2;
                                    CopyStream(fs, fs2, node.Size - offset2);
                                }
                                File.Delete(node.Path);
                            }
                            node.Path = path;
                        }
                    }
                    else
                    {
                        File.Delete(node.Path);
                        _nodes.RemoveAt(i);
                        i--;
                        index = -1;
                        index2--;
                    }
                }
            }
            _size -= size;
            _isEdited = true;
        }

        OnChanged?.Invoke(History.Kinds.Delete, address, size);
    }

    public bool Undo(Selection selection)
    {
        // The flag keeps the edits that Histories replays from being recorded as new history.
        _historyIgnore = true;
        var undone = _histories.Undo(selection);
        _historyIgnore = false;
        return undone;
    }

    public void Redo(Selection selection)
    {
        _historyIgnore = true;
        _histories.Redo(selection);
        _historyIgnore = false;
    }

    /// <summary>
    /// In memory mode only the first _size bytes are written. In chunk mode the chunks are joined
    /// in order, and any exception returns false.
    /// </summary>
    public bool Save(string path)
    {
        if (_onMemory)
        {
            return SFiles.WriteBinaryFile(path, _cache, 0, (int)_size);
        }
        try
        {
            using (var fs2 = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                foreach (var node in _nodes!)
                {
                    using (var fs = new FileStream(node.Path, FileMode.Open, FileAccess.Read))
                    {
                        CopyStream(fs, fs2, node.Size);
                    }
                }
            }
            return true;
        }
        catch
        {
            return false;
        }
    }

    public void SetSearch(byte[] bytes)
    {
        _search = bytes;
    }

    /// <summary>
    /// The search starts one byte past the selection's start, so a match at the current selection
    /// is not found again.
    /// </summary>
    public Selection? SearchNext(Selection selection)
    {
        if (_search == null)
        {
            return null;
        }
        if (_onMemory)
        {
            int size = _search.Length;
            var address = (int)selection.StartPos + 1;
            // The matcher scans the whole array, spare space included, so a match that runs past
            // _size is rejected below.
            address = QuickSearch(_search, _cache, address);
            if (address >= 0 && address + size <= _size)
            {
                return new Selection() { pos = address, endPos = (address + size) };
            }
        }
        else
        {
            int size = _search.Length;
            // Windows step by window size minus pattern length plus one, so neighbours overlap by
            // pattern length minus one bytes and a match across a boundary lies whole in the next
            // window. With a window of 100 and a 4-byte pattern, windows start at 0, 97, 194 and
            // so on.
            for (long address = selection.StartPos + 1; (address + size) <= Size; address += (Constants.BinaryWindowSize - size + 1))
            {
                var bytes = GetBytes(address, Constants.BinaryWindowSize);
                var index = QuickSearch(_search, bytes.Bytes, 0);
                if (index >= 0)
                {
                    return new Selection() { pos = address + index, endPos = (address + index + size) };
                }
            }
        }
        return null;
    }

    public Selection? SearchPrevious(Selection selection)
    {
        if (_search == null)
        {
            return null;
        }
        if (_onMemory)
        {
            int size = _search.Length;
            int address2 = -1;
            int address = 0;
            // Scans forward from 0, keeping the latest match. It stops at the first match at or after
            // selection.pos, so the one kept lies before it.
            while (true)
            {
                address = QuickSearch(_search, _cache, address);
                // Matches that run into the spare space past _size are also rejected.
                if (address < 0 || address >= selection.pos || address + size > _size)
                {
                    break;
                }
                address2 = address;
                address++;
            }
            if (address2 >= 0)
            {
                return new Selection() { pos = address2, endPos = (address2 + size) };
            }
        }
        else
        {
            int size = _search.Length;
            // The first window ends size - 1 bytes after the caret, so it holds every match that
            // starts before it. Windows step backward, overlapping by size - 1 bytes. The start is
            // clamped at 0, and the loop ends after the window that starts there.
            long address3 = Math.Max(0, selection.StartPos + size - 1 - Constants.BinaryWindowSize);
            while (address3 >= 0)
            {
                var bytes = GetBytes(address3, Constants.BinaryWindowSize);
                int address = 0;
                int address2 = -1;
                while (true)
                {
                    address = QuickSearch(_search, bytes.Bytes, address);
                    // A match at or after the caret ends the scan, so address2 holds the last
                    // match in this window that starts before it.
                    if (address < 0 || address3 + address >= selection.pos)
                    {
                        break;
                    }
                    address2 = address;
                    address++;
                }
                if (address2 >= 0)
                {
                    return new Selection() { pos = address3 + address2, endPos = (address3 + address2 + size) };
                }
                if (address3 == 0) break;
                address3 = Math.Max(0, address3 - (Constants.BinaryWindowSize - size + 1));
            }
        }
        return null;
    }

    public void Close()
    {
        Dispose();
    }

    /// <summary>
    /// Copies up to size bytes in BufferSize pieces and stops early when the source runs out. It
    /// returns the count copied, which callers use to count down.
    /// </summary>
    public long CopyStream(FileStream stream, FileStream ostream, long size)
    {
        var buffer = new byte[Constants.BufferSize];
        long ret = 0;
        while (size > 0)
        {
            int rsize = stream.Read(buffer, 0, (int)Math.Min(size, Constants.BufferSize));
            if (rsize <= 0)
            {
                break;
            }
            size -= rsize;
            ret += rsize;
            ostream.Write(buffer, 0, rsize);
        }
        return ret;
    }

    /// <summary>
    /// Keeps the current cache when it covers the range and nothing has been edited. Otherwise it
    /// reloads a range rounded out to window boundaries. With a window of 100, address 250 and size
    /// 30 load 200 to 299; address 290 and size 20 load 200 to 399.
    /// </summary>
    private void ReadCache(long address, long size)
    {
        int cacheSize = _cache == null ? 0 : _cache.Length;
        if (_cache == null || _isEdited || address < _cacheAddress || address + size > _cacheAddress + cacheSize)
        {
            var address2 = address / Constants.BinaryWindowSize * Constants.BinaryWindowSize;
            var size2 = (address + size + Constants.BinaryWindowSize - 1) / Constants.BinaryWindowSize * Constants.BinaryWindowSize - address2;
            // Even when the request is not covered, an unedited cache that already spans the same
            // aligned range is not read again.
            if (_isEdited || address2 != _cacheAddress || size2 != cacheSize)
            {
                _cacheAddress = address2;
                _cache = new byte[size2];
                int lsize = (int)size2;
                int index = GetNodeIndex(_cacheAddress, out long offset);
                int index2 = 0;
                for (; lsize > 0 && index < _nodes!.Count; index++)
                {
                    using (var fs = new FileStream(_nodes[index].Path, FileMode.Open, FileAccess.Read))
                    {
                        // Only the first chunk is read from partway through.
                        if (offset > 0)
                        {
                            fs.Position = offset;
                            offset = 0;
                        }
                        int rsize = fs.Read(_cache, index2, lsize);
                        if (rsize <= 0)
                        {
                            break;
                        }
                        lsize -= rsize;
                        index2 += rsize;
                    }
                }
                // Near the end of the document the chunks supply less than the aligned size, so
                // the array is cut to the bytes actually read.
                if (index2 < size2)
                {
                    var cache = new byte[index2];
                    Buffer.BlockCopy(_cache, 0, cache, 0, index2);
                    _cache = cache;
                }
            }
        }
        // Cleared in every case, so later calls over the same range reuse the cache.
        _isEdited = false;
    }

    /// <summary>
    /// Copies a file into consecutive window-sized chunk files, inserted into _nodes from index
    /// onward. It returns the index after the last chunk, or -1 when an exception occurs. An empty
    /// file adds no chunks and returns index unchanged. On failure, chunks added so far stay in the
    /// list.
    /// </summary>
    private int SplitFile(string path, int index, bool hasProgress)
    {
        try
        {
            if (hasProgress && OnProgress != null)
            {
                OnProgress(this, 0, 0);
            }
            try
            {
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    long fileSize = fs.Length;
                    long size = fileSize;
                    while (fs.Position < fileSize)
                    {
                        string path2 = TemporaryFile;
                        long ret = 0;
                        using (var fs2 = new FileStream(path2, FileMode.Create, FileAccess.Write))
                        {
                            ret = CopyStream(fs, fs2, Constants.BinaryWindowSize);
                        }
                        _nodes!.Insert(index, new Node(path2));
                        size -= ret;
                        if (hasProgress && OnProgress != null)
                        {
                            // The fraction is kept to thousandths, so 1 of 3 parts reports 0.333.
                            OnProgress(this, (double)(fs.Position * 1000 / fileSize) * 0.001, 1);
                        }
                        index++;
                    }
                }
            }
            catch (IOException)
            {
                index = -1;
            }
            catch (System.Security.SecurityException)
            {
                index = -1;
            }
            catch (UnauthorizedAccessException)
            {
                index = -1;
            }
            if (hasProgress && OnProgress != null)
            {
                OnProgress(this, 1, 2);
            }
            return index;
        }
        catch
        {
            return -1;
        }
    }

    /// <summary>
    /// Sums chunk sizes from the start to find the chunk holding address and the offset within it.
    /// With chunks of 100 and 100, address 150 gives index 1 and offset 50, while address 200 or
    /// more gives 2, the chunk count, with offset 0.
    /// </summary>
    private int GetNodeIndex(long address, out long outOffset)
    {
        outOffset = 0;
        long count = 0;
        int index = 0;
        foreach (var node in _nodes!)
        {
            long count2 = count + node.Size;
            if (count2 > address)
            {
                outOffset = address - count;
                break;
            }
            count = count2;
            index++;
        }
        return index;
    }

    /// <summary>
    /// Joins a chunk with the next one into a new file when together they are at most 1.5 windows.
    /// With a window of 100, 60 and 80 merge (140), but 100 and 60 do not (160).
    /// </summary>
    private void ConcatenateNextBlock(int index)
    {
        if ((index + 1) < _nodes!.Count)
        {
            Node node1 = _nodes[index];
            Node node2 = _nodes[index + 1];
            if ((node1.Size + node2.Size) <= Constants.BinaryWindowSize * 1.5)
            {
                string path = TemporaryFile;
                using (var fs2 = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    using (var fs = new FileStream(node1.Path, FileMode.Open, FileAccess.Read))
                    {
                        CopyStream(fs, fs2, node1.Size);
                    }
                    using (var fs = new FileStream(node2.Path, FileMode.Open, FileAccess.Read))
                    {
                        CopyStream(fs, fs2, node2.Size);
                    }
                }
                _nodes[index] = new Node(path);
                File.Delete(node1.Path);
                File.Delete(node2.Path);
                _nodes.RemoveAt(index + 1);
            }
        }
    }

    /// <summary>
    /// Static, so file numbers keep rising across instances and loads, and each name within a
    /// folder is new.
    /// </summary>
    static private long s_temporaryFileNo;

    /// <summary>
    /// Needs _directory to be set, so it is used only in chunk mode or while switching to it.
    /// </summary>
    private string TemporaryFile => Path.Combine(_directory!, $"f{s_temporaryFileNo++}.bin");

    /// <summary>
    /// Lets other classes turn off history recording, as Undo and Redo do.
    /// </summary>
    internal bool HistoryIgnore
    {
        get => _historyIgnore;
        set => _historyIgnore = value;
    }

    internal void SetLastHistoryBytes(byte ch)
    {
        _histories.SetLastHistoryBytes(ch);
    }

    /// <summary>
    /// Quick Search (Sunday). The shift is taken from the byte just past the current window; the
    /// last window has none, so a miss there ends the search.
    /// </summary>
    private int QuickSearch(byte[] p, byte[] t, int offset = 0)
    {
        int t_length = t.Length;
        int p_length = p.Length;
        if (t_length == 0 || p_length == 0)
        {
            return -1;
        }

        int i;
        // A byte that is not in the pattern shifts by the pattern length plus one; a byte that is
        // shifts by its distance from its last occurrence to one past the pattern's end. For the
        // pattern 1, 2, 3, 1 this gives 1 → 1, 2 → 3, 3 → 2, and 5 for all others.
        var table = new int[256];
        for (i = 0; i < 256; i++)
        {
            table[i] = p_length + 1;
        }
        for (i = 0; i < p_length; i++)
        {
            table[p[i]] = p_length - i;
        }

        // An offset beyond the last possible start skips the loop and returns -1.
        for (i = offset; i <= t_length - p_length; i += i < t_length - p_length ? table[t[i + p_length]] : 1)
        {
            int j;
            for (j = 0; j < p_length && p[j] == t[i + j]; j++)
            {
            }
            if (j == p_length)
            {
                return i;
            }
        }
        return -1;
    }

    internal void ConcatenateDeleteAndInsertOrOver()
    {
        _histories.ConcatenateDeleteAndInsertOrOver();
    }

    public void Dispose()
    {
        // Clear deletes the chunk folder and resets the data.
        Clear();
        if (_directory != null)
        {
            Directory.Delete(_directory, true);
        }
    }

}
