/*
 * A WPF settings dialog that copies the shared Settings object into its controls when the page
 * loads and lets the user edit display, search-history, in-memory size, backup and text-editor
 * options. It also manages extensionless structure script files in a scripts folder under the app
 * data folder. When the window closes, it writes the controls back into Settings, saves them and
 * tells the main window to apply them. Localized labels are exposed as properties and reach the
 * XAML through DataContext = this. Export and import run SettingsPacker.exe on a separate STA
 * thread, and the _noClose flag blocks closing until that work reports back on the UI thread.
 * Closing is also refused while MainWindow.Self.Output has entries.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using cssys;

using Microsoft.Win32;

using SSys;

namespace SxBinary
{
    /// <summary>
    /// 設定画面を表す機能を提供します。
    /// </summary>
    public partial class SettingsView : SDialog
    {
        /// <summary>
        /// 最後に開いた設定インスタンスを取得または設定します。
        /// </summary>
        public static SettingsView Self { set; get; }

        /// <summary>
        /// MainPageを取得します。
        /// </summary>
        public string MainPage => MainWindow.GetStr("Basic settings", "基本設定");

        /// <summary>
        /// Cursor Lineを取得します。
        /// </summary>
        public string CursorLine => MainWindow.GetStr("Display of the cursor line.", "カーソルラインの表示");

        /// <summary>
        /// Vertical Lineを取得します。
        /// </summary>
        public string VerticalLine => MainWindow.GetStr("Display of the cursor vertical line.", "カーソル縦ラインの表示");

        /// <summary>
        /// SearchHistoryを取得します。
        /// </summary>
        public string SearchHistoryCount => MainWindow.GetStr("Maximum number of search history entries.", "検索履歴の最大個数");

        /// <summary>
        /// OnMemory Sizeを取得します。
        /// </summary>
        public string OnMemorySize => MainWindow.GetStr("File size to process in-memory.", "オンメモリで処理するファイルサイズ");

        /// <summary>
        /// Show Errorを取得します。
        /// </summary>
        public string ShowError => MainWindow.GetStr("Automatically display output.", "自動的に出力を表示する");

        /// <summary>
        /// Backupを取得します。
        /// </summary>
        public string BackupWhenSaving => MainWindow.GetStr("Create a backup when saving the file.", "ファイルを保存するときにバックアップする");

        /// <summary>
        /// プログラム集取得
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ScriptSet> ScriptSets { get;
            // Refilled by SetupControlsPage2 with one entry per extensionless file in _scriptsDir.
            // The rename, delete and double-click handlers index it with
            // _scriptList.SelectedIndex, so its order must match the list's items.
            private set; } = [];

        /// <summary>
        /// ScriptPageを取得します。
        /// </summary>
        public string ScriptPage { get; private set; } = MainWindow.GetStr("Structure settings", "構造体設定");

        /// <summary>
        /// Text Editorを取得します。
        /// </summary>
        public string TextEditor { get; private set; } = MainWindow.GetStr("Texteditor path", "テキストエディタパス");

        /// <summary>
        /// Text Editor Optionを取得します。
        /// </summary>
        public string TextEditorOption { get; private set; } = MainWindow.GetStr("Line number specification option", "表示行番号指定オプション");

        /// <summary>
        /// Script listを取得します。
        /// </summary>
        public string ScriptListTitle { get; private set; } = MainWindow.GetStr("Structure script list", "構造体スクリプトリスト");

        /// <summary>
        /// Add Scriptを取得します。
        /// </summary>
        public string AddScript { get; private set; } = MainWindow.GetStr("Add script", "スクリプト追加");

        /// <summary>
        /// Rename Scriptを取得します。
        /// </summary>
        public string RenameScript { get; private set; } = MainWindow.GetStr("Rename script", "スクリプト名変更");

        /// <summary>
        /// Delete Scriptを取得します。
        /// </summary>
        public string DelScript { get; private set; } = MainWindow.GetStr("Delete script", "スクリプト削除");

        /// <summary>
        /// Debuggを取得します。
        /// </summary>
        public string DebuggMode { get; private set; } = MainWindow.GetStr("Debug mode", "デバッグモード");

        /// <summary>
        /// Load Scriptを取得します。
        /// </summary>
        public string LoadScript { get; private set; } = MainWindow.GetStr("Load strucure script", "構造体スクリプト読み込み");


        /// <summary>
        /// ScriptSet class
        /// </summary>
        public class ScriptSet
        {
            /// <summary>
            /// スクリプト名取得・設定
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// 構築
            /// </summary>
            /// <param name="name">スクリプト名</param>
            public ScriptSet(string name) { Name = name; }
        }


        /// <summary>
        /// Folder holding the script files: "script\scripts" under MainWindow.AppDataFolder. It is
        /// set once in the constructor, and every script path is built by combining it with a
        /// script name.
        /// </summary>
        private string _scriptsDir;
        /// <summary>
        /// The same object as MainWindow.Settings, not a copy made here. Some handlers write into
        /// it immediately (editor path, option, debug mode), while the basic-page values are
        /// written only in Settings_Closing.
        /// </summary>
        private Settings _settings;
        /// <summary>
        /// Set by TextEditor_Validation when the typed path is not an existing file. While it is
        /// true, Settings_Closing asks for confirmation before closing.
        /// </summary>
        private bool _hasTextEditorPathError;
        /// <summary>
        /// When true, the next Tab_SelectionChanged is ignored and the flag is reset, so it
        /// suppresses exactly one tab refresh.
        /// </summary>
        private bool _noTabSelection;
        /// <summary>
        /// True from the moment an export or import starts until its dialog is cancelled or its
        /// result message has been shown. Settings_Closing cancels every close attempt while it is
        /// set.
        /// </summary>
        private bool _noClose;

        /// <summary>
        /// SettingsViewを初期化します。
        /// </summary>
        public SettingsView()
        {
            InitializeComponent();
            _settings = MainWindow.Settings;
            DefaultReturnFalse = false;
            // Publishes the most recently constructed instance through the static Self property.
            Self = this;

            string appDataFolder = MainWindow.AppDataFolder;
            // Script files live directly in this folder; AddScript, RenameScript and
            // SetupControlsPage2 all resolve names against it.
            _scriptsDir = Path.Combine(appDataFolder, @"script\scripts");
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();

            Icon = MainWindow.Images["settings"];
            Title = MainWindow.GetStr("Settings", "設定");
            // The combo holds the values 5 through 100, so a history count maps to index count -
            // 5. For example, a count of 20 is index 15, and Settings_Closing adds 5 back.
            for (int i = 5; i <= 100; i++)
                _searchHistoryCount.Items.Add(i.ToString());
            // Eight entries, each a multiple of Constants.OnMemorySizeThresholdBlockM.
            // OnMemorySizeThresholdNo n maps to index n - 1, so 3 is index 2 and shows 3 × the
            // block size.
            for (int i = 1; i <= 8; i++)
                _onMemorySize.Items.Add((i * Constants.OnMemorySizeThresholdBlockM).ToString() + "MByte");
            _exportSettingsP.Text = MainWindow.GetStr("Export the settings", "設定のエクスポート");
            _importSettingsP.Text = MainWindow.GetStr("Import the settings", "設定のインポート");
            _close.Content = MainWindow.GetStr("Close", "閉じる");

            // Copies the stored values into the basic-page controls. The index mappings here must
            // stay the inverse of those in Settings_Closing and in the import handler.
            _cursorLine.IsChecked = _settings.ShowHorizontalCursorLine;
            _verticalLine.IsChecked = _settings.ShowVerticalCursorLine;
            _searchHistoryCount.SelectedIndex = _settings.SearchHistoryMaxCount - 5;
            _onMemorySize.SelectedIndex = _settings.OnMemorySizeThresholdNo - 1;
            _showError.IsChecked = _settings.ShowOutputWhenErrorsOccurred;
            _backup.IsChecked = _settings.BackupWhenSaving;
            ToolTip tt = new ToolTip();

            tt = new ToolTip();
            tt.Content = MainWindow.GetStr("Specify the maximum number of entries in the search result history.",
                "検索の履歴の最大個数を指定します。");
            // Each ToolTip object is attached both to the *P element and to the control beside it,
            // with a 50 ms show delay, so hovering either one shows the same text.
            ToolTipService.SetInitialShowDelay(_searchHistoryCountP, 50);
            ToolTipService.SetToolTip(_searchHistoryCountP, tt);
            ToolTipService.SetInitialShowDelay(_searchHistoryCount, 50);
            ToolTipService.SetToolTip(_searchHistoryCount, tt);

            tt = new ToolTip();
            tt.Content = MainWindow.GetStr(
                "Specify the file size to process in-memory.\nPlease specify a size that matches the performance of your device.\nPlease be cautious when specifying a size that is too large, as depending on the device, it may cause the application to malfunction.",
                "オンメモリで処理するファイルサイズを指定します。\nあなたのデバイスの性能にあったサイズを指定してください。\nあまり大きいサイズを指定するとデバイスによってはアプリが正常に動作しなくなる可能性がありますのでご注意ください。");
            ToolTipService.SetInitialShowDelay(_onMemorySizeP, 50);
            ToolTipService.SetToolTip(_onMemorySizeP, tt);
            ToolTipService.SetInitialShowDelay(_onMemorySize, 50);
            ToolTipService.SetToolTip(_onMemorySize, tt);

            tt = new ToolTip();
            tt.Content = MainWindow.GetStr(
                "Automatically display the output view when parsing and displaying a structure or when there is script output.",
                "構造体パース・表示時やスクリプトの出力があったときに、自動的に出力ビューを表示します。");
            ToolTipService.SetInitialShowDelay(_showErrorP, 50);
            ToolTipService.SetToolTip(_showErrorP, tt);
            ToolTipService.SetInitialShowDelay(_showError, 50);
            ToolTipService.SetToolTip(_showError, tt);
            tt = new ToolTip();
            tt.Content = MainWindow.GetStr(
                "Specify the executable file path for the text editor used to edit scripts.\nYou can drag and drop executable files or shortcuts.",
                "スクリプトを編集するテキストエディタの実行ファイルパスを指定してください。\n実行ファイルやショートカットをドラッグ＆ドロップできます。");
            ToolTipService.SetInitialShowDelay(_textEditorP, 50);
            ToolTipService.SetToolTip(_textEditorP, tt);

            tt = new ToolTip();
            tt.Content = MainWindow.GetStr(
                "Input the command-line option to specify the line numbers to display in the text editor.\nUse the \"$\" symbol to represent the line number.\nFor example, you can use options like \"/l $\", \"/jump $\", or \"/ln=$\".",
                "テキストエディタで表示する行番号を指定するコマンドラインオプションを入力してください。\n「$」文字が行番号に変換されます。\n例えば「/l $, /jump $, /ln=$」のように記述します。");
            ToolTipService.SetInitialShowDelay(_textEditorOptionP, 50);
            ToolTipService.SetToolTip(_textEditorOptionP, tt);

            tt = new ToolTip();
            tt.Content = MainWindow.GetStr("Add new script file.", "新規にスクリプトファイルを追加します。");
            ToolTipService.SetInitialShowDelay(_addScript, 50);
            ToolTipService.SetToolTip(_addScript, tt);
            tt = new ToolTip();
            tt.Content = MainWindow.GetStr("Rename the seleced script file name.", "選択中のスクリプトファイル名を変更します。");
            ToolTipService.SetInitialShowDelay(_renameScript, 50);
            ToolTipService.SetToolTip(_renameScript, tt);
            tt = new ToolTip();
            tt.Content = MainWindow.GetStr("Delete the seleced script file name.", "選択中のスクリプトファイルを削除します。");
            ToolTipService.SetInitialShowDelay(_delScript, 50);
            ToolTipService.SetToolTip(_delScript, tt);

            tt = new ToolTip();
            tt.Content = MainWindow.GetStr(
                "Enabling this option allows you to debug the script. \nRemember to press the \"Reload Script\" button after changing the checkbox state to reload the script.",
                "チェックをオンにすると、スクリプトをデバッグできるようになります。\nチェック状態を変更したら「スクリプト読み込み」ボタンを押してスクリプトを読み込みなおしてください。");
            ToolTipService.SetInitialShowDelay(_debugMode, 50);
            ToolTipService.SetToolTip(_debugMode, tt);
            tt = new ToolTip();
            tt.Content = MainWindow.GetStr("To reload the script file, press this button after editing scripts.",
                "スクリプトファイルを再読み込みします。スクリプトを編集したらこのボタンを押してください。");
            ToolTipService.SetInitialShowDelay(_loadScripts, 50);
            ToolTipService.SetToolTip(_loadScripts, tt);

            tt = new ToolTip();
            tt.Content = MainWindow.GetStr("Double-clicking on a script item allows you to edit the script file using the text editor specified above.",
                "スクリプトアイテムをダブルクリックするとスクリプトファイルを上の設定のエディタで編集できます。");
            ToolTipService.SetInitialShowDelay(_scriptList, 50);
            ToolTipService.SetToolTip(_scriptList, tt);
            tt = new ToolTip();
            tt.Content = MainWindow.GetStr("Double-clicking on an error allows you to display the error line in the script file using the text editor specified above.",
                "エラーをダブルクリックするとスクリプトファイルのエラー行を上の設定のエディタで表示します。");
            ToolTipService.SetInitialShowDelay(_scriptOut, 50);
            ToolTipService.SetToolTip(_scriptOut, tt);

            _specification.Content = MainWindow.GetStr("Structure and script specification", "構造体とスクリプト仕様書");
            // The handler ignores its url argument and opens the language-specific specification
            // page chosen by GetStr. UseShellExecute = true lets the shell hand the URL to the
            // default browser.
            _specification.OnClickLink = (url) => {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = MainWindow.GetStr("https://www.vendor.example/SxBinary_en.html", "https://www.vendor.example/SxBinary.html"),
                    UseShellExecute = true,
                });
            };
            
            // A Validation handler returns an error message for invalid text or null for valid
            // text. Both handlers also store the new text into _settings as a side effect.
            _textEditor.Validation += TextEditor_Validation;
            _textEditorOption.Validation += TextEditorOption_Validation;

            // Lets the XAML bindings resolve the localized label properties and ScriptSets on this
            // instance.
            DataContext = this;

            // Fills the script page and, through SetupControlEnablesPage2, recompiles the
            // structures. As a result, opening the dialog already populates the script output
            // list.
            SetupControlsPage2();
        }

        private void Settings_Closing(object sender, CancelEventArgs e)
        {
            // Checks run in a fixed order: pending export or import, then script errors, then
            // editor-path confirmation. Any cancellation returns before a value is written, so
            // nothing is saved unless every check passes.
            if (_noClose)
            {
                e.Cancel = true;
                return;
            }

            // Output is the collection filled by the last CompileStructures run and shown in
            // _scriptOut. Any entry keeps the dialog open until a reload produces no output.
            if (MainWindow.Self.Output.Count > 0)
            {
                SMessageBox.Error(MainWindow.GetStr("The script has an error, and can not close.", "スクリプトにエラーがあるため閉じられません。")).ShowDialog();
                e.Cancel = true;
                return;
            }

            if (_hasTextEditorPathError)
            {
                // Only an explicit "yes" lets the close continue; any other result cancels it.
                if (!SMessageBox.YesNo(MainWindow.GetStr("Although the text editor path is not accurately configured, are you sure to close the settings window?",
                        "テキストエディタのパスが的確に設定されていませんが、本当に設定画面を閉じますか？")).ShowDialog().Value)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // Inverse of the Page_Loaded mapping: adds 5 back to the history index and 1 back to
            // the size index.
            _settings.ShowHorizontalCursorLine = _cursorLine.IsChecked.Value;
            _settings.ShowVerticalCursorLine = _verticalLine.IsChecked.Value;
            _settings.SearchHistoryMaxCount = _searchHistoryCount.SelectedIndex + 5;
            _settings.OnMemorySizeThresholdNo = _onMemorySize.SelectedIndex + 1;
            _settings.ShowOutputWhenErrorsOccurred = _showError.IsChecked.Value;
            _settings.BackupWhenSaving = _backup.IsChecked.Value;
            // The values are saved before UpdateSettings runs, so the main window applies the
            // values that were just persisted.
            _settings.SaveSettings();
            MainWindow.Self.UpdateSettings();
        }

        private void ExportSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // Set on the UI thread before the worker starts, so the window cannot close even while
            // the file dialog is still open.
            _noClose = true;
            // The file dialog is shown on the thread, so it runs in a single-threaded apartment.
            var thread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.DefaultExt = ".txt";
                dlg.Title = MainWindow.GetStr("Export the settings", "設定をエクスポート");
                dlg.Filter = MainWindow.GetStr("The settings file (*.set)", "設定ファイル (*.set)") + "|*.set";

                if (dlg.ShowDialog() == true)
                {
                    var outPath = dlg.FileName;
                    using System.Diagnostics.Process proc = new System.Diagnostics.Process();
                    // SettingsPacker.exe is expected in the same folder as the entry assembly.
                    string exepath = System.Reflection.Assembly.GetEntryAssembly().Location;
                    exepath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(exepath), "SettingsPacker.exe");
                    try
                    {
                        proc.StartInfo.FileName = exepath;
                        // Both paths are quoted so paths with spaces stay single arguments. The
                        // order is the settings directory as the source, then the chosen file as
                        // the target.
                        proc.StartInfo.Arguments = $"pack SBNE \"{_settings.SettingsDir}\" \"{outPath}\"";
                        proc.StartInfo.UseShellExecute = true;
                        proc.Start();
                        // Blocks only the worker thread; the settings window stays responsive
                        // while the packer runs.
                        proc.WaitForExit();
                        // Exit code 0 means success. Any other code is turned into an exception so
                        // that it reaches the same error message as a failure to start the
                        // process.
                        if (proc.ExitCode == 0)
                        {
                            // Message boxes and the _noClose reset are marshalled to the UI thread
                            // because this code runs on the worker thread.
                            STask.RunOnUIThread(() => {
                                SMessageBox.Info(MainWindow.GetStr("Exported the settings file '" + outPath + "'.", "設定ファイル\"" + outPath + "\"をエクスポートしました。")).ShowDialog();
                                _noClose = false;
                            });
                        }
                        else
                            throw new Exception();
                    }
                    catch
                    {
                        STask.RunOnUIThread(() => {
                            SMessageBox.Error(MainWindow.GetStr("Failure to export the settings file.", "設定ファイルのエクスポートに失敗しました。"),
                                MainWindow.GetStr("Error", "エラー")).ShowDialog();
                            _noClose = false;
                        });
                    }
                }
                else
                    _noClose = false;
            }));
            // The file dialog needs a single-threaded apartment, and a new thread defaults to MTA
            // unless this is set before Start.
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
        }

        private void ImportSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as export: close is blocked until the worker finishes or the user
            // cancels the dialog.
            _noClose = true;
            var thread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.DefaultExt = ".txt";
                dlg.Title = MainWindow.GetStr("Import the settings", "設定をインポート");
                dlg.Filter = MainWindow.GetStr("The settings file (*.set)", "設定ファイル (*.set)") + "|*.set";

                if (dlg.ShowDialog() == true)
                {
                    var inPath = dlg.FileName;
                    using System.Diagnostics.Process proc = new System.Diagnostics.Process();
                    string exepath = System.Reflection.Assembly.GetEntryAssembly().Location;
                    exepath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(exepath), "SettingsPacker.exe");

                    try
                    {
                        proc.StartInfo.FileName = exepath;
                        // The argument order is reversed from export: the chosen file is the
                        // source and the settings directory is the destination, so the unpacked
                        // files overwrite the current settings files.
                        proc.StartInfo.Arguments = $"unpack SBNE \"{inPath}\" \"{_settings.SettingsDir}\"";
                        proc.StartInfo.UseShellExecute = true;
                        proc.Start();
                        proc.WaitForExit();

                        // The exit code is checked inside the UI-thread callback, so success and
                        // failure are both reported, and _noClose is cleared, in one place.
                        STask.RunOnUIThread(() => {
                            if (proc.ExitCode == 0)
                            {
                                // Reloads Settings from disk, then refreshes the controls with the
                                // same index mappings Page_Loaded uses, so the dialog shows the
                                // imported values.
                                _settings.LoadSettings();
                                _cursorLine.IsChecked = _settings.ShowHorizontalCursorLine;
                                _verticalLine.IsChecked = _settings.ShowVerticalCursorLine;
                                _searchHistoryCount.SelectedIndex = _settings.SearchHistoryMaxCount - 5;
                                _onMemorySize.SelectedIndex = _settings.OnMemorySizeThresholdNo - 1;
                                _showError.IsChecked = _settings.ShowOutputWhenErrorsOccurred;
                                _backup.IsChecked = _settings.BackupWhenSaving;

                                // Refreshes the editor fields and the script list and recompiles,
                                // since the import may have changed the text-editor settings.
                                SetupControlsPage2();
                                SMessageBox.Info(MainWindow.GetStr("Imported the settings file '" + inPath + "'.", "設定ファイル\"" + inPath + "\"をインポートしました。")).ShowDialog();
                            }
                            else
                            {
                                SMessageBox.Error(MainWindow.GetStr("The imported the settings file is corrupted.", "インポートした設定ファイルが壊れています。"),
                                    MainWindow.GetStr("Error", "エラー")).ShowDialog();
                            }
                            _noClose = false;
                        });
                    }
                    catch
                    {
                        STask.RunOnUIThread(() => {
                            SMessageBox.Error(MainWindow.GetStr("Failure to inport the settings file.", "設定ファイルのインポートに失敗しました。"),
                                MainWindow.GetStr("Error", "エラー")).ShowDialog();
                            _noClose = false;
                        });
                    }
                }
                else
                    _noClose = false;
            }));
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Window.Close raises the Closing event, so this path can still be cancelled by the
            // checks there.
            Close();
        }

        private void Tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Consumes one suppressed notification and resets the flag, so only a single event is
            // skipped.
            if (_noTabSelection)
            {
                _noTabSelection = false;
                return;
            }

            int index = _tab.SelectedIndex;
            // Index 1 is the script page. Each switch to it rescans the scripts folder and
            // recompiles the structures.
            if (index == 1)
                SetupControlsPage2();
        }

        private void HistoryCount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a bubbling routed event. Marking it handled keeps a combo
            // selection change from reaching Tab_SelectionChanged, which would otherwise read
            // _tab.SelectedIndex and might refresh the script page.
            e.Handled = true;
        }

        private void ColorSetList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same reason as HistoryCount_SelectionChanged: it stops the event before it bubbles
            // up to the tab control's handler.
            e.Handled = true;
        }

        private void DebugMode_Click(object sender, RoutedEventArgs e)
        {
            // Written to Settings immediately rather than at close. The scripts take it into
            // account only after they are compiled again.
            _settings.DebugMode = _debugMode.IsChecked.Value;
        }

        private void LoadScript_Click(object sender, RoutedEventArgs e)
        {
            // The flag is raised only for the duration of CompileStructures and lowered right
            // after, so it affects only this compile.
            MainWindow.Self.NoShowOutputDialog = true;
            MainWindow.Self.CompileStructures();
            MainWindow.Self.NoShowOutputDialog = false;

            // Shows the same Output collection that Settings_Closing checks, so errors listed here
            // are what block closing.
            _scriptOut.ItemsSource = MainWindow.Self.Output;
        }

        private void TextEditor_DragOver(object sender, DragEventArgs e)
        {
            // Accepts only a single dropped file whose extension, compared in lower case, is .exe
            // or .lnk. Every other drag gets DragDropEffects.None.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (fileNames.Length == 1)
                {
                    //ファイルのパスがデータとして渡されたので、コピーする
                    var extension = Path.GetExtension(fileNames[0]).ToLower();
                    if (extension == ".exe" || extension == ".lnk")
                    {
                        e.Effects = DragDropEffects.Copy;
                        e.Handled = true;
                        return;
                    }
                }
            }

            e.Effects = DragDropEffects.None;
            // Marked handled in both branches so the text box's own drag handling does not replace
            // the effect chosen here.
            e.Handled = true;
        }

        private void TextEditor_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);
                // Takes the first dropped name without checking the count or extension again;
                // DragOver is what limits which drops are offered.
                var filePath = fileNames[0];

                if (Path.GetExtension(filePath).ToLower() == ".lnk")
                {
                    // A .lnk is resolved through the Windows Script Host COM object.
                    // CreateShortcut on an existing shortcut loads it, and TargetPath gives the
                    // file it points to.
                    var shell = new IWshRuntimeLibrary.WshShell();
                    filePath = ((IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(filePath)).TargetPath.ToString();
                }
                _textEditor.Text = filePath;
                // Written to Settings directly, as well as shown in the text box.
                _settings.TextEditorPath = filePath;
            }
        }

        private void OpenEditor_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Multiselect = false;
            dlg.Title = MainWindow.GetStr("Select the text editor executable file", "テキストエディタ実行ファイル選択");
            dlg.Filter = MainWindow.GetStr("Excutable file (*.exe)|*.exe", "実行ファイル (*.exe)|*.exe");

            // Starts the dialog in the folder of the current path. For an empty path or a root,
            // GetDirectoryName yields null or empty, and the dialog keeps its default folder.
            var initDir = Path.GetDirectoryName(_textEditor.Text);
            if (!string.IsNullOrEmpty(initDir))
                dlg.InitialDirectory = initDir;

            if (dlg.ShowDialog() == true)
            {
                var path = dlg.FileName;
                _textEditor.Text = path;
                _settings.TextEditorPath = path;
            }
        }

        /// <summary>
        /// 検証します。
        /// </summary>
        private string TextEditor_Validation(object sender, string newText)
        {
            // The path is stored even when it is invalid. Only _hasTextEditorPathError records the
            // problem, and Settings_Closing turns it into a confirmation.
            _settings.TextEditorPath = newText;

            if (!File.Exists(newText))
            {
                _hasTextEditorPathError = true;
                return MainWindow.GetStr("Illegal texteditor path.", "不正なテキストエディタパスです。");
            }

            // A valid path clears the flag, so fixing the text removes the close confirmation.
            _hasTextEditorPathError = false;
            return null;
        }

        /// <summary>
        /// 検証します。
        /// </summary>
        private string TextEditorOption_Validation(object sender, string newText)
        {
            // The option is stored whether or not it passes the check below.
            _settings.TextEditorCommandLineOption = _textEditorOption.Text;

            // The check only requires at least one '$' somewhere in the option text.
            if (newText.IndexOf('$') < 0)
                return MainWindow.GetStr("Without the use of the '$' character in the options.", "オプションに「$」文字が使われていません。");

            return null;
        }

        /// <summary>
        /// スクリプト追加ボタンイベント
        /// </summary>
        private void AddScript_Click(object sender, RoutedEventArgs e)
        {
            InputDialog dlg = new InputDialog(MainWindow.GetStr("Add script", "スクリプト追加"),
                MainWindow.GetStr("Input the script name.", "スクリプトの名前を入力してください。"), string.Empty);
            if (dlg.ShowDialog().Value)
            {
                // The file is checked and created under the name with its extension removed. So
                // "a.txt" is checked and created as "a".
                string path = Path.Combine(_scriptsDir, dlg.Input);
                path = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path));
                // Only the extensionless name is checked, matching the files that
                // SetupControlsPage2 lists.
                if (File.Exists(path))
                {
                    SMessageBox.Error(MainWindow.GetStr("The script '" + dlg.Input + "' has exist already.", "スクリプト'" + dlg.Input + "'は既に存在します。")).ShowDialog();
                    return;
                }
                // Creates an empty script file, then rescans the folder so the new name appears in
                // ScriptSets.
                cssys.SFiles.WriteTextFile(path, string.Empty, false, null);
                SetupControlsPage2();
            }
        }

        /// <summary>
        /// 編集スクリプト名変更イベント
        /// </summary>
        private void RenameScript_Click(object sender, RoutedEventArgs e)
        {
            if (_scriptList.SelectedIndex >= 0)
            {
                // The old name comes from ScriptSets. The entry's index in the list is assumed to
                // match its index in the collection.
                string name = ScriptSets[_scriptList.SelectedIndex].Name;
                string path = Path.Combine(_scriptsDir, name);
                InputDialog dlg = new InputDialog(MainWindow.GetStr("Rename script", "スクリプト名変更"),
                    MainWindow.GetStr("Input the script name to be changed.", "変更するスクリプトの名前を入力してください。"), name);
                // A cancelled dialog or an unchanged name leaves the file untouched.
                if (dlg.ShowDialog().Value && dlg.Input != name)
                {
                    string path2 = Path.Combine(_scriptsDir, dlg.Input);
                    // Strips the extension the same way AddScript does, so "b.txt" renames the
                    // file to "b".
                    path2 = Path.Combine(Path.GetDirectoryName(path2), Path.GetFileNameWithoutExtension(path2));
                    if (File.Exists(path2))
                    {
                        SMessageBox.Error(MainWindow.GetStr("The script '" + dlg.Input + "' has exist already.", "スクリプト'" + dlg.Input + "'は既に存在します。")).ShowDialog();
                        return;
                    }
                    // Renames the file in the scripts folder, then rescans the folder to rebuild
                    // the list.
                    File.Move(path, path2);
                    SetupControlsPage2();
                }
            }
        }

        /// <summary>
        /// 編集スクリプトファイル削除イベント
        /// </summary>
        private void DelScript_Click(object sender, RoutedEventArgs e)
        {
            if (_scriptList.SelectedIndex >= 0)
            {
                string name = ScriptSets[_scriptList.SelectedIndex].Name;
                string path = Path.Combine(_scriptsDir, name);
                // Asks for confirmation only when the file still exists. If the file has already
                // gone, nothing happens and the list is not refreshed.
                if (File.Exists(path))
                {
                    if (SMessageBox.YesNo(MainWindow.GetStr("Are you sure to delete the script '" + name + "'?", "本当にスクリプト'" + name + "'を削除してもいいですか？")).ShowDialog().Value)
                    {
                        File.Delete(path);
                        SetupControlsPage2();
                    }
                }
            }
        }

        /// <summary>
        /// スクリプト一覧選択イベント
        /// </summary>
        private void ScriptList_Selected(object sender, RoutedEventArgs e)
        {
            // Selecting an item enables rename and delete. SetupControlEnablesPage2 disables them
            // again after every rescan, because the selection is lost.
            _renameScript.IsEnabled = true;
            _delScript.IsEnabled = true;
            e.Handled = true;
        }

        /// <summary>
        /// スクリプト一覧ダブルクリックイベントイベント
        /// </summary>
        private void ScriptList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            int idx = _scriptList.SelectedIndex;
            if (idx >= 0)
            {
                var set = ScriptSets[idx];
                string path = Path.Combine(_scriptsDir, set.Name);
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                startInfo.FileName = _settings.TextEditorPath;
                // ArgumentList quotes the script path as one argument. No line-number option is
                // passed when opening a whole script.
                startInfo.ArgumentList.Add(path);
                startInfo.CreateNoWindow = true;
                // Without the shell, FileName must be an executable path. A missing or invalid
                // editor path makes Process.Start throw, which the catch reports.
                startInfo.UseShellExecute = false;
                try
                {
                    System.Diagnostics.Process.Start(startInfo);
                }
                catch
                {
                    SMessageBox.Error(MainWindow.GetStr("Unable to open by the text editor, check the settings of the text editor.", "テキストエディタを開けません、テキストエディタの設定を確認してください。")).ShowDialog();
                }
            }
        }

        /// <summary>
        /// 出力一覧選択イベント
        /// </summary>
        private void ScriptOutput_Selected(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// 出力一覧ダブルクリックイベントイベント
        /// </summary>
        private void ScriptOutput_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            int idx = _scriptOut.SelectedIndex;
            if (idx >= 0)
            {
                // _scriptOut is bound to Output in LoadScript_Click, so the selected index picks
                // the matching output item, which Settings.OpenTextEditor then opens.
                var item = MainWindow.Self.Output[idx];
                _settings.OpenTextEditor(item);
            }
        }

        /// <summary>
        /// ページ2のコントロールを設定します。
        /// </summary>
        private void SetupControlsPage2()
        {
            // Refreshes the editor fields from Settings, so an import or earlier edits are
            // reflected here.
            _textEditor.Text = _settings.TextEditorPath;
            _textEditorOption.Text = _settings.TextEditorCommandLineOption;

            // Clears and refills the collection in place. The object stays the same, so bindings
            // to ScriptSets keep working.
            ScriptSets.Clear();
            FileUtil.FindFirstFile(_scriptsDir, false, false, (path, kind) =>
            {
                // Files with any extension are skipped, so only extensionless names, like those
                // created by AddScript and RenameScript, are listed.
                if (path.Extension != string.Empty)
                    return FindFirstFileReturn.Continue;
                ScriptSets.Add(new ScriptSet(path.Name));
                return FindFirstFileReturn.Continue;
            });

            SetupControlEnablesPage2();
        }

        /// <summary>
        /// ページ2のコントロール状態を設定します。
        /// </summary>
        private void SetupControlEnablesPage2()
        {
            // Disables rename and delete because the rebuilt list has no selection, and syncs the
            // debug checkbox with Settings.
            _renameScript.IsEnabled = false;
            _delScript.IsEnabled = false;
            _debugMode.IsChecked = _settings.DebugMode;
            // Recompiles and rebinds the output list. The nulls are fine because LoadScript_Click
            // never reads its arguments.
            LoadScript_Click(null, null);
        }
    }
}
