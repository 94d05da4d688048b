/*
 * A form's link record: id, name, flags, form date and targets, with targets kept in a
 * SortedListBy keyed by Target.Convert.
 */
using System;
using Newtonsoft.Json;
using Peak.Tools;

namespace Obberio.Models.Link
{
  public class FormLink
  {
    private string _id;

    public FormLink() => Targets = new SortedListBy<Target, string>(Target.Convert);

    [JsonProperty(Order = 1)]
    public string Id
    {
      get => _id;
      // A value that parses as a Guid is stored in the form Normalize gives it, so different
      // spellings of one Guid become one string. Any other value, null included, is stored
      // unchanged.
      set
      {
        _id = Guid.TryParse(value, out Guid id) ? id.Normalize() : value;
      }
    }

    [JsonProperty(Order = 2)]
    public string Name { get; set; }

    [JsonProperty(Order = 3)]
    public bool CreatedByImportationConflict { get; set; }

    [JsonProperty(Order = 4)]
    public SortedListBy<Target, string> Targets { get; }

    [JsonProperty(Order = 5)]
    public bool IsSoftDeleted { get; set; }

    [JsonProperty(Order = 6)]
    public DateTimeOffset FormDate { get; set; }

    [JsonProperty(Order = 7)]
    public bool FormDateHasTime { get; set; }

    public bool ShouldSerializeTargets() => Targets != null && Targets.Count > 0;
  }
}
