/*
 * Holds application settings as one instance reachable through Self: window position, cursor
 * lines, search history, text editor command and other options. They are stored in settings.bin in
 * the app data folder. LoadSettings must run before SaveSettings, because it sets the file paths.
 * It applies defaults through ClearSettings and then reads the fields in the same fixed order
 * SaveSettings writes them. Both methods also hand a separate marks file to MarksManager.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace SxBinary
{
    internal class Settings
    {
        /// <summary>
        /// Set by the constructor, so it refers to the most recently constructed instance.
        /// </summary>
        public static Settings Self { get; private set; }

        public int Left { get; set; } = 100;
        public int Top { get; set; } = 100;
        public int Height { get; set; } = 760;

        public List<ToolBarState> ToolBarStates { get; set; } = new();

        public Settings() {
            Self = this;
        }

        public bool ShowHorizontalCursorLine { get; set; }

        public bool ShowVerticalCursorLine { get; set; }

        public int SearchHistoryMaxCount { get; set; }

        public bool DebugMode { get; set; }

        public string TextEditorPath { get; set; }

        public string TextEditorCommandLineOption { get; set; }

        public ObservableCollection<string> SearchHistory { get; set; }

        private string _settingsDir = null;

        private string _scriptsDir;

        private string _settingsPath;

        private string _marksSettingsPath;

        public int OnMemorySizeThresholdNo { get; set; }

        public bool ShowOutputWhenErrorsOccurred { get; set; }

        /// <summary>
        /// With the default multiplier of 4, this is four times
        /// Constants.OnMemorySizeThresholdBlock.
        /// </summary>
        public long OnMemorySizeThreshold => Constants.OnMemorySizeThresholdBlock * OnMemorySizeThresholdNo;

        public bool BackupWhenSaving { get; set; }

        public string SettingsDir => _settingsDir;

        public string ScriptDir => _scriptsDir;

        /// <summary>
        /// Resets the scalar options but leaves ToolBarStates and SearchHistory untouched. It also
        /// sets _scriptsDir, which OpenTextEditor relies on.
        /// </summary>
        public void ClearSettings() {
            Left = Top = 100;

            Height = 760;

            ShowHorizontalCursorLine = true;

            ShowVerticalCursorLine = true;

            SearchHistoryMaxCount = 10;

            OnMemorySizeThresholdNo = 4;

            ShowOutputWhenErrorsOccurred = true;

            BackupWhenSaving = true;

            DebugMode = false;

            TextEditorPath = string.Empty;

            TextEditorCommandLineOption = string.Empty;

            //scripts保存フォルダの作成
            string dataDir = MainWindow.AppDataFolder;
            _scriptsDir = Path.Combine(dataDir, @"script\scripts");
            if (!Directory.Exists(_scriptsDir)) {
                Directory.CreateDirectory(_scriptsDir);
            }
        }

        public void LoadSettings() {
            string dataDir = MainWindow.AppDataFolder;
            _settingsDir = dataDir;
            // Started without awaiting; loading continues whatever its outcome.
            new TCPDebugTrace.TCPDebugTrace().SendInstallIncrementAsync("SBNE");
            _settingsPath = Path.Combine(_settingsDir, "settings.bin");
            var arr = cssys.SFiles.ReadBinaryFile(_settingsPath, -1);
            // When data exists, defaults are applied first, so any field not read below keeps its
            // default.
            if (arr != null) {
                ClearSettings();
                ToolBarStates.Clear(); SearchHistory.Clear();
                cssys.ByteBuffer buffer = new cssys.ByteBuffer(arr, 0);
                // Reads must follow exactly the order SaveSettings writes. If a read throws
                // partway, the empty catch keeps the values read so far and the defaults for the
                // rest.
                try {
                    Left = buffer.GetInt();
                    Top = buffer.GetInt();
                    Height = buffer.GetInt();
                    ShowHorizontalCursorLine = buffer.GetBool();
                    ShowVerticalCursorLine = buffer.GetBool();
                    SearchHistoryMaxCount = buffer.GetInt();
                    OnMemorySizeThresholdNo = buffer.GetInt();
                    ShowOutputWhenErrorsOccurred = buffer.GetBool();
                    int tbCount = buffer.GetByte();
                    for (var i = 0; i < tbCount; i++) {
                        int band = buffer.GetByte();
                        int index = buffer.GetByte();
                        ToolBarStates.Add(new ToolBarState(band, index));
                    }
                    var historyCount = buffer.GetInt();
                    // Caps the entries read at the maximum just loaded; SaveSettings never writes
                    // more than that.
                    if (historyCount > SearchHistoryMaxCount) {
                        historyCount = SearchHistoryMaxCount;
                    }
                    for (var i = 0; i < historyCount; i++) {
                        SearchHistory.Add(buffer.GetString());
                    }
                    DebugMode = buffer.GetBool();
                    TextEditorPath = buffer.GetString();
                    TextEditorCommandLineOption = buffer.GetString();
                    BackupWhenSaving = buffer.GetBool();
                } catch { }
            } else {
                ClearSettings();
            }
            // Marks live in their own file in the same folder and are loaded whether or not
            // settings.bin had data.
            _marksSettingsPath = Path.Combine(dataDir, "marks_settings.bin");
            MarksManager.Self.Load(_marksSettingsPath);
        }

        public void SaveSettings() {
            // _settingsDir is set only by LoadSettings, so calling this first passes null and
            // throws.
            Directory.CreateDirectory(_settingsDir);
            cssys.ByteBuffer buffer = new cssys.ByteBuffer(1024 * 8);
            buffer.PutInt(Left);
            buffer.PutInt(Top);
            buffer.PutInt(Height);
            buffer.PutBool(ShowHorizontalCursorLine);
            buffer.PutBool(ShowVerticalCursorLine);
            buffer.PutInt(SearchHistoryMaxCount);
            buffer.PutInt(OnMemorySizeThresholdNo);
            buffer.PutBool(ShowOutputWhenErrorsOccurred);
            int count = ToolBarStates.Count;
            // The count, band and index are each cast to one byte, so values above 255 wrap; for
            // example, 300 is stored as 44.
            buffer.PutByte((byte)count);
            foreach (var item in ToolBarStates) {
                buffer.PutByte((byte)item.band);
                buffer.PutByte((byte)item.bandIndex);
            }
            // Only the first count entries are written, in collection order. With a maximum of 10
            // and 15 entries, entries 0 to 9 are saved.
            count = Math.Min(SearchHistoryMaxCount, SearchHistory.Count);
            buffer.PutInt(count);
            foreach (var item in SearchHistory) {
                if (count <= 0) {
                    break;
                }
                buffer.PutString(item);
                count--;
            }
            buffer.PutBool(DebugMode);
            buffer.PutString(TextEditorPath);
            buffer.PutString(TextEditorCommandLineOption);
            buffer.PutBool(BackupWhenSaving);
            cssys.SFiles.WriteBinaryFile(_settingsPath, buffer.ToArray(), 0, -1);
            MarksManager.Self.Save(_marksSettingsPath);
        }

        internal void OpenTextEditor(MainWindow.ScriptOutputLine item) {
            // Lines without a file path are ignored. The file opened is the scripts folder joined
            // with item.Name.
            if (item.FilePath != null) {
                string fullPath = Path.Combine(_scriptsDir, item.Name);
                string option = TextEditorCommandLineOption.Replace("$", item.LineNumber.ToString());
                var psInfo = new ProcessStartInfo();
                psInfo.FileName = TextEditorPath;
                psInfo.Arguments = option + " \"" + fullPath + "\"";

                psInfo.CreateNoWindow = true;  //ウィンドウを表示しないようにする

                // 起動
                psInfo.UseShellExecute = false; //シェル機能を使用しない
                try {
                    // Disposing only releases the process handle; the editor keeps running. Any
                    // start failure, such as an empty path, shows an error dialog.
                    Process.Start(psInfo)?.Dispose();
                } catch {
                    var dlg = SSys.SMessageBox.Error(MainWindow.GetStr(
                        "Unable to open by the text editor, check the settings of the text editor.",
                        "テキストエディタを開けません、テキストエディタの設定を確認してください。"), null);
                    ((SSys.SDialog)dlg).ShowDialog();
                }
            }
        }

        /// <summary>
        /// One toolbar's position, given as its band and its index within that band.
        /// </summary>
        public class ToolBarState
        {
            public int band;
            public int bandIndex;

            public ToolBarState(int band, int bandIndex) {
                this.band = band;
                this.bandIndex = bandIndex;
            }
        }
    }
}
