/*
 * A computed element with an arithmetic expression and an IgnoreNA flag. Its constructor makes it
 * read-only.
 */
using Newtonsoft.Json;

namespace Obberio.Models.EditorElements
{
    public class Result : EditorElementBase, IArithmeticEditor
    {
        public Result()
        {
            ReadOnly = true;
        }

        [JsonProperty(Order = 2)]
        public string Arithmetic { get; set; }

        [JsonProperty(Order = 5)]
        public bool IgnoreNA { get; set; }
    }
}
