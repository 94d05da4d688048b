/*
 * Fills a form table from an equalized list chosen by the source linker's value. Candidate values
 * become list ids through a prefix, the first list found locally or remotely is used, and its rows
 * are mapped column by column onto the table. IsAdminConfirmationNeededToApply reports whether
 * that fill would overwrite a table that has changes, which DynamicMap uses to ask first.
 * FillTable clears the table only once a mapped row exists and rebuilds nested row groups from
 * caption rows. On a conversion failure it clears the table again and reports to the source
 * linker.
 */
namespace Obberio.Rendering.Dynamic
{
    using Obberio.Models;
    using Obberio.Models.Dynamic;
    using Obberio.Models.EditorElements;
    using Obberio.Rendering.Converters;
    using Obberio.Rendering.ModelLinkers;
    using Peak.Tools;
    using Peak.Tools.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class TableFillerAction : IDynamicMapAction
    {
        public TableFillerAction(ILinker source, TableFiller tableFiller, IDynamicOperator dynamicOperator, IEqualizedListProvider equalizedListProvider)
        {
            Source = source;
            TableFiller = tableFiller;
            DynamicOperator = dynamicOperator;
            EqualizedListProvider = equalizedListProvider;
        }

        public ILinker Source { get; set; }

        private TableFiller TableFiller { get; set; }

        private IDynamicOperator DynamicOperator { get; set; }

        private IEqualizedListProvider EqualizedListProvider { get; set; }

        public bool ShouldStopActionsOfSameType { get; set; }

        public string GetTargetId()
        {
            return TableFiller.TableId;
        }

        public bool IsAdminConfirmationNeededToApply()
        {
            // Confirmation is needed only when a list is found, at least one of its columns is
            // mapped, and the operator reports changes on the target table.
            return TryGetEqualizedList(out EqualizedList? equalizedList) &&
                    TableIsTargetedByList(equalizedList) &&
                    DynamicOperator.HasTableChanges(TableFiller.TableId);
        }

        public void Apply(Stack<string> linkerStack, bool shouldOnlyTriggerRowDependentLinkers, string? reason = null)
        {
            if (TryGetEqualizedList(out EqualizedList? list)&&
                TableIsTargetedByList(list))
            {
                IEnumerable<Dictionary<string, string>> rowValues = list.Content.Values;

                // Lists longer than 2000 rows are filled only after the user confirms, and then
                // only with the first 2000 rows. Without that confirmation nothing is filled,
                // because the method returns here.
                if (list.Content.Count > Constants.MaximumItemsInList)
                {
                    DynamicOperator.ShowConfirm(string.Format(Rendering.Properties.Resources.TooMuchItemInList, Constants.MaximumItemsInList), () =>
                    {
                        rowValues = list.Content.Values.Take(Constants.MaximumItemsInList);
                        FillTable(rowValues, list.Translations, reason);
                    });
                    return;
                }

                FillTable(rowValues, list.Translations, reason);
            }
        }

        public bool TryGetEqualizedList(out EqualizedList? equalizedList)
        {
            equalizedList = null;

            // With no value there is no candidate list id, so no list is used.
            if (Source.SerializedValue == null)
            {
                return false;
            }

            // Candidates are tried in order and the first list found wins. For example, a combo
            // whose selected choice shows "Red", with the translation "Rouge", tries prefix +
            // "Red" and then prefix + "Rouge".
            foreach (string value in GetListSourceValue(Source))
            {
                if (!value.IsNullOrEmpty())
                {
                    string checkSum = TableFiller.ListIdPrefix + value;
                    // The local provider is asked first; the remote lookup runs only when the
                    // local one returns null.
                    equalizedList = EqualizedListProvider.GetList(checkSum) ?? EqualizedListProvider.GetListRemote(checkSum);

                    if (equalizedList != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Turns the source's serialized value into the candidate strings used to build list ids,
        /// depending on the kind of editor element.
        /// </summary>
        internal static IEnumerable<string> GetListSourceValue(ILinker source)
        {
            List<string> values =  new List<string>();
            if (source.EditorElement is ListCombo)
            {
                // A ListCombo stores JSON, and its "Key" property is the only candidate.
                values.Add(JToken.Parse(source.SerializedValue)["Key"].ToString());
            }
            else if (source.EditorElement is Combo combo && !combo.MultiSelect && !combo.CustomInput)
            {
                // For a single-select combo without custom input, the first entry of "Keys" is the
                // selected key. Its displayed choice value and all its translations become
                // candidates, and FirstOrDefault adds null when no choice has that key.
                string selectedKey = JToken.Parse(source.SerializedValue)["Keys"][0].ToString();
                values.Add(combo.Choices.Where(c => c.Value.Key == selectedKey).Select(c => c.Value.Value).FirstOrDefault());
                if (combo.ChoicesTranslations.ContainsKey(selectedKey))
                {
                    values.AddRange(combo.ChoicesTranslations[selectedKey].Select(t => t.Value));
                }
            }
            else if (source.EditorElement is State state)
            {
                // A State stores the choice key directly as its serialized value.
                values.Add(state.Choices.Where(c => c.Value.Key == source.SerializedValue).Select(c => c.Value.Value).FirstOrDefault());
                if (state.ChoicesTranslations.ContainsKey(source.SerializedValue))
                {
                    values.AddRange(state.ChoicesTranslations[source.SerializedValue].Select(t => t.Value));
                }
            }
            else
            {
                // Any other element, including multi-select or custom-input combos, uses the raw
                // serialized value.
                values.Add(source.SerializedValue);
            }
            // Distinct drops repeats, such as a translation identical to the base value, so the
            // same list id is not looked up twice.
            return values.Distinct();
        }

        private bool TableIsTargetedByList(EqualizedList equalizedList)
        {
            // Columns are gathered from all rows, so a column present in only one row still
            // counts.
            IEnumerable<string> distinctColumns = equalizedList.Content.Values.SelectMany(dict => dict.Keys).Distinct();
            return TableFiller.Maps.Any(map => distinctColumns.Contains(map.ListTargetId));
        }

        private void FillTable(IEnumerable<Dictionary<string, string>> rowValues, Dictionary<string, Dictionary<string, string>> translations, string reason = null)
        {
            // Grouping is decided by the first row alone: the table is built as row groups only if
            // that row carries the row-group caption key.
            bool isRowGroup = rowValues.Any() && rowValues.First().ContainsKey(ParsingExtensions.RowGroupUniqueText);
            bool clear = false;
            bool? rowAdded = null;
            List<string> currentRowGroupCaptions = new List<string>();
            List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
            int depth = 0;

            foreach (Dictionary<string, string> cellValueByColumnName in rowValues)
            {
                if (isRowGroup && cellValueByColumnName.ContainsKey(ParsingExtensions.RowGroupUniqueText))
                {
                    // Caption rows that arrive before any data row of the current group pile up as
                    // nested captions.
                    if (rowAdded == null)
                    {
                        currentRowGroupCaptions.Add(cellValueByColumnName[ParsingExtensions.RowGroupUniqueText]);
                    }
                    else
                    {
                        // When the previous group collected rows, all its captions except the last
                        // become empty groups at increasing depth, and the last caption receives
                        // the rows one level deeper. For example, captions A and B followed by
                        // rows r1 and r2 give A at depth 0 and B holding r1 and r2 at depth 1. A
                        // group whose data rows all mapped to nothing is dropped with its
                        // captions.
                        if (rowAdded == true)
                        {
                            foreach (string rowGroupTitleCaption in currentRowGroupCaptions.Take(currentRowGroupCaptions.Count - 1))
                            {
                                DynamicOperator.AddRowGroup(TableFiller.TableId, rowGroupTitleCaption, new List<Dictionary<string, string>>(), depth++, translations, null);
                            }

                            if (!InternalAddRowGroup(() => DynamicOperator.AddRowGroup(TableFiller.TableId, currentRowGroupCaptions.Last(), rows, depth, translations))) return;
                        }
                        depth = 0;
                        rowAdded = null;
                        rows.Clear();
                        currentRowGroupCaptions.Clear();
                        currentRowGroupCaptions.Add(cellValueByColumnName[ParsingExtensions.RowGroupUniqueText]);
                    }
                    continue;
                }

                // rowAdded becomes false at the first data row after a reset, and it stays true
                // once rows holds anything.
                rowAdded = rows.Count > 0;
                Dictionary<string, string> cellValueByFormColumnId = new Dictionary<string, string>();

                // Only mapped columns with a non-empty value in this row are copied, trimmed,
                // under the form column id.
                foreach (TableFiller.Map map in TableFiller.Maps.Where(m => cellValueByColumnName.ContainsKey(m.ListTargetId) && !string.IsNullOrEmpty(cellValueByColumnName[m.ListTargetId])))
                {
                    cellValueByFormColumnId[map.FormColumnId] = cellValueByColumnName[map.ListTargetId].Trim();
                }

                if (cellValueByFormColumnId.Count > 0)
                {
                    // The table is cleared once, just before the first row that maps to something.
                    // A list without mapped values therefore leaves the existing table untouched.
                    if (!clear)
                    {
                        DynamicOperator.ClearTable(TableFiller.TableId, reason);
                        clear = true;
                    }

                    rowAdded = true;
                    rows.Add(cellValueByFormColumnId);
                }
            }

            if (isRowGroup)
            {
                // The last pending group is flushed here, in the same way as inside the loop.
                if (rowAdded == true)
                {
                    foreach (string rowGroupTitleCaption in currentRowGroupCaptions.Take(currentRowGroupCaptions.Count - 1))
                    {
                        DynamicOperator.AddRowGroup(TableFiller.TableId, rowGroupTitleCaption, new List<Dictionary<string, string>>(), depth++, translations, null);
                    }
                    if (!InternalAddRowGroup(() => DynamicOperator.AddRowGroup(TableFiller.TableId, currentRowGroupCaptions.Last(), rows, depth, translations))) return;
                }
            }
            else if (!InternalAddRowGroup(() =>
            {
                foreach (Dictionary<string, string> cellValueByColumnName in rows)
                {
                    DynamicOperator.AddRow(TableFiller.TableId, cellValueByColumnName, translations);
                }
            })) return;
            // The table is marked filled only when at least one mapped row was added. A failure
            // returns before this point and also skips the version check below.
            if (clear)
            {
                DynamicOperator.SetTableFilled(TableFiller.TableId);
            }

            Source.IsLinkerTriggered();

            // Any non-empty translation set raises a model below version 46 to 46, both on the
            // source model and through the operator.
            if (translations != null && translations.Any() && Source.Model.FormModelVersion < 46)
            {
                Source.Model.FormModelVersion = 46;

                DynamicOperator.UpgradeFormModelVersion(46.ToString());
            }
            // Wraps plain row additions as well as group additions. If a conversion fails, the
            // table is cleared again so no partial fill remains, the failure is reported to the
            // source linker, and false makes FillTable return.
            bool InternalAddRowGroup(Action action)
            {
                try
                {
                    action.Execute();
                    return true;
                }
                catch (InvalidCharacterException invalidCharacterException)
                {
                    DynamicOperator.ClearTable(TableFiller.TableId);
                    Source.HandleInvalidImageName(invalidCharacterException.Source, invalidCharacterException.InvalidName);
                    return false;
                }
                catch (ConverterException converterException)
                {
                    DynamicOperator.ClearTable(TableFiller.TableId);
                    Source.HandleValueChangedCrashed(converterException.Context["String value"], converterException.Context["Source caption"]);
                    return false;
                }
            }
        }

        public bool Setup(ILinker linker)
        {
            return false;
        }

        private static class Constants
        {
            /// <summary>
            /// Upper bound on list rows filled without asking; larger lists are cut to this count
            /// once the user confirms.
            /// </summary>
            public const int MaximumItemsInList = 2000;
        }
    }
}
