// Stands in for scbscript.Interpreter of the author's script engine (not in the repository). With
// no script language there is no script body to run and no debugger to open: Run succeeds at once.
namespace scbscript;

public class Interpreter
{
    public Interpreter(Script script, bool debugMode, object option)
    {
    }

    public string DebuggerTitle { get; set; }

    public Action OnDebuggerClosed { get; set; }

    public DebugOperation DebugOperation { get; set; }

    public bool Run(bool flag)
    {
        return true;
    }
}
