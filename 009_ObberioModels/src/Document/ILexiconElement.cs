/*
 * A caption plus its translations, held in a string-keyed dictionary.
 */
using System.Collections.Generic;

namespace Obberio.Models.Document
{
    public interface ILexiconElement
    {
        string Caption { get; set; }

        Dictionary<string, string> TranslatedCaptions { get; set; }
    }
}
