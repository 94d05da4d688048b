/*
 * Computes the next sleep time from the current replication status and the previous sleep time.
 */
using PilgrimFramework.Models;

namespace PilgrimFramework.Replication
{
    internal interface IOfflineSleepTimeCalculator
    {
        int GetSleepTime(ReplicationStatus currentStatus, int previousSleepTime);
    }
}
