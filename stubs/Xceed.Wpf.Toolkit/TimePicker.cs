// Stand-in for Xceed's TimePicker (Extended.Wpf.Toolkit, not served): a text box that edits a time
// in the given format and reports the parsed value.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    public enum DateTimeFormat
    {
        FullDateTime,
        LongDate,
        LongTime,
        ShortDate,
        ShortTime,
        Custom
    }

    public class TimePicker : TextBox
    {
        private DateTime? _value;

        public TimePicker()
        {
            LostKeyboardFocus += (s, e) => CommitInput();
            KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    CommitInput();
                }
            };
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged;

        public DateTimeFormat Format { get; set; } = DateTimeFormat.ShortTime;
        public string FormatString { get; set; }
        public bool ShowButtonSpinner { get; set; } = true;
        public bool ShowDropDownButton { get; set; } = true;

        public DateTime? Value
        {
            get => _value;
            set
            {
                var oldValue = _value;
                _value = value;
                Text = value.HasValue ? value.Value.ToString(GetFormat(), CultureInfo.CurrentCulture) : string.Empty;
                if (oldValue != value)
                {
                    ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<object>(oldValue, value));
                }
            }
        }

        /// <summary>
        /// Parses the typed text; an unreadable text puts the last value back.
        /// </summary>
        public void CommitInput()
        {
            if (string.IsNullOrWhiteSpace(Text))
            {
                Value = null;
                return;
            }

            var baseDate = (_value ?? DateTime.Today).Date;
            if (DateTime.TryParseExact(Text.Trim(), GetFormat(), CultureInfo.CurrentCulture, DateTimeStyles.None, out var parsed)
                || DateTime.TryParse(Text.Trim(), CultureInfo.CurrentCulture, DateTimeStyles.None, out parsed))
            {
                Value = baseDate.Add(parsed.TimeOfDay);
            }
            else
            {
                Value = _value;
            }
        }

        private string GetFormat()
        {
            return Format switch
            {
                DateTimeFormat.Custom when !string.IsNullOrEmpty(FormatString) => FormatString,
                DateTimeFormat.LongTime => CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern,
                DateTimeFormat.ShortDate => CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern,
                DateTimeFormat.LongDate => CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern,
                DateTimeFormat.FullDateTime => CultureInfo.CurrentCulture.DateTimeFormat.FullDateTimePattern,
                _ => CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern
            };
        }
    }
}
