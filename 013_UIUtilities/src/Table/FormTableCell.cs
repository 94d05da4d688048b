/*
 * Wraps one editor, created by the factory for the linker's RowId and bound to that linker, in a
 * clipped DockPanel. A tap on the editor enqueues a step that raises Focusing with the queue's
 * continuation. Popovers are placed from the cell's bounds in main-window coordinates.
 */
using System;
using System.Windows;
using Peak.Tools;
using UIUtilities;
using UIUtilities.Editors;
using UIUtilities.ModelLinkers;
using Action = System.Action;

namespace UIUtilities.Table
{
    public class FormTableCell : System.Windows.Controls.DockPanel, IDisposable
    {
        public HighlightManager HighlightManager { get; } = new HighlightManager();

        public event Action<FormTableCell, Action> Focusing;

        public FormTableCell(IEditorFactory editorFactory, IModelLinker modelLinker)
        {
            ClipToBounds = true;

            Editor = editorFactory.CreateEditor(modelLinker.RowId);
            Editor.ModelLinker = modelLinker;
            Editor.FontSize = 18;
            Editor.ForegroundColor = UIConstants.GridContent.TextColor;
            Editor.TextAlignment = TextAlignment.Left;
            Editor.FontSize = 18;
            Editor.Placeholder = Properties.Resources.Note;

            // The handler receives the queue's next step as its callback.
            Editor.Tapping += queue =>
            {
                queue.Enqueue(next => Focusing?.Invoke(this, next));
            };
            Editor.CalculatePopoverLocation = () => ContentRelativeToMainWindowBounds;

            Children.Add(Editor.MainView.FrameworkElement);
        }

        /// <summary>
        /// The cell's own size, offset by its position relative to the main window.
        /// </summary>
        public Rect ContentRelativeToMainWindowBounds
        {
            get
            {
                var cellPositionRelativeToWindow = this.PointToMainWindow();
                return new Rect(0, 0, ActualWidth, ActualHeight).Add(cellPositionRelativeToWindow);
            }
        }

        public IEditor Editor { get; }
        public IColumn Column { get; set; }

        public void ShowHighlight(HighlightType highlightType)
        {
            // Only MissingTranslation changes the look; any other type leaves the editor as it is.
            if (highlightType == HighlightType.MissingTranslation)
                Editor.ForegroundColor = HighlightManager.Constants.MissingTranslationColor;
        }

        public void HideHighlight()
        {
            // HideHighlight does not read HighlightManager; it asks the editor to refresh its UI.
            Editor.RefreshUI(true);
        }

        public void Dispose()
        {
            Editor.Dispose();
            Children.Clear();
        }
    }
}
