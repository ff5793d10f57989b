// Stands in for cssys.ByteBuffer from the author's cssys library (not in the repository).
// Written from its callers in CsCPOH and SxBinary: a growable little-endian writer and a
// sequential reader. Strings are an int32 byte count followed by UTF-8 bytes; byte arrays are raw,
// with no length. Reading past the end throws.
using System.Buffers.Binary;
using System.Text;

namespace cssys;

public class ByteBuffer
{
    private byte[] _data;
    private int _position;
    private int _size;

    public ByteBuffer() : this(256)
    {
    }

    public ByteBuffer(int capacity)
    {
        _data = new byte[capacity];
    }

    public ByteBuffer(byte[] data) : this(data, 0)
    {
    }

    public ByteBuffer(byte[] data, int offset)
    {
        _data = data;
        _position = offset;
        _size = data.Length;
    }

    /// <summary>
    /// The cursor, as a position in the whole array.
    /// </summary>
    public int Current => _position;

    /// <summary>
    /// A copy of the bytes written.
    /// </summary>
    public byte[] ToArray()
    {
        return _data.AsSpan(0, _size).ToArray();
    }

    #region Put
    public void PutByte(byte v)
    {
        Reserve(1)[0] = v;
    }

    public void PutBool(bool v)
    {
        PutByte(v ? (byte)1 : (byte)0);
    }

    public void PutShort(short v)
    {
        BinaryPrimitives.WriteInt16LittleEndian(Reserve(2), v);
    }

    public void PutInt(int v)
    {
        BinaryPrimitives.WriteInt32LittleEndian(Reserve(4), v);
    }

    public void PutLong(long v)
    {
        BinaryPrimitives.WriteInt64LittleEndian(Reserve(8), v);
    }

    public void PutFloat(float v)
    {
        BinaryPrimitives.WriteSingleLittleEndian(Reserve(4), v);
    }

    public void PutDouble(double v)
    {
        BinaryPrimitives.WriteDoubleLittleEndian(Reserve(8), v);
    }

    public void PutString(string v)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(v);
        PutInt(bytes.Length);
        PutByteArray(bytes);
    }

    public void PutByteArray(byte[] v)
    {
        PutByteArray(v, v.Length);
    }

    public void PutByteArray(byte[] v, int length)
    {
        v.AsSpan(0, length).CopyTo(Reserve(length));
    }

    /// <summary>
    /// Grows the array when needed and moves the cursor past <paramref name="length"/> bytes.
    /// </summary>
    private Span<byte> Reserve(int length)
    {
        int end = _position + length;
        if (end > _data.Length) {
            Array.Resize(ref _data, Math.Max(end, _data.Length * 2));
        }
        Span<byte> span = _data.AsSpan(_position, length);
        _position = end;
        _size = Math.Max(_size, end);
        return span;
    }
    #endregion

    #region Get
    public byte GetByte()
    {
        return Take(1)[0];
    }

    public bool GetBool()
    {
        return GetByte() != 0;
    }

    public short GetShort()
    {
        return BinaryPrimitives.ReadInt16LittleEndian(Take(2));
    }

    public int GetInt()
    {
        return BinaryPrimitives.ReadInt32LittleEndian(Take(4));
    }

    public long GetLong()
    {
        return BinaryPrimitives.ReadInt64LittleEndian(Take(8));
    }

    public float GetFloat()
    {
        return BinaryPrimitives.ReadSingleLittleEndian(Take(4));
    }

    public double GetDouble()
    {
        return BinaryPrimitives.ReadDoubleLittleEndian(Take(8));
    }

    public string GetString()
    {
        int length = GetInt();
        return Encoding.UTF8.GetString(Take(length));
    }

    public byte[] GetByteArray(int length)
    {
        return Take(length).ToArray();
    }

    /// <summary>
    /// The next <paramref name="length"/> bytes; past the end it throws ArgumentOutOfRangeException.
    /// </summary>
    private ReadOnlySpan<byte> Take(int length)
    {
        ReadOnlySpan<byte> span = _data.AsSpan(0, _size).Slice(_position, length);
        _position += length;
        return span;
    }
    #endregion
}
