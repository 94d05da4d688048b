/*
 * Two-way contract between a value of T and its string form.
 */
namespace Obberio.Rendering.Converters;

public interface IConverter<T>
{
    string Convert(T value);

    T Convert(string value);
}
