/*
 * Holds a nullable float together with a double copy used for arithmetic, and provides the
 * operators and aggregate statistics for numeric operands. The double is parsed from the float's
 * invariant text, so 0.1f is calculated as 0.1 rather than as the float's exact binary value. Most
 * results pass through FloatPrecision, which rounds to about seven significant digits so float
 * noise does not show. Null means missing and NaN means NA. Binary operators let null flow through
 * nullable arithmetic, the constructor turns infinities into NaN, and the aggregates skip null and
 * NaN entries, with sum and average sharing SumWithoutNullOrNaN.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Obberio.Rendering.Properties;

namespace Obberio.Rendering.TargetsOperations
{
    public class FloatOperand : IOperand
    {
        private readonly float? value;
        /// <summary>
        /// realValue is null exactly when value is null. It is NaN when value is NaN or came from
        /// an infinity. Otherwise it is the float's invariant text read back as a double.
        /// </summary>
        private readonly double? realValue;

        public FloatOperand(float? value)
        {
            if (value == null)
            {
                this.value = null;
                this.realValue = null;
                return;
            }

            // Infinities, for example from dividing by zero in the operators below, are stored as
            // NaN so that they are treated as NA.
            if (Single.IsPositiveInfinity(value.Value) || Single.IsNegativeInfinity(value.Value))
            {
                this.value = float.NaN;
                this.realValue = double.NaN;
                return;
            }

            this.value = value;
            // Going through text avoids widening error: 0.1f converted directly to double gives
            // about 0.10000000149, while parsing its text gives 0.1.
            this.realValue = Double.Parse(value.Value.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        public float? Value
        {
            get { return this.value; }
        }

        private double? RealValue
        {
            get { return this.realValue; }
        }

        public bool IsNullOrNa
        {
            // NaN counts as NA here, so every aggregate that checks this skips both missing and NA
            // values.
            get { return !this.Value.HasValue || Single.IsNaN(this.Value.Value); }
        }

        /// <summary>
        /// Sums two operands, the result is null when one of them is null
        /// </summary>
        public static FloatOperand operator +(FloatOperand f1, FloatOperand f2)
        {
            // Lifted double? arithmetic makes the sum null when either side is null, and NaN stays
            // NaN. A sum too large for float becomes infinity when cast back, and the constructor
            // then stores it as NaN.
            return FloatPrecision(new FloatOperand((float?)(f1.RealValue + f2.RealValue)));
        }

        public static FloatOperand operator -(FloatOperand f1, FloatOperand f2)
        {
            return FloatPrecision(new FloatOperand((float?)(f1.RealValue - f2.RealValue)));
        }

        public static FloatOperand operator *(FloatOperand f1, FloatOperand f2)
        {
            return FloatPrecision(new FloatOperand((float?)(f1.RealValue * f2.RealValue)));
        }

        public static FloatOperand operator /(FloatOperand f1, FloatOperand f2)
        {
            // Dividing by zero gives an infinity in double, which the constructor stores as NaN,
            // so 1 / 0 yields NA.
            return FloatPrecision(new FloatOperand((float?)(f1.RealValue / f2.RealValue)));
        }

        public static FloatOperand operator -(FloatOperand f)
        {
            return FloatPrecision(new FloatOperand((float?)-f.RealValue));
        }

        public static FloatOperand Pow(FloatOperand f1, FloatOperand f2)
        {
            // Pow checks null and NaN before Math.Pow runs, so either null gives null and either
            // NaN gives NaN.
            if (f1.Value == null || f2.Value == null)
            {
                return new FloatOperand(null);
            }

            if (float.IsNaN(f1.Value.Value) || float.IsNaN(f2.Value.Value))
            {
                return new FloatOperand(float.NaN);
            }

            return FloatPrecision(new FloatOperand((float?)Math.Pow((double)f1.RealValue, (double)f2.RealValue)));
        }

        /// <summary>
        /// Algorithm can be found at https://msdn.microsoft.com/en-us/library/vstudio/hh886027.aspx
        /// </summary>
        public static FloatOperand Avg(IEnumerable<FloatOperand> floatOperands)
        {
            int n;
            double? sum = FloatOperand.SumWithoutNullOrNaN(floatOperands, out n);

            // Values 1, 2, null and NaN give n = 2 and sum = 3, so the average is 1.5. With no
            // usable entry n is 0, and the division gives null if every entry was null, or NaN if
            // any entry was NaN.
            return FloatPrecision(new FloatOperand((float?)(sum / n)));
        }

        public static FloatOperand StandardDeviation(IEnumerable<FloatOperand> floatOperands)
        {
            // The mean comes from the rounded average, and the squared deviations are summed over
            // the same non-null, non-NaN entries, so the sequence is enumerated twice.
            FloatOperand average = FloatOperand.Avg(floatOperands);
            double? sum = 0;
            int n = 0;
            foreach (FloatOperand f in floatOperands)
            {
                if (f.IsNullOrNa)
                {
                    continue;
                }

                n++;
                sum += (f.RealValue - average.RealValue) * (f.RealValue - average.RealValue);
            }

            // Fewer than two usable values give NaN.
            if (n < 2)
            {
                return new FloatOperand(float.NaN);
            }

            // The variance divides by n, the population form: for 2 and 4 the mean is 3, the
            // variance is 1 and the result is 1.
            double? variance = sum / n;

            return FloatPrecision(new FloatOperand((float?)Math.Sqrt(variance.Value)));
        }

        public static FloatOperand Min(IEnumerable<FloatOperand> floatOperands)
        {
            double? min = null;
            foreach (FloatOperand f in floatOperands)
            {
                if (f.IsNullOrNa)
                {
                    continue;
                }

                // min starts null and takes the first usable value, so an input with no usable
                // entry yields a null operand, not NaN. The result is not passed through
                // FloatPrecision.
                min = min == null ? f.RealValue : Math.Min(min.Value, f.RealValue.Value);
            }

            return new FloatOperand((float?)min);
        }

        public static FloatOperand Max(IEnumerable<FloatOperand> floatOperands)
        {
            double? max = null;
            foreach (FloatOperand f in floatOperands)
            {
                if (f.IsNullOrNa)
                {
                    continue;
                }

                max = max == null ? f.RealValue : Math.Max(max.Value, f.RealValue.Value);
            }

            return new FloatOperand((float?)max);
        }

        public static FloatOperand Median(IEnumerable<FloatOperand> floatOperands)
        {
            // NA entries are removed before sorting. For 1, 3, 5, 7 the count is 4 and index is 2,
            // so the result is (5 + 3) / 2 = 4.
            List<FloatOperand> list = floatOperands.Where(floatOperand => !floatOperand.IsNullOrNa)
                .OrderBy(f => f.Value)
                .ToList();

            int index = list.Count / 2;
            if (list.Count == 0)
            {
                return new FloatOperand(float.NaN);
            }

            double? avg = list.Count % 2 == 0 ? (list.ElementAt(index).RealValue + list.ElementAt(index - 1).RealValue) / 2.0 : list.ElementAt(index).RealValue;

            return FloatPrecision(new FloatOperand((float?)avg));
        }

        public static TextOperand Mode(IEnumerable<FloatOperand> floatOperands)
        {
            // Usable values are grouped by exact float value and ordered by group size, largest
            // first.
            List<IGrouping<float?, float?>> list = floatOperands.Where(op => !op.IsNullOrNa).Select(f => f.Value).GroupBy(n => n)
                                                                .OrderByDescending(g => g.Count()).ToList();

            IGrouping<float?, float?> frequentValues = list.FirstOrDefault();

            int mostOccurrences = frequentValues != null ? frequentValues.Count() : 0;

            List<IGrouping<float?, float?>> queryable = list.TakeWhile(g => g.Count() == mostOccurrences).ToList();
            List<string> frequent = new List<string>();
            StringBuilder frequentString = new StringBuilder();

            // A result is produced when there is one distinct value, or when not every group ties
            // for the largest count. If every value is equally frequent, including the empty case
            // where both lists are empty, the result is the text of NaN.
            if (list.Count == 1 || queryable.Count != list.Count)
            {
                // Tied winners are sorted and joined. For 1, 2, 2, 3, 3 the groups 2 and 3 tie, so
                // the text is "2", then the AndWithSpaces resource, then "3". With three or more
                // winners, all but the last are first joined by commas.
                frequent.AddRange(list.Where(g => g.Count() == mostOccurrences).OrderBy(v => v.Key).Select(g => g.Key.ToString()));
                frequentString.Append(string.Join(", ", frequent.ToArray(), 0, frequent.Count - 1));
                if (frequent.Count > 1)
                {
                    frequentString.Append(Resources.AndWithSpaces);
                }

                frequentString.Append(frequent[frequent.Count - 1]);
            }
            else
            {
                return new TextOperand(float.NaN.ToString());
            }

            return new TextOperand(frequentString.ToString());
        }

        public static FloatOperand Range(IEnumerable<FloatOperand> floatOperands)
        {
            // Range needs at least two usable values, otherwise NaN.
            if (NullOrNaOperand.Count(floatOperands).Value < 2.0f)
            {
                return new FloatOperand(float.NaN);
            }

            // The absolute value of min minus max gives the spread: for 3, 9, 5 it is 6. The
            // result is not passed through FloatPrecision.
            return new FloatOperand((float?)Math.Abs(FloatOperand.Min(floatOperands).RealValue.Value - FloatOperand.Max(floatOperands).RealValue.Value));
        }

        public static FloatOperand Sum(IEnumerable<FloatOperand> floatOperands)
        {
            int n;
            // A sum over no usable values is null, or NaN when any NaN entry was seen.
            return FloatPrecision(new FloatOperand((float?)FloatOperand.SumWithoutNullOrNaN(floatOperands, out n)));
        }

        /// <summary>
        /// Round down the number with the specified decimals
        /// </summary>
        /// <param name="operand"></param>
        /// <param name="decimals">Decimals to round down, must be 0 or higher</param>
        public static FloatOperand RoundDown(IOperand operand, int decimals)
        {
            // A non-float operand gives null rather than an operand, so callers must handle null.
            FloatOperand f = operand as FloatOperand;
            if (f == null)
            {
                return null;
            }

            if (operand.IsNullOrNa)
            {
                return new FloatOperand(float.NaN);
            }

            // With decimals 2 the power is 100, so 3.14159 becomes floor(314.159) / 100 = 3.14.
            // Negative values move away from zero, so -3.14159 gives -3.15.
            decimal power = Convert.ToDecimal(Math.Pow(10, Convert.ToDouble(decimals)));

            try
            {
                return new FloatOperand((float)(Math.Floor((decimal)f.RealValue * power) / power));
            }
            catch (OverflowException)
            {
                // A value outside decimal range cannot be scaled, so the operand is returned
                // unchanged.
                return f;
            }
        }

        /// <summary>
        /// Round up the number with the specified decimals
        /// </summary>
        public static FloatOperand RoundUp(IOperand operand, int decimals)
        {
            FloatOperand f = operand as FloatOperand;
            if (f == null)
            {
                return null;
            }

            if (operand.IsNullOrNa)
            {
                return new FloatOperand(float.NaN);
            }

            decimal power = Convert.ToDecimal(Math.Pow(10, Convert.ToDouble(decimals)));

            try
            {
                // Ceiling moves toward positive infinity: with decimals 1, 2.01 becomes 2.1 and
                // -2.09 becomes -2.0.
                return new FloatOperand((float)(Math.Ceiling((decimal)f.RealValue * power) / power));
            }
            catch (OverflowException)
            {
                return f;
            }
        }

        /// <summary>
        /// Returns the sum of the usable values and reports their count. When none are usable it
        /// returns null, or NaN if any entry was NaN; a null entry never turns the result into NaN.
        /// </summary>
        private static double? SumWithoutNullOrNaN(IEnumerable<FloatOperand> floatOperands, out int numberOfFloats)
        {
            double? sum = 0;
            int n = 0;
            double? result = null;
            foreach (FloatOperand f in floatOperands)
            {
                if (!f.IsNullOrNa)
                {
                    n++;
                    sum += f.RealValue;
                }
                else if (f.Value != null)
                {
                    if (Single.IsNaN(f.Value.Value))
                    {
                        result = double.NaN;
                    }
                }
            }

            numberOfFloats = n;
            return numberOfFloats > 0 ? sum : result;
        }

        /// <summary>
        /// Rounds to seven significant digits, counted from the integer part. 123.456789 has 3
        /// integer digits, so it is rounded to 4 decimals, giving 123.4568. Values with seven or
        /// more integer digits get 0 decimals, and midpoints round away from zero, so 2.5 with 0
        /// decimals becomes 3. Null, NaN, infinity and values too large for decimal pass through
        /// unchanged.
        /// </summary>
        private static FloatOperand FloatPrecision(FloatOperand result)
        {
            if (!IsFloatNumber(result.Value))
            {
                return result;
            }

            decimal decimalValue;
            try
            {
                decimalValue = (decimal)result.RealValue;
            }
            catch (OverflowException)
            {
                return result;
            }
            int length = decimalValue.ToString(CultureInfo.InvariantCulture).Split('.')[0].TrimStart('-').Length;
            int maxDecimals = 7 - length;
            decimal rounded = Math.Round(decimalValue, Math.Max(0, maxDecimals), MidpointRounding.AwayFromZero);

            // The rounded decimal is parsed back to float through invariant text, and the
            // constructor derives a fresh realValue from it.
            return new FloatOperand(Single.Parse(rounded.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
        }

        private static bool IsFloatNumber(float? value)
        {
            return value.HasValue && !Single.IsNaN(value.Value) && !Single.IsInfinity(value.Value);
        }
    }
}
