// Stands in for scbscript.SVariable of the author's script engine (not in the repository): a named
// global holding an integer or a hash.
namespace scbscript;

public class SVariable
{
    public SVariable(Script script, string name, long value)
    {
        Name = name;
        Value = new SValue(script, value);
    }

    /// <summary>
    /// A hash variable; each member becomes a key (its name) and a value in the hash.
    /// </summary>
    public SVariable(Script script, string name, Dictionary<string, SVariable> members)
    {
        Name = name;
        var hash = new Dictionary<SValue, SValue>();
        foreach (var member in members)
            hash[new SValue(script, member.Key)] = member.Value.Value;
        Value = new SValue(hash);
    }

    public string Name { get; }

    public SValue Value { get; }
}
