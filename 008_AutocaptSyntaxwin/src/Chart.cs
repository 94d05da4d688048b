/*
 * Parses chart options written as "name: value" pairs, optionally wrapped in parentheses, into X,
 * Y, Min, Max and TargetLine. ParseChart walks the string pair by pair and hands each pair to
 * AssignParameterValue. That method records the value, or sets ErroneousParameter for a repeated
 * or unknown name, which ends the scan. IsChartParameterOrSeparator lets callers test single words
 * against the same names.
 */
using System;
using System.Linq;

namespace Obberio.Nest
{
    public class Chart
    {
        private const string ChartParamSeparator = ":";

        public string X { get; set; }

        public string Y { get; set; }

        public string Min { get; set; }

        public string Max { get; set; }

        public string TargetLine { get; set; }

        public string ErroneousParameter { get; set; }

        public static Result<Chart> ParseChart(string rawParameters)
        {
            if (string.IsNullOrEmpty(rawParameters))
            {
                return null;
            }

            // Only the outer parentheses and spaces are stripped; inner ones stay part of names or
            // values.
            rawParameters = rawParameters.Trim(new[] { '(', ')', ' ' });

            var returnValue = new Chart();
            var nextParameterIndex = rawParameters.IndexOf(ChartParamSeparator, StringComparison.InvariantCulture);
            do
            {
                // A bare value with no colon at all is taken as x, using its first word.
                var parameterName = nextParameterIndex == -1 ? "x" : rawParameters.Substring(0, nextParameterIndex).Trim();
                // A value is only the first word without spaces after the colon; for example, "x:
                // Date y: Sales" gives x = Date on the first pass.
                var parameterNextWord = rawParameters.Skip(nextParameterIndex + 1)
                                                     .SkipWhile(c => c == ' ')
                                                     .TakeWhile(c => c != ' ');
                var parameterValue = string.Concat(parameterNextWord);

                AssignParameterValue(returnValue, parameterName, parameterValue);

                // Parsing stops at the first error, and the partly filled chart is still returned
                // with ErroneousParameter set.
                if (!string.IsNullOrEmpty(returnValue.ErroneousParameter))
                {
                    break;
                }

                // Cut out the parameter name and it's value from the source
                rawParameters = rawParameters.Substring(rawParameters.IndexOf(parameterValue, StringComparison.InvariantCulture) + parameterValue.Length);

                nextParameterIndex = rawParameters.IndexOf(ChartParamSeparator, StringComparison.InvariantCulture);
            } while (nextParameterIndex != -1);

            // The whole parameter string counts as consumed, so the leftover is always empty.
            return Result.Package(returnValue, System.Array.Empty<string>());
        }

        /// <summary>
        /// A null field means unset, so a name seen twice (even if its first value was empty) is
        /// reported under that field's name. A name matching none of the five checks yields
        /// Constants.UnknownParameter.
        /// </summary>
        private static void AssignParameterValue(Chart chart, string parameter, string value)
        {
            if (Is.ChartXParameter(parameter))
            {
                if (chart.X != null)
                {
                    chart.ErroneousParameter = "X";
                    return;
                }

                chart.X = value;
                return;
            }

            if (Is.ChartYParameter(parameter))
            {
                if (chart.Y != null)
                {
                    chart.ErroneousParameter = "Y";
                    return;
                }

                chart.Y = value;
                return;
            }

            if (Is.ChartMinParameter(parameter))
            {
                if (chart.Min != null)
                {
                    chart.ErroneousParameter = "Min";
                    return;
                }

                chart.Min = value;
                return;
            }

            if (Is.ChartMaxParameter(parameter))
            {
                if (chart.Max != null)
                {
                    chart.ErroneousParameter = "Max";
                    return;
                }

                chart.Max = value;
                return;
            }

            if (Is.ChartTargetParameter(parameter))
            {
                if (chart.TargetLine != null)
                {
                    chart.ErroneousParameter = "TargetLine";
                    return;
                }

                chart.TargetLine = value;
                return;
            }

            chart.ErroneousParameter = Constants.UnknownParameter;
        }

        public static bool IsChartParameterOrSeparator(string word)
        {
            // Trailing colons are removed only from longer words, so "y:" matches a name while a
            // lone ":" stays as it is and matches the separator.
            if (word.Length > 1)
            {
                word = word.TrimEnd(Convert.ToChar(ChartParamSeparator));
            }

            return word == ChartParamSeparator || Is.ChartXParameter(word) || Is.ChartYParameter(word) || Is.ChartMinParameter(word) || Is.ChartMaxParameter(word) || Is.ChartTargetParameter(word);
        }

        public static class Constants
        {
            public static readonly string UnknownParameter = "UNKNOWN";
        }
    }
}
