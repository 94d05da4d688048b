/*
 * Lays out an editable table as a WPF grid: column 0 holds a grid of delete buttons and a fade
 * shadow, and column 1 hosts a StickyTableContainer that draws the header, the sticky columns and
 * the scrollable columns. All columns must be added before any row. AddRow reserves a grid row and
 * registers it with an EqualLengthLazyLoader, whose Loaded event later builds the FormRow.
 * Deleting a row flows back through OnFormRowDeleted, which renumbers the later rows and shrinks
 * the loader. Scroll events from the staging area feed the lazy loader and pin the header and the
 * row group captions with translate transforms.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Media;
using Peak.Tools;
using UIUtilities.Editors;
using UIUtilities.ModelLinkers;
using UIUtilities.Optimization;

namespace UIUtilities.Table
{
    public class FormTable : Grid, IDisposable
    {
        public static class Constants
        {
            public const int LeftShadowWidth = 20;
            public const int WhiteShadowAtRight = 34;
            public const int HeaderFontSize = 17;
            public const int LeftOffsetOfFocusedCell = 50;
            public const int RightOffsetOfFocusedCell = 84;
            public const double RowBorderSize = 0.5;
            public const double AddRowAnimationTime = 0.25;
            public const double TableScrollAnimationSpeed = 1000;
            public const double TableExpandAnimationSpeed = 250;

            /// <summary>
            /// Zero length, so every sticky transform built by TransformRowPosition jumps straight
            /// to its target.
            /// </summary>
            public static readonly Duration StickyAnimationDuration = new Duration(new TimeSpan(0, 0, 0, 0, 0));

            public const int HeaderHeight = 70;
            public static readonly Color BorderColor = Color.FromArgb(20, 0, 0, 0);
            public static readonly Color Highlight = Color.FromRgb(249, 249, 249);
            public static readonly Color HighlightHeader = Color.FromRgb(102, 102, 102);
            public static readonly Color HeaderBackgroudColor = Color.FromRgb(146, 146, 146);
        }

        /// <summary>
        /// Arguments are row index, reason, fromTableFiller and hadChanges, in the order
        /// OnFormRowDeleted and ClearRows pass them.
        /// </summary>
        public event Action<int, string, bool, bool> RowDeleted;
        /// <summary>
        /// Forwarded unchanged from each FormRow's own confirmation event.
        /// </summary>
        public event Action<Action<string>, Action> AskForDeleteRowConfirmation;
        public event Action<string> RowGroupDeleted;
        public event Action AddingNewRow;
        public event Action<FormRow, bool> ApplyTranslation;

        /// <summary>
        /// Built with (1, 68f); its Loaded event hands over the grid row index reserved by AddRow.
        /// </summary>
        private EqualLengthLazyLoader<int> LazyLoader { get; }
        private StickyTableContainer TableContentContainer { get; }
        private Rectangle LeftDeleteButtonShadow { get; }
        private Grid DeleteButtonContainer { get; }

        private bool UserCanAddAndDeleteRows { get; set; }
        private bool IsHighlighted { get; set; }
        /// <summary>
        /// Guards ClearRows against running again while its own row deletions raise events.
        /// </summary>
        private bool ClearingRows { get; set; }
        /// <summary>
        /// Set by a touch-up on the add-row line and consumed by the first tapped cell that
        /// finishes loading afterwards.
        /// </summary>
        private bool AddNewRowWasTouchedUp { get; set; }
        public string TableId { get; }
        public ModelLinkerContainer ModelLinkerContainer { get; private set; }
        public List<IColumn> Columns { get; } = new List<IColumn>();
        public List<FormRow> FormRows { get; } = new List<FormRow>();
        public List<RowGroupCell> RowGroupCells { get; } = new List<RowGroupCell>();
        /// <summary>
        /// Sticky columns always form a leading run, so this count converts a Columns index into an
        /// index within the scrollable part.
        /// </summary>
        private int StickyColumnsCount { get; set; }
        /// <summary>
        /// Last clamped offset applied to the header; the transforms animate from it.
        /// </summary>
        private double StickyHeaderOffset { get; set; }
        private bool ShouldValidateMissingTranslation { get; set; }

        /// <summary>
        /// Rows added after a group grow this group's MaxTableScrollOffset, which drives sticky
        /// caption placement.
        /// </summary>
        public RowGroupCell LastAddedRowGroupCell { get; private set; }


        /// <summary>
        /// addVerticalScrollOffset is only passed on to the StickyTableContainer.
        /// </summary>
        public FormTable(string id, bool userCanAddAndDeleteRows, ModelLinkerContainer modelLinkerContainer, Action<double, Action> addVerticalScrollOffset)
        {
            TableId = id;
            ModelLinkerContainer = modelLinkerContainer;
            UserCanAddAndDeleteRows = userCanAddAndDeleteRows;
            Focusable = false;
            // The 34-pixel column 0 holds the delete buttons and column 1 takes the rest.
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(34, GridUnitType.Pixel) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            DeleteButtonContainer = new Grid
            {
                RowDefinitions = {new RowDefinition { Height = new GridLength(68, GridUnitType.Pixel) }},
                Cursor = Cursors.Hand
            };
            // A second 68-pixel row is added for the add-new-row line only when users may add
            // rows; the outer grid does the same below, so both grids start with the same rows.
            if (UserCanAddAndDeleteRows)
            {
                DeleteButtonContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(68, GridUnitType.Pixel) });
            }

            this.AddChild(DeleteButtonContainer, column: 0);

            TableContentContainer = new StickyTableContainer(UserCanAddAndDeleteRows, HandleAddRowTouchUp, HandleAddRowTapped, addVerticalScrollOffset);
            this.AddChild(TableContentContainer.Table, column: 1);

            RowDefinitions.Add(new RowDefinition { Height = new GridLength(68, GridUnitType.Pixel) });
            if (UserCanAddAndDeleteRows)
            {
                RowDefinitions.Add(new RowDefinition { Height = new GridLength(68, GridUnitType.Pixel) });
            }

            // Fade image placed over the delete column in the header row and moved with the header
            // on scroll.
            var imageDrawing = new ImageBrush { ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("Images/Fade_Vertical.png".ToResourceUri())) };

            LeftDeleteButtonShadow = new Rectangle
            {
                Height = 70,
                Fill = imageDrawing,
                IsHitTestVisible = false,
            };
            this.AddChild(LeftDeleteButtonShadow, 0, 0);

            LazyLoader = new EqualLengthLazyLoader<int>(1, 68f);
            LazyLoader.Loaded += HandleLoaded;
            // The first column added may be sticky; AddColumn clears this flag once a non-sticky
            // column appears.
            CanNextColumnBeSticky = true;
        }

        /// <summary>
        /// Clears the container's indicators, each row group's current highlight, and for every
        /// cell whose editor is an EditorBase both its invalidity indicator and its current
        /// highlight.
        /// </summary>
        public void HideInvalidityIndicators()
        {
            TableContentContainer.HideInvalidityIndicators();
            RowGroupCells.ForEach(rowGroup =>
            {
                if (rowGroup.HighlightManager.Current != null)
                    rowGroup.HighlightManager.Remove(rowGroup.HighlightManager.Current.HighlightType);
            });

            FormRows.SelectMany(row => row.RowCells.Where(cell => cell.Editor is EditorBase)).ForEach(cell =>
            {
                ((EditorBase)cell.Editor).HideInvalidityIndicator();
                if (cell.HighlightManager.Current != null)
                    cell.HighlightManager.Remove(cell.HighlightManager.Current.HighlightType);
            });
        }

        /// <summary>
        /// Order: the flag is stored for rows loaded later, then the container and the row groups
        /// are translated, then each row's editors are checked and ApplyTranslation is raised once
        /// per row.
        /// </summary>
        public void Translate(string language = null, bool shouldValidateMissingTranslation = false)
        {
            ShouldValidateMissingTranslation = shouldValidateMissingTranslation;
            TableContentContainer.Translate(language, shouldValidateMissingTranslation);
            RowGroupCells.ForEach(rg => rg.Translate(language, shouldValidateMissingTranslation));
            
            if (FormRows == null)
                return;
            
            foreach (var d in FormRows)
            {
                foreach (var p in d.RowCells)
                {
                    // Nothing follows the switch inside the inner loop, so continue and break
                    // behave the same here.
                    switch (p.Editor)
                    {
                        case ComboEditor e:
                            e.ValidateIfMissingTranslations(language, shouldValidateMissingTranslation);
                            continue;
                        case ListComboEditor l:
                            l.ValidateIfMissingTranslations(language, shouldValidateMissingTranslation);
                            continue;
                        case StateEditor s:
                            // A StateEditor validates only when both the table flag and its own
                            // ShouldValidateMissingTranslation are true.
                            s.ValidateIfMissingTranslations(language, shouldValidateMissingTranslation && s.ShouldValidateMissingTranslation);
                            break;
                    }
                }

                ApplyTranslation?.Execute(d, shouldValidateMissingTranslation);
            }
        }

        private bool CanNextColumnBeSticky { get; set; }
        public IEditorBuilder<TEditor> AddColumn<TEditor>(string colId, float width, string caption, Dictionary<string, string> translatedCaptions, bool isSticky, bool isHidden) where TEditor : IEditor, new()
        {
            // Throws once any row has loaded, because every FormRow is built from the Columns list
            // as it stands at that moment.
            if (FormRows.Count > 0) throw new InvalidOperationException("Can't add column when a row is added");

            var editorColumn = new Column<TEditor>
            {
                Id = colId,
                OriginalWidth = width,
                IsHidden = isHidden,
                IsSticky = CanNextColumnBeSticky && isSticky
            };
            // True only for the first non-sticky column. For the sequence sticky, sticky,
            // non-sticky, sticky, the flags are true, true, false (changed), false (unchanged,
            // since the flag was already off).
            var hasChangedStickyness = CanNextColumnBeSticky != editorColumn.IsSticky;
            CanNextColumnBeSticky = editorColumn.IsSticky;

            if (editorColumn.IsSticky) StickyColumnsCount++;

            Columns.Add(editorColumn);
            TableContentContainer.AddColumn(editorColumn, width, caption, translatedCaptions, hasChangedStickyness);

            // Hidden columns are created and then collapsed at once, which also runs the
            // visibility check.
            if (isHidden)
            {
                CollapseColumn(colId);
            }

            SetTableVisiblity();
            return editorColumn;
        }

        private void SetTableVisiblity()
        {
            // Collapses the whole table when there are fewer than two columns or fewer than two
            // visible ones. For example, three columns with two hidden gives Collapsed.
            var hideTable = Columns.Count < 2 || Columns.Count(c => !c.IsHidden) < 2;
            Visibility = hideTable ? Visibility.Collapsed : Visibility.Visible;
        }

        public void CollapseColumn(string columnId, bool animated = false)
        {
            // Single throws if no column, or more than one column, has this id.
            var pair = Columns.Select((column, index) => new { Column = column, Index = index }).Single(p => p.Column.Id == columnId);
            pair.Column.IsHidden = true;
            // Sticky columns keep their Columns index. Other columns are shifted back by
            // StickyColumnsCount: with 2 sticky columns, Columns index 3 becomes 1 in the
            // scrollable part.
            int colIndex = pair.Index - (pair.Column.IsSticky ? 0 : StickyColumnsCount);
            // SetTableVisiblity is handed to the container as a callback rather than called here.
            TableContentContainer.CollapseColumn(pair.Column.IsSticky, colIndex, animated, SetTableVisiblity);
        }

        public void ExpandColumn(string columnId, bool animated = false)
        {
            var pair = Columns.Select((column, index) => new { Column = column, Index = index }).Single(p => p.Column.Id == columnId);
            pair.Column.IsHidden = false;
            int colIndex = pair.Index - (pair.Column.IsSticky ? 0 : StickyColumnsCount);
            // Same index mapping as CollapseColumn; the column is restored to the OriginalWidth
            // given to AddColumn.
            TableContentContainer.ExpandColumn(pair.Column.IsSticky, colIndex, pair.Column.OriginalWidth, animated, SetTableVisiblity);
        }

        /// <summary>
        /// Raised by the lazy loader. The new row gets FormRows.Count as its index, so rows are
        /// numbered in load order.
        /// </summary>
        private void HandleLoaded(int indexInGrid)
        {
            var row = new FormRow(this, Columns, TableContentContainer, DeleteButtonContainer, FormRows.Count, indexInGrid, OnCellFocusing);
            // For every ListComboEditor in the new row, the row-dependent model linkers are
            // triggered as if editing had just ended.
            row.Editors.Where(e => e is ListComboEditor).ForEach(e => ModelLinkerContainer.GetModelLinker(row.Index, e.Id).OnEditingEnded(shouldOnlyTriggerRowDependentLinkers: true));
            row.Deleted += OnFormRowDeleted;
            row.AskForDeleteRowConfirmation += (reasonModalCallback, displaySimpleYesNoModal) => AskForDeleteRowConfirmation?.Invoke(reasonModalCallback, displaySimpleYesNoModal);
            FormRows.Add(row);
            // Uses the stored flag from the last Translate call, so late-loaded rows match the
            // rows already translated.
            ApplyTranslation?.Invoke(row, ShouldValidateMissingTranslation);
            TableContentContainer.RefreshGridContent();
        }

        public void AddRow()
        {
            AddRow(false);
        }
        public void AddRow(bool forceLoad)
        {
            // With add/delete enabled, the new row takes index Count - 1, which keeps the final
            // row definition last; otherwise it takes Count.
            int indexInGrid = UserCanAddAndDeleteRows ? TableContentContainer.Table.RowDefinitions.Count - 1 : TableContentContainer.Table.RowDefinitions.Count;
            // The row definition is reserved in all grids before the loader is told; the FormRow
            // itself is built only when the loader raises Loaded.
            AddRowDefinitionToTables(68);
            LazyLoader.AddModel(indexInGrid, forceLoad);
        }

        private void HandleAddRowTouchUp()
        {
            AddNewRowWasTouchedUp = true;
        }

        /// <summary>
        /// Subscribes the one-shot HandleAddedRowLoaded before AddRow(true), so the forced load of
        /// the new row triggers it.
        /// </summary>
        private void HandleAddRowTapped(System.Windows.Input.MouseButtonEventArgs e, int columnIndex)
        {
            if (!UserCanAddAndDeleteRows) return;

            LazyLoader.Loaded += HandleAddedRowLoaded;
            AddingNewRow?.Invoke();
            AddRow(true);

            // Relies on AddRow(true) having already appended the new FormRow through HandleLoaded.
            var row = FormRows[FormRows.Count - 1];
            var lockedColumnCount = 0;
            // A tap inside the scrolling part reports a column index relative to that part, so the
            // sticky count is added to reach the RowCells index.
            if (TableContentContainer.TableScroll.Contains(e)) lockedColumnCount = TableContentContainer.StickyColumnsCount;
            
            var cellTapped = row.RowCells[columnIndex + lockedColumnCount];

            // An already-loaded cell gets the tap at once, except a StateEditor, which gets
            // nothing.
            if (cellTapped.IsLoaded)
            {
                if (cellTapped.Editor is StateEditor) return;
                cellTapped.Editor.OnTapped(e);
            }
            else
            {
                // Otherwise the tap is replayed when the cell loads, preceded by a touch-up if one
                // was recorded, and the flag is then cleared.
                cellTapped.Loaded += (sender, args) =>
                {
                    if (AddNewRowWasTouchedUp) cellTapped.Editor.OnTouchUp();
                    cellTapped.Editor.OnTapped(e);
                    AddNewRowWasTouchedUp = false;
                };
            }
        }

        /// <summary>
        /// Unsubscribes itself so it runs once per tap. It collapses the add-new-row visual, forces
        /// a UI refresh, then expands it again to 68 pixels.
        /// </summary>
        private void HandleAddedRowLoaded(int rowIndex)
        {
            LazyLoader.Loaded -= HandleAddedRowLoaded;

            TableContentContainer.CollapseAddNewRowVisual();
            UIThreadHandler.ForceRefresh();
            TableContentContainer.ExpandAddNewRowVisual(68);
        }

        public void AddRowGroup(string caption, Dictionary<string, string> translatedCaptions, int depth)
        {
            // Adding a group permanently turns off adding and deleting rows and removes the
            // add-new-row line.
            SwitchToStaticTable();

            // The new group's scroll range starts where the previous group's range ended, or at 68
            // for the first group.
            var prevMaxScrollOffset = LastAddedRowGroupCell?.MaxTableScrollOffset ?? 68;

            // A caption cell over the sticky columns is created only when sticky columns exist.
            var addLeftCell = TableContentContainer.StickyColumnsCount != 0;
            var rowGroupCells = new RowGroupCell(caption, translatedCaptions, prevMaxScrollOffset, isSticky: addLeftCell);
            LastAddedRowGroupCell = rowGroupCells;

            var indexInGrid = RowDefinitions.Count;
            // LastAddedRowGroupCell already points at the new group, so this call adds the 35
            // pixels to the new group's own MaxTableScrollOffset.
            AddRowDefinitionToTables(35);

            TableContentContainer.AddRowGroupCell(rowGroupCells.ScrollableRowGroupCell, indexInGrid);
            if (addLeftCell)
            {
                rowGroupCells.StickyRowGroupCell.Width = TableContentContainer.StickyColumnsWidth;
                this.AddChild(rowGroupCells.StickyRowGroupCell, indexInGrid, 1, 1, TableContentContainer.StickyColumnsCount, int.MaxValue);
            }
            rowGroupCells.RefreshCaptionPopup();

            RowGroupCells.Add(rowGroupCells);
        }

        /// <summary>
        /// Adds the same height to the container's tables, the delete-button grid and this grid so
        /// their rows line up, and extends the current group's scroll range.
        /// </summary>
        private void AddRowDefinitionToTables(double height)
        {
            TableContentContainer.AddRowDefinitionToTables(height);
            DeleteButtonContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(height, GridUnitType.Pixel) });
            if (LastAddedRowGroupCell != null)
            {
                LastAddedRowGroupCell.MaxTableScrollOffset += height;
            }
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(height, GridUnitType.Pixel) });
        }

        /// <summary>
        /// Removes the same index from all three grids; unlike adding, it leaves group scroll
        /// ranges unchanged.
        /// </summary>
        private void RemoveRowDefinitionFromTables(int index)
        {
            TableContentContainer.RemoveRowDefinitionFromTables(index);
            DeleteButtonContainer.RowDefinitions.RemoveAt(index);
            RowDefinitions.RemoveAt(index);
        }

        /// <summary>
        /// One-way: nothing shown here sets UserCanAddAndDeleteRows back to true.
        /// </summary>
        public void SwitchToStaticTable()
        {
            if (UserCanAddAndDeleteRows)
            {
                UserCanAddAndDeleteRows = false;
                RemoveUserCanAddAndDeleteRowsVisual();
            }
        }

        private void RemoveUserCanAddAndDeleteRowsVisual()
        {
            TableContentContainer.RemoveUserCanAddAndDeleteRowsVisual();
            // The add-new-row line is the last row definition, so the last one is removed.
            RemoveRowDefinitionFromTables(RowDefinitions.Count - 1);
        }

        /// <summary>
        /// A loaded row deletes itself and reports back through OnFormRowDeleted. An index not yet
        /// loaded only drops the last row definition and the last loader model, then raises
        /// RowDeleted directly.
        /// </summary>
        public void DeleteRow(int index)
        {
            if (index < FormRows.Count)
            {
                FormRows[index].DeleteRow(false);
                return;
            }
            RemoveRowDefinitionFromTables(RowDefinitions.Count - 1);
            LazyLoader.RemoveLastModel(false);

            RowDeleted?.Invoke(index, string.Empty, false, false);
        }

        /// <summary>
        /// Every later row's index is decreased by one. Deleting index 2 of 5 rows turns rows 3 and
        /// 4 into 2 and 3.
        /// </summary>
        private void OnFormRowDeleted(FormRow formRow, string reason, bool fromTableFiller, bool hadChanges)
        {
            for (var i = formRow.Index + 1; i < FormRows.Count; i++)
            {
                FormRows[i].DecreaseIndex();
            }

            FormRows.Remove(formRow);
            // Loader models have equal length, so removing the last one keeps the model count
            // equal to the row count.
            LazyLoader.RemoveLastModel(true);
            if (LastAddedRowGroupCell != null)
            {
                // Matches the 68-pixel row height added by AddRow.
                LastAddedRowGroupCell.MaxTableScrollOffset -= 68;
            }
            TableContentContainer.RefreshGridContent();

            // Deleting a row leaves highlight mode; the next cell focus turns it back on.
            IsHighlighted = false;
            TableContentContainer.BackgroundHighlightsEnabled = false;
            // formRow.Index is read after the later rows are renumbered; the deleted row keeps its
            // own index.
            RowDeleted?.Invoke(formRow.Index, reason, fromTableFiller, hadChanges);
        }

        /// <summary>
        /// When animated, the row is collapsed first and the cells and grid row are removed when
        /// the collapse completes; callback runs after the removal either way.
        /// </summary>
        public void DeleteFormRow(List<FormTableCell> rowCells, RowBottomBorder rowBottomBorder, int indexInGrid, bool animated, Action callback)
        {
            Action action = () =>
            {
                TableContentContainer.DeleteFormRow(rowCells, rowBottomBorder, indexInGrid);
                RemoveRowDefinitionFromTables(indexInGrid);
                callback?.Invoke();
            };

            if (animated)
            {
                TableContentContainer.CollapseRow(indexInGrid, action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// The guard skips re-entrant calls, but the UI refresh at the end still runs.
        /// </summary>
        public void ClearRows(bool hadChanges, string reason = null)
        {
            if (!ClearingRows)
            {
                ClearingRows = true;
                // Models the loader holds that never became rows. For example, 10 models with 4
                // loaded rows gives 6 pending deletions.
                var modelsPendingToDelete = LazyLoader.ModelsCount - FormRows.Count;
                // Each DeleteRow removes the row from FormRows through OnFormRowDeleted, so
                // FirstOrDefault moves on until the list is empty.
                for (var row = FormRows.FirstOrDefault(); row != null; row = FormRows.FirstOrDefault())
                {
                    row.DeleteRow(animated: false, hadChanges: hadChanges, reason: reason, fromTableFiller: true);
                }

                var indexInGrid = RowDefinitions.Count - 1;

                // Unloaded models have no FormRow, so their RowDeleted is raised here with index 0
                // and their grid rows are taken from the end.
                for (var i = 0; i < modelsPendingToDelete; i++)
                {
                    RowDeleted?.Invoke(0, null, true, hadChanges);
                    RemoveRowDefinitionFromTables(indexInGrid);
                    indexInGrid = RowDefinitions.Count - 1;
                }
                LazyLoader.Clear();

                // Each group loses its caption cells and one row definition from the end, and
                // RowGroupDeleted is raised with its caption.
                foreach (var rowGroupCells in RowGroupCells)
                {
                    DeleteRowGroup(rowGroupCells.Text);
                    RowGroupDeleted?.Invoke(rowGroupCells.Text);
                    RemoveRowDefinitionFromTables(RowDefinitions.Count - 1);
                }
                RowGroupCells.Clear();

                LastAddedRowGroupCell = null;
                ClearingRows = false;
            }

            UIThreadHandler.ForceRefresh();
        }

        /// <summary>
        /// Also removes from this grid the first Border whose TextBlock child shows the caption, so
        /// with duplicate captions only the first match is removed.
        /// </summary>
        private void DeleteRowGroup(string caption)
        {
            TableContentContainer.RemoveRowGroupCell(caption);
            var border = Children.OfType<Border>().FirstOrDefault(c => c.Child is TextBlock t && t.Text == caption);
            if (border != null)
            {
                Children.Remove(border);
            }
        }

        /// <summary>
        /// The first focus turns on background highlights. When rows can be deleted, only the
        /// focused row shows its delete button. After the cell is scrolled into view, the UI is
        /// refreshed before the caller's callback runs, and each row is told whether it holds the
        /// focus.
        /// </summary>
        public void OnCellFocusing(FormRow row, FormTableCell cell, Action callback)
        {
            if (!IsHighlighted)
            {
                IsHighlighted = true;
                TableContentContainer.BackgroundHighlightsEnabled = true;
            }
            if (UserCanAddAndDeleteRows)
            {
                foreach (var r in FormRows)
                {
                    r.DeleteButtonVisible = false;
                }
                row.DeleteButtonVisible = true;
            }

            TableContentContainer.RefreshHighlightsAndScrollCellIntoView(cell, () =>
            {
                UIThreadHandler.ForceRefresh();
                callback?.Invoke();
            });

            foreach (var r in FormRows)
            {
                r.UpdateFocus(ReferenceEquals(r, row));
            }
        }

        public void HandleStagingAreaScrolled(object scrollView, ScrollChangedEventArgs e)
        {
            if (!IsVisible) return;
            
            // Negated, the offset is how far the table's top sits above the scroll viewer. With
            // the table 200 pixels above, Y is -200 and the offset is 200.
            var scrollViewPositionRelativeToMe = this.GetRelativePositionFrom((Visual)scrollView);
            var scrollViewOffset = scrollViewPositionRelativeToMe.Y * -1;
            
            // The lazy loader gets the unclamped offset together with the horizontal offset.
            LazyLoader.Scrolled(new Point(e.HorizontalOffset, scrollViewOffset), (ScrollViewer)scrollView);

            // Clamps to between 0 and ActualHeight - 136, less 35 more when a group exists. With
            // ActualHeight 1000 and a group, the maximum is 829.
            if (scrollViewOffset < 0)
            {
                scrollViewOffset = 0;
            }
            else if (scrollViewOffset > ActualHeight - 136 - (LastAddedRowGroupCell == null ? 0 : 35))
            {
                scrollViewOffset = ActualHeight - 136 - (LastAddedRowGroupCell == null ? 0 : 35);
            }

            if (StickyHeaderOffset != scrollViewOffset)
            {
                // The header and the delete-column shadow move together to the same offset.
                var t = TransformRowPosition(StickyHeaderOffset, scrollViewOffset);
                TableContentContainer.SetTransformToHeader(t);
                LeftDeleteButtonShadow.RenderTransform = t;

                StickyHeaderOffset = scrollViewOffset;

                foreach (var rowGroupCell in RowGroupCells)
                {
                    // The offset measured in table coordinates, just below the 68-pixel header.
                    var offsetChange = scrollViewOffset + 68;
                    // Inside a group's range, its caption is pushed down to stay under the header.
                    // With Min 204, Max 476 and an offset of 300, offsetChange is 368 and the
                    // caption moves to 164.
                    if (rowGroupCell.MinTableScrollOffset <= offsetChange && rowGroupCell.MaxTableScrollOffset >= offsetChange)
                    {
                        if (rowGroupCell.StickyRowGroupCell != null)
                        {
                            rowGroupCell.StickyRowGroupCell.RenderTransform = TransformRowPosition(rowGroupCell.CurrentOffsetY, offsetChange - rowGroupCell.MinTableScrollOffset);
                        }
                        rowGroupCell.ScrollableRowGroupCell.RenderTransform = TransformRowPosition(rowGroupCell.CurrentOffsetY, offsetChange - rowGroupCell.MinTableScrollOffset);

                        rowGroupCell.CurrentOffsetY = offsetChange - rowGroupCell.MinTableScrollOffset;
                    }
                    else if (rowGroupCell.CurrentOffsetY != 0)
                    {
                        if (rowGroupCell.StickyRowGroupCell != null)
                        {
                            rowGroupCell.StickyRowGroupCell.RenderTransform = TransformRowPosition(rowGroupCell.CurrentOffsetY, 0);
                        }
                        rowGroupCell.ScrollableRowGroupCell.RenderTransform = TransformRowPosition(rowGroupCell.CurrentOffsetY, 0);

                        rowGroupCell.CurrentOffsetY = 0;
                    }

                    // Groups whose range is not yet scrolled past stay visible and on top; once
                    // passed, the sticky caption is hidden and the scrollable one drops to z-index
                    // 0.
                    if (rowGroupCell.MaxTableScrollOffset >= offsetChange)
                    {
                        if (rowGroupCell.StickyRowGroupCell != null &&
                            rowGroupCell.StickyRowGroupCell.Visibility != Visibility.Visible)
                        {
                            rowGroupCell.StickyRowGroupCell.Visibility = Visibility.Visible;
                        }
                        Panel.SetZIndex(rowGroupCell.ScrollableRowGroupCell, int.MaxValue);
                    }
                    else
                    {
                        if (rowGroupCell.StickyRowGroupCell != null &&
                            rowGroupCell.StickyRowGroupCell.Visibility != Visibility.Hidden)
                        {
                            rowGroupCell.StickyRowGroupCell.Visibility = Visibility.Hidden;
                        }
                        Panel.SetZIndex(rowGroupCell.ScrollableRowGroupCell, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Starts at the current offset and animates to the target; with the zero duration in
        /// Constants, it lands there at once.
        /// </summary>
        private static TranslateTransform TransformRowPosition(double currentYOffset, double toYOffset)
        {
            var t = new TranslateTransform(0, currentYOffset);
            var da = new DoubleAnimation(toYOffset, Constants.StickyAnimationDuration);
            t.BeginAnimation(TranslateTransform.YProperty, da);
            return t;
        }

        /// <summary>
        /// These three staging-area handlers only forward to the container's TableScroll.
        /// </summary>
        public void HandleStagingAreaReleaseMouseCapture()
        {
            TableContentContainer.TableScroll.OnReleasedMouseCapture();
        }

        public void HandleStagingAreaSaveOtherAxisOffset(Point point)
        {
            TableContentContainer.TableScroll.OnSaveOtherAxisOffset(point);
        }

        public bool HandleStagingAreaOtherAxisScrolled(double delta)
        {
            return TableContentContainer.TableScroll.OnOtherAxisScrolled(delta);
        }

        public void EmulateScrollForTests()
        {
            LazyLoader.EmulateScrollForTests();
        }

        /// <summary>
        /// Disposes and clears the rows only; columns, row groups and loader subscriptions are left
        /// as they are.
        /// </summary>
        public void Dispose()
        {
            FormRows.ForEach(r => r.Dispose());
            FormRows.Clear();
        }
    }
}
