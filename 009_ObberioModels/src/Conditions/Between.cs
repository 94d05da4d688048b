/*
 * Checks whether a value lies within two inclusive bounds. The value comes from ExecuteOn or else
 * the caller's id. It is compared as a decimal, as a TimeSpan or, if both parses fail, as an image
 * count from IsMultiPhoto. Each bound is a fixed Max or Min or, when that is absent, a value read
 * by the id in MaxFrom or MinFrom; DependentIds yields just the ids a run reads. TryExecute
 * returns whether the check could be evaluated and passes the outcome in value.
 */
using Newtonsoft.Json;
using static Obberio.Models.Validator;
using Peak.Tools;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Obberio.Models.Conditions
{
    public class Between : ICondition
    {
        [JsonProperty(Order = 1)] public string ExecuteOn { get; set; }
        [JsonProperty(Order = 2)] public decimal? Max { get; set; }
        [JsonProperty(Order = 3)] public decimal? Min { get; set; }
        [JsonProperty(Order = 4)] public string MaxFrom { get; set; }
        [JsonProperty(Order = 5)] public string MinFrom { get; set; }

        [JsonIgnore]
        public IEnumerable<string> DependentIds
        {
            get
            {
                if (ExecuteOn != null)
                {
                    yield return ExecuteOn;
                }
                if (!Max.HasValue && MaxFrom != null)
                {
                    yield return MaxFrom;
                }
                if (!Min.HasValue && MinFrom != null)
                {
                    yield return MinFrom;
                }
            }
        }

        public virtual bool TryExecute(IValueGetter valueGetter, string id, bool isRequirement, out bool value)
            => TryExecuteWithNA(valueGetter, id, isRequirement, out value, out bool _);

        /// <summary>
        /// Both not-comparable cases return false, but isNA is set only for a NaN value, which lets
        /// a caller tell not-applicable apart from not-comparable.
        /// </summary>
        protected bool TryExecuteWithNA(IValueGetter valueGetter, string id, bool isRequirement, out bool value, out bool isNA)
        {
            value = false;
            isNA = false;
            var minUnknown = false;
            var maxUnknown = false;
            var targetValue = string.IsNullOrEmpty(ExecuteOn)
                ? valueGetter.GetStringValueOf(id)
                : valueGetter.GetStringValueOf(ExecuteOn);

            // The NaN check runs before any parsing, so no bound is read for such a value.
            if (targetValue == float.NaN.ToString(CultureInfo.InvariantCulture))
            {
                isNA = true;
                return false;
            }
            // When both parses succeed the decimal branch wins: "5" is also a TimeSpan of five
            // days but is compared as the number 5.
            var isNumber = Decimal.TryParse(targetValue, NumberStyles.Number, CultureInfo.InvariantCulture, out var numericValue);
            var isDuration = TimeSpan.TryParse(targetValue, CultureInfo.InvariantCulture, out var durationValue);
            var isImageNumber = false;
            if (!isNumber && !isDuration)
            {
                isImageNumber = this.IsMultiPhoto(targetValue, out numericValue);
            }
            if (isNumber || isImageNumber)
            {
                decimal min, max;
                if (Max.HasValue)
                {
                    max = Max.Value;
                }
                else if (!Decimal.TryParse(valueGetter.GetStringValueOf(MaxFrom), NumberStyles.Number, CultureInfo.InvariantCulture, out max))
                {
                    maxUnknown = true;
                }
                if (Min.HasValue)
                {
                    min = Min.Value;
                }
                else if (!Decimal.TryParse(valueGetter.GetStringValueOf(MinFrom), NumberStyles.Number, CultureInfo.InvariantCulture, out min))
                {
                    minUnknown = true;
                }

                // Against an image count the bounds are floored, so Min 1.5 and Max 3.9 accept one
                // to three images.
                max = isImageNumber ? Math.Floor(max) : max;
                min = isImageNumber ? Math.Floor(min) : min;
                // Unknown bounds drop out: with both unknown every value passes, and with one
                // unknown only the other side is tested.
                if (minUnknown && maxUnknown)
                {
                    value = true;
                }
                else if (minUnknown)
                {
                    value = numericValue <= max;
                }
                else if (maxUnknown)
                {
                    value = numericValue >= min;
                }
                else
                {
                    value = numericValue >= min && numericValue <= max;
                }
                return true;
            }
            else if (isDuration)
            {
                TimeSpan min, max;
                if (Max.HasValue)
                {
                    // Fixed bounds count as seconds against a duration, so Max 90 accepts
                    // "00:01:00", while MaxFrom must itself parse as a TimeSpan.
                    max = TimeSpan.FromSeconds((double)Max.Value);
                }
                else if (!TimeSpan.TryParse(valueGetter.GetStringValueOf(MaxFrom), CultureInfo.InvariantCulture, out max))
                {
                    maxUnknown = true;
                }
                if (Min.HasValue)
                {
                    min = TimeSpan.FromSeconds((double)Min.Value);
                }
                else if (!TimeSpan.TryParse(valueGetter.GetStringValueOf(MinFrom), CultureInfo.InvariantCulture, out min))
                {
                    minUnknown = true;
                }
                if (minUnknown && maxUnknown)
                {
                    value = true;
                }
                else if (minUnknown)
                {
                    value = durationValue <= max;
                }
                else if (maxUnknown)
                {
                    value = durationValue >= min;
                }
                else
                {
                    value = durationValue >= min && durationValue <= max;
                }
                return true;
            }

            // Text that is neither a number, a duration nor an image list is not comparable, and
            // isNA stays false.
            return false;
        }
    }
}
