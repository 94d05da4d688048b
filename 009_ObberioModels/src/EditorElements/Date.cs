/*
 * Date and DateAndTime carry the same settings: whether NA is shown, an arithmetic expression and
 * an IgnoreNA flag. In JSON these come after the base element's ReadOnly, which has order 1, and
 * before its Requirement, which has order 10.
 */
using Newtonsoft.Json;

namespace Obberio.Models.EditorElements
{
    public class Date : EditorElementBase, IArithmeticEditor
    {
        [JsonProperty(Order = 2)]
        public bool ShowNA { get; set; }

        [JsonProperty(Order = 3)]
        public string Arithmetic { get; set; }

        [JsonProperty(Order = 5)]
        public bool IgnoreNA { get; set; }
    }

    public class DateAndTime : EditorElementBase, IArithmeticEditor
    {
        [JsonProperty(Order = 2)]
        public bool ShowNA { get; set; }

        [JsonProperty(Order = 3)]
        public string Arithmetic { get; set; }

        [JsonProperty(Order = 5)]
        public bool IgnoreNA { get; set; }
    }
}
