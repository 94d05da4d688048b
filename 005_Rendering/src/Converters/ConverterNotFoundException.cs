/*
 * Raised by ConverterManager when no converter is registered for a type; the message includes that
 * type's full name.
 */
using System;

namespace Obberio.Rendering.Converters;

public class ConverterNotFoundException : Exception
{
    public ConverterNotFoundException(Type converterType)
        : base($"There is no converter for the type {converterType.FullName}")
    {
    }
}
