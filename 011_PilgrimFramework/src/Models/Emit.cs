/*
 * Callback a view body calls to emit one key/value string pair.
 */
namespace PilgrimFramework.Models
{
    public delegate void Emit(string key, string value);
}
