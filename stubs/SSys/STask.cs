// Stands in for SSys.STask from the author's SSys library (not in the repository).
// Written from its callers: CalcTextBox and SxBinary, which reach the UI from timers, the pipe thread
// and worker threads.
using System.Windows;

namespace SSys;

public static class STask
{
    /// <summary>
    /// Runs the action on the application's UI thread and returns when it has run.
    /// </summary>
    public static void RunOnUIThread(Action action)
    {
        Application.Current.Dispatcher.Invoke(action);
    }
}
