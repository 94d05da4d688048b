/*
 * Replication lifecycle states; Stopped is first, so it is the default value.
 */
namespace PilgrimFramework.Models
{
    public enum ReplicationStatus
    {
        Stopped,
        Idle,
        Active,
        Offline,
        Failed,
        Dispose
    }
}
