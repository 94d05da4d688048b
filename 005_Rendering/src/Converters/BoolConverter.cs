/*
 * Converts bools to strings and back: true becomes its text form, false becomes null, and a null
 * string reads as false.
 */
using System;

namespace Obberio.Rendering.Converters;

public class BoolConverter : IConverter<bool>
{
    public string Convert(bool value)
    {
        return value ? value.ToString() : null;
    }

    public bool Convert(string value)
    {
        if (value == null)
        {
            return false;
        }

        return Boolean.Parse(value);
    }
}
