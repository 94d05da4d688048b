/*
 * Json.NET converter that writes and reads System.Drawing.SizeF as an object with Width and
 * Height. Both values are rounded to Decimals places, with midpoints away from zero, on writing
 * and again on reading, so 2.71828 is stored and read back as 2.7183.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;

namespace Peak.Tools.Serialization
{
    public class SizeFJsonConverter : JsonConverter
    {
        public static int Decimals => 4;
        public static MidpointRounding MidpointRoundingMode => MidpointRounding.AwayFromZero;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(SizeF);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var custom = (SizeF)value;
            // Rounding is done in double and cast back to float, so the stored number is the float
            // closest to the rounded value.
            var width = (float)Math.Round(custom.Width, SizeFJsonConverter.Decimals, SizeFJsonConverter.MidpointRoundingMode);
            var height = (float)Math.Round(custom.Height, SizeFJsonConverter.Decimals, SizeFJsonConverter.MidpointRoundingMode);

            var obj = new JObject
            {
                { "Width", width },
                { "Height", height }
            };

            obj.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject obj = JObject.Load(reader);

            // A missing Width or Height becomes 0 instead of causing an error.
            var width = obj["Width"]?.Value<float>() ?? 0;
            var height = obj["Height"]?.Value<float>() ?? 0;

            width = (float)Math.Round(width, SizeFJsonConverter.Decimals, SizeFJsonConverter.MidpointRoundingMode);
            height = (float)Math.Round(height, SizeFJsonConverter.Decimals, SizeFJsonConverter.MidpointRoundingMode);

            return new SizeF(width, height);
        }
    }
}
