/*
 * Computes growing wait times. Each call doubles the previous wait within the minimum and maximum
 * bounds. If more than twice the previous wait has passed since the last call, the previous wait
 * is first reduced by the excess and halved.
 */
using System;
using System.Linq;

namespace Peak.Tools
{
    public class ExponentialBackoff
    {
        private static class Constants
        {
            public static readonly int MinimumWaitTime = 500;   // 0.5 second
            public static readonly int MaximumWaitTime = 64000; // 64 seconds
        }

        private int PreviousWaitTime { get; set; }
        
        private DateTime LastSleepTime { get; set; }

        public int MinimumWaitTime { get; }
        public int MaximumWaitTime { get; }

        public ExponentialBackoff()
            : this(Constants.MinimumWaitTime, Constants.MaximumWaitTime)
        {
        }
        public ExponentialBackoff(int minSleep, int maxSleep)
        {
            // Starting from the latest possible time makes the first elapsed time negative, so the
            // first call skips the reduction and returns 500 * 2 = 1000 with the default bounds.
            this.LastSleepTime = DateTime.MaxValue;
            this.MinimumWaitTime = minSleep;
            this.MaximumWaitTime = maxSleep;
        }


        public int GetSleepTime()
        {
            var timeElapsedSinceLastSleep = DateTime.Now - this.LastSleepTime;

            // Example: a previous wait of 2000 and 5000 ms elapsed give an excess of 1000. That
            // leaves 2000 - 1000 = 1000, halved to 500, raised to the minimum 500, then doubled to
            // 1000. A long pause can drive the value negative, and the minimum then absorbs it.
            if (timeElapsedSinceLastSleep.TotalMilliseconds > (2 * this.PreviousWaitTime))
            {
                var diff = (int)timeElapsedSinceLastSleep.TotalMilliseconds - (2 * this.PreviousWaitTime);
                this.PreviousWaitTime -= diff;
                this.PreviousWaitTime /= 2;
            }

            this.PreviousWaitTime = Math.Max(this.PreviousWaitTime, this.MinimumWaitTime);
            this.PreviousWaitTime *= 2;

            // With the defaults, back-to-back calls give 1000, 2000, ..., 32000, 64000 and then
            // stay at 64000.
            this.PreviousWaitTime = Math.Min(this.PreviousWaitTime, this.MaximumWaitTime);

            this.LastSleepTime = DateTime.Now;

            return this.PreviousWaitTime;
        }

        /// <summary>
        /// Next delay to wait: back to the minimum when the previous wait is long past, otherwise doubled (see <see cref="GetSleepTime"/>).
        /// </summary>
        public TimeSpan ResetOrGetNextDelay()
        {
            return TimeSpan.FromMilliseconds(this.GetSleepTime());
        }

    }
}
