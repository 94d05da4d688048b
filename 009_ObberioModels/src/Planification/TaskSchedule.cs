/*
 * Models a task schedule that is stored as JSON, with each property given a fixed serialization
 * order. The ShouldSerialize methods leave empty lists and dictionaries, and unset optional
 * values, out of the output. GetTaskName picks a translated name, falling back to Name.
 * RestoreLinkHistoryIdsFrom carries link history ids over from a saved copy onto matching PDF
 * links in two passes. ModelEquals compares the schedule field by field and hands lists, links,
 * reminder and repeat to private helpers; Repeat is compared by its JSON text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Peak.Tools;

namespace Obberio.Models.Planification
{
    public class TaskSchedule
    {
        public TaskSchedule()
        {
            TaskScheduleModelVersion = 1;
            // GetTaskName reads this dictionary without a null check, so it starts out empty
            // rather than null.
            TranslatedNames = new Dictionary<string, string>();
        }

        private int _modelVersion;

        [JsonProperty(Order = 1)]
        public int TaskScheduleModelVersion
        {
            get { return _modelVersion; }
            // Clamps the version to at least 1, so assigning 0 or -3 stores 1.
            set { _modelVersion = Math.Max(value, 1); }
        }

        [JsonProperty(Order = 2)]
        public string Id { get; set; }

        [JsonProperty(Order = 3)]
        public bool Enabled { get; set; }

        [JsonProperty(Order = 4)]
        public string Name { get; set; }

        [JsonProperty(Order = 5)]
        public Dictionary<string, string> TranslatedNames { get; set; }

        [JsonProperty(Order = 6)]
        public string TemplateId { get; set; }

        [JsonProperty(Order = 7)]
        public List<string> AdditionalTaskTags { get; set; } = new List<string>();

        [JsonProperty(Order = 8)]
        public string Color { get; set; }

        [JsonProperty(Order = 9)]
        public DateTimeOffset StartDate { get; set; }

        [JsonProperty(Order = 10)]
        public TimeSpan? ReadOnlyUntilOffset { get; set; }

        [JsonProperty(Order = 11)]
        public ReadOnlyUntilType ReadOnlyUntilType { get; set; }

        [JsonProperty(Order = 12)]
        public DueDateType DueDateType { get; set; }

        [JsonProperty(Order = 13)]
        public int? EndOfWeekDay { get; set; }

        [JsonProperty(Order = 14)]
        public TimeSpan? TimeToComplete { get; set; }

        [JsonProperty(Order = 15)]
        public ReminderType ReminderType { get; set; }

        [JsonProperty(Order = 16)]
        public Reminder Reminder { get; set; }

        [JsonProperty(Order = 17)]
        public DateTimeOffset? SeasonalStartDate { get; set; }

        [JsonProperty(Order = 18)]
        public DateTimeOffset? SeasonalEndDate { get; set; }

        [JsonProperty(Order = 19)]
        public Repeat Repeat { get; set; }

        [JsonProperty(Order = 20)]
        public bool? ForcedRepeat { get; set; }

        /// <summary>
        /// Starts at 1 and has no ShouldSerialize method, so it is always written.
        /// </summary>
        [JsonProperty(Order = 21)]
        public int Generation { get; set; } = 1;

        [JsonProperty(Order = 22)]
        public List<TaskSchedulePdfLink> PdfLinks { get; set; } = new List<TaskSchedulePdfLink>();

        [JsonProperty(Order = 23)]
        public DateTimeOffset? LastProcessedDate { get; set; }

        /// <summary>
        /// Newtonsoft calls ShouldSerialize&lt;Property&gt; before writing each property. An empty
        /// dictionary is skipped, and on reading it back the constructor's empty dictionary stays
        /// in place.
        /// </summary>
        public bool ShouldSerializeTranslatedNames()
        {
            return TranslatedNames != null && TranslatedNames.Count > 0;
        }

        public bool ShouldSerializeAdditionalTaskTags()
        {
            return AdditionalTaskTags != null && AdditionalTaskTags.Count > 0;
        }

        public bool ShouldSerializeForcedRepeat()
        {
            return ForcedRepeat.HasValue;
        }

        public bool ShouldSerializeReminder()
        {
            return Reminder != null;
        }

        public bool ShouldSerializeEndOfWeekDay()
        {
            return EndOfWeekDay.HasValue;
        }

        public bool ShouldSerializePdfLinks()
        {
            return PdfLinks != null && PdfLinks.Count > 0;
        }

        public bool ShouldSerializeLastProcessedDate()
        {
            return LastProcessedDate.HasValue;
        }

        public string GetTaskName(string language = null)
        {
            if (language == null)
            {
                // A null language means the current LocalizationSystem.Language is used.
                language = LocalizationSystem.Language;
            }
            // Returns the translation for the language, or Name when there is none. With {"fr":
            // "Nettoyage"} and Name "Cleaning", asking for "de" gives "Cleaning".
            return TranslatedNames.GetValueOrDefault(language, Name);
        }

        /// <summary>
        /// Restores <see cref="TaskSchedulePdfLink.LinkHistoryId"/> values from a previously saved TaskSchedule
        /// into current one's PdfLinks based on an approximate identity (path and material ref vs by ref flag).
        /// </summary>
        public void RestoreLinkHistoryIdsFrom(TaskSchedule savedTaskSchedule)
        {
            // A null argument, or a null link list on either side, leaves every link unchanged.
            if (PdfLinks == null || savedTaskSchedule?.PdfLinks == null)
            {
                return;
            }

            // Only saved links that carry an id can give one. They are copied into a list so that
            // each match can be removed, which means each saved id goes to at most one current
            // link.
            var savedLinks = savedTaskSchedule.PdfLinks.Where(link => link.LinkHistoryId.HasValue).ToList();

            void takeSavedLinkHistoryIds(bool matchingByRefOption)
            {
                // Takes a snapshot of the links that still lack an id. Links that already have one
                // keep it, and links filled in the first pass are skipped in the second.
                foreach (var pdfLink in PdfLinks.Where(link => !link.LinkHistoryId.HasValue).ToList())
                {
                    // The first pass needs both path and IsPdfByRef to match; the second pass
                    // needs the path only. Of the remaining saved links, the first match in list
                    // order wins.
                    var savedLinkToUse = savedLinks.FirstOrDefault(link =>
                        link.Path == pdfLink.Path && (!matchingByRefOption || link.IsPdfByRef == pdfLink.IsPdfByRef));

                    if (savedLinkToUse != null)
                    {
                        pdfLink.LinkHistoryId = savedLinkToUse.LinkHistoryId;
                        savedLinks.Remove(savedLinkToUse);
                    }
                }
            }

            // Exact matches run first so that the looser pass cannot give away a better match.
            // With current A(p, by-ref) and B(p, not by-ref), and saved X(p, not by-ref, id1) and
            // Y(p, by-ref, id2), this pass gives A id2 and B id1. A path-only pass alone would
            // give A id1 from X and B id2, swapping them.
            takeSavedLinkHistoryIds(true);
            // Hands the leftover saved ids to links whose path matches but whose by-ref flag
            // differs.
            takeSavedLinkHistoryIds(false);
        }

        /// <summary>
        /// Compares important properties against the other instance. Ignores
        /// irrelevant properties.
        /// </summary>
        /// <param name="other">Other</param>
        /// <returns>True if equal</returns>
        public bool ModelEquals(TaskSchedule other)
        {
            // A null other compares as not equal, never throwing.
            if (other == null)
            {
                return false;
            }
            if (TaskScheduleModelVersion != other.TaskScheduleModelVersion)
            {
                return false;
            }
            if (Id != other.Id)
            {
                return false;
            }
            if (Enabled != other.Enabled)
            {
                return false;
            }
            if (Name != other.Name)
            {
                return false;
            }
            if (TemplateId != other.TemplateId)
            {
                return false;
            }
            if (Color != other.Color)
            {
                return false;
            }
            if (StartDate != other.StartDate)
            {
                return false;
            }
            if (ReadOnlyUntilOffset != other.ReadOnlyUntilOffset)
            {
                return false;
            }
            if (ReadOnlyUntilType != other.ReadOnlyUntilType)
            {
                return false;
            }
            if (DueDateType != other.DueDateType)
            {
                return false;
            }
            if (EndOfWeekDay != other.EndOfWeekDay)
            {
                return false;
            }
            if (TimeToComplete != other.TimeToComplete)
            {
                return false;
            }
            if (ReminderType != other.ReminderType)
            {
                return false;
            }
            if (SeasonalStartDate != other.SeasonalStartDate)
            {
                return false;
            }
            if (SeasonalEndDate != other.SeasonalEndDate)
            {
                return false;
            }
            if (ForcedRepeat != other.ForcedRepeat)
            {
                return false;
            }
            if (Generation != other.Generation)
            {
                return false;
            }
            if (LastProcessedDate != other.LastProcessedDate)
            {
                return false;
            }
            if (!TranslatedNames.ScrambledEquals(other.TranslatedNames))
            {
                return false;
            }
            // Tag order matters: the same tags in a different order compare as unequal.
            if (!ListEquals(AdditionalTaskTags, other.AdditionalTaskTags))
            {
                return false;
            }
            // PDF links are compared pair by pair by position, without their LinkHistoryId.
            if (!PdfLinksEquals(PdfLinks, other.PdfLinks))
            {
                return false;
            }
            if (!ReminderEquals(Reminder, other.Reminder))
            {
                return false;
            }
            if (!RepeatEquals(Repeat, other.Repeat))
            {
                return false;
            }

            return true;
        }

        private static bool ListEquals(List<string> a, List<string> b)
        {
            if (a == null && b == null)
            {
                return true;
            }
            if (a == null || b == null)
            {
                return false;
            }

            // Lists of different length are rejected before any elements are compared.
            if (a.Count != b.Count)
            {
                return false;
            }

            return a.SequenceEqual(b);
        }

        private static bool PdfLinksEquals(List<TaskSchedulePdfLink> a, List<TaskSchedulePdfLink> b)
        {
            if (a == null && b == null)
            {
                return true;
            }
            if (a == null || b == null)
            {
                return false;
            }

            if (a.Count != b.Count)
            {
                return false;
            }

            // Pairs are matched by index, so the same links in a different order make the lists
            // unequal.
            for (var i = 0; i < a.Count; i++)
            {
                if (!PdfLinkEquals(a[i], b[i]))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool PdfLinkEquals(TaskSchedulePdfLink a, TaskSchedulePdfLink b)
        {
            if (a == null && b == null)
            {
                return true;
            }
            if (a == null || b == null)
            {
                return false;
            }
            // LinkHistoryId is left out, so two links that differ only in a restored history id
            // still compare as equal.
            return a.Path == b.Path && a.Name == b.Name && a.IsPdfByRef == b.IsPdfByRef &&
                a.RequestSignatureOnChange == b.RequestSignatureOnChange;
        }

        private static bool ReminderEquals(Reminder a, Reminder b)
        {
            if (a == null && b == null)
            {
                return true;
            }
            if (a == null || b == null)
            {
                return false;
            }
            // Only Time and Unit decide whether two reminders are equal.
            return a.Time == b.Time && a.Unit == b.Unit;
        }

        private static bool RepeatEquals(Repeat a, Repeat b)
        {
            if (a == null && b == null)
            {
                return true;
            }
            if (a == null || b == null)
            {
                return false;
            }
            // Two Repeat objects are equal when they serialize to the same JSON, so every property
            // the serializer writes takes part in the comparison.
            var aSerialized = JsonConvert.SerializeObject(a);
            var bSerialized = JsonConvert.SerializeObject(b);
            return aSerialized == bSerialized;
        }
    }
}
