/*
 * Builds the next form of a repeating series from the previous one. It steps the repeat rule
 * forward until it reaches a date not in the past, counting and recording the dates it passes.
 * That date is then adjusted for daylight saving, and the due dates, an id with an advanced
 * leading number, tags, name, repeat and reminder are filled in. Forms with a StartDueDate belong
 * to a task schedule, which the supplied callback fetches; the schedule also sets the due date and
 * the read-only date.
 */
using Peak.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obberio.Models.Planification
{
    public static class Repeater
    {
        public static class Constants
        {
            public const int MaxNumberOfSkippedDatesShown = 10;
        }

        public static FormModel GenerateNextForm(
            TemplateModel template,
            FormModel form,
            TimeZoneInfo timeZone,
            Func<string, TaskSchedule> getTaskSchedule = null)
        {
            // Same as the full overload, with the skipped count and dates thrown away.
            return GenerateNextForm(template, form, timeZone, out var _, out var _, getTaskSchedule);
        }

        public static FormModel GenerateNextForm(
            TemplateModel template,
            FormModel form,
            TimeZoneInfo timeZone,
            out int skippedFormCount,
            out List<DateTimeOffset> skippedFormDates,
            Func<string, TaskSchedule> getTaskSchedule = null)
        {
            skippedFormDates = new List<DateTimeOffset>();
            // Starts at -1 because the loop always runs once, and that first step is not a skip.
            skippedFormCount = -1;

            if (form.Repeat == null || form.DueDate == null)
            {
                return null;
            }

            bool isSchedule = form.StartDueDate != null;
            var date = isSchedule ? form.StartDueDate.Value : form.DueDate.Value;
            var newForm = template.CreateForm();
            newForm.Tags.AddRange(form.Tags.Except(newForm.Tags));

            if (template.TemplateId == null || template.TemplateId == "CustomTaskTemplate")
            {
                newForm.Name = form.Name; 
                newForm.FormNameTranslations = form.FormNameTranslations;
                newForm.SupportedLanguages = form.SupportedLanguages;
            }

            TaskSchedule taskSchedule = null;
            if (isSchedule)
            {
                if (getTaskSchedule == null)
                {
                    throw new InvalidOperationException($"Form {form.Id} has StartDueDate but getTaskSchedule was not provided. Cannot calculate proper DueDate without TaskSchedule.");
                }

                // Schedule form ids look like 3-2-<schedule id>. The schedule id may itself
                // contain hyphens, so all parts from the third on are joined back together.
                var formParts = form.Id.Split('-');
                if (formParts.Length < 3)
                {
                    throw new InvalidOperationException($"Form {form.Id} has StartDueDate but ID format is not from TaskSchedule (expected: {{occurrence}}-{{generation}}-{{scheduleId}})");
                }

                var taskScheduleId = string.Join("-", formParts.Skip(2));
                taskSchedule = getTaskSchedule(taskScheduleId);
            }

            bool hasScheduleStartDate = taskSchedule != null && taskSchedule.StartDate != default(DateTimeOffset);
            // The schedule's start date wins when it is set. Otherwise a schedule form falls back
            // to its own StartDueDate, and a plain form passes null.
            DateTimeOffset? originalStartDate = hasScheduleStartDate
                ? taskSchedule.StartDate
                : (isSchedule ? form.StartDueDate : null);

            var startDateForRepeat = date;
            DateTimeOffset previousDate;
            // Take a weekly rule due 10 days ago: the first step lands 3 days ago and a second
            // step lands 4 days ahead, so the count ends at 1 with that past date listed. Only the
            // first ten skipped dates are kept; when there are more, the last one, previousDate,
            // is added after the loop.
            do
            {
                skippedFormCount++;
                if (skippedFormCount > 0 && skippedFormCount <= Constants.MaxNumberOfSkippedDatesShown)
                {
                    skippedFormDates.Add(startDateForRepeat);
                }
                previousDate = startDateForRepeat;
                startDateForRepeat = form.Repeat.GenerateNewDate(startDateForRepeat, originalStartDate);
            } while (startDateForRepeat < DateTimeOffset.Now);

            var startDate = hasScheduleStartDate ? taskSchedule.StartDate : date;
            date = TaskScheduleFormGenerator.AdjustForDaylightSavingIfNeeded(
                form.Repeat,
                startDate,
                startDateForRepeat,
                timeZone);

            if (isSchedule)
            {
                newForm.StartDueDate = date;
                newForm.DueDate = TaskScheduleFormGenerator.CalculateDueDate(taskSchedule, date, timeZone);
                
                if (taskSchedule.ReadOnlyUntilOffset.HasValue)
                {
                    newForm.ReadOnlyUntilDate = newForm.StartDueDate.Value.Subtract(taskSchedule.ReadOnlyUntilOffset.Value);
                }
            }
            else
            {
                newForm.DueDate = date;
            }
            
            if (skippedFormCount > Constants.MaxNumberOfSkippedDatesShown)
            {
                skippedFormDates.Add(previousDate);
            }
            
            // A form id without a hyphen counts as occurrence 1 and keeps the whole id as its
            // suffix.
            int formPrefix = 1;
            var formSuffix = form.Id;

            if (form.Id.Contains('-'))
            {
                var formIds = form.Id.Split('-');
                if (isSchedule && formIds.Length >= 3)
                {
                    formSuffix = string.Join("-", formIds.Skip(1)); 
                }
                else
                {
                    // Plain forms keep only the second segment as the suffix, while schedule ids
                    // keep everything after the leading number.
                    formSuffix = formIds[1];
                }
                
                if (!int.TryParse(formIds[0], out formPrefix))
                {
                    throw new InvalidOperationException($"The first part of the FormModel id {form.Id} is not a number");
                }
            }

            // Advances by one plus the number of skips: 3-2-abc with one skip becomes 5-2-abc, and
            // abc with no skips becomes 2-abc.
            formPrefix += skippedFormCount + 1;
            newForm.Id = $"{formPrefix}-{formSuffix}";
            
            var formDate = isSchedule ? newForm.StartDueDate.Value : newForm.DueDate.Value;
            newForm.FormDate = formDate.Normalize(newForm.FormDateHasTime);
            newForm.Repeat = form.Repeat.Copy();
            newForm.Reminder = form.Reminder?.GenerateNextReminder();
            newForm.DueDateAndRepeatLastModified = form.DueDateAndRepeatLastModified;
            newForm.ReminderLastModified = form.ReminderLastModified;

            if (newForm.Repeat is CustomRepeat customRepeat)
            {
                // Custom repeats raise the form's version to at least 29, and a monthly one with
                // Time -1 to at least 32; neither step ever lowers it.
                newForm.FormModelVersion = Math.Max(29, newForm.FormModelVersion);
                if (customRepeat.Unit == TimeUnit.Month && customRepeat.Time == -1)
                {
                    newForm.FormModelVersion = Math.Max(32, newForm.FormModelVersion); 
                }
            }
            return newForm;
        }
    }
}
