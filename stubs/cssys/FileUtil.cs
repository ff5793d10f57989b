// Stands in for cssys.FileUtil (with FindFirstFileReturn and FileKind) from the author's cssys
// library (not in the repository). Written from its callers in 005_SxBinary (MainWindow, SettingsView),
// which list the scripts folder.
namespace cssys;

public enum FileKind
{
    File,
    Directory,
}

public enum FindFirstFileReturn
{
    /// <summary>
    /// Go on to the next entry.
    /// </summary>
    Continue,
}

public static class FileUtil
{
    /// <summary>
    /// Calls callback once for each file of dir, in name order; with recursive, also for the files
    /// of its subfolders; with withDirectories, also for the folders themselves. Stops when the
    /// callback returns anything other than Continue.
    /// </summary>
    public static void FindFirstFile(string dir, bool recursive, bool withDirectories,
        Func<SPath, FileKind, FindFirstFileReturn> callback)
    {
        Find(dir, recursive, withDirectories, callback);
    }

    // False once the callback has asked to stop.
    private static bool Find(string dir, bool recursive, bool withDirectories,
        Func<SPath, FileKind, FindFirstFileReturn> callback)
    {
        var entries = new List<string>(Directory.GetFiles(dir));
        if (withDirectories || recursive)
            entries.AddRange(Directory.GetDirectories(dir));
        entries.Sort(StringComparer.OrdinalIgnoreCase);

        foreach (var entry in entries)
        {
            if (Directory.Exists(entry))
            {
                if (withDirectories &&
                    callback(SPath.FromPath(entry), FileKind.Directory) != FindFirstFileReturn.Continue)
                    return false;
                if (recursive && !Find(entry, recursive, withDirectories, callback))
                    return false;
            }
            else if (callback(SPath.FromPath(entry), FileKind.File) != FindFirstFileReturn.Continue)
            {
                return false;
            }
        }
        return true;
    }
}
