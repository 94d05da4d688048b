/*
 * Provides a state editor whose choices appear as a row of round, captioned buttons. AddState
 * wraps each value and caption in a RoundState and appends it to both States and Container.
 * TrySetDefaultStates first runs ColorStateHeuristic over the choice list and, if it recognizes
 * one of its fixed caption or key sets, adds colored or symbol-captioned buttons in input order.
 * Each RoundState switches between a filled selected look and an outlined unselected look, with or
 * without animation, and refreshes its text from its translation table each time.
 */
using Peak.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace UIUtilities.Editors;

public class StateEditorRound : StateEditor
{
    /// <summary>
    /// Sizes shared by every round button; the corner radius of 22 is half of the 44 by 44 size, so
    /// each button renders as a circle.
    /// </summary>
    public static class Constants
    {
        public const float ButtonWidth = 44;
        public const float ButtonHeight = 44;
        public const float ButtonCornerRadius = 22;
        public const float ButtonBorderWidth = 2;
        public const float ButtonSpacing = 14;

        public static readonly Color DefaultOptionItemColor = StateConstants.DefaultSelectColor;
    }

    /// <summary>
    /// One choice button: a Border holding a single centered TextBlock. Value identifies the
    /// choice, Caption is the fallback text, and the background brush carries the choice color.
    /// </summary>
    private class RoundState : Border, IState
    {
        public RoundState(String value, String caption, Color selectedColor, Dictionary<String, String> choiceTranslations)
        {
            Value = value;
            Caption = caption;
            ChoiceTranslations = choiceTranslations;

            // Specify shared size attributes
            Width = Constants.ButtonWidth;
            Height = Constants.ButtonHeight;
            CornerRadius = new CornerRadius(Constants.ButtonCornerRadius);
            BorderThickness = new Thickness(Constants.ButtonBorderWidth);
            BorderBrush = new SolidColorBrush(StateConstants.DefaultUnselectColor);
            // The brush keeps the choice color but starts fully transparent; Select and Unselect
            // change only its opacity, never its color.
            Background = new SolidColorBrush(selectedColor) { Opacity = 0.0 };

            // Add single Text element
            Text = new TextBlock();
            Text.Text = Caption;
            Text.Foreground = new SolidColorBrush(StateConstants.DefaultUnselectColor);
            Text.FontSize = 18;
            Text.HorizontalAlignment = HorizontalAlignment.Center;
            Text.VerticalAlignment = VerticalAlignment.Center;
            // NaN width and height let the text size itself to its content instead of taking fixed
            // dimensions.
            Text.Width = Double.NaN;
            Text.Height = Double.NaN;
            Child = Text;
        }

        public String Value { get; }
        public String Caption { get; }

        public Dictionary<String, String> ChoiceTranslations { get; }

        private TextBlock Text { get; set; }
        private Color SelectedColor => (Background as SolidColorBrush).Color;

        /// <summary>
        /// Hit test in this element's coordinates: true when the pointer's X lies between 0 and the
        /// rendered width; the Y coordinate is not examined.
        /// </summary>
        public Boolean Contains(MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(this);
            return ((p.X >= 0) && (ActualWidth >= p.X));
        }

        /// <summary>
        /// Shows the selected look: border thickness 0, background fully opaque, the element's own
        /// opacity set to borderOpacity and the text recolored. The animated path animates the
        /// existing brushes over 0.2, while the direct path replaces the text brush; both end by
        /// refreshing the translated caption.
        /// </summary>
        public void Select(Color foregroundColor, Double borderOpacity, Boolean animated, String translatedLanguage)
        {
            if (animated)
            {
                WpfAnimation.AnimateThickness(0.2f, this, Border.BorderThicknessProperty, new Thickness(0));
                WpfAnimation.AnimateDouble(0.2f, Background, Brush.OpacityProperty, 1.0);
                WpfAnimation.AnimateDouble(0.2f, this, UIElement.OpacityProperty, borderOpacity);
                WpfAnimation.AnimateColor(0.2f, Text.Foreground, SolidColorBrush.ColorProperty, foregroundColor);
            }
            else
            {
                BorderThickness = new Thickness(0);
                Background.Opacity = 1.0;
                Opacity = borderOpacity;
                Text.Foreground = new SolidColorBrush(foregroundColor);
            }
            TranslateState(translatedLanguage);
        }

        public void Unselect(Color foregroundColor, Double borderOpacity, Boolean animated, String translatedLanguage)
        {
            // Background opacity stays 0, fully transparent, for most choices; the three values
            // below keep a faint 0.2 tint when unselected.
            Double backgroundMaxOpacity = default;
            if (Value == "80f08e55-9c43-4e4d-bfb3-ebddfe7c6f3d" || Value == "0d553400-2e24-4e8d-a3f9-b97ea2673962" || Value == "7bbad075-eaae-44d8-8eed-35b912dfc3d1")
            {
                backgroundMaxOpacity = 0.2;
            }

            if (animated)
            {
                // Restores the border width of 2 that Select removed, so the unselected button
                // shows as an outline.
                WpfAnimation.AnimateThickness(0.2f, this, Border.BorderThicknessProperty, new Thickness(Constants.ButtonBorderWidth));
                WpfAnimation.AnimateDouble(0.2f, Background, Brush.OpacityProperty, backgroundMaxOpacity);
                WpfAnimation.AnimateDouble(0.2f, this, UIElement.OpacityProperty, borderOpacity);
                WpfAnimation.AnimateColor(0.2f, Text.Foreground, SolidColorBrush.ColorProperty, foregroundColor);
            }
            else
            {
                BorderThickness = new Thickness(Constants.ButtonBorderWidth);
                Background.Opacity = backgroundMaxOpacity;
                Opacity = borderOpacity;
                Text.Foreground = new SolidColorBrush(foregroundColor);
            }
            TranslateState(translatedLanguage);
        }

        /// <summary>
        /// Picks the text in three steps: the entry for translatedLanguage, otherwise the entry for
        /// LocalizationSystem.Language, otherwise Caption. Example: with translatedLanguage null
        /// and no entry for the system language, translatedText ends null and Caption shows.
        /// </summary>
        private void TranslateState(String translatedLanguage)
        {
            if (ChoiceTranslations == null)
            {
                Text.Text = Caption;
                return;
            }

            if (translatedLanguage == null || !ChoiceTranslations.TryGetValue(translatedLanguage, out String translatedText))
            {
                // TryGetValue leaves translatedText null on a miss, which the next line turns into
                // Caption.
                _ = ChoiceTranslations.TryGetValue(LocalizationSystem.Language, out translatedText);
            }
            Text.Text = translatedText ?? Caption;
        }

        #region IState properties

        /// <summary>
        /// Explicit IState member that forwards to the element's own UIElement opacity.
        /// </summary>
        Double IState.Opacity { get => Opacity; set => Opacity = value; }

        #endregion
    }

    #region State value setter

    /// <summary>
    /// Adds a plain choice in the default select color, without any heuristic coloring.
    /// </summary>
    public override void AddState(String value, String caption, Dictionary<String, String> choiceTranslations)
    {
        AddState(new RoundState(value, caption, StateConstants.DefaultSelectColor, choiceTranslations));
    }

    /// <summary>
    /// Shared by AddState and TrySetDefaultStates; the order of calls decides the order in which
    /// buttons are appended to States and Container.
    /// </summary>
    private void AddState(RoundState state)
    {
        // If the state is not the first one, create a margin on the left side
        if (States.Count > 0)
        {
            // Every button after the first gets a left margin of 14, which matches
            // Constants.ButtonSpacing, so the first button sits flush.
            state.SetLeftMargin(14);
        }

        // Change the mouse cursor on the states to indicate they are clickable
        if (!ReadOnly)
        {
            // Read-only editors keep the default cursor.
            state.Cursor = Cursors.Hand;
        }

        States.Add(state);
        Container.Children.Add(state);
    }

    #endregion

    #region Colors

    /// <summary>
    /// Selected text color: ReadonlyColor when the editor is read-only, white otherwise.
    /// </summary>
    protected override Color GetSelectedColor()
    {
        if (ReadOnly)
        {
            return StateConstants.ReadonlyColor;
        }
        else
        {
            return Colors.White;
        }
    }
    #endregion

    #region Try set default states

    /// <summary>
    /// Recognizes a choice list as one of the fixed sets below and colors choices by their position
    /// in the matched set: first green, second red, third yellow. The constructor does all
    /// matching; Matched stays null when nothing fits, and GetStates then returns null.
    /// </summary>
    private class ColorStateHeuristic
    {
        private static readonly String[] SIValues = { "S", "I" };
        private static readonly String[] SMIValues = { "S", "I", "M" };
        private static readonly String[] SUValues = { "S", "U" };
        private static readonly String[] SUIValues = { "S", "I", "U" };
        private static readonly String[] SMUValues = { "S", "U", "M" };
        private static readonly String[] CNCValues = { "C", "NC" };
        private static readonly String[] SUOFIValues = { "S", "U", "OFI" };
        private static readonly String[] SIOPAValues = { "S", "I", "OPA" };
        private static readonly String[] CNCOFIValues = { "C", "NC", "OFI" };
        private static readonly String[] CNCOPAValues = { "C", "NC", "OPA" };
        private static readonly String[] CNCOMValues = { "C", "NC", "OM" };
        private static readonly String[] SIOMValues = { "S", "I", "OM" };
        private static readonly String[] GreyedValues = { "DN", "AO", "NP", "PP", "CO", "SP" };
        /// <summary>
        /// These sets can match through the key retry in OptionsContainAllCaptions, and GetStates
        /// also checks them by key.
        /// </summary>
        private static readonly String[] GreenRedYellowCircleValues = { "80f08e55-9c43-4e4d-bfb3-ebddfe7c6f3d", "7bbad075-eaae-44d8-8eed-35b912dfc3d1", "0d553400-2e24-4e8d-a3f9-b97ea2673962" };
        private static readonly String[] MaleFemaleCircleValues = { "77fa0022-0ab5-46db-8c16-b423bbb6a7a3", "1d690702-27eb-4216-b97f-d27d1ba84124" };
        private static readonly String[] PositiveNegativeValues = { ":)", ":(" };

        public ColorStateHeuristic(IEnumerable<KeyValuePair<String, String>> states)
        {
            States = states;

            // Sets are tried in this fixed order and the first match wins, so a list that could
            // satisfy two sets after extra captions are removed gets the earlier one.
            if (OptionsContainAllCaptions(SIValues))
            {
                Matched = SIValues;
            }
            else if (OptionsContainAllCaptions(SMIValues))
            {
                Matched = SMIValues;
            }
            else if (OptionsContainAllCaptions(SUValues))
            {
                Matched = SUValues;
            }
            else if (OptionsContainAllCaptions(SUIValues))
            {
                Matched = SUIValues;
            }
            else if (OptionsContainAllCaptions(SMUValues))
            {
                Matched = SMUValues;
            }
            else if (OptionsContainAllCaptions(CNCValues))
            {
                Matched = CNCValues;
            }
            else if (OptionsContainAllCaptions(SUOFIValues))
            {
                Matched = SUOFIValues;
            }
            else if (OptionsContainAllCaptions(SIOPAValues))
            {
                Matched = SIOPAValues;
            }
            else if (OptionsContainAllCaptions(CNCOFIValues))
            {
                Matched = CNCOFIValues;
            }
            else if (OptionsContainAllCaptions(CNCOPAValues))
            {
                Matched = CNCOPAValues;
            }
            else if (OptionsContainAllCaptions(CNCOMValues))
            {
                Matched = CNCOMValues;
            }
            else if (OptionsContainAllCaptions(SIOMValues))
            {
                Matched = SIOMValues;
            }
            else if (OptionsContainAllCaptions(GreenRedYellowCircleValues))
            {
                Matched = GreenRedYellowCircleValues;
            }
            else if (OptionsContainAllCaptions(MaleFemaleCircleValues))
            {
                Matched = MaleFemaleCircleValues;
            }
            else if (OptionsContainAllCaptions(PositiveNegativeValues))
            {
                Matched = PositiveNegativeValues;
            }
        }

        public Boolean IsConclusive => Matched != null;

        private String[] Matched { get; }
        private IEnumerable<KeyValuePair<String, String>> States { get; }

        /// <summary>
        /// Builds one RoundState per input pair in input order, except that the key-based helpers
        /// add nothing for keys they do not recognize. choicesTranslations must not be null; a key
        /// without an entry gets null translations and so shows its caption.
        /// </summary>
        public IEnumerable<RoundState> GetStates(Dictionary<String, Dictionary<String, String>> choicesTranslations)
        {
            if (!IsConclusive)
            {
                return null;
            }

            List<RoundState> states = new List<RoundState>();

            foreach (KeyValuePair<String, String> state in States)
            {
                choicesTranslations.TryGetValue(state.Key, out Dictionary<String, String> translations);
                // Captions are compared first, case-insensitively, so for a matched set S, U a
                // choice captioned "s" becomes green and one captioned "U" red.
                if (state.Value.Equals(Matched[0], StringComparison.OrdinalIgnoreCase))
                {
                    states.Add(new RoundState(state.Key, state.Value, ColorConstants.OptionItemGreen, translations));
                }
                else if (state.Value.Equals(Matched[1], StringComparison.OrdinalIgnoreCase))
                {
                    states.Add(new RoundState(state.Key, state.Value, ColorConstants.OptionItemRed, translations));
                }
                else if (Matched.Length > 2 && state.Value.Equals(Matched[2], StringComparison.OrdinalIgnoreCase))
                {
                    states.Add(new RoundState(state.Key, state.Value, ColorConstants.OptionItemYellow, translations));
                }
                else if (state.Key.Equals("80f08e55-9c43-4e4d-bfb3-ebddfe7c6f3d") || state.Key.Equals("7bbad075-eaae-44d8-8eed-35b912dfc3d1") || state.Key.Equals("0d553400-2e24-4e8d-a3f9-b97ea2673962"))
                {
                    // Key-based branches run only when the caption matched no entry of Matched,
                    // which is how sets matched by key get their colors.
                    GetConstantColorStates(state, ref states);
                }
                else if (state.Key.Equals("77fa0022-0ab5-46db-8c16-b423bbb6a7a3") || state.Key.Equals("1d690702-27eb-4216-b97f-d27d1ba84124"))
                {
                    GetConstantMaleFemaleStates(state, ref states);
                }
                else if (state.Key.Equals(":)") || state.Key.Equals(":("))
                {
                    GetPositiveNegativeStates(state, ref states);
                }
                else
                {
                    // Anything left, such as extra captions that OptionsContainAllCaptions removed
                    // before matching, is shown gray.
                    states.Add(new RoundState(state.Key, state.Value, ColorConstants.OptionItemGray, translations));
                }
            }

            return states;
        }

        /// <summary>
        /// Color buttons get an empty caption and no translations, so only the fill tells them
        /// apart; a key matching no position adds nothing.
        /// </summary>
        private void GetConstantColorStates(KeyValuePair<String, String> state, ref List<RoundState> states)
        {
            if (state.Key.Equals(Matched[0], StringComparison.OrdinalIgnoreCase))
            {
                states.Add(new RoundState(state.Key, String.Empty, ColorConstants.OptionItemGreen, null));
            }
            else if (state.Key.Equals(Matched[1], StringComparison.OrdinalIgnoreCase))
            {
                states.Add(new RoundState(state.Key, String.Empty, ColorConstants.OptionItemRed, null));
            }
            else if (state.Key.Equals("0d553400-2e24-4e8d-a3f9-b97ea2673962") && Matched.Length > 2 && state.Key.Equals(Matched[2], StringComparison.OrdinalIgnoreCase))
            {
                states.Add(new RoundState(state.Key, String.Empty, ColorConstants.OptionItemYellow, null));
            }
        }

        /// <summary>
        /// Symbol captions replace the original caption, and both buttons use the default select
        /// color.
        /// </summary>
        private void GetConstantMaleFemaleStates(KeyValuePair<String, String> state, ref List<RoundState> states)
        {
            if (state.Key.Equals(Matched[0], StringComparison.OrdinalIgnoreCase))
            {
                states.Add(new RoundState(state.Key, "♂", StateConstants.DefaultSelectColor, null));
            }
            else if (state.Key.Equals(Matched[1], StringComparison.OrdinalIgnoreCase))
            {
                states.Add(new RoundState(state.Key, "♀", StateConstants.DefaultSelectColor, null));
            }
        }

        /// <summary>
        /// Keeps the original caption and colors by key position: first key green, second red.
        /// </summary>
        private void GetPositiveNegativeStates(KeyValuePair<String, String> state, ref List<RoundState> states)
        {
            if (state.Key.Equals(Matched[0], StringComparison.OrdinalIgnoreCase))
            {
                states.Add(new RoundState(state.Key, state.Value, ColorConstants.OptionItemGreen, null));
            }
            else if (state.Key.Equals(Matched[1], StringComparison.OrdinalIgnoreCase))
            {
                states.Add(new RoundState(state.Key, state.Value, ColorConstants.OptionItemRed, null));
            }
        }

        /// <summary>
        /// Tests the captions first and, if that fails, the keys, each time on a fresh list so
        /// removals from the first try do not carry over. When counts differ, at most three extra
        /// entries are tolerated, and only if at least one NA or greyed value is found and removed
        /// before the final comparison.
        /// </summary>
        private Boolean OptionsContainAllCaptions(IReadOnlyCollection<String> captions)
        {
            List<String> captionsToCompare = new List<String>(States.Select(i => i.Value));
            Boolean compareCaptions()
            {
                if (captionsToCompare.Count != captions.Count())
                {
                    if (captionsToCompare.Count > captions.Count() + 3)
                    {
                        return false;
                    }

                    Boolean skip = false;
                    foreach (String caption in EditorBase.BaseConstants.NAValues.Union(GreyedValues))
                    {
                        Int32 index = captionsToCompare.FindIndex(v => v.Equals(caption, StringComparison.OrdinalIgnoreCase));
                        if (index >= 0)
                        {
                            skip = true;
                            captionsToCompare.RemoveAt(index);
                        }
                    }

                    if (!skip)
                    {
                        return false;
                    }
                }

                // Compared with ScrambledEquals under a case-insensitive ordinal comparer.
                return captionsToCompare.ScrambledEquals(captions, StringComparer.OrdinalIgnoreCase);
            }

            Boolean compareResult = compareCaptions();
            if (!compareResult)
            {
                captionsToCompare = new List<String>(States.Select(i => i.Key));
                compareResult = compareCaptions();
            }

            return compareResult;
        }
    }

    /// <summary>
    /// Returns false and adds nothing when no set matches; otherwise appends every heuristic button
    /// after any states already present and returns true.
    /// </summary>
    public override Boolean TrySetDefaultStates(IEnumerable<KeyValuePair<String, String>> states, Dictionary<String, Dictionary<String, String>> choicesTranslations)
    {
        ColorStateHeuristic colorStateHeuristic = new ColorStateHeuristic(states);
        if (!colorStateHeuristic.IsConclusive)
        {
            return false;
        }

        foreach (RoundState state in colorStateHeuristic.GetStates(choicesTranslations))
        {
            AddState(state);
        }

        return true;
    }

    #endregion
}
