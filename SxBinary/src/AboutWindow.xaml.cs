/*
 * The About dialog serves as its own data context, so its XAML binds to the name, the assembly
 * version, the site link and the close caption read from MainWindow. On load it takes its title
 * and icon from MainWindow, and clicking the link opens the site through the shell.
 */
using SSys;
using System.Diagnostics;
using System.Reflection;
using System.Windows;

namespace SxBinary
{
    /// <summary>
    /// AboutWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class AboutWindow : SDialog
    {
        public string AppName { get { return "SxBinary"; } }

        /// <summary>
        /// The version is read at run time from the executing assembly's metadata.
        /// </summary>
        public string VersionText { get { return MainWindow.GetStr("Version ", "バージョン ") + Assembly.GetExecutingAssembly().GetName().Version; } }

        public string Url { get { return MainWindow.URL; } }

        public string CloseBtn { get { return MainWindow.Self.CloseBtn; } }

        public AboutWindow() {
            InitializeComponent();
            IsMinimizeButtonEnabled = false;
        }

        public override void Initialize() {
            base.Initialize();
            DataContext = this;
        }

        private void SToolWindow_Loaded(object sender, RoutedEventArgs e) {
            Initialize();
            Title = MainWindow.Self.AboutTitle;
            Icon = MainWindow.Images["about"];
        }

        // The site opens in the default browser. Failures to open it are ignored.
        private void Url_Click(object sender, RoutedEventArgs e) {
            try {
                // UseShellExecute must be true for a URL; without it, .NET Core would try to run
                // the URL as a program.
                Process.Start(new ProcessStartInfo { FileName = MainWindow.URL, UseShellExecute = true });
            } catch {
                // ignored
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e) {
            Close();
        }
    }
}
