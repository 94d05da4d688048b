/*
 * Builds a key string from an ordered list of segment entries; the constructor gives each key the
 * result of Normalize on a new Guid as Id, stores the name and starts with an empty entry list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

using Peak.Tools;

namespace Obberio.Models.AutoincrementKey
{
    public class AutoincrementKey
    {
        public AutoincrementKey(string keyName)
        {
            Id = Guid.NewGuid().Normalize();
            KeyName = keyName;
            Entries = new List<IAutoincrementEntry>();
        }

        [JsonProperty(Order = 1)]
        public string Id { get; set; }

        [JsonProperty(Order = 2)]
        public string KeyName { get; }

        [JsonProperty(Order = 3)]
        public List<IAutoincrementEntry> Entries { get; set; }

        /// <summary>
        /// Appends each entry's next value in list order with no separator, so entries returning
        /// "A" and "7" give "A7"; an empty list gives an empty string, and a null list throws.
        /// </summary>
        public string GenerateNextValue()
        {
            StringBuilder result = new StringBuilder(128);
            foreach (IAutoincrementEntry entry in Entries)
            {
                result.Append(entry.GenerateNextValue());
            }
            return result.ToString();
        }
    }
}
