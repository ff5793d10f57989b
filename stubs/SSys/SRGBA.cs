// Stands in for SSys.SRGBA from the author's SSys library (not in the repository).
// Written from its caller in SxBinary (MainWindow.ScriptOutputLine): a colour read from text such as
// "#EEE", and its brush.
using System.Windows.Media;

namespace SSys;

public class SRGBA
{
    private readonly Color _color;

    private SRGBA(Color color)
    {
        _color = color;
    }

    /// <summary>
    /// The colour written in the value's text: "#RGB", "#ARGB", "#RRGGBB", "#AARRGGBB" or a colour name.
    /// </summary>
    public static SRGBA FromObject(object value)
    {
        return new SRGBA((Color)ColorConverter.ConvertFromString(value.ToString()));
    }

    /// <summary>
    /// A frozen brush of the colour, usable from any thread.
    /// </summary>
    public Brush Brush
    {
        get
        {
            var brush = new SolidColorBrush(_color);
            brush.Freeze();
            return brush;
        }
    }
}
