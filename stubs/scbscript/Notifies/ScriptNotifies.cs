// Stands in for scbscript.Notifies.ScriptNotifies of the author's script engine (not in the
// repository): the errors a script reported.
namespace scbscript.Notifies;

public class ScriptNotifies
{
    public List<ScriptNotify> ErrorList { get; } = new();

    public int ErrorCount => ErrorList.Count;
}
