/*
 * Date-and-time picker: the calendar and the bordered time box take consecutive Auto rows (1 and 2
 * with bars, 0 and 1 without), and Date returns the merged CurrentDateTime.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace UIUtilities.Editors
{
    public class DateTimePickerController : BaseDateTimePickerController
    {
        public DateTimePickerController(bool withTopAndBottomBar) : base(new Size(Constants.DateWidth, Constants.TimeHeight + Constants.DateHeight + Constants.DateTimePickerMargin.Vertical()), withTopAndBottomBar)
        {
            CreateDatePicker();
            CreateTimePicker(Constants.TimeWidthWithDate, Constants.DateTimePickerMargin);
            Content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Content.AddChild(DatePicker, withTopAndBottomBar ? 1 : 0);
            Content.AddChild(TimeBorder, withTopAndBottomBar ? 2 : 1);
            if (withTopAndBottomBar) InitBottomBar(3);
        }

        public override DateTimeOffset Date
        {
            get => CurrentDateTime;
            set
            {
                // Setting the calendar and then the time box can raise DateChanged twice. The
                // final CurrentDateTime combines the calendar's day with the time box's time.
                SetAndSelectDate(value);
                TimePicker.Value = value.DateTime;
            }
        }
    }
}
