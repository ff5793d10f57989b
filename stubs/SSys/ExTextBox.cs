// Stands in for SSys.ExTextBox from the author's SSys library (not in the repository).
// Written from its callers: CalcTextBox (CalcTextBox derives from it) and SxBinary
// (MainWindow's value fields, SettingsView's path fields): a text box that validates its text as it changes.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SSys;

public class ExTextBox : TextBox
{
    /// <summary>
    /// Returns null to accept the text, "" to accept it silently, or a message to reject it.
    /// </summary>
    public delegate string ValidationDelegate(object sender, string text);

    /// <summary>
    /// Raised each time the text changes.
    /// </summary>
    public event ValidationDelegate Validation;

    /// <summary>
    /// True while a Validation handler rejects the current text.
    /// </summary>
    public bool HasError { get; private set; }

    private ControlAdorner _errorAdorner;
    private TextBlock _errorText;

    protected override void OnTextChanged(TextChangedEventArgs e)
    {
        base.OnTextChanged(e);
        OnTextChanged(this, e);
    }

    /// <summary>
    /// Validates the current text: every handler is asked in turn and the first message rejects it.
    /// The message is shown under the box until the text is accepted.
    /// </summary>
    protected void OnTextChanged(object sender, TextChangedEventArgs e)
    {
        string message = null;
        if (Validation != null)
        {
            foreach (ValidationDelegate handler in Validation.GetInvocationList())
            {
                message = handler(sender, Text);
                if (!string.IsNullOrEmpty(message))
                    break;
            }
        }

        HasError = !string.IsNullOrEmpty(message);
        if (HasError)
        {
            if (_errorAdorner == null)
            {
                _errorText = new TextBlock { Foreground = Brushes.White };
                _errorAdorner = new ControlAdorner(this, true, false)
                {
                    Content = new Border { Background = Brushes.Firebrick, Padding = new Thickness(4, 1, 4, 1), Child = _errorText }
                };
            }
            _errorText.Text = message;
            _errorAdorner.TopOffset = ActualHeight;
            _errorAdorner.Show();
        }
        else
        {
            _errorAdorner?.Hide();
        }
    }
}
