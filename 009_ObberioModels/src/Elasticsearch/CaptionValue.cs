/*
 * Holds one captioned cell value for the search index. The value can be plain text, text per
 * language, a number, a validity flag or a date. The three Uses flags carry JsonIgnore, so they
 * are never written and exist only in memory.
 */
using System;
using Newtonsoft.Json;

namespace Obberio.Models.Elasticsearch
{
  public class CaptionValue
  {
    public CaptionValue()
    {

    }

    public CaptionValue(string caption)
    {
      Caption = caption;
    }

    /// <summary>
    /// Chains to the caption constructor, so Caption is set first and Value second.
    /// </summary>
    public CaptionValue(string caption, string value) : this(caption)
    {
      Value = value;
    }

    public string Caption { get; set; }
    public string Value { get; set; }
    public string ValueFr { get; set; }
    public string ValueEn { get; set; }
    public string ValueEs { get; set; }
    public string ValuePt { get; set; }
    public float? Numeric { get; set; }
    public bool? IsValid { get; set; }
    public DateTime? Date { get; set; }

    [JsonIgnore]
    public bool UsesDate { get; set; }
    [JsonIgnore]
    public bool UsesValue { get; set; }
    [JsonIgnore]
    public bool UsesLocalizedValue { get; set; }
  }
}
