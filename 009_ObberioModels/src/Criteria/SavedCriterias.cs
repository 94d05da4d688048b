/*
 * Stores a named saved search: a Criterias filter, a Guid assigned on creation and a sorted set of
 * subscribed users, serialized with Json.NET.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Obberio.Models.Criteria
{
    public class SavedCriterias
    {
        public SavedCriterias()
        {
            Id = Guid.NewGuid();
            SubscribedUsers = new SortedSet<string>();
            SavedCriteriasModelVersion = 2;
        }
        int _modelVersion;
        [JsonProperty(Order = 1)]
        public int SavedCriteriasModelVersion
        {
            get
            {
                return _modelVersion;
            }
            // Values below 2 are raised to 2, so a stored 1 reads back as 2.
            set
            {
                _modelVersion = Math.Max(value, 2);
            }
        }
        [JsonProperty(Order = 2)]
        public Guid Id { get; set; }
        [JsonProperty(Order = 3)]
        public string Name { get; set; }
        [JsonProperty(Order = 4)]
        public Criterias Criterias { get; set; }
        [JsonProperty(Order = 5)]
        public SortedSet<string> SubscribedUsers { get; private set; }
        /// <summary>
        /// An empty set is left out of the JSON.
        /// </summary>
        public bool ShouldSerializeSubscribedUsers()
            => SubscribedUsers != null && SubscribedUsers.Count > 0;
    }
}
