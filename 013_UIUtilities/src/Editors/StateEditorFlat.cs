/*
 * Shows each state as plain text, with a small circle icon as a separator between consecutive
 * states. After the base refresh, the separators are dimmed whenever a state is selected, matching
 * the dimmed unselected text. Captions are swapped for translations on each Select or Unselect.
 * States come only from AddState, because TrySetDefaultStates returns false without adding any.
 */
using Peak.Tools;
using Obberio.Models.Document;

namespace UIUtilities.Editors;

public class StateEditorFlat : StateEditor
{
    public static class Constants
    {
        public const float SeparatorHorizontalMargin = 10;
        public const float SeparatorSize = 8;
        /// <summary>
        /// 8 + 2 × 10 gives 28 units of horizontal space per separator.
        /// </summary>
        public const float SeparatorOuterWidth = SeparatorSize + 2 * SeparatorHorizontalMargin;
    }


    /// <summary>
    /// The state is itself the TextBlock placed in the container, so hit-testing, color and text
    /// all apply to the same element.
    /// </summary>
    private class FlatState : TextBlock, IState
    {
        public FlatState(string value, string caption, Dictionary<string, string>? choiceTranslations)
        {
            Value = value;
            Caption = caption;
            ChoiceTranslations = choiceTranslations;

            Text = Caption;
            Foreground = new SolidColorBrush(StateConstants.DefaultUnselectColor);
            FontSize = 18;
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;
        }

        public string Value { get; }
        public string Caption { get; }
        public Dictionary<string, string>? ChoiceTranslations { get; }

        public bool Contains(MouseButtonEventArgs e)
        {
            // Only the horizontal position is tested, with x in [0, ActualWidth]. With a width of
            // 60, x = 30 hits and x = −2 misses, whatever the vertical position.
            var p = e.GetPosition(this).X;
            return p >= 0 && ActualWidth >= p;
        }

        /// <summary>
        /// The animated path animates the color of the existing brush. The immediate path replaces
        /// the brush and sets the opacity of the whole text element.
        /// </summary>
        public void Select(Color foregroundColor, double borderOpacity, bool animated, string? translatedLanguage)
        {
            if (animated)
            {
                WpfAnimation.AnimateColor(StateConstants.SelectAnimationTime, Foreground, SolidColorBrush.ColorProperty,
                    foregroundColor);
                WpfAnimation.AnimateDouble(StateConstants.SelectAnimationTime, this, OpacityProperty, borderOpacity);
            }
            else
            {
                Foreground = new SolidColorBrush(foregroundColor);
                Opacity = borderOpacity;
            }

            TranslateState(translatedLanguage);
        }

        public void Unselect(Color foregroundColor, double borderOpacity, bool animated, string? translatedLanguage)
        {
            if (animated)
            {
                WpfAnimation.AnimateColor(StateConstants.SelectAnimationTime, Foreground, SolidColorBrush.ColorProperty,
                    foregroundColor);
                WpfAnimation.AnimateDouble(StateConstants.SelectAnimationTime, this, OpacityProperty, borderOpacity);
            }
            else
            {
                Foreground = new SolidColorBrush(foregroundColor);
                Opacity = borderOpacity;
            }

            TranslateState(translatedLanguage);
        }

        /// <summary>
        /// The requested language is tried first, then LocalizationSystem.Language, then the plain
        /// caption. For example, with translations {"fr": "Oui"}, language "de" and system language
        /// "fr", the text becomes "Oui".
        /// </summary>
        public void TranslateState(string? translatedLanguage)
        {
            if (ChoiceTranslations is null)
            {
                Text = Caption;
                return;
            }

            if (translatedLanguage is null || !ChoiceTranslations.TryGetValue(translatedLanguage, out var translatedText))
                ChoiceTranslations.TryGetValue(LocalizationSystem.Language, out translatedText);
            Text = translatedText ?? Caption;
        }
    }

    public override void RefreshValueInUI(bool animated = true)
    {
        base.RefreshValueInUI(animated);

        // Separators stay at full opacity when nothing is selected and drop to 0.2 otherwise,
        // matching the dimming of unselected states.
        if (SelectedState is null)
        {
            Separators.ForEach(b => b.Opacity = 1);
        }
        else
        {
            Separators.ForEach(b => b.Opacity = 0.2);
        }
    }

    protected override Color GetSelectedColor()
    {
        return ReadOnly ? StateConstants.ReadonlyColor : StateConstants.DefaultSelectColor;
    }

    private List<Border> Separators { get; } = new();

    public override void AddState(string value, string caption, Dictionary<string, string>? choiceTranslations)
    {
        var state = new FlatState(value, caption, choiceTranslations);
        // Each state except the first is preceded by a separator, so n states produce n − 1
        // separators.
        if (States.Count > 0)
        {
            var separator = new Border
            {
                Margin = new Thickness(Constants.SeparatorHorizontalMargin, 0, Constants.SeparatorHorizontalMargin, 0),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            
            separator.SetIcon(Fa.Solid.Circle, Constants.SeparatorSize, StateConstants.DefaultUnselectColor);
            Container.Children.Add(separator);

            Separators.Add(separator);
        }

        // ReadOnly is checked only when the state is added, so a later change to ReadOnly does not
        // update the hand cursor.
        if (!ReadOnly) state.Cursor = Cursors.Hand;
        States.Add(state);

        Container.Children.Add(state);
    }

    public override bool TrySetDefaultStates(IEnumerable<KeyValuePair<string, string>> states,
        Dictionary<string, Dictionary<string, string>>? choicesTranslations)
    {
        // This editor does not implicit set the states
        return false;
    }
}
