using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SxBinary;

/// <summary>
/// A read-out under the editor. It shows Address in hex and decimal, labelled by what it measures,
/// which follows from the mark indexes that were set:
/// none: the caret address;
/// MarkOffset: the offset from that mark;
/// MarkOffset and MarkOffset2: the distance between the two marks, where -1 stands for the start of
/// the data and the mark count for its end.
/// Marks are shown numbered from 1. Nothing is shown until Address is first set.
/// </summary>
public class SAddressDisplay : Control
{
    private long _address;
    private int _markOffset;
    private int _markOffset2;
    private bool _hasAddress;
    private bool _hasMarkOffset;
    private bool _hasMarkOffset2;

    // Space between the border of the read-out and its text.
    private const double PaddingX = 4;
    private const double PaddingY = 1;

    public SBinaryEdit Edit { get; set; }

    public long Address
    {
        get => _address;
        set
        {
            _address = value;
            _hasAddress = true;
            Refresh();
        }
    }

    /// <summary>
    /// The index of the mark the value is measured from; -1 is the start of the data.
    /// </summary>
    public int MarkOffset
    {
        get => _markOffset;
        set
        {
            _markOffset = value;
            _hasMarkOffset = true;
            Refresh();
        }
    }

    /// <summary>
    /// The index of the mark the distance is measured to; the mark count is the end of the data.
    /// </summary>
    public int MarkOffset2
    {
        get => _markOffset2;
        set
        {
            _markOffset2 = value;
            _hasMarkOffset2 = true;
            Refresh();
        }
    }

    private void Refresh()
    {
        InvalidateMeasure();
        InvalidateVisual();
    }

    private string GetText()
    {
        if (!_hasAddress)
        {
            return string.Empty;
        }
        string value = $"{_address:X8}h ({_address})";
        if (_hasMarkOffset2)
        {
            return $"{GetMarkName(_markOffset)} - {GetMarkName(_markOffset2)} : {value}";
        }
        if (_hasMarkOffset)
        {
            return $"{GetMarkName(_markOffset)} + {value}";
        }
        return MainWindow.GetStr("Address", "アドレス") + $" : {value}";
    }

    private string GetMarkName(int index)
    {
        if (index < 0)
        {
            return MainWindow.GetStr("Top", "先頭");
        }
        if (index >= Edit.Document.Marks.Marks.Count)
        {
            return MainWindow.GetStr("End", "末尾");
        }
        return $"#{index + 1}";
    }

    private FormattedText CreateFormattedText()
    {
        return new FormattedText(GetText(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
            new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize,
            Foreground ?? SystemColors.ControlTextBrush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
    }

    protected override Size MeasureOverride(Size constraint)
    {
        if (!_hasAddress)
        {
            return new Size(0, 0);
        }
        var text = CreateFormattedText();
        return new Size(text.WidthIncludingTrailingWhitespace + PaddingX * 2, text.Height + PaddingY * 2);
    }

    protected override void OnRender(DrawingContext dc)
    {
        var rect = new Rect(0, 0, ActualWidth, ActualHeight);
        if (Background != null)
        {
            dc.DrawRectangle(Background, null, rect);
        }
        if (!_hasAddress)
        {
            return;
        }
        dc.DrawRectangle(null, new Pen(BorderBrush ?? SystemColors.ControlDarkBrush, 1),
            new Rect(0.5, 0.5, Math.Max(0, ActualWidth - 1), Math.Max(0, ActualHeight - 1)));
        dc.DrawText(CreateFormattedText(), new Point(PaddingX, PaddingY));
    }
}
