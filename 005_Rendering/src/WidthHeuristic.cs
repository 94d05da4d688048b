/*
 * Estimates pixel widths for table columns and editors by measuring text at fixed font sizes and
 * combining the result with fractions of the available content width. ComputeColumnsWidth handles
 * each visual column in turn. It takes a base width from the column's cell values, its signature
 * images, or its editor type via GetEditorBestWidth. It then widens that width to fit the caption,
 * clamps it, and spreads any leftover width evenly over the columns it marked as flexible.
 * GetEditorBestWidth sizes one editor from sample strings, choice lists or fixed constants, and
 * reports through canNeedMoreSpace whether that editor may take extra width. All members are
 * static and share no mutable state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peak.Tools;
using static Obberio.Models.Data;
using Obberio.Models.EditorElements;
using Obberio.Models.VisualElements;
using Obberio.Rendering.Properties;
using Obberio.Rendering.Converters;
using UIUtilities;
using UIUtilities.Editors.Models;

namespace Obberio.Rendering
{
    public static class WidthHeuristic
    {
        private static class Constants
        {
            /// <summary>
            /// Fixed width used for check and image editors, for read-only combos and columns with
            /// nothing to measure, and as the minimum for text columns that default to user
            /// initials.
            /// </summary>
            public const int SizeOfBoolEditor = 123;
        }

        public enum FontType
        {
            TableCaption,
            TableValue,
            FieldCaption,
            FieldValue
        }

        public const float HorizontalMargin = 20f;
        public const float SideMargin = 34f;

        /// <summary>
        /// Returns 0 for empty text and throws for any value outside the four named font types.
        /// Captions are measured at 24, field values at 20, and both table fonts at 18.
        /// </summary>
        public static float GetWidthFor(string value, FontType fontToUse)
        {
            if (value.IsNullOrEmpty())
            {
                return 0f;
            }
            int fontSize;
            switch (fontToUse)
            {
                default: throw new ArgumentOutOfRangeException(nameof(fontToUse));
                case FontType.FieldCaption: fontSize = 24; break;
                case FontType.FieldValue: fontSize = 20; break;
                case FontType.TableCaption: fontSize = 18; break;
                case FontType.TableValue: fontSize = 18; break;
            }
            return (float) value.MeasureString(fontSize).Width;
        }

        /// <summary>
        /// The result is the larger of the measured caption and columnWidth, so a column is never
        /// narrowed here. The larger of columnWidth and maxWidthByCaption is passed to the
        /// measurement as its third argument.
        /// </summary>
        private static float FitCaption(string caption, float columnWidth, float maxWidthByCaption) => (float) Math.Max(caption.MeasureString(17, 3, Math.Max(columnWidth, maxWidthByCaption)).Width, columnWidth);

        /// <summary>
        /// Builds a temporary VisualTable that holds only the Signature columns and sizes them
        /// without the fill flag set.
        /// </summary>
        public static Dictionary<VisualColumn, float> ComputeSignaturesWidth(
            VisualTable table,
            Table dataTable,
            SortedDictionary<string, string> signatures,
            float contentWidth,
            bool readOnly,
            int lineHeight)
        {
            var columns = new VisualTable();
            columns.Columns.AddRange(table.Columns.Values.Where(v => v.EditorElement is Signature));
            return ComputeColumnsWidth(columns, dataTable, signatures, contentWidth, readOnly, lineHeight, false);
        }

        /// <summary>
        /// Editable overload: forwards readOnly as false.
        /// </summary>
        public static Dictionary<VisualColumn, float> ComputeColumnsWidth(
            VisualTable table,
            Table dataTable,
            SortedDictionary<string, string> signatures,
            float contentWidth,
            int lineHeight) => ComputeColumnsWidth(table, dataTable, signatures, contentWidth, false, lineHeight);

        public static Dictionary<VisualColumn, float> ComputeColumnsWidth(
            VisualTable table,
            Table dataTable,
            SortedDictionary<string, string> signatures,
            float contentWidth,
            bool readOnly,
            int lineHeight) => ComputeColumnsWidth(table, dataTable, signatures, contentWidth, readOnly, lineHeight, true);

        /// <summary>
        /// Worked bounds for contentWidth 1000: editable minimum (int)(300-40)=260, editable
        /// maximum 460, non-editable maximum 660. All three come from the full width, before the
        /// margins are subtracted below.
        /// </summary>
        private static Dictionary<VisualColumn, float> ComputeColumnsWidth(
            VisualTable table,
            Table dataTable,
            SortedDictionary<string, string> signatures,
            float contentWidth,
            bool readOnly,
            int lineHeight,
            bool fillAvailableSplace)
        {
            const float padding = 20f * 2;
            var editableMinimumWidth = (int) (contentWidth * 0.3f - padding);
            var editableMaximumWidth = (int) (contentWidth * 0.5f - padding);
            var nonEditableMaximumWidth = (int) (contentWidth * 0.7f - padding);
            var editorsWidth = new Dictionary<VisualColumn, float>();
            var flexibleColumn = new List<VisualColumn>();
            foreach (var column in table.Columns.Values)
            {
                float editorWidth;
                // In read-only mode every column is flexible. Signature columns are sized from
                // their images and every other column from its measured cell texts.
                if (readOnly)
                {
                    flexibleColumn.Add(column);
                    if (column.EditorElement is Signature signature)
                    {
                        // GetColumnSignatureMaxWidth returns -1 when no signature could be
                        // measured, so the 123 floor applies in that case.
                        editorWidth = Math.Max(GetColumnSignatureMaxWidth(signature, signatures, column, dataTable, lineHeight), 123f);
                    }
                    else
                    {
                        var allLength = GetAllValuesLengthFor(column, dataTable);
                        editorWidth = GetColumnWidthFrom(column.EditorElement, allLength, editableMinimumWidth, readOnly);
                    }
                    editorWidth += padding;
                }
                else if (column.EditorElement is Text textEditor)
                {
                    flexibleColumn.Add(column);
                    var allLength = GetAllValuesLengthFor(column, dataTable);
                    // Text columns that default to user initials get the smaller SizeOfBoolEditor
                    // as their minimum instead of the 30% editable minimum.
                    editorWidth = GetColumnWidthFrom(column.EditorElement, allLength, textEditor.DefaultValue == Text.DefaultValueType.InitialsOfUser ? Constants.SizeOfBoolEditor : editableMinimumWidth, readOnly);
                    editorWidth += padding;
                }
                else
                {
                    // The returned width already includes padding. The column only joins the
                    // flexible set when the editor reports it can use more space.
                    editorWidth = GetEditorBestWidth(column.EditorElement, false, contentWidth, false, readOnly, out var canNeedMoreSpace);
                    if (canNeedMoreSpace)
                    {
                        flexibleColumn.Add(column);
                    }
                }
                // Flexible columns may grow to the editable maximum to fit the caption, while
                // other columns are bounded by the editable minimum.
                editorWidth = FitCaption(column.Caption, editorWidth, flexibleColumn.Contains(column) ? editableMaximumWidth : editableMinimumWidth);
                // Keeps the column at least as wide as the widest single caption word plus
                // padding.
                var longestWordWidth = GetLongestWordWidth(column.Caption) + padding;
                editorWidth = Math.Max(editorWidth, longestWordWidth);
                // The cap is applied first and the 163 floor second, so the floor wins. For
                // contentWidth 200 the cap is (int)(140-40)=100, yet the column still gets 163.
                editorWidth = Math.Max(Math.Min(editorWidth, nonEditableMaximumWidth), 163);
                editorsWidth[column] = editorWidth;
            }

            // Side margins are removed only from the fill target, after the per-column widths were
            // derived from the full width.
            contentWidth -= 34 * 2;

            //fill table
            var totalColumnsWidth = editorsWidth.Values.Sum();
            // Example: contentWidth 1000 gives a target of 932. With columns summing to 700 and
            // two flexible columns, each flexible column gains 116. When the total already reaches
            // the target, or no column is flexible, nothing is shrunk or changed.
            if (totalColumnsWidth < contentWidth && flexibleColumn.Count > 0)
            {
                var delta = (contentWidth - totalColumnsWidth) / flexibleColumn.Count;
                // ToArray materialises the matching pairs first, so the dictionary is not written
                // while the Where query is still enumerating it.
                foreach (var kvp in editorsWidth.Where(p => flexibleColumn.Contains(p.Key)).ToArray())
                {
                    editorsWidth[kvp.Key] = kvp.Value + delta;
                }
            }

            return editorsWidth;
        }

        /// <summary>
        /// Overload that forwards readOnly as false.
        /// </summary>
        public static float GetEditorBestWidth(
            IEditorElement editor,
            bool isField,
            float contentWidth,
            bool defaultWidthIsHalf,
            out bool canNeedMoreSpace)
        {
            return GetEditorBestWidth(editor, isField, contentWidth, defaultWidthIsHalf, false, out canNeedMoreSpace);
        }

        /// <summary>
        /// Returns the content width plus 40 padding. canNeedMoreSpace is set for wide or
        /// custom-input combos and for editor types not matched below.
        /// </summary>
        public static float GetEditorBestWidth(
            IEditorElement editor,
            bool isField,
            float contentWidth,
            bool defaultWidthIsHalf,
            bool readOnly,
            out bool canNeedMoreSpace)
        {
            const float padding = 20f * 2;
            var editableMinimumWidth = (int) (contentWidth * 0.3f - padding);
            var editableMaximumWidth = (int) (contentWidth * 0.5f - padding);
            canNeedMoreSpace = false;
            float editorWidth;
            var font = isField ? FontType.FieldValue : FontType.TableValue;
            if (editor is Numeric numericEditor)
            {
                // Numeric editors without a format are sized by this single sample value.
                editorWidth = GetWidthFor("-8888.888", font);
                if (!numericEditor.Format.IsNullOrEmpty())
                {
                    // Each {…} placeholder is removed and counted. The width is then count times
                    // the sample width plus the width of the remaining literal text. For "{0} kg",
                    // that is one sample width plus the width of " kg".
                    var formatWithoutValues = numericEditor.Format;
                    var replacements = 0;
                    var i = formatWithoutValues.IndexOf("{");
                    while (i >= 0)
                    {
                        var end = formatWithoutValues.IndexOf("}", i + 1);
                        // An unmatched "{" is left in place and the search continues past it.
                        if (end > i)
                        {
                            formatWithoutValues = formatWithoutValues.Remove(i, end - i + 1);
                            replacements++;
                        }
                        // Stops once the string has no characters past i+1, which keeps the next
                        // IndexOf start within range. For example, "{0}" becomes empty and the
                        // loop ends here.
                        if (formatWithoutValues.Length <= i + 1)
                        {
                            break;
                        }
                        i = formatWithoutValues.IndexOf("{", i + 1);
                    }
                    editorWidth = replacements * editorWidth + GetWidthFor(formatWithoutValues, font);
                }
            }
            else if (editor is Date)
            {
                // Date and date-time samples come from resources and get 3 extra units. The time
                // sample gets none.
                editorWidth = GetWidthFor(Resources.LongestDateValue, font) + 3f;
            }
            else if (editor is Time)
            {
                editorWidth = GetWidthFor(Resources.LongestTimeValue, font);
            }
            else if (editor is DateAndTime)
            {
                editorWidth = GetWidthFor(Resources.LongestDateAndTimeValue, font) + 3f;
            }
            else if (editor is State stateEditor)
            {
                // State editors lay out all choices side by side; see GetStateEditorWidth.
                editorWidth = GetStateEditorWidth(stateEditor, font);
            }
            else if (editor is Check || editor is Image)
            {
                editorWidth = Constants.SizeOfBoolEditor;
            }
            else if (editor is Combo comboEditor)
            {
                // Each choice is measured in the value font. Multi-select combos double the widest
                // choice.
                if (comboEditor.Choices.Count > 0)
                {
                    var choicesLength = new List<float>();
                    foreach (var placeholder in comboEditor.Choices.Values)
                    {
                        choicesLength.Add(GetWidthFor(placeholder.Value, font));
                    }

                    var padding2 = comboEditor.MultiSelect ? 2 : 1;
                    editorWidth = choicesLength.Max() * padding2;
                    // When the widest choice exceeds the editable minimum, choices above the mean
                    // plus one population standard deviation are ignored. Example: widths 50, 60,
                    // 70 and 300 give a mean of 120 and an sd of about 104, so the cut-off is
                    // about 224 and 70 is kept. The Where always keeps the smallest value, so Max
                    // never sees an empty sequence.
                    if (editorWidth > editableMinimumWidth)
                    {
                        var average = choicesLength.Average();

                        //http://www.mathsisfun.com/data/standard-deviation.html
                        var sd = (float) Math.Sqrt(choicesLength.Average(l => (l - average) * (l - average)));
                        var max = average + sd;
                        editorWidth = choicesLength.Where(l => l <= max).Max() * padding2;
                        editorWidth = Math.Min(editorWidth, editableMaximumWidth);
                        canNeedMoreSpace = true;
                    }
                }
                else if (!readOnly && !editor.ReadOnly)
                {
                    // A combo without choices gets the editable minimum when it is editable, or
                    // the fixed width when it is read-only.
                    editorWidth = editableMinimumWidth;
                }
                else
                {
                    editorWidth = Constants.SizeOfBoolEditor;
                }
                // Custom input always makes the combo flexible, and editable ones are raised to at
                // least the editable minimum.
                if (comboEditor.CustomInput)
                {
                    canNeedMoreSpace = true;
                    if (editorWidth < editableMinimumWidth && !comboEditor.ReadOnly && !readOnly)
                    {
                        editorWidth = editableMinimumWidth;
                    }
                }
            }
            else
            {
                // Any other editor type is flexible and starts at the 50% or the 30% width,
                // depending on defaultWidthIsHalf.
                canNeedMoreSpace = true;
                editorWidth = defaultWidthIsHalf ? editableMaximumWidth : editableMinimumWidth;
            }
            editorWidth += padding;
            return editorWidth;
        }

        /// <summary>
        /// Picks a column width from measured cell texts. In read-only mode it uses the widest
        /// text. When editing, it uses the widest text if that text fits under the minimum,
        /// otherwise mean plus one standard deviation, so a few long outliers do not widen the
        /// column. Editable columns are then raised to the minimum. Example: 100, 120, 500 with a
        /// minimum of 260 gives a mean of 240 and an sd of about 184, so the result is about 424.
        /// </summary>
        private static float GetColumnWidthFrom(
            IEditorElement editor,
            IEnumerable<float> textlength,
            int editableMinimumWidth,
            bool readOnly)
        {
            var preferedColumnWidth = 0f;
            if (textlength.Any())
            {
                if (readOnly)
                {
                    preferedColumnWidth = textlength.Max();
                }
                else
                {
                    var max = textlength.Max();
                    if (max < editableMinimumWidth)
                    {
                        preferedColumnWidth = max;
                    }
                    else
                    {
                        var average = textlength.Average();

                        //http://www.mathsisfun.com/data/standard-deviation.html
                        var sd = (float) Math.Sqrt(textlength.Average(l => (l - average) * (l - average)));
                        preferedColumnWidth = average + sd;
                    }
                }
                if (preferedColumnWidth < editableMinimumWidth && !editor.ReadOnly && !readOnly)
                {
                    preferedColumnWidth = editableMinimumWidth;
                }
            }
            else if (!readOnly && !editor.ReadOnly)
            {
                preferedColumnWidth = editableMinimumWidth;
            }
            else
            {
                preferedColumnWidth = Constants.SizeOfBoolEditor;
            }
            return preferedColumnWidth;
        }

        /// <summary>
        /// Returns the widest scaled signature across all rows, or -1 when the table is null or no
        /// row yields signature data.
        /// </summary>
        private static float GetColumnSignatureMaxWidth(
            Signature signature,
            SortedDictionary<string, string> signatures,
            VisualColumn column,
            Table dataTable,
            int lineHeight)
        {
            var signatureMaxWidth = -1f;

            if (dataTable != null)
            {
                foreach (var row in dataTable.Rows)
                {
                    if (row.Cells.TryGetValue(column.Id, out var value) && !value.IsNullOrEmpty())
                    {
                        const int svgWidth = 2000;
                        string signatureSvgData = null;
                        // Handwritten signatures store the SVG data in the cell itself. Other
                        // types use the cell value as a key into signatures, and keys that are not
                        // found are skipped.
                        if (signature.Type == SignatureType.Handwritten)
                        {
                            signatureSvgData = value;
                        }
                        else
                        {
                            signatures.TryGetValue(value, out signatureSvgData);
                        }
                        if (signatureSvgData != null)
                        {
                            var signatureModel = ConverterManager.Convert<SignatureModel>(signatureSvgData);
                            var size = signatureModel.Size.ScaledSize(svgWidth, lineHeight);
                            if (size.Width > signatureMaxWidth)
                            {
                                signatureMaxWidth = size.Width;
                            }
                        }
                    }
                }
            }

            return signatureMaxWidth;
        }

        private static float GetStateEditorWidth(State state, FontType fontToUse)
        {
            // The test is length 3 or less on each choice text. Such states get 58 per choice
            // minus 14, so three choices give 160. With no choices, All is true and the result is
            // -14.
            var allTranslatedValuesHaveTwoLettersOrLess = state.Choices.Values.Select(v => v.Value).All(v => v.Length <= 3);
            if (allTranslatedValuesHaveTwoLettersOrLess)
            {
                return state.Choices.Count * 58 - 14;
            }

            // Holds, per key, the widest of the default choice text and the texts in the
            // translation list stored under that key.
            var longestWidthByTranslatedWords = new Dictionary<string, float>();

            foreach (var newWord in state.Choices.Values)
            {
                longestWidthByTranslatedWords.TryGetValue(newWord.Key, out var currentWidth);
                longestWidthByTranslatedWords[newWord.Key] = Math.Max(currentWidth, GetWidthFor(newWord.Value, fontToUse));
            }

            foreach (var translatedWordsList in state.ChoicesTranslations)
            {
                if (translatedWordsList.Value != null)
                {
                    foreach (var word in translatedWordsList.Value)
                    {
                        longestWidthByTranslatedWords.TryGetValue(translatedWordsList.Key, out var currentValue);
                        longestWidthByTranslatedWords[translatedWordsList.Key] = Math.Max(currentValue, GetWidthFor(word.Value, fontToUse));
                    }
                }
            }

            const float padding = 28f;
            const float removeFirstPadding = padding;

            //get the word and translated word that has the max width
            var longestWidth = state.Choices.Sum(o => longestWidthByTranslatedWords[o.Value.Key] + padding) - removeFirstPadding;

            return longestWidth;
        }

        private static float GetLongestWordWidth(string caption)
        {
            // Splitting on spaces and hyphens finds the longest unbreakable piece. Empty pieces
            // from repeated separators measure 0, and Split always yields at least one piece, so
            // Max has input.
            return caption.Split(new[] {' ', '-'}).Max(w => GetWidthFor(w, FontType.TableCaption));
        }

        /// <summary>
        /// Measures each non-empty cell of the column in the table value font. A null table yields
        /// an empty list, which sends GetColumnWidthFrom to its fallback widths.
        /// </summary>
        private static IEnumerable<float> GetAllValuesLengthFor(VisualColumn column, Table dataTable)
        {
            var textlength = new List<float>();
            if (dataTable != null)
            {
                foreach (var row in dataTable.Rows)
                {
                    if (row.Cells.TryGetValue(column.Id, out var value) && !value.IsNullOrEmpty())
                    {
                        textlength.Add(GetWidthFor(value, FontType.TableValue));
                    }
                }
            }
            return textlength;
        }
    }
}
