/*
 * Runs the main window of a multi-tab binary editor: a single SBinaryEdit control (_edit) shows
 * whichever DocumentContent is selected in _tab. Three structures must stay in step: _documents
 * (in tab order), _documentsHash (slashed path to tab index) and _tab.Items. Window_Loaded wires
 * the editor to its side displays, restores settings and toolbar layout, and starts two timers. A
 * named mutex and a named pipe let a second launch hand its file path to the running instance and
 * then exit. Cursor moves and edits set countdown fields that the 150 ms timer uses to refresh the
 * value panel and the structure view. The value boxes decode the bytes at the cursor and write
 * edited values back, reversing byte order when big endian is on.
 */
using cssys;
using CsCalcNoDateLib;
using scbscript;
using SSys;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using ContextMenu = System.Windows.Controls.ContextMenu;
using Image = System.Windows.Controls.Image;
using Label = System.Windows.Controls.Label;
using ProgressBar = System.Windows.Controls.ProgressBar;
using TextBox = System.Windows.Controls.TextBox;
using Thread = System.Threading.Thread;

namespace SxBinary
{
    public partial class MainWindow : SWindow
    {
        /// <summary>
        /// Subfolder name handed to StringUtil.GetTemporaryDir by TemporaryFolder; that whole
        /// folder is deleted recursively when the window closes.
        /// </summary>
        private const string TemporaryDirectoryName = "SxBinary";
        public const string URL = "https://www.binary-tools.example/";
        public const string BUY_URL = "ms-windows-store://pdp/?productid=STORE_PRODUCT_ID";

        // -------------------------------------------------
        //   プロパティ
        public static string TemporaryFolder
        {
            // Every read calls Directory.CreateDirectory, which does nothing for an existing
            // folder, so callers can write into the returned path at once and the Delete in
            // SWindow_Closing always finds a folder to remove.
            get
            {
                string path = StringUtil.GetTemporaryDir(TemporaryDirectoryName);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string AppDataFolder =>
            WpfSPath.FromCurrentApplicationDataDirectoryBase().FullPath;

        /// <summary>
        /// Assigned first in the constructor; GetStr, Settings and RegionCode all dereference it,
        /// so they throw a NullReferenceException if used before a MainWindow is constructed.
        /// </summary>
        public static MainWindow Self { get; private set; }

        /// <summary>
        /// Stays null until Window_Loaded creates _settings, so static callers must not read it
        /// during construction.
        /// </summary>
        internal static Settings Settings => Self._settings;

        internal static string RegionCode => Self._regionCode;

        /// <summary>
        /// Localized labels bound through DataContext = this; GetStr returns the English text only
        /// when the region code is exactly "en" and the Japanese text for every other region.
        /// </summary>
        public string BigEndianL => GetStr("Big Endian", "ビッグエンディアン");
        public string SignedL => GetStr("Signed", "符号あり");
        public string UnsignedL => GetStr("Unsigned", "符号なし");
        public string HexL => GetStr("Hexadecimal", "16進数");
        public string StringL => GetStr("String", "文字列");

        /// <summary>
        /// Tooltip texts; of the shortcuts named in them, Ctrl+N, Ctrl+O, Ctrl+S and Ctrl+Shift+S
        /// are the ones routed to ToolbarBtn_Click by OnKey.
        /// </summary>
        public string NewTip => GetStr("Open the new binary file.(Ctrl+N)",
            "新規バイナリファイルを開く(Ctrl+N)");
        public string LoadTip => GetStr("Open the binary file.(Ctrl+O)",
            "バイナリファイルを開く(Ctrl+O)");
        public string SaveTip => GetStr("Save the binary file.(Ctrl+S)",
            "バイナリファイルを保存(Ctrl+S)");
        public string SaveAsTip => GetStr(
            "Save a binary file with a different name.(Ctrl+Shift+S)",
            "バイナリファイルを名前を変えて保存(Ctrl+Shift+S)");
        public string CloseFileTip => GetStr(
            "Close the current file.",
            "カレントのファイルを閉じる");
        public string CopyTip => GetStr(
            "Copy binary data and text when selected,\ncopy the address to text when not selected.(Ctrl+C)",
            "選択時はバイナリデータとテキストをコピー\n非選択時はアドレスをテキストにコピー(Ctrl+C)");
        public string CutTip => GetStr(
            "Cut binary data and text when selected,\ncopy the address to text when not selected.(Ctrl+X)",
            "選択時はバイナリデータとテキストをカット\n非選択時はアドレスをテキストにコピー(Ctrl+X)");
        public string PasteTip => GetStr("Paste binary data.(Ctrl+P)",
            "バイナリデータを貼り付け(Ctrl+P)");
        public string UndoTip => GetStr("Undo.(Ctrl+Z)", "戻す(Ctrl+Z)");
        public string RedoTip => GetStr("Redo.(Ctrl+Shift+Z)", "進める(Ctrl+Shift+Z)");
        public string SearchNextTip =>
            GetStr("Search next data.(F3)", "次のデータを検索する(F3)");
        public string SearchPrevTip => GetStr("Search previous data.(Shift+F3)",
            "前のデータを検索する(Shift+F3)");
        public string MarkTip => GetStr(
            "Toggle the mark on and off,\nand you can also do it with a left double-click of the mouse.(Ctrl+F2)",
            "マークをオン・オフする\nマウスの左ダブルクリックでもできます(Ctrl+F2)");
        public string MarkNextTip => GetStr("Jump to next mark.(F2)(Ctrl+Down)",
            "次のマークにジャンプする(F2)(Ctrl+Down)");
        public string MarkPrevTip => GetStr(
            "Jump to previous mark.(Shift+F2)(Ctrl+Up)",
            "前のマークにジャンプする(Shift+F2)(Ctrl+Up)");
        public string ClearMarksTip => GetStr(
            "Clear all marks.",
            "全てのマークをクリアする");
        public string JumpTip => GetStr(
            "Jump to the specified address.(F5)(Ctrl+J)",
            "指定アドレスにジャンプする(F5)(Ctrl+J)");
        public string Jump2Tip => GetStr(
            "Jump with a relative value from the cursor's address.(F6)",
            "カーソルのアドレスからの相対値でジャンプする(F6)");
        public string OffsetJumpTip => GetStr(
            "Perform a relative jump to the offset address of the cursor's data.\nJump with the corresponding byte offset by holding down the Shift key and one of the '1, 2, 4, 8' keys.\nIf you jump without pressing the Shift key and a number key, it will be considered a 4-byte offset selection.(F7)",
            "カーソルのデータのオフセットアドレスに相対ジャンプする\nShiftキーと「1, 2, 4, 8」キーのどれかを押しながらジャンプすると\nキーに対応したバイトオフセットでジャンプします\nShiftキーと数字キーを押さないでジャンプすると4バイトオフセットが選ばれたことになります(F7)");
        public string CompareTip => GetStr(
            "Compare two binary files.",
            "2つのバイナリファイルを比較する");
        public string StructTip => GetStr(
            "Open structure view.",
            "構造体ビューを開く");
        public string SettingsTip => GetStr(
            "Open the settings view.",
            "設定を開く");
        public string OutputTip => GetStr(
            "Open the output view.",
            "出力を開く");
        public string EncodeTip => GetStr(
            "Display character  encoding.",
            "表示文字エンコード");
        public string AboutTip => GetStr(
            "About this application.",
            "このアプリケーションについて");
        public string AboutTitle => GetStr(
            "About this application.",
            "このアプリケーションについて");

        /// <summary>
        /// Dialog button captions, chosen through GetStr like the other localized properties.
        /// </summary>
        public string JumpBtn => GetStr("Jump", "ジャンプする");
        public string CloseBtn => GetStr("Close", "閉じる");
        public string CancelBtn => GetStr("Cancel", "キャンセル");

        public string CalcSpecificationBtn =>
            GetStr("Expression specification", "式仕様書");

        // -------------------------------------------------
        //   フィールド

        private string _regionCode = "en";

        /// <summary>
        /// Created in Window_Loaded rather than in the constructor; the location and size handlers
        /// check it for null because the window can move or resize before it exists.
        /// </summary>
        private Settings _settings;

        // 初期化処理が終わったかどうか
        private bool _isInitialized;

        /// <summary>
        /// Cleared by OnProgress when a long operation starts (mode 0) and set again when it ends
        /// (mode 2); while it is false the 150 ms timer callback returns before touching any
        /// countdown, so pending value, structure and adorner updates wait until the operation
        /// ends.
        /// </summary>
        private bool _baseEnabled = true;

        /// <summary>
        /// Number appended to the new-document prefix; it only increases, so names are not reused
        /// within a session even after their tabs are closed.
        /// </summary>
        private int _newFileNumber = 1;

        // ドキュメント
        private List<DocumentContent> _documents = new List<DocumentContent>();

        // ドキュメントのパスとインデックス
        private Dictionary<string, int> _documentsHash = new Dictionary<string, int>();

        // コマンドライン引数
        private string[] _commandLineArgs;

        /// <summary>
        /// Named mutex taken in Window_Loaded with a zero timeout to tell whether another instance
        /// of the application already holds it.
        /// </summary>
        private System.Threading.Mutex _mutex;
        /// <summary>
        /// True only while this process owns the mutex; Exit releases the mutex only in that case,
        /// and PipeServerThread loops only while it is true, so Exit also stops the pipe server.
        /// </summary>
        private bool _hasMutexHandle;

        // ビッグエンディアンかどうか
        private bool _isBigEndian;

        // ツールバー
        private ToolBar[] _toolbars = new ToolBar[3];

        // _tabのSelectionChangedを無視する
        private bool _ignoreTabChanged;

        // 文字列をバイナリにしたもの
        private byte[] _stringBytes;
        /// <summary>
        /// Byte length of the string currently shown in _string, set by UpdateNumbers and by Enter
        /// in _strLength; an overwrite from _string replaces exactly this many bytes from the
        /// cursor.
        /// </summary>
        private int _stringByteSize;

        // タイマー
        private Timer _timer;
        /// <summary>
        /// Checks each open document's file time every Constants.ObserveChangingFileDuration and
        /// offers a reload when the file on disk is newer.
        /// </summary>
        private Timer _fileWatchTimer;
        /// <summary>
        /// Countdown in 150 ms timer ticks before UpdateNumbers runs; Edit_CursorMoved sets it to
        /// 2, so the value panel refreshes between about 150 and 300 ms after the last cursor move,
        /// and each further move restarts the count.
        /// </summary>
        private int _timerCount;
        /// <summary>
        /// Same countdown for StructureWindow.CalcValues, set to 2 by Edit_Changed so the structure
        /// view recalculates once a burst of edits has stopped.
        /// </summary>
        private int _timerCountUpdate;

        // 検索中のアダナー表示カウント（0で非表示）
        private int _searchTimerCount;

        // 検索文字列のドロップダウンを出すかどうかのカウントダウン
        private int _searchTimerCountNoAdorner;

        // 検索文字列アダナー
        private ControlAdorner _searchAdorner;

        // 検索文字列アダナーの文字列
        private TextBlock _searchAdornerText;

        // 検索バイナリ
        private byte[] _searchBytes;

        // 比較
        private SBinaryCompareTo _compareTo;

        // 比較中のファイルパス
        private HashSet<string> _comparePaths = new HashSet<string>();

        // 構造体ビューと連動して移動中かどうか
        internal bool IsLocationChanging;

        // スクリプトシステムを初期化したかどうか
        private bool _scriptSystemInit;

        // 検索ヒストリー
        public ObservableCollection<string> SearchHistory { get; set; } =
            new ObservableCollection<string>();

        // 出力スクリプトの行
        public class ScriptOutputLine
        {
            /// <summary>
            /// Shared brushes chosen by the constructors: light grey for notices, yellow for
            /// warnings and unlocated errors, red for errors that carry a file and line.
            /// </summary>
            private static Brush _notifyBrush = SRGBA.FromObject("#EEE").Brush;
            private static Brush _warningBrush = SRGBA.FromObject("#FF0").Brush;
            private static Brush _errorBrush = SRGBA.FromObject("#F00").Brush;

            /// <summary>
            /// Fixed at construction; the constructor that is used decides the colour.
            /// </summary>
            private Brush _brush;

            public string Line { get; set; }

            /// <summary>
            /// Set only by the located-error constructor; for notices and warnings it stays null,
            /// so Name is null as well.
            /// </summary>
            public string FilePath { get; private set; }

            /// <summary>
            /// File name part of FilePath, or null when the line has no source file.
            /// </summary>
            public string Name
            {
                get
                {
                    if (FilePath == null) return null;
                    return Path.GetFileName(FilePath);
                }
            }

            /// <summary>
            /// Stays 0 for lines built without a location.
            /// </summary>
            public int LineNumber { get; private set; }

            public Brush Brush => _brush;

            /// <summary>
            /// Notice or warning line without a source location; isWarning picks yellow instead of
            /// grey.
            /// </summary>
            public ScriptOutputLine(string line, bool isWarning = false)
            {
                Line = line;
                _brush = isWarning ? _warningBrush : _notifyBrush;
            }

            /// <summary>
            /// Error line tied to a script file and line number, as parsed from the message text by
            /// Error.
            /// </summary>
            public ScriptOutputLine(string line, string path, int lineNumber)
            {
                Line = line;
                FilePath = path;
                LineNumber = lineNumber;
                _brush = _errorBrush;
            }
        }

        /// <summary>
        /// Notify, Warning and Error remove the first line before adding whenever Count exceeds
        /// Constants.OutputMaximumLines, so the list settles at that maximum plus one;
        /// CompileStructures clears it.
        /// </summary>
        public ObservableCollection<ScriptOutputLine> Output { get; private set; } =
            new ObservableCollection<ScriptOutputLine>();

        // 表示参照するアイコンのファイル名
        protected static string[] IMAGES =
            { "icon24.png", "about.png", "close.png", "tabcomp.png", "tab.png",
                "settings.png", "output.png", "struct.png", "item.png", "error.png" };

        // コマンドライン実行時にGUIが完成してからファイルを開きにいく場合のウェイト。コマンドラインに渡されたファイルを怪しんでwindowを最小化してしまう時があるある
        public static int UIWaitShortTimeInMilliSeconds = 50;
        /// <summary>
        /// Delay before the window opens a command-line file or a second instance exits; the
        /// shorter value above is used for deferred focus and select-all calls.
        /// </summary>
        public static int UIWaitTimeInMilliSeconds = 150;

        // 表示参照するアイコンディクショナリ
        //   キーはファイル名拡張子抜き
        private static Dictionary<string, ImageSource> s_images =
            new Dictionary<string, ImageSource>();

        // ---------------------------------------------------------------
        //   コンストラクタ

        public MainWindow(string[] args)
        {
            // Must come first: everything that calls GetStr, including the localized properties,
            // reads the region code through Self.
            Self = this;
            new MarksManager();
            // Decides once, for the lifetime of the window, which language GetStr returns.
            _regionCode = SCulture.GetRegionCode();

            _commandLineArgs = args;

            InitializeComponent();

            // アイコンを用意する
            foreach (var name in IMAGES)
            {
                // Key is the file name without its extension, so "close.png" is stored as "close",
                // which is the key CreateTabHeaderWithCloseButton and Window_Loaded look up.
                var key = name.GetFileNameWithoutExt();
                // Loads each image from the application's embedded resources folder through a pack
                // URI.
                var img = new BitmapImage(new Uri("pack://application:,,,/resources/" + name));
                s_images.Add(key, img);
            }

            // Bindings to the localized label and tooltip properties resolve against the window
            // itself.
            DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
            // The window icon comes from the images loaded in the constructor.
            Icon = s_images["icon24"];

            // The header, address and mark displays and the editor are linked in both directions:
            // each display is given the editor, and the editor is given each display.
            _header.Edit = _edit;

            _addressDisp.Edit = _edit;

            _markOffsetDisp.Edit = _edit;
            _markBetweenDisp.Edit = _edit;

            _edit.Header = _header;
            _edit.AddressDisp = _addressDisp;
            _edit.MarkOffsetDisp = _markOffsetDisp;
            _edit.MarkBetweenDisp = _markBetweenDisp;
            // Cursor moves update the address and mark-offset displays and set the value-panel
            // countdown; changes update the tab title and toolbar and set the structure-view
            // countdown.
            _edit.CursorMoved += Edit_CursorMoved;
            _edit.Changed += Edit_Changed;
            _edit.OnKey += OnKey;
            _edit.OnChangeMark += (ch) =>
            {
                EnableToolbarButtons();
            };
            _edit.OnProgress += OnProgress;
            // Stays read-only until a document is created or loaded; CloseTab makes it read-only
            // again when the last tab closes.
            _edit.IsReadOnly = true;
            CalcFunctionType.Edit = _edit;

            // Search_Do receives whether each search found a match and shows the result or updates
            // the history.
            _edit.OnSearch += Search_Do;
            // Adorner over the search box that shows the detected data type or a "no more matches"
            // message; it is drawn 28 units above the box and hidden by the timer.
            _searchAdorner = new ControlAdorner(_search, true, false);
            var tb = WpfResource.LoadXamlControlTemplate<Border>(
                Resource.Uri(Constants.ApplicationName, "resources/Template.xaml"),
                "search_adorner", this);
            // The first TextBlock inside the loaded "search_adorner" template is the element whose
            // Text is changed later.
            _searchAdornerText = (TextBlock)VisualTreeUtil.FindFirstChild(tb, typeof(TextBlock));
            _searchAdorner.Content = tb;
            _searchAdorner.LeftOffset = 0;
            _searchAdorner.TopOffset -= 28;

            // One tooltip instance with a 50 ms show delay is attached to every numeric value box.
            var tp = new ToolTip();
            tp.Content = GetStr(
                "Enter an expression, press the 'Enter' key to overwrite the value,\nand use 'Shift+Enter' to insert the value.\nThe specifications for expressions are detailed in the 'Expression Specification Document,' please refer to it for more information.",
                "式を入力して「Enter」キーで値を上書きします、\n「Shift+Enter」キーで値を挿入します\n式の仕様は「式の仕様書」を参照してください");
            ToolTipService.SetInitialShowDelay(_byte, 50);
            ToolTipService.SetToolTip(_byte, tp);
            ToolTipService.SetInitialShowDelay(_sbyte, 50);
            ToolTipService.SetToolTip(_sbyte, tp);
            ToolTipService.SetInitialShowDelay(_short, 50);
            ToolTipService.SetToolTip(_short, tp);
            ToolTipService.SetInitialShowDelay(_ushort, 50);
            ToolTipService.SetToolTip(_ushort, tp);
            ToolTipService.SetInitialShowDelay(_xshort, 50);
            ToolTipService.SetToolTip(_xshort, tp);
            ToolTipService.SetInitialShowDelay(_int, 50);
            ToolTipService.SetToolTip(_int, tp);
            ToolTipService.SetInitialShowDelay(_uint, 50);
            ToolTipService.SetToolTip(_uint, tp);
            ToolTipService.SetInitialShowDelay(_xint, 50);
            ToolTipService.SetToolTip(_xint, tp);
            ToolTipService.SetInitialShowDelay(_long, 50);
            ToolTipService.SetToolTip(_long, tp);
            ToolTipService.SetInitialShowDelay(_ulong, 50);
            ToolTipService.SetToolTip(_ulong, tp);
            ToolTipService.SetInitialShowDelay(_xlong, 50);
            ToolTipService.SetToolTip(_xlong, tp);
            ToolTipService.SetInitialShowDelay(_float, 50);
            ToolTipService.SetToolTip(_float, tp);
            ToolTipService.SetInitialShowDelay(_double, 50);
            ToolTipService.SetToolTip(_double, tp);
            ToolTipService.SetInitialShowDelay(_bits, 50);
            ToolTipService.SetToolTip(_bits, tp);
            tp = new ToolTip();
            tp.Content = GetStr(
                "Enter an expression and specify the length of the string by pressing the 'Enter' key.",
                "式を入力して「Enter」キーで文字列の長さを指定します");
            ToolTipService.SetInitialShowDelay(_strLength, 50);
            ToolTipService.SetToolTip(_strLength, tp);

            tp = new ToolTip();
            tp.Content = GetStr(
                "Entering a string and pressing the 'Enter' key will overwrite the string data,\nwhile using the 'Shift+Enter' key combination will insert the string.",
                "文字列を入力して「Enter」キーを押すと文字列データを上書きします、\n「Shift+Enter」キーで文字列を挿入します");
            ToolTipService.SetInitialShowDelay(_string, 50);
            ToolTipService.SetToolTip(_string, tp);

            tp = new ToolTip();
            // Search help text is read as UTF-8 from an English or Japanese resource file and
            // shown in a fixed-width Japanese font; SetShowOnDisabled lets it appear while the box
            // is disabled because no document is open.
            var tips = Resource.ReadTextResource(
                GetStr("resources/searchTipEn.txt", "resources/searchTip.txt"), "UTF-8", GetType());
            tp.Content = tips;
            tp.FontFamily = new FontFamily("ＭＳ ゴシック");
            ToolTipService.SetInitialShowDelay(_search, 50);
            ToolTipService.SetToolTip(_search, tp);
            ToolTipService.SetShowOnDisabled(_search, true);

            // Registers the expression functions and the validation and Enter handlers of the
            // value boxes before any document can be shown.
            SetNumberEvents();

            // 設定
            _settings = new Settings();
            _settings.SearchHistory = SearchHistory;
            _settings.LoadSettings();
            // Only position and height are restored; SWindow_SizeChanged forces the width to
            // Constants.WindowWidth.
            Top = _settings.Top;
            Left = _settings.Left;
            Height = _settings.Height;

            _toolbars[0] = _tool0;
            _toolbars[1] = _tool1;
            _toolbars[2] = _tool2;
            // Any toolbar without a saved state gets one from its current band and index, so
            // SWindow_Closing can later index ToolBarStates for all three toolbars.
            for (int i = 0; i < _toolbars.Length; i++)
            {
                Settings.ToolBarState state;
                ToolBar toolBar = _toolbars[i];
                if (i >= _settings.ToolBarStates.Count)
                {
                    state = new Settings.ToolBarState(toolBar.Band, toolBar.BandIndex);
                    _settings.ToolBarStates.Add(state);
                }
                else
                {
                    state = _settings.ToolBarStates[i];
                }

                toolBar.Band = state.band;
                toolBar.BandIndex = state.bandIndex;
            }

            // Applies the cursor-line options and trims the history loaded above to the configured
            // maximum.
            SetupSettings();

            // タイマー
            _timer = new Timer(
                (obj) =>
                {
                    // Runs on a thread-pool thread; it only changes the countdown fields here and
                    // sends all UI work to the UI thread through STask.RunOnUIThread.
                    if (!_baseEnabled) return;

                    // Each countdown runs its action once, when it steps from 1 to 0; a value of 0
                    // means nothing is pending.
                    if (_timerCount > 0)
                    {
                        _timerCount--;
                        if (_timerCount == 0)
                        {
                            STask.RunOnUIThread(() => { UpdateNumbers(); });
                        }
                    }

                    if (_timerCountUpdate > 0)
                    {
                        _timerCountUpdate--;
                        if (_timerCountUpdate == 0)
                        {
                            STask.RunOnUIThread(() =>
                            {
                                _structureWindow?.CalcValues();
                            });
                        }
                    }

                    // Search_TextChanged and Search_Do set this to 13, so the adorner stays
                    // visible for about 13 × 150 ms, just under 2 seconds.
                    if (_searchTimerCount > 0)
                    {
                        _searchTimerCount--;
                        if (_searchTimerCount == 0)
                        {
                            STask.RunOnUIThread(() => { _searchAdorner.Hide(); });
                        }
                    }

                    // Only counts down; Search_TextChanged shows the adorner only when this is 0,
                    // so setting it to 2 hides the adorner for the next 150 to 300 ms.
                    if (_searchTimerCountNoAdorner > 0)
                        _searchTimerCountNoAdorner--;
                }, null, 150, 150
            );

            _fileWatchTimer = new Timer(
                (obj) =>
                {
                    STask.RunOnUIThread(() =>
                    {
                        // Compares each document's file time with DocumentContent.LastModified;
                        // for a path with no file FileInfo reports a fixed earliest time instead
                        // of throwing, so unsaved new documents never count as changed.
                        foreach (DocumentContent doc in _documents)
                        {
                            DateTime t = new FileInfo(doc.Path).LastWriteTime;
                            if (doc.LastModified < t)
                            {
                                // The timer is paused while the question is shown so further ticks
                                // do not open more dialogs; the time is updated whatever the
                                // answer, so declining is not asked again until the file changes
                                // once more.
                                _fileWatchTimer.Change(-1, -1);
                                if (SMessageBox.YesNo(GetStr(
                                        "The binary file '" + doc.Path +
                                        "' has been updated externally. Do you want to reload it?",
                                        "バイナリファイル'" + doc.Path + "'が外部で更新されました、再読み込みしますか？"))
                                    .ShowDialog() == true)
                                {
                                    ReloadDocument(doc);
                                }

                                doc.UpdateLastModified();
                                _fileWatchTimer.Change(Constants.ObserveChangingFileDuration, Constants.ObserveChangingFileDuration);
                            }
                        }
                    });
                }, null, Constants.ObserveChangingFileDuration, Constants.ObserveChangingFileDuration
            );

            EnableToolbarButtons();

            // A zero-timeout WaitOne returns at once and is true only if this process took
            // ownership.
            _mutex = new System.Threading.Mutex(false, "IXLETO_SxBinary");
            _hasMutexHandle = false;
            try
            {
                _hasMutexHandle = _mutex.WaitOne(0, false);
            }
            catch (AbandonedMutexException)
            {
                // AbandonedMutexException means the previous owner ended without releasing the
                // mutex; ownership still passes to this thread, so it counts as acquired.
                _hasMutexHandle = true;
            }

            // Another instance already holds the mutex: a single argument is forwarded over the
            // pipe, and the window then exits without starting a pipe server or setting
            // _isInitialized.
            if (!_hasMutexHandle)
            {
                // すでに起動しているばあい
                if (_commandLineArgs.Length == 1)
                {
                    // パイプで開くよう伝え、終了する
                    using (var pipeClient = new NamedPipeClientStream(Constants.ApplicationPipeName))
                    {
                        try
                        {
                            // Waits at most 500 ms for the running instance's server; a timeout or
                            // any other failure is ignored and this instance still exits.
                            pipeClient.Connect(500);

                            using (var sr = new StreamWriter(pipeClient))
                            {
                                // Sends the full path because the running instance may have a
                                // different working directory; disposing the writer flushes the
                                // line and closes the pipe.
                                sr.WriteLine(Path.GetFullPath(_commandLineArgs[0]));
                            }
                        }
                        catch (TimeoutException)
                        {
                            // timeout
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // Exit is posted back to the UI thread after the wait instead of being called from
                // inside the Loaded handler.
                new Thread(() =>
                {
                    Thread.Sleep(UIWaitTimeInMilliSeconds);
                    STask.RunOnUIThread(() => { Exit(); });
                }).Start();

                return;
            }

            // A new Thread is a foreground thread by default; its loop ends once Exit clears
            // _hasMutexHandle.
            new Thread(PipeServerThread).Start();

            // From here on the location and size handlers copy geometry into the settings, so the
            // restores done earlier in this method do not write back.
            _isInitialized = true;

            // Exactly one command-line argument is opened, after the UI wait; with none or
            // several, nothing is loaded.
            if (_commandLineArgs.Length == 1)
            {
                new Thread(() =>
                {
                    Thread.Sleep(UIWaitTimeInMilliSeconds);
                    STask.RunOnUIThread(() => { LoadDocument(_commandLineArgs[0]); });
                }).Start();
            }
        }

        // アイコンイメージのリソース
        public static Dictionary<string, ImageSource> Images => s_images;

        /// <summary>
        /// 現在のドキュメント
        /// </summary>
        public DocumentContent CurrentDocument
        {
            // Tab index and _documents index are the same by invariant, so the selected tab maps
            // directly to its document; with no selection this returns null.
            get
            {
                int documentIndex = _tab.SelectedIndex;
                if (documentIndex < 0) return null;
                return _documents[documentIndex];
            }
        }

        // SBinaryEdit
        public SBinaryEdit Editor => _edit;

        /// <summary>
        /// ウィンドウのドラッグ表示
        /// </summary>
        private void SWindow_DragOver(object sender, DragEventArgs e)
        {
            // Only a drag of exactly one non-directory entry shows the copy effect;
            // File.GetAttributes throws for a path that does not exist.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (fileNames.Length == 1 &&
                    !File.GetAttributes(fileNames[0]).HasFlag(FileAttributes.Directory))
                {
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Opens the first dropped path; LoadDocument only selects the tab if that file is already
        /// open.
        /// </summary>
        private void SWindow_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);
                LoadDocument(fileNames[0]);
            }
        }

        private void SWindow_Activated(object sender, EventArgs e)
        {
            // Keyboard focus returns to the editor whenever the window is activated.
            _edit.Focus();
        }

        // -----------------------------------------------------
        //   ウィンドウイベント

        private void SWindow_Closing(object sender, CancelEventArgs e)
        {
            // 保存もろもろを行う
            if (_documents.Count > 0)
            {
                // Always closes index 0, because each successful close moves the remaining tabs
                // down. A cancelled close leaves that document at index 0 and ends the loop. Any
                // document still open afterwards cancels the window close.
                int count = _documents.Count;
                // Example with three documents: i = 0, 1 and 2 each close index 0; if the second
                // prompt is cancelled, Count stays 2, which is not 3 − 2 = 1, so the loop ends
                // with that document left open.
                for (int i = 0; i < count && _documents.Count == count - i; i++)
                {
                    // 終了
                    Tab_CloseTab(0);
                }

                if (_documents.Count > 0)
                {
                    // An unsaved document whose close was cancelled keeps the window open.
                    e.Cancel = true;
                    return;
                }
            }

            // Cleanup runs only after every tab has closed; reading TemporaryFolder creates the
            // folder if it is missing, so the recursive Delete always has a target.
            _edit.Dispose();
            // テンポラリディレクトリを削除
            Directory.Delete(TemporaryFolder, true);

            // Copies the final toolbar layout back into the states that Window_Loaded made sure
            // exist for all three toolbars.
            for (int i = 0; i < _toolbars.Length; i++)
            {
                var state = _settings.ToolBarStates[i];
                var toolBar = _toolbars[i];
                state.band = toolBar.Band;
                state.bandIndex = toolBar.BandIndex;
            }

            _settings.SaveSettings();

            // Releases the mutex, which stops the pipe server loop, and shuts the application
            // down.
            Exit();
        }

        /// <summary>
        /// ウィンドウの移動時の処理
        /// </summary>
        internal void SWindow_LocationChanged(object sender, EventArgs e)
        {
            // Keeps the window at non-negative coordinates; these assignments raise
            // LocationChanged again with the clamped values.
            if (Left < 0) Left = 0;
            if (Top < 0) Top = 0;

            // The structure window follows this one with the same Top and a Left of Left + Width −
            // 2, overlapping by 2 units; IsLocationChanging set on each side keeps the two windows
            // from moving each other back and forth.
            if (!IsLocationChanging && _structureWindow is not null)
            {
                _structureWindow.IsLocationChanging = true;
                _structureWindow.Top = Top;
                _structureWindow.Left = Left + Width - 2;
                _structureWindow.IsLocationChanging = false;
            }

            // Position is written to the settings only after initialization, so the settings are
            // saved on close with the last real position.
            if (_isInitialized && _settings != null)
            {
                _settings.Left = (int)Left;
                _settings.Top = (int)Top;
            }
        }

        /// <summary>
        /// ウィンドウのサイズ変更時の処理
        /// </summary>
        private void SWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The width is pinned to Constants.WindowWidth on every resize, so only the height can
            // change; the docked structure window takes the same height.
            Width = Constants.WindowWidth;
            if (!IsLocationChanging && _structureWindow is not null)
                _structureWindow.Height = Height;

            if (_isInitialized && _settings != null)
            {
                _settings.Height = (int)Height;
            }
        }

        /// <summary>
        /// キーダウンイベント
        /// </summary>
        private void OnKey(object sender, KeyEventArgs e)
        {
            // Handles only Ctrl+N, Ctrl+O, Ctrl+S and Ctrl+Shift+S by calling the toolbar handler
            // with null event arguments; other keys are left unhandled for the editor.
            switch (e.Key)
            {
                case Key.N:
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        ToolbarBtn_Click(_newbtn, null);
                        e.Handled = true;
                    }

                    break;
                case Key.O:
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        ToolbarBtn_Click(_loadbtn, null);
                        e.Handled = true;
                    }

                    break;
                case Key.S:
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                        {
                            ToolbarBtn_Click(_saveasbtn, null);
                        }
                        else
                        {
                            ToolbarBtn_Click(_savebtn, null);
                        }

                        e.Handled = true;
                    }

                    break;
            }
        }

        /// <summary>
        /// ビッグエンディアンチェックボタン
        /// </summary>
        private void BigEndian_Click(object sender, RoutedEventArgs e)
        {
            // The same flag is read by UpdateNumbers and Number_KeyDown to reverse byte order, and
            // the editor gets its own copy.
            _isBigEndian = _bigEndian.IsChecked.Value;
            _edit.BigEndian = _isBigEndian;
            _edit.NotifyMoveCursor();
        }

        /// <summary>
        /// 文字列エンコードコンボボックス
        /// </summary>
        private void CharEncoding_Selected(object sender, RoutedEventArgs e)
        {
            // Returns early while the editor field is still null.
            if (_edit == null) return;

            // The combo box items must be in the same order as SBinaryEdit.Encodings, since the
            // selected index is cast directly to the enum.
            _edit.CharEncoding = (SBinaryEdit.Encodings)_encode.SelectedIndex;
            e.Handled = true;
        }

        /// <summary>
        /// 検索コンボボックス
        /// </summary>
        private void Search_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marked handled so the routed SelectionChanged does not bubble on to ancestor
            // handlers.
            e.Handled = true;
        }

        // ---------------------------------------------------------------
        //   カレントのバイナリエディターの位置変更のイベント

        /// <summary>
        /// 位置変更
        /// </summary>
        private void Edit_CursorMoved(object sender, Selection selection)
        {
            // Address display follows the cursor position.
            _addressDisp.Address = selection.pos;

            int markLevel;
            // A negative result means there is no previous mark, so the offset display is hidden;
            // otherwise it shows the distance and that mark's level.
            long d = _edit.GetPreviousMarkOffset(out markLevel);
            if (d < 0)
            {
                _markOffsetDisp.Visibility = Visibility.Collapsed;
            }
            else
            {
                _markOffsetDisp.Visibility = Visibility.Visible;
                _markOffsetDisp.MarkOffset = markLevel;
                _markOffsetDisp.Address = d;
            }

            // Arms the 150 ms timer to refresh the value panel after two ticks.
            _timerCount = 2;
        }

        // 変更
        private void Edit_Changed(object obj)
        {
            // Returns early when no tab is selected, since there is no document to update.
            int index = _tab.SelectedIndex;
            if (index < 0) return;

            DocumentContent document = _documents[_tab.SelectedIndex];
            TabItem item = (TabItem)_tab.SelectedItem;

            // The tab header is rebuilt only when the unsaved flag flips, appending " *" when
            // updated and keeping the compare icon when the document is in the compared pair.
            if (document.IsUpdated != _edit.IsUpdated)
            {
                document.IsUpdated = _edit.IsUpdated;
                _tab.Items[index] = CreateTabHeaderWithCloseButton(
                    Path.GetFileName(document.Path) + (_edit.IsUpdated ? " *" : string.Empty),
                    _comparePaths.Contains(document.Path));
                // Reselecting the rebuilt tab would otherwise make Tab_SelectionChanged rebind the
                // editor to the document it already shows; the flag makes it skip that event.
                _ignoreTabChanged = true;
                _tab.SelectedIndex = index;
            }

            EnableToolbarButtons();

            // Arms the structure view recalculation two timer ticks after the last change.
            _timerCountUpdate = 2;
        }

        /// <summary>
        /// タブ変更
        /// </summary>
        private void Tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // One-shot skip set by Edit_Changed and ReloadDocument when they reselect a tab they
            // have just rebuilt.
            if (_ignoreTabChanged)
            {
                _ignoreTabChanged = false;
                return;
            }

            int index = _tab.SelectedIndex;
            // With no selection only the toolbar state is updated; the editor keeps whatever it
            // last showed.
            if (index < 0)
            {
                EnableToolbarButtons();
                return;
            }

            var document = _documents[index];

            // Binding a document to the shared editor: it gets the current search pattern, the
            // compare partner only if this document is in the compared pair, and its own
            // endianness and encoding from document.Marks.
            _edit.Document = document;
            _edit.SetSearch(_searchBytes);
            if (_comparePaths.Contains(document.Path))
            {
                _edit.SetWindowCompareTo(_compareTo, document.Path);
            }
            else
            {
                _edit.SetWindowCompareTo(null, null);
            }

            _isBigEndian = document.Marks.BigEndian;
            _bigEndian.IsChecked = _isBigEndian;
            _encode.SelectedIndex = (int)document.Marks.CharEncoding;

            EnableToolbarButtons();

            // TextBoxが表示されない場合があるため
            new Thread(() =>
            {
                Thread.Sleep(UIWaitShortTimeInMilliSeconds);
                STask.RunOnUIThread(() => { _edit.Focus(); });
            }).Start();
        }

        // 現在のタブを保存確認せずに閉じます
        public void CloseCurrentTabForced()
        {
            // Closes the selected tab without asking about unsaved changes.
            int index = _tab.SelectedIndex;
            if (index < 0) return;

            CloseTab(index);
        }

        /// <summary>
        /// タブを閉じる、更新されていれば保存を確認する
        /// </summary>
        private void Tab_CloseTab(int index)
        {
            // A negative index, as from an empty selection, is ignored.
            if (index < 0) return;

            DocumentContent document = _documents[index];
            // For an unsaved document the tab is selected first, because the save path works on
            // the selected tab; Cancel keeps the tab, Yes saves and keeps the tab if it is still
            // unsaved afterwards, and any other answer closes it without saving.
            if (document.IsUpdated)
            {
                _tab.SelectedIndex = index;
                var dialog = new SaveConfirmDialog(document.Path);
                bool? result = dialog.ShowDialog();
                if (dialog.IsCancel) return;

                if (result == true)
                {
                    // 保存ボタンと同じく保存する（新規ファイルは名前を付けて保存）、保存されなければタブを残す
                    ToolbarBtn_Click(_savebtn, null);
                    if (document.IsUpdated) return;
                }
            }

            CloseTab(index);
        }

        /// <summary>
        /// タブを閉じる
        /// </summary>
        private void CloseTab(int index)
        {
            // Closing one side of a compared pair ends comparison: after removing this path the
            // set holds only the partner, which the loop picks up, and the partner's header loses
            // its compare icon and becomes selected.
            DocumentContent document = _documents[index];
            if (_comparePaths.Contains(document.Path))
            {
                // 比較相手のタブの見た目を戻す
                _comparePaths.Remove(document.Path);
                string otherPath = null;
                foreach (var path in _comparePaths)
                {
                    otherPath = path;
                }

                _comparePaths.Clear();
                _compareTo = null;
                int otherIndex = _documentsHash[otherPath];
                DocumentContent other = _documents[otherIndex];
                _tab.Items[otherIndex] = CreateTabHeaderWithCloseButton(
                    Path.GetFileName(other.Path) + (other.IsUpdated ? " *" : string.Empty), false);
                _tab.SelectedIndex = otherIndex;
            }

            // The three parallel structures shrink together, and hash entries above the removed
            // index move down by one; for example closing index 1 of a:0, b:1, c:2 leaves a:0 and
            // c:1.
            _documents.RemoveAt(index);
            _documentsHash.Remove(document.Path);
            _tab.Items.RemoveAt(index);

            // 後ろのドキュメントのインデックスを詰める
            foreach (var o in _documents)
            {
                int i = _documentsHash[o.Path];
                if (i > index)
                {
                    _documentsHash[o.Path] = i - 1;
                }
            }

            // After the last tab closes the editor is reset to an empty document and made
            // read-only.
            if (_documents.Count == 0)
            {
                _edit.New(string.Empty);
                _edit.IsReadOnly = true;
            }

            // The toolbar is refreshed and focus returned to the editor after any close.
            EnableToolbarButtons();
            _edit.Focus();
        }

        /// <summary>
        /// ツールバーボタン
        /// </summary>
        private void ToolbarBtn_Click(object sender, RoutedEventArgs e)
        {
            if (sender == _newbtn)
            {
                // New documents are named from the prefix and the counter plus ".bin" with no
                // directory; the save branch recognises that prefix and sends such documents to
                // Save As instead.
                _edit.New($"{Constants.NewDocumentPrefix}{_newFileNumber++}.bin");
                _edit.IsReadOnly = false;
                _edit.NotifyMoveCursor();
                DocumentContent document = _edit.Document;
                // The index is taken before Add, so it equals the new tab's index in _tab.Items.
                int id = _documents.Count;
                _documents.Add(document);
                _documentsHash.Add(document.Path, id);
                _tab.Items.Add(CreateTabHeaderWithCloseButton(document.Path, false));
                _tab.SelectedIndex = id;
                _edit.NotifyChanged(false);
            }
            else if (sender == _loadbtn)
            {
                var dialog = new Microsoft.Win32.OpenFileDialog();
                dialog.Title = GetStr("Open the binary file", "バイナリファイルを開く");
                dialog.Filter = GetStr("Binary fils (*.*)|*.*", "バイナリファイル (*.*)|*.*");
                dialog.Multiselect = false;
                // LoadDocument selects the existing tab instead of loading again when the file is
                // already open.
                if (dialog.ShowDialog() == true)
                {
                    LoadDocument(dialog.FileName);
                }
            }
            else if (sender == _savebtn)
            {
                // Saving does nothing for an unmodified editor; Tab_CloseTab only calls this for
                // updated documents.
                if (!_edit.IsUpdated) return;

                int index = _tab.SelectedIndex;
                if (index < 0) return;

                DocumentContent document = _documents[index];
                // Any file name starting with the new-document prefix, including a loaded file
                // with such a name, goes through Save As.
                if (Path.GetFileNameWithoutExtension(document.Path).StartsWith(Constants.NewDocumentPrefix))
                {
                    // 新規ファイルは名前を付けて保存
                    ToolbarBtn_Click(_saveasbtn, e);
                    return;
                }

                // The backup overwrites any existing ".bak" file; if the copy fails an error is
                // shown but the save itself still proceeds.
                if (_settings.BackupWhenSaving)
                {
                    string backupPath = document.Path + ".bak";
                    try
                    {
                        File.Copy(document.Path, backupPath, true);
                    }
                    catch (Exception)
                    {
                        SMessageBox.Error(GetStr(
                            "Failed to save the file '" + document.Path + "'",
                            "ファイル'" + document.Path + "'の保存に失敗しました。")).ShowDialog();
                    }
                }

                // A failed save keeps the document unsaved and its LastModified unchanged, and
                // shows an error.
                if (!_edit.Save(document.Path))
                {
                    SMessageBox.Error(GetStr(
                        "Failed to save the file '" + document.Path + "'",
                        "ファイル'" + document.Path + "'の保存に失敗しました。")).ShowDialog();
                    return;
                }

                // Refreshing the timestamp keeps the file-watch timer from treating this program's
                // own save as an outside change.
                document.UpdateLastModified();
            }
            else if (sender == _saveasbtn)
            {
                if (!_edit.IsUpdated) return;

                int index = _tab.SelectedIndex;
                if (index < 0) return;

                DocumentContent document = _documents[index];
                var dialog = new Microsoft.Win32.SaveFileDialog();
                dialog.Title = GetStr("Save the binary file under a different name",
                    "バイナリファイルを別名で保存する");
                dialog.Filter = GetStr("Binary fils (*.*)|*.*", "バイナリファイル (*.*)|*.*");
                dialog.InitialDirectory = Path.GetDirectoryName(document.Path);
                dialog.FileName = Path.GetFileName(document.Path);
                if (dialog.ShowDialog() == true)
                {
                    // The chosen path is converted with ToSlash so it matches the keys
                    // LoadDocument stores; saving onto a file open in another tab is refused.
                    string newPath = dialog.FileName.ToSlash();
                    if (_documentsHash.ContainsKey(newPath))
                    {
                        SMessageBox.Error(GetStr(
                            "The binary file \"" + newPath + "\" is already open, so it cannot be saved.",
                            "バイナリファイル\"" + newPath + "\"は既に開かれているため保存できません。")).ShowDialog();
                        return;
                    }

                    // After a successful save every path-keyed record is moved to the new path:
                    // the index map, the document, the compared set and the compare windows.
                    string oldPath = document.Path;
                    if (!_edit.Save(newPath))
                    {
                        SMessageBox.Error(GetStr(
                            "Failed to save the file '" + newPath + "'",
                            "ファイル'" + newPath + "'の保存に失敗しました。")).ShowDialog();
                        return;
                    }

                    _documentsHash.Remove(oldPath);
                    _documentsHash.Add(newPath, index);
                    document.Path = newPath;
                    document.UpdateLastModified();

                    // 比較中ならパスを付け替える
                    bool compare = false;
                    if (_comparePaths.Contains(oldPath))
                    {
                        _comparePaths.Remove(oldPath);
                        _comparePaths.Add(newPath);
                        SBinaryWindow window = _compareTo.Windows[oldPath];
                        _compareTo.Windows.Remove(oldPath);
                        _compareTo.Windows.Add(newPath, window);
                        compare = true;
                    }

                    // The header is rebuilt with the new file name, keeping the compare icon when
                    // the document is in the compared pair.
                    _tab.Items[index] = CreateTabHeaderWithCloseButton(
                        Path.GetFileName(document.Path) + (_edit.IsUpdated ? " *" : string.Empty), compare);
                    _tab.SelectedIndex = index;
                }
            }
            else if (sender == _closefilebtn)
            {
                // Closing from the toolbar asks about unsaved changes the same way as the tab
                // buttons do.
                Tab_CloseTab(_tab.SelectedIndex);
            }
            else if (sender == _copybtn)
            {
                _edit.Copy();
            }
            else if (sender == _cutbtn)
            {
                _edit.Cut();
            }
            else if (sender == _pastebtn)
            {
                _edit.Paste();
            }
            else if (sender == _undobtn)
            {
                _edit.Undo();
            }
            else if (sender == _redobtn)
            {
                _edit.Redo();
            }
            else if (sender == _markbtn)
            {
                // Marks are toggled at the cursor position.
                _edit.ToggleMark(_edit.Selection.pos);
            }
            else if (sender == _marknbtn)
            {
                _edit.JumpMark(true);
            }
            else if (sender == _markpbtn)
            {
                _edit.JumpMark(false);
            }
            else if (sender == _claermarksbtn)
            {
                _edit.ClearMarks();
            }
            else if (sender == _searchnbtn)
            {
                _edit.SearchNext();
            }
            else if (sender == _searchpbtn)
            {
                _edit.SearchPrevious();
            }
            else if (sender == _jumpbtn)
            {
                // JumpWindow gets the data size and a base address: 0 for an absolute jump, the
                // cursor position for the relative jump below.
                var dialog = new JumpWindow(_edit.Size, 0);
                if (dialog.ShowDialog() == true)
                {
                    _edit.Jump(dialog.Address);
                }
            }
            else if (sender == _jump2btn)
            {
                var dialog = new JumpWindow(_edit.Size, _edit.Selection.pos);
                if (dialog.ShowDialog() == true)
                {
                    _edit.Jump(dialog.Address);
                }
            }
            else if (sender == _jumpoffsetbtn)
            {
                // A false result means the offset read at the cursor points outside the data, and
                // only a message is shown.
                if (!_edit.JumpRelativeAddressFromCurrentData(_edit.Selection.pos))
                {
                    SMessageBox.Info(GetStr(
                        "The destination address for the jump exceeds the data range.",
                        "ジャンプ先のアドレスがデータの範囲を超えました")).ShowDialog();
                }
            }
            else if (sender == _comparebtn)
            {
                SetCompare();
            }
            else if (sender == _structbtn)
            {
                // The toolbar button toggles the structure window; OnCloseStructureWindow clears
                // the reference when it closes, so the next click creates a new one.
                if (_structureWindow == null)
                {
                    ShowStructureWindow();
                }
                else
                {
                    _structureWindow.Close();
                }
            }
            else if (sender == _settingsbtn)
            {
                new SettingsView().ShowDialog();
            }
            else if (sender == _outputbtn)
            {
                // The output button toggles the output dialog the same way.
                if (_outputDialog == null)
                {
                    ShowOutputDialog();
                }
                else
                {
                    _outputDialog.Close();
                }
            }
            else if (sender == _aboutbtn)
            {
                new AboutWindow().ShowDialog();
            }
        }

        /// <summary>
        /// 進捗表示
        ///   mode 0:開始 1:途中 2:終了
        /// </summary>
        public void OnProgress(object sender, double percent, int mode)
        {
            // Percent is on a 0 to 100 scale since Maximum is set to 100; mode 0 disables the UI
            // and pauses the timer work, mode 1 only moves the bar, mode 2 restores everything,
            // and other modes are ignored.
            switch (mode)
            {
                case 0:
                    _base.IsEnabled = false;
                    _baseEnabled = false;
                    _prog.Visibility = Visibility.Visible;
                    _prog.Maximum = 100;
                    _prog.Value = percent;
                    break;
                case 1:
                    _prog.Value = percent;
                    break;
                case 2:
                    _base.IsEnabled = true;
                    _baseEnabled = true;
                    _prog.Visibility = Visibility.Collapsed;
                    _prog.Value = percent;
                    break;
            }
        }

        // 終了する
        public void Exit()
        {
            // A mutex can only be released by the thread that owns it; this runs on the UI thread,
            // which took it in Window_Loaded. Clearing the flag also ends PipeServerThread's loop.
            if (_hasMutexHandle)
            {
                _mutex.ReleaseMutex();
            }

            _mutex.Close();
            _hasMutexHandle = false;
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Maps the editor's encoding setting to the matching .NET Encoding; String_TextChanged
        /// uses it to count the bytes of the typed text, and an unknown value throws.
        /// </summary>
        private System.Text.Encoding GetCurrentEncoding()
        {
            switch (_edit.CharEncoding)
            {
                case SBinaryEdit.Encodings.ASCII:
                    return Encoding.ASCII;
                case SBinaryEdit.Encodings.SJIS:
                    return System.Text.Encoding.GetEncoding("SHIFT_JIS");
                case SBinaryEdit.Encodings.JIS:
                    return System.Text.Encoding.GetEncoding("iso-2022-jp");
                case SBinaryEdit.Encodings.EUC:
                    return System.Text.Encoding.GetEncoding("EUC-JP");
                case SBinaryEdit.Encodings.UTF8:
                    return Encoding.UTF8;
                case SBinaryEdit.Encodings.Unicode:
                    return Encoding.Unicode;
                default:
                    throw new System.InvalidOperationException();
            }
        }

        // パイプサーバースレッド
        public void PipeServerThread()
        {
            // Serves one client at a time: each pass creates a single-instance server, waits
            // asynchronously, and polls every 100 ms until the callback clears loop or the mutex
            // flag drops, then the finally block closes the pipe.
            NamedPipeServerStream pipeServer = null;
            bool loop = true;

            while (_hasMutexHandle)
            {
                try
                {
                    pipeServer = new NamedPipeServerStream(
                        Constants.ApplicationPipeName, PipeDirection.InOut, 1);
                    loop = true;

                    // The callback reads one line, the full path sent by a second instance, and
                    // opens it on the UI thread.
                    pipeServer.BeginWaitForConnection(result =>
                    {
                        // Closing the pipe on exit ends a pending wait here with an exception.
                        try { pipeServer.EndWaitForConnection(result); } catch (Exception) { return; }

                        using (var sr = new StreamReader(pipeServer))
                        {
                            var line = sr.ReadLine();
                            // ReadLine returns null when the client disconnects without sending a
                            // line, and then nothing is loaded.
                            if (line != null)
                            {
                                STask.RunOnUIThread(() => { LoadDocument(line); });
                            }
                        }

                        // Ends the polling so the outer loop creates a fresh pipe for the next
                        // launch.
                        loop = false;
                    }, null);

                    while (loop && _hasMutexHandle)
                    {
                        Thread.Sleep(100);
                    }
                }
                catch (OverflowException)
                {
                }
                finally
                {
                    pipeServer?.Close();
                }
            }
        }

        // -------------------------------------------------------------
        //   構造体ビュー

        // 構造体ビューダイアログ
        private StructureWindow _structureWindow;

        // 構造定義
        private SBStructures _structures = new SBStructures();

        /// <summary>
        /// 構造体ビューの表示
        /// </summary>
        private void ShowStructureWindow()
        {
            // At most one structure window exists at a time, and the toolbar button's checked
            // state mirrors it.
            if (_structureWindow == null)
            {
                _structureWindow = new StructureWindow(_structures);
                _structureWindow.Show();

                _structbtn.IsChecked = true;
            }
        }

        /// <summary>
        /// 構造体ビューが閉じたときに呼び出される
        /// </summary>
        internal void OnCloseStructureWindow()
        {
            // Clearing the reference and the button state lets the next click open a new window.
            if (_structureWindow is not null)
            {
                _structureWindow = null;
                _structbtn.IsChecked = false;
            }
        }

        // -------------------------------------------------------------
        //   スクリプト出力ビュー

        /// <summary>
        /// 出力を自動で表示しない
        /// </summary>
        public bool NoShowOutputDialog { get; set; }

        // 出力スクリプトダイアログ
        private OutputDialog _outputDialog;

        /// <summary>
        /// 出力を表示する
        /// </summary>
        private void ShowOutputDialog()
        {
            // NoShowOutputDialog blocks both opening from the toolbar and automatic opening on new
            // output.
            if (!NoShowOutputDialog && _outputDialog == null)
            {
                _outputDialog = new OutputDialog();
                _outputDialog.Show();

                _outputbtn.IsChecked = true;
            }
        }

        /// <summary>
        /// 出力が閉じたときに呼び出される
        /// </summary>
        internal void OnCloseOutputDialog()
        {
            if (_outputDialog is not null)
            {
                _outputDialog = null;
                _outputbtn.IsChecked = false;
            }
        }

        /// <summary>
        /// スクリプト出力ビューにメッセージを表示
        /// </summary>
        internal void Notify(string message)
        {
            // Same trimming rule as in Warning and Error: the first line is removed once Count
            // exceeds the maximum.
            if (Output.Count > Constants.OutputMaximumLines)
            {
                // 最初の行を削る
                Output.RemoveAt(0);
            }

            Output.Add(new ScriptOutputLine(message));

            // This setting opens the output view for notices and warnings too, not only for
            // errors.
            if (_settings.ShowOutputWhenErrorsOccurred)
            {
                ShowOutputDialog();
            }

            _outputDialog?.GoLastLine();
        }

        /// <summary>
        /// スクリプト出力ビューに警告メッセージを表示
        /// </summary>
        internal void Warning(string message)
        {
            if (Output.Count > Constants.OutputMaximumLines)
            {
                // 最初の行を削る
                Output.RemoveAt(0);
            }

            Output.Add(new ScriptOutputLine(message, true));

            if (_settings.ShowOutputWhenErrorsOccurred)
            {
                ShowOutputDialog();
            }

            _outputDialog?.GoLastLine();
        }

        /// <summary>
        /// スクリプト出力ビューにエラーを表示
        /// </summary>
        internal void Error(string message)
        {
            if (Output.Count > Constants.OutputMaximumLines)
            {
                // 最初の行を削る
                Output.RemoveAt(0);
            }

            // 'C:\test.scs'(42) : 警告 CS8021: リソース ファイルが指定されていないため、マニフェストにリソース情報がありません。
            Regex r = new Regex(@"'(.+)'\(([^:]+)\) :");
            Match m = r.Match(message);
            if (m.Success)
            {
                try
                {
                    // If the captured text is not a plain integer, int.Parse throws and the
                    // message is added as a warning without a location.
                    int line = int.Parse(m.Groups[2].Value);
                    Output.Add(new ScriptOutputLine(message, m.Groups[1].Value, line));
                }
                catch
                {
                    Output.Add(new ScriptOutputLine(message, true));
                }
            }
            else
            {
                Output.Add(new ScriptOutputLine(message, true));
            }

            if (_settings.ShowOutputWhenErrorsOccurred)
            {
                ShowOutputDialog();
            }

            _outputDialog?.GoLastLine();
        }

        /// <summary>
        /// スクリプトシステムの初期化
        /// </summary>
        internal void InitScript()
        {
            // Setup runs once per window; later calls return immediately.
            if (_scriptSystemInit) return;

            SystemObjectManager.SetSystemObjectTypes(null);
            SystemObjectManager.AddMethods(typeof(GlobalFunctions));

            _scriptSystemInit = true;
        }

        // 構造ビューのコンパイルを行う
        internal void CompileStructures()
        {
            // Each compile starts from an empty output and structure set, then compiles every file
            // found in the script folder.
            Output.Clear();
            _structures.Clear();

            FileUtil.FindFirstFile(Settings.Self.ScriptDir, false, false, CompileStructure);
        }

        private FindFirstFileReturn CompileStructure(cssys.SPath path, FileKind kind)
        {
            // Only files without an extension are compiled; all others are skipped and the search
            // continues.
            if (path.Extension != string.Empty)
            {
                // 拡張子付きなのでスキップして次へ行く
                return FindFirstFileReturn.Continue;
            }

            // Errors are written as "'path'(line) : message" so Error's pattern turns them into
            // entries with FilePath and LineNumber.
            int compileErrors = _structures.CompileStructureCode(path.SlashedFullPath);
            if (compileErrors > 0)
            {
                foreach (var p in _structures.Notifies.ErrorList)
                {
                    Self.Error($"'{p.Path}'({p.StartLine}) : {p.message}");
                }
            }

            // 続行
            return FindFirstFileReturn.Continue;
        }

        // 式の仕様書を開く
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // The PDF is looked up in a Documents folder beside the executing assembly, English or
            // Japanese by region code.
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).ToSlash() +
                          "/Documents/"
                          + GetStr("ExpressionSpecificationsEn", "ExpressionSpecifications") +
                          ".pdf";
            try
            {
                var p = new Process();
                // UseShellExecute opens the PDF with its associated program; any failure, such as
                // a missing file, is ignored.
                p.StartInfo = new ProcessStartInfo
                    { FileName = path, UseShellExecute = true };
                p.Start();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// 数値系のフォーカスを得たときに対応するバイト数の選択
        /// </summary>
        private void Values_GotFocus(object sender, RoutedEventArgs e)
        {
            // Highlights the bytes the focused box reads: 1 for byte and sbyte, 2 for the short
            // boxes, 4 for int, uint, hex int and float, 8 for long, ulong, hex long and double.
            long pos = _edit.Selection.pos;
            if (sender == _byte || sender == _sbyte)
            {
                _edit.SetMarkSelection(pos, 1);
            }
            else if (sender == _short || sender == _ushort || sender == _xshort)
            {
                _edit.SetMarkSelection(pos, 2);
            }
            else if (sender == _int || sender == _uint || sender == _xint || sender == _float)
            {
                _edit.SetMarkSelection(pos, 4);
            }
            else if (sender == _long || sender == _ulong || sender == _xlong || sender == _double)
            {
                _edit.SetMarkSelection(pos, 8);
            }
            else if (sender == _strLength || sender == _string)
            {
                // For the string boxes the limit is the selection length if a range is selected,
                // otherwise Constants.StringBoxSize; GetCurrentString then reports how many bytes
                // the string spans.
                Selection selection = _edit.Selection;
                int count = Constants.StringBoxSize;
                if (selection.IsSelected)
                {
                    count = (int)(selection.EndPos - selection.StartPos);
                }

                _edit.GetCurrentString(out _, out int byteLength, 0, count);
                _edit.SetMarkSelection(pos, byteLength);
            }
        }

        /// <summary>
        /// 数値系のフォーカスをなくしたときに対応するバイト数の選択解除
        /// </summary>
        private void Values_LostFocus(object sender, RoutedEventArgs e)
        {
            // Clears the highlight when a value box loses focus.
            _edit.SetMarkSelection(0, 0);
        }

        /// <summary>
        /// 文字列変更
        /// </summary>
        private void String_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The highlight grows with the typed text's byte count in the current encoding; "AB"
            // is 2 bytes in ASCII or UTF-8 and 4 in UTF-16.
            long pos = _edit.Selection.pos;
            int count = GetCurrentEncoding().GetBytes(_string.Text).Length;
            _edit.SetMarkSelection(pos, count);
        }

        // ---------------------------------------------------------------
        //   タイマー

        /// <summary>
        /// 数値ビューの更新
        /// </summary>
        private void UpdateNumbers()
        {
            // Every value is read separately from the cursor position; when GetBytes returns null
            // for a width, that width's boxes show the "--------" placeholder.
            Selection selection = _edit.Selection;

            // マーク間長さ
            {
                int markLevel;
                long l = _edit.GetBetweenMarksLength(out markLevel);
                // A negative length means there is no pair of marks around the cursor, so the
                // display is hidden; otherwise it shows levels markLevel − 1 and markLevel.
                if (l < 0)
                {
                    _markBetweenDisp.Visibility = Visibility.Collapsed;
                }
                else
                {
                    _markBetweenDisp.Visibility = Visibility.Visible;
                    _markBetweenDisp.MarkOffset = markLevel - 1;
                    _markBetweenDisp.MarkOffset2 = markLevel;
                    _markBetweenDisp.Address = l;
                }
            }

            // 1バイト
            {
                byte[] b = _edit.GetBytes(selection.pos, 1);
                if (b != null)
                {
                    // BitConverter reads in machine order, little endian on usual Windows
                    // hardware, so big-endian bytes are reversed first; bytes 12 34 read as 0x3412
                    // = 13330, or reversed as 0x1234 = 4660.
                    if (_isBigEndian) Array.Reverse(b);
                    _sbyte.Text = ((sbyte)b[0]).ToString();
                    _byte.Text = b[0].ToString();
                }
                else
                {
                    _sbyte.Text = "--------";
                    _byte.Text = "--------";
                }
            }

            // 2バイト
            {
                byte[] b = _edit.GetBytes(selection.pos, 2);
                if (b != null)
                {
                    if (_isBigEndian) Array.Reverse(b);
                    var s = BitConverter.ToInt16(b);
                    _short.Text = s.ToString();
                    var us = BitConverter.ToUInt16(b);
                    _ushort.Text = us.ToString();
                    // Hex is uppercase with no prefix or padding, so 0x00FF shows as "FF".
                    _xshort.Text = us.ToString("X");
                }
                else
                {
                    _short.Text = "--------";
                    _ushort.Text = "--------";
                    _xshort.Text = "--------";
                }
            }

            // 4バイト
            {
                byte[] b = _edit.GetBytes(selection.pos, 4);
                if (b != null)
                {
                    if (_isBigEndian) Array.Reverse(b);
                    var i = BitConverter.ToInt32(b);
                    _int.Text = i.ToString();
                    var ui = BitConverter.ToUInt32(b);
                    _uint.Text = ui.ToString();
                    _xint.Text = ui.ToString("X");
                }
                else
                {
                    _int.Text = "--------";
                    _uint.Text = "--------";
                    _xint.Text = "--------";
                }
            }

            // 8バイト
            {
                byte[] b = _edit.GetBytes(selection.pos, 8);
                if (b != null)
                {
                    if (_isBigEndian) Array.Reverse(b);
                    var l = BitConverter.ToInt64(b);
                    _long.Text = l.ToString();
                    var ul = BitConverter.ToUInt64(b);
                    _ulong.Text = ul.ToString();
                    _xlong.Text = ul.ToString("X");
                }
                else
                {
                    _long.Text = "--------";
                    _ulong.Text = "--------";
                    _xlong.Text = "--------";
                }
            }

            // 4バイト（浮動小数4）
            {
                byte[] b = _edit.GetBytes(selection.pos, 4);
                if (b != null)
                {
                    if (_isBigEndian) Array.Reverse(b);
                    var f = BitConverter.ToSingle(b);
                    _float.Text = f.ToString();
                }
                else
                {
                    _float.Text = "--------";
                }
            }

            // 8バイト（浮動小数8）
            {
                byte[] b = _edit.GetBytes(selection.pos, 8);
                if (b != null)
                {
                    if (_isBigEndian) Array.Reverse(b);
                    var f = BitConverter.ToDouble(b);
                    _double.Text = f.ToString();
                }
                else
                {
                    _double.Text = "--------";
                }
            }

            // ビット
            {
                byte[] b = _edit.GetBytes(selection.pos, 1);
                if (b != null)
                {
                    // Convert.ToString with base 2 drops leading zeros, so the result is padded to
                    // 8 digits; 5 becomes "101" and then "00000101".
                    string bits = System.Convert.ToString(b[0], 2);
                    bits = (new string('0', 8 - bits.Length)) + bits;
                    _bits.Text = bits;
                }
                else
                {
                    _bits.Text = "--------";
                }
            }

            // 文字列
            {
                // Uses the same length rule as Values_GotFocus; _stringByteSize is updated only
                // when a non-empty string is read, so an empty read keeps the previous value.
                Selection s = _edit.Selection;
                int count = Constants.StringBoxSize;
                if (s.IsSelected)
                {
                    count = (int)(s.EndPos - s.StartPos);
                }

                var str = _edit.GetCurrentString(out int length, out int byteLength, 0, count);
                if (string.IsNullOrEmpty(str))
                {
                    _strLength.Text = "----";
                    _string.Text = "";
                    _strByteLength.Content = "";
                }
                else
                {
                    _strLength.Text = length.ToString();
                    _string.Text = str;
                    string plural = byteLength != 1 ? "s" : "";
                    _strByteLength.Content = $"({byteLength} byte{plural})";
                    _stringByteSize = byteLength;
                }
            }
        }

        // ---------------------------------------------------------------
        //   数値ビュー

        /// <summary>
        /// 数値ビューの入力チェックとイベントの設定
        /// </summary>
        private void SetNumberEvents()
        {
            // Registers the functions of CalcFunctionType for use in the expression boxes.
            CalcTextBox.CalcTextBox.AddFunctions(typeof(CalcFunctionType));

            // Validators: the placeholder text returns an empty string, a valid value returns
            // null, and a problem returns its message; the range follows the type, so 200 fails
            // here but passes for _byte.
            _sbyte.CalcValidation += (object sender, string text, ref decimal v) =>
            {
                if (text == "--------") return string.Empty;
                if (v < -128 || v > 127) return GetStr("Value is out of range.", "値が範囲外です");
                return null;
            };
            _sbyte.KeyDown += Number_KeyDown;
            _sbyte.IsKeyboardFocusedChanged += Numbers_IsKeyboardFocusedChanged;

            _byte.CalcValidation += (object sender, string text, ref decimal v) =>
            {
                if (text == "--------") return string.Empty;
                if (v < 0 || v > 255) return GetStr("Value is out of range.", "値が範囲外です");
                return null;
            };
            _byte.KeyDown += Number_KeyDown;
            _byte.IsKeyboardFocusedChanged += Numbers_IsKeyboardFocusedChanged;

            _short.CalcValidation += (object sender, string text, ref decimal v) =>
            {
                if (text == "--------") return string.Empty;
                if (v < -32768 || v > 32767) return GetStr("Value is out of range.", "値が範囲外です");
                return null;
            };
            _short.KeyDown += Number_KeyDown;
            _short.IsKeyboardFocusedChanged += Numbers_IsKeyboardFocusedChanged;

            _ushort.CalcValidation += (object sender, string text, ref decimal v) =>
            {
                if (text == "--------") return string.Empty;
                if (v < 0 || v > 65535) return GetStr("Value is out of range.", "値が範囲外です");
                return null;
            };
            _ushort.KeyDown += Number_KeyDown;
            _ushort.IsKeyboardFocusedChanged += Numbers_IsKeyboardFocusedChanged;

            // Hex text is parsed as unsigned 32-bit; the explicit check rejects values over 65535,
            // so "10000" (65536) is out of range, while the int and long hex boxes rely on the
            // overflow of UInt32 and UInt64 parsing.
            _xshort.Validation += (sender, text) =>
            {
                if (text == "--------") return null;
                try
                {
                    uint value = Convert.ToUInt32(text, 16);
                    if (value > 65535) return GetStr("Value is out of range.", "値が範囲外です");
                    return null;
                }
                catch (OverflowException)
                {
                    return GetStr("Value is out of range.", "値が範囲外です");
                }
                catch
                {
                    return GetStr("Illegal number format.", "不正な数字です");
                }
            };
            _xshort.KeyDown += Number_KeyDown;
            _xshort.IsKeyboardFocusedChanged += Numbers_IsKeyboardFocusedChanged;

            _int.CalcValidation += (object sender, string text, ref decimal v) =>
            {
                if (text == "--------") return string.Empty;
                if (v < int.MinValue || v > int.MaxValue) return GetStr("Value is out of range.", "値が範囲外です");
                return null;
            };
            _int.KeyDown += Number_KeyDown;
            _int.IsKeyboardFocusedChanged += Numbers_IsKeyboardFocusedChanged;

            _uint.CalcValidation += (object sender, string text, ref decimal v) =>
            {
                if (text == "--------") return string.Empty;
                if (v < 0 || v > uint.MaxValue) return GetStr("Value is out of range.", "値が範囲外です");
                return null;
            };
            _uint.KeyDown += Number_KeyDown;
            _uint.IsKeyboardFocusedChanged += Numbers_IsKeyboardFocusedChanged;

            _xint.Validation += (sender, text) =>
            {
                if (text == "--------") return null;
                try
                {
                    Convert.ToUInt32(text, 16);
                    return null;
                }
                catch (OverflowException)
                {
                    return GetStr("Value is out of range.", "値が範囲外です");
                }
                catch
                {
                    return GetStr("Illegal number format.", "不正な数字です");
                }
            };
            _xint.KeyDown += Number_KeyDown;
            _xint.IsKeyboardFocusedChanged += Numbers_IsKeyboardFocusedChanged;

            _long.CalcValidation += (object sender, string text, ref decimal v) =>
            {
                if (text == "--------") return string.Empty;
                if (v < long.MinValue || v > long.MaxValue) return GetStr("Value is out of range.", "値が範囲外です");
                return null;
            };
            _long.KeyDown += Number_KeyDown;
            _long.IsKeyboardFocusedChanged += Numbers_IsKeyboardFocusedChanged;

            _ulong.CalcValidation += (object sender, string text, ref decimal v) =>
            {
                if (text == "--------") return string.Empty;
                if (v < 0 || v > ulong.MaxValue) return GetStr("Value is out of range.", "値が範囲外です");
                return null;
            };
            _ulong.KeyDown += Number_KeyDown;
            _ulong.IsKeyboardFocusedChanged += Numbers_IsKeyboardFocusedChanged;

            _xlong.Validation += (sender, text) =>
            {
                if (text == "--------") return null;
                try
                {
                    Convert.ToUInt64(text, 16);
                    return null;
                }
                catch (OverflowException)
                {
                    return GetStr("Value is out of range.", "値が範囲外です");
                }
                catch
                {
                    return GetStr("Illegal number format.", "不正な数字です");
                }
            };
            _xlong.KeyDown += Number_KeyDown;
            _xlong.IsKeyboardFocusedChanged += Numbers_IsKeyboardFocusedChanged;

            // A float that parses returns an empty string; on a parse failure the text is cleared
            // and null is returned.
            _float.CalcValidation += (object sender, string text, ref decimal v) =>
            {
                if (text == "--------") return string.Empty;
                try
                {
                    float.Parse(text);
                    return string.Empty;
                }
                catch
                {
                    ((TextBox)sender).Text = "";
                    return null;
                }
            };
            _float.KeyDown += Number_KeyDown;
            _float.IsKeyboardFocusedChanged += Numbers_IsKeyboardFocusedChanged;

            // The double validator works the same way, except that a failed parse resets the text
            // to the placeholder.
            _double.CalcValidation += (object sender, string text, ref decimal v) =>
            {
                if (text == "--------") return string.Empty;
                try
                {
                    double.Parse(text);
                    return string.Empty;
                }
                catch
                {
                    ((TextBox)sender).Text = "--------";
                    return null;
                }
            };
            _double.KeyDown += Number_KeyDown;
            _double.IsKeyboardFocusedChanged += Numbers_IsKeyboardFocusedChanged;

            // Bits are parsed in base 2 into a single byte, so more than eight significant digits
            // overflow.
            _bits.Validation += (sender, text) =>
            {
                if (text == "--------") return null;
                try
                {
                    Convert.ToByte(text, 2);
                    return null;
                }
                catch (OverflowException)
                {
                    return GetStr("Value is out of range.", "値が範囲外です");
                }
                catch
                {
                    return GetStr("Illegal number format.", "不正な数字です");
                }
            };
            _bits.KeyDown += Number_KeyDown;
            _bits.IsKeyboardFocusedChanged += Numbers_IsKeyboardFocusedChanged;

            // String length must be an integer from 1 to Constants.StringBoxLength; the "----"
            // placeholder is passed through.
            _strLength.CalcValidation += (object sender, string text, ref decimal v) =>
            {
                if (text == "----") return string.Empty;
                if (v < 1 || v > Constants.StringBoxLength) return GetStr("Value is out of range.", "値が範囲外です");
                return null;
            };
            _strLength.KeyDown += Number_KeyDown;
            _strLength.IsKeyboardFocusedChanged += Numbers_IsKeyboardFocusedChanged;

            // Encodes the typed text into _stringBytes with the editor's encoding as it is
            // validated; empty text sets it to null. This box gets the Enter handler but not the
            // select-all handler.
            _string.Validation += (sender, text) =>
            {
                if (text.Length == 0)
                {
                    _stringBytes = null;
                    return null;
                }

                try
                {
                    Encoding encoding = StringToBinary.GetEncoding(_edit.CharEncoding);
                    _stringBytes = encoding.GetBytes(_string.Text);
                    return null;
                }
                catch
                {
                    return GetStr("Illegal string.", "不正な文字列です");
                }
            };
            _string.KeyDown += Number_KeyDown;
        }

        /// <summary>
        /// フォーカスを得たら全選択する
        /// </summary>
        private void Numbers_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // SelectAll is delayed by UIWaitShortTimeInMilliSeconds and runs on both gaining and
            // losing focus.
            var ctl = (ExTextBox)sender;
            new Thread(() =>
            {
                Thread.Sleep(UIWaitShortTimeInMilliSeconds);
                STask.RunOnUIThread(() => { ctl.SelectAll(); });
            }).Start();
        }

        /// <summary>
        /// 数値ビューのEnterで値を上書き、Shift+Enterで挿入する
        /// </summary>
        private void Number_KeyDown(object sender, KeyEventArgs e)
        {
            var textBox = (ExTextBox)sender;
            // Nothing is written while the box shows an error or a placeholder, and only Enter
            // acts.
            if (textBox.HasError || textBox.Text == "--------" || textBox.Text == "----") return;

            if (e.Key != Key.Enter) return;

            // Enter in the length box only re-reads the string: it passes the typed length as the
            // third argument and 0 as the fourth, the reverse of UpdateNumbers.
            if (sender == _strLength)
            {
                // 文字列の長さを指定
                int strLength = _strLength.IntResult;
                var str = _edit.GetCurrentString(out int length, out int byteLength, strLength, 0);
                if (string.IsNullOrEmpty(str))
                {
                    _strLength.Text = "----";
                    _string.Text = "";
                    _strByteLength.Content = "";
                    return;
                }

                _strLength.Text = length.ToString();
                _string.Text = str;
                string plural = byteLength != 1 ? "s" : "";
                _strByteLength.Content = $"({byteLength} byte{plural})";
                _stringByteSize = byteLength;
                return;
            }

            // Shift held at Enter means insert; otherwise the bytes at the cursor are overwritten.
            bool isInsert = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            byte[] bytes = null;
            // Values are cast to their width before conversion, so an sbyte of −1 becomes byte
            // 0xFF; the hex and bit boxes are parsed straight from their text.
            if (sender == _sbyte)
                bytes = new[] { (byte)_sbyte.IntResult };
            else if (sender == _byte)
                bytes = new[] { (byte)_byte.IntResult };
            else if (sender == _short)
                bytes = BitConverter.GetBytes((short)_short.IntResult);
            else if (sender == _ushort)
                bytes = BitConverter.GetBytes((ushort)_ushort.IntResult);
            else if (sender == _xshort)
                bytes = BitConverter.GetBytes(Convert.ToUInt16(textBox.Text, 16));
            else if (sender == _int)
                bytes = BitConverter.GetBytes(_int.IntResult);
            else if (sender == _uint)
                bytes = BitConverter.GetBytes((uint)_uint.LongResult);
            else if (sender == _xint)
                bytes = BitConverter.GetBytes(Convert.ToUInt32(textBox.Text, 16));
            else if (sender == _long)
                bytes = BitConverter.GetBytes(_long.LongResult);
            else if (sender == _ulong)
                bytes = BitConverter.GetBytes(_ulong.ULongResult);
            else if (sender == _xlong)
                bytes = BitConverter.GetBytes(Convert.ToUInt64(textBox.Text, 16));
            else if (sender == _float)
                bytes = BitConverter.GetBytes(_float.FloatResult);
            else if (sender == _double)
                bytes = BitConverter.GetBytes(_double.DoubleResult);
            else if (sender == _bits)
                bytes = new[] { Convert.ToByte(textBox.Text, 2) };
            else if (sender == _string)
            {
                // 上書き時は現在の文字列の範囲を選択して置き換える
                if (!isInsert)
                {
                    // For an overwrite the selection is extended from the cursor by
                    // _stringByteSize, so the insert replaces the old string's bytes; string bytes
                    // are never reversed for big endian because bytes stays null.
                    Selection selection = _edit.Selection;
                    selection.endPos = selection.pos + _stringByteSize;
                    _edit.Selection = selection;
                }

                _edit.InsertBytes(_stringBytes, -1);
            }

            if (bytes != null)
            {
                // Numbers are reversed for big endian before writing; a short 4660 is 34 12 from
                // BitConverter and 12 34 after reversal.
                if (_isBigEndian) Array.Reverse(bytes);
                if (isInsert)
                    _edit.InsertBytes(bytes, -1);
                else
                    _edit.OverBytes(bytes, -1);
            }

            // Focus returns to the editor after each write.
            _edit.Focus();
        }

        // -------------------------------------------------------------
        //   設定ビュー

        /// <summary>
        /// 設定のセットアップ
        /// </summary>
        private void SetupSettings() {
            // Applies the horizontal and vertical cursor-line options from the settings.
            _edit.ShowCursorLine = _settings.ShowHorizontalCursorLine;
            _edit.ShowCursorVerticalLine = _settings.ShowVerticalCursorLine;

            // 検索ヒストリーの数を減らす
            if (SearchHistory.Count > _settings.SearchHistoryMaxCount) {
                // Removes at index SearchHistoryMaxCount until the list is that long; with 12
                // entries and a maximum of 10, two removals keep the 10 newest at the front.
                for (int i = SearchHistory.Count - _settings.SearchHistoryMaxCount; i > 0; i--) {
                    SearchHistory.RemoveAt(_settings.SearchHistoryMaxCount);
                }
            }

            // 検索コンボボックスのテキストを忘れる
            _search.Text = string.Empty;
        }

        // -------------------------------------------------------------
        //   ユーティリティ

        /// <summary>
        /// ツールバーボタンのイネーブル
        /// </summary>
        private void EnableToolbarButtons()
        {
            // With no document the editing, mark, search, jump and compare controls are disabled;
            // the new, open, settings and other controls are left as they are.
            int documentIndex = _tab.SelectedIndex;
            if (documentIndex < 0)
            {
                _savebtn.IsEnabled = false;
                _saveasbtn.IsEnabled = false;
                _closefilebtn.IsEnabled = false;
                _undobtn.IsEnabled = false;
                _redobtn.IsEnabled = false;
                _markbtn.IsEnabled = false;
                _marknbtn.IsEnabled = false;
                _markpbtn.IsEnabled = false;
                _claermarksbtn.IsEnabled = false;
                _cutbtn.IsEnabled = false;
                _copybtn.IsEnabled = false;
                _pastebtn.IsEnabled = false;
                _search.IsEnabled = false;
                _searchnbtn.IsEnabled = false;
                _searchpbtn.IsEnabled = false;
                _jumpbtn.IsEnabled = false;
                _jump2btn.IsEnabled = false;
                _jumpoffsetbtn.IsEnabled = false;
                _comparebtn.IsEnabled = false;
            }
            else
            {
                // Save is enabled only for unsaved documents, undo and redo follow the document's
                // window, mark navigation needs marks, and compare needs at least two open
                // documents.
                DocumentContent document = _documents[documentIndex];
                bool isUpdated = document.IsUpdated;

                _savebtn.IsEnabled = isUpdated;
                _saveasbtn.IsEnabled = isUpdated;
                _closefilebtn.IsEnabled = true;
                _undobtn.IsEnabled = document.Window.EnableUndo;
                _redobtn.IsEnabled = document.Window.EnableRedo;
                _markbtn.IsEnabled = true;
                _marknbtn.IsEnabled = _edit.HasMarks;
                _markpbtn.IsEnabled = _edit.HasMarks;
                _claermarksbtn.IsEnabled = _edit.HasMarks;
                _cutbtn.IsEnabled = true;
                _copybtn.IsEnabled = true;
                _pastebtn.IsEnabled = true;
                _search.IsEnabled = true;
                _searchnbtn.IsEnabled = true;
                _searchpbtn.IsEnabled = true;
                _jumpbtn.IsEnabled = true;
                _jump2btn.IsEnabled = true;
                _jumpoffsetbtn.IsEnabled = true;
                _comparebtn.IsEnabled = _documents.Count >= 2;
            }
        }

        /// <summary>
        /// ドキュメントファイルを読み込む
        /// </summary>
        private void LoadDocument(string path)
        {
            // Paths are converted with ToSlash so the same file always gives the same key; an
            // already open file is only selected.
            path = path.ToSlash();

            if (_documentsHash.ContainsKey(path))
            {
                int index = _documentsHash[path];
                _tab.SelectedIndex = index;
                return;
            }

            // The document is registered inside the callback given to Load, after the editor holds
            // it; the tab shows only the file name.
            _edit.Load(path, () =>
            {
                _edit.IsReadOnly = false;
                _edit.NotifyMoveCursor();
                int id = _documents.Count;
                _documents.Add(_edit.Document);
                _documentsHash.Add(path, id);
                _tab.Items.Add(CreateTabHeaderWithCloseButton(
                    Path.GetFileName(path), false));
                _tab.SelectedIndex = id;
                _edit.NotifyChanged(false);
            });
        }

        /// <summary>
        /// ドキュメントファイルをリロード
        /// </summary>
        private void ReloadDocument(DocumentContent document)
        {
            // The tab is selected first so the editor is showing this document, then reloaded into
            // the same slot; the unsaved flag is cleared and the header rebuilt, with the one-shot
            // skip set for the reselect.
            var path = document.Path;
            var index = _documentsHash[path];
            _tab.SelectedIndex = index;

            _edit.Load(path, () =>
            {
                _edit.IsReadOnly = false;
                _edit.NotifyMoveCursor();
                document.IsUpdated = false;
                _edit.NotifyChanged(false);
                _tab.Items[index] = CreateTabHeaderWithCloseButton(
                    Path.GetFileName(document.Path) + (_edit.IsUpdated ? " *" : string.Empty),
                    _comparePaths.Contains(document.Path));
                _ignoreTabChanged = true;
                _tab.SelectedIndex = index;
            });
        }

        /// <summary>
        /// 検索ボックスの変化
        /// </summary>
        private void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            // StringToBinary turns the search text into bytes using the current encoding and
            // endianness and reports whether it read binary, number or string data, which the
            // adorner then shows for about 2 seconds unless it is suppressed.
            string text = _search.Text;
            if (text.Length > 0)
            {
                StringToBinary stb = new StringToBinary(_edit.CharEncoding, _isBigEndian);
                _searchBytes = stb.GetBytes(text, out var type);
                _edit.SetSearch(_searchBytes);

                if (_searchTimerCountNoAdorner == 0)
                {
                    string typeStr;
                    switch (type)
                    {
                        case StringToBinary.DataType.Bytes:
                            typeStr = GetStr("Binary data", "バイナリデータ");
                            break;
                        case StringToBinary.DataType.Number:
                            typeStr = GetStr("Number data", "数値データ");
                            break;
                        case StringToBinary.DataType.String:
                            typeStr = GetStr("String", "文字列");
                            break;
                        default:
                            throw new System.InvalidOperationException();
                    }

                    _searchAdornerText.Text = typeStr;
                    _searchAdorner.Show();
                    _searchTimerCount = 13;
                }
            }
            else
            {
                // Empty text clears the pattern in the editor and hides the adorner at once.
                _searchBytes = null;
                _edit.SetSearch(null);
                _searchAdorner.Hide();
                _searchTimerCount = 0;
            }

            // The history drop-down is closed while the user types.
            _search.IsDropDownOpen = false;
        }

        /// <summary>
        /// キーダウン
        /// </summary>
        private void Search_KeyDown(object sender, KeyEventArgs e) {
            switch (e.Key)
            {
                case Key.Enter:
                    // Enter searches forward and returns focus to the editor.
                    _edit.SearchNext();
                    _edit.Focus();
                    break;
            }
        }

        /// <summary>
        /// 検索実行
        /// </summary>
        //   最初が見つからない場合はisMatchはfalse
        private void Search_Do(object sender, bool isMatch)
        {
            // A fixed cap of 10 is used here, apart from Settings.SearchHistoryMaxCount, which
            // SetupSettings and UpdateSettings use.
            const int searchHistoryMaxCount = 10;
            // With no match, only a message is shown in the adorner for about 2 seconds and the
            // history is left alone.
            if (!isMatch)
            {
                _searchAdornerText.Text =
                    GetStr("It did not match any more in the search.",
                        "これ以上検索にマッチしませんでした");
                _searchAdorner.Show();
                _searchTimerCount = 13;
                return;
            }

            var text = _search.Text;
            if (text.Length == 0) return;

            // 検索ヒストリを更新
            var index = SearchHistory.IndexOf(text);
            // An existing entry moves to the front; a new one is put in front, and the oldest is
            // dropped once there are more than 10.
            if (index >= 0)
            {
                // 同じものがあるのでそれを一旦削除して先頭に入れる
                SearchHistory.RemoveAt(index);
                SearchHistory.Insert(0, text);
            }
            else
            {
                // 無いので先頭に入れる
                SearchHistory.Insert(0, text);
                if (SearchHistory.Count > searchHistoryMaxCount)
                {
                    SearchHistory.RemoveAt(SearchHistory.Count - 1);
                }
            }

            // 少し後に検索条件のアダナーを出さないようにする
            //   リストビューは何回も表示されてしまう
            new Thread(() =>
            {
                Thread.Sleep(UIWaitShortTimeInMilliSeconds);
                STask.RunOnUIThread(() =>
                {
                    _searchTimerCountNoAdorner = 2;
                    _search.Text = text;
                });
            }).Start();
        }

        /// <summary>
        /// 比較
        /// </summary>
        private void SetCompare()
        {
            // Comparison needs at least two documents; the selected one is the first side.
            if (_documents.Count < 2) return;

            int index = _tab.SelectedIndex;
            string path1 = _documents[index].Path;
            SBinaryWindow window1 = _documents[index].Window;
            string path2;
            SBinaryWindow window2;
            if (_documents.Count == 2)
            {
                // With exactly two documents, 1 − index picks the other one without asking.
                index = 1 - index;
                path2 = _documents[index].Path;
                window2 = _documents[index].Window;
            }
            else
            {
                List<string> list = new List<string>();
                foreach (var o in _documents)
                {
                    if (o.Path == path1) continue;
                    list.Add(o.Path);
                }

                // With more documents the user picks the second from all other open paths.
                SelectFileWindow selectDialog = new SelectFileWindow(list);
                if (selectDialog.ShowDialog() == false)
                {
                    return;
                }

                path2 = selectDialog.Path;
                index = _documentsHash[path2];
                window2 = _documents[index].Window;
            }

            // Different sizes need the user's agreement, and then only the shorter length is
            // compared.
            if (window1.Size != window2.Size)
            {
                if (SMessageBox.YesNo(GetStr(
                        "The sizes of the two binary files are different. Do you want to continue with the comparison?",
                        "2つのバイナリファイルのサイズが違いますが、比較を続けますか？"))
                    .ShowDialog() == false)
                {
                    return;
                }
            }

            // Compared in chunks of Constants.BufferSize up to the shorter size; with a chunk of 4
            // and 10 bytes, offsets 0 and 4 are compared whole and 2 bytes at offset 8; with 8
            // bytes, the chunk at offset 8 has size 0 and the loop ends.
            var minSize = Math.Min(window1.Size, window2.Size);
            byte[] buf1 = new byte[Constants.BufferSize]; // 作業用容量
            byte[] buf2 = new byte[buf1.Length]; // 作業用容量
            bool isMatch = true;
            {
                long offset = 0;
                while (true)
                {
                    window1.GetRawBytes(offset, buf1);
                    window2.GetRawBytes(offset, buf2);
                    if (offset + buf1.Length > minSize)
                    {
                        // データ数がminSize未満
                        int size = (int)(minSize - offset);
                        for (int i = 0; i < size; i++)
                        {
                            if (buf1[i] != buf2[i])
                            {
                                isMatch = false;
                                break;
                            }
                        }

                        // minSizeに対しmin未満かぴったりなので終了
                        break;
                    }
                    else
                    {
                        // minSizeに対して1バイト以上余っているので
                        // バッファごとに比較

                        // 一致しなかった場合
                        if (!buf1.SequenceEqual(buf2))
                        {
                            isMatch = false;
                            break;
                        }

                        // 次のバッファへ行く
                        offset += buf1.Length;
                    }
                }
            }

            // Matching data only shows a message, wording it by whether the sizes are equal; no
            // compare mode is entered.
            if (isMatch)
            {
                if (window1.Size == window2.Size)
                {
                    SMessageBox.Info(
                        GetStr("There are no differences between the two binary files.",
                            "2つのバイナリファイルに違いはありません。")).ShowDialog();
                }
                else
                {
                    SMessageBox.Info(GetStr(
                        "here are no differences in the smaller part of the two binary files' file sizes.",
                        "2つのバイナリファイルでファイルサイズが小さい方の部分では違いはありません。")).ShowDialog();
                }

                return;
            }

            // The headers of the previously compared pair lose their compare icon before the new
            // pair is set.
            if (_compareTo != null)
            {
                // 前回の比較パスのタブの見た目を戻す
                foreach (var path in _comparePaths)
                {
                    index = _documentsHash[path];
                    DocumentContent o = _documents[index];
                    _tab.Items[index] = CreateTabHeaderWithCloseButton(
                        Path.GetFileName(o.Path) + (o.IsUpdated ? " *" : string.Empty), false);
                }
            }

            // The new pair is recorded, the editor shows path1 in compare mode, both headers get
            // the compare icon, and selecting path2's tab rebinds the editor to it through
            // Tab_SelectionChanged.
            _compareTo = new SBinaryCompareTo(path1, window1, path2, window2);
            _comparePaths.Clear();
            _comparePaths.Add(path1);
            _comparePaths.Add(path2);
            _edit.SetWindowCompareTo(_compareTo, path1);

            // 比較中のタブの見た目を変える
            index = _documentsHash[path1];
            DocumentContent document = _documents[index];
            _tab.Items[index] = CreateTabHeaderWithCloseButton(
                Path.GetFileName(document.Path) + (_edit.IsUpdated ? " *" : string.Empty), true);
            index = _documentsHash[path2];
            document = _documents[index];
            _tab.Items[index] = CreateTabHeaderWithCloseButton(
                Path.GetFileName(document.Path) + (document.IsUpdated ? " *" : string.Empty), true);
            _tab.SelectedIndex = index;
        }

        /// <summary>
        /// 言語によって文字列を返す
        /// </summary>
        internal static string GetStr(string en, string jp)
        {
            // English only for the exact region code "en"; any other code gives Japanese.
            return Self._regionCode == "en" ? en : jp;
        }

        /// <summary>
        /// シンプルなタブヘッダーを作る
        /// </summary>
        private TabItem CreateTabHeaderWithCloseButton(string title, bool compare)
        {
            // A new TabItem is built each time a header changes; the middle button and the close
            // button look up the tab's current index at click time, since closing other tabs
            // shifts indices.
            TabItem tabitem = new TabItem();
            tabitem.MouseDown += (o, e) =>
            {
                if (e.MiddleButton == MouseButtonState.Pressed)
                {
                    var index = _tab.Items.IndexOf(tabitem);
                    Tab_CloseTab(index);
                }
            };

            var stack = new StackPanel();
            stack.Orientation = Orientation.Horizontal;
            Image closeImage = new Image();
            closeImage.Source = s_images["close"];
            Button closebtn = new Button { Height = 16, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(1) };
            closebtn.Content = closeImage;
            closebtn.Click += (sender, e) =>
            {
                var index = _tab.Items.IndexOf(tabitem);
                Tab_CloseTab(index);
            };
            TextBlock textblock = new TextBlock
                { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(1) };
            textblock.Text = title;

            Image fileImage = new Image();
            // The compare icon marks the tabs of the compared pair.
            fileImage.Source = s_images[compare ? "tabcomp" : "tab"];
            fileImage.Margin = new Thickness(0, 0, 1, 0);
            stack.Children.Add(fileImage);
            stack.Children.Add(textblock);
            stack.Children.Add(closebtn);

            tabitem.Header = stack;

            return tabitem;
        }

        /// <summary>
        /// 設定が変更されたときに呼ばれる
        /// </summary>
        internal void UpdateSettings()
        {
            // When the history is longer than the new maximum, the bound list is cleared, refilled
            // from _settings.SearchHistory, and the search text is emptied.
            if (SearchHistory.Count > _settings.SearchHistoryMaxCount)
            {
                // 数が変わっていた場合、検索ヒストリーを削り直す
                //   UI的に必要な処置
                SearchHistory.Clear();
                foreach (var value in _settings.SearchHistory)
                {
                    SearchHistory.Add(value);
                }

                _search.Text = string.Empty;
            }

            // Cursor-line options are reapplied and the editor is redrawn and focused.
            _edit.ShowCursorLine = _settings.ShowHorizontalCursorLine;
            _edit.ShowCursorVerticalLine = _settings.ShowVerticalCursorLine;
            _edit.InvalidateVisual();
            _edit.Focus();
        }
    }
}
