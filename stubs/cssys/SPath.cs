// Stands in for cssys.SPath from the author's cssys library (not in the repository).
// Written from its callers in SxBinary: a file path and the parts of it they read.
// SSys's WpfSPath derives from it.
namespace cssys;

public class SPath
{
    protected SPath(string path)
    {
        FullPath = System.IO.Path.GetFullPath(path);
    }

    public static SPath FromPath(string path)
    {
        return new SPath(path);
    }

    /// <summary>
    /// The absolute path.
    /// </summary>
    public string FullPath { get; }

    /// <summary>
    /// The absolute path with '/' as the separator.
    /// </summary>
    public string SlashedFullPath => FullPath.ToSlash();

    /// <summary>
    /// The extension with its dot; "" when there is none.
    /// </summary>
    public string Extension => System.IO.Path.GetExtension(FullPath);

    /// <summary>
    /// The file name with its extension.
    /// </summary>
    public string Name => System.IO.Path.GetFileName(FullPath);
}
