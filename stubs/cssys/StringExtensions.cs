// Stands in for the string extensions of the author's cssys library (not in the repository).
// Written from their callers in SxBinary (MainWindow, MarksManager).
namespace cssys;

public static class StringExtensions
{
    /// <summary>
    /// The path with every '\' turned into '/'.
    /// </summary>
    public static string ToSlash(this string s)
    {
        return s.Replace('\\', '/');
    }

    /// <summary>
    /// The file name without its extension: "close.png" gives "close".
    /// </summary>
    public static string GetFileNameWithoutExt(this string s)
    {
        return System.IO.Path.GetFileNameWithoutExtension(s);
    }
}
