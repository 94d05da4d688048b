using System;
using System.Collections.Generic;
using System.Linq;
using Peak.Tools;
using Obberio.Models;
using Obberio.Models.Link;
using Obberio.Models.VisualElements;

namespace Obberio.Models.Planification
{
    /// <summary>
    /// Helper class for generating forms from task schedules in a backend independent manner.
    /// </summary>
    public static class TaskScheduleFormGenerator
    {
        /// <summary>
        /// Generates a unique form ID for a task schedule occurrence using the deterministic format
        /// {OccurrenceNumber}-{Generation}-{ScheduleId}.
        /// OccurrenceNumber is at the front for debug visibility.
        /// </summary>
        public static string GenerateFormId(TaskSchedule schedule, int occurrenceNumber)
        {
            return $"{occurrenceNumber}-{schedule.Generation}-{schedule.Id}";
        }

        /// <summary>
        /// Calculates the occurrence number for a specific date.
        /// Pure computation from StartDate + Repeat - no per-form metadata read needed.
        /// Occurrence #1 = StartDate, #2 = second occurrence, etc.
        /// </summary>
        public static int GetOccurrenceNumber(TaskSchedule schedule, DateTimeOffset targetDate)
        {
            if (schedule.Repeat == null)
                return 1;

            var fast = TryGetOccurrenceNumberFast(schedule.Repeat, schedule.StartDate, targetDate);
            if (fast.HasValue)
                return fast.Value;

            int count = 1;
            DateTimeOffset date = schedule.StartDate;

            if (!schedule.Repeat.IsDateMatch(date))
                date = AdvanceToFirstMatch(date, schedule.Repeat);

            // Safety: try up to 10,000 occurrences to find the target
            int safety = Constants.MaxIterationsForNextOccurrence;
            while (date.Date < targetDate.Date)
            {
                date = schedule.Repeat.GenerateNewDate(date, schedule.StartDate);
                if (date.Date <= targetDate.Date)
                    count++;

                safety--;
                if (safety <= 0)
                    throw new ArgumentException($"Target date {targetDate:yyyy-MM-dd} was not reached after {Constants.MaxIterationsForNextOccurrence} occurrences from {schedule.StartDate:yyyy-MM-dd}.", nameof(targetDate));
            }

            if (date.Date != targetDate.Date)
                throw new ArgumentException($"Target date {targetDate:yyyy-MM-dd} is not a valid occurrence for this repeat pattern. The nearest valid occurrence is {date:yyyy-MM-dd}.", nameof(targetDate));

            return count;
        }

        /// <summary>
        /// Computes occurrence numbers arithmetically for supported repeat types,
        /// avoiding the loop over every previous occurrence.
        /// Returns null when the repeat type requires iterative computation.
        /// </summary>
        private static int? TryGetOccurrenceNumberFast(
            Repeat repeat, DateTimeOffset startDate, DateTimeOffset targetDate)
        {
            if (targetDate <= startDate)
                return 1;

            double diffDays = (targetDate.DateTime - startDate.DateTime).TotalDays;

            switch (repeat)
            {
                case Weekly when targetDate.DayOfWeek != startDate.DayOfWeek:
                    throw new ArgumentException($"Target date {targetDate:yyyy-MM-dd} ({targetDate.DayOfWeek}) is not a valid occurrence for Weekly repeat starting on {startDate.DayOfWeek}.", nameof(targetDate));

                case Weekly:
                    return (int)(diffDays / 7) + 1;

                case Daily daily
                    when daily.DaysOfWeek == null || daily.DaysOfWeek.Count == 0 || daily.DaysOfWeek.Count == 7:
                    return (int)diffDays + 1;

                case WeeklyOnDays:
                    return null;

                case CustomRepeat cr when cr.Time > 0:
                    switch (cr.Unit)
                    {
                        case TimeUnit.Minute:
                            return (int)((targetDate - startDate).TotalMinutes / cr.Time) + 1;
                        case TimeUnit.Hour:
                            return (int)((targetDate - startDate).TotalHours / cr.Time) + 1;
                        case TimeUnit.Day:
                            return (int)(diffDays / cr.Time) + 1;
                        case TimeUnit.Week:
                            return (int)(diffDays / (7 * cr.Time)) + 1;
                        default:
                            return null;
                    }

                default:
                    return null;
            }
        }

        /// <summary>
        /// Calculates the next occurrence date for a task schedule.
        /// </summary>
        public static DateTimeOffset? GetNextOccurrenceDate(
            TaskSchedule schedule,
            DateTimeOffset afterDate,
            TimeZoneInfo timeZone)
        {
            if (!schedule.Enabled || schedule.Repeat == null)
                return null;

            DateTimeOffset occurrenceDate = schedule.StartDate;

            // Ensure the start date matches the repeat pattern
            if (!schedule.Repeat.IsDateMatch(occurrenceDate))
            {
                occurrenceDate = AdvanceToFirstMatch(occurrenceDate, schedule.Repeat);
            }

            // Skip ahead near afterDate to avoid iterating from StartDate through to now.
            if (occurrenceDate < afterDate)
            {
                occurrenceDate = SkipToNearNow(occurrenceDate, schedule.Repeat, afterDate);
            }

            // Generate occurrences until we find one after afterDate
            DateTimeOffset adjustedDate = AdjustForDaylightSavingIfNeeded(
                schedule.Repeat, schedule.StartDate, occurrenceDate, timeZone);

            int safety = Constants.MaxIterationsForNextOccurrence;
            while (adjustedDate <= afterDate)
            {
                occurrenceDate = schedule.Repeat.GenerateNewDate(occurrenceDate, schedule.StartDate);
                adjustedDate = AdjustForDaylightSavingIfNeeded(
                    schedule.Repeat, schedule.StartDate, occurrenceDate, timeZone);

                safety--;
                if (safety <= 0 || occurrenceDate.Year - DateTimeOffset.Now.Year > Constants.MaxYearsInFuture)
                    return null;
            }

            if (schedule.SeasonalStartDate.HasValue && schedule.SeasonalEndDate.HasValue)
            {
                int safety2 = Constants.MaxIterationsForNextOccurrence;
                while (!IsWithinSeason(occurrenceDate, schedule.SeasonalStartDate.Value, schedule.SeasonalEndDate.Value))
                {
                    occurrenceDate = schedule.Repeat.GenerateNewDate(occurrenceDate, schedule.StartDate);
                    safety2--;
                    if (safety2 <= 0 || occurrenceDate.Year - DateTimeOffset.Now.Year > Constants.MaxYearsInFuture)
                        return null;
                }
                adjustedDate = AdjustForDaylightSavingIfNeeded(
                    schedule.Repeat, schedule.StartDate, occurrenceDate, timeZone);
            }

            return adjustedDate;
        }

        /// <summary>
        /// Calculates the first occurrence date for a task schedule.
        /// </summary>
        public static DateTimeOffset? GetFirstOccurrenceDate(
            TaskSchedule schedule,
            TimeZoneInfo timeZone)
        {
            if (!schedule.Enabled)
                return null;

            DateTimeOffset occurrenceDate = schedule.StartDate;

            if (schedule.Repeat != null && !schedule.Repeat.IsDateMatch(occurrenceDate))
            {
                occurrenceDate = AdjustForDaylightSavingIfNeeded(
                    schedule.Repeat,
                    schedule.StartDate,
                    AdvanceToFirstMatch(occurrenceDate, schedule.Repeat),
                    timeZone);
            }

            // If start date is out of season, advance to the next in-season occurrence
            if (schedule.SeasonalStartDate.HasValue && schedule.SeasonalEndDate.HasValue)
            {
                if (!IsWithinSeason(occurrenceDate, schedule.SeasonalStartDate.Value, schedule.SeasonalEndDate.Value))
                {
                    return GetNextOccurrenceDate(schedule, occurrenceDate, timeZone);
                }
            }

            return occurrenceDate;
        }

        /// <summary>
        /// Determines if multiple concurrent occurrences should exist based on TimeToComplete vs repeat interval.
        /// Only returns a value for repeating tasks with a known repeat interval.
        /// </summary>
        public static int? GetConcurrentOccurrenceCount(TaskSchedule schedule)
        {
            if (schedule.Repeat == null || !schedule.TimeToComplete.HasValue)
                return null;

            TimeSpan? repeatInterval = schedule.Repeat.GetApproximateInterval();
            if (!repeatInterval.HasValue || repeatInterval.Value.Ticks <= 0)
                return null;

            double ratio = (double)schedule.TimeToComplete.Value.Ticks / repeatInterval.Value.Ticks;
            if (ratio > 1)
            {
                return Math.Min((int)Math.Ceiling(ratio), Constants.MaxConcurrentOccurrences);
            }

            return null;
        }

        /// <summary>
        /// Calculates the due date for a form based on the task schedule and the current time.
        /// The due date indicates when the task for the specific occurrence should be finished exactly.
        /// </summary>   
        public static DateTimeOffset CalculateDueDate(TaskSchedule schedule, DateTimeOffset occurrenceStartDate, TimeZoneInfo timeZone)
        {
            switch (schedule.DueDateType)
            {
                case DueDateType.EndOfDay:
                    var endOfDay = new DateTime(
                        occurrenceStartDate.Year,
                        occurrenceStartDate.Month,
                        occurrenceStartDate.Day,
                        0, 0, 0,
                        DateTimeKind.Unspecified).AddDays(1); // beginning of next day
                    return new DateTimeOffset(endOfDay, timeZone.GetUtcOffset(endOfDay));

                case DueDateType.EndOfMonth:
                    var endOfMonth = new DateTime(
                        occurrenceStartDate.Year,
                        occurrenceStartDate.Month,
                        1,
                        0, 0, 0,
                        DateTimeKind.Unspecified).AddMonths(1); // beginning of next month
                    return new DateTimeOffset(endOfMonth, timeZone.GetUtcOffset(endOfMonth));

                case DueDateType.EndOfWeek:
                    // Find the end of the week (default Friday = 5)
                    int targetDay = schedule.EndOfWeekDay ?? Constants.DefaultEndOfWeekDay;
                    int currentDay = (int)occurrenceStartDate.DayOfWeek;
                    int daysToAdd = (targetDay - currentDay + 7) % 7;

                    var endOfWeek = occurrenceStartDate.AddDays(daysToAdd + 1); // beginning of day after endOfWeek
                    var endOfWeekLocal = new DateTime(endOfWeek.Year, endOfWeek.Month, endOfWeek.Day, 0, 0, 0, DateTimeKind.Unspecified);
                    return new DateTimeOffset(endOfWeekLocal, timeZone.GetUtcOffset(endOfWeekLocal));

                case DueDateType.Duration:
                default:
                    if (schedule.TimeToComplete.HasValue)
                    {
                        return occurrenceStartDate.Add(schedule.TimeToComplete.Value);
                    }
                    else if (schedule.Repeat != null)
                    {
                        return schedule.Repeat.GenerateNewDate(occurrenceStartDate, schedule.StartDate);
                    }
                    else
                    {
                        // End of the current day
                        var todayLocal = new DateTime(
                            occurrenceStartDate.Year,
                            occurrenceStartDate.Month,
                            occurrenceStartDate.Day,
                            0, 0, 0,
                            DateTimeKind.Unspecified).AddDays(1); // beginning of next day
                        return new DateTimeOffset(todayLocal, timeZone.GetUtcOffset(todayLocal));
                    }
            }
        }

        /// <summary>
        /// Creates a copy of the template and replaces the forms content and adds this specific tasks' name and settings on it.
        /// </summary>
        public static FormModel CreateFormFromSchedule(
            TaskSchedule schedule,
            TemplateModel template,
            DateTimeOffset occurrenceDate,
            int occurrenceNumber,
            TimeZoneInfo timeZone)
        {
            // Create form from template
            FormModel form = template.CreateForm();

            // Clear inherited data
            form.TagsChanges.Clear();
            form.ActionDetails.Clear();

            // Set form identity
            form.Id = GenerateFormId(schedule, occurrenceNumber);
            form.Name = schedule.Name;
            form.FormNameTranslations = schedule.TranslatedNames;

            if (schedule.TranslatedNames != null && schedule.TranslatedNames.Count > 1)
            {
                form.SupportedLanguages = schedule.TranslatedNames.Keys.ToArray();
            }

            // Set dates
            form.StartDueDate = occurrenceDate;
            bool formDateIncludesTime = template.TemplateId == "CustomTaskTemplate"
                ? occurrenceDate.DateTime.Hour != 0 || occurrenceDate.DateTime.Minute != 0
                : template.FormDateHasTime;
            form.FormDate = Peak.Tools.CommonExtensions.Normalize(form.StartDueDate.Value, formDateIncludesTime);

            // Set due date using the specialized CalculateDueDate function
            form.DueDate = CalculateDueDate(schedule, occurrenceDate, timeZone);
            form.DueDateAndRepeatLastModified = DateTimeOffset.Now;

            // Set read-only until date
            if (schedule.ReadOnlyUntilOffset.HasValue)
            {
                form.ReadOnlyUntilDate = occurrenceDate.Subtract(schedule.ReadOnlyUntilOffset.Value);
            }

            // Set repeat settings (suppressed when schedule.ForcedRepeat=true,
            // in which case the schedule per-occurrence mechanism owns regeneration)
            if (schedule.Repeat != null && (!schedule.ForcedRepeat.HasValue || !schedule.ForcedRepeat.Value))
            {
                form.Repeat = schedule.Repeat.Copy();
            }

            // Set additional tags
            if (schedule.AdditionalTaskTags != null && schedule.AdditionalTaskTags.Count > 0)
            {
                form.Tags.AddRange(schedule.AdditionalTaskTags.Except(form.Tags));
            }

            // Set reminder
            if (schedule.Reminder != null)
            {
                form.Reminder = schedule.Reminder.GenerateNextReminder();
                form.ReminderLastModified = DateTimeOffset.Now;
            }

            // Add PDF links to form
            if (schedule.PdfLinks != null && schedule.PdfLinks.Count > 0)
            {
                foreach (var pdfLink in schedule.PdfLinks)
                {
                    if (pdfLink.IsPdfByRef)
                    {
                        var refLink = new Models.Link.RefExternalLink(
                            Guid.NewGuid(),
                            pdfLink.Path,
                            pdfLink.Name,
                            Models.Link.ExternalLink.TypeLink.Pdf,
                            isNew: !pdfLink.LinkHistoryId.HasValue,
                            noSignatureRequested: !pdfLink.RequestSignatureOnChange);
                        if (pdfLink.LinkHistoryId.HasValue)
                            refLink.LinkHistoryId = pdfLink.LinkHistoryId.Value;
                        form.ExternalLinkFolder.RefExternalLinks.Add(refLink);
                    }
                    else
                    {
                        var externalLink = new Models.Link.ExternalLink(
                            pdfLink.Path,
                            pdfLink.Name,
                            Models.Link.ExternalLink.TypeLink.Pdf);
                        form.ExternalLinkFolder.ExternalLinks.Add(externalLink);
                    }
                }
            }

            return form;
        }

        /// <summary>
        /// Finds the first occurrence whose due date is in the future, letting the user work on the current
        /// occurrence right up to its due date.
        /// </summary>
        public static DateTimeOffset? GetFirstDoableOccurrenceDate(
            TaskSchedule schedule,
            DateTimeOffset now,
            TimeZoneInfo timeZone)
        {
            if (!schedule.Enabled)
                return null;

            DateTimeOffset occurrenceDate = schedule.StartDate;

            // Ensure the start date matches the repeat pattern
            if (schedule.Repeat != null && !schedule.Repeat.IsDateMatch(occurrenceDate))
            {
                occurrenceDate = AdvanceToFirstMatch(occurrenceDate, schedule.Repeat);
            }

            // For repeating schedules, skip ahead near now to avoid iterating from a past
            // StartDate through to the current occurrence. The due-date iteration below
            // still confirms the exact occurrence.
            //
            // Subtract TimeToComplete from now for the skip target, so that earlier
            // occurrences whose due dates are still in the future are not skipped.
            if (schedule.Repeat != null && occurrenceDate < now)
            {
                DateTimeOffset skipTarget = schedule.TimeToComplete.HasValue
                    ? now - schedule.TimeToComplete.Value
                    : now;
                // End-of-week and end-of-month due dates lie up to a week or a month after the occurrence.
                if (schedule.DueDateType == DueDateType.EndOfWeek)
                    skipTarget = now.AddDays(-7);
                else if (schedule.DueDateType == DueDateType.EndOfMonth)
                    skipTarget = now.AddMonths(-1);
                occurrenceDate = SkipToNearNow(occurrenceDate, schedule.Repeat, skipTarget);
            }

            // If start date is out of season, advance to the next in-season occurrence
            if (schedule.SeasonalStartDate.HasValue && schedule.SeasonalEndDate.HasValue)
            {
                if (!IsWithinSeason(occurrenceDate, schedule.SeasonalStartDate.Value, schedule.SeasonalEndDate.Value))
                {
                    var nextInSeason = GetNextOccurrenceDate(schedule, occurrenceDate, timeZone);
                    if (!nextInSeason.HasValue)
                        return null;
                    occurrenceDate = nextInSeason.Value;
                }
            }

            // For non-repeating schedules, the single occurrence is doable only until its due date
            if (schedule.Repeat == null)
            {
                return CalculateDueDate(schedule, occurrenceDate, timeZone) > now ? occurrenceDate : null;
            }

            // For repeating schedules, find the first occurrence with due date in the future
            DateTimeOffset adjustedDate = AdjustForDaylightSavingIfNeeded(
                schedule.Repeat, schedule.StartDate, occurrenceDate, timeZone);

            int safety = Constants.MaxIterationsForNextOccurrence;
            while (CalculateDueDate(schedule, adjustedDate, timeZone) <= now)
            {
                occurrenceDate = schedule.Repeat.GenerateNewDate(occurrenceDate, schedule.StartDate);
                safety--;
                if (safety <= 0 || occurrenceDate.Year - now.Year > Constants.MaxYearsInFuture)
                    return null;

                // Skip to next in-season occurrence when it has ended
                if (schedule.SeasonalStartDate.HasValue && schedule.SeasonalEndDate.HasValue)
                {
                    while (!IsWithinSeason(occurrenceDate, schedule.SeasonalStartDate.Value, schedule.SeasonalEndDate.Value))
                    {
                        occurrenceDate = schedule.Repeat.GenerateNewDate(occurrenceDate, schedule.StartDate);
                        safety--;
                        if (safety <= 0 || occurrenceDate.Year - now.Year > Constants.MaxYearsInFuture)
                            return null;
                    }
                }

                adjustedDate = AdjustForDaylightSavingIfNeeded(
                    schedule.Repeat, schedule.StartDate, occurrenceDate, timeZone);
            }

            return adjustedDate;
        }

        /// <summary>
        /// Gets the occurrence dates that need forms created, for enabled schedules with forced repeat.
        /// Uses LastProcessedDate and occurrence numbers to detect missing forms.
        /// The occurrence number is calculated from StartDate + Repeat - no per-form metadata read needed.
        /// </summary>
        /// <param name="schedule">The task schedule</param>
        /// <param name="formExists">Function that checks if a form with a given ID exists</param>
        /// <param name="now">Current time</param>
        /// <param name="timeZone">Activity timezone</param>
        /// <param name="preventBacklog">When true, ignores LastProcessedDate and iterates from the first
        /// doable occurrence.</param>
        /// <returns>List of occurrence dates that need forms created</returns>
        public static List<DateTimeOffset> GetOccurrencesNeedingForms(
            TaskSchedule schedule,
            Func<string, bool> formExists,
            DateTimeOffset now,
            TimeZoneInfo timeZone,
            bool preventBacklog = false)
        {
            var missingDates = new List<DateTimeOffset>();

            if (!schedule.Enabled || schedule.Repeat == null)
                return missingDates;
            if (!schedule.ForcedRepeat.HasValue || !schedule.ForcedRepeat.Value)
                return missingDates;

            // Determine where to start scanning from
            // When preventBacklog is true, ignore LastProcessedDate and always scan from
            // the first doable occurrence.
            DateTimeOffset? startFrom = preventBacklog ? null : schedule.LastProcessedDate;
            DateTimeOffset? firstOccurrence = startFrom.HasValue
                ? GetOccurrenceAtOrAfter(schedule, startFrom.Value, timeZone)
                : GetFirstDoableOccurrenceDate(schedule, now, timeZone);

            if (!firstOccurrence.HasValue)
                return missingDates;

            DateTimeOffset occurrenceDate = firstOccurrence.Value;
            int lastOccurrenceNumber = 0;
            int safety = Constants.MaxIterationsForNextOccurrence;

            while (safety-- > 0)
            {
                // Ensure occurrence numbers are always increasing
                int occurrenceNumber = GetOccurrenceNumber(schedule, occurrenceDate);
                if (occurrenceNumber <= lastOccurrenceNumber)
                {
                    throw new InvalidOperationException(
                        $"Occurrence number did not advance for TaskSchedule {schedule.Id}: got {occurrenceNumber} after {lastOccurrenceNumber} at {occurrenceDate:o}.");
                }
                lastOccurrenceNumber = occurrenceNumber;

                string candidateFormId = GenerateFormId(schedule, occurrenceNumber);

                if (!formExists(candidateFormId))
                {
                    missingDates.Add(occurrenceDate);
                }

                // Stop once the occurrence lies beyond now
                if (occurrenceDate > now)
                {
                    break;
                }

                // Move to next occurrence
                var nextOccurrence = GetNextOccurrenceDate(schedule, occurrenceDate, timeZone);
                if (!nextOccurrence.HasValue)
                {
                    break;
                }
                occurrenceDate = nextOccurrence.Value;
            }

            return missingDates;
        }

        /// <summary>
        /// Finds the nearest occurrence date at or after the target date, using repeat type math
        /// to avoid iterating from StartDate through thousands of occurrences.
        /// </summary>
        private static DateTimeOffset GetOccurrenceAtOrAfter(
            TaskSchedule schedule, DateTimeOffset targetDate, TimeZoneInfo timeZone)
        {
            DateTimeOffset occurrenceDate = schedule.StartDate;

            if (schedule.Repeat != null && !schedule.Repeat.IsDateMatch(occurrenceDate))
            {
                occurrenceDate = AdvanceToFirstMatch(occurrenceDate, schedule.Repeat);
            }

            DateTimeOffset adjustedDate = AdjustForDaylightSavingIfNeeded(
                schedule.Repeat, schedule.StartDate, occurrenceDate, timeZone);

            if (adjustedDate >= targetDate || schedule.Repeat == null)
                return adjustedDate;

            occurrenceDate = SkipToNearNow(occurrenceDate, schedule.Repeat, targetDate);
            adjustedDate = AdjustForDaylightSavingIfNeeded(
                schedule.Repeat, schedule.StartDate, occurrenceDate, timeZone);

            int safety = Constants.MaxIterationsForNextOccurrence;
            while (adjustedDate < targetDate && safety > 0)
            {
                occurrenceDate = schedule.Repeat.GenerateNewDate(occurrenceDate, schedule.StartDate);
                adjustedDate = AdjustForDaylightSavingIfNeeded(
                    schedule.Repeat, schedule.StartDate, occurrenceDate, timeZone);
                safety--;
            }

            return adjustedDate;
        }

        /// <summary>
        /// Gets whether a form should be created for this occurrence. Uses the deterministic formId
        /// lookup {OccurrenceNumber}-{Generation}-{ScheduleId} to detect existing forms.
        /// </summary>
        public static bool ShouldCreateFirstForm(
            TaskSchedule schedule,
            Func<string, bool> formExists)
        {
            if (!schedule.Enabled)
                return false;

            string formId = GenerateFormId(schedule, 1);
            return !formExists(formId);
        }

        /// <summary>
        /// Creates a default CustomTemplate with a single "Notes" field for use as a fallback
        /// when a task schedule has no template assigned, or as the base for creating new templates.
        /// </summary>
        public static Obberio.Models.TemplateModel CreateDefaultTaskTemplate()
        {
            var template = new Obberio.Models.TemplateModel
            {
                TemplateId = "CustomTaskTemplate"
            };

            var notesField = new VisualField
            {
                Id = "field1",
                Caption = "Notes",
                TranslatedCaptions = new Dictionary<string, string>
                {
                    { "en", "Notes" },
                    { "fr", "Notes" },
                    { "es", "Notas" },
                    { "pt", "Notas" }
                },
                EditorElement = new Obberio.Models.EditorElements.Text()
            };

            template.VisualElements.Add(notesField);

            return template;
        }

        /// <summary>
        /// Advances a start date to the first date matching the repeat pattern.
        /// </summary>
        public static DateTimeOffset AdvanceToFirstMatch(DateTimeOffset startDate, Repeat repeat)
        {
            for (int i = 1; i <= 31; i++)
            {
                var testDate = startDate.AddDays(i);
                if (repeat.IsDateMatch(testDate))
                {
                    return new DateTimeOffset(testDate.Year, testDate.Month, testDate.Day,
                        startDate.Hour, startDate.Minute, startDate.Second, startDate.Offset);
                }
            }

            return repeat.GenerateNewDate(startDate);
        }

        /// <summary>
        /// Skips ahead so occurrences land near 'now'. Used to avoid iterating from a past
        /// StartDate through to the current occurrence, which can be thousands of iterations
        /// for old start dates. The 10-occurrence buffer leaves room for the caller's
        /// subsequent iteration to find the exact occurrence.
        /// </summary>
        private static DateTimeOffset SkipToNearNow(DateTimeOffset startDate, Repeat repeat, DateTimeOffset now)
        {
            // Calendar repeats have variable intervals per occurrence — cannot skip arithmetically
            if (repeat is Yearly || repeat is MonthlyByDayNumber || repeat is MonthlyByDayOfWeek ||
                (repeat is CustomRepeat cr0 && (cr0.Unit == TimeUnit.Month || cr0.Unit == TimeUnit.Year)))
                return startDate;

            var interval = repeat.GetApproximateInterval();

            // Repeats on a subset of week days vary their interval within a week,
            // so skip by whole weeks (or by the weekly interval for WeeklyOnDays).
            if (repeat is Daily dailyWithSubsetDays &&
                dailyWithSubsetDays.DaysOfWeek != null &&
                dailyWithSubsetDays.DaysOfWeek.Count > 0 &&
                dailyWithSubsetDays.DaysOfWeek.Count < 7)
                interval = TimeSpan.FromDays(7);
            else if (repeat is WeeklyOnDays wod)
                interval = TimeSpan.FromDays(7 * wod.Interval);

            if (!interval.HasValue || interval.Value.Ticks <= 0)
                return startDate;

            var gap = now - startDate;
            if (gap.Ticks <= 0)
                return startDate;

            // 10-occurrence buffer: the exact occurrence is found within a few more iterations
            // of the caller's loop, even with DST jumps.
            long skipOccurrences = Math.Max(0, gap.Ticks / interval.Value.Ticks - 10);
            return startDate.AddTicks(skipOccurrences * interval.Value.Ticks);
        }

        /// <summary>
        /// Checks if a date falls inside the seasonal window [seasonStart, seasonEnd].
        /// Handles wrap-around (e.g. Nov → Mar).
        /// </summary>
        public static bool IsWithinSeason(DateTimeOffset date, DateTimeOffset seasonStart, DateTimeOffset seasonEnd)
        {
            int d = date.Month * 100 + date.Day;
            int s = seasonStart.Month * 100 + seasonStart.Day;
            int e = seasonEnd.Month * 100 + seasonEnd.Day;
            return s <= e ? d >= s && d <= e : d >= s || d <= e;
        }

        /// <summary>
        /// Determines whether DST adjustment should be applied for the given repeat type.
        /// Sub-daily intervals (minutes, hours) span multiple hours, making occurrences
        /// to fall at the wrong intended time if normalized to startOfDay.
        /// </summary>
        public static bool ShouldAdjustForDaylightSaving(Repeat repeat)
        {
            if (repeat == null)
                return true;
            if (repeat is CustomRepeat cr && (cr.Unit == TimeUnit.Minute || cr.Unit == TimeUnit.Hour))
                return false;
            return true;
        }

        /// <summary>
        /// Conditionally adjusts for DST based on repeat type.
        /// </summary>
        public static DateTimeOffset AdjustForDaylightSavingIfNeeded(
            Repeat repeat, DateTimeOffset referenceDate, DateTimeOffset targetDate, TimeZoneInfo timeZone)
        {
            return ShouldAdjustForDaylightSaving(repeat)
                ? AdjustForDaylightSaving(referenceDate, targetDate, timeZone)
                : targetDate;
        }

        /// <summary>
        /// Adjusts a date for daylight saving time, preserving the time of day.
        /// </summary>
        public static DateTimeOffset AdjustForDaylightSaving(
            DateTimeOffset referenceDate,
            DateTimeOffset targetDate,
            TimeZoneInfo timeZone)
        {
            if (!timeZone.SupportsDaylightSavingTime)
                return targetDate;

            return (targetDate.Date + referenceDate.TimeOfDay).WithOffsetFrom(timeZone);
        }

        /// <summary>
        /// Constants used by the repeat mechanism.
        /// </summary>
        public static class Constants
        {
            /// <summary>
            /// Maximum number of adjacent occurrences to check when TimeToComplete exceeds the repeat interval.
            /// </summary>
            public const int MaxConcurrentOccurrences = 10;

            /// <summary>
            /// Safety limit for iterative date calculations.
            /// </summary>
            public const int MaxIterationsForNextOccurrence = 10000;

            /// <summary>
            /// Default end-of-week day (0=Sunday, ..., 5=Friday, 6=Saturday).
            /// </summary>
            public const int DefaultEndOfWeekDay = 5;

            /// <summary>
            /// Maximum years into the future to search for a repeating form instance.
            /// </summary>
            public const int MaxYearsInFuture = 10;

            public const string CustomTaskTemplateName = "CustomTaskTemplate";
        }
    }
}
