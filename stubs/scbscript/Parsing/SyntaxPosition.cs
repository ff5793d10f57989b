// Stands in for scbscript.Parsing.SyntaxPosition of the author's script engine (not in the
// repository): a position in a script file.
namespace scbscript.Parsing;

public class SyntaxPosition
{
    public string File { get; set; }

    public int Line { get; set; }

    public int Column { get; set; }
}
