using Obberio.Models.Planification;

namespace Obberio.Models.Tests
{
    public class RepeatTests
    {
        private static readonly DateTimeOffset Monday = new(2025, 1, 6, 9, 30, 0, TimeSpan.FromHours(-5));

        public static TheoryData<Repeat, DateTimeOffset, DateTimeOffset> NextDates => new()
        {
            { new Daily(), Monday, Monday.AddDays(1) },
            { new Daily(new[] { DayOfWeek.Monday, DayOfWeek.Friday }), Monday, Monday.AddDays(4) },
            { new Daily(new[] { DayOfWeek.Monday, DayOfWeek.Friday }), Monday.AddDays(4), Monday.AddDays(7) },
            { new Weekly(), Monday, Monday.AddDays(7) },
            { new WeeklyOnDays(2, new[] { DayOfWeek.Tuesday }), Monday, Monday.AddDays(1) },
            { new WeeklyOnDays(2, new[] { DayOfWeek.Monday }), Monday, Monday.AddDays(14) },
            { new Monthly(), Monday, Monday.AddMonths(1) },
            { new MonthlyByDayNumber(1, 31), Monday, new DateTimeOffset(2025, 2, 28, 9, 30, 0, Monday.Offset) },
            { new MonthlyByDayOfWeek(1, WeekOccurrence.Second, DayOfWeek.Tuesday), Monday, new DateTimeOffset(2025, 2, 11, 9, 30, 0, Monday.Offset) },
            { new MonthlyByDayOfWeek(2, WeekOccurrence.Last, DayOfWeek.Friday), Monday, new DateTimeOffset(2025, 3, 28, 9, 30, 0, Monday.Offset) },
            { new Yearly(), Monday, Monday.AddYears(1) },
            { new CustomRepeat(90, TimeUnit.Minute), Monday, Monday.AddMinutes(90) },
            { new CustomRepeat(2, TimeUnit.Week), Monday, Monday.AddDays(14) },
            { new CustomRepeat(3, TimeUnit.Month), Monday, Monday.AddMonths(3) },
            { new CustomRepeat(-1, TimeUnit.Month), new DateTimeOffset(2025, 1, 31, 0, 0, 0, TimeSpan.Zero), new DateTimeOffset(2025, 2, 28, 0, 0, 0, TimeSpan.Zero) },
        };

        [Theory]
        [MemberData(nameof(NextDates))]
        public void GenerateNewDate_GivesNextOccurrence(Repeat repeat, DateTimeOffset date, DateTimeOffset expected)
        {
            Assert.Equal(expected, repeat.GenerateNewDate(date));
        }

        [Fact]
        public void Monthly_FromOriginalStart_ReturnsToOriginalDay()
        {
            var start = new DateTimeOffset(2025, 1, 31, 8, 0, 0, TimeSpan.Zero);
            var february = new Monthly().GenerateNewDate(start, start);
            var march = new Monthly().GenerateNewDate(february, start);

            Assert.Equal(28, february.Day);
            Assert.Equal(new DateTimeOffset(2025, 3, 31, 8, 0, 0, TimeSpan.Zero), march);
        }

        [Fact]
        public void IsDateMatch_FollowsRule()
        {
            var lastFriday = new MonthlyByDayOfWeek(1, WeekOccurrence.Last, DayOfWeek.Friday);
            Assert.True(lastFriday.IsDateMatch(new DateTimeOffset(2025, 1, 31, 0, 0, 0, TimeSpan.Zero)));
            Assert.False(lastFriday.IsDateMatch(new DateTimeOffset(2025, 1, 24, 0, 0, 0, TimeSpan.Zero)));
            Assert.True(new MonthlyByDayNumber(1, 31).IsDateMatch(new DateTimeOffset(2025, 2, 28, 0, 0, 0, TimeSpan.Zero)));
            Assert.False(new Daily(new[] { DayOfWeek.Tuesday }).IsDateMatch(Monday));
        }

        [Fact]
        public void EqualRepeats_HaveEqualHashCodes()
        {
            var a = new Daily(new[] { DayOfWeek.Monday, DayOfWeek.Friday });
            var b = new Daily(new[] { DayOfWeek.Friday, DayOfWeek.Monday });
            var c = new WeeklyOnDays(2, new[] { DayOfWeek.Monday });

            Assert.Equal(a, b);
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            Assert.Equal(c, c.Copy());
            Assert.Equal(c.GetHashCode(), c.Copy().GetHashCode());
            Assert.NotEqual(c, new WeeklyOnDays(1, new[] { DayOfWeek.Monday }));
        }

        [Theory]
        [InlineData(30, TimeUnit.Minute, -0.5)]
        [InlineData(2, TimeUnit.Hour, -2)]
        [InlineData(1, TimeUnit.Day, -24)]
        [InlineData(1, TimeUnit.Week, -168)]
        public void Reminder_FiresBeforeDueDateInLocalTime(int time, TimeUnit unit, double hours)
        {
            var company = TimeZoneInfo.CreateCustomTimeZone("company", TimeSpan.FromHours(-5), "company", "company");
            var due = new DateTime(2025, 3, 20, 12, 0, 0);

            var fire = new Reminder(time, unit).GetFireDate(due, company, TimeZoneInfo.Local);

            var expected = TimeZoneInfo.ConvertTime(new DateTimeOffset(due, TimeSpan.FromHours(-5)), TimeZoneInfo.Local).AddHours(hours).DateTime;
            Assert.Equal(expected, fire);
        }
    }
}
