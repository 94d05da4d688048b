using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Peak.Tools.Serialization
{
    public class LinesJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(List<List<PointF>>);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var lines = (List<List<PointF>>)value;
            var array = new JArray();

            foreach (var line in lines)
            {
                var points = new JArray();
                if (line != null)
                {
                    foreach (var point in line)
                    {
                        points.Add(new JObject
                        {
                            { "X", Round(point.X) },
                            { "Y", Round(point.Y) }
                        });
                    }
                }
                array.Add(points);
            }

            array.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var array = JArray.Load(reader);
            var lines = new List<List<PointF>>();

            foreach (var lineToken in array)
            {
                var line = new List<PointF>();
                if (lineToken is JArray points)
                {
                    foreach (var point in points)
                    {
                        var x = point["X"]?.Value<float>() ?? 0;
                        var y = point["Y"]?.Value<float>() ?? 0;
                        line.Add(new PointF(Round(x), Round(y)));
                    }
                }
                lines.Add(line);
            }

            return lines;
        }

        private static float Round(float value)
        {
            return (float)Math.Round(value, SizeFJsonConverter.Decimals, SizeFJsonConverter.MidpointRoundingMode);
        }
    }
}
