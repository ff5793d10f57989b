// Stands in for SSys.ControlAdorner from the author's SSys library (not in the repository).
// Written from its callers: CalcTextBox (the result popup beside a CalcTextBox) and SxBinary
// (the hint over the search box): an element shown in the adorner layer at an offset from another element.
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace SSys;

public class ControlAdorner : Adorner
{
    private readonly bool _sizeToContent;
    private AdornerLayer _layer;
    private UIElement _content;
    private double _leftOffset;
    private double _topOffset;

    /// <summary>
    /// The adorner starts hidden. With sizeToContent the content gets its own desired size, otherwise the
    /// size of the adorned element; isHitTestVisible false lets the mouse pass through it.
    /// </summary>
    public ControlAdorner(UIElement adornedElement, bool sizeToContent, bool isHitTestVisible)
        : base(adornedElement)
    {
        _sizeToContent = sizeToContent;
        IsHitTestVisible = isHitTestVisible;
        Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// The element shown.
    /// </summary>
    public UIElement Content
    {
        get { return _content; }
        set
        {
            if (_content != null)
                RemoveVisualChild(_content);
            _content = value;
            if (_content != null)
                AddVisualChild(_content);
            InvalidateMeasure();
        }
    }

    /// <summary>
    /// Position of the content relative to the adorned element's top-left corner.
    /// </summary>
    public double LeftOffset
    {
        get { return _leftOffset; }
        set { _leftOffset = value; InvalidateArrange(); }
    }

    public double TopOffset
    {
        get { return _topOffset; }
        set { _topOffset = value; InvalidateArrange(); }
    }

    /// <summary>
    /// Shows the content. The adorner joins the adorned element's adorner layer the first time it is
    /// shown. Every caller passes false or nothing for the flag.
    /// </summary>
    public void Show(bool animate = false)
    {
        if (_layer == null)
        {
            _layer = AdornerLayer.GetAdornerLayer(AdornedElement);
            if (_layer == null)
                return;
            _layer.Add(this);
        }
        Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Hides the content. Every caller passes false or nothing for the flag.
    /// </summary>
    public void Hide(bool animate = false)
    {
        Visibility = Visibility.Collapsed;
    }

    protected override int VisualChildrenCount => _content == null ? 0 : 1;

    protected override Visual GetVisualChild(int index)
    {
        return _content;
    }

    protected override Size MeasureOverride(Size constraint)
    {
        _content?.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        return AdornedElement.RenderSize;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        if (_content != null)
        {
            Size size = _sizeToContent ? _content.DesiredSize : AdornedElement.RenderSize;
            _content.Arrange(new Rect(new Point(_leftOffset, _topOffset), size));
        }
        return finalSize;
    }
}
