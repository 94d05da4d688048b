/*
 * Adds an arithmetic string and three flags, ShowNA, WithYear and IgnoreNA, to the base editor
 * element, written at JSON orders 2 to 5.
 */
using Newtonsoft.Json;

namespace Obberio.Models.EditorElements
{
  public class JulianDate : EditorElementBase, IArithmeticEditor
  {
    [JsonProperty(Order = 2)]
    public bool ShowNA { get; set; }

    [JsonProperty(Order = 3)]
    public string Arithmetic { get; set; }

    [JsonProperty(Order = 4)]
    public bool WithYear { get; set; }

    [JsonProperty(Order = 5)]
    public bool IgnoreNA { get; set; }
  }
}
