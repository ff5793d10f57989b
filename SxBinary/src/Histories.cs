using System;
using System.Collections.Generic;
using System.IO;
using cssys;

namespace SxBinary;

/// <summary>
/// The undo and redo stacks of one SBinaryWindow. Undo and Redo replay the records through the
/// window's InsertBytes, OverBytes and DeleteBytes; the window sets HistoryIgnore around them, so
/// the replay adds no records. Each replay leaves the replayed bytes selected, or the caret at
/// the address when the bytes are gone.
/// </summary>
public class Histories
{
    // Payloads above 1 MiB (the size above which SBinaryWindow.GetBytes spills to a file too) are
    // kept as cache files under SBinaryWindow.HistoryFolder instead of in memory.
    private const long LargeSize = 1048576;

    static private long s_cacheFileNo;

    private SBinaryWindow _window;
    private List<History> _undo = new List<History>();
    private List<History> _redo = new List<History>();

    public Histories(SBinaryWindow window)
    {
        _window = window;
    }

    public bool EnableUndo => _undo.Count > 0;

    public bool EnableRedo => _redo.Count > 0;

    public void AddInsert(long address, SBytes bytes)
    {
        var files = new List<string>();
        Add(new History(History.Kinds.Insert, address, Keep(bytes, files), null), files);
    }

    public void AddOver(long address, SBytes bytes, SBytes originalBytes)
    {
        var files = new List<string>();
        Add(new History(History.Kinds.Over, address, Keep(bytes, files), Keep(originalBytes, files)), files);
    }

    public void AddDelete(long address, SBytes deletedBytes)
    {
        var files = new List<string>();
        Add(new History(History.Kinds.Delete, address, Keep(deletedBytes, files), null), files);
    }

    /// <summary>
    /// The window calls this right after adding a record, to drop it before it repeats the edit in
    /// chunked mode. During a replay (HistoryIgnore set) no record was added, so none is dropped.
    /// </summary>
    public void DeleteLastHistory()
    {
        if (_window.HistoryIgnore || _undo.Count == 0)
        {
            return;
        }
        Release(_undo[_undo.Count - 1]);
        _undo.RemoveAt(_undo.Count - 1);
    }

    /// <summary>
    /// Undoes the last record, together with the record before it when the two are concatenated.
    /// Returns false when there is nothing to undo.
    /// </summary>
    public bool Undo(Selection selection)
    {
        if (_undo.Count == 0)
        {
            return false;
        }
        History history;
        do
        {
            history = _undo[_undo.Count - 1];
            _undo.RemoveAt(_undo.Count - 1);
            long address = history.Address;
            switch (history.Kind)
            {
                case History.Kinds.Insert:
                    _window.DeleteBytes(address, history.Bytes.Size);
                    selection.pos = selection.endPos = address;
                    break;
                case History.Kinds.Delete:
                    _window.InsertBytes(history.Bytes, address);
                    selection.pos = address;
                    selection.endPos = address + history.Bytes.Size;
                    break;
                case History.Kinds.Over:
                    long originalSize = history.OriginalBytes.Size;
                    if (originalSize > 0)
                    {
                        _window.OverBytes(history.OriginalBytes, address);
                    }
                    // The part of the overwrite that ran past the end grew the data; it is removed.
                    if (originalSize < history.Bytes.Size)
                    {
                        _window.DeleteBytes(address + originalSize, history.Bytes.Size - originalSize);
                    }
                    selection.pos = address;
                    selection.endPos = address + originalSize;
                    break;
            }
            _redo.Add(history);
        }
        while (history.Concatenated && _undo.Count > 0);
        return true;
    }

    /// <summary>
    /// Redoes the last undone record, together with the concatenated record after it.
    /// </summary>
    public void Redo(Selection selection)
    {
        if (_redo.Count == 0)
        {
            return;
        }
        do
        {
            var history = _redo[_redo.Count - 1];
            _redo.RemoveAt(_redo.Count - 1);
            long address = history.Address;
            switch (history.Kind)
            {
                case History.Kinds.Insert:
                    _window.InsertBytes(history.Bytes, address);
                    selection.pos = address;
                    selection.endPos = address + history.Bytes.Size;
                    break;
                case History.Kinds.Delete:
                    _window.DeleteBytes(address, history.Bytes.Size);
                    selection.pos = selection.endPos = address;
                    break;
                case History.Kinds.Over:
                    _window.OverBytes(history.Bytes, address);
                    selection.pos = address;
                    selection.endPos = address + history.Bytes.Size;
                    break;
            }
            _undo.Add(history);
        }
        while (_redo.Count > 0 && _redo[_redo.Count - 1].Concatenated);
    }

    /// <summary>
    /// The second hex digit typed into a byte completes the byte that the first digit wrote. The
    /// window writes it without a record, and this puts it into the last record, so a redo
    /// writes the whole byte.
    /// </summary>
    public void SetLastHistoryBytes(byte ch)
    {
        if (_undo.Count == 0)
        {
            return;
        }
        var history = _undo[_undo.Count - 1];
        var bytes = (byte[])history.Bytes.Bytes.Clone();
        bytes[bytes.Length - 1] = ch;
        history.Bytes = new SBytes(bytes, 0, bytes.Length, false);
    }

    /// <summary>
    /// A replaced selection is a delete followed by an insert or an overwrite. This joins the two
    /// last records so that they are undone and redone as one step.
    /// </summary>
    public void ConcatenateDeleteAndInsertOrOver()
    {
        int count = _undo.Count;
        if (count >= 2 && _undo[count - 2].Kind == History.Kinds.Delete && _undo[count - 1].Kind != History.Kinds.Delete)
        {
            _undo[count - 1].Concatenated = true;
        }
    }

    /// <summary>
    /// A new record makes the undone ones unreachable, so they are dropped.
    /// </summary>
    private void Add(History history, List<string> files)
    {
        history.CacheFiles.AddRange(files);
        foreach (var h in _redo)
        {
            Release(h);
        }
        _redo.Clear();
        _undo.Add(history);
    }

    /// <summary>
    /// Returns the payload to keep in a record: a small one in memory as it is, a large one (or
    /// one already in a file, which the window may delete) copied to a cache file of its own.
    /// </summary>
    private SBytes Keep(SBytes bytes, List<string> files)
    {
        if (bytes.IsRawBytes && bytes.Size <= LargeSize)
        {
            return bytes;
        }
        string path = Path.Combine(SBinaryWindow.HistoryFolder, $"h{s_cacheFileNo++}.bin");
        using (var fs2 = new FileStream(path, FileMode.Create, FileAccess.Write))
        {
            if (bytes.IsRawBytes)
            {
                fs2.Write(bytes.Bytes, 0, (int)bytes.Size);
            }
            else
            {
                using (var fs = bytes.CacheStream)
                {
                    _window.CopyStream(fs, fs2, bytes.Size);
                }
            }
        }
        files.Add(path);
        return new SBytes(path, bytes.Size);
    }

    private void Release(History history)
    {
        foreach (var path in history.CacheFiles)
        {
            File.Delete(path);
        }
    }
}
