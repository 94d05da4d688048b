namespace UIUtilities.Editors
{
    public partial class ListComboEditor
    {
        private partial class EscapedChoice
        {
            /// <summary>
            /// Searchable choice shown in the given language: its translated caption when it has one, else its caption.
            /// </summary>
            public EscapedChoice(Choice choice, string language)
                : this(choice.Key, language != null && choice.TranslatedCaptions != null && choice.TranslatedCaptions.TryGetValue(language, out var translatedCaption)
                    ? translatedCaption
                    : choice.Caption)
            {
            }
        }
    }
}
