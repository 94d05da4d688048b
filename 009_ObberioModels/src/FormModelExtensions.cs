/*
 * Resolves a Target to its visual element within a form layout's top-level elements and reads the
 * caption or editor from it. VisualElementOf does the lookup and the other helpers build on it;
 * GetAllOf filters top-level elements by type and is lazy.
 */
using Obberio.Models.EditorElements;
using Obberio.Models.VisualElements;
using System.Collections.Generic;
using System.Linq;

namespace Obberio.Models
{
    public static class FormModelExtensions
    {
        /// <summary>
        /// Only fields and columns carry a caption; any other element, or no match, gives null.
        /// </summary>
        public static string CaptionOf(this SequencedList<IVisualElement> elements, Target target)
        {
            var element = elements.VisualElementOf(target);
            switch (element)
            {
                case VisualField visualField: return visualField.Caption;
                case VisualColumn visualColumn: return visualColumn.Caption;
                default: return null;
            }
        }
        public static IEditorElement EditorOf(this SequencedList<IVisualElement> elements, Target target)
        {
            var element = elements.VisualElementOf(target);
            switch (element)
            {
                case VisualField visualField: return visualField.EditorElement;
                case VisualColumn visualColumn: return visualColumn.EditorElement;
                default: return null;
            }
        }
        public static IVisualElement VisualElementOf(this SequencedList<IVisualElement> elements, Target target)
        {
            // A cell target resolves to the column with target.Id inside the table named by
            // TableId, or null if that table is absent; this branch is checked before IsTable.
            if (target.IsInTable)
            {
                var visualTable = elements.GetAllOf<VisualTable>().FirstOrDefault(t => t.Id == target.TableId);
                if (visualTable == null)
                    return null;
                return visualTable.Columns.Values.FirstOrDefault(c => c.Id == target.Id);
            }
            else if (target.IsTable)
            {
                return elements.GetAllOf<VisualTable>().FirstOrDefault(t => t.Id == target.TableId);
            }
            else
            {
                // Other targets match a top-level element first, then fall back to the first
                // column with that Id in any table, in layout order.
                var element = elements.Values.FirstOrDefault(e => e.Id == target.Id);
                if (element == null)
                {
                    element = elements.GetAllOf<VisualTable>().SelectMany(t => t.Columns.Values).FirstOrDefault(c => c.Id == target.Id);
                }
                return element;
            }
        }
        public static IEnumerable<T> GetAllOf<T>(this SequencedList<IVisualElement> elements) where T : IVisualElement
        {
            foreach (var element in elements.Values)
            {
                if (element is T obj)
                {
                    yield return obj;
                }
            }
        }
    }
}
