/*
 * Case-insensitive sorted set of known tag names under one fixed Guid Id, with a model version
 * floored at 2 and started at 3.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obberio.Models
{
    public class ExistingTags
    {
        public static readonly Guid UniqueId = new Guid("621328d7-4f83-45cb-8ff8-59133e122392");

        private int _modelVersion;
        [JsonProperty(Order = 1)]
        public int ExistingTagsModelVersion
        {
            get
            {
                return _modelVersion;
            }
            set
            {
                _modelVersion = Math.Max(value, 2);
            }
        }

        [JsonProperty(Order = 2)]
        public SortedSet<string> Names { get; }

        [JsonIgnore]
        public Guid Id => UniqueId;

        public ExistingTags()
        {
            // OrdinalIgnoreCase makes both ordering and duplicate detection ignore case.
            Names = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            ExistingTagsModelVersion = 3;
        }

        public void AddOrUpdateTags(params string[] tags)
           => AddOrUpdateTags(tags as IEnumerable<string>);
        public void AddOrUpdateTags(IEnumerable<string> tags)

        {
            foreach (var tag in tags)
            {
                // When a name already exists under another casing, it is removed and re-added so
                // the latest spelling wins: with Urgent stored, adding URGENT leaves URGENT.
                if (!Names.Add(tag))
                {
                    Names.Remove(tag);
                    Names.Add(tag);
                }
            }
        }
    }
}
