/*
 * Converts TimeSpanNA to text and back, in the same way as DateTimeNAConverter. Null stays null
 * and NA maps to the displayable NA constant. Other spans use their default ToString and the
 * invariant-culture TimeSpan.Parse, which throws on unreadable text.
 */
using System;
using System.Globalization;
using Peak.Tools;
using UIUtilities.Editors.Models;

namespace Obberio.Rendering.Converters;

public class TimeSpanNAConverter : IConverter<TimeSpanNA>
{
    public string Convert(TimeSpanNA value)
    {
        if (value == null)
        {
            return null;
        }

        if (value.IsNA)
        {
            return NAHelper.Constants.DisplayableNAValue;
        }

        return value.Span.ToString();
    }

    public TimeSpanNA Convert(string value)
    {
        if (value == null)
        {
            return null;
        }

        if (NAHelper.IsNA(value))
        {
            return new TimeSpanNA(true);
        }

        return new TimeSpanNA(TimeSpan.Parse(value, CultureInfo.InvariantCulture));
    }
}
