/*
 * Modal picker that lists file names and returns the one chosen for comparison. The constructor
 * copies the given names into the bound List collection. Loaded binds the window to itself and
 * focuses the list. Select stores the selected entry in Path and returns true. Cancel returns
 * false and leaves Path null.
 */
using SSys;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace SxBinary
{
    /// <summary>
    /// SelectFileWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SelectFileWindow : SDialog
    {
        public string OkBtn { get { return MainWindow.GetStr("Select", "選択"); } }

        public string CancelBtn { get { return MainWindow.GetStr("Cancel", "キャンセル"); } }

        public ObservableCollection<string> List { get; set; } = new();

        public SelectFileWindow(List<string> list) {
            InitializeComponent();
            foreach (var item in list) {
                // Items are copied into a new collection, so later changes to the caller's list do
                // not appear in the window.
                List.Add(item);
            }
            IsMinimizeButtonEnabled = false;
        }

        public override void Initialize() {
            base.Initialize();
            DataContext = this;
        }

        public string Path { get; set; }

        private void SToolWindow_Loaded(object sender, RoutedEventArgs e) {
            Initialize();
            Title = MainWindow.GetStr("File selection", "ファイルの選択");

            _inputTitle.Text = MainWindow.GetStr(
                "Please select the file to compare.",
                "比較対象のファイルを選んでください。");
            _list.Focus();
        }

        private void SToolWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
        }

        private void Ok_Click(object sender, RoutedEventArgs e) {
            // With nothing selected, the click is ignored and the dialog stays open with Path
            // unset.
            if (_list.SelectedIndex < 0) {
                return;
            }
            Path = _list.SelectedItem as string;
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
            Close();
        }
    }
}
