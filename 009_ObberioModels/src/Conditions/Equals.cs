/*
 * Tests whether a value equals any of a set of candidates, mixing literal Values with values read
 * by id from ValuesFrom. The target comes from ExecuteOn or else the caller's id. When it is a
 * list of image files, it is replaced by its image count and numeric candidates are floored to
 * match. The check can always be evaluated, so TryExecute returns true.
 */
using Newtonsoft.Json;
using static Obberio.Models.Validator;
using Peak.Tools;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Obberio.Models.Conditions
{
    public class Equals : ICondition
    {
        [JsonProperty(Order = 1)] public string[] Values { get; set; }
        [JsonProperty(Order = 2)] public string[] ValuesFrom { get; set; }
        [JsonProperty(Order = 3)] public string ExecuteOn { get; set; }

        public static class Constants
        {
            public const char Quote = '"';
        }

        [JsonIgnore]
        public IEnumerable<string> DependentIds
        {
            get
            {
                if (ExecuteOn != null)
                {
                    yield return ExecuteOn;
                }
                if (ValuesFrom != null)
                {
                    foreach (var f in ValuesFrom)
                    {
                        yield return f;
                    }
                }
            }
        }

        public virtual bool TryExecute(IValueGetter valueGetter, string id, bool isRequirement, out bool value)
        {
            var targetValue = string.IsNullOrEmpty(ExecuteOn) ? valueGetter.GetStringValueOf(id) : valueGetter.GetStringValueOf(ExecuteOn);
            var values = new List<string>();
            if (Values != null)
            {
                values.AddRange(Values);
            }
            if (ValuesFrom != null)
            {
                foreach (var f in ValuesFrom)
                {
                    values.Add(valueGetter.GetStringValueOf(f));
                }
            }
            var isMultiPhoto = this.IsMultiPhoto(targetValue, out var imageCount);
            if (isMultiPhoto)
            {
                targetValue = imageCount.ToString();
            }
            var unquotedValues = new List<string>();
            foreach (var v in values)
            {
                var str = v;
                // A candidate wrapped in double quotes matches the same text unquoted; Trim
                // removes every leading and trailing quote, not just one pair.
                if (!str.IsNullOrEmpty() && str.First() == Constants.Quote && str.Last() == Constants.Quote)
                {
                    str = str.Trim(Constants.Quote);
                }

                // Only when counting images: candidate 2.7 becomes "2", so it matches a target of
                // two images.
                if (isMultiPhoto && Decimal.TryParse(str, NumberStyles.Number, CultureInfo.InvariantCulture, out var targetNumber))
                {
                    str = Math.Floor(targetNumber).ToString();
                }

                unquotedValues.Add(str);
            }
            // Matching is exact, case-sensitive text equality with no numeric comparison, so "5.0"
            // does not match "5" unless images are being counted.
            value = unquotedValues.Contains(targetValue);
            return true;
        }
    }
}
