/*
 * Element exposing its sequenced choices plus a nested dictionary of translations for them.
 */
using System.Collections.Generic;

namespace Obberio.Models.EditorElements
{
    public interface IChoiceElement
    {
        SequencedChoices Choices { get; }
        Dictionary<string, Dictionary<string, string>> ChoicesTranslations { get; set; }
    }
}
