/*
 * Edits a nullable float through a shared keypad, with NaN standing for not applicable. Keypad
 * presses change the text in ValueAsString, whose setter also writes the formatted text into the
 * cell. GetValueFromValueAsString parses that text back, and GetValueForUI produces the text for a
 * stored Value. BindEvents wires the dot, sign and NA keys, UnbindEvents removes them, and IsValid
 * and HasMaximumNumber check the typed text.
 */
using System;
using System.Globalization;
using Peak.Tools;
using UIUtilities.Editors.Models;
using UIUtilities.Properties;

namespace UIUtilities.Editors
{
    public class FloatEditor : NumericEditor<float?>
    {
        private string _floatAsString;
        public override string ValueAsString
        {
            get => _floatAsString;
            // Nothing is stored or shown while there is no Cell. When a Format is set, the text is
            // formatted together with the unit taken from TranslatedCaptions; the NA text and
            // empty text go to the cell unchanged.
            protected set
            {
                if (Cell == null)
                    return;

                _floatAsString = value;

                string formattedValue;
                if (!_floatAsString.IsNullOrEmpty() && !Format.IsNullOrEmpty() && _floatAsString != Resources.NA)
                {
                    TranslatedCaptions.TryGetValue(GetPreTranslatedLanguage, out var unit);

                    // Valid text with no trailing zero after a dot is formatted as a number;
                    // otherwise the raw text is used so that partial input survives. For example
                    // "1.5" becomes 1.5f, while "1.50" and "1." (which IsValid rejects) are passed
                    // as strings, keeping the typed zero or dot visible.
                    if (IsValid(_floatAsString) && (!_floatAsString.Contains(".") || !_floatAsString.EndsWith("0")))
                        formattedValue = string.Format(CultureInfo.InvariantCulture, Format, GetFloat(_floatAsString), unit);
                    else
                        formattedValue = string.Format(CultureInfo.InvariantCulture, Format, _floatAsString, unit);
                }
                else
                {
                    formattedValue = _floatAsString;
                }

                Cell.Value = formattedValue;
            }
        }

        protected override SimpleKeypad Keypad => ComplexKeypad;

        private ComplexKeypad ComplexKeypad => ComplexKeypad.Instance;

        public bool ShowNA { get; set; }
        public int? Decimals { get; set; }
        private bool ShouldHaveTrailingZeros => Decimals.HasValue && Decimals.Value > 0;

        protected override void SetToNull()
        {
            SetValueWithoutRefresh(default);
        }

        protected override bool IsEmptyValue()
        {
            return !Value.HasValue || float.IsNaN(Value.Value);
        }

        protected override string GetValueForUI()
        {
            string text;
            if (!Value.HasValue)
                text = string.Empty;
            else if (float.IsNaN(Value.Value))
                text = Resources.NA;
            else
            {
                // Converting to decimal keeps at most seven significant digits, so 0.1f prints as
                // "0.1"; with Decimals set to 2, 2.5 prints as "2.50".
                if (ShouldHaveTrailingZeros)
                    text = ((decimal)Value.Value).ToString($"F{Decimals.Value}", CultureInfo.InvariantCulture);
                else
                    text = ((decimal)Value.Value).ToString(CultureInfo.InvariantCulture);
            }

            return text;
        }

        protected override void BindEvents()
        {
            base.BindEvents();
            // The keypad is a shared instance, so these handlers stay attached until UnbindEvents
            // removes exactly the same ones.
            ComplexKeypad.DotPressed += AddDot;
            ComplexKeypad.PlusOrMinusPressed += PlusOrMinusPressed;
            ComplexKeypad.NAPressed += NAPressed;
        }

        protected override void UnbindEvents()
        {
            base.UnbindEvents();
            ComplexKeypad.DotPressed -= AddDot;
            ComplexKeypad.PlusOrMinusPressed -= PlusOrMinusPressed;
            ComplexKeypad.NAPressed -= NAPressed;
        }

        protected override float? GetValueFromValueAsString()
        {
            if (ValueAsString == Resources.NA)
                return float.NaN;
            if (!float.TryParse(ValueAsString, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                return null;

            return number;
        }

        protected override bool HasMaximumNumber()
        {
            // A dot and a minus sign each add one allowed character, so only digits count toward
            // MaximumNumberAllowed. With a limit of 4, "-12.3" has length 5 against an allowance
            // of 6 and still accepts input.
            ValueAsString ??= string.Empty;

            var numberOfDigits = MaximumNumberAllowed;

            if (ValueAsString.Contains('.'))
                numberOfDigits++;

            if (ValueAsString.Contains('-'))
                numberOfDigits++;

            return ValueAsString.Length >= numberOfDigits;
        }

        private void NAPressed()
        {
            SetValueWithoutRefresh(float.NaN);
            RefreshValueInUI();

            // Choosing NA ends the edit at once instead of waiting for more keys.
            OnResign(true);
        }

        private void AddDot()
        {
            ValueAsString ??= string.Empty;
            if (ValueAsString.Contains("."))
                return;

            // An empty or NA entry becomes "0." and a lone minus becomes "-0."; a second dot is
            // ignored.
            if (ValueAsString.Length == 0 || (Value.HasValue && float.IsNaN(Value.Value)))
            {
                SetValueWithoutRefresh(0);
                ValueAsString = "0";
            }

            else if (ValueAsString == "-")
            {
                SetValueWithoutRefresh(0);
                ValueAsString = "-0";
            }

            ValueAsString += ".";
        }

        public override void ShowPopover()
        {
            ComplexKeypad.EnabledNA = ShowNA;
            base.ShowPopover();
        }

        private void PlusOrMinusPressed()
        {
            // With no number yet, the sign key starts a negative entry: the value is cleared and
            // the text becomes "-". Otherwise the leading minus is toggled and the text parsed
            // again, so "3.2" becomes "-3.2".
            if (!Value.HasValue || float.IsNaN(Value.Value))
            {
                SetValueWithoutRefresh(default(float?));
                ValueAsString = "-";
                return;
            }

            if (ValueAsString.StartsWith("-"))
                ValueAsString = ValueAsString.Substring(1);
            else
                ValueAsString = "-" + ValueAsString;

            SetValueWithoutRefresh(GetValueFromValueAsString());
        }

        /// <summary>
        /// Accepts an optional leading minus that is not alone, at most one dot or comma that is
        /// neither first nor last, and numeric characters otherwise. "-1.5" passes; "-", ".5", "1."
        /// and "1.2.3" fail.
        /// </summary>
        protected override bool IsValid(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            // white space can't be an input in the floateditor
            value = value.Trim();

            // There can be no more than one dot
            var isDotSeenAlready = false;
            var isMinusSeenAlready = false;

            for (var i = 0; i < value.Length; i++)
            {
                if (i == 0 && value[i] == '-' && value.Length != 1)
                {
                    if (isMinusSeenAlready)
                        return false;

                    isMinusSeenAlready = true;
                    continue;
                }

                // Dot cannot be the first nor the last (needs a number before and after the dot)
                if ((value[i] == '.' || value[i] == ',') && i != 0 && i != value.Length - 1)
                {
                    if (isDotSeenAlready)
                        return false;
                    isDotSeenAlready = true;
                    continue;
                }

                if (!char.IsNumber(value[i]))
                    return false;
            }

            return true;
        }

        public float GetFloat(object o)
        {
            return GetFloat(o, 0);
        }

        /// <summary>
        /// Matches NA spellings without regard to case, including the culture's NaN text, before
        /// parsing with the invariant culture; null or unparseable input returns defaultValue.
        /// </summary>
        public float GetFloat(object o, float defaultValue)
        {
            if (o != null)
            {
                var s = o.ToString().ToUpper();
                if (s.Equals("N/A") || s.Equals("NA") || s.Equals("NAN") || s.Equals(float.NaN.ToString(LocalizationSystem.Culture).ToUpper()))
                    return float.NaN;
                if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
                    return result;
            }
            return defaultValue;
        }
    }
}
