/*
 * Contract for a serializer that exposes Newtonsoft.Json settings. Besides whole-object Serialize,
 * Deserialize and Copy, it reads, writes and removes single values inside a JSON string, addressed
 * by a string path, a JsonPath or a lambda selector. Members that change JSON return the updated
 * string, because strings are immutable and the input cannot change in place.
 */
using System.Linq.Expressions;

namespace Peak.Tools.Serialization
{
    public interface ISerializer
    {
        Newtonsoft.Json.JsonSerializerSettings Settings { get; }

        bool SupportInheritance { get; set; }

        bool MinimizeContent { get; set; }

        string GetSerializedValue<TEntity, TValue>(Expression<Func<TEntity, TValue>> pathSelector, string json);

        string GetSerializedValue(string path, string json);

        object? GetValue(Expression pathExpression, Type valueType, string json);

        TValue GetValue<TEntity, TValue>(Expression<Func<TEntity, TValue>> pathSelector, string json);

        TReturn GetValue<TReturn>(string path, string json);

        TReturn GetValue<TReturn>(JsonPath path, string json);

        string SetValue(string path, object? value, string json);

        string SetValue<TEntity, TValue>(Expression<Func<TEntity, TValue>> pathSelector, TValue value, string json);

        string GetAndRemoveProperty<TValue>(string path, string json, out TValue value);

        Dictionary<JsonPath, object> GetValues(IEnumerable<JsonPath> paths, string json);

        string Serialize(object obj);

        T? Deserialize<T>(string json);

        object? Deserialize(string json, Type type);

        T? Copy<T>(T? obj);

        bool IsJsonFormatValid(string json);

        /// <summary>
        /// Besides the bool result, JsonEquals reports where the two documents differ through
        /// diffAtPath.
        /// </summary>
        bool JsonEquals(string json1, string json2, out string diffAtPath);
    }
}
