/*
 * Supplies the shared editing logic for numeric editors of value type T. The cell shows the value,
 * and the keypad returned by Keypad (the SimpleKeypad singleton by default) does the input. A tap
 * binds the keypad's events, and each digit or delete edits ValueAsString, which is parsed into
 * Value while UI refresh is suspended so the typed text is not reformatted. Confirm or keypad
 * dismissal runs OnResign, which unbinds the events, rewrites ValueAsString from the value and
 * dismisses the keypad. Subclasses supply parsing, formatting, validation, the maximum-length
 * check and the null value.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using Peak.Tools;

namespace UIUtilities.Editors
{
    public abstract class NumericEditor <T>: EditorBase<T>
    {
        private string _format;
        #region Default Methods

        #region Constants

        /// <summary>
        /// Hides any inherited Constants class; it holds the default value for
        /// MaximumNumberAllowed.
        /// </summary>
        private new static class Constants
        {
            public const int DefaultMaximumNumberAllowed = 7;
        }

        #endregion

        #region Ctor
        protected NumericEditor () : base()
        {
            Cell = new BasicEditorCell
            {
                Height = 68,
                BorderThickness = new Thickness(0, 0, 0, 0),
                VerticalContentAlignment = VerticalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                TextAlignment = TextAlignment.Center,
                Background = Brushes.Transparent,
                Margin = UIConstants.EditorThickness,
                LineHeight = 68,
                Cursor = Cursors.IBeam
            };
            HandleIsReadOnly = () => Cell.Cursor = Cursors.Arrow;
            EditorBaseBuilt();
            MaximumNumberAllowed = Constants.DefaultMaximumNumberAllowed;

            // Physical key presses are forwarded to the keypad, with false on key down and true on
            // key up.
            Cell.KeyDown += (o, keyEventArgs) =>
            {
                Keypad.CellOnKey(keyEventArgs.Key, false);
            };

            Cell.KeyUp += (o, keyEventArgs) =>
            {
                Keypad.CellOnKey(keyEventArgs.Key, true);
            };
        }

        #endregion

        /// <summary>
        /// BindEvents and UnbindEvents both go through this property, so an override must return
        /// the same instance every time or handlers stay attached to the old keypad.
        /// </summary>
        protected virtual SimpleKeypad Keypad
        {
            get { return SimpleKeypad.Instance; }
        }
        public override TextAlignment TextAlignment
        {
            get { return Cell.TextAlignment; }
            set { Cell.TextAlignment = value; }
        }

        public override double FontSize
        {
            get { return Cell.FontSize; }
            set { Cell.FontSize = value; }
        }

        public override FrameworkElement ContentView
        {
            get { return Cell; }
        }

        protected override void Tapped(MouseButtonEventArgs e)
        {
            BindEvents();
        }

        private void ComplexKeypadDismissed()
        {
            OnResign(closeKeyboard: false);
        }

        protected virtual void BindEvents()
        {
            // Unbinding first means repeated taps never attach the same handlers twice to the
            // shared keypad.
            UnbindEvents();
            Keypad.Dismissed += ComplexKeypadDismissed;
            Keypad.NumberPressed += AddNumber;
            Keypad.DeletePressed += RemoveNumber;
            Keypad.ConfirmPressed += ConfirmPressed;
        }

        protected virtual void UnbindEvents()
        {
            Keypad.NumberPressed -= AddNumber;
            Keypad.DeletePressed -= RemoveNumber;
            Keypad.ConfirmPressed -= ConfirmPressed;
            Keypad.Dismissed -= ComplexKeypadDismissed;
        }

        public override void OnResign(bool closeKeyboard)
        {
            // Handlers are removed before the keypad is dismissed, so its Dismissed event does not
            // call ComplexKeypadDismissed and resign a second time.
            UnbindEvents();
            RefreshValueInUI();
            Keypad.Dismiss();
            OnEditingEnded();
        }

        protected override void OnPlaceholderChanged()
        {
            Cell.PlaceholderText = Placeholder;
        }

        protected override void OnForegroundColorChanged()
        {
            Cell.Foreground = new SolidColorBrush(ForegroundColor);
        }

        public override void ShowPopover()
        {
            RefreshValueInUI();
            Cell.Focus();
            // The location is computed through a delegate; CalculatePopoverLocation is used when
            // it is set and returns a value, otherwise the cell's bounds relative to the main
            // window.
            Keypad.ShowRelativeTo(() => CalculatePopoverLocation?.Invoke() ?? Cell.ContentRelativeToMainWindowBounds);
        }

        public override void Dispose()
        {
            // The keypad is a shared singleton, so its handlers must be removed or it would keep
            // calling into a disposed editor.
            UnbindEvents();
            base.Dispose();
        }

        #endregion

        #region Custom Methods

        protected bool SuspendRefreshValueInUI { get; set; }
        protected BasicEditorCell Cell { get; set; }
        public override string ShownValue { get => ValueAsString; }

        public int MaximumNumberAllowed { get; set; }
        public abstract string ValueAsString { get; protected set; }
        public Dictionary<string, string> TranslatedCaptions { get; set; }
        public string Format
        {
            get { return _format; }
            // A non-null format without a "{0" placeholder is replaced by "{0}": "0.00" becomes
            // "{0}", "{0:N2}" is kept, and null stays null.
            set { _format = value != null && !value.Contains("{0") ? "{0}" : value; }
        }

        protected void SetValueWithoutRefresh(T value)
        {
            // While the flag is set, RefreshValueInUI does nothing, so a Value setter that
            // refreshes the UI cannot replace the text being typed.
            SuspendRefreshValueInUI = true;
            Value = value;
            SuspendRefreshValueInUI = false;
        }

        protected abstract void SetToNull();
        
        protected abstract bool IsValid(string value);
        
        protected abstract bool HasMaximumNumber();
        
        protected void ConfirmPressed()
        {
            RefreshValueInUI();
            OnResign(closeKeyboard: true);
        }

        private void AddNumber(int number)
        {
            // Digits are ignored once the subclass reports that its maximum has been reached.
            if (HasMaximumNumber())
            {
                return;
            }
            // The empty placeholder text and a lone "0" are cleared before appending, so 0 then 5
            // gives "5" rather than "05"; a lone "-" is kept, so "-" then 5 gives "-5".
            if ((IsEmptyValue() && ValueAsString != "-") || ValueAsString == "0")
            {
                ValueAsString = string.Empty;
            }
            ValueAsString += number.ToString();
            SetValueWithoutRefresh(GetValueFromValueAsString());
        }
        

        protected abstract string GetValueForUI();
        protected abstract T GetValueFromValueAsString();
        

        protected abstract bool IsEmptyValue();
        

        private void RemoveNumber()
        {
            if (ValueAsString.IsNullOrEmpty())
            {
                return;
            }

            if (IsEmptyValue())
            {
                // Never reached, but if we are here at least we will have a default behavior to empty the value.
                SetToNull();
                ValueAsString = string.Empty;
            }
            else
            {
                // Deletes only the last typed character: "123" becomes "12", which is parsed back
                // into Value without a UI refresh.
                ValueAsString = ValueAsString.Remove(ValueAsString.Length - 1);
                SetValueWithoutRefresh(GetValueFromValueAsString());
            }
        }

        public override void RefreshValueInUI(bool animated= true)
        {
            if (!SuspendRefreshValueInUI)
            {
                string valueInUI = GetValueForUI();
                // An empty formatted value is stored as null, so ValueAsString is never the empty
                // string after a refresh.
                ValueAsString = valueInUI == string.Empty ? null : valueInUI;
            }
        }

        #endregion
    }
}
