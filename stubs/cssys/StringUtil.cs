// Stands in for cssys.StringUtil from the author's cssys library (not in the repository).
// Written from its caller in SxBinary (MainWindow.TemporaryFolder).
namespace cssys;

public static class StringUtil
{
    /// <summary>
    /// This process's folder for the application under the user's temporary folder
    /// (&lt;temp&gt;/name/&lt;process id&gt;). The caller creates it, and deletes it when its window
    /// closes, so another running instance's folder is never touched.
    /// </summary>
    public static string GetTemporaryDir(string name)
    {
        return System.IO.Path.Combine(System.IO.Path.GetTempPath(), name, Environment.ProcessId.ToString());
    }
}
