/*
 * Emit callback for simple views: one string key and one value per call.
 */
namespace ParkFramework.Models
{
    public delegate void EmitViewEntry<TReturnType>(string key, TReturnType value);
}
