/*
 * Evaluates the typed text as a calculator expression and shows the result in a small adorner
 * popup to the right of the box while it has keyboard focus. OnLoaded builds the popup and a 100
 * ms timer, and the constructor hooks OnValidation to the base Validation event. OnValidation runs
 * the calculator on each text, stores the result string, and raises ChangedValidation when
 * validity flips. The typed result properties parse that stored string. Until Loaded has run,
 * validation accepts any text and changes nothing.
 */
using cssys;
using CsCalcLib;
using SSys;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CalcTextBox
{
    public class CalcTextBox : ExTextBox
    {
        /// <summary>
        /// Static, so every CalcTextBox shares one calculator: variables and functions added
        /// through any box apply to all of them.
        /// </summary>
        protected static CalcMain _calcMain = new CalcMain();

        protected ControlAdorner _adorner = null;
        protected TextBlock _result;
        /// <summary>
        /// Result string read by the *Result properties; null or empty means no result, so they
        /// return null or 0.
        /// </summary>
        protected string _value = null;
        protected Timer         _timer;
        /// <summary>
        /// Ticks left before auto-hide; the timer decrements it and hides the popup when it reaches
        /// zero.
        /// </summary>
        protected int _timerCount = 0;

        /// <summary>
        /// Counted in 100 ms timer ticks: the default 15 hides the popup about 1.5 s after the last
        /// result was shown.
        /// </summary>
        public int  AutoHideTimer { get; set; } = 15;
        public bool ShowResultHex { get; set; } = false;

        /// <summary>
        /// Last validity reported, so ChangedValidation fires only on a change and not on every
        /// keystroke.
        /// </summary>
        bool _isValid = false;

        public CalcTextBox()
        {
            Loaded += OnLoaded;
            Unloaded += (s, e) => _timer?.Dispose();
            Validation += OnValidation;
        }

        /// <summary>
        /// Return null or an empty string to accept the text, or any other string as the error. On
        /// success v holds the result and may be changed, which alters only the popup text, not
        /// _value.
        /// </summary>
        public delegate string CalcValidationDelegate(object sender, string text, ref decimal v);
        public CalcValidationDelegate   CalcValidation { get; set; }


        public enum InputTypes { String, DateTime, Date, Number };

        public              InputTypes  InputType { get { return (InputTypes)GetValue(InputTypeProperty); } set { SetValue(InputTypeProperty, value); } }
        public static DependencyProperty InputTypeProperty = DependencyProperty.Register("InputType", typeof(InputTypes), typeof(CalcTextBox), new PropertyMetadata(InputTypes.String));

        /// <summary>
        /// Hides an inherited Location with a static one, so setting it on any box changes the
        /// location used by every SDate.
        /// </summary>
        public static new cssys.SDate.LocationType        Location { get { return SDate.Location; } set { SDate.Location = value; } }
        public static   string   LocationString { get { return SDate.LocationString; } set { SDate.LocationString = value; } }

        public static void AddFunctions(Type type)
        {
            CalcMain.AddFunctions(type);
        }

        /// <summary>
        /// Reads and replaces the shared calculator's table, so replacing it affects all boxes.
        /// </summary>
        public Dictionary<string, CalcMain.IValue> Variables { get => _calcMain.Variables; set => _calcMain.Variables = value; }

        public void AddVariable(string id, int value)
        {
            _calcMain.AddVariable(id, value);
        }
        public void AddVariable(string id, long value)
        {
            _calcMain.AddVariable(id, value);
        }
        public void AddVariable(string id, double value)
        {
            _calcMain.AddVariable(id, value);
        }
        public void AddVariable(string id, SDate value)
        {
            _calcMain.AddVariable(id, value);
        }
        public void AddVariable(string id, Func<string, object> action)
        {
            _calcMain.AddVariable(id, action);
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            _adorner = new ControlAdorner((UIElement)sender, true, false);
            Border border = WpfResource.LoadXamlControlTemplate<Border>(cssys.Resource.Uri("CalcTextBox", "resources/Resource.xaml"), "calcTextBox_Result", this);
            _result = (TextBlock)VisualTreeUtil.FindFirstChild(border, typeof(TextBlock));
            _adorner.Content = border;
            _result.Text = "";

            _timer?.Dispose();
            // Runs on a thread-pool thread every 100 ms from a 100 ms start. The > 0 check skips
            // the decrement when idle, and only the tick that brings the count to zero hides the
            // popup, on the UI thread.
            _timer = new Timer(f =>
            {
                if(_timerCount > 0)
                {
                    if (Interlocked.Decrement(ref _timerCount) == 0)
                    {
                        STask.RunOnUIThread(() =>
                        {
                            _adorner.Hide(false);
                        });
                    }
                }
            }, null, 100, 100);

            if(Text.Length == 0)
            {
                _adorner.Hide(false);
                _result.Text = "";
            }
            else
            {
                _adorner.Hide(false);
            }
        }

        public string StringResult
        {
            get
            {
                if (this._value == null || this._value.Length == 0)
                    return null;
                return this._value;
            }
        }
        public int IntResult
        {
            get
            {
                if (this._value == null || this._value.Length == 0)
                    return 0;
                // Parsed as double and then cast, so "3.7" gives 3, truncating toward zero.
                return (int)double.Parse(this._value);
            }
        }
        public uint UIntResult
        {
            get
            {
                if (this._value == null || this._value.Length == 0)
                    return 0;
                return (uint)double.Parse(this._value);
            }
        }
        public long LongResult
        {
            get
            {
                if (this._value == null || this._value.Length == 0)
                    return 0;
                return (long)double.Parse(this._value);
            }
        }
        public ulong ULongResult
        {
            get
            {
                if (this._value == null || this._value.Length == 0)
                    return 0;
                return (ulong)double.Parse(this._value);
            }
        }
        public float FloatResult
        {
            get
            {
                if (this._value == null || this._value.Length == 0)
                    return 0;
                return float.Parse(this._value);
            }
        }
        public double DoubleResult
        {
            get
            {
                if (this._value == null || this._value.Length == 0)
                    return 0;
                return double.Parse(this._value);
            }
        }
        public DateTime? DateTimeResult
        {
            get
            {
                if (this._value == null || this._value.Length == 0)
                    return null;
                try
                {
                    // A string SDate cannot parse gives null instead of an exception.
                    return new SDate(this._value).Date;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
        public SDate DateResult
        {
            get
            {
                if (this._value == null || this._value.Length == 0)
                    return null;
                try
                {
                    return new SDate(this._value);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }


        /// <summary>
        /// Called through the Validation event; a null return accepts the text and a string is the
        /// error message.
        /// </summary>
        public string OnValidation(object sender, string text)
        {
            // Before OnLoaded there is no popup, so all text is accepted and _value is left
            // unchanged.
            if (_adorner == null)
                return null;

            // Empty text is valid input that clears the result, so the *Result properties then
            // return null or 0.
            if (text.Length == 0)
            {
                _adorner.Hide(false);
                _result.Text = _value = "";
                if (_isValid)
                {
                    _isValid = false;
                    if (ChangedValidation != null) ChangedValidation(this, _isValid);
                }
                return null;
            }

            // Error and the results are read from the shared calculator just after this call, so
            // they belong to this text.
            _calcMain.Calculate(text);
            if (_calcMain.Error != null)
            {
                // When the calculator fails, the delegate gets a chance to accept the text. Here v
                // is only a placeholder of 1. An empty string accepts the text but leaves _value and
                // the popup as they were. Otherwise the result is cleared, and the delegate's string,
                // or the calculator's error when it gives null, becomes the error.
                string s = null;
                if (CalcValidation != null)
                {
                    decimal v = 1;
                    s = CalcValidation(this, text, ref v);
                    if (s != null && s.Length == 0)
                        return null;
                }
                _adorner.Hide(false);
                _result.Text = _value = "";
                if (_isValid)
                {
                    _isValid = false;
                    if (ChangedValidation != null) ChangedValidation(this, _isValid);
                }
                return s ?? _calcMain.Error;
            }

            switch (InputType)
            {
            case InputTypes.String:

                break;
            case InputTypes.Number:
                break;
            }

            try
            {
                // Any exception in this block, from reading the result or from the delegate,
                // becomes the returned error message.
                decimal v = _calcMain.ResultDecimal.Value;
                if (CalcValidation != null)
                {
                    // A non-empty string rejects the text and leaves the previous _value and popup
                    // in place.
                    var s = CalcValidation(this, text, ref v);
                    if (s != null)
                    {
                        if (s.Length > 0)
                            return s;
                        s = null;
                    }
                }

                // _value and the popup are updated only while focused; without focus _value keeps
                // its earlier result.
                if (IsKeyboardFocused)
                {
                    var            r  = VisualTreeHelper.GetDescendantBounds(this);
                    _value = _calcMain.ResultString;

                    if (ShowResultHex == false)
                    {
                        _result.Text = v.ToString();
                    }
                    else
                    {
                        // Hex shows the truncated integer part, so 255.9 displays as FF.
                        _result.Text = ((long)v).ToString("X");
                    }

                    // Places the popup 4 units past the right edge of the box's drawn bounds.
                    _adorner.LeftOffset = r.Width + 4;
                    _adorner.TopOffset = 0;
                    _adorner.Show(false);
                    // Restarts the countdown, so the popup stays up while the user keeps typing
                    // valid text.
                    _timerCount = AutoHideTimer;
                }
                else
                {
                    _adorner.Hide(false);
                }

                if (_isValid == false)
                {
                    _isValid = true;
                    if (ChangedValidation != null) ChangedValidation(this, _isValid);
                }
            }
            catch (Exception error)
            {
                return error.Message;
            }

            return null;
        }
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // Runs the base text-changed handling again with synthetic arguments, so the current
            // text is handled now that the box has focus and the popup can be shown.
            base.OnTextChanged(this, new TextChangedEventArgs(e.RoutedEvent, UndoAction.Clear));
        }
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // Hidden before the base call so the popup disappears as soon as focus leaves.
            _adorner.Hide(false);
            base.OnLostKeyboardFocus(e);
        }

        /// <summary>
        /// Raised with the new validity only when OnValidation changes it, both on becoming valid
        /// and on becoming invalid.
        /// </summary>
        public Action<object, bool>    ChangedValidation;
    }
}
