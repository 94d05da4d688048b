/*
 * Editor cell for a date/time value that can also be NA or null. ShowPopover lazily creates a
 * picker controller, wires its events once, seeds the controller from the value and opens it
 * beside the cell. Picker changes flow back through DatePickerDateChanged into Value, and every
 * Value change is followed by RefreshValueInUI, which writes an empty value, the NA text or the
 * formatted date into the cell. Enter, the Done button and resigning all lead to dismissing the
 * picker, whose Dismissed event is wired to OnEditingEnded.
 */
using Peak.Tools;
using System;
using System.Windows;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using System.Windows.Input;
using UIUtilities.Editors.Models;
using UIUtilities.Properties;

namespace UIUtilities.Editors
{
    public class DateTimeEditor : EditorBase<DateTimeNA>
    {
        public DateTimeEditor()
        {
            Cell = new BasicEditorCell
                       {
                           Height = 68,
                           VerticalAlignment = VerticalAlignment.Center,
                           HorizontalContentAlignment = HorizontalAlignment.Center,
                           Background = Brushes.Transparent,
                           Margin = UIConstants.EditorThickness,
                           LineHeight = 68,
                           Cursor = Cursors.Hand
                       };
            // A read-only editor only swaps the hand cursor for an arrow here.
            HandleIsReadOnly = () => Cell.Cursor = Cursors.Arrow;
            Cell.KeyUp += (o, keyEventArgs) => OnKeyUp(keyEventArgs.Key);
            EditorBaseBuilt();
        }

        public override FrameworkElement ContentView => Cell;

        private BasicEditorCell Cell { get; set; }

        /// <summary>
        /// Created on the first ShowPopover and kept afterwards; CreatePicker chooses its type.
        /// </summary>
        protected BaseDateTimePickerController PickerController { get; set; }

        public override string ShownValue => Cell.Value;

        public virtual string DateDisplayValue => DateFormatter.GetFormattedDateTimeValue(Value.Date.DateTime);

        /// <summary>
        /// Copied into the picker only when the picker is first created, so later changes do not
        /// reach a picker that is reused.
        /// </summary>
        public bool ShowNA { get; set; } = false;

        /// <summary>
        /// Number of DateChanged events to ignore while the value is NA, so that seeding the picker
        /// with the current time on opening does not replace NA.
        /// </summary>
        protected int NAResistTimes { get; set; }

        public override TextAlignment TextAlignment
        {
            get => Cell.TextAlignment;
            set => Cell.TextAlignment = value;
        }

        public override double FontSize
        {
            get => Cell.FontSize;
            set => Cell.FontSize = value;
        }

        protected virtual void CreatePicker()
        {
            PickerController = new DateTimePickerController(true);
            // The value 2 matches the two change events that setting Date on a
            // DateTimePickerController can raise: one from the calendar selection and one from the
            // time box.
            NAResistTimes = 2;
        }

        public override void ShowPopover()
        {
            // Handlers are attached only here, so opening the picker again does not subscribe them
            // twice.
            if (PickerController == null)
            {
                CreatePicker();
                PickerController.ShowNA = ShowNA;
                PickerController.Confirm += DatePickerConfirm;
                PickerController.DateChanged += DatePickerDateChanged;
                PickerController.NAClicked += DatePickerNAClicked;
                PickerController.Dismissed += OnEditingEnded;
                PickerController.ClearButtonClicked += DatePickerClearClicked;
                PickerController.NowButtonClicked += DatePickerNowClicked;
                PickerController.KeyUp += OnKeyUp;
            }

            // A null value is replaced by the normalized current time as soon as the picker opens,
            // so opening alone turns an empty field into a date.
            if (Value == null)
            {
                Value = NormalizeDate(DateTime.Now);
            }
            // An NA value shows the current date in the picker while Value itself stays NA.
            PickerController.Date = Value.IsNA ? DateTime.Now : Value.Date;
            PickerController?.ShowRelativeTo(() => CalculatePopoverLocation?.Invoke() ?? Cell.ContentRelativeToMainWindowBounds);
            Cell.Focus();
        }

        /// <summary>
        /// A null value is never filled from the picker here. While the value is NA, the first
        /// NAResistTimes changes only count down, and from 0 on every change overwrites NA. The
        /// counter is set only in CreatePicker, so once it reaches 0 an NA chosen later is replaced
        /// by the next change.
        /// </summary>
        private void DatePickerDateChanged(DateTimeOffset date)
        {
            if (Value == null)
            {
                RefreshValueInUI();
                return;
            }

            if (!Value.IsNA || NAResistTimes is 0)
            {
                Value = NormalizeDate(date);
                RefreshValueInUI();
                return;
            }

            NAResistTimes--;
        }

        private void DatePickerConfirm() => PickerController.Dismiss();

        private void DatePickerNAClicked()
        {
            Value = new DateTimeNA(true);
            RefreshValueInUI();
        }

        /// <summary>
        /// Clear empties the value and closes the picker at once, unlike NA and Now, which leave it
        /// open.
        /// </summary>
        private void DatePickerClearClicked()
        {
            Value = null;
            RefreshValueInUI();
            PickerController.Dismiss();
        }

        private void DatePickerNowClicked()
        {
            // The picker is moved to the current time first, and Value is then read back from its
            // Date getter. For a DateTimePickerController, the stored value is therefore whatever
            // the calendar and time box merged into CurrentDateTime.
            PickerController.Date = DateTimeOffset.Now;
            Value = NormalizeDate(PickerController.Date);
            RefreshValueInUI();
        }

        protected virtual DateTimeNA NormalizeDate(DateTimeOffset date) => (DateTimeNA)date.Normalize(true);

        public override void RefreshValueInUI(bool animated = true)
        {
            // Null is checked before IsNA because IsNA is read on the value itself.
            if (Value == null)
            {
                Cell.Value = null;
                return;
            }

            if (Value.IsNA)
            {
                Cell.Value = Resources.NA;
                return;
            }

            Cell.Value = DateDisplayValue;
        }

        protected override void Tapped(MouseButtonEventArgs e)
        {
            
        }

        /// <summary>
        /// Without a picker there is nothing to dismiss, so editing is ended directly. Otherwise
        /// the end of editing relies on the picker's Dismissed event.
        /// </summary>
        public override void OnResign(bool closeKeyboard)
        {
            if (PickerController != null)
            {
                PickerController.Dismiss();
            }
            else
            {
                OnEditingEnded();
            }
        }

        protected override void OnPlaceholderChanged()
        {
            Cell.PlaceholderText = Placeholder;
        }

        protected override void OnForegroundColorChanged()
        {
            Cell.Foreground = new SolidColorBrush(ForegroundColor);
        }

        /// <summary>
        /// Receives keys from both the cell and the picker content; Enter closes the picker only
        /// once the picker has been created.
        /// </summary>
        private void OnKeyUp(Key key)
        {
            if (key.Equals(Key.Enter) && PickerController != null)
            {
                DatePickerConfirm();
            }
        }
    }
}
