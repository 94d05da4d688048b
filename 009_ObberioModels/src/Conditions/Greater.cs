/*
 * Tests whether a value is greater than a threshold. The value is read from ExecuteOn or else the
 * caller's id, and the threshold comes from a fixed Value or, when that is absent, from the id in
 * ValueFrom. The value is compared as a decimal, a TimeSpan or an image count, tried in that
 * order. OrEqual picks strict or inclusive comparison, and when it is unset the isRequirement
 * argument decides. TryExecute returns false whenever a comparison is impossible.
 */
using Newtonsoft.Json;
using static Obberio.Models.Validator;
using Peak.Tools;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Obberio.Models.Conditions
{
    public class Greater : ICondition
    {
        [JsonProperty(Order = 1)] public Decimal? Value { get; set; }
        [JsonProperty(Order = 2)] public string ValueFrom { get; set; }
        [JsonProperty(Order = 3)] public string ExecuteOn { get; set; }
        [JsonProperty(Order = 4, DefaultValueHandling = DefaultValueHandling.Ignore)] public bool? OrEqual { get; set; }

        [JsonIgnore]
        public IEnumerable<string> DependentIds
        {
            get
            {
                if (ExecuteOn != null)
                {
                    yield return ExecuteOn;
                }
                if (!Value.HasValue && ValueFrom != null)
                {
                    yield return ValueFrom;
                }
            }
        }

        public virtual bool TryExecute(IValueGetter valueGetter, string id, bool isRequirement, out bool value)
        {
            value = false;
            var targetValue = string.IsNullOrEmpty(ExecuteOn) ? valueGetter.GetStringValueOf(id) : valueGetter.GetStringValueOf(ExecuteOn);
            // A NaN value, matched by its invariant text, leaves the check unevaluated.
            if (targetValue == float.NaN.ToString(CultureInfo.InvariantCulture))
            {
                return false;
            }
            var isNumber = Decimal.TryParse(targetValue, NumberStyles.Number, CultureInfo.InvariantCulture, out var numericValue);
            var isDuration = TimeSpan.TryParse(targetValue, CultureInfo.InvariantCulture, out var durationValue);
            var isImageNumber = false;
            if (!isNumber && !isDuration)
            {
                isImageNumber = this.IsMultiPhoto(targetValue, out numericValue);
            }
            if (isNumber || isImageNumber)
            {
                decimal v;
                if (Value.HasValue)
                {
                    v = Value.Value;
                }
                else if (!Decimal.TryParse(valueGetter.GetStringValueOf(ValueFrom), NumberStyles.Number, CultureInfo.InvariantCulture, out v))
                {
                    return false;
                }
                // Against an image count the threshold is floored, so Value 1.5 becomes 1.
                v = isImageNumber ? Math.Floor(v) : v;
                if (OrEqual.HasValue)
                {
                    value = OrEqual.Value ? numericValue >= v : numericValue > v;
                }
                else
                {
                    // With OrEqual unset, requirements are strict: target 5 and threshold 5 give
                    // false when isRequirement is true and true otherwise.
                    value = isRequirement ? numericValue > v : numericValue >= v;
                }
                return true;
            }
            else if (isDuration)
            {
                TimeSpan comparisonValue;
                if (Value.HasValue)
                {
                    // A fixed Value means seconds here, so a duration of "00:02:00" (120 seconds)
                    // is greater than Value 90.
                    comparisonValue = TimeSpan.FromSeconds((double)Value.Value);
                }
                else if (!TimeSpan.TryParse(valueGetter.GetStringValueOf(ValueFrom), CultureInfo.InvariantCulture, out comparisonValue))
                {
                    return false;
                }
                if (OrEqual.HasValue)
                {
                    value = OrEqual.Value ? durationValue >= comparisonValue : durationValue > comparisonValue;
                }
                else
                {
                    value = isRequirement ? durationValue > comparisonValue : durationValue >= comparisonValue;
                }
                return true;
            }

            return false;
        }
    }
}
