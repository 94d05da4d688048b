/*
 * Records when a form link last changed and, for each target, the date it last changed.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obberio.Models.Link
{
  public class FormLinkChange
  {
    /// <summary>
    /// Keys are ordered by TargetEqualityComparer, and the property is written through a converter
    /// that handles Target keys.
    /// </summary>
    public FormLinkChange() => Changes = new SortedDictionary<Target, DateTimeOffset>(TargetEqualityComparer.Instance);

    [JsonProperty(Order = 1)]
    public string Id { get; set; }

    [JsonProperty(Order = 2)]
    public DateTimeOffset FormLinkLastChanged { get; set; }

    [JsonProperty(Order = 3)]
    [JsonConverter(typeof(TargetKeySortedDictionaryJsonConverter<DateTimeOffset>))]
    public SortedDictionary<Target, DateTimeOffset> Changes { get; }

    /// <summary>
    /// The indexer adds a missing target or overwrites an existing date. A target that appears
    /// twice in the list simply receives the same date twice.
    /// </summary>
    public void UpdateTargetsLastChanged(DateTimeOffset date, List<Target> targetsToChange)
    {
      foreach (Target target in targetsToChange)
        Changes[target] = date;
    }

    public bool ShouldSerializeChanges() => Changes != null && Changes.Count > 0;
  }
}
