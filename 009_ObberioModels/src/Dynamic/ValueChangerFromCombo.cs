/*
 * A dynamic action that holds only the form target id it applies to.
 */
using Newtonsoft.Json;

namespace Obberio.Models.Dynamic
{
    public class ValueChangerFromCombo : IDynamic
    {
        [JsonProperty(Order = 1)]
        public string FormTargetId { get; set; }
    }
}
