/*
 * Shows a bold, left-aligned header whose text starts as Caption and can be swapped for a
 * per-language caption from TranslatedCaptions. Translate picks the text. When asked to validate,
 * it marks a missing translation through HighlightManager by tinting the foreground. The
 * highlight's undo action restores the brush captured in the constructor.
 */
using Obberio.Models.Document;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UIUtilities;

namespace UIUtilities.Titles
{
    public class FormHeader : TextBlock
    {
        public HighlightManager HighlightManager { get; } = new HighlightManager();

        public FormHeader(string caption, Dictionary<string, string> translatedCaptions)
        {
            Caption = caption;
            TranslatedCaptions = translatedCaptions;
            TextAlignment = TextAlignment.Left;
            FontSize = 30;
            FontWeight = FontWeights.Bold;
            Margin = new Thickness(62, 0, 34, 0);
            Text = Caption;
            // Captured after the defaults are set, so removing the missing-translation highlight
            // can restore the original foreground.
            ForegroundBrush = Foreground;
        }

        public string Caption { get; set; }
        public Dictionary<string, string> TranslatedCaptions { get; set; }
        public bool IsHidden
        {
            // Hidden keeps the header's layout space; a Collapsed header reads as not hidden here.
            get => Visibility == Visibility.Hidden;
            set => Visibility = value ? Visibility.Hidden : Visibility.Visible;
        }
        private Brush ForegroundBrush { get; set; }

        public void HideInvalidityIndicators()
        {
            // Removes whichever highlight is current, whatever its type.
            if (HighlightManager.Current != null)
                HighlightManager.Remove(HighlightManager.Current.HighlightType);
        }

        public void Translate(string? language = null, bool shouldValidateMissingTranslation = false)
        {
            if (!Lexicon.IsNullOrDefaultLanguage(language) && TranslatedCaptions != null &&
                TranslatedCaptions.TryGetValue(language, out string translatedCaption))
            {
                Text = translatedCaption;
                HighlightManager.Remove(HighlightType.MissingTranslation);
            }
            else
            {
                Text = Caption;
                // Falling back to Caption is flagged only for a non-default language with
                // validation requested. For example, "fr" absent from TranslatedCaptions tints the
                // header when validation is on, and clears any tint when it is off.
                if (Lexicon.IsNullOrDefaultLanguage(language) || !shouldValidateMissingTranslation)
                {
                    HighlightManager.Remove(HighlightType.MissingTranslation);
                } else
                {
                    var highlight = new Highlight(() => Foreground = HighlightManager.Constants.MissingTranslationBrush, () => Foreground = ForegroundBrush, HighlightType.MissingTranslation);
                    HighlightManager.TryAdd(highlight);
                }
            }
        }        
    }
}
