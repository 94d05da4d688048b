/*
 * Refresh speeds ordered by value, from Slow at -1 to Instant at 2.
 */
namespace ParkFramework.Models
{
    public enum RefreshRate
    {
        Slow = -1,
        Normal = 0,
        Fast = 1,
        Instant = 2
    }
}
