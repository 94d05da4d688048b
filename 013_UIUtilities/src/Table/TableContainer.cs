/*
 * Builds a WPF Grid that lays out a table: a header row, one star-sized column per added column,
 * data cells placed column by column, and an optional last row that acts as an "add row" strip.
 * The constructor creates the fixed decorations, and each AddColumn call widens them to span the
 * new column count. Callers then add row definitions and cells, and call RefreshGridContent so
 * that borders, highlights and the add-row strip again cover the current rows. Header captions are
 * kept with their translations so that Translate can swap header text and flag missing
 * translations, and SetTransformToHeader can move all header visuals together.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Peak.Tools;
using Obberio.Models.Document;
using UIUtilities.Editors;

namespace UIUtilities.Table;

public class TableContainer
{
    public List<TextBlock> Headers { get; } = [];
    public List<Border> ColumnBorders { get; } = [];

    public TableContainer(
        bool userCanAddAndDeleteRows,
        Action handleAddRowTouchUp,
        Action<MouseButtonEventArgs, int> addRowTapped
    )
    {
        AddRowTapped = addRowTapped;
        UserCanAddAndDeleteRows = userCanAddAndDeleteRows;
        HeadersCaptions = [];
        // Row 0 is the header row, 68 high; it exists even when no data rows are added.
        Table = new Grid() { RowDefinitions = { new AnimatableRowDefinition(GridUnitType.Star) { AnimatableHeight = 68 } } };

        // When rows can be added, a second row is created now, and the add-row strip sits in it as
        // the last row.
        if (userCanAddAndDeleteRows)
        {
            Table.RowDefinitions.Add(new AnimatableRowDefinition(GridUnitType.Star) { AnimatableHeight = 68 });
        }

        // Only the right and bottom edges are drawn here; each column border adds its own left
        // edge.
        TableBorder = new Border() { BorderBrush = new SolidColorBrush(FormTable.Constants.BorderColor), BorderThickness = new Thickness(0, 0, 1, 1) };
        Table.AddChild(TableBorder, 0, 0, Table.RowDefinitions.Count);

        HeaderBackground = new Rectangle() { Fill = new SolidColorBrush(FormTable.Constants.HeaderBackgroudColor) };
        Table.Children.Add(HeaderBackground);
        HeaderBackground.Visibility = Visibility.Hidden;
        // Z-order used across this class: header text on top, column borders and header highlight
        // just below, then this background; the cell highlight bands have negative z-indexes so
        // cells cover them.
        Panel.SetZIndex(HeaderBackground, int.MaxValue - 2);

        if (userCanAddAndDeleteRows)
        {
            AddNewRowRectangle = new Border()
            {
                Background = new SolidColorBrush(Colors.Transparent),
                BorderThickness = new Thickness(0, 0.5, 0, 0),
                BorderBrush = new SolidColorBrush(FormTable.Constants.BorderColor),
                Cursor = Cursors.Hand
            };

            AddNewRowRectangle.BindTapEvent(HandleAddNewRowRectangleTapped);
            AddNewRowRectangle.TouchUp += (_, _) => handleAddRowTouchUp();
            // Stays hidden until the first column exists, because its column span comes from
            // AddColumn.
            AddNewRowRectangle.Visibility = Visibility.Hidden;
            Table.AddChild(AddNewRowRectangle, Table.RowDefinitions.Count - 1, 0);
        }

        VerticalHighlightBackground = new Rectangle() { Fill = new SolidColorBrush(FormTable.Constants.Highlight) };
        // Row 1 is the first row under the header, so the column highlight never covers the
        // header; RefreshGridContent sets its row span.
        Grid.SetRow(VerticalHighlightBackground, 1);
        Panel.SetZIndex(VerticalHighlightBackground, -4);
        HorizontalHighlightBackground = new Rectangle() { Fill = new SolidColorBrush(FormTable.Constants.Highlight) };
        Panel.SetZIndex(HorizontalHighlightBackground, -3);
        HeaderHighlightBackground = new Rectangle() { Fill = new SolidColorBrush(FormTable.Constants.HighlightHeader) };
        Panel.SetZIndex(HeaderHighlightBackground, int.MaxValue - 1);
    }

    private Action<MouseButtonEventArgs, int> AddRowTapped { get; }

    public Rectangle HeaderBackground { get; }

    public Grid Table { get; }

    public Border TableBorder { get; }

    public Border AddNewRowRectangle { get; }

    public Rectangle VerticalHighlightBackground { get; }

    public Rectangle HorizontalHighlightBackground { get; }

    public Rectangle HeaderHighlightBackground { get; }

    private List<HeaderCaptions> HeadersCaptions { get; }

    public float ColumnsWidth { get; set; }

    public int ColumnsCount { get; set; }

    private bool UserCanAddAndDeleteRows { get; set; }

    protected int LastCellAddedColumnIndex { get; set; }

    private bool _backgroundHighlightsEnabled;

    /// <summary>
    /// Enabling adds the three highlight rectangles to the grid, and disabling removes them. With
    /// no columns, only the flag is stored. The row band is spanned over the column count at the
    /// moment it is enabled.
    /// </summary>
    public virtual bool BackgroundHighlightsEnabled
    {
        get => _backgroundHighlightsEnabled;
        set
        {
            _backgroundHighlightsEnabled = value;

            if (ColumnsCount <= 0)
            {
                return;
            }

            if (_backgroundHighlightsEnabled)
            {
                Table.Children.Add(VerticalHighlightBackground);
                Table.Children.Add(HorizontalHighlightBackground);
                Table.Children.Add(HeaderHighlightBackground);

                Grid.SetColumnSpan(HorizontalHighlightBackground, ColumnsCount);
            }
            else
            {
                Table.Children.Remove(VerticalHighlightBackground);
                Table.Children.Remove(HorizontalHighlightBackground);
                Table.Children.Remove(HeaderHighlightBackground);
            }
        }
    }

    /// <summary>
    /// Finds the column under the tap by taking each column's actual width off the tap's x offset
    /// until it turns negative. Example: widths 100 and 150 with x = 120 give 20 after column 0 and
    /// -130 after column 1, so index 1 is passed on with the event.
    /// </summary>
    private void HandleAddNewRowRectangleTapped(MouseButtonEventArgs e)
    {
        int columnIndex = -1;
        double xPosition = e.GetPosition(AddNewRowRectangle).X;

        while (xPosition >= 0 && columnIndex < ColumnsCount)
        {
            xPosition -= Table.ColumnDefinitions[++columnIndex].ActualWidth;
        }

        AddRowTapped.Execute(e, columnIndex);
    }

    /// <summary>
    /// The header background, header highlight and every header text block share one transform, so
    /// they move as a unit.
    /// </summary>
    public virtual void SetTransformToHeader(Transform transform)
    {
        HeaderBackground.RenderTransform = transform;
        HeaderHighlightBackground.RenderTransform = transform;

        foreach (HeaderCaptions header in HeadersCaptions)
        {
            header.HeaderTextBlock.RenderTransform = transform;
        }
    }

    /// <summary>
    /// Clears whatever highlight is current on each header, of whatever type; headers with no
    /// current highlight are skipped.
    /// </summary>
    public virtual void HideInvalidityIndicators()
    {
        foreach (HeaderCaptions header in HeadersCaptions.Where(header => header.HighlightManager.Current != null))
        {
            header.HighlightManager.Remove(header.HighlightManager.Current.HighlightType);
        }
    }

    /// <summary>
    /// Each header takes one of three paths. Path one: a non-default language with a stored
    /// translation shows that translation and clears the missing-translation mark. Path two: the
    /// default or null language, or validation turned off, shows the original caption and clears
    /// the mark. Path three: otherwise the original caption is shown and a missing-translation
    /// highlight is added.
    /// </summary>
    public virtual void Translate(string language, bool shouldValidateMissingTranslation = false)
    {
        foreach (var header in HeadersCaptions)
        {
            if (!Lexicon.IsNullOrDefaultLanguage(language) && header.CaptionTranslations != null && header.CaptionTranslations.TryGetValue(language, out string? translation))
            {
                header.HeaderTextBlock.Text = translation;
                header.HighlightManager.Remove(HighlightType.MissingTranslation);
                continue;
            }

            header.HeaderTextBlock.Text = header.HeaderCaption;

            if (Lexicon.IsNullOrDefaultLanguage(language) || !shouldValidateMissingTranslation)
            {
                header.HighlightManager.Remove(HighlightType.MissingTranslation);
                continue;
            }

            // The first action colours the header with the missing-translation brush; the second
            // restores the white foreground set in AddColumn.
            header.HighlightManager.TryAdd(new Highlight(() =>
            {
                header.HeaderTextBlock.Foreground = HighlightManager.Constants.MissingTranslationBrush;
            },
            () =>
            {
                header.HeaderTextBlock.Foreground = new SolidColorBrush(Colors.White);
            },
            HighlightType.MissingTranslation));
        }
    }

    /// <summary>
    /// Each call appends exactly one column and updates every decoration whose span depends on the
    /// column count, so the counts stay in step with the grid's column definitions.
    /// </summary>
    public void AddColumn<TEditor>(Column<TEditor> column, float width, string caption, Dictionary<string, string>? translatedCaptions)
        where TEditor : IEditor, new()
    {
        ColumnsCount++;
        // ColumnsWidth is the running total of the star widths of all added columns.
        ColumnsWidth += width;
        Table.ColumnDefinitions.Add(new AnimatableColumnDefinition(GridUnitType.Star) { AnimatableWidth = width });

        var border = new Border() { BorderBrush = new SolidColorBrush(FormTable.Constants.BorderColor), BorderThickness = new Thickness(1, 0, 0, 0) };
        // ColumnBorders.Count before the add is used as the new column's index; the border spans
        // the rows present now and is re-spanned in RefreshGridContent.
        Table.AddChild(border, 0, ColumnBorders.Count, Table.RowDefinitions.Count);
        ColumnBorders.Add(border);
        Panel.SetZIndex(border, int.MaxValue - 1);

        var headerTextBlock = new TextBlock()
        {
            Text = caption,
            FontSize = 17,
            Foreground = new SolidColorBrush(Colors.White),
            TextAlignment = TextAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            Padding = new Thickness(10, 0, 10, 0),
            TextTrimming = TextTrimming.WordEllipsis,
        };

        HeadersCaptions.Add(new HeaderCaptions(headerTextBlock, caption, translatedCaptions, new HighlightManager()));
        // Headers.Count is read before the add, so it gives the new column's index in row 0.
        Table.AddChild(headerTextBlock, 0, Headers.Count);
        Headers.Add(headerTextBlock);
        Panel.SetZIndex(headerTextBlock, int.MaxValue);

        Grid.SetColumnSpan(HeaderBackground, ColumnsCount);
        HeaderBackground.Visibility = Visibility.Visible;

        // The add-row strip stays hidden until a column exists, then grows with each one.
        if (UserCanAddAndDeleteRows)
        {
            AddNewRowRectangle.Visibility = Visibility.Visible;
            Grid.SetColumnSpan(AddNewRowRectangle, ColumnsCount);
        }

        Grid.SetColumnSpan(TableBorder, ColumnsCount);
    }

    /// <summary>
    /// Puts cells into consecutive columns, starting from LastCellAddedColumnIndex; only the column
    /// is set here, not the row. Call ResetLastCellAddedColumnIndex before filling the next row.
    /// </summary>
    public virtual void AddCell(FormTableCell cell)
    {
        Grid.SetColumn(cell, LastCellAddedColumnIndex++);
        Table.Children.Add(cell);
    }

    public virtual void ResetLastCellAddedColumnIndex()
    {
        LastCellAddedColumnIndex = 0;
    }

    /// <summary>
    /// The new row is appended after all existing rows, including the add-row row;
    /// RefreshGridContent moves the add-row strip back to the last row.
    /// </summary>
    public virtual void AddRowDefinitionToTables(double height)
    {
        Table.RowDefinitions.Add(new AnimatableRowDefinition(height, GridUnitType.Star));
    }

    /// <summary>
    /// indexInGrid counts the header as row 0.
    /// </summary>
    public virtual void RemoveRowDefinitionFromTables(int indexInGrid)
    {
        Table.RowDefinitions.RemoveAt(indexInGrid);
    }

    public virtual void RemoveUserCanAddAndDeleteRowsVisual()
    {
        Table.Children.Remove(AddNewRowRectangle);
    }

    /// <summary>
    /// Assumes the last row definition is the add-row row and, like every row here, an
    /// AnimatableRowDefinition; the height is animated over 250.
    /// </summary>
    public virtual void ExpandAddNewRowVisual(double height)
    {
        ((AnimatableRowDefinition)Table.RowDefinitions.Last()).AnimateHeightTo(height, 250, null);
    }

    public virtual void CollapseAddNewRowVisual()
    {
        ((AnimatableRowDefinition)Table.RowDefinitions.Last()).AnimatableHeight = 0;
    }

    /// <summary>
    /// The row definition is kept with height 0; the callback runs when the animation ends.
    /// </summary>
    public virtual void CollapseRow(int indexInGrid, Action? callback)
    {
        ((AnimatableRowDefinition)Table.RowDefinitions[indexInGrid]).AnimateHeightTo(0, 250, callback);
    }

    /// <summary>
    /// isSticky is not read here; a duration of 0 applies the new width at once when animated is
    /// false.
    /// </summary>
    public virtual void CollapseColumn(bool isSticky, int indexInGrid, bool animated = true, Action? callback = null)
    {
        ((AnimatableColumnDefinition)Table.ColumnDefinitions[indexInGrid]).AnimateWidthTo(0, animated ? 250 : 0, callback);
    }

    /// <summary>
    /// originalWidth must be supplied by the caller, since a collapsed column no longer holds its
    /// earlier width.
    /// </summary>
    public virtual void ExpandColumn(bool isSticky, int indexInGrid, float originalWidth, bool animated = true, Action? callback = null)
    {
        ((AnimatableColumnDefinition)Table.ColumnDefinitions[indexInGrid]).AnimateWidthTo(originalWidth, animated ? 250 : 0, callback);
    }

    /// <summary>
    /// Call after rows change. Example: header, three data rows and the add-row give 5 rows, so the
    /// strip goes to row 4 and the column highlight spans 3 rows from row 1.
    /// </summary>
    public virtual void RefreshGridContent()
    {
        foreach (var columnBorder in ColumnBorders)
        {
            Grid.SetRowSpan(columnBorder, Table.RowDefinitions.Count);
        }

        var rowSpanLength = Table.RowDefinitions.Count - 1;
        if (UserCanAddAndDeleteRows)
        {
            Grid.SetRow(AddNewRowRectangle, Table.RowDefinitions.Count - 1);
            rowSpanLength = Table.RowDefinitions.Count - 2;
        }

        // A span of 0 is not applied, so with no data rows the highlight keeps its earlier span.
        if (rowSpanLength > 0)
        {
            Grid.SetRowSpan(VerticalHighlightBackground, rowSpanLength);
        }

        Grid.SetRowSpan(TableBorder, Table.RowDefinitions.Count);
    }

    /// <summary>
    /// rowIndex is a grid row, so the header is row 0.
    /// </summary>
    public void SetHighlightedRow(int rowIndex)
    {
        Grid.SetRow(HorizontalHighlightBackground, rowIndex);
    }

    /// <summary>
    /// Both rectangles are shown here, and they appear only while BackgroundHighlightsEnabled has
    /// put them in the grid.
    /// </summary>
    public void SetHighlightedColumn(int columnIndex)
    {
        VerticalHighlightBackground.Visibility = Visibility.Visible;
        HeaderHighlightBackground.Visibility = Visibility.Visible;

        Grid.SetColumn(VerticalHighlightBackground, columnIndex);
        Grid.SetColumn(HeaderHighlightBackground, columnIndex);
    }

    /// <summary>
    /// Keeps each header's text block together with its untranslated caption, its optional
    /// language-to-caption map and its own highlight manager, so Translate and
    /// HideInvalidityIndicators can act per header.
    /// </summary>
    private class HeaderCaptions
    {
        public HeaderCaptions(TextBlock textBlock, string caption, Dictionary<string, string>? captionTranslations, HighlightManager highlightManager)
        {
            HeaderTextBlock = textBlock;
            HeaderCaption = caption;
            CaptionTranslations = captionTranslations;
            HighlightManager = highlightManager;
        }

        public TextBlock HeaderTextBlock { get; }
        public string HeaderCaption { get; }
        public Dictionary<string, string>? CaptionTranslations { get; }
        public HighlightManager HighlightManager { get; }
    }
}
