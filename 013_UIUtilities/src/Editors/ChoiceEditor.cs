/*
 * Base for editors that pick from a list of keyed choices through a combo popover, showing the
 * result in a BasicEditorCell. Subclasses supply the reactions to selection, N/A and custom input,
 * plus selection syncing. This class keeps the Choices list and builds and sizes a fresh popover
 * on every ShowPopover. It wires that popover's events and drops it on dismissal. It can also
 * build a popover without showing it, just to check for missing translations and highlight the
 * editor.
 */
using Peak.Tools;
using UIUtilities.Containers;

namespace UIUtilities.Editors;

public abstract class ChoiceEditor<T>: EditorBase<T>
{
    protected ChoiceEditor()
    {
        Choices = new();
        Cell = new BasicEditorCell()
        {
            Height = 68,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            Background = Brushes.Transparent,
            Margin = UIConstants.EditorThickness, 
            LineHeight = 68,
            Cursor = Cursors.Hand
        };
        HandleIsReadOnly = () =>
        {
            Cell.Cursor = Cursors.Arrow;
        };
        EditorBaseBuilt();
    }

    protected BasicEditorCell Cell { get; set; }

    protected ComboPopover Popover { get; set; }

    protected bool ShouldValidateMissingTranslation { get; set; }
    
    public override FrameworkElement ContentView => Cell;

    public override TextAlignment TextAlignment
    {
        get => Cell.TextAlignment;
        set => Cell.TextAlignment = value;
    }

    public bool ShowNA { get; set; }

    public bool ShowScanner { get; set; } = true;
    public bool ShowClear { get; set; } = true;
    public bool AllowCustomInput { get; set; }
    public float? PopoverHeight { get; set; }

    public override string ShownValue => Cell.Value;
    /// <summary>
    /// Holds the missing-translation highlight that ValidateIfMissingTranslations adds and removes.
    /// </summary>
    protected HighlightManager HighlightManager { get; } = new();
    public override double FontSize
    {
        get => Cell.FontSize;
        set => Cell.FontSize = value;
    }
    
    protected virtual FontAwesomeIcon GetCustomInputIcon() => null;
    
    protected List<Choice> Choices { get; }
    
    public virtual void ClearChoices()
    {
        Choices.Clear();
    }

    /// <summary>
    /// Duplicate keys are accepted; ContainsChoice only reports whether any choice has the key.
    /// </summary>
    public virtual void AddChoice(string key, string caption, Dictionary<string,string>? translatedCaptions  = null)
    {
        Choices.Add(new Choice
        {
            Key = key,
            Caption = caption,
            TranslatedCaptions = translatedCaptions
        });
    }

    public bool ContainsChoice(string key)
    {
        return Choices.Any(c => c.Key == key);
    }

    /// <summary>
    /// Only the read-only case is handled here: it resigns, which dismisses any popover and ends
    /// the edit.
    /// </summary>
    protected override void Tapped(MouseButtonEventArgs e)
    {
        if (ReadOnly)
        {
            OnResign(true);
            return;
        }
    }

    /// <summary>
    /// Clearing resets the custom text, deselects every choice and sets Value to its default, then
    /// resigns without asking to close the keyboard.
    /// </summary>
    protected void HandleChoiceClearSelected()
    {
        if (Popover is not null)
        {
            Popover.CustomInputText = null;
        }
        foreach (var choice in Choices)
        {
            choice.Selected = false;
        }
        Value = default;
        OnResign(false);
    }

    public override void OnResign(bool closeKeyboard)
    {
        Popover?.Dismiss();
        OnEditingEnded();
    }

    protected virtual ComboPopover CreateComboPopover()
    {
        // GetPopoverWidth runs before SetChoices, so the width comes from this editor's Choices.
        var popover = new ComboPopover(GetPopoverWidth(), ShowNA, AllowCustomInput, PopoverHeight,  ShowClear, ShowScanner, ShouldValidateMissingTranslation);
        popover.CreateChoicesList();
        return popover;
    }

    public override void ShowPopover()
    {
        Popover = CreateComboPopover();
        Popover.CustomInputPlaceholder = GetCustomInputPlaceholder();
        Popover.SetCustomInputPlaceholderIcon(GetCustomInputIcon(), UIConstants.PlaceholderColor);
        Popover.ChoiceSelected += HandleChoiceSelected;
        Popover.ClearSelected += HandleChoiceClearSelected;
        Popover.CustomInputChanged += HandleCustomInputChanged;
        Popover.NASelected += HandleNASelected;
        // Nulling Popover after dismissal makes the next ShowPopover build a new one.
        Popover.Dismissed += () =>
        {
            OnEditingEnded();
            Popover?.Dismiss();
            Popover = null;
        };
        Popover.SetChoices(Choices);
        if (AllowCustomInput && Value is not null)
        {
            Popover.CustomInputText = GetCustomInputValue();
        }
        // The bounds are passed as a delegate, so CalculatePopoverLocation overrides the cell's
        // text bounds when set, and the bounds are worked out when the popover asks for them.
        Popover.ShowRelativeTo(() => CalculatePopoverLocation?.Invoke() ?? Cell.ContentRelativeToMainWindowBounds);
    }

    public bool ValidateIfMissingTranslations(string? language = null, bool shouldValidateMissingTranslation = false)
    {
        // Stored first because CreateComboPopover passes it to the popover constructor.
        ShouldValidateMissingTranslation = shouldValidateMissingTranslation;
        
        // A popover built here is never shown and gets no event handlers; it stays in Popover
        // until ShowPopover replaces it.
        if (Popover == null)
        {
            Popover = CreateComboPopover();
            Popover.SetChoices(Choices);
        }

        // Any earlier highlight is removed first, so a call that finds nothing clears the
        // indicator.
        HighlightManager.Remove(HighlightType.MissingTranslation);
        
        // The non-short-circuit & always queries the popover, even when validation is off; only
        // when both are true is the highlight added and true returned.
        if (Popover.HasMissingTranslation(language) & shouldValidateMissingTranslation)
        {
            // When applied, the highlight shows LimitView in the missing-translation color and
            // makes its button open the popover; removal hides it and clears that action.
            HighlightManager.TryAdd(new Highlight(() =>
            {
                LimitView.Visibility = Visibility.Visible;
                LimitView.ArrowButtonColor = HighlightManager.Constants.MissingTranslationColor;
                LimitView.ReplacedAction = ShowPopover;
            }, () =>
            {
                LimitView.HideInvalidityIndicator();
                LimitView.ReplacedAction = null;
            }, HighlightType.MissingTranslation));

            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the widest caption at the popover font, taking the translation for TranslatedLanguage
    /// when present, or the custom input if that is wider. It adds 42 and clamps the result to
    /// 150–900. For example, widest 300 gives 342, widest 80 gives 122 raised to 150, and widest
    /// 1000 gives 900.
    /// </summary>
    protected virtual double GetPopoverWidth()
    {
        if (Choices is null || Choices.Count == 0)
        {
            return Constants.PopoverMinimumWidth;
        }

        UpdateChoiceSelection();

        Choices.ForEach(choice =>
        {
            choice.SelectedLanguage = TranslatedLanguage;
        });
        
        var maxLabelWidth = Choices
            .Select(choice =>
            {
                if (choice.TranslatedCaptions is not null &&
                    choice.SelectedLanguage is not null && 
                    choice.TranslatedCaptions.ContainsKey(choice.SelectedLanguage))
                {
                    return choice.TranslatedCaptions[choice.SelectedLanguage];
                }
                return choice.Caption;
            })
            .Max(text => text.MeasureString(ComboPopover.Constants.ChoiceCellFontSize).Width);

        // Custom Input if popover has TextBox
        var customInput = GetCustomInputValue();
        if (!string.IsNullOrEmpty(customInput))
        {
            maxLabelWidth = Math.Max(maxLabelWidth, customInput.MeasureString(ComboPopover.Constants.ChoiceCellFontSize).Width);
        }

        maxLabelWidth += 42; // Checkbox with a Bullet
        
        return Math.Clamp(maxLabelWidth, Constants.PopoverMinimumWidth, Constants.PopoverMaximumWidth);
    }

    protected abstract void HandleChoiceSelected(Choice selectedChoice);

    protected abstract string GetCustomInputPlaceholder();
    
    protected abstract string GetCustomInputValue();

    protected abstract void HandleCustomInputChanged(string customValue);

    protected abstract void HandleNASelected();

    protected abstract void UpdateChoiceSelection();

    protected override void OnPlaceholderChanged() => Cell.PlaceholderText = Placeholder;
    protected override void OnForegroundColorChanged() => Cell.Foreground = new SolidColorBrush(ForegroundColor);

    private static class Constants
    {
        public const float PopoverMinimumWidth = 150;
        public const int PopoverMaximumWidth = 900;
        public const int IconRightOffset = 5;
    }
}
