/*
 * Saved, named search result set with per-outcome totals, ordered criteria and results, company
 * names, an optional signature and two processing timestamps. The constructor assigns a new Guid
 * id, creates the empty collections and sets the model version; the setter never lets the version
 * drop below 3. Criterias and Results have no setter, so the instances made in the constructor are
 * the ones that get filled.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using Obberio.Models.Criteria;

namespace Obberio.Models
{
    public class SavedResults: ISavedSearchedResults
    {
        private int _modelVersion;

        public SavedResults()
        {
            Id = Guid.NewGuid();
            Results = new SequencedList<SavedSearchedResults.Result>();
            Criterias = new SequencedList<Obberio.Models.Criteria.DisplayedCriteria>();
            CompanyNames = new SortedDictionary<string, string>();

            SavedResultsModelVersion = 3;
        }

        [JsonProperty(Order = 1)]
        public int SavedResultsModelVersion
        {
            get => _modelVersion;
            // Clamps upward: any value below 3, such as a stored 1 or 2, reads back as 3.
            set => _modelVersion = Math.Max(value, 3);
        }

        [JsonProperty(Order = 2)]
        public Guid Id { get; set; }

        [JsonProperty(Order = 3)]
        public string UserLinkId { get; set; }

        [JsonProperty(Order = 4)]
        public string UserFullName { get; set; }

        [JsonProperty(Order = 5)]
        public DateTime Date { get; set; }

        [JsonProperty(Order = 6)]
        public string Name { get; set; }

        [JsonProperty(Order = 7)]
        public int TotalSatisfactoryResults { get; set; }

        [JsonProperty(Order = 8)]
        public int TotalUnsatisfactoryResults { get; set; }

        [JsonProperty(Order = 9)]
        public int TotalNAResults { get; set; }

        [JsonProperty(Order = 10)]
        public int Count { get; set; }

        [JsonProperty(Order = 11)]
        public string Comment { get; set; }

        [JsonProperty(Order = 12)]
        public SortedDictionary<string, string> CompanyNames { get; set; }

        [JsonProperty(Order = 13)]
        public SequencedList<Obberio.Models.Criteria.DisplayedCriteria> Criterias { get; }

        [JsonProperty(Order = 14)]
        public User.SignatureModel Signature { get; set; }

        [JsonProperty(Order = 15)]
        public SequencedList<SavedSearchedResults.Result> Results { get; }

        /// <summary>
        /// ProcessedAt and ProcessedSoftDeleteAt stay at DateTimeOffset.MinValue until they are
        /// set.
        /// </summary>
        [JsonProperty(Order = 16)]
        public DateTimeOffset ProcessedAt { get; set; }

        [JsonProperty(Order = 17)]
        public DateTimeOffset ProcessedSoftDeleteAt { get; set; }

        /// <summary>
        /// True when at least one of the three totals is nonzero; all three at 0 gives false even
        /// when Count is not 0.
        /// </summary>
        [JsonIgnore]
        public bool HasSatisfactoryCount =>
            TotalSatisfactoryResults != 0 || TotalUnsatisfactoryResults != 0 || TotalNAResults != 0;

        /// <summary>
        /// When there are no company names, don't send this field, because older versions will fail to deserialize it:
        /// Can't deserialize a 'SortedDictionary`2' from a 'Boolean' value
        /// </summary>
        public bool ShouldSerializeCompanyNames()
        {
            return CompanyNames != null && CompanyNames.Count > 0;
        }

        public static class Constants
        {
            /// <summary>
            /// Upper bound for Name length; nothing in this class enforces it, so callers must
            /// check it.
            /// </summary>
            public static readonly int NameMaxLength = 80;
        }
    }
}
