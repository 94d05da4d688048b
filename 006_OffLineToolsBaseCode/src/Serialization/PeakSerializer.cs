/*
 * A static facade that forwards JSON path reads, writes and property removal, as well as
 * serialization, deserialization, copying, validation and comparison, to one shared ISerializer.
 * That instance is created once, in the static constructor, by GetDefault. Every call in the
 * program therefore goes through the same instance and its settings. TryDeserialize is the only
 * member that adds its own logic: it turns any exception from deserialization into a false result.
 */
using Newtonsoft.Json;
using System;
using System.Linq.Expressions;

namespace Peak.Tools.Serialization
{
    public static class PeakSerializer
    {
        static PeakSerializer()
        {
            Serializer = GetDefault();
        }
        /// <summary>
        /// Getter-only, so it is assigned once in the static constructor and cannot be replaced
        /// afterwards; code that needs a separate instance can call GetDefault.
        /// </summary>
        private static ISerializer Serializer { get; }

        public static string GetSerializedValue<TEntity, TValue>(Expression<Func<TEntity, TValue>> pathSelector, string json)
        {
            return Serializer.GetSerializedValue(pathSelector, json);
        }

        public static string GetSerializedValue(string path, string json)
        {
            return Serializer.GetSerializedValue(path, json);
        }

        public static object GetValue(Expression pathExpression, Type valueType, string json)
        {
            return Serializer.GetValue(pathExpression, valueType, json);
        }

        public static TValue GetValue<TValue>(string path, string json)
        {
            return Serializer.GetValue<TValue>(path, json);
        }

        public static TValue GetValue<TEntity, TValue>(Expression<Func<TEntity, TValue>> pathSelector, string json)
        {
            return Serializer.GetValue(pathSelector, json);
        }

        public static string SetValue(string path, object value, string json)
        {
            return Serializer.SetValue(path, value, json);
        }

        public static string SetValue<TEntity, TValue>(Expression<Func<TEntity, TValue>> pathSelector, TValue value, string json)
        {
            return Serializer.SetValue(pathSelector, value, json);
        }

        public static string GetAndRemoveProperty<TValue>(string path, string json, out TValue value)
        {
            return Serializer.GetAndRemoveProperty(path, json, out value);
        }

        public static string Serialize(object obj)
        {
            return Serializer.Serialize(obj);
        }

        public static T Deserialize<T>(string json)
        {
            return Serializer.Deserialize<T>(json);
        }

        /// <summary>
        /// Any exception thrown by Deserialize is swallowed, whatever its cause. The out value is
        /// then default(T), for example null for a reference type or 0 for int.
        /// </summary>
        public static bool TryDeserialize<T>(string json, out T deserializedObject)
        {
            try
            {
                deserializedObject = Serializer.Deserialize<T>(json);
                return true;
            }
            catch (Exception)
            {
                deserializedObject = default(T);
                return false;
            }
        }

        public static object Deserialize(string json, Type type)
        {
            return Serializer.Deserialize(json, type);
        }

        public static T Copy<T>(T obj)
        {
            return Serializer.Copy<T>(obj);
        }

        public static bool IsJsonFormatValid(string json)
        {
            return Serializer.IsJsonFormatValid(json);
        }

        public static bool JsonEquals(string json1, string json2, out string diffAtPath)
        {
            return Serializer.JsonEquals(json1, json2, out diffAtPath);
        }

        /// <summary>
        /// Each call builds a new Serializer with SupportInheritance and MinimizeContent enabled,
        /// so callers get independent instances. The facade's shared instance is simply one result
        /// of this method.
        /// </summary>
        public static ISerializer GetDefault()
        {
            return new Serializer() { SupportInheritance = true, MinimizeContent = true };
        }
    }
}
