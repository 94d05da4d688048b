/*
 * Registry that maps each supported type to one converter instance, built once in the static
 * constructor, and routes generic calls to it. Both Convert overloads look the converter up by the
 * exact type argument, so a subtype or an unregistered type raises ConverterNotFoundException
 * before any conversion starts. Any exception thrown inside a converter is rewrapped as a
 * ConverterException. Only the string-to-value direction records the input and the optional source
 * caption in its Context.
 */
using System;
using System.Collections.Generic;
using UIUtilities.Editors.Models;

namespace Obberio.Rendering.Converters;



public static class ConverterManager
{
    private static Dictionary<Type, object> Converters { get; set; }

    static ConverterManager()
    {
        Converters = new Dictionary<Type, object>();
        Converters.Add(typeof(DateTimeNA), new DateTimeNAConverter());
        Converters.Add(typeof(TimeSpanNA), new TimeSpanNAConverter());
        Converters.Add(typeof(ComboModel), new ComboConverter());
        Converters.Add(typeof(SignatureModel), new SerializeOnlyConverter<SignatureModel>());
        Converters.Add(typeof(string), new StringConverter());
        Converters.Add(typeof(float?), new NullableFloatConverter());
        Converters.Add(typeof(decimal?), new NullableDecimalConverter());
        Converters.Add(typeof(bool), new BoolConverter());
        Converters.Add(typeof(ListComboModel), new ListComboModelConverter());
    }

    public static T Convert<T>(string value, string sourceCaption = null)
    {
        if (!Converters.TryGetValue(typeof(T), out var converterObject))
        {
            throw new ConverterNotFoundException(typeof(T));
        }

        var converter = converterObject as IConverter<T>;

        try
        {
            return converter.Convert(value);
        }
        catch (Exception e)
        {
            // Callers can add more context to this exception later, such as list ids, so the keys
            // used here must not be reused with Dictionary.Add.
            var converterException = new ConverterException(e)
            {
                Context =
                {
                    { "String value", value },
                    { "Source caption", sourceCaption }
                }
            };
            throw converterException;
        }
    }
    
    /// <summary>
    /// T is inferred from the argument's static type, so passing a plain float infers float and
    /// finds no converter; the registered type is float?, which must be given explicitly.
    /// </summary>
    public static string Convert<T>(T value)
    {
        if (!Converters.TryGetValue(typeof(T), out var converterObject))
        {
            throw new ConverterNotFoundException(typeof(T));
        }

        var converter = converterObject as IConverter<T>;

        try
        {
            return converter.Convert(value);
        }
        catch (Exception e)
        {
            var converterException = new ConverterException(e);
            throw converterException;
        }
    }
}
