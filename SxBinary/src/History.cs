using System.Collections.Generic;
using cssys;

namespace SxBinary;

/// <summary>
/// One undo record: an insert, a delete or an overwrite at Address.
/// </summary>
public class History
{
    public enum Kinds
    {
        Insert,
        Delete,
        Over,
    }

    public History(Kinds kind, long address, SBytes bytes, SBytes originalBytes)
    {
        Kind = kind;
        Address = address;
        Bytes = bytes;
        OriginalBytes = originalBytes;
    }

    public Kinds Kind { get; }

    public long Address { get; }

    /// <summary>
    /// The inserted, deleted or written bytes.
    /// </summary>
    public SBytes Bytes { get; set; }

    /// <summary>
    /// For Over, the bytes that were overwritten. Past the end of the data they are fewer than
    /// Bytes, because the overwrite grew the data.
    /// </summary>
    public SBytes OriginalBytes { get; }

    /// <summary>
    /// Undone and redone together with the record before it (a replaced selection).
    /// </summary>
    public bool Concatenated { get; set; }

    /// <summary>
    /// The cache files under SBinaryWindow.HistoryFolder that hold this record's payloads.
    /// </summary>
    internal List<string> CacheFiles { get; } = new List<string>();
}
