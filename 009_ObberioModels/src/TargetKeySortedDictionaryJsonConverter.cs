/*
 * Json.NET converter for sorted dictionaries keyed by Target. Writing turns each key into its
 * escaped string form, and reading parses each string key back with Target.Convert and adds the
 * pair to the dictionary the serializer already holds.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obberio.Models
{
    /// <summary>
    /// <see cref="JsonConverter"/> specifically designed to encode/decode the keys of a <see cref="SortedDictionary{TKey,TValue}"/> as strings once converted.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class TargetKeySortedDictionaryJsonConverter<T> : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(SortedDictionary<Target, T>);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Reading only fills an existing dictionary; when none is supplied it returns null.
            if (existingValue == null)
            {
                return null;
            }

            var myDict = (SortedDictionary<Target, T>)existingValue;
            var str = serializer.Deserialize<SortedDictionary<string, T>>(reader);
            foreach (var val in str)
            {
                // SortedDictionary.Add throws if two strings map to keys that the dictionary's
                // comparer treats as equal.
                myDict.Add(Target.Convert(val.Key), val.Value);
            }

            return existingValue;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                return;
            }

            // Example: a key with table "T" and row g becomes "T;g", and a field id "a;b" becomes
            // "a#;b".
            var stringDict = new SortedDictionary<string, T>();
            foreach (var val in (SortedDictionary<Target, T>)value)
            {
                stringDict.Add(Target.Convert(val.Key), val.Value);
            }

            serializer.Serialize(writer, stringDict);
        }
    }
}
