/*
 * Text serializer whose helpers read, read in serialized form, or write one property chosen by an
 * expression. They work on a json string, and SetProperty returns the modified string.
 */
using System;
using System.Linq.Expressions;

namespace ParkFramework.NoSql
{
    public interface ISerializeProvider
    {
        string Serialize(object obj);
        T Deserialize<T>(string value);
        object Deserialize(string value, Type type);
        string GetPropertySerialized<TEntity, TValue>(Expression<Func<TEntity, TValue>> propertySelector, string json);
        TValue GetProperty<TEntity, TValue>(Expression<Func<TEntity, TValue>> propertySelector, string json);
        string SetProperty<TEntity, TValue>(Expression<Func<TEntity, TValue>> propertySelector, TValue value, string json);
    }
}
