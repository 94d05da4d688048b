/*
 * Time-only picker that always has the bars: the time box sits in row 1 and the bottom bar holds
 * only a centred Clear button. Date reads the time box and falls back to the current time when the
 * box is empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace UIUtilities.Editors
{
    public class TimePickerController : BaseDateTimePickerController
    {
        public TimePickerController() : base(new Size(Constants.TimeWidthSolo, Constants.TimeHeight + Constants.TimePickerMargin.Vertical()), true)
        {
            CreateTimePicker(Constants.TimeWidthSolo, Constants.TimePickerMargin);
            Content.AddChild(TimeBorder, 1);
            InitBottomBar(2, false);
        }

        public override DateTimeOffset Date
        {
            get => TimePicker.Value ?? DateTime.Now;
            set
            {
                CurrentDateTime = value;
                TimePicker.Value = value.DateTime;
            }
        }
    }
}
