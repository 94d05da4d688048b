/*
 * Vertical, lazily filled list of cells inside a draggable scroll viewer. Callers use the
 * non-generic base per model type. The concrete controller hands models to an
 * EqualLengthLazyLoader, gets each loaded model back in HandleLoaded, wraps it in a new TCell and
 * appends it to the stack panel and VisualChildren. Cell taps are re-raised as CellSelected. A
 * static CurrentDraggedCell, shared by all cells of one model type, links a press on a cell to the
 * next release, and the scroll viewer clears it when it releases mouse capture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using UIUtilities.Optimization;
using Peak.Tools;

namespace UIUtilities.Workspace;

public abstract class ListController<TModel>: Grid
{
    public abstract event Action<TModel>? CellSelected;

    public abstract List<ListControllerCell<TModel>> VisualChildren { get; }
    public abstract double VerticalScrollOffset { get; }
    public abstract float CellHeight { get; }

    public abstract void GoToTop();
    public abstract void ScrollToItem(TModel item, int offset);
    public abstract void HighlightItem(TModel item);
    public abstract void RemoveCells();
    public abstract void Populate(IEnumerable<TModel> items);
    public abstract void SetTopViewVisibility(bool visible);
}

public class ListController<TCell, TModel>: ListController<TModel> where TCell: ListControllerCell<TModel>, new()
{
    public override event Action<TModel>? CellSelected;

    private FrameworkElement MainElement { get => this; }
    private StackPanel ScrollViewContent { get; }
    public sealed override float CellHeight { get; }
    public double CellWidth {
        get => ScrollViewContent.Width;
        set => ScrollViewContent.Width = value;
    }
    public override List<ListControllerCell<TModel>> VisualChildren { get; }
    private FrameworkElement? TopView { get; }
    private EqualLengthLazyLoader<TModel> LazyLoader { get; }
    private DraggableScrollViewer ScrollView { get; }
    public override double VerticalScrollOffset => ScrollView.VerticalOffset;

    public class Constants {
        public const int ShadowHeight = 15;
    }
    
    public ListController(float cellWidth, float cellHeight): this(cellWidth, cellHeight, null) {}

    public ListController(float cellWidth, float cellHeight, FrameworkElement? topView) {
        VisualChildren = new List<ListControllerCell<TModel>>();
        Background = Brushes.White;

        CellHeight = cellHeight;
        TopView = topView;

        LazyLoader = new EqualLengthLazyLoader<TModel>(20, CellHeight);
        LazyLoader.Loaded += HandleLoaded;
        
        ScrollViewContent = new StackPanel {
            Width = cellWidth,
            Name = "ScrollViewContent"
        };
        // The optional top view sits above the first cell in the panel but is not added to
        // VisualChildren, so VisualChildren indexes stay aligned with model indexes.
        if (TopView != null) {
            ScrollViewContent.Children.Add(TopView);
        }
        
        ScrollView = new DraggableScrollViewer(Orientation.Vertical) {
            Content = ScrollViewContent
        };
        Children.Add(ScrollView);
        
        var shadow = new VerticalShadowForScrollView(ScrollView, Constants.ShadowHeight, Constants.ShadowHeight);
        this.AddChild(shadow);
        
        ScrollView.ScrollChanged += (_, args) => {
            LazyLoader.Scrolled(new Point(args.HorizontalOffset, args.VerticalOffset), ScrollView);
        };
        
        // Releasing capture restores the pressed cell's background and clears CurrentDraggedCell,
        // so a button-up after this no longer raises Tapped on any cell.
        ScrollView.ReleasedMouseCapture += () => {
            ListControllerCell<TModel>.CurrentDraggedCell?.ResetOriginalBackgroundColor();
            ListControllerCell<TModel>.CurrentDraggedCell = null;
        };
    }

    private void HandleLoaded(TModel model) {
        var cell = new TCell {
            Model = model
        };

        HandleCellCreated(cell);
    }

    /// <summary>
    /// An override that styles or subscribes to cells still has to add the cell to both the panel
    /// and VisualChildren, or tap forwarding and HighlightItem indexing break.
    /// </summary>
    protected virtual void HandleCellCreated(TCell cell) {
        cell.Tapped += ItemCellSelected;
        cell.HorizontalAlignment = HorizontalAlignment.Stretch;
        ScrollViewContent.Children.Add(cell);
        VisualChildren.Add(cell);
    }

    public override void Populate(IEnumerable<TModel> items) {
        RemoveCells();
        LazyLoader.ReplaceBy(items);
    }

    protected void ItemCellSelected(TModel model) {
        CellSelected.Execute(model);
    }

    /// <summary>
    /// Clearing the panel also removes the top view, so it is added back to keep it above the
    /// cells.
    /// </summary>
    public override void RemoveCells() {
        ScrollViewContent.Children.Clear();
        VisualChildren.Clear();
        
        if (TopView != null) {
            ScrollViewContent.Children.Add(TopView);
        }
    }

    private bool IsTopViewVisible { get; set; } = true;

    public override void SetTopViewVisibility(bool visible) {
        // Hidden rather than collapsed, so the top view keeps its space and the cells below do not
        // shift.
        if (TopView == null || visible == IsTopViewVisible) {
            return;
        }

        IsTopViewVisible = visible;
        TopView.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
    }

    public override void GoToTop() {
        if (ScrollView.Orientation == Orientation.Horizontal) {
            ScrollView.ScrollToHorizontalOffset(0);
        } else {
            ScrollView.ScrollToVerticalOffset(0);
        }
    }

    /// <summary>
    /// The index from the loader times CellHeight gives the cell's span, and it counts as visible
    /// only if the whole span fits: CellHeight 50, index 3 gives 150 to 200; at offset 120 and
    /// ActualHeight 300 that is 30 and 80 relative, so true.
    /// </summary>
    public bool IsItemVisible(TModel item) {
        var itemIndex = LazyLoader.LoadAllModelUntilItem(item);
        var top = itemIndex * CellHeight;
        var bottom = top + CellHeight;

        return top - ScrollView.VerticalOffset >= 0 && bottom - ScrollView.VerticalOffset <= ActualHeight;
    }

    /// <summary>
    /// Puts the item cellOffset rows below the top: index 10, offset 2, CellHeight 50 scrolls to
    /// 400, leaving two cells above it.
    /// </summary>
    public override void ScrollToItem(TModel item, int cellOffset) {
        var itemIndex = LazyLoader.LoadAllModelUntilItem(item);
        ScrollView.ScrollToVerticalOffset((itemIndex - cellOffset) * CellHeight);
    }

    /// <summary>
    /// Relies on VisualChildren holding one cell per loaded model in load order, so the loader's
    /// index addresses the item's cell.
    /// </summary>
    public override void HighlightItem(TModel item) {
        var itemIndex = LazyLoader.LoadAllModelUntilItem(item);
        VisualChildren[itemIndex].SetHighlightedColor();
    }
}

/// <summary>
/// Base cell tracking hover, press (darkened) and the background to restore. A press saves the
/// current color and darkens, a release raises Tapped and restores, and hover shows the highlight
/// color unless the cell is darkened.
/// </summary>
public abstract class ListControllerCell<TModel>: Grid
{
    protected ListControllerCell() {}
    
    public event Action<TModel>? Tapped;
    public event Action? SwitchingToDarkerColor;
    public event Action? SwitchingToNormalColor;

    /// <summary>
    /// Static, so shared by every cell with the same TModel; set between a press on a selectable
    /// cell and the next release or capture loss.
    /// </summary>
    public static ListControllerCell<TModel>? CurrentDraggedCell { get; set; }

    public virtual TModel? Model { get; set; }
    private Color PreviousBackgroundColor { get; set; }
    private Color DarkerColor { get; }
    protected bool IsHovered { get; set; }
    protected bool IsDarkened { get; set; }
    private bool Selectable { get; }

    protected ListControllerCell(Color darkerColor): this(darkerColor, true) {}

    protected ListControllerCell(Color darkerColor, bool selectable) {
        DarkerColor = darkerColor;
        Background = Brushes.Transparent;
        Selectable = selectable;
    }

    /// <summary>
    /// If the pointer left and re-entered while pressed, IsHovered is true again and the cell
    /// returns to the highlight color instead of the saved one. IsDarkened is cleared only after
    /// the event is raised.
    /// </summary>
    protected virtual void OnResetBackgroundColor() {
        if (IsDarkened && IsHovered) {
            SetHighlightedColor();
        } else {
            Background = new SolidColorBrush(PreviousBackgroundColor);
        }
        
        SwitchingToNormalColor.Execute();
        IsDarkened = false;
    }

    public void ResetOriginalBackgroundColor() {
        OnResetBackgroundColor();
    }

    private void SetPreviousBackgroundColor() {
        if (Background is SolidColorBrush brush) {
            PreviousBackgroundColor = brush.Color;
        }
    }

    /// <summary>
    /// When hovered, the background already is the highlight and the pre-hover color was saved on
    /// enter, so it is not overwritten. IsHovered is cleared so leaving while pressed does nothing
    /// and re-entering sets it again.
    /// </summary>
    protected virtual void OnSetDarkenedColor() {
        if (!IsHovered) {
            SetPreviousBackgroundColor();
        }

        Background = new SolidColorBrush(DarkerColor);
        SwitchingToDarkerColor.Execute();
        IsDarkened = true;
        IsHovered = false;
    }

    private void SetDarkenedColor() {
        OnSetDarkenedColor();
    }

    protected virtual void OnSetHighlightedColor() {
        Background = new SolidColorBrush(Color.FromRgb(217, 238, 249));
    }

    public void SetHighlightedColor() {
        OnSetHighlightedColor();
    }

    protected override void OnMouseEnter(MouseEventArgs e) {
        if (IsHovered) {
            return;
        }

        if (!IsDarkened) {
            SetPreviousBackgroundColor();
            SetHighlightedColor();
        }

        IsHovered = true;
    }

    protected override void OnMouseLeave(MouseEventArgs e) {
        if (!IsHovered) {
            return;
        }

        if (!IsDarkened) {
            ResetOriginalBackgroundColor();
        }

        IsHovered = false;
    }

    /// <summary>
    /// Double clicks return before the base handler, so they never start a press.
    /// </summary>
    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e) {
        if (e.ClickCount > 1) {
            return;
        }

        if (Selectable) {
            CurrentDraggedCell = this;
            SetDarkenedColor();
        }

        base.OnPreviewMouseLeftButtonDown(e);
    }

    /// <summary>
    /// Checks only that some cell is pressed, not which; the cell under the release raises Tapped
    /// with its own Model, then restores its background.
    /// </summary>
    protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e) {
        if (CurrentDraggedCell != null) {
            CurrentDraggedCell = null;
            Tapped.Execute(Model);
            ResetOriginalBackgroundColor();
        }

        base.OnPreviewMouseLeftButtonUp(e);
    }
}

public class SelectableListControllerCell<TModel>: ListControllerCell<TModel>
{
    private bool _selected;

    public event Action<bool>? SelectionChanged;
    public Color SelectedColor { get; }
    public static SelectableListControllerCell<TModel>? CurrentDraggedSelectedCell { get; protected set; }
    
    public virtual bool Selected {
        get => _selected;
        set {
            if (_selected == value) {
                return;
            }

            _selected = value;
            Background = _selected ? new SolidColorBrush(SelectedColor) : Brushes.Transparent;
            SelectionChanged.Execute(_selected);
        }
    }

    public SelectableListControllerCell(Color selectedColor): this(selectedColor, selectedColor) {}

    public SelectableListControllerCell(Color selectedColor, Color darkenedColor): base(darkenedColor) {
        SelectedColor = selectedColor;
    }

    /// <summary>
    /// Base runs first, yet this line still runs after the base returned early on a double click.
    /// </summary>
    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e) {
        base.OnPreviewMouseLeftButtonDown(e);
        CurrentDraggedSelectedCell = this;
    }

    /// <summary>
    /// The base release raises Tapped and restores the background first; setting Selected
    /// afterwards lets the selected color replace the restored one.
    /// </summary>
    protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e) {
        base.OnPreviewMouseLeftButtonUp(e);
        if (CurrentDraggedSelectedCell != this) {
            return;
        }

        CurrentDraggedSelectedCell = null;
        Selected = true;
    }
}
