using System.Text;
using System.Windows;

namespace SxBinary
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);
            // Shift_JIS, EUC-JP and ISO-2022-JP come from the code pages provider, which .NET does
            // not register by itself.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            new MainWindow(e.Args).Show();
        }
    }
}
