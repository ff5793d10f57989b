/*
 * Shows the application's error and script output list in a dialog bound to the main window,
 * placed beside the main window on load. After a short wait on a background thread, it hands work
 * back to the UI thread to reactivate the main window or to scroll to the newest line.
 * Double-clicking a line opens it in the configured text editor, and closing the dialog notifies
 * the main window.
 */
using System.Threading;
using System.Windows;

using SSys;

namespace SxBinary
{
    /// <summary>
    /// OutputDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class OutputDialog : SDialog
    {
        public OutputDialog()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            IsMinimizeButtonEnabled = false;
        }
        public override void Initialize()
        {
            base.Initialize();
            DataContext = MainWindow.Self;
        }

        private void SToolWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
            Title = MainWindow.GetStr("Erros or script ouput", "エラー・スクリプト出力");
            Icon = MainWindow.Images["output"];
            // Places the dialog beside the main window's right edge, slightly below its top.
            Top = MainWindow.Self.Top + 32;
            Left = MainWindow.Self.Left + MainWindow.Self.Width;
            // Waiting on a separate thread keeps the UI responsive; the reactivation itself must
            // run on the UI thread.
            new Thread(() =>
            {
                Thread.Sleep(MainWindow.UIWaitTimeInMilliSeconds);
                STask.RunOnUIThread(() => { MainWindow.Self.Activate(); });
            }).Start();
        }

        private void SDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            MainWindow.Self.OnCloseOutputDialog();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Output_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            int index = _output.SelectedIndex;
            if (index >= 0)
            {
                // The list's selected index is used directly as an index into Output, so the two
                // must stay in the same order.
                MainWindow.ScriptOutputLine line = MainWindow.Self.Output[index];
                MainWindow.Settings.OpenTextEditor(line);
            }
        }
        internal void GoLastLine()
        {
            // The delay lets the list pick up the newest item before scrolling; Output must hold
            // at least one line when the callback runs.
            new Thread(() =>
            {
                Thread.Sleep(MainWindow.UIWaitTimeInMilliSeconds);
                STask.RunOnUIThread(() =>
                    {
                        MainWindow.ScriptOutputLine line = MainWindow.Self.Output[MainWindow.Self.Output.Count - 1];
                        _output.ScrollIntoView(line);
                    }
                  );
            }).Start();
        }
    }
}
