/*
 * Date-only editor: it uses a date picker, displays only the date part of the value, and
 * normalizes picked values with Normalize(false).
 */
using System;
using Peak.Tools;

namespace UIUtilities.Editors
{
    public class DateEditor : DateTimeEditor
    {
        public override string DateDisplayValue => DateFormatter.GetFormattedDateValue(Value.Date);

        protected override void CreatePicker()
        {
            PickerController = new DatePickerController(true);
            NAResistTimes = 1;
        }

        protected override Models.DateTimeNA NormalizeDate(DateTimeOffset date) => (Models.DateTimeNA)date.Normalize(false);
    }
}
