/*
 * A row of captioned cells; only Cells is written to JSON, while Id and TableId are ignored.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obberio.Models.Elasticsearch
{
  public class Row
  {
    /// <summary>
    /// Cells starts as an empty list and has only a private setter, so callers add to it rather
    /// than replace it.
    /// </summary>
    public Row() => Cells = new List<CaptionValue>();

    [JsonIgnore]
    public string Id { get; set; }
    [JsonIgnore]
    public string TableId { get; set; }
    public List<CaptionValue> Cells { get; private set; }
  }
}
