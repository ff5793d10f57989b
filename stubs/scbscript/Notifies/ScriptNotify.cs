// Stands in for scbscript.Notifies.ScriptNotify of the author's script engine (not in the
// repository): one reported error, with its file and line.
namespace scbscript.Notifies;

public class ScriptNotify
{
    public ScriptNotify(string path, int startLine, string originalMessage)
    {
        Path = path;
        StartLine = startLine;
        OriginalMessage = originalMessage;
    }

    public string Path { get; }

    public int StartLine { get; }

    public string OriginalMessage { get; }
}
