/*
 * Abstract base for one typed segment of an autoincrement key; subclasses implement
 * GenerateNextValue and ValueAsString, and JSON writes Value, ValueAsString, Format, then TimeZone
 * in that order.
 */
using Newtonsoft.Json;
using System;

namespace Obberio.Models.AutoincrementKey
{
    public abstract class AutoincrementEntry<T> : IAutoincrementEntry
    {

        [JsonProperty(Order = 2)]
        public abstract string ValueAsString { get; }

        public abstract string GenerateNextValue();

        [JsonProperty(Order = 1)]
        public T Value { get; set; }

        [JsonProperty(Order = 3)]
        public string Format { get; set; }

        [JsonProperty(Order = 4)]
        public TimeZoneInfo TimeZone { get; protected set; }
        protected AutoincrementEntry()
        {
        }

    }
}
