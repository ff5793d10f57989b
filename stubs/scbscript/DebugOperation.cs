// Stands in for scbscript.DebugOperation of the author's script engine (not in the repository): how
// the debugger starts.
namespace scbscript;

public enum DebugOperation
{
    StepIn,
}
