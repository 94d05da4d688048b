using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Peak.Tools;

/// <summary>
/// Joins the items of a sequence into one string. Each overload fills in a default converter or
/// separator and calls the converter-and-separator form.
/// </summary>
public static class CollectionExtension
{
    /// <summary>
    /// Generate a string value of an <see cref="IEnumerable<T>"/>  
    /// </summary>
    /// <typeparam name="T">Type of enumerable</typeparam>
    /// <param name="source">Current instance of <see cref="IEnumerable<T>"/></param>
    /// <returns>A string value that represent all items in current instance</returns>
    public static string ToValueString<T>(this IEnumerable<T> source)
    {
        // The separator follows the current culture, so the result can differ between machines,
        // for example "," in en-US and ";" in fr-FR.
        return source.ToValueString(x => x.ToString(), CultureInfo.CurrentCulture.TextInfo.ListSeparator);
    }

    /// <summary>
    /// Generate a string value of an <see cref="IEnumerable<T>"/>  
    /// </summary>
    /// <typeparam name="T">Type of enumerable</typeparam>
    /// <param name="source">Current instance of <see cref="IEnumerable<T>"/></param>
    /// <param name="converter">Converter used for type which doesn't implement ToString: example used for bitmaps</param>
    /// <returns>A string value that represent all items in current instance</returns>
    public static string ToValueString<T>(this IEnumerable<T> source, Func<T, string> converter)
    {
        return source.ToValueString(converter, CultureInfo.CurrentCulture.TextInfo.ListSeparator);
    }

    /// <summary>
    /// Generate a string value of an <see cref="IEnumerable<T>"/>  
    /// </summary>
    /// <typeparam name="T">Type of enumerable</typeparam>
    /// <param name="source">Current instance of <see cref="IEnumerable<T>"/></param>
    /// <returns>A string value that represent all items in current instance</returns>
    public static string ToValueString<T>(this IEnumerable<T> source, string separator)
    {
        // A null item throws here because ToString is called on it. Pass a converter to handle
        // nulls.
        return source.ToValueString(x => x.ToString(), separator);
    }

    /// <summary>
    /// Generate a string value of an <see cref="IEnumerable<T>"/>  
    /// </summary>
    /// <typeparam name="T">Type of enumerable</typeparam>
    /// <param name="source">Current instance of <see cref="IEnumerable<T>"/></param>
    /// <param name="converter">Converter used for type which doesn't implement ToString: example used for bitmaps</param>
    /// <returns>A string value that represent all items in current instance</returns>
    public static string ToValueString<T>(this IEnumerable<T> source, Func<T, string> converter, string separator)
    {
        // An empty source gives an empty string. A null converter result is joined as an empty
        // string, and {1,2,3} with ", " gives "1, 2, 3".
        return string.Join(separator, source.Select(converter).ToArray());
    }
}
