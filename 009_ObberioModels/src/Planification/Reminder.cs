/*
 * Holds a reminder set a number of minutes, hours, days, weeks or months before a due date, along
 * with its own id and the users already notified. GetFireDate turns a due date into the moment the
 * reminder fires. The comparer treats reminders with the same offset as duplicates.
 */
using Newtonsoft.Json;
using Peak.Tools;
using System;
using System.Collections.Generic;

namespace Obberio.Models.Planification
{
    public class Reminder
    {
        public Reminder()
        {
            Id = Guid.NewGuid().Normalize();
            NotifiedUsers = new SortedSet<string>();
        }

        public Reminder(int time, TimeUnit unit) : this()
        {
            Time = time;
            Unit = unit;
        }

        [JsonProperty(Order = 1)]
        public int Time { get; set; }

        [JsonProperty(Order = 2)]
        public TimeUnit Unit { get; set; }

        [JsonProperty(Order = 3)]
        public string Id { get; set; }

        [JsonProperty(Order = 4)]
        public SortedSet<string> NotifiedUsers { get; }

        /// <summary>
        /// The next reminder keeps the same offset but gets a fresh id and an empty notified set.
        /// </summary>
        public Reminder GenerateNextReminder()
        {
            return new Reminder(Time, Unit);
        }

        public DateTime GetFireDate(DateTime dueDate, TimeZoneInfo companyTimeZone, TimeZoneInfo localTimeZone)
        {
            // The due date is converted between the company and local zones with the ConvertTime
            // extension before the offset is subtracted.
            var fireDateTime = new DateTimeOffset(dueDate.ConvertTime(companyTimeZone, localTimeZone));
            switch (Unit)
            {
                case TimeUnit.Minute:
                    fireDateTime = fireDateTime.AddMinutes(-Time);
                    break;
                case TimeUnit.Hour:
                    fireDateTime = fireDateTime.AddHours(-Time);
                    break;
                case TimeUnit.Day:
                    fireDateTime = fireDateTime.AddDays(-Time);
                    break;
                case TimeUnit.Week:
                    // A week counts as seven days, so Time 2 subtracts 14 days. A unit not listed
                    // leaves the date unchanged.
                    fireDateTime = fireDateTime.AddDays(-Time * 7);
                    break;
                case TimeUnit.Month:
                    fireDateTime = fireDateTime.AddMonths(-Time);
                    break;
            }

            // The result is a plain DateTime in the machine's local time, with no offset.
            return fireDateTime.ToLocalTime().DateTime;
        }

        /// <summary>
        /// Newtonsoft.Json leaves NotifiedUsers out when it is null or empty.
        /// </summary>
        public bool ShouldSerializeNotifiedUsers()
        {
            return NotifiedUsers != null && NotifiedUsers.Count > 0;
        }
    }

    /// <summary>
    /// Compares reminders by Time and Unit only, ignoring Id and NotifiedUsers. Two nulls are
    /// equal, and a null hashes to 0.
    /// </summary>
    public class ConflictReminderEqualityComparer : IEqualityComparer<Reminder>
    {
        public static readonly ConflictReminderEqualityComparer Instance = new ConflictReminderEqualityComparer();

        public bool Equals(Reminder x, Reminder y)
        {
            if (x == null && y == null)
            {
                return true;
            }

            return x != null && 
                   y != null && 
                   x.Time == y.Time && 
                   x.Unit == y.Unit;
        }

        public int GetHashCode(Reminder reminder)
        {
            if (reminder == null)
            {
                return 0;
            }

            return (int)(((long)reminder.Time.GetHashCode() + reminder.Unit.GetHashCode()) % int.MaxValue);
        }
    }
}
