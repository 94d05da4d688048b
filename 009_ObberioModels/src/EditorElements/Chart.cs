/*
 * Describes a chart editor element: its chart type plus the parameter names for the X, Y, minimum,
 * maximum and target values, written to JSON in a fixed order.
 */
using Newtonsoft.Json;
using Peak.Tools;

namespace Obberio.Models.EditorElements
{
  public class Chart : EditorElementBase, IChartEditor
  {
    [JsonProperty(Order = 2)]
    public ChartType ChartType { get; set; }

    [JsonProperty(Order = 3)]
    public string ChartXParameter { get; set; }

    [JsonProperty(Order = 4)]
    public string ChartYParameter { get; set; }

    [JsonProperty(Order = 5)]
    public string ChartMinParameter { get; set; }

    [JsonProperty(Order = 6)]
    public string ChartMaxParameter { get; set; }

    [JsonProperty(Order = 7)]
    public string ChartTargetParameter { get; set; }

    /// <summary>
    /// Json.NET finds these ShouldSerialize methods by their names. Each parameter is written only
    /// when IsNullOrEmpty returns false for it, so unset parameters are left out of the JSON
    /// entirely.
    /// </summary>
    public bool ShouldSerializeChartXParameter() => !ChartXParameter.IsNullOrEmpty();
    public bool ShouldSerializeChartYParameter() => !ChartYParameter.IsNullOrEmpty();
    public bool ShouldSerializeChartMinParameter() => !ChartMinParameter.IsNullOrEmpty();
    public bool ShouldSerializeChartMaxParameter() => !ChartMaxParameter.IsNullOrEmpty();
    public bool ShouldSerializeChartTargetParameter() => !ChartTargetParameter.IsNullOrEmpty();
  }
}
