using cssys;
using SSys;
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace SxBinary;

/// <summary>
/// The hex editor. One instance shows one DocumentContent at a time, 16 bytes a line: the address,
/// the bytes in hex and the text in CharEncoding. Selection.pos is the caret (where typing, the
/// value fields and the marks act) and Selection.endPos the other end of the selection.
/// </summary>
public class SBinaryEdit : Control, IDisposable
{
    /// <summary>
    /// The order is kept by the encoding combo box, the script globals and marks_settings.bin.
    /// </summary>
    public enum Encodings
    {
        ASCII,
        SJIS,
        JIS,
        EUC,
        UTF8,
        Unicode,
    }

    /// <summary>
    /// The caret and scroll position of one document, kept while another one is shown.
    /// </summary>
    private class ViewState
    {
        public Selection Selection = new Selection();
        public long TopLine;
    }

    private const int BytesPerLine = 16;
    private const string ClipboardFormat = "SxBinaryData";

    private static readonly Brush SelectionBrush = Frozen(new SolidColorBrush(Color.FromRgb(0x99, 0xC9, 0xFF)));
    private static readonly Brush MarkSelectionBrush = Frozen(new SolidColorBrush(Color.FromRgb(0xFF, 0xF0, 0x90)));
    private static readonly Brush SearchBrush = Frozen(new SolidColorBrush(Color.FromRgb(0xFF, 0xC8, 0x80)));
    private static readonly Brush DifferenceBrush = Frozen(new SolidColorBrush(Color.FromRgb(0xFF, 0xA8, 0xA8)));
    private static readonly Pen MarkPen = Frozen(new Pen(Brushes.Green, 1.5));
    private static readonly Pen CaretPen = Frozen(new Pen(Brushes.Black, 1.5));
    private static readonly Pen CursorLinePen = Frozen(new Pen(Brushes.LightGray, 1));

    // Documents are held weakly: a tab that MainWindow closes is never reported here.
    private readonly ConditionalWeakTable<DocumentContent, ViewState> _views = new ConditionalWeakTable<DocumentContent, ViewState>();
    private readonly ScrollBar _scrollBar = new ScrollBar { Orientation = Orientation.Vertical, SmallChange = 1 };
    private DocumentContent _document;
    private ViewState _view;
    private bool _isUpdated;
    private bool _insertMode;
    // 1 after the first hex digit typed into the byte at the caret.
    private int _nibble;
    private long _markAddress;
    private long _markLength;
    private long _pressAddress;
    private byte[] _search;
    private SBinaryCompareTo _compareTo;
    // The last pair given, kept while compare mode is off for another document, so that a reload
    // can hand it the new window.
    private SBinaryCompareTo _lastCompareTo;
    private bool _showCursorLine;
    private bool _showCursorVerticalLine;

    public static SBinaryEdit Self { get; private set; }

    public SBinaryEdit()
    {
        Self = this;
        Focusable = true;
        FocusVisualStyle = null;
        ClipToBounds = true;
        FontFamily = new FontFamily("Consolas, Courier New");
        InputMethod.SetIsInputMethodEnabled(this, false);
        AddVisualChild(_scrollBar);
        _scrollBar.Scroll += (sender, e) =>
        {
            _view.TopLine = (long)e.NewValue;
            InvalidateVisual();
        };
        New(string.Empty);
        IsReadOnly = true;
    }

    public event Action<object, Selection> CursorMoved;
    public event Action<object> Changed;
    public event Action<object, KeyEventArgs> OnKey;
    public event Action<long> OnChangeMark;
    public event Action<object, double, int> OnProgress;
    public event Action<object, bool> OnSearch;

    public SBinaryHeader Header { get; set; }
    public SAddressDisplay AddressDisp { get; set; }
    public SAddressDisplay MarkOffsetDisp { get; set; }
    public SAddressDisplay MarkBetweenDisp { get; set; }

    public bool IsReadOnly { get; set; }
    public bool IsUpdated => _isUpdated;
    public long Size => _document.Window.Size;
    public bool HasMarks => _document.Marks.Marks.Count > 0;

    /// <summary>
    /// Kept in the document's marks, so each file keeps its own.
    /// </summary>
    public bool BigEndian
    {
        get => _document.Marks.BigEndian;
        set => _document.Marks.BigEndian = value;
    }

    public Encodings CharEncoding
    {
        get => _document.Marks.CharEncoding;
        set
        {
            _document.Marks.CharEncoding = value;
            InvalidateVisual();
        }
    }

    public bool ShowCursorLine
    {
        get => _showCursorLine;
        set
        {
            _showCursorLine = value;
            InvalidateVisual();
        }
    }

    public bool ShowCursorVerticalLine
    {
        get => _showCursorVerticalLine;
        set
        {
            _showCursorVerticalLine = value;
            InvalidateVisual();
        }
    }

    /// <summary>
    /// Shows another document with the caret and scroll position it had.
    /// </summary>
    public DocumentContent Document
    {
        get => _document;
        set
        {
            _document = value;
            _view = _views.GetValue(value, _ => new ViewState());
            _isUpdated = value.IsUpdated;
            value.Window.SetSearch(_search);
            _markLength = 0;
            SetSelection(_view.Selection);
        }
    }

    /// <summary>
    /// A copy; assigning one moves the caret and the selection.
    /// </summary>
    public Selection Selection
    {
        get => _view.Selection.Clone();
        set => SetSelection(value);
    }

    public void New(string path)
    {
        Document = new DocumentContent(path, new SBinaryWindow(), new MarksNode());
    }

    /// <summary>
    /// Reads the file on a worker thread and shows it, then calls onLoaded on the UI thread. A
    /// document already made for the path (a reload) is refilled with a new window, which drops
    /// its undo history.
    /// </summary>
    public void Load(string path, Action onLoaded)
    {
        var window = new SBinaryWindow();
        window.OnProgress = (sender, value, mode) =>
            Dispatcher.Invoke(() => OnProgress?.Invoke(this, value * 100, mode));
        Task.Run(() =>
        {
            bool loaded;
            try
            {
                loaded = window.LoadBinary(path);
            }
            catch (Exception)
            {
                loaded = false;
            }
            Dispatcher.BeginInvoke(() =>
            {
                if (!loaded)
                {
                    window.Dispose();
                    SMessageBox.Error(MainWindow.GetStr("Failed to open the file '" + path + "'",
                        "ファイル'" + path + "'を開けませんでした。")).ShowDialog();
                    return;
                }
                var document = FindDocument(path);
                if (document == null)
                {
                    document = new DocumentContent(path, window, MarksManager.Self[path] ?? MarksManager.Self.NewAdd(path));
                }
                else
                {
                    ReplaceWindow(document, window);
                    document.UpdateLastModified();
                }
                document.Marks.Update();
                document.IsUpdated = false;
                Document = document;
                onLoaded();
            });
        });
    }

    /// <summary>
    /// Saves the shown document; on success it is no longer updated.
    /// </summary>
    public bool Save(string path)
    {
        if (!_document.Window.Save(path))
        {
            return false;
        }
        // Save As gives the document a path that a closed one may still have here.
        var document = FindDocument(path);
        if (document != null && document != _document)
        {
            _views.Remove(document);
        }
        NotifyChanged(false);
        return true;
    }

    public void NotifyMoveCursor()
    {
        CursorMoved?.Invoke(this, Selection);
    }

    public void NotifyChanged(bool isUpdated)
    {
        _isUpdated = isUpdated;
        Redraw();
        Changed?.Invoke(this);
    }

    /// <summary>
    /// size bytes from address, or null when fewer remain.
    /// </summary>
    public byte[] GetBytes(long address, int size)
    {
        if (address < 0 || address + size > Size)
        {
            return null;
        }
        var bytes = new byte[size];
        _document.Window.GetRawBytes(address, bytes);
        return bytes;
    }

    /// <summary>
    /// Decodes the text at the caret: up to byteCount bytes, stopping at a NUL, or charCount
    /// characters. length and byteLength are the characters and bytes used.
    /// </summary>
    public string GetCurrentString(out int length, out int byteLength, int charCount, int byteCount)
    {
        long pos = _view.Selection.pos;
        // 8 bytes cover the longest character, a JIS one with its escape sequence.
        var bytes = GetBytes(pos, (int)Math.Min(Size - pos, byteCount > 0 ? byteCount : charCount * 8L));
        var decoder = StringToBinary.GetEncoding(CharEncoding).GetDecoder();
        var text = new StringBuilder();
        var chars = new char[8];
        byteLength = 0;
        for (int i = 0; i < bytes.Length && (charCount == 0 || text.Length < charCount); i++)
        {
            int n = decoder.GetChars(bytes, i, 1, chars, 0, false);
            if (n == 0)
            {
                continue;
            }
            if (charCount == 0 && chars[0] == '\0')
            {
                break;
            }
            text.Append(chars, 0, n);
            byteLength = i + 1;
        }
        length = text.Length;
        return text.ToString();
    }

    /// <summary>
    /// Inserts at address, or at the caret for -1, replacing the selection there as one undo
    /// step. bytes may be null, which only deletes the selection.
    /// </summary>
    public void InsertBytes(byte[] bytes, long address)
    {
        if (IsReadOnly)
        {
            return;
        }
        var window = _document.Window;
        var selection = _view.Selection;
        bool replace = address < 0 && selection.IsSelected;
        if (!replace && (bytes == null || bytes.Length == 0))
        {
            return;
        }
        if (address < 0)
        {
            address = replace ? selection.StartPos : selection.pos;
        }
        if (replace)
        {
            window.DeleteBytes(address, selection.EndPos - address);
        }
        if (bytes != null && bytes.Length > 0)
        {
            window.InsertBytes(new SBytes(bytes, 0, bytes.Length, false), address);
            if (replace)
            {
                window.ConcatenateDeleteAndInsertOrOver();
            }
        }
        Edited(address);
    }

    /// <summary>
    /// Overwrites at address, or at the caret for -1; past the end the data grows.
    /// </summary>
    public void OverBytes(byte[] bytes, long address)
    {
        if (IsReadOnly)
        {
            return;
        }
        if (address < 0)
        {
            address = _view.Selection.pos;
        }
        _document.Window.OverBytes(new SBytes(bytes, 0, bytes.Length, false), address);
        Edited(address);
    }

    /// <summary>
    /// With a selection: the bytes, and their hex as text. Without one: the caret's address.
    /// </summary>
    public void Copy()
    {
        var selection = _view.Selection;
        if (!selection.IsSelected)
        {
            Clipboard.SetText(selection.pos.ToString("X8"));
            return;
        }
        var bytes = GetBytes(selection.StartPos, (int)(selection.EndPos - selection.StartPos));
        var data = new DataObject();
        data.SetData(ClipboardFormat, new MemoryStream(bytes));
        data.SetText(BitConverter.ToString(bytes).Replace('-', ' '));
        Clipboard.SetDataObject(data, true);
    }

    public void Cut()
    {
        Copy();
        if (_view.Selection.IsSelected)
        {
            InsertBytes(null, -1);
        }
    }

    /// <summary>
    /// Inserts bytes copied by Copy at the caret, replacing the selection.
    /// </summary>
    public void Paste()
    {
        if (Clipboard.GetData(ClipboardFormat) is MemoryStream stream)
        {
            InsertBytes(stream.ToArray(), -1);
        }
    }

    public void Undo()
    {
        if (!IsReadOnly && _document.Window.Undo(_view.Selection))
        {
            Edited(-1);
        }
    }

    public void Redo()
    {
        if (!IsReadOnly && _document.Window.EnableRedo)
        {
            _document.Window.Redo(_view.Selection);
            Edited(-1);
        }
    }

    public void ToggleMark(long address)
    {
        _document.Marks.ToggleMark(address);
        MarksChanged(address);
    }

    public void ClearMarks()
    {
        _document.Marks.Clear();
        MarksChanged(-1);
    }

    public void JumpMark(bool forward)
    {
        long address = _document.Marks.JumpMark(_view.Selection.pos, forward);
        if (address >= 0)
        {
            Jump(address);
        }
    }

    public long GetPreviousMarkOffset(out int markIndex)
    {
        return _document.Marks.GetPreviousMarkOffset(_view.Selection.pos, out markIndex);
    }

    public long GetBetweenMarksLength(out int markIndex)
    {
        return _document.Marks.GetBetweenMarksLength(_view.Selection.pos, Size, out markIndex);
    }

    /// <summary>
    /// Highlights length bytes from address, apart from the selection; 0 clears it.
    /// </summary>
    public void SetMarkSelection(long address, long length)
    {
        _markAddress = address;
        _markLength = length;
        if (length > 0)
        {
            ScrollIntoView(address);
        }
        Redraw();
    }

    public void Jump(long address)
    {
        SetSelection(new Selection { pos = address, endPos = address });
    }

    /// <summary>
    /// Jumps from address by the unsigned value stored there: 4 bytes, or 1, 2 or 8 while Shift and
    /// that digit key are held, in the current byte order. False when the target is outside the
    /// data.
    /// </summary>
    public bool JumpRelativeAddressFromCurrentData(long address)
    {
        int size = 4;
        if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
        {
            foreach (int n in new[] { 1, 2, 8 })
            {
                if (Keyboard.IsKeyDown(Key.D0 + n))
                {
                    size = n;
                }
            }
        }
        var bytes = GetBytes(address, size);
        if (bytes == null)
        {
            return false;
        }
        if (BigEndian)
        {
            Array.Reverse(bytes);
        }
        long value = size switch
        {
            1 => bytes[0],
            2 => BitConverter.ToUInt16(bytes),
            4 => BitConverter.ToUInt32(bytes),
            _ => BitConverter.ToInt64(bytes),
        };
        long target = address + value;
        if (target < 0 || target >= Size)
        {
            return false;
        }
        Jump(target);
        return true;
    }

    public void SetSearch(byte[] bytes)
    {
        _search = bytes;
        _document.Window.SetSearch(bytes);
        InvalidateVisual();
    }

    public void SearchNext()
    {
        Search(_document.Window.SearchNext(_view.Selection));
    }

    public void SearchPrevious()
    {
        Search(_document.Window.SearchPrevious(_view.Selection));
    }

    /// <summary>
    /// Compare mode: the bytes that differ from the other window of the pair are highlighted while
    /// the shown document is one of the pair. null turns it off.
    /// </summary>
    public void SetWindowCompareTo(SBinaryCompareTo compareTo, string path)
    {
        _compareTo = compareTo;
        _lastCompareTo = compareTo ?? _lastCompareTo;
        InvalidateVisual();
    }

    public void Dispose()
    {
        foreach (var pair in _views)
        {
            pair.Key.Window.Dispose();
        }
    }

    // ---------------------------------------------------------------
    //   Layout, shared with SBinaryHeader

    internal FormattedText CreateText(string text, Brush brush)
    {
        return new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
            new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, brush,
            VisualTreeHelper.GetDpi(this).PixelsPerDip);
    }

    internal double CharWidth => CreateText("0", Brushes.Black).WidthIncludingTrailingWhitespace;
    internal double LineHeight => CreateText("0", Brushes.Black).Height;
    private int AddressDigits => Math.Max(8, Size.ToString("X").Length);
    internal double HexLeft => CharWidth * (AddressDigits + 3);
    internal double TextLeft => HexLeft + CharWidth * (BytesPerLine * 3 + 1);
    private int VisibleLines => Math.Max(1, (int)(ActualHeight / LineHeight));

    protected override int VisualChildrenCount => 1;

    protected override Visual GetVisualChild(int index) => _scrollBar;

    protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
    {
        _scrollBar.Measure(constraint);
        return new System.Windows.Size(0, 0);
    }

    protected override System.Windows.Size ArrangeOverride(System.Windows.Size arrangeBounds)
    {
        double width = SystemParameters.VerticalScrollBarWidth;
        _scrollBar.Arrange(new Rect(Math.Max(0, arrangeBounds.Width - width), 0, width, arrangeBounds.Height));
        return arrangeBounds;
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
        Redraw();
    }

    // ---------------------------------------------------------------
    //   Drawing

    protected override void OnRender(DrawingContext dc)
    {
        dc.DrawRectangle(Background ?? Brushes.White, null, new Rect(RenderSize));
        double cw = CharWidth;
        double lh = LineHeight;
        double hexLeft = HexLeft;
        double textLeft = TextLeft;
        var foreground = Foreground ?? Brushes.Black;
        var selection = _view.Selection;
        long start = _view.TopLine * BytesPerLine;
        int lines = VisibleLines + 1;
        var data = new byte[Math.Max(0, Math.Min(Size - start, (long)lines * BytesPerLine))];
        _document.Window.GetRawBytes(start, data);
        var hits = FindSearchHits(start, data.Length);
        var differences = FindDifferences(start, data);
        var texts = DecodeText(data);
        string addressFormat = "X" + AddressDigits;

        for (int line = 0; line < lines; line++)
        {
            long lineAddress = start + line * BytesPerLine;
            if (lineAddress > Size)
            {
                break;
            }
            double y = line * lh;
            var hex = new StringBuilder(" ").Append(lineAddress.ToString(addressFormat)).Append("  ");
            var text = new StringBuilder();
            for (int col = 0; col < BytesPerLine; col++)
            {
                int i = line * BytesPerLine + col;
                long address = lineAddress + col;
                if (i >= data.Length)
                {
                    break;
                }
                Brush brush = selection.HitTest(address) ? SelectionBrush
                    : address >= _markAddress && address < _markAddress + _markLength ? MarkSelectionBrush
                    : hits != null && hits[i] ? SearchBrush
                    : differences != null && differences[i] ? DifferenceBrush
                    : null;
                var hexRect = new Rect(hexLeft + col * 3 * cw, y, cw * 2, lh);
                if (brush != null)
                {
                    dc.DrawRectangle(brush, null, new Rect(hexRect.X, y, cw * 3, lh));
                    dc.DrawRectangle(brush, null, new Rect(textLeft + col * cw, y, cw, lh));
                }
                if (_document.Marks.MarksHash.Contains(address))
                {
                    dc.DrawRectangle(null, MarkPen, hexRect);
                }
                hex.Append(data[i].ToString("X2")).Append(' ');
                // Characters of one byte below 0x80 go into the line's text; others are drawn
                // one by one at the byte they begin at.
                string s = texts[i];
                bool single = s != null && s.Length == 1 && s[0] < 0x80;
                text.Append(single ? s[0] : ' ');
                if (s != null && !single)
                {
                    dc.DrawText(CreateText(s, foreground), new Point(textLeft + col * cw, y));
                }
            }
            dc.DrawText(CreateText(hex.ToString(), foreground), new Point(0, y));
            dc.DrawText(CreateText(text.ToString(), foreground), new Point(textLeft, y));
        }

        // The caret: a line before the digit in insert mode, a box around it when overwriting.
        long caretLine = selection.pos / BytesPerLine - _view.TopLine;
        int caretCol = (int)(selection.pos % BytesPerLine);
        double caretX = hexLeft + (caretCol * 3 + _nibble) * cw;
        double caretY = caretLine * lh;
        if (_showCursorLine)
        {
            dc.DrawLine(CursorLinePen, new Point(0, caretY + lh), new Point(ActualWidth, caretY + lh));
        }
        if (_showCursorVerticalLine)
        {
            dc.DrawLine(CursorLinePen, new Point(caretX, 0), new Point(caretX, ActualHeight));
            dc.DrawLine(CursorLinePen, new Point(textLeft + caretCol * cw, 0), new Point(textLeft + caretCol * cw, ActualHeight));
        }
        if (caretLine >= 0 && caretLine < lines)
        {
            if (_insertMode)
            {
                dc.DrawLine(CaretPen, new Point(caretX, caretY), new Point(caretX, caretY + lh));
            }
            else
            {
                dc.DrawRectangle(null, CaretPen, new Rect(caretX, caretY, cw, lh));
            }
            dc.DrawRectangle(null, CaretPen, new Rect(textLeft + caretCol * cw, caretY, cw, lh));
        }
    }

    /// <summary>
    /// True for the shown bytes that belong to a match of the search pattern.
    /// </summary>
    private bool[] FindSearchHits(long start, int count)
    {
        if (_search == null || _search.Length == 0 || count == 0)
        {
            return null;
        }
        int length = _search.Length;
        long from = Math.Max(0, start - length + 1);
        var bytes = new byte[Math.Min(Size, start + count + length - 1) - from];
        _document.Window.GetRawBytes(from, bytes);
        var hits = new bool[count];
        for (int i = 0; i + length <= bytes.Length; i++)
        {
            if (bytes.AsSpan(i, length).SequenceEqual(_search))
            {
                for (long a = Math.Max(from + i, start); a < Math.Min(from + i + length, start + count); a++)
                {
                    hits[a - start] = true;
                }
            }
        }
        return hits;
    }

    /// <summary>
    /// True for the shown bytes that differ from the other window of the compared pair, or that it
    /// does not have.
    /// </summary>
    private bool[] FindDifferences(long start, byte[] data)
    {
        if (_compareTo == null || !_compareTo.Windows.ContainsValue(_document.Window))
        {
            return null;
        }
        SBinaryWindow other = null;
        foreach (var window in _compareTo.Windows.Values)
        {
            if (window != _document.Window)
            {
                other = window;
            }
        }
        var bytes = new byte[data.Length];
        other.GetRawBytes(start, bytes);
        var differences = new bool[data.Length];
        for (int i = 0; i < data.Length; i++)
        {
            differences[i] = start + i >= other.Size || bytes[i] != data[i];
        }
        return differences;
    }

    /// <summary>
    /// The text in CharEncoding, by the byte each character begins at; null for the other bytes of
    /// a character. Bytes that decode to nothing printable show as '.'.
    /// </summary>
    private string[] DecodeText(byte[] data)
    {
        var encoding = (Encoding)StringToBinary.GetEncoding(CharEncoding).Clone();
        encoding.DecoderFallback = new DecoderReplacementFallback(".");
        var decoder = encoding.GetDecoder();
        var texts = new string[data.Length];
        var chars = new char[8];
        int start = 0;
        for (int i = 0; i < data.Length; i++)
        {
            int n = decoder.GetChars(data, i, 1, chars, 0, false);
            if (n == 0)
            {
                continue;
            }
            // An invalid sequence comes out as dots together with the character after it.
            if (n > 1 && !char.IsSurrogatePair(chars[n - 2], chars[n - 1]))
            {
                texts[start] = new string('.', n - 1);
                start = i;
                chars[0] = chars[n - 1];
                n = 1;
            }
            texts[start] = char.IsControl(chars[0]) ? "." : new string(chars, 0, n);
            start = i + 1;
        }
        return texts;
    }

    // ---------------------------------------------------------------
    //   Keyboard and mouse

    /// <summary>
    /// The toolbar button whose work a key does, as its tooltip names it.
    /// </summary>
    private ButtonBase GetKeyButton(Key key, bool ctrl, bool shift)
    {
        var w = MainWindow.Self;
        switch (key)
        {
            case Key.C: return ctrl ? w._copybtn : null;
            case Key.X: return ctrl ? w._cutbtn : null;
            case Key.P: return ctrl ? w._pastebtn : null;
            case Key.Z: return ctrl ? (shift ? w._redobtn : w._undobtn) : null;
            case Key.F3: return shift ? w._searchpbtn : w._searchnbtn;
            case Key.F2: return ctrl ? w._markbtn : shift ? w._markpbtn : w._marknbtn;
            case Key.Down: return ctrl ? w._marknbtn : null;
            case Key.Up: return ctrl ? w._markpbtn : null;
            case Key.F5: return w._jumpbtn;
            case Key.J: return ctrl ? w._jumpbtn : null;
            case Key.F6: return w._jump2btn;
            case Key.F7: return w._jumpoffsetbtn;
        }
        return null;
    }

    private static void Press(ButtonBase button)
    {
        if (button.IsEnabled)
        {
            button.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        bool ctrl = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
        bool shift = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
        var button = GetKeyButton(e.Key, ctrl, shift);
        if (button != null)
        {
            Press(button);
            e.Handled = true;
            return;
        }
        var selection = _view.Selection;
        // Shift moves the other end of the selection, otherwise the caret moves.
        long from = shift ? selection.endPos : selection.pos;
        long lineStart = from - from % BytesPerLine;
        long page = (long)(VisibleLines - 1) * BytesPerLine;
        long target;
        switch (e.Key)
        {
            case Key.Left: target = from - 1; break;
            case Key.Right: target = from + 1; break;
            case Key.Up: target = from - BytesPerLine; break;
            case Key.Down: target = from + BytesPerLine; break;
            case Key.PageUp: target = from - page; break;
            case Key.PageDown: target = from + page; break;
            case Key.Home: target = ctrl ? 0 : lineStart; break;
            case Key.End: target = ctrl ? Size : lineStart + BytesPerLine - 1; break;
            case Key.Insert:
                _insertMode = !_insertMode;
                InvalidateVisual();
                e.Handled = true;
                return;
            case Key.Delete:
            case Key.Back:
                if (selection.IsSelected)
                {
                    InsertBytes(null, -1);
                }
                else if (!IsReadOnly && (e.Key == Key.Delete ? selection.pos < Size : selection.pos > 0))
                {
                    long address = e.Key == Key.Delete ? selection.pos : selection.pos - 1;
                    _document.Window.DeleteBytes(address, 1);
                    Edited(address);
                }
                e.Handled = true;
                return;
            default:
                OnKey?.Invoke(this, e);
                return;
        }
        MoveCaret(target, shift);
        e.Handled = true;
    }

    /// <summary>
    /// A hex digit: the first one writes the upper half of the byte at the caret (inserting a byte
    /// in insert mode), the second the lower half, then the caret moves on.
    /// </summary>
    protected override void OnTextInput(TextCompositionEventArgs e)
    {
        if (e.Text.Length != 1 || !Uri.IsHexDigit(e.Text[0]) || IsReadOnly)
        {
            return;
        }
        e.Handled = true;
        int digit = Convert.ToInt32(e.Text, 16);
        long pos = _view.Selection.pos;
        if (_nibble == 0)
        {
            var old = GetBytes(pos, 1);
            if (_insertMode || old == null)
            {
                InsertBytes(new[] { (byte)(digit << 4) }, -1);
            }
            else
            {
                OverBytes(new[] { (byte)(digit << 4 | old[0] & 0x0F) }, -1);
            }
            _nibble = 1;
            InvalidateVisual();
            return;
        }
        var window = _document.Window;
        var b = (byte)(GetBytes(pos, 1)[0] & 0xF0 | digit);
        // The byte is completed inside the record that the first digit made.
        window.HistoryIgnore = true;
        window.OverBytes(new SBytes(new[] { b }, 0, 1, false), pos);
        window.HistoryIgnore = false;
        window.SetLastHistoryBytes(b);
        Edited(pos + 1);
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        Focus();
        if (_scrollBar.IsMouseOver)
        {
            return;
        }
        e.Handled = true;
        // A double-click toggles the mark at the caret that the first click placed.
        if (e.ClickCount == 2)
        {
            Press(MainWindow.Self._markbtn);
            return;
        }
        _pressAddress = HitTest(e.GetPosition(this), false);
        MoveCaret(_pressAddress, Keyboard.Modifiers.HasFlag(ModifierKeys.Shift));
        CaptureMouse();
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (IsMouseCaptured && e.LeftButton == MouseButtonState.Pressed)
        {
            Point point = e.GetPosition(this);
            // Over the byte where the button went down, the caret stays where the click put it.
            long address = HitTest(point, false) == _pressAddress ? _pressAddress : HitTest(point, true);
            if (address != _view.Selection.endPos)
            {
                MoveCaret(address, true);
            }
        }
    }

    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        ReleaseMouseCapture();
    }

    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        // Three lines a notch.
        _view.TopLine -= e.Delta / 40;
        _view.TopLine = Math.Max(0, _view.TopLine);
        Redraw();
        e.Handled = true;
    }

    /// <summary>
    /// The byte under the point, or with boundary the nearest byte boundary (for dragging).
    /// </summary>
    private long HitTest(Point point, bool boundary)
    {
        long line = _view.TopLine + (long)Math.Floor(point.Y / LineHeight);
        double col = point.X >= TextLeft ? (point.X - TextLeft) / CharWidth : (point.X - HexLeft) / (3 * CharWidth);
        col = Math.Clamp(boundary ? Math.Round(col) : Math.Floor(col), 0, boundary ? BytesPerLine : BytesPerLine - 1);
        return Math.Clamp(line * BytesPerLine + (long)col, 0, Size);
    }

    // ---------------------------------------------------------------
    //   Helpers

    private void MoveCaret(long address, bool extend)
    {
        var selection = _view.Selection.Clone();
        selection.endPos = address;
        if (!extend)
        {
            selection.pos = address;
        }
        SetSelection(selection, Math.Max(0, address));
    }

    /// <summary>
    /// Keeps the selection inside the data, shows the address and reports the move.
    /// </summary>
    private void SetSelection(Selection selection, long scrollTo = -1)
    {
        selection = selection.Clone();
        selection.pos = Math.Clamp(selection.pos, 0, Size);
        selection.endPos = Math.Clamp(selection.endPos, 0, Size);
        _view.Selection = selection;
        _nibble = 0;
        ScrollIntoView(scrollTo < 0 ? selection.pos : scrollTo);
        Redraw();
        CursorMoved?.Invoke(this, Selection);
    }

    private void ScrollIntoView(long address)
    {
        long line = address / BytesPerLine;
        if (line < _view.TopLine)
        {
            _view.TopLine = line;
        }
        else if (line >= _view.TopLine + VisibleLines)
        {
            _view.TopLine = line - VisibleLines + 1;
        }
    }

    /// <summary>
    /// Keeps the scroll position inside the data and updates the scroll bar and the header.
    /// </summary>
    private void Redraw()
    {
        long max = Math.Max(0, Size / BytesPerLine + 1 - VisibleLines);
        _view.TopLine = Math.Clamp(_view.TopLine, 0, max);
        _scrollBar.Maximum = max;
        _scrollBar.ViewportSize = VisibleLines;
        _scrollBar.LargeChange = VisibleLines;
        _scrollBar.Value = _view.TopLine;
        Header?.InvalidateVisual();
        InvalidateVisual();
    }

    /// <summary>
    /// After an edit, an undo or a redo: the caret goes to address (-1 keeps the selection the
    /// replay left), and the document is updated.
    /// </summary>
    private void Edited(long address)
    {
        _isUpdated = true;
        SetSelection(address < 0 ? _view.Selection : new Selection { pos = address, endPos = address });
        Changed?.Invoke(this);
    }

    private void MarksChanged(long address)
    {
        _document.Marks.Update();
        OnChangeMark?.Invoke(address);
        InvalidateVisual();
        NotifyMoveCursor();
    }

    private void Search(Selection hit)
    {
        if (hit != null)
        {
            SetSelection(hit);
        }
        OnSearch?.Invoke(this, hit != null);
    }

    private DocumentContent FindDocument(string path)
    {
        foreach (var pair in _views)
        {
            if (pair.Key.Path == path)
            {
                return pair.Key;
            }
        }
        return null;
    }

    /// <summary>
    /// Gives a reloaded document its new window, also in the compared pair.
    /// </summary>
    private void ReplaceWindow(DocumentContent document, SBinaryWindow window)
    {
        if (_lastCompareTo != null)
        {
            foreach (var key in _lastCompareTo.Windows.Keys.ToList())
            {
                if (_lastCompareTo.Windows[key] == document.Window)
                {
                    _lastCompareTo.Windows[key] = window;
                }
            }
        }
        document.Window.Dispose();
        document.Window = window;
    }

    private static T Frozen<T>(T freezable) where T : Freezable
    {
        freezable.Freeze();
        return freezable;
    }
}
