// Stands in for SSys.WpfSPath from the author's SSys library (not in the repository).
// Written from its caller in SxBinary (MainWindow.AppDataFolder): the path of the application's per-user
// data folder, which holds the settings and the scripts.
using System.Reflection;

namespace SSys;

public class WpfSPath : cssys.SPath
{
    private WpfSPath(string path) : base(path)
    {
    }

    /// <summary>
    /// The folder named after the running application in the user's roaming application data folder
    /// (for SxBinary, %APPDATA%\SxBinary). It is not created here.
    /// </summary>
    public static WpfSPath FromCurrentApplicationDataDirectoryBase()
    {
        string name = Assembly.GetEntryAssembly().GetName().Name;
        return new WpfSPath(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), name));
    }
}
