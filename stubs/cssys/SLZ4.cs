// Stands in for cssys.SLZ4 from the author's cssys library (not in the repository).
// Hands on to K4os.Compression.LZ4's LZ4Pickler, whose output records the original length.
using K4os.Compression.LZ4;

namespace cssys;

public static class SLZ4
{
    public static byte[] Compress(byte[] data)
    {
        return LZ4Pickler.Pickle(data);
    }

    public static byte[] Decompress(byte[] data)
    {
        return LZ4Pickler.Unpickle(data);
    }
}
