/*
 * Works like the date editor but displays the value as a Julian date, including the year only when
 * WithYear is set.
 */
using System;
using Peak.Tools;

namespace UIUtilities.Editors
{
    public class JulianDateEditor : DateTimeEditor
    {
        public bool WithYear { get; set; }
        public override string DateDisplayValue => DateFormatter.GetFormattedJulianDateValue(Value.Date, WithYear);

        protected override void CreatePicker()
        {
            PickerController = new DatePickerController(true);
            NAResistTimes = 1;
        }

        protected override Models.DateTimeNA NormalizeDate(DateTimeOffset date) => (Models.DateTimeNA)date.Normalize(false);
    }
}
