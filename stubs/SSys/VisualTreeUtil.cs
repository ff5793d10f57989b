// Stands in for SSys.VisualTreeUtil from the author's SSys library (not in the repository).
// Written from its callers: CalcTextBox and SxBinary, which take the TextBlock out of a popup's Border.
using System.Windows;
using System.Windows.Media;

namespace SSys;

public static class VisualTreeUtil
{
    /// <summary>
    /// The first descendant of root (depth first, root excluded) that is of the given type; null when
    /// there is none.
    /// </summary>
    public static DependencyObject FindFirstChild(DependencyObject root, Type type)
    {
        int count = VisualTreeHelper.GetChildrenCount(root);
        for (int i = 0; i < count; i++)
        {
            var child = VisualTreeHelper.GetChild(root, i);
            if (type.IsInstanceOfType(child))
                return child;
            var found = FindFirstChild(child, type);
            if (found != null)
                return found;
        }
        return null;
    }
}
