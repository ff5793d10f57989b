using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SxBinary;

/// <summary>
/// The column header above the editor: the byte offsets 00 to 0F over the hex bytes and 0 to F
/// over the text, placed by the editor's layout. The editor redraws it when its layout changes.
/// </summary>
public class SBinaryHeader : Control
{
    private SBinaryEdit _edit;

    public SBinaryEdit Edit
    {
        get => _edit;
        set
        {
            _edit = value;
            InvalidateMeasure();
            InvalidateVisual();
        }
    }

    protected override Size MeasureOverride(Size constraint)
    {
        return new Size(0, _edit == null ? 0 : _edit.LineHeight);
    }

    protected override void OnRender(DrawingContext dc)
    {
        dc.DrawRectangle(Background ?? SystemColors.ControlBrush, null, new Rect(RenderSize));
        if (_edit == null)
        {
            return;
        }
        var hex = new StringBuilder();
        var text = new StringBuilder();
        for (int i = 0; i < 16; i++)
        {
            hex.Append(i.ToString("X2")).Append(' ');
            text.Append(i.ToString("X"));
        }
        var brush = Foreground ?? SystemColors.ControlTextBrush;
        dc.DrawText(_edit.CreateText(hex.ToString(), brush), new Point(_edit.HexLeft, 0));
        dc.DrawText(_edit.CreateText(text.ToString(), brush), new Point(_edit.TextLeft, 0));
    }
}
