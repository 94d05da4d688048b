using System.Collections.Concurrent;

namespace Peak.Tools
{
    public static class PeakTimeZoneInfo
    {
        private static ConcurrentDictionary<string, TimeZoneInfo> TimeZones { get; } = new ConcurrentDictionary<string, TimeZoneInfo>();

        /// <summary>
        /// Time zone of a Windows id ("Eastern Standard Time") or an IANA id ("America/Montreal"), on any system;
        /// the local time zone when the id is empty or unknown.
        /// </summary>
        public static TimeZoneInfo GetTimeZoneInfo(this string timeZoneId)
        {
            if (string.IsNullOrWhiteSpace(timeZoneId))
            {
                return TimeZoneInfo.Local;
            }

            return TimeZones.GetOrAdd(timeZoneId, id => FindTimeZone(id) ?? TimeZoneInfo.Local);
        }

        /// <summary>
        /// Whether two time zones give the same UTC offsets all through the current year.
        /// </summary>
        public static bool AreTimeZonesSimilar(string timeZoneId1, string timeZoneId2)
        {
            var timeZone1 = string.IsNullOrWhiteSpace(timeZoneId1) ? null : FindTimeZone(timeZoneId1);
            var timeZone2 = string.IsNullOrWhiteSpace(timeZoneId2) ? null : FindTimeZone(timeZoneId2);
            if (timeZone1 == null || timeZone2 == null)
            {
                return false;
            }

            if (timeZone1.Id == timeZone2.Id)
            {
                return true;
            }

            var start = new DateTimeOffset(DateTime.UtcNow.Year, 1, 1, 0, 0, 0, TimeSpan.Zero);
            for (var instant = start; instant < start.AddYears(1); instant = instant.AddHours(12))
            {
                if (timeZone1.GetUtcOffset(instant) != timeZone2.GetUtcOffset(instant))
                {
                    return false;
                }
            }
            return true;
        }

        private static TimeZoneInfo FindTimeZone(string timeZoneId)
        {
            if (TryFind(timeZoneId, out var timeZone))
            {
                return timeZone;
            }

            if (TimeZoneInfo.TryConvertWindowsIdToIanaId(timeZoneId, out var ianaId) && TryFind(ianaId, out timeZone))
            {
                return timeZone;
            }

            if (TimeZoneInfo.TryConvertIanaIdToWindowsId(timeZoneId, out var windowsId) && TryFind(windowsId, out timeZone))
            {
                return timeZone;
            }

            return null;
        }

        private static bool TryFind(string timeZoneId, out TimeZoneInfo timeZone)
        {
            try
            {
                timeZone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
                return true;
            }
            catch (Exception e) when (e is TimeZoneNotFoundException || e is InvalidTimeZoneException)
            {
                timeZone = null;
                return false;
            }
        }
    }
}
