/*
 * Adds a key name string, written at JSON order 2, to the base editor element.
 */
using Newtonsoft.Json;

namespace Obberio.Models.EditorElements
{
  public class Autoincrement : EditorElementBase
  {
    [JsonProperty(Order = 2)]
    public string AutoincrementKeyName { get; set; }
  }
}
