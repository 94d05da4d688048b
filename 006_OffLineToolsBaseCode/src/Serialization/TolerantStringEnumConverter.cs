using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Peak.Tools.Serialization
{
    /// <summary>
    /// Converter that attempts to return the default value of the enum when an unknown value
    /// is read. This converter is used to provide backwards compatibility when a new value is added.
    ///
    /// If the value read is an object or an array, it is skipped on the reader.
    /// A nullable enum gets null, any other enum gets its default value.
    /// </summary>
    public class TolerantStringEnumConverter : StringEnumConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                return base.ReadJson(reader, objectType, existingValue, serializer);
            }
            catch (JsonSerializationException)
            {
                // Skipping an unreadable object or array moves the reader past it, so
                // deserialization of the enclosing content can continue.
                switch (reader.TokenType)
                {
                    case JsonToken.StartObject:
                    case JsonToken.StartArray:
                        reader.Skip();
                        break;
                }

                if (Nullable.GetUnderlyingType(objectType) != null)
                {
                    return null;
                }

                // For a non-nullable enum this gives 0, even when no member is defined as 0.
                return Activator.CreateInstance(objectType);
            }
        }
    }
}
