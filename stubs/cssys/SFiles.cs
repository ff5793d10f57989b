// Stands in for cssys.SFiles from the author's cssys library (not in the repository).
// Written from its callers in SxBinary (Settings, MarksManager, SBinaryWindow, SettingsView):
// whole-file reads and writes that report failure by their return value.
using System.Text;

namespace cssys;

public static class SFiles
{
    /// <summary>
    /// The file's bytes (at most size of them when size is not negative); null on failure.
    /// </summary>
    public static byte[] ReadBinaryFile(string path, long size = -1)
    {
        try
        {
            using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            long length = size < 0 ? fs.Length : Math.Min(size, fs.Length);
            var data = new byte[length];
            fs.ReadExactly(data, 0, data.Length);
            return data;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Writes data[offset..offset+size) to the file, replacing it; a negative size means to the
    /// end of data. False on failure.
    /// </summary>
    public static bool WriteBinaryFile(string path, byte[] data, int offset = 0, int size = -1)
    {
        try
        {
            if (size < 0)
                size = data.Length - offset;
            using var fs = new FileStream(path, FileMode.Create, FileAccess.Write);
            fs.Write(data, offset, size);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Writes text to the file, appending when append is true and replacing it otherwise.
    /// A null encoding means UTF-8 without a byte order mark. False on failure.
    /// </summary>
    public static bool WriteTextFile(string path, string text, bool append, Encoding encoding)
    {
        try
        {
            using var sw = new StreamWriter(path, append, encoding ?? new UTF8Encoding(false));
            sw.Write(text);
            return true;
        }
        catch
        {
            return false;
        }
    }
}
