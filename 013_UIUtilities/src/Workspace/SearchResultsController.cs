/*
 * Moves a keyboard-style focus through the search result cells and passes the focused cell's model
 * to the base list's selection handler. Each focus change goes through the FocusedIndex setter,
 * which unmarks the old cell, marks the new one and scrolls it into view. Populate resets focus to
 * the first cell after the base list is refilled.
 */
using System.Collections.Generic;
using System.Windows.Media;
using UIUtilities.TagComponents;

namespace UIUtilities.Workspace;

public class SearchResultsController : TextListControllerWithType<SearchResultCell>
{
    private int _focusedIndex;

    public SearchResultsController()
    {
        CellBackgroundColor = SearchResultCell.Constants.DefaultColor;
        CellLabelTextColor = Colors.Black;
    }

    private int FocusedIndex
    {
        get => _focusedIndex;
        set
        {
            // After the list is refilled, the old index may be past the end, so that cell is
            // unfocused only while the index is still valid.
            if (VisualChildren.Count > _focusedIndex && _focusedIndex >= 0)
            {
                (VisualChildren[_focusedIndex] as SearchResultCell)!.IsFocused = false;
            }
            _focusedIndex = value;
            if (VisualChildren.Count > _focusedIndex && _focusedIndex >= 0)
            {
                (VisualChildren[_focusedIndex] as SearchResultCell)!.IsFocused = true;
            }
            ScrollIfNecessary();
        }
    }

    private KeyCaptionModel? FocusedItem
    {
        get
        {
            if(VisualChildren.Count <= FocusedIndex || FocusedIndex < 0)
                return null;
            return VisualChildren[FocusedIndex].Model;
        }
    }

    public void FocusPrevious()
    {
        // Focus stops at the first cell, and FocusNext stops at the last.
        if(FocusedIndex <= 0)
            return;
        FocusedIndex--;
    }

    public void FocusNext()
    {
        if(FocusedIndex >= VisualChildren.Count - 1)
            return;
        FocusedIndex++;
    }

    public void SelectFocusedItem()
    {
        if (FocusedItem == null)
            return;
        ItemCellSelected(FocusedItem);
    }
    
    public new void Populate(IEnumerable<EscapedCriteria> escapedCriterias)
    {
        base.Populate(escapedCriterias);
        FocusedIndex = 0;
    }

    protected void ScrollIfNecessary()
    {
        if(IsItemVisible(FocusedItem))
            return;
        if (CellHeight <= 0)
            return;
        // With ActualHeight 300 and CellHeight 30, this gives 5, which is passed to ScrollToItem.
        var itemsPerHalfPage = (int)(ActualHeight / CellHeight / 2);
        ScrollToItem(FocusedItem,itemsPerHalfPage);
    }
}
