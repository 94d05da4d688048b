/*
 * Converts DateTimeNA to text and back. Null maps to null in both directions, and NA maps to the
 * displayable NA constant. Other dates are written in the round-trip "O" format with the invariant
 * culture, and read back with DateTimeOffset.Parse, which throws on text it cannot read.
 */
using System;
using System.Globalization;
using Peak.Tools;
using UIUtilities.Editors.Models;

namespace Obberio.Rendering.Converters;

public class DateTimeNAConverter : IConverter<DateTimeNA>
{
    public string Convert(DateTimeNA value)
    {
        if (value == null)
        {
            return null;
        }
        
        if (value.IsNA)
        {
            return NAHelper.Constants.DisplayableNAValue;
        }

        return value.Date.ToString("O", CultureInfo.InvariantCulture);
    }

    public DateTimeNA Convert(string value)
    {
        if (value == null)
        {
            return null;
        }

        if (NAHelper.IsNA(value))
        {
            return new DateTimeNA(true);
        }

        return new DateTimeNA(DateTimeOffset.Parse(value, CultureInfo.InvariantCulture));
    }

}
