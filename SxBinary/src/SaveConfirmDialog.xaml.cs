/*
 * Modal dialog asking whether to save changes to a binary file. It has three outcomes, which the
 * caller reads after ShowDialog. Save sets DialogResult true. Not save sets it false. Cancel also
 * sets it false but additionally sets IsCancel true, so the caller must check IsCancel to tell the
 * last two apart. Captions and the message each pass an English and a Japanese text to
 * MainWindow.GetStr.
 */
using SSys;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace SxBinary
{
    /// <summary>
    /// SaveConfirmDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class SaveConfirmDialog : SDialog
    {
        public string SaveBtn { get { return MainWindow.GetStr("Save", "保存する"); } }

        public string NoSaveBtn { get { return MainWindow.GetStr("Not save", "保存しない"); } }

        public string CancelBtn { get { return MainWindow.GetStr("Cancel", "キャンセル"); } }

        private string _fileName;

        public SaveConfirmDialog(string path) {
            InitializeComponent();
            IsMinimizeButtonEnabled = false;
            // The fully qualified name is needed because System.IO and System.Windows.Shapes both
            // declare Path. Only the name part is kept, so a path ending in a.bin is shown as
            // 'a.bin'.
            _fileName = global::System.IO.Path.GetFileName(path);
        }

        public override void Initialize() {
            base.Initialize();
            DataContext = this;
        }

        public bool IsCancel { get; set; }

        private void SToolWindow_Loaded(object sender, RoutedEventArgs e) {
            // Runs on Loaded. Initialize makes the dialog its own DataContext, so bindings can
            // resolve the caption properties above.
            Initialize();
            Title = MainWindow.GetStr("Save dialog", "保存ダイアログ");

            _inputTitle.Text = MainWindow.GetStr(
                "Would you like to save changes to the binary file '" + _fileName + "'?",
                "バイナリファイル'" + _fileName + "'の変更を保存しますか？");
        }

        private void SToolWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
        }

        private void Save_Click(object sender, RoutedEventArgs e) {
            DialogResult = true;
            Close();
        }

        private void NoSave_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) {
            IsCancel = true;
            DialogResult = false;
            Close();
        }
    }
}
