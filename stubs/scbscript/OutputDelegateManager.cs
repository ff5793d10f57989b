// Stands in for scbscript.OutputDelegateManager of the author's script engine (not in the
// repository): where a script's notices, warnings and errors are sent.
namespace scbscript;

public class OutputDelegateManager
{
    private readonly List<Action<string>> _notify = new();
    private readonly List<Action<string>> _warning = new();
    private readonly List<Action<string>> _error = new();

    public void AddNotifyDelegate(Action<string> d)
    {
        _notify.Add(d);
    }

    public void AddWarningDelegate(Action<string> d)
    {
        _warning.Add(d);
    }

    public void AddErrorDelegate(Action<string> d)
    {
        _error.Add(d);
    }

    internal void OutError(string message)
    {
        foreach (var d in _error)
            d(message);
    }
}
