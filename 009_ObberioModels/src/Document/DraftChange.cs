/*
 * Records one change made to a draft: when it happened, what kind of change it was and,
 * optionally, a target and a serialized value. The three shorter constructors all forward to the
 * four-argument one and pass null for whatever they leave out. Json.NET also uses the
 * four-argument constructor when it reads a change back.
 */
using System;
using Newtonsoft.Json;

namespace Obberio.Models.Document
{
    public class DraftChange
    {
        public DraftChange(DateTimeOffset date, ChangeType type) : this(date, type, null, null)
        {
        }

        public DraftChange(DateTimeOffset date, ChangeType type, Target target) : this(date, type, target, null)
        {
        }

        public DraftChange(DateTimeOffset date, ChangeType type, string serializedValue) : this(date,
            type, null, serializedValue)
        {
        }

        [JsonConstructor]
        public DraftChange(DateTimeOffset date, ChangeType type, Target target, string serializedValue)
        {
            Target = target;
            SerializedValue = serializedValue;
            Date = date;
            ChangeType = type;
        }

        public DateTimeOffset Date { get; set; }

        public Target Target { get; set; }

        public string SerializedValue { get; set; }

        public ChangeType ChangeType { get; set; }
    }
}
