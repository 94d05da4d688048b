/*
 * Chooses the wait between replication attempts. While the status is offline, the wait grows by a
 * fixed step from the previous value up to a cap; any other status resets it to the starting
 * value.
 */
using PilgrimFramework.Models;
using System.Collections.Concurrent;

namespace PilgrimFramework.Replication
{
    internal class OfflineSleepTimeCalculator : IOfflineSleepTimeCalculator
    {
        public OfflineSleepTimeCalculator()
        {
            StartingWaitTimeOffline = Constants.StartingWaitTimeOffline;
            WaitTimeOfflineIncrement = Constants.WaitTimeOfflineIncrement;
            MaximumWaitTimeOffline = Constants.MaximumWaitTimeOffline;
        }
        private static class Constants
        {
            /// <summary>
            /// With these values, consecutive offline calls starting from 1000 give 2000, 3000 and
            /// so on up to 10000, then stay at 10000.
            /// </summary>
            public const int StartingWaitTimeOffline = 1000;
            public const int WaitTimeOfflineIncrement = 1000;
            public const int MaximumWaitTimeOffline = 10000;
        }

        private int StartingWaitTimeOffline { get; set; }

        private int WaitTimeOfflineIncrement { get; set; }

        private int MaximumWaitTimeOffline { get; set; }

        /// <summary>
        /// Examples: Offline with a previous value of 3000 gives 4000, and with 10000 or more gives
        /// 10000. Any other status gives 1000 whatever the previous value.
        /// </summary>
        public int GetSleepTime(ReplicationStatus currentStatus, int previousSleepTime)
        {
            var sleepTime = Constants.StartingWaitTimeOffline;

            if (currentStatus == ReplicationStatus.Offline)
            {
                if (previousSleepTime >= Constants.MaximumWaitTimeOffline)
                {
                    sleepTime = Constants.MaximumWaitTimeOffline;
                }
                else
                {
                    sleepTime = previousSleepTime + Constants.WaitTimeOfflineIncrement;
                }
            }

            return sleepTime;
        }
    }
}
