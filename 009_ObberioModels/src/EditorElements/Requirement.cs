/*
 * States whether an element must be filled and under which condition. Required starts as true, and
 * DefaultValue(true) records the same default.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using Obberio.Models.Conditions;

namespace Obberio.Models.EditorElements
{
    public class Requirement
    {
        public Requirement()
        {
            Required = true;
        }

        [JsonProperty(Order = 1)]
        [DefaultValue(true)]
        public bool Required { get; set; }
        
        [JsonProperty(Order = 2)]
        public ICondition Conditional { get; set; }
    }
}
