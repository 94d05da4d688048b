/*
 * Creates per-row editors for a table column. CreateEditor builds a fresh TEditor, assigns the row
 * id and raises EditorBuilt so subscribers can configure each editor before it is returned. The
 * remaining properties hold the column's id, stickiness, width and hidden flag.
 */
using UIUtilities.Editors;
using System;
using Peak.Tools;

namespace UIUtilities.Table
{
    public class Column<TEditor> : IColumn, IEditorFactory, IEditorBuilder<TEditor> where TEditor : IEditor, new()
    {
        #region IColumn

        public event Action<TEditor> EditorBuilt;

        public string Id { get; set; }
        public bool IsSticky { get; set; }
        public float OriginalWidth { get; set; }
        public bool IsHidden { get; set; }
        public IEditor CreateEditor(string rowId)
        {
            TEditor editor = new TEditor();
            editor.RowId = rowId;
            EditorBuilt?.Execute(editor);
            return editor;
        }

        #endregion
    }
}
