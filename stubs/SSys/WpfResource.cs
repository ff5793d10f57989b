// Stands in for SSys.WpfResource from the author's SSys library (not in the repository).
// Written from its callers: CalcTextBox (the result popup) and SxBinary (the search hint), which
// build an element from a template kept in a XAML resource dictionary.
using System.Windows;

namespace SSys;

public static class WpfResource
{
    /// <summary>
    /// Loads the resource dictionary at uri into the owner's resources, finds the template under key
    /// through the owner and returns the root of a new instance of it.
    /// </summary>
    public static T LoadXamlControlTemplate<T>(Uri uri, string key, FrameworkElement owner)
    {
        owner.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = uri });
        var template = (FrameworkTemplate)owner.FindResource(key);
        return (T)(object)template.LoadContent();
    }
}
