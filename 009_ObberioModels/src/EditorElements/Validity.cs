/*
 * A State element, set read-only by its constructor, that adds a validation string.
 */
using Newtonsoft.Json;

namespace Obberio.Models.EditorElements
{
    public class Validity : State, IValidityEditor
    {
        public Validity()
        {
            ReadOnly = true;
        }

        [JsonProperty(Order = 3)]
        public string Validation { get; set; }
    }
}
