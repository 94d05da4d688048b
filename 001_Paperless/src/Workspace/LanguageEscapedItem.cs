using Peak.Tools;
using Obberio.Models;

namespace Obberio.Workspace
{
    /// <summary>
    /// Wrapper type for language selector cells.
    /// Contains the language id and the item code for each cell so that the selection state can be stored by language.
    /// </summary>
    public class LanguageEscapedItem : EscapedItem
    {
        public LanguageEscapedItem(string language, string item) : base(item)
        {
            Language = language;
        }
        public string Language { get; }
        /// <summary>
        /// Selection state is mutable per instance, while Language and the base item code stay
        /// fixed after construction.
        /// </summary>
        public bool Selected { get; set; }
    }
}
