/*
 * Generic wrapper exposing a single settable Value of type T.
 */
namespace PilgrimFramework.Models
{
    internal class SQLiteObject<T>
    {
        public T Value { get; set; }
    }
}
