/*
 * Builds and manages one row of a form table. The constructor creates a cell for each column that
 * has a model linker at this row's index, adds the cells, a delete button and a bottom border to
 * the shared containers, and wires cell focus and value-change events out through the row. Two
 * indexes are tracked: Index selects the model data and IndexInGrid places every visual in its
 * grid row, and DecreaseIndex moves both together. Deletion goes through FormTable.DeleteFormRow,
 * which receives a callback that raises Deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Peak.Tools;
using UIUtilities.Editors;
using UIUtilities.ModelLinkers;
using UIUtilities.Properties;

namespace UIUtilities.Table
{
    public class FormRow : IDisposable
    {
        #region Public Events

        public event Action<FormRow, string, bool, bool> Deleted;
        public event Action<IEditor> EditorValueChanged;
        public event Action<Action<string>, Action> AskForDeleteRowConfirmation;

        #endregion

        #region Public Properties

        /// <summary>
        /// Index is the key used with ModelLinkerContainer, separate from the grid row held in
        /// IndexInGrid.
        /// </summary>
        public int Index { get; private set; }
        public int IndexInGrid { get; set; }

        #endregion

        #region Private Properties 

        private FormTable FormTable { get; }
        private Grid DeleteButtonContainer { get; }
        private Rectangle DeleteButton { get; }
        private RowBottomBorder RowBottomBorder { get; set; }

        #endregion

        #region Constructor

        public FormRow(FormTable formTable, List<IColumn> columns, StickyTableContainer tableContainer, Grid deleteButtonContainer, int index, int indexInGrid, Action<FormRow, FormTableCell, Action> onCellFocusing)
        {
            FormTable = formTable;
            DeleteButtonContainer = deleteButtonContainer;
            Index = index;
            IndexInGrid = indexInGrid;
            RowCells = new List<FormTableCell>();

            // Reset before any cell of this row is added, so the container starts column placement
            // afresh for the new row.
            tableContainer.ResetLastCellAddedColumnIndex();

            foreach (var column in columns)
            {
                // Columns without a linker for this row index get no cell, so RowCells can be
                // shorter than the column list.
                var modelLinker = FormTable.ModelLinkerContainer.GetModelLinker(Index, column.Id);
                if (modelLinker != null)
                {
                    var cell = new FormTableCell(column, modelLinker);
                    cell.Editor.Id = column.Id;

                    // Wraps the cell's Focusing event so the table's handler also learns which row
                    // the focused cell belongs to.
                    cell.Focusing += (FormTableCell formTableCell, Action callback) =>
                    {
                        onCellFocusing(this, formTableCell, callback);
                    };

                    cell.Column = column;
                    Grid.SetRow(cell, IndexInGrid);
                    // Forwards each editor's change as EditorValueChanged, passing along the
                    // editor that changed.
                    cell.Editor.ValueChanged += () => EditorValueChanged?.Execute(cell.Editor);

                    tableContainer.AddCell(cell);
                    RowCells.Add(cell);
                }
            }

            DeleteButton = new Rectangle()
            {
                Fill = new ImageBrush()
                {
                    ImageSource = new BitmapImage(new Uri("Images/Button_DeleteRow.png".ToResourceUri())),
                    Stretch = Stretch.None,
                },
            };
            // Hidden rather than Collapsed, so in WPF the button keeps its layout space while
            // invisible.
            DeleteButtonVisible = false;

            WpfExtensions.BindTapEvent(DeleteButton, HandleDeleteRowTapped);

            Grid.SetRow(DeleteButton, IndexInGrid);
            DeleteButtonContainer.Children.Add(DeleteButton);

            RowBottomBorder = new RowBottomBorder(IndexInGrid);
            tableContainer.AddRowBottomBorder(RowBottomBorder);

            // Refreshes every editor once, after all cells exist, so they show the linked model
            // values.
            UpdateEditors();
        }

        #endregion

        #region Public Properties

        public List<FormTableCell> RowCells { get; }

        /// <summary>
        /// Builds a new list on each access; changes to it do not affect RowCells.
        /// </summary>
        public List<IEditor> Editors => RowCells.Select(c => c.Editor).ToList();

        public bool DeleteButtonVisible
        {
            get => DeleteButton.Visibility == Visibility.Visible;
            set => DeleteButton.Visibility = value ? Visibility.Visible : Visibility.Hidden;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Used when a row above this one is removed: for example, IndexInGrid 4 becomes 3, and the
        /// delete button, bottom border and every cell move to grid row 3 so they stay aligned.
        /// </summary>
        public void DecreaseIndex()
        {
            Index -= 1;
            this.IndexInGrid -= 1;
            Grid.SetRow(DeleteButton, IndexInGrid);
            RowBottomBorder.SetRow(IndexInGrid);
            foreach (var cell in RowCells)
            {
                Grid.SetRow(cell, IndexInGrid);
            }
        }

        /// <summary>
        /// Passes the row's focus state to each editor that has a RowFocusUpdated handler.
        /// </summary>
        public void UpdateFocus(bool isFocused)
        {
            foreach (var cell in RowCells)
            {
                cell.Editor.RowFocusUpdated?.Execute(isFocused);
            }
        }

        private void HandleDeleteRowTapped(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Fallback path: a Yes/No message box, and a Yes deletes the row animated with no
            // reason given.
            Action deleteRow = () =>
            {
                if (MessageBox.Show(
                    Resources.DeleteRow,
                    Resources.Warning,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question)
                    == MessageBoxResult.Yes)
                {
                    this.DeleteRow(true);
                }
            };

            // If any editor holds a value, the choice goes to AskForDeleteRowConfirmation, which
            // gets a reason-taking delete (marked as having changes) and the message-box path;
            // when nobody subscribes, the tap deletes nothing.
            if (this.Editors.Any(c => c.HasValue()))
            {
                AskForDeleteRowConfirmation?.Execute((reason) => { this.DeleteRow(true, reason, false, true); }, deleteRow);
                return;
            }

            // Rows with no values skip the external confirmation and use only the message box.
            deleteRow();
        }

        /// <summary>
        /// Deletes a form row.
        /// </summary>
        /// <param name="animated">A value indicating whether or not the deleted row will be animated</param>
        /// <param name="fromTableFiller">A value indicating whether or not the row deletion is triggered from the table filler (i.e.: Not manually from the user)</param>
        public void DeleteRow(bool animated, string reason = null, bool fromTableFiller = false, bool hadChanges = false)
        {
            // Process the deletion of the row
            DeleteButtonContainer.Children.Remove(DeleteButton);
            // The delete button leaves its container at once, while Deleted is raised only when
            // FormTable calls the callback, after it has processed the cells and border.
            FormTable.DeleteFormRow(RowCells, RowBottomBorder, IndexInGrid, animated, () => Deleted?.Execute(this, reason, fromTableFiller, hadChanges));
        }

        public void UpdateEditors()
        {
            foreach (var cell in RowCells)
            {
                // The argument true is passed for every cell.
                cell.Editor.RefreshUI(true);
            }
        }

        public void Dispose()
        {
            // Disposes each cell and then empties the list, so Editors returns an empty list
            // afterward.
            RowCells.ForEach(c => { c.Dispose(); });
            RowCells.Clear();
        }
        #endregion
    }
}
