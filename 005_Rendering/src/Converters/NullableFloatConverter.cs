/*
 * Converts nullable floats to invariant-culture text and back. Values must lie between -9,999,999
 * and 9,999,999, and NaN stands for NA in both directions. Null, unparsable or out-of-range input
 * gives null.
 */
using System.Globalization;
using Peak.Tools;

namespace Obberio.Rendering.Converters;

public class NullableFloatConverter : IConverter<float?>
{
    public string Convert(float? value)
    {
        if (value != null)
        {
            // "NA" is own converter
            if (float.IsNaN(value.Value))
            {
                return value.Value.ToString(CultureInfo.InvariantCulture);
            }
            if (value <= Constants.MaxValue && value >= Constants.MinValue)
            {
                return value.Value.ToString(CultureInfo.InvariantCulture);
            }
        }

        return null;
    }

    public float? Convert(string value)
    {
        if (NAHelper.IsNA(value))
        {
            value = float.NaN.ToString(CultureInfo.InvariantCulture);
        }

        // Float allows exponents, so "1e6" parses to 1,000,000 and is kept, while "1e7" exceeds
        // MaxValue and gives null.
        const NumberStyles floatStyle = NumberStyles.Float;
        
        if (float.TryParse(value, floatStyle, CultureInfo.InvariantCulture, out var floatValue))
        {
            // Here && binds tighter than ||, so NaN is accepted even though every comparison with
            // NaN is false.
            if (floatValue <= Constants.MaxValue && floatValue >= Constants.MinValue || float.IsNaN(floatValue))
            {
                return floatValue;
            }
        }

        return null;
    }

    public static class Constants
    {
        public const float MaxValue = 9.999999E+06F;
        public const float MinValue = -9.999999E+06F;
    }
}
