/*
 * Converts nullable decimals to invariant-culture text and back, returning null for null,
 * unparsable or out-of-range input.
 */
using System.Globalization;
using Peak.Tools;

namespace Obberio.Rendering.Converters;

public class NullableDecimalConverter : IConverter<decimal?>
{
    public string Convert(decimal? value)
    {
        if (value != null)
        {
            if (value <= Constants.MaxValue && value >= Constants.MinValue)
            {
                return value.Value.ToString(CultureInfo.InvariantCulture);
            }
        }

        return null;
    }

    public decimal? Convert(string value)
    {
        if (NAHelper.IsNA(value))
        {
            // Decimal has no NaN, so the replacement text "NaN" fails TryParse and an NA input
            // ends up as null.
            value = float.NaN.ToString(CultureInfo.InvariantCulture);
        }

        // Number allows a decimal point and thousands separators but no exponent, so "1e3" does
        // not parse and returns null.
        const NumberStyles floatStyle = NumberStyles.Number;
        if (decimal.TryParse(value, floatStyle, CultureInfo.InvariantCulture, out var floatValue))
        {
            if (floatValue >= Constants.MinValue && floatValue <= Constants.MaxValue)
            {
                return floatValue;
            }
        }
        return null;
    }
    public static class Constants
    {
        /// <summary>
        /// These bounds span the whole decimal range, so the range checks above reject no decimal
        /// value.
        /// </summary>
        public const decimal MaxValue = decimal.MaxValue;
        public const decimal MinValue = decimal.MinValue;
    }
}
