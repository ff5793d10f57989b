using SSys;
using System.Globalization;
using System.Windows;

namespace SxBinary
{
    /// <summary>
    /// JumpWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class JumpWindow : SDialog
    {
        public string JumpBtn { get { return MainWindow.Self.JumpBtn; } }

        public string CancelBtn { get { return MainWindow.Self.CancelBtn; } }

        private long _size;

        private long _basePosition;

        /// <summary>
        /// A basePosition of 0 asks for an absolute address; any other value asks for an offset
        /// from it.
        /// </summary>
        public JumpWindow(long size, long basePosition) {
            InitializeComponent();
            IsMinimizeButtonEnabled = false;
            _size = size;
            _basePosition = basePosition;
        }

        public override void Initialize() {
            base.Initialize();
            DataContext = this;
        }

        /// <summary>
        /// The address to jump to. Set only when Jump is pressed with an address inside the data.
        /// </summary>
        public long Address { get; private set; }

        private void SToolWindow_Loaded(object sender, RoutedEventArgs e) {
            Initialize();
            if (_basePosition == 0) {
                Title = MainWindow.GetStr("Jump", "ジャンプ");
                _inputTitle.Text = MainWindow.GetStr(
                    "Enter the address to jump to in hexadecimal.",
                    "ジャンプ先のアドレスを16進数で入力してください。");
            } else {
                Title = MainWindow.GetStr("Relative jump", "相対ジャンプ");
                _inputTitle.Text = MainWindow.GetStr(
                    "Enter the offset from the cursor's address " + _basePosition.ToString("X") + " in hexadecimal ('-' jumps backward).",
                    "カーソルのアドレス" + _basePosition.ToString("X") + "からのオフセットを16進数で入力してください（「-」で前方へ）。");
            }
            _address.Focus();
        }

        private void Jump_Click(object sender, RoutedEventArgs e) {
            // The text is hexadecimal, with an optional "0x" and, for an offset, an optional '-'.
            string text = _address.Text.Trim();
            bool negative = text.StartsWith("-");
            if (negative) {
                text = text.Substring(1).TrimStart();
            }
            if (text.StartsWith("0x", System.StringComparison.OrdinalIgnoreCase)) {
                text = text.Substring(2);
            }
            long value;
            if (!long.TryParse(text, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value) || value < 0) {
                SMessageBox.Error(MainWindow.GetStr(
                    "Enter a hexadecimal number.",
                    "16進数を入力してください。")).ShowDialog();
                return;
            }
            long address = _basePosition + (negative ? -value : value);
            // Only an address of an existing byte is accepted, so the dialog stays open otherwise.
            if (address < 0 || address >= _size) {
                SMessageBox.Error(MainWindow.GetStr(
                    "The address is outside the data. The data size is " + _size.ToString("X") + ".",
                    "アドレスがデータの範囲外です。データのサイズは" + _size.ToString("X") + "です。")).ShowDialog();
                return;
            }
            Address = address;
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
            Close();
        }
    }
}
