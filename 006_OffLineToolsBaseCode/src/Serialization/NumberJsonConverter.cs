using System.Globalization;
using Newtonsoft.Json;

namespace Peak.Tools.Serialization
{
    /// <summary>
    /// Writes floating point numbers without a fractional part as JSON integers (as JavaScript and CouchDB do),
    /// and reads integers, floats and numeric strings into floating point members.
    /// </summary>
    public class NumberJsonConverter : JsonConverter
    {
        private static class Constants
        {
            public const double MaximumExactInteger = 9007199254740992d; // 2^53
        }

        public override bool CanConvert(Type objectType)
        {
            var type = Nullable.GetUnderlyingType(objectType) ?? objectType;
            return type == typeof(double) || type == typeof(float);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            switch (value)
            {
                case null:
                    writer.WriteNull();
                    break;
                case float floatValue when IsExactInteger(floatValue):
                    writer.WriteValue((long)floatValue);
                    break;
                case float floatValue:
                    writer.WriteValue(floatValue);
                    break;
                default:
                    var doubleValue = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    if (IsExactInteger(doubleValue))
                    {
                        writer.WriteValue((long)doubleValue);
                    }
                    else
                    {
                        writer.WriteValue(doubleValue);
                    }
                    break;
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var type = Nullable.GetUnderlyingType(objectType) ?? objectType;
            if (reader.TokenType == JsonToken.Null || (reader.TokenType == JsonToken.String && string.IsNullOrWhiteSpace((string)reader.Value)))
            {
                if (type != objectType)
                {
                    return null;
                }
                throw new JsonSerializationException($"Cannot convert null value to {objectType} at path '{reader.Path}'.");
            }

            if (reader.TokenType != JsonToken.Integer && reader.TokenType != JsonToken.Float && reader.TokenType != JsonToken.String)
            {
                throw new JsonSerializationException($"Unexpected token {reader.TokenType} when parsing a number at path '{reader.Path}'.");
            }

            return Convert.ChangeType(reader.Value, type, CultureInfo.InvariantCulture);
        }

        private static bool IsExactInteger(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value)
                && Math.Abs(value) <= Constants.MaximumExactInteger
                && value == Math.Floor(value)
                && !(value == 0 && double.IsNegative(value));
        }
    }
}
