// Stands in for scbscript.Script, the author's script engine (not in the repository). A plain
// stand-in: no script language is provided. It keeps the globals that SxBinary sets, defines no
// functions, and refuses any non-empty script section with "Scripting is not available.".
using scbscript.Notifies;

namespace scbscript;

public class Script
{
    private readonly Dictionary<string, SVariable> _globals = new();

    public Script(string regionCode, string[] args)
    {
    }

    public OutputDelegateManager OutputDelegateManager { get; } = new();

    public ScriptNotifies Notifies { get; } = new();

    /// <summary>
    /// The functions the script defines: always none.
    /// </summary>
    public Dictionary<string, SValue> GlobalFunctions { get; } = new();

    public void AddGlobalVariable(SVariable variable)
    {
        _globals[variable.Name] = variable;
    }

    /// <summary>
    /// The value of the global; null if there is none of that name.
    /// </summary>
    public SValue GetGlobalVariable(string name)
    {
        return _globals.TryGetValue(name, out var variable) ? variable.Value : null;
    }

    /// <summary>
    /// Takes the script section. Scripting is not available, so a section with any non-blank line
    /// is reported as one error at that line. Returns the error count.
    /// </summary>
    public int SetScriptCodeFromLines(string path, List<string> lines)
    {
        for (int i = 0; i < lines.Count; i++)
        {
            if (!string.IsNullOrWhiteSpace(lines[i]))
            {
                Notifies.ErrorList.Add(new ScriptNotify(path, i + 1, "Scripting is not available."));
                return Notifies.ErrorCount;
            }
        }
        return Notifies.ErrorCount;
    }

    /// <summary>
    /// There is nothing to parse: 0 errors.
    /// </summary>
    public int Parse()
    {
        return 0;
    }

    /// <summary>
    /// Records the error and sends it to the error outputs.
    /// </summary>
    public void OutErrorString(string message)
    {
        Notifies.ErrorList.Add(new ScriptNotify(null, 0, message));
        OutputDelegateManager.OutError(message);
    }
}
