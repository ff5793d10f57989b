// Stands in for cssys.FileUtil (with FindFirstFileReturn and FileKind) from the author's cssys
// library (not in the repository). Written from its callers in SxBinary (MainWindow, SettingsView),
// which list the scripts folder.
namespace cssys;

public enum FileKind
{
    File,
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
    /// Calls callback once for each file of dir, in name order, until it returns anything other
    /// than Continue. Both callers list one folder's files, so recursive and withDirectories are
    /// always false.
    /// </summary>
    public static void FindFirstFile(string dir, bool recursive, bool withDirectories,
        Func<SPath, FileKind, FindFirstFileReturn> callback)
    {
        var files = Directory.GetFiles(dir);
        Array.Sort(files, StringComparer.OrdinalIgnoreCase);
        foreach (var file in files)
        {
            if (callback(SPath.FromPath(file), FileKind.File) != FindFirstFileReturn.Continue)
                return;
        }
    }
}
