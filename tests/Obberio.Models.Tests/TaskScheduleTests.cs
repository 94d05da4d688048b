using Obberio.Models.Planification;

namespace Obberio.Models.Tests
{
    public class TaskScheduleTests
    {
        private static readonly TimeSpan Est = TimeSpan.FromHours(-5);

        private static readonly TimeZoneInfo Eastern = TimeZoneInfo.CreateCustomTimeZone(
            "Eastern", Est, "Eastern", "Eastern", "Eastern daylight",
            new[]
            {
                TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(
                    new DateTime(2000, 1, 1), new DateTime(2099, 12, 31), TimeSpan.FromHours(1),
                    TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 2, 0, 0), 3, 2, DayOfWeek.Sunday),
                    TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 2, 0, 0), 11, 1, DayOfWeek.Sunday))
            });

        private static DateTimeOffset At(int month, int day, int hour = 8, double offset = -5)
            => new(2025, month, day, hour, 0, 0, TimeSpan.FromHours(offset));

        private static TaskSchedule Schedule(Repeat repeat, DateTimeOffset start) => new()
        {
            Id = "s",
            Name = "Rounds",
            Enabled = true,
            Repeat = repeat,
            StartDate = start
        };

        [Fact]
        public void GetNextOccurrenceDate_DailyAfterDate()
        {
            var next = TaskScheduleFormGenerator.GetNextOccurrenceDate(Schedule(new Daily(), At(1, 6)), At(1, 10, 9), Eastern);

            Assert.Equal(At(1, 11), next);
        }

        [Fact]
        public void GetNextOccurrenceDate_KeepsTimeOfDayAcrossDaylightSaving()
        {
            var next = TaskScheduleFormGenerator.GetNextOccurrenceDate(Schedule(new Weekly(), At(3, 3)), At(3, 5), Eastern);

            Assert.Equal(At(3, 10, 8, -4), next);
            Assert.Equal(8, next.Value.Hour);
        }

        [Fact]
        public void Seasons_WrapAroundTheYear()
        {
            var schedule = Schedule(new Weekly(), At(6, 2));
            schedule.SeasonalStartDate = At(11, 1);
            schedule.SeasonalEndDate = At(3, 31);

            Assert.True(TaskScheduleFormGenerator.IsWithinSeason(At(1, 15), At(11, 1), At(3, 31)));
            Assert.False(TaskScheduleFormGenerator.IsWithinSeason(At(6, 1), At(11, 1), At(3, 31)));
            Assert.Equal(At(11, 3, 8, -5), TaskScheduleFormGenerator.GetFirstOccurrenceDate(schedule, Eastern));
        }

        [Fact]
        public void GetOccurrenceNumber_FastAndIterativePaths()
        {
            Assert.Equal(4, TaskScheduleFormGenerator.GetOccurrenceNumber(Schedule(new Weekly(), At(1, 6)), At(1, 27)));
            Assert.Throws<ArgumentException>(() => TaskScheduleFormGenerator.GetOccurrenceNumber(Schedule(new Weekly(), At(1, 6)), At(1, 28)));

            var monWed = Schedule(new WeeklyOnDays(1, new[] { DayOfWeek.Monday, DayOfWeek.Wednesday }), At(1, 6));
            Assert.Equal(4, TaskScheduleFormGenerator.GetOccurrenceNumber(monWed, At(1, 15)));
            Assert.Throws<ArgumentException>(() => TaskScheduleFormGenerator.GetOccurrenceNumber(monWed, At(1, 16)));
        }

        [Theory]
        [InlineData(DueDateType.EndOfDay, 1, 9, 0)]
        [InlineData(DueDateType.EndOfWeek, 1, 11, 0)]
        [InlineData(DueDateType.EndOfMonth, 2, 1, 0)]
        [InlineData(DueDateType.Duration, 1, 9, 8)]
        public void CalculateDueDate_ByType(DueDateType type, int month, int day, int hour)
        {
            var schedule = Schedule(new Daily(), At(1, 8));
            schedule.DueDateType = type;

            Assert.Equal(At(month, day, hour), TaskScheduleFormGenerator.CalculateDueDate(schedule, At(1, 8), Eastern));

            schedule.TimeToComplete = TimeSpan.FromHours(3);
            if (type == DueDateType.Duration)
            {
                Assert.Equal(At(1, 8, 11), TaskScheduleFormGenerator.CalculateDueDate(schedule, At(1, 8), Eastern));
            }
        }

        [Fact]
        public void GetFirstDoableOccurrenceDate_FirstWithDueDateAhead()
        {
            var schedule = Schedule(new Daily(), At(1, 6));
            schedule.TimeToComplete = TimeSpan.FromDays(2);

            Assert.Equal(At(1, 9), TaskScheduleFormGenerator.GetFirstDoableOccurrenceDate(schedule, At(1, 10, 9), Eastern));

            var once = Schedule(null, At(1, 6));
            Assert.Null(TaskScheduleFormGenerator.GetFirstDoableOccurrenceDate(once, At(1, 10, 9), Eastern));
        }

        [Fact]
        public void GetFirstDoableOccurrenceDate_KeepsOccurrencesDueAtEndOfMonth()
        {
            var schedule = Schedule(new Daily(), At(1, 6).AddYears(-1));
            schedule.DueDateType = DueDateType.EndOfMonth;

            Assert.Equal(At(1, 1), TaskScheduleFormGenerator.GetFirstDoableOccurrenceDate(schedule, At(1, 25, 9), Eastern));
        }

        [Fact]
        public void GetOccurrencesNeedingForms_ListsMissingForcedOccurrences()
        {
            var schedule = Schedule(new Daily(), At(1, 6));
            schedule.LastProcessedDate = At(1, 6);

            Assert.Empty(TaskScheduleFormGenerator.GetOccurrencesNeedingForms(schedule, _ => false, At(1, 8, 12), Eastern));

            schedule.ForcedRepeat = true;
            var missing = TaskScheduleFormGenerator.GetOccurrencesNeedingForms(schedule, id => id == "1-1-s", At(1, 8, 12), Eastern);

            Assert.Equal(new[] { At(1, 7), At(1, 8), At(1, 9) }, missing);
        }

        [Fact]
        public void CreateFormFromSchedule_BuildsOccurrenceForm()
        {
            var schedule = Schedule(new Daily(), At(1, 6));
            schedule.Generation = 2;
            schedule.AdditionalTaskTags.Add("rounds");
            schedule.Reminder = new Reminder(1, TimeUnit.Hour);
            schedule.ReadOnlyUntilOffset = TimeSpan.FromHours(1);

            var form = TaskScheduleFormGenerator.CreateFormFromSchedule(schedule, TaskScheduleFormGenerator.CreateDefaultTaskTemplate(), At(1, 8), 3, Eastern);

            Assert.Equal("3-2-s", form.Id);
            Assert.Equal("Rounds", form.Name);
            Assert.Equal(At(1, 8), form.StartDueDate);
            Assert.Equal(At(1, 9), form.DueDate);
            Assert.Equal(At(1, 8, 7), form.ReadOnlyUntilDate);
            Assert.IsType<Daily>(form.Repeat);
            Assert.Contains("rounds", form.Tags);
            Assert.NotSame(schedule.Reminder, form.Reminder);
            Assert.Single(form.VisualElements);

            schedule.ForcedRepeat = true;
            Assert.Null(TaskScheduleFormGenerator.CreateFormFromSchedule(schedule, TaskScheduleFormGenerator.CreateDefaultTaskTemplate(), At(1, 8), 3, Eastern).Repeat);
        }
    }
}
