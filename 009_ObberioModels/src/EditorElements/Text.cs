/*
 * A text element with an NA flag and a default value that is empty, the user's name or the user's
 * initials.
 */
using Newtonsoft.Json;

namespace Obberio.Models.EditorElements
{
    public class Text : EditorElementBase
    {
        public enum DefaultValueType
        {
            Empty,
            NameOfUser,
            InitialsOfUser
        }

        [JsonProperty(Order = 2)]
        public bool ShowNA { get; set; }

        [JsonProperty(Order = 3)]
        public DefaultValueType DefaultValue { get; set; }
    }
}
