/*
 * Abstract base for editors whose string value is picked from a horizontal row of tappable states.
 * Subclasses add states through AddState and supply the selected color. A tap finds the state
 * under the pointer, toggles Value, and ends editing. RefreshValueInUI recolors every state,
 * selecting the one whose Value equals the editor's value and dimming the others. SelectedState
 * changes only during that refresh, so a tap's toggle compares against the state shown by the last
 * refresh.
 */
using Obberio.Models.Document;

namespace UIUtilities.Editors;

public abstract class StateEditor : EditorBase<string>
{
    public static class StateConstants
    {
        public const float SelectAnimationTime = 0.2f;
        public static readonly Color DefaultSelectColor = UIConstants.FieldsValue.TextColor;
        public static readonly Color DefaultUnselectColor = Color.FromRgb(0xAA, 0xAA, 0xAA);
        public static readonly Color ReadonlyColor = UIConstants.EditorValue.ReadonlyTextColor;
    }

    protected StateEditor()
    {
        // A 68-high horizontal panel. Subclasses append state elements, and any separators, to its
        // children.
        Container = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Height = 68,
            Margin = UIConstants.EditorThickness,
            Background = Brushes.Transparent
        };

        States = new List<IState>();
        EditorBaseBuilt();
        // The TextAlignment setter writes to Container, so this line can only run after Container
        // exists.
        TextAlignment = TextAlignment.Center;
    }

    public HighlightManager HighlightManager { get; set; } = new();

    protected StackPanel Container { get; }
    protected IState? SelectedState { get; private set; }
    protected List<IState> States { get; }
    public bool ShouldValidateMissingTranslation { get; set; } = false;
    /// <summary>
    /// Makes the first RefreshValueInUI call non-animated, so initial colors appear immediately.
    /// </summary>
    private bool FirstRefresh { get; set; } = true;

    public override FrameworkElement ContentView => Container;

    /// <summary>
    /// Null when Value is null. Otherwise it is the caption of the state chosen by the last
    /// refresh.
    /// </summary>
    public override string? ShownValue => Value is null ? null : SelectedState?.Caption;

    public override TextAlignment TextAlignment
    {
        get => Container.HorizontalAlignment.ToTextAlignment();
        set
        {
            // Only Left and Center are applied, and any other alignment leaves the container's
            // current alignment unchanged.
            if (value is TextAlignment.Left or TextAlignment.Center)
                Container.HorizontalAlignment = value.ToHorizontalAlignment();
        }
    }

    public override double FontSize { get; set; }

    public abstract void AddState(string value, string caption, Dictionary<string, string>? choiceTranslations);

    protected Color GetUnselectedColor()
    {
        return ReadOnly ? StateConstants.ReadonlyColor : StateConstants.DefaultUnselectColor;
    }

    protected abstract Color GetSelectedColor();

    protected override void Tapped(MouseButtonEventArgs e)
    {
        // The first state whose Contains reports the pointer wins. A tap outside every state
        // changes nothing and does not end editing.
        var state = States.FirstOrDefault(s => s.Contains(e));
        if (state is not null)
        {
            Select(state);
            OnEditingEnded();
        }
    }

    private void Select(IState state)
    {
        // Tapping the already selected state clears Value to null, and tapping any other state
        // sets Value to that state's Value.
        Value = SelectedState == state ? null : state.Value;
    }

    public override void RefreshValueInUI(bool animated = true)
    {
        animated &= !FirstRefresh;
        if (FirstRefresh) FirstRefresh = false;
        var selectedColor = GetSelectedColor();
        var unselectedColor = GetUnselectedColor();

        // With a null or empty value, every state is unselected at opacity 1. Otherwise the match
        // gets the selected color at opacity 1 and the rest are dimmed to 0.2. If two states share
        // a Value, both are selected and SelectedState ends on the later one.
        if (string.IsNullOrEmpty(Value))
        {
            SelectedState = null;
            foreach (var state in States)
                state.Unselect(unselectedColor, 1f, animated, TranslatedLanguage);
        }
        else
        {
            foreach (var state in States)
            {
                if (state.Value == Value)
                {
                    SelectedState = state;
                    state.Select(selectedColor, 1f, animated, TranslatedLanguage);
                }
                else
                {
                    state.Unselect(unselectedColor, 0.2, animated, TranslatedLanguage);
                }
            }
        }
    }


    /// <summary>
    /// A highlight is added only when both the ShouldValidateMissingTranslation property and the
    /// shouldValidateMissingTranslation parameter are true and the language is not the default per
    /// Lexicon. Any earlier MissingTranslation highlight is removed first, and the method returns
    /// true at the first state with no translation for that language.
    /// </summary>
    public bool ValidateIfMissingTranslations(string? language = null, bool shouldValidateMissingTranslation = false)
    {
        if (!ShouldValidateMissingTranslation) return false;
        HighlightManager.Remove(HighlightType.MissingTranslation);
        foreach (var state in States)
            if (shouldValidateMissingTranslation && !Lexicon.IsNullOrDefaultLanguage(language) &&
                state.ChoiceTranslations?.TryGetValue(language, out _) != true)
            {
                // The first action shows LimitView in the missing-translation color, and the
                // second hides the indicator and clears its replaced action.
                HighlightManager.TryAdd(new Highlight(() =>
                {
                    LimitView.Visibility = Visibility.Visible;
                    LimitView.ArrowButtonColor = HighlightManager.Constants.MissingTranslationColor;
                }, () =>
                {
                    LimitView.HideInvalidityIndicator();
                    LimitView.ReplacedAction = null;
                }, HighlightType.MissingTranslation));
                return true;
            }

        return false;
    }

    public abstract bool TrySetDefaultStates(IEnumerable<KeyValuePair<string, string>> states,
        Dictionary<string, Dictionary<string, string>>? choicesTranslations);

    public override void OnResign(bool closeKeyboard)
    {
    }

    protected override void OnPlaceholderChanged()
    {
    }

    protected override void OnForegroundColorChanged()
    {
    }

    /// <summary>
    /// Every state is both hit-tested (Contains) and restyled (Select and Unselect). The opacity
    /// and translated language are passed on each call rather than stored by the editor.
    /// </summary>
    protected interface IState
    {
        public double Opacity { get; set; }
        public string Value { get; }
        public string Caption { get; }
        public Dictionary<string, string>? ChoiceTranslations { get; }
        public bool Contains(MouseButtonEventArgs e);

        public void Select(Color selectedColor, double borderOpacity, bool animated, string? translatedLanguage);

        public void Unselect(Color unselectedColor, double borderOpacity, bool animated, string? translatedLanguage);
    }
}
