// Stands in for SSys.SDialog from the author's SSys library (not in the repository).
// Written from its callers in SxBinary: the base of its dialogs and tool windows (SettingsView,
// OutputDialog, SaveConfirmDialog, SelectFileWindow, StructureWindow) and of SMessageBox and InputDialog.
using System.Windows;
using System.Windows.Input;

namespace SSys;

public class SDialog : SWindow
{
    /// <summary>
    /// True (the default) lets the Escape key close the dialog without a result, so that ShowDialog
    /// returns false.
    /// </summary>
    public bool DefaultReturnFalse { get; set; } = true;

    /// <summary>
    /// A modal dialog built in code: sized to its content, centred on the active window.
    /// </summary>
    protected void SetUpModal(string title)
    {
        Title = title;
        SizeToContent = SizeToContent.WidthAndHeight;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        Owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
        WindowStartupLocation = Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (!e.Handled && DefaultReturnFalse && e.Key == Key.Escape)
        {
            e.Handled = true;
            Close();
        }
    }
}
