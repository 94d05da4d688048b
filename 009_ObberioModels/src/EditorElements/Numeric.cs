/*
 * A numeric element with format, NA, arithmetic and translated caption settings.
 * GetNumberOfForceDecimals reads a decimal count from a rounding call in the arithmetic
 * expression, and it returns 0 when there is no expression, no such call, or no digit after the
 * call.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Peak.Tools;

namespace Obberio.Models.EditorElements
{
    public class Numeric : EditorElementBase, IArithmeticEditor
    {
        public int GetNumberOfForceDecimals()
        {
            if (Arithmetic == null)
            {
                return 0;
            }

            var functionName = string.Empty;
            // rounddown is tested before roundup, and the match is case-sensitive, so RoundDown2
            // is not found and the result is 0.
            if (Arithmetic.Contains(Constants.RoundDown))
            {
                functionName = Constants.RoundDown;
            }
            else if (Arithmetic.Contains(Constants.RoundUp))
            {
                functionName = Constants.RoundUp;
            }

            if (!functionName.IsNullOrEmpty())
            {
                // This is the index just past the first occurrence of the function name.
                var indexOfDecimalNumber = Arithmetic.IndexOf(functionName) + functionName.Length;
                // Only one character is read. For example, rounddown2(x) gives 2, while
                // rounddown(x) gives an opening parenthesis, which does not parse, so the method
                // returns 0.
                var decimalNumberAsString = Arithmetic.Substring(indexOfDecimalNumber, 1);

                if (!string.IsNullOrWhiteSpace(decimalNumberAsString) &&
                    int.TryParse(decimalNumberAsString, out int decimalNumber))
                {
                    return decimalNumber;
                }
            }

            return 0;
        }

        [JsonProperty(Order = 2)]
        public string Format { get; set; }

        [JsonProperty(Order = 3)]
        public bool ShowNA { get; set; }

        [JsonProperty(Order = 4)]
        public string Arithmetic { get; set; }

        [JsonProperty(Order = 5)]
        public bool IgnoreNA { get; set; }

        [JsonProperty(Order = 6)]
        public Dictionary<string, string> TranslatedCaptions { get; set; }

        /// <summary>
        /// Leaves the captions out of JSON when they are null or empty.
        /// </summary>
        public bool ShouldSerializeTranslatedCaptions()
        {
            return TranslatedCaptions != null && TranslatedCaptions.Any();
        }

        private static class Constants
        {
            public const string RoundDown = "rounddown";
            public const string RoundUp = "roundup";
        }
    }
}
