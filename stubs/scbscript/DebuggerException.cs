// Stands in for scbscript.DebuggerException of the author's script engine (not in the repository):
// an error raised inside a script call, with the script position it happened at.
using scbscript.Parsing;

namespace scbscript;

public class DebuggerException : Exception
{
    public DebuggerException(string message, SyntaxPosition syntax) : base(message)
    {
        Syntax = syntax;
    }

    public SyntaxPosition Syntax { get; }
}
