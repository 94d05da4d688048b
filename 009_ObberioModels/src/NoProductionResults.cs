/*
 * Saved result set that also records a reason, count and date, along with ordered criteria,
 * ordered results and company names. The constructor assigns a fresh Guid id, creates the empty
 * collections and sets the version, which the setter keeps at 1 or above.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obberio.Models
{
    public class NoProductionResults: ISavedSearchedResults
    {
        private int _modelVersion;

        public NoProductionResults()
        {
            Id = Guid.NewGuid();
            Criterias = new SequencedList<Obberio.Models.Criteria.DisplayedCriteria>();
            Results = new SequencedList<SavedSearchedResults.Result>();
            CompanyNames = new SortedDictionary<string, string>();

            NoProductionResultsModelVersion = 1;
        }

        [JsonProperty(Order = 1)]
        public int NoProductionResultsModelVersion
        {
            get => _modelVersion;
            // A deserialized 0 or negative version becomes 1.
            set => _modelVersion = Math.Max(value, 1);
        }

        [JsonProperty(Order = 2)]
        public Guid Id { get; set; }

        [JsonProperty(Order = 3)]
        public int Count { get; set; }

        [JsonProperty(Order = 4)]
        public DateTime Date { get; set; }

        [JsonProperty(Order = 5)]
        public string Reason { get; set; }

        [JsonProperty(Order = 6)]
        public string UserLinkId { get; set; }

        [JsonProperty(Order = 7)]
        public string UserFullName { get; set; }

        [JsonProperty(Order = 8)]
        public SortedDictionary<string, string> CompanyNames { get; set; }


        /// <summary>
        /// No setter, so the list created in the constructor is the only instance; callers fill it
        /// rather than replace it.
        /// </summary>
        [JsonProperty(Order = 9)]
        public SequencedList<Obberio.Models.Criteria.DisplayedCriteria> Criterias { get; }

        [JsonProperty(Order = 10)]
        public SequencedList<SavedSearchedResults.Result> Results { get; }

        /// <summary>
        /// Json.NET finds this method by naming convention; it leaves CompanyNames out when it is
        /// null or empty.
        /// </summary>
        public bool ShouldSerializeCompanyNames()
        {
            return CompanyNames != null && CompanyNames.Count > 0;
        }

    }
}
