// Stands in for SSys.SWindow from the author's SSys library (not in the repository).
// Written from its callers in SxBinary: MainWindow and, through SDialog, every dialog and tool window,
// which call Initialize from their Loaded handlers and may turn the minimise button off.
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace SSys;

public class SWindow : Window
{
    private const int GWL_STYLE = -16;
    private const int WS_MINIMIZEBOX = 0x20000;

    [DllImport("user32.dll")]
    private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll")]
    private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

    /// <summary>
    /// False turns the window's minimise button off when Initialize runs.
    /// </summary>
    public bool IsMinimizeButtonEnabled { get; set; } = true;

    /// <summary>
    /// The common set-up, called once the window has its handle (from Loaded). Derived windows add
    /// their own set-up after calling this.
    /// </summary>
    public virtual void Initialize()
    {
        if (!IsMinimizeButtonEnabled)
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_MINIMIZEBOX);
        }
    }
}
