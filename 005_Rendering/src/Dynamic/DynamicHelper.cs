/*
 * Converts a value that was shown as a translation of a State choice back into that choice's key.
 * It works on a single editor element or on every cell of a table row dictionary. Values of other
 * editor types and values that are already keys stay unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using Obberio.Models.EditorElements;
using Obberio.Models.VisualElements;
using Obberio.Rendering.Converters;
using Obberio.Rendering.ModelLinkers;
using Peak.Tools;
using UIUtilities.Editors.Models;

namespace Obberio.Rendering.Dynamic
{
    public static class DynamicHelper
    {
        public static bool TryGetStateDefaultValueFromTranslation(State state, string currentValue, out string outDefaultValue)
        {
            outDefaultValue = null;
            
            // A value that is already a choice key needs no translation and returns false.
            // Example: with choices {"open": {"Open", "Ouvert"}}, "open" gives false, while
            // "Ouvert" gives true and "open".
            if (state.ChoicesTranslations.ContainsKey(currentValue))
            {
                return false;
            }

            // The first choice in dictionary enumeration order whose translations contain the
            // value wins.
            foreach (var (choiceKey, translation) in state.ChoicesTranslations)
            {
                if (translation.Values.Contains(val => currentValue == val))
                {
                    outDefaultValue = choiceKey;
                    return true;
                }
            }

            return false;
        }

        public static bool TranslateEditorElementToDefault(IEditorElement editorElement, string currentValue, out string outDefaultValue)
        {
            outDefaultValue = null;
            return editorElement is State state && TryGetStateDefaultValueFromTranslation(state, currentValue, out outDefaultValue);
        }

        public static void TranslateVisualTableToDefault(VisualTable visualTable, Dictionary<string,string> cells)
        {
            var updatedCells = new Dictionary<string, string>();
            
            foreach (var (id,value) in cells)
            {
                // Columns are found by Id among the column values. Cells with no matching column
                // or no editor element are left as they are.
                var editorElement = visualTable.Columns.Values.FirstOrDefault(column => column.Id == id)?.EditorElement;

                if (editorElement != null && TranslateEditorElementToDefault(editorElement, value, out var newValue))
                {
                    updatedCells[id] = newValue;
                }
            }

            // Replacements are written after the first loop so that cells is not modified while it
            // is being enumerated.
            foreach (var (key, value) in updatedCells)
            {
                cells[key] = value;
            }
        }
    }
}
