// Stands in for cssys.XXHash from the author's cssys library (not in the repository).
// Hands on to System.IO.Hashing's XxHash32 (XXH32, seed 0).
using System.IO.Hashing;

namespace cssys;

public static class XXHash
{
    /// <summary>
    /// XXH32 of data[offset..offset+length); a length of -1 runs to the end of the array.
    /// </summary>
    public static int GetXXHash(byte[] data, int offset, int length)
    {
        if (length == -1) {
            length = data.Length - offset;
        }
        return unchecked((int)XxHash32.HashToUInt32(data.AsSpan(offset, length)));
    }
}
