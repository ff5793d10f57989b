using System;
using System.IO;

namespace SxBinary;

/// <summary>
/// One open document (one tab): its path, its data and its marks.
/// </summary>
public class DocumentContent
{
    private string _path;

    /// <summary>
    /// Marks is assigned before Path, so the first Path registers the marks under it.
    /// </summary>
    public DocumentContent(string path, SBinaryWindow window, MarksNode marks)
    {
        Window = window;
        Marks = marks;
        Path = path;
        // The empty document shown after the last tab closes has no file to take the time from.
        if (path.Length > 0)
        {
            UpdateLastModified();
        }
    }

    /// <summary>
    /// A new path re-keys the document's marks to it, as after Save As.
    /// </summary>
    public string Path
    {
        get => _path;
        set
        {
            _path = value;
            MarksManager.Self.UpdateMarksNodePath(Marks, value);
        }
    }

    /// <summary>
    /// The file's write time when it was last loaded, saved or checked. It is taken the same way
    /// as the external-change check takes it, so an unchanged file compares equal.
    /// </summary>
    public DateTime LastModified { get; private set; }

    public bool IsUpdated { get; set; }

    public MarksNode Marks { get; set; }

    public SBinaryWindow Window { get; set; }

    public void UpdateLastModified()
    {
        LastModified = new FileInfo(_path).LastWriteTime;
    }
}
