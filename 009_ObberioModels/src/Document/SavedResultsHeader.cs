/*
 * Summarizes one saved result: its id, whether it was judged satisfactory, when and by whom it was
 * saved, its comments, signature, name and company.
 */
using System;
using Newtonsoft.Json;

namespace Obberio.Models.Document
{
    public class SavedResultsHeader
    {
        [JsonProperty(Order = 1)]
        public Guid SavedResultsId { get; set; }
        
        /// <summary>
        /// This is written and read under the JSON name IsValid, so stored data uses that name.
        /// </summary>
        [JsonProperty("IsValid", Order = 2)]
        public bool IsSatisfactory { get; set; }
        
        [JsonProperty(Order = 3)]
        public DateTime Date { get; set; }
        
        [JsonProperty(Order = 4)]
        public string UserFullName { get; set; }
        
        [JsonProperty(Order = 5)]
        public string Comment { get; set; }
        
        [JsonProperty(Order = 6)]
        public User.SignatureModel Signature { get; set; }
        
        [JsonProperty(Order = 7)]
        public string Name { get; set; }
        
        [JsonProperty(Order = 8)]
        public string CompanyId { get; set; }
        
        [JsonProperty(Order = 9)]
        public string SpecificComment { get; set; }

        /// <summary>
        /// This is left out of JSON, so it reads back as false until code sets it.
        /// </summary>
        [JsonIgnore]
        public bool SavedResultIsAccessible { get; set; }
    }
}
