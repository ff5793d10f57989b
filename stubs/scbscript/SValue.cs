// Stands in for scbscript.SValue of the author's script engine (not in the repository): a script
// value (an integer, a string or a hash) that compares by value.
using System.Globalization;
using scbscript.Parsing;

namespace scbscript;

public class SValue
{
    public SValue(Script script, long value)
    {
        Value = value;
    }

    public SValue(Script script, string value)
    {
        Value = value;
    }

    internal SValue(Dictionary<SValue, SValue> hash)
    {
        Hash = hash;
    }

    /// <summary>
    /// A long, a double or a string; null for a hash.
    /// </summary>
    public object Value { get; }

    public long Integer => Value is double d ? (long)d : Convert.ToInt64(Value, CultureInfo.InvariantCulture);

    /// <summary>
    /// The elements of an array value; no value of this stand-in is an array.
    /// </summary>
    public SValue[] Array => null;

    public Dictionary<SValue, SValue> Hash { get; }

    /// <summary>
    /// Scripting is not available, so no value is a function: the call fails as a script error.
    /// </summary>
    public SValue CallFunction(Interpreter interpreter, SValue[] args, object thisObject)
    {
        throw new DebuggerException("Scripting is not available.", new SyntaxPosition());
    }

    public override bool Equals(object obj)
    {
        return obj is SValue other && Equals(Value, other.Value) && Hash == other.Hash;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Value, Hash);
    }
}
