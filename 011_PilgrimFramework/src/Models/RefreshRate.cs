/*
 * Ordered refresh levels from None (-2) to Instant (2); Normal is 0, so it is the default value.
 */
namespace PilgrimFramework.Models
{
    public enum RefreshRate
    {
        None = -2,
        Slow = -1,
        Normal = 0,
        Fast = 1,
        Instant = 2
    }
}
