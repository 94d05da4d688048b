/*
 * Passes strings through unchanged; for string the two IConverter members have the same signature,
 * so one method fills both.
 */
using System;

namespace Obberio.Rendering.Converters;

public class StringConverter : IConverter<string>
{
    public string Convert(string value)
    {
        return value;
    }
}
