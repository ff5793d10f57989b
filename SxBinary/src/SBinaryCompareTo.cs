using System.Collections.Generic;

namespace SxBinary;

/// <summary>
/// The two documents being compared, their windows keyed by path. The editor showing one of them
/// highlights the bytes that differ from the other.
/// </summary>
public class SBinaryCompareTo
{
    public SBinaryCompareTo(string path1, SBinaryWindow window1, string path2, SBinaryWindow window2)
    {
        Windows.Add(path1, window1);
        Windows.Add(path2, window2);
    }

    /// <summary>
    /// MainWindow re-keys an entry when a compared document is saved under a new name.
    /// </summary>
    public Dictionary<string, SBinaryWindow> Windows { get; } = new Dictionary<string, SBinaryWindow>();
}
