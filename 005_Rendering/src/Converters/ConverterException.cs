/*
 * Wraps a converter failure and reuses the inner message, with a string dictionary that callers
 * fill with context such as the input value.
 */
using System;
using System.Collections.Generic;

namespace Obberio.Rendering.Converters;

public class ConverterException : Exception
{
    public ConverterException(Exception innerException)
        : base(innerException.Message, innerException)
    {
    }

    public Dictionary<string, string> Context { get; } = new Dictionary<string, string>();
}
