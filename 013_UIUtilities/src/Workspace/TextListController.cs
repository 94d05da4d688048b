using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Peak.Tools;
using UIUtilities.TagComponents;

namespace UIUtilities.Workspace;

/// <summary>
/// A scrolling list of text cells from which the user picks one item.
/// </summary>
public interface ITextListController<TModel>
{
    event Action<TModel>? CellSelected;
    double CellFontSize { get; set; }
    double TextMaxHeight { get; set; }
    bool ShouldValidateMissingTranslation { get; set; }
    FrameworkElement MainElement { get; }
    void Populate(IEnumerable<TModel> items);
    bool CanTranslate(string? language);
}

public class TextListController<TCell, TModel> : ListController<TCell, TModel>, ITextListController<TModel> where TCell : TextCell<TModel>, new()
{
    public new class Constants
    {
        public const int DefaultCellWidth = 300;
        public const int DefaultCellHeight = 45;
    }

    public TextListController() : this(Constants.DefaultCellWidth, Constants.DefaultCellHeight)
    {
    }

    public TextListController(int cellWidth, int cellHeight) : base(cellWidth, cellHeight)
    {
    }

    private List<TModel> Items { get; set; } = new();
    public double CellFontSize { get; set; } = TextCell<TModel>.Constants.DefaultFontSize;
    public double TextMaxHeight { get; set; } = double.PositiveInfinity;
    public bool ShouldValidateMissingTranslation { get; set; }
    public Color? CellBackgroundColor { get; set; }
    public Color CellLabelTextColor { get; set; } = TextCell<TModel>.Constants.DefaultTextColor;
    public IEnumerable<string> HighlightedTerms { get; set; } = Enumerable.Empty<string>();
    public FrameworkElement MainElement => this;

    public override void Populate(IEnumerable<TModel> items)
    {
        Items = items.ToList();
        base.Populate(Items);
    }

    /// <summary>
    /// Whether every item has a caption in the given language (always true when missing translations are not checked).
    /// </summary>
    public bool CanTranslate(string? language)
    {
        if (!ShouldValidateMissingTranslation || Obberio.Models.Document.Lexicon.IsNullOrDefaultLanguage(language))
        {
            return true;
        }

        return Items.OfType<KeyCaptionModel>().All(i => TextCell<TModel>.HasTranslation(i, language));
    }

    protected override void HandleCellCreated(TCell cell)
    {
        cell.CellFontSize = CellFontSize;
        cell.TextMaxHeight = TextMaxHeight;
        cell.CellLabelTextColor = CellLabelTextColor;
        cell.HighlightedTerms = HighlightedTerms;
        if (CellBackgroundColor.HasValue)
        {
            cell.Background = new SolidColorBrush(CellBackgroundColor.Value);
        }

        base.HandleCellCreated(cell);
        cell.OnCellCreated();
    }
}

public class TextListControllerWithType<TCell> : TextListController<TCell, KeyCaptionModel> where TCell : TextCell<KeyCaptionModel>, new()
{
    public void Populate(IEnumerable<EscapedCriteria> escapedCriterias)
    {
        Populate(escapedCriterias.Select(c => new KeyCaptionModel { Key = c.Item, Caption = c.Item, Type = c.Type }));
    }
}

public class TextListController : TextListController<TextCell<string>, string>
{
    /// <summary>
    /// Shows the items with the given terms in bold.
    /// </summary>
    public void Populate(IEnumerable<string> items, IEnumerable<string> highlightedTerms)
    {
        HighlightedTerms = highlightedTerms ?? Enumerable.Empty<string>();
        Populate(items);
    }
}

public class TextCell<TModel> : ListControllerCell<TModel>
{
    public static class Constants
    {
        public const double DefaultFontSize = 16;
        public static readonly Color DefaultTextColor = Color.FromRgb(41, 39, 41);
        public static readonly Color DarkerColor = Color.FromRgb(204, 204, 204);
        public static readonly Thickness TextMargin = new Thickness(15, 0, 15, 0);
    }

    public TextCell() : base(Constants.DarkerColor)
    {
        TextBlock = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
            TextWrapping = TextWrapping.Wrap,
            Margin = Constants.TextMargin
        };
        Border = new Border { Child = TextBlock };
        Children.Add(Border);
    }

    public event Action? CellCreated;

    protected TextBlock TextBlock { get; }
    protected Border Border { get; }
    public double CellFontSize { get; set; } = Constants.DefaultFontSize;
    public double TextMaxHeight { get; set; } = double.PositiveInfinity;
    public Color CellLabelTextColor { get; set; } = Constants.DefaultTextColor;
    public IEnumerable<string> HighlightedTerms { get; set; } = Enumerable.Empty<string>();

    public static bool HasTranslation(KeyCaptionModel model, string language)
    {
        return model.TranslatedCaptions != null
               && model.TranslatedCaptions.TryGetValue(language, out var caption)
               && !caption.IsNullOrEmpty();
    }

    /// <summary>
    /// Called by the list once the cell is set up: shows the model's text, then lets subclasses refresh.
    /// </summary>
    public void OnCellCreated()
    {
        TextBlock.FontSize = CellFontSize;
        TextBlock.MaxHeight = TextMaxHeight;
        TextBlock.Foreground = new SolidColorBrush(CellLabelTextColor);
        SetText(GetText(Model));
        CellCreated?.Invoke();
    }

    protected virtual string GetText(TModel? model)
    {
        if (model is KeyCaptionModel keyCaption)
        {
            var language = keyCaption.SelectedLanguage;
            return language != null && HasTranslation(keyCaption, language) ? keyCaption.TranslatedCaptions[language] : keyCaption.Caption;
        }

        return model?.ToString() ?? string.Empty;
    }

    private void SetText(string text)
    {
        TextBlock.Inlines.Clear();
        var terms = HighlightedTerms.Where(t => !t.IsNullOrEmpty()).ToArray();
        var index = 0;
        while (index < text.Length)
        {
            var match = terms
                .Select(t => (Term: t, Position: text.IndexOf(t, index, StringComparison.CurrentCultureIgnoreCase)))
                .Where(m => m.Position >= 0)
                .OrderBy(m => m.Position)
                .FirstOrDefault();
            if (match.Term == null)
            {
                TextBlock.Inlines.Add(new Run(text.Substring(index)));
                break;
            }
            if (match.Position > index)
            {
                TextBlock.Inlines.Add(new Run(text.Substring(index, match.Position - index)));
            }
            TextBlock.Inlines.Add(new Bold(new Run(text.Substring(match.Position, match.Term.Length))));
            index = match.Position + match.Term.Length;
        }
    }
}
