/*
 * Builds the linkers that bind form model values to editor elements: one per visual field, and one
 * per row and column of each table that has data. The editor element's type selects the value type
 * T. A CurrentUser signature is wrapped in a CachedSignatureLinker. The public overloads are
 * virtual so that subclasses can swap the concrete linker classes.
 */
using System;
using System.Collections.Generic;
using Obberio.Models;
using static Obberio.Models.Data;
using Obberio.Models.EditorElements;
using Obberio.Models.VisualElements;
using Obberio.Rendering.Converters;
using Peak.Tools;
using UIUtilities.Editors.Models;

namespace Obberio.Rendering.ModelLinkers
{
    public class LinkerFactory : ILinkerFactory
    {

        public virtual ILinker CreateLinker(FormModel model, IEditorElement editorElement, string fieldId)
        {
            // A field linker carries an empty Guid and null table and column ids.
            return CreateLinker(model, editorElement, fieldId, null, default(Guid), null);
        }

        public virtual ILinker CreateLinker(FormModel model, IEditorElement editorElement, string tableId, Guid rowId, string columnId)
        {
            return CreateLinker(model, editorElement, null, tableId, rowId, columnId);
        }
        
        private ILinker CreateLinker(FormModel model, IEditorElement editorElement, string fieldId = null, string tableId = null, Guid rowId = new(), string columnId = null)
        {
            // Type patterns never match null, so a null editor element falls through to a string
            // linker, as any unlisted type does.
            ILinker linker = editorElement switch
            {
                Check => CreateLinker<bool>(model, editorElement, fieldId,  tableId, rowId, columnId),
                Date or DateAndTime or Time or JulianDate => CreateLinker<DateTimeNA>(model, editorElement, fieldId,  tableId, rowId, columnId),
                TimeDifference => CreateLinker<TimeSpanNA>(model, editorElement, fieldId,  tableId, rowId, columnId),
                Numeric => CreateLinker<float?>(model, editorElement, fieldId,  tableId, rowId, columnId),
                Combo => CreateLinker<ComboModel>(model, editorElement, fieldId, tableId, rowId, columnId),
                Signature => CreateLinker<SignatureModel>(model, editorElement, fieldId,  tableId, rowId, columnId),
                ListCombo => CreateLinker<ListComboModel>(model, editorElement, fieldId,  tableId, rowId, columnId),
                _ => CreateLinker<string>(model, editorElement, fieldId,  tableId, rowId, columnId)
            };
            // The discarded read forces the SerializedValue getter to run once at creation.
            _ = linker.SerializedValue;
            return linker;
        }

        private Linker<T> CreateLinker<T>(FormModel model, IEditorElement editorElement, string fieldId = null, string tableId = null, Guid rowId = new(), string columnId = null)
        {
            // A null or empty fieldId selects the cell path, so table ids are then required.
            if(fieldId.IsNullOrEmpty())
                return CreateLinker<T>(model, editorElement, tableId, rowId, columnId);
            return CreateLinker<T>(model, editorElement, fieldId);
        }

        public virtual Linker<T> CreateLinker<T>(FormModel model, IEditorElement editorElement, string fieldId)
        {
            Linker<T> linker = new FieldLinker<T>(model, editorElement, fieldId);

            // The wrapper receives the plain linker, so every current-user signature, whether
            // field or cell, ends up cached.
            if (editorElement is Signature {Type: SignatureType.CurrentUser} personalSignature)
                linker = new CachedSignatureLinker<T>(model, personalSignature, linker);
            return linker;
        }

        public virtual Linker<T> CreateLinker<T>(FormModel model, IEditorElement editorElement, string tableId, Guid rowId, string columnId)
        {
            Linker<T> linker = new CellLinker<T>(model, editorElement, tableId, rowId, columnId);

            if (editorElement is Signature {Type: SignatureType.CurrentUser} personalSignature)
                linker = new CachedSignatureLinker<T>(model, personalSignature, linker);
            return linker;
        }

        /// <summary>
        /// Builds a linker from a target id alone, with no editor element.
        /// </summary>
        public virtual Linker<T> CreateLinker<T>(FormModel model, string targetId)
        {
            return new EmptyTargetLinker<T>(model, targetId);
        }

        public List<ILinker> CreateAllLinkers(FormModel formModel)
        {
            var list = new List<ILinker>();

            // Linkers are listed in visual element enumeration order. Tables contribute theirs row
            // by row, column by column.
            foreach (var element in formModel.VisualElements.Values)
                list.AddRange(CreateLinkers(element, formModel));

            return list;
        }

        private IEnumerable<ILinker> CreateLinkers(IVisualElement element, FormModel formModel)
        {
            switch (element)
            {
                case VisualField visualField:
                    yield return CreateLinker(formModel, visualField.EditorElement, visualField.Id);
                    break;
                case VisualTable visualTable:
                    // A table with no entry in Data.Tables yields no linkers, even if it has
                    // columns.
                    formModel.Data.Tables.TryGetValue(element.Id, out var table);
                    if (table == null) yield break;
                    foreach (var row in table.Rows)
                    {
                        foreach (var column in visualTable.Columns.Values)
                        {
                            yield return CreateLinker(formModel, column.EditorElement, visualTable.Id, row.Id, column.Id);
                        }
                    }
                    break;
            }

            yield break;
        }

    }
}
