/*
 * A large, wrapping form caption that can switch its text to a per-language translation. It marks
 * a missing translation through its HighlightManager, which swaps the foreground brush and later
 * restores the one saved at construction.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Obberio.Models.Document;

namespace UIUtilities.Titles
{
    public class FormLabel : TextBlock
    {
        public HighlightManager HighlightManager { get; } = new HighlightManager();

        public FormLabel(string caption, Dictionary<string, string> translatedCaptions)
        {
            Caption = caption;
            TranslatedCaptions = translatedCaptions;
            TextAlignment = TextAlignment.Left;
            FontSize = 24;
            TextWrapping = TextWrapping.Wrap;
            Margin = new Thickness(62, 0, 34, 0);
            Text = Caption;
            // Saved so the highlight's undo action can restore the original colour.
            ForegroundBrush = Foreground;
        }

        public string Caption { get; set; }

        public Dictionary<string, string> TranslatedCaptions { get; set; }

        public bool IsHidden
        {
            get => Visibility == Visibility.Collapsed;
            set => Visibility = value ? Visibility.Collapsed : Visibility.Visible;
        }

        private Brush ForegroundBrush { get; set; }

        /// <summary>
        /// Removes only the highlight that is currently active, whatever its type.
        /// </summary>
        public void HideInvalidityIndicators()
        {
            if (HighlightManager.Current != null)
            {
                HighlightManager.Remove(HighlightManager.Current.HighlightType);
            }
        }

        /// <summary>
        /// There are three outcomes. A stored translation for a non-default language is shown and
        /// the missing-translation mark is cleared. A null or default language, or validation
        /// turned off, shows Caption and clears the mark. Otherwise Caption is shown and the mark
        /// is requested.
        /// </summary>
        public void Translate(string language = null, bool shouldValidateMissingTranslation = false)
        {
            if (!Lexicon.IsNullOrDefaultLanguage(language) && TranslatedCaptions != null && TranslatedCaptions.TryGetValue(language, out string translation))
            {
                Text = translation;
                HighlightManager.Remove(HighlightType.MissingTranslation);
                return;
            }

            Text = Caption;
            if (Lexicon.IsNullOrDefaultLanguage(language) || !shouldValidateMissingTranslation)
            {
                HighlightManager.Remove(HighlightType.MissingTranslation);
                return;
            }

            HighlightManager.TryAdd(new Highlight(() => Foreground = UIUtilities.HighlightManager.Constants.MissingTranslationBrush, () => Foreground = ForegroundBrush, HighlightType.MissingTranslation));
        }
    }
}
