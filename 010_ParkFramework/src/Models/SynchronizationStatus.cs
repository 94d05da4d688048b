/*
 * Replication states stored as a short, from Stopped (0) to Dispose (5).
 */
namespace ParkFramework.Models
{
    public enum SynchronizationStatus : short
    {
        Stopped,
        Idle,
        Active,
        Offline,
        Failed,
        Dispose
    }
}
