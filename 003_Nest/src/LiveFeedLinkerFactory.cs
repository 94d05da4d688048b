using System;
using Obberio.Models;
using Obberio.Models.EditorElements;
using Obberio.Rendering.ModelLinkers;

namespace Obberio.Nest
{
    public class LiveFeedLinkerFactory : LinkerFactory
    {
        public override Linker<T> CreateLinker<T>(FormModel model, IEditorElement editorElement, string fieldId)
        {
            var linker = base.CreateLinker<T>(model, editorElement, fieldId);
            var value = linker.Value; // Read the value from the linker so that the curio can access it
            return linker;
        }

        public override ILinker CreateLinker(FormModel model, IEditorElement editorElement, string tableId, Guid rowId, string columnId)
        {
            var linker = base.CreateLinker(model, editorElement, tableId, rowId, columnId);
            var serializedValue = linker.SerializedValue; // Read the value from the linker so that the curio can access it
            return linker;
        }
    }
}
