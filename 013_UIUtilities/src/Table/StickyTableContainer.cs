/*
 * Splits one table into a sticky part, the base TableContainer's own Table, and a scrollable part,
 * a second TableContainer hosted in a horizontal PerpendicularAxisScroller. Most overrides forward
 * the same call to both containers so that rows, headers and highlights stay aligned. Column- and
 * cell-level calls are routed by Column.IsSticky. The scroller takes a star-width column in the
 * sticky grid when the first non-sticky column is added, so the order of AddColumn calls decides
 * where it sits. RefreshHighlightsAndScrollCellIntoView highlights a cell across both halves and
 * scrolls it into view on both axes, then runs the caller's callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Peak.Tools;
using UIUtilities.Editors;

namespace UIUtilities.Table
{
    public class StickyTableContainer : TableContainer
    {
        private static class Constants
        {
            public const int ExtraVerticalScroll = 5;
        }
        public StickyTableContainer(bool userCanAddAndDeleteRows, Action handleAddRowTouchUp, Action<MouseButtonEventArgs, int> addRowTapped, Action<double, Action> addVerticalScrollOffset) : base(userCanAddAndDeleteRows, handleAddRowTouchUp, addRowTapped)
        {
            // Puts the sticky grid at z-order 3 among the children of its parent panel.
            Panel.SetZIndex(Table, 3);
            AddVerticalScrollOffset = addVerticalScrollOffset;
            // The inner container gets the same add-row and tap handlers, so both halves react to
            // rows alike.
            ScrollableTableContainer = new TableContainer(userCanAddAndDeleteRows, handleAddRowTouchUp, addRowTapped);
            TableScroll = new PerpendicularAxisScroller(Orientation.Horizontal, Table);
            TableScroll.Content = ScrollableTableContainer.Table;
            // The same 34 is passed to the shadow view below as one of its two sizes.
            ScrollableTableContainer.Table.Margin = new Thickness(0, 0, 34, 0);
            Shadows = new HorizontalShadowForScrollView(TableScroll, 20, 34, "BlackShadow", "WhiteShadow");
            // Starts with no border; adding the first sticky column gives it a bottom line of 1.
            TableBorder.BorderThickness = new Thickness(0, 0, 0, 0);
        }

        private Action<double, Action> AddVerticalScrollOffset { get; set; }
        public PerpendicularAxisScroller TableScroll { get; }
        private HorizontalShadowForScrollView Shadows { get; }
        private TableContainer ScrollableTableContainer { get; }
        /// <summary>
        /// The sticky width and count are the base container's own values, while the scrollable
        /// ones below read and write the inner container's values.
        /// </summary>
        public float StickyColumnsWidth
        {
            get => ColumnsWidth;
            set
            {
                ColumnsWidth = value;
            }
        }
        public int StickyColumnsCount
        {
            get => ColumnsCount;
            set
            {
                ColumnsCount = value;
            }
        }
        public float ScrollableColumnsWidth
        {
            get => ScrollableTableContainer.ColumnsWidth;
            set
            {
                ScrollableTableContainer.ColumnsWidth = value;
            }
        }
        public int ScrollableColumnsCount
        {
            get => ScrollableTableContainer.ColumnsCount;
            set
            {
                ScrollableTableContainer.ColumnsCount = value;
            }
        }
        public override bool BackgroundHighlightsEnabled
        {
            get => base.BackgroundHighlightsEnabled;
            set
            {
                ScrollableTableContainer.BackgroundHighlightsEnabled = value;
                base.BackgroundHighlightsEnabled = value;
            }
        }

        /// <summary>
        /// Both headers get the same transform, so they move together.
        /// </summary>
        public override void SetTransformToHeader(Transform transform)
        {
            ScrollableTableContainer.SetTransformToHeader(transform);
            base.SetTransformToHeader(transform);
        }

        public override void ResetLastCellAddedColumnIndex()
        {
            base.ResetLastCellAddedColumnIndex();
            ScrollableTableContainer.ResetLastCellAddedColumnIndex();
        }

        public override void HideInvalidityIndicators()
        {
            ScrollableTableContainer.HideInvalidityIndicators();
            base.HideInvalidityIndicators();
        }

        public override void Translate(string language = null, bool shouldValidateMissingTranslation = false)
        {
            ScrollableTableContainer.Translate(language, shouldValidateMissingTranslation);
            base.Translate(language, shouldValidateMissingTranslation);
        }

        /// <summary>
        /// Sticky columns go to the base grid. For the first non-sticky column a star-width column
        /// is added to the sticky grid, and the scroller and its shadows are placed in that new
        /// last column, row 0. The column itself then goes to the inner container.
        /// </summary>
        public void AddColumn<TEditor>(Column<TEditor> column, float width, string caption, Dictionary<string, string> translatedCaptions, bool isFirstNonStickyColumn)
            where TEditor : IEditor, new()
        {
            if (column.IsSticky)
            {
                AddColumn(column, width, caption, translatedCaptions);
                TableBorder.BorderThickness = new Thickness(0, 0, 0, 1);
                return;
            }
            if (isFirstNonStickyColumn == true)
            {
                Table.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(1, GridUnitType.Star),
                });
                Table.AddChild(TableScroll, 0, Table.ColumnDefinitions.Count - 1);
                Table.AddChild(Shadows, 0, Table.ColumnDefinitions.Count - 1);
            }
            ScrollableTableContainer.AddColumn<TEditor>(column, width, caption, translatedCaptions);
        }
        /// <summary>
        /// Hides the base four-argument AddColumn from outside callers, so they must use the
        /// overload above, which routes by IsSticky.
        /// </summary>
        private new void AddColumn<TEditor>(Column<TEditor> column, float width, string caption, Dictionary<string, string> translatedCaptions) where TEditor : IEditor, new()
        {
            base.AddColumn(column, width, caption, translatedCaptions);
        }

        /// <summary>
        /// Each cell goes to the grid that matches its column, which DeleteFormRow relies on when
        /// removing it.
        /// </summary>
        public override void AddCell(FormTableCell cell)
        {
            if (cell.Column.IsSticky)
            {
                base.AddCell(cell);
                return;
            }

            ScrollableTableContainer.AddCell(cell);
        }
        /// <summary>
        /// Each cell is removed from the grid it was routed to and then disposed. After that the
        /// row's two separators are removed from their grids.
        /// </summary>
        public void DeleteFormRow(List<FormTableCell> rowCells, RowBottomBorder rowBottomBorder, int indexInGrid)
        {
            foreach (var c in rowCells)
            {
                if (c.Column.IsSticky)
                {
                    Table.Children.Remove(c);
                }
                else
                {
                    ScrollableTableContainer.Table.Children.Remove(c);
                }
                c.Dispose();
            }
            if (Table.ColumnDefinitions.Count > 0)
            {
                Table.Children.Remove(rowBottomBorder.StickyBottomBorder);
            }
            ScrollableTableContainer.Table.Children.Remove(rowBottomBorder.ScrollableBottomBorder);
        }
        /// <summary>
        /// The sticky separator spans Count - 1 columns, which leaves out the last column that
        /// holds the scroller. For example, with 2 sticky columns plus the scroller column there
        /// are 3 definitions and a span of 2. The scrollable separator spans every column of the
        /// inner grid.
        /// </summary>
        public void AddRowBottomBorder(RowBottomBorder rowBottomBorder)
        {
            if (StickyColumnsCount > 0)
            {
                Grid.SetColumnSpan(rowBottomBorder.StickyBottomBorder, Table.ColumnDefinitions.Count - 1);
                Table.Children.Add(rowBottomBorder.StickyBottomBorder);
            }
            Grid.SetColumnSpan(rowBottomBorder.ScrollableBottomBorder, ScrollableTableContainer.Table.ColumnDefinitions.Count);
            ScrollableTableContainer.Table.Children.Add(rowBottomBorder.ScrollableBottomBorder);
        }

        /// <summary>
        /// The band is given the full scrollable width and spans every scrollable column in row
        /// indexInGrid.
        /// </summary>
        public void AddRowGroupCell(Border scrollableRowGroupCell, int indexInGrid)
        {
            scrollableRowGroupCell.Width = ScrollableColumnsWidth;
            ScrollableTableContainer.Table.AddChild(scrollableRowGroupCell, indexInGrid, 0, 1, ScrollableColumnsCount);
        }
        /// <summary>
        /// Removes only the first Border whose child TextBlock has exactly this text; if none
        /// matches, nothing changes.
        /// </summary>
        public void RemoveRowGroupCell(string caption)
        {
            Border cellToRemove = ScrollableTableContainer.Table.Children.OfType<Border>().FirstOrDefault(c => c.Child is TextBlock && ((TextBlock)c.Child).Text == caption);
            if (cellToRemove != null)
            {
                ScrollableTableContainer.Table.Children.Remove(cellToRemove);
            }
        }
        /// <summary>
        /// Row definitions are added to and removed from both grids with the same height and index,
        /// which keeps the row positions of the two halves in step.
        /// </summary>
        public override void AddRowDefinitionToTables(double height)
        {
            ScrollableTableContainer.AddRowDefinitionToTables(height);
            base.AddRowDefinitionToTables(height);
        }
        public override void RemoveRowDefinitionFromTables(int indexInGrid)
        {
            ScrollableTableContainer.RemoveRowDefinitionFromTables(indexInGrid);
            base.RemoveRowDefinitionFromTables(indexInGrid);
        }

        public override void RemoveUserCanAddAndDeleteRowsVisual()
        {
            ScrollableTableContainer.RemoveUserCanAddAndDeleteRowsVisual();
            base.RemoveUserCanAddAndDeleteRowsVisual();
        }
        public override void ExpandAddNewRowVisual(double height)
        {
            ScrollableTableContainer.ExpandAddNewRowVisual(height);
            base.ExpandAddNewRowVisual(height);
        }

        public override void CollapseAddNewRowVisual()
        {
            ScrollableTableContainer.CollapseAddNewRowVisual();
            base.CollapseAddNewRowVisual();
        }
        /// <summary>
        /// The inner container gets a null callback, so only the sticky collapse reports completion
        /// and the caller's callback comes from a single source.
        /// </summary>
        public override void CollapseRow(int indexInGrid, Action callback)
        {
            ScrollableTableContainer.CollapseRow(indexInGrid, null);
            base.CollapseRow(indexInGrid, callback);
        }
        /// <summary>
        /// indexInGrid refers to a column of whichever grid isSticky selects.
        /// </summary>
        public override void CollapseColumn(bool isSticky, int indexInGrid, bool animated = true, Action callback = null)
        {
            if (isSticky)
            {
                base.CollapseColumn(isSticky, indexInGrid, animated, callback);
                return;
            }
            ScrollableTableContainer.CollapseColumn(isSticky, indexInGrid, animated, callback);
        }
        public override void ExpandColumn(bool isSticky, int indexInGrid, float originalWidth, bool animated = true, Action callback = null)
        {
            if (isSticky)
            {
                base.ExpandColumn(isSticky, indexInGrid, originalWidth, animated, callback);
                return;
            }
            ScrollableTableContainer.ExpandColumn(isSticky, indexInGrid, originalWidth, animated, callback);
        }
        public override void RefreshGridContent()
        {
            ScrollableTableContainer.RefreshGridContent();
            base.RefreshGridContent();
        }
        /// <summary>
        /// If the cell is not in a visual tree, the method returns and the callback is never run.
        /// </summary>
        public void RefreshHighlightsAndScrollCellIntoView(FormTableCell cell, Action callback)
        {
            if (cell.Parent == null)
            {
                return;
            }
            int rowIndex = Grid.GetRow(cell);
            int colIndex = Grid.GetColumn(cell);
            // Clears the column and header highlight backgrounds of both halves before new
            // highlights are set.
            VerticalHighlightBackground.Visibility = Visibility.Hidden;
            HeaderHighlightBackground.Visibility = Visibility.Hidden;
            ScrollableTableContainer.VerticalHighlightBackground.Visibility = Visibility.Hidden;
            ScrollableTableContainer.HeaderHighlightBackground.Visibility = Visibility.Hidden;
            // A row spans both grids, so its highlight is set in each.
            ScrollableTableContainer.SetHighlightedRow(rowIndex);
            SetHighlightedRow(rowIndex);
            if (!cell.Column.IsSticky)
            {
                ScrollableTableContainer.SetHighlightedColumn(colIndex);
            }
            UIThreadHandler.ForceRefresh();
            // The caller's callback runs only on the second call to combinedCallback. The vertical
            // step makes one call (directly, or through the host's scroll action) and the
            // horizontal step makes the other.
            int callbackCalls = 0;
            Action combinedCallback = () =>
            {
                if (++callbackCalls == 2)
                {
                    callback?.Execute();
                }
            };
            var cellPoint = cell.PointToMainWindow();

            // Adds up four system frame metrics; the sum is subtracted twice below, once for each
            // side.
            double FixedSideBorderY = SystemParameters.ResizeFrameHorizontalBorderHeight + SystemParameters.ResizeFrameVerticalBorderWidth
                + SystemParameters.FixedFrameHorizontalBorderHeight + SystemParameters.FixedFrameVerticalBorderWidth;

            var viewHeight = Application.Current.MainWindow.ActualHeight - SystemParameters.CaptionHeight - (FixedSideBorderY * 2);

            // Example: with a viewHeight of 900 and a cell at Y 800, activeCellY is 868 and
            // heightToScroll is 32. That is under 73, so the host is asked to scroll by 73 - 32 =
            // 41.
            var activeCellY = cellPoint.Y + 68;
            var heightToScroll = Math.Round(viewHeight - activeCellY);
            var heightToScrollFromHeader = 73 - heightToScroll;

            if (heightToScroll < 73)
            {
                AddVerticalScrollOffset?.Execute(heightToScrollFromHeader, combinedCallback);
            }
            else
            {
                combinedCallback.Execute();
            }
            // Sticky cells never need horizontal scrolling, so the second callback call is made at
            // once.
            if (cell.Column.IsSticky)
            {
                SetHighlightedColumn(colIndex);
                combinedCallback.Execute();
            }
            else
            {
                ScrollableTableContainer.SetHighlightedColumn(colIndex);

                // Turns the cell's window X into a position measured from the scroller's left
                // edge.
                double originX = TableScroll.PointToMainWindow().X;
                double activeCellX = cellPoint.X - originX;

                var activeCellRightEdge = activeCellX + cell.ActualWidth + 84;

                double? cellXOffset = null;
                //Cell is partially or fully outside the left edge
                if (activeCellX < 50)
                {
                    cellXOffset = activeCellX - 50;
                }
                //Cell is partially or fully outside the right edge
                else if (activeCellRightEdge > TableScroll.ActualWidth)
                {
                    cellXOffset = activeCellRightEdge - TableScroll.ActualWidth;
                }
                if (cellXOffset != null)
                {
                    // The duration argument grows with distance (34 gives 0.034), and the target
                    // is the current horizontal offset plus the signed delta.
                    TableScroll.AnimateHorizontalOffset(duration: Math.Abs(cellXOffset.Value / 1000), TableScroll.HorizontalOffset + cellXOffset.Value, combinedCallback);
                }
                else
                {
                    combinedCallback.Execute();
                }
            }
        }
    }
}
