/*
 * Time editor using a time picker. It displays the value's clock time, converted from DateTime
 * back to a DateTimeOffset.
 */
using System;
using Peak.Tools;

namespace UIUtilities.Editors
{
    public class TimeEditor : DateTimeEditor
    {
        public override string DateDisplayValue => DateFormatter.GetFormattedTimeValue((DateTimeOffset)Value.Date.DateTime);

        protected override void CreatePicker()
        {
            PickerController = new TimePickerController();
            NAResistTimes = 1;
        }
    }
}
