/*
 * Holds one entry's key, default caption, captions keyed by language, the chosen language and its
 * CriteriaType, and has no behavior of its own.
 */
using System.Collections.Generic;
using UIUtilities.TagComponents.Models;


namespace UIUtilities.Workspace
{
    public class KeyCaptionModel
    {
        public string Key { get; set; }
        public string Caption { get; set; }
        public Dictionary<string, string> TranslatedCaptions { get; set; }
        public string SelectedLanguage { get; set; }
        public CriteriaType Type { get; set; }
    }
}
