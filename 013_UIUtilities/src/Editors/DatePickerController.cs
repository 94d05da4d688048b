/*
 * Date-only picker: the calendar sits below the optional top bar and above a bottom bar with Today
 * and Clear. Reading Date returns the calendar's selection, or the current time when nothing is
 * selected, rather than CurrentDateTime.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace UIUtilities.Editors
{
    public class DatePickerController : BaseDateTimePickerController
    {
        public DatePickerController(bool withTopAndBottomBar) : base(new Size((double)Constants.DateWidth, (double)Constants.DateHeight), withTopAndBottomBar)
        {
            CreateDatePicker();
            Content.AddChild(DatePicker, withTopAndBottomBar ? 1 : 0);
            if (withTopAndBottomBar) InitBottomBar(2);
        }

        public override DateTimeOffset Date
        {
            get => DatePicker.SelectedDate ?? DateTimeOffset.Now;
            set => SetAndSelectDate(value);
        }
    }
}
