// Stands in for scbscript.OutputDelegateManager of the author's script engine (not in the
// repository): where a script's notices, warnings and errors are sent.
namespace scbscript;

public class OutputDelegateManager
{
    private readonly List<Action<string>> _error = new();

    // No script runs, so nothing is ever noticed or warned of.
    public void AddNotifyDelegate(Action<string> d)
    {
    }

    public void AddWarningDelegate(Action<string> d)
    {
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
