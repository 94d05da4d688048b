/*
 * Holds a set of search filters as a JSON model: names, tags, user and company lists, field
 * entries, file names, status flags and date ranges. The Has properties derive from which arrays
 * are non-empty and feed the summary checks such as HasCriteria. Deserialization rejects blank
 * names, tags and field entries. GetRanges turns the explicit RangeDate and any DateSuggests into
 * concrete date ranges. It works either from exact values only or, given a current time and a
 * minimum year, also from relative suggestions.
 */
using Newtonsoft.Json;
using Peak.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Obberio.Models.Criteria
{
    public class Criterias
    {
        /// <summary>
        /// A start and end pair where either side may be null for an open end; ranges built from
        /// suggestions end at the start of the next period.
        /// </summary>
        public class Range
        {
            public Range()
            {

            }
            public Range(DateTime? startDate, DateTime? endDate)
            {
                StartDate = startDate;
                EndDate = endDate;
            }

            [JsonProperty(Order = 1)]
            public DateTime? StartDate { get; set; }
            [JsonProperty(Order = 2)]
            public DateTime? EndDate { get; set; }
        }
        public class InputCriteria
        {
            [JsonProperty(Order = 1)]
            public string Caption { get; set; }
            [JsonProperty(Order = 2)]
            public string Value { get; set; }
        }

        [JsonProperty(Order = 7)] public string[] Names { get; set; }
        [JsonProperty(Order = 11)] public Range RangeDate { get; set; }
        [JsonProperty(Order = 12)] public DateSuggest[]? DateSuggests { get; set; }
        [JsonProperty(Order = 14)] public string[] UserFullNames { get; set; }
        [JsonProperty(Order = 15)] public string[] ResultsCriterias { get; set; }
        [JsonProperty(Order = 16)] public string[] UserTags { get; set; }
        [JsonProperty(Order = 17)] public bool IncludeExpired { get; set; }
        /// <summary>
        /// Flags left false are omitted from JSON by DefaultValueHandling.Ignore; Order sets the
        /// output order independently of declaration order.
        /// </summary>
        [JsonProperty(Order = 1, DefaultValueHandling = DefaultValueHandling.Ignore)] public bool OnlyLate { get; set; }
        [JsonProperty(Order = 2, DefaultValueHandling = DefaultValueHandling.Ignore)] public bool OnlyInvalid { get; set; }
        [JsonProperty(Order = 3, DefaultValueHandling = DefaultValueHandling.Ignore)] public bool OnlyInProgress { get; set; }
        [JsonProperty(Order = 4, DefaultValueHandling = DefaultValueHandling.Ignore)] public bool OnlyNotVerified { get; set; }
        [JsonProperty(Order = 5, DefaultValueHandling = DefaultValueHandling.Ignore)] public bool OnlyNoProduction { get; set; }
        [JsonProperty(Order = 6, DefaultValueHandling = DefaultValueHandling.Ignore)] public bool IncludeDeleted { get; set; }
        [JsonProperty(Order = 8)] public string[] Tags { get; set; }
        [JsonProperty(Order = 9)] public User.Company[] Companies { get; set; }
        [JsonProperty(Order = 13)] public InputCriteria[] InputCriterias { get; set; }
        [JsonProperty(Order = 10)] public string[] PdfsNames { get; set; }


        /// <summary>
        /// True when any filter, flag or range is set, with HasRange also covering date
        /// suggestions; UserFullNames and ResultsCriterias are not considered here but are in
        /// HasSavedResultsCriteria.
        /// </summary>
        [JsonIgnore]
        public bool HasCriteria => OnlyInvalid || OnlyLate || OnlyInProgress || HasRange || HasName || HasTags
            || HasUserTags || HasCompanies || HasInputCriteria || HasPdfNames || OnlyNotVerified || OnlyNoProduction || IncludeDeleted || IncludeExpired;

        /// <summary>
        /// True only when IncludeDeleted is the sole set option among those checked; UserTags,
        /// Companies, UserFullNames and ResultsCriterias are not checked, so any of them may also
        /// be set.
        /// </summary>
        [JsonIgnore]
        public bool IsDeletedCriteriaOnly => !OnlyInvalid && !OnlyLate && !OnlyInProgress && !HasRange && !HasName && !HasTags && !HasInputCriteria && !HasPdfNames && !OnlyNotVerified && !OnlyNoProduction && !IncludeExpired && IncludeDeleted;

        [JsonIgnore]
        public bool HasSavedResultsCriteria => HasRange || HasName || HasCompanies || HasUserFullNames || HasResultsCriteria;

        [JsonIgnore]
        public bool HasInputCriteria => InputCriterias != null && InputCriterias.Length != 0;

        [JsonIgnore]
        public bool HasCompanies => Companies != null && Companies.Length != 0;

        [JsonIgnore]
        public bool HasName => Names != null && Names.Length != 0;

        [JsonIgnore]
        public bool HasTags => Tags != null && Tags.Length != 0;

        [JsonIgnore]
        public bool HasUserTags => UserTags != null && UserTags.Length != 0;

        [JsonIgnore]
        public bool HasPdfNames => PdfsNames != null && PdfsNames.Length != 0;

        [JsonIgnore]
        public bool HasRange => (RangeDate != null && (RangeDate.StartDate.HasValue || RangeDate.EndDate.HasValue))
                || HasDateSuggests;

        [JsonIgnore]
        public bool HasDateSuggests => DateSuggests != null && DateSuggests.Length != 0;

        [JsonIgnore]
        public bool HasUserFullNames => UserFullNames != null && UserFullNames.Length != 0;

        [JsonIgnore]
        public bool HasResultsCriteria => ResultsCriterias != null && ResultsCriterias.Length != 0;

        /// <summary>
        /// Runs after Json.NET fills the object. A blank name or tag, or an input entry missing its
        /// caption or value, aborts deserialization with an exception, while null arrays are
        /// accepted.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            if (Names is not null)
            {
                if (Names.Any(string.IsNullOrWhiteSpace))
                {
                    throw new JsonSerializationException("Names cannot contain empty elements.");
                }
            }
            if (Tags is not null)
            {
                if (Tags.Any(string.IsNullOrWhiteSpace))
                {
                    throw new JsonSerializationException("Tags cannot contain empty elements.");
                }
            }
            if (InputCriterias is not null)
            {
                if (InputCriterias.Any(criteria => string.IsNullOrEmpty(criteria.Caption) || string.IsNullOrEmpty(criteria.Value)))
                {
                    throw new JsonSerializationException("Fields with value entries cannot contain empty elements.");
                }
            }
        }

        /// <summary>
        /// Turns an exact suggestion into one range: Year "Y" covers January 1 of Y up to January 1
        /// of Y+1, and MonthYear "Y-M" covers that month. Unparsable text or any other type yields
        /// nothing.
        /// </summary>
        private static IEnumerable<Range> ExtractRangeFrom(DateSuggest suggest)
        {
            if (!string.IsNullOrEmpty(suggest.Exact))
            {
                if (suggest.Type == DateSuggestType.Year)
                {
                    if (int.TryParse(suggest.Exact, out var year))
                    {
                        var date = new DateTime(year, 1, 1);
                        yield return new Range(date, date.AddYears(1));
                    }
                }
                else if (suggest.Type == DateSuggestType.MonthYear)
                {
                    var split = suggest.Exact.Split('-');
                    if (split.Length == 2 && int.TryParse(split[0], out var year) && int.TryParse(split[1], out var month))
                    {
                        // An out-of-range month or year makes the DateTime constructor throw
                        // rather than yield nothing.
                        var date = new DateTime(year, month, 1);
                        yield return new Range(date, date.AddMonths(1));
                    }
                }
            }
        }

        /// <summary>
        /// Relative suggestions (no Exact) are offset from now by Add periods. An exact Month
        /// repeats that month for every year from minimumDateYear to now's year, and other exact
        /// values defer to the single-argument overload.
        /// </summary>
        private static IEnumerable<Range> ExtractRangeFrom(DateSuggest suggest, DateTime now, int minimumDateYear)
        {
            if (string.IsNullOrEmpty(suggest.Exact))
            {
                if (suggest.Type == DateSuggestType.Day)
                {
                    // Truncates now to midnight, so Add -1 gives the whole of yesterday.
                    var start = new DateTime(now.Year, now.Month, now.Day);
                    start = start.AddDays(suggest.Add);
                    yield return new Range(start, start.AddDays(1));
                }
                else if (suggest.Type == DateSuggestType.Week)
                {
                    var start = new DateTime(now.Year, now.Month, now.Day);
                    // Steps back to Sunday, which DayOfWeek counts as 0, then moves Add weeks: on
                    // a Wednesday with Add 0 the range starts three days earlier and lasts seven
                    // days.
                    start = start.AddDays(-(int)now.DayOfWeek).AddDays(suggest.Add * 7);
                    yield return new Range(start, start.AddDays(7));
                }
                else if (suggest.Type == DateSuggestType.Month)
                {
                    var start = new DateTime(now.Year, now.Month, 1);
                    start = start.AddMonths(suggest.Add);
                    yield return new Range(start, start.AddMonths(1));
                }
                else if (suggest.Type == DateSuggestType.Year)
                {
                    var start = new DateTime(now.Year, 1, 1);
                    start = start.AddYears(suggest.Add);
                    yield return new Range(start, start.AddYears(1));
                }
            }
            else if (suggest.Type == DateSuggestType.Month)
            {
                if (int.TryParse(suggest.Exact, out var month))
                {
                    var maxYear = now.Year;
                    var minYear = minimumDateYear;
                    // Both years are inclusive: a minimumDateYear three below now's year gives
                    // four ranges, and one above now's year gives none.
                    for (int year = minYear; year <= maxYear; year++)
                    {
                        var date = new DateTime(year, month, 1);
                        yield return new Range(date, date.AddMonths(1));
                    }
                }
            }
            else
            {
                foreach (var r in ExtractRangeFrom(suggest))
                {
                    yield return r;
                }
            }
        }

        /// <summary>
        /// Removes repeats from Names, Tags, DateSuggests, UserFullNames and ResultsCriterias only.
        /// Suggestions are compared on Type, Add and Exact, so ones differing only in their labels
        /// collapse into one.
        /// </summary>
        public void RemoveDuplicate()
        {
            if (HasName)
            {
                Names = Names.Distinct().ToArray();
            }
            if (HasTags)
            {
                Tags = Tags.Distinct().ToArray();
            }
            if (HasDateSuggests)
            {
                DateSuggests = DateSuggests.Distinct(new DateSuggestEqualityComparer()).ToArray();
            }
            if (HasUserFullNames)
            {
                UserFullNames = UserFullNames.Distinct().ToArray();
            }
            if (HasResultsCriteria)
            {
                ResultsCriterias = ResultsCriterias.Distinct().ToArray();
            }
        }

        /// <summary>
        /// Uses exact suggestions only; relative ones need the overload that takes now.
        /// </summary>
        public IEnumerable<Range> GetRanges()
            => GetRanges(s => ExtractRangeFrom(s));

        public IEnumerable<Range> GetRanges(DateTime now, int minimumDateYear)
            => GetRanges(s => ExtractRangeFrom(s, now, minimumDateYear));

        private IEnumerable<Range> GetRanges(Func<DateSuggest, IEnumerable<Range>> selector)
        {
            var result = new List<Range>();
            if (RangeDate != null && (RangeDate.StartDate.HasValue || RangeDate.EndDate.HasValue))
            {
                // EndDate moves one day later, so an end day given as inclusive becomes the start
                // of the next day, like the suggestion ranges; a null end stays null.
                result.Add(new Range(RangeDate.StartDate, RangeDate.EndDate?.AddDays(1)));
            }
            if (HasDateSuggests)
            {
                // Each suggestion may yield zero, one or many ranges, and they are appended after
                // the explicit range without merging.
                result.AddRange(DateSuggests.SelectMany(selector));
            }
            return result;
        }
    }
}
