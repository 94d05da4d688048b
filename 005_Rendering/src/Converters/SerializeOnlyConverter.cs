/*
 * Generic converter for reference types using Park. A null value serializes to null, and reading
 * passes the string straight to Park.Deserialize.
 */
using ParkFramework;

namespace Obberio.Rendering.Converters;

public class SerializeOnlyConverter<T>: IConverter<T> where T : class
{
    public string Convert(T value)
    {
        if (value == null)
        {
            return null;
        }

        return Park.Serialize(value);
    }

    public T Convert(string value)
    {
        return Park.Deserialize<T>(value);
    }
}
