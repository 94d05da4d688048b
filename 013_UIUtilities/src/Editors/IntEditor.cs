/*
 * Edits a nullable int through the keypad. The typed text is kept in ValueAsString, whose setter
 * also pushes the formatted text to the cell, and the text is parsed back to an int with the
 * invariant culture.
 */
using System.Globalization;
using System.Linq;
using Peak.Tools;

namespace UIUtilities.Editors
{
    public class IntEditor : NumericEditor<int?>
    {
        private string _intAsString;
        public override string ValueAsString
        {
            get => _intAsString;
            protected set
            {
                if (Cell == null)
                    return;

                _intAsString = value;

                var formattedValue = _intAsString;
                string unit = string.Empty;
                // Without a translation table the unit stays empty; TryGetValue sets it to null
                // when the language has no entry.
                TranslatedCaptions?.TryGetValue(GetPreTranslatedLanguage, out unit);
                if (!_intAsString.IsNullOrEmpty() && !Format.IsNullOrEmpty())
                {
                    formattedValue = string.Format(Format, int.Parse(_intAsString), unit);
                }

                Cell.Value = formattedValue;
            }
        }

        protected override void SetToNull()
        {
            SetValueWithoutRefresh(default);
        }

        protected override int? GetValueFromValueAsString()
        {
            if (!int.TryParse(ValueAsString, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
                return null;

            return number;
        }

        protected override bool IsValid(string value)
        {
            // Only digits are valid after trimming, so "-5" and "1.0" are rejected.
            return !string.IsNullOrEmpty(value) && value.Trim().All(c => char.IsDigit(c));
        }

        protected override bool IsEmptyValue()
        {
            return !Value.HasValue;
        }

        protected override string GetValueForUI()
        {
            return Value?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
        }

        protected override bool HasMaximumNumber()
        {
            // A null text compares as false, so an empty editor never counts as full; "123" with a
            // limit of 3 does.
            var inputText = ValueAsString?.Length;
            var maxQuantityNumber = MaximumNumberAllowed;
            return inputText >= maxQuantityNumber;
        }
    }
}
