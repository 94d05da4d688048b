/*
 * Creates linkers for a field, for a table cell addressed by table id, row Guid and column id, or
 * as a typed Linker<T>.
 */
using System;
using Obberio.Models;
using Obberio.Models.EditorElements;

namespace Obberio.Rendering.ModelLinkers;

public interface ILinkerFactory
{
	public ILinker CreateLinker(FormModel model, IEditorElement editorElement, string fieldId);
	public ILinker CreateLinker(FormModel model, IEditorElement editorElement, string tableId, Guid rowId, string columnId);
	public Linker<T> CreateLinker<T>(FormModel model, IEditorElement editorElement, string fieldId);
	public Linker<T> CreateLinker<T>(FormModel model, string targetId);
}
