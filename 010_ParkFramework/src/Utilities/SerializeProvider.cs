/*
 * Adapts an injected ISerializer to ISerializeProvider, adding null handling to the whole-object
 * calls and forwarding the expression-based property calls unchanged.
 */
using Peak.Tools.Serialization;
using ParkFramework.NoSql;
using System;
using System.Linq.Expressions;

namespace ParkFramework.Utilities;

internal class SerializeProvider : ISerializeProvider
{
    public SerializeProvider(ISerializer serializer)
    {
        Serializer = serializer;
    }

    private ISerializer Serializer { get; }
    public string Serialize(object obj)
    {
        if (obj != null)
        {
            return Serializer.Serialize(obj);
        }
        // A null object serializes to an empty string instead of reaching the serializer.
        return string.Empty;
    }

    public T Deserialize<T>(string value)
    {
        // Null input gives default(T), e.g. null for reference types and 0 for int; an empty
        // string is still passed to the serializer.
        if (value == null) return default;
        return Serializer.Deserialize<T>(value);
    }

    public object Deserialize(string value, Type type)
    {
        if (value == null) return null;
        return Serializer.Deserialize(value, type);
    }

    public string GetPropertySerialized<TEntity, TValue>(Expression<Func<TEntity, TValue>> propertySelector, string json)
    {
        return Serializer.GetSerializedValue(propertySelector, json);
    }

    public TValue GetProperty<TEntity, TValue>(Expression<Func<TEntity, TValue>> propertySelector, string json)
    {
        return Serializer.GetValue(propertySelector, json);
    }

    public string SetProperty<TEntity, TValue>(Expression<Func<TEntity, TValue>> propertySelector, TValue value, string json)
    {
        return Serializer.SetValue(propertySelector, value, json);
    }
}
