/*
 * Decides whether a form's values meet their editor requirements and validation rules. The
 * whole-form check visits each field and each table cell and sends every one to the per-target
 * IsValid. That method first lets through targets that do not apply, then builds a value getter
 * for a field or a cell and checks, in order, the conditional requirement, the required rule and
 * the validation rules. Each rule is evaluated through RunCondition, which falls back to a given
 * default when a condition cannot run.
 */
using System.Collections.Generic;
using System.Linq;
using Obberio.Models.Conditions;
using static Obberio.Models.Data;
using Obberio.Models.EditorElements;
using Obberio.Models.Link;
using Obberio.Models.VisualElements;

namespace Obberio.Models
{
    public class Validator
    {
        /// <summary>
        /// Looks values up in the form-level fields only; a missing id gives null.
        /// </summary>
        private class FieldValueGetter : IValueGetter
        {
            public FieldValueGetter(SortedDictionary<string, string> fields)
            {
                Fields = fields;
            }

            private SortedDictionary<string, string> Fields { get; set; }

            public string GetStringValueOf(string id)
            {
                Fields.TryGetValue(id, out string stringValue);
                return stringValue;
            }
        }

        /// <summary>
        /// Looks values up in the target row's cells first and falls back to form fields with the
        /// same id. If the table or row is missing, the cell dictionary is empty, so every lookup
        /// goes to the fields.
        /// </summary>
        private class ColumnValueGetter : IValueGetter
        {
            public ColumnValueGetter(Data data, Target cell)
            {
                Fields = data.Fields;

                if (data.Tables.TryGetValue(cell.TableId, out Table table) && table.TryGetRow(
                    cell.RowId,
                    out Row row
                ))
                {
                    Cells = row.Cells;
                }
                else
                {
                    Cells = new SortedDictionary<string, string>();
                }
            }

            private SortedDictionary<string, string> Fields { get; set; }
            private SortedDictionary<string, string> Cells { get; set; }

            public string GetStringValueOf(string id)
            {
                if (!Cells.TryGetValue(id, out string stringValue))
                {
                    Fields.TryGetValue(id, out stringValue);
                }

                return stringValue;
            }
        }

        /// <summary>
        /// The single shared instance; the class keeps no state between calls.
        /// </summary>
        public static Validator Instance { get; } = new Validator();

        private Validator()
        {
        }

        /// <summary>
        /// True when any link that is not soft-deleted has a target matching this one.
        /// </summary>
        public bool IsLinked(FormModel model, Target target)
        {
            return model.FormLinks.Any(l => l.Targets.Any(t => t.Is(target)) && !l.IsSoftDeleted);
        }

        /// <summary>
        /// ignoreRequirementOnHimself skips only the required-value check; validation rules still
        /// run.
        /// </summary>
        public bool IsValid(FormModel model, Target target, IEditorElement editorElement,
            bool ignoreRequirementOnHimself)
        {
            IVisualElement visualElement = model.VisualElements.VisualElementOf(target);

            // Returns valid without evaluating anything when the form is in no-production mode,
            // there is no editor or visual element, the field is a chart, or the element is
            // hidden.
            if (model.IsInNoProduction ||
                editorElement == null ||
                visualElement is VisualField { EditorElement: Chart } ||
                visualElement == null ||
                visualElement.IsHidden)
            {
                return true;
            }

            if (IsLinked(model, target))
            {
                return true;
            }

            IValueGetter valueGetter;
            if (target.IsField)
            {
                valueGetter = new FieldValueGetter(model.Data.Fields);
            }
            else if (target.IsCell)
            {
                valueGetter = new ColumnValueGetter(model.Data, target);
            }
            else
            {
                // Targets that are neither a field nor a cell cannot be resolved to a value
                // source.
                throw new System.ArgumentException("The target must be a field or a cell", nameof(target));
            }

            bool isConditionalRuleValid = true;
            // The default is false, so a condition that cannot execute counts as not applying, and
            // the target is then reported valid below.
            if (editorElement.Requirement.Conditional != null)
            {
                isConditionalRuleValid = RunCondition(
                    target.Id,
                    editorElement.Requirement.Conditional,
                    false,
                    valueGetter,
                    true
                );
            }

            if (!isConditionalRuleValid)
            {
                return true;
            }

            // Only null counts as missing; an empty string passes the required check.
            if (valueGetter.GetStringValueOf(target.Id) == null &&
                !ignoreRequirementOnHimself &&
                editorElement.Requirement.Required)
            {
                return false;
            }

            bool isValidationRuleValid = true;

            // The obsolete single rule takes precedence, and ValidationRules is read only when it
            // is null. A rule that cannot execute counts as passing, and the loop stops at the
            // first failing rule.
            if (editorElement.ValidationRuleObsolete != null)
            {
                isValidationRuleValid = RunCondition(
                    target.Id,
                    editorElement.ValidationRuleObsolete,
                    true,
                    valueGetter,
                    false
                );
            }
            else if (editorElement.ValidationRules != null && editorElement.ValidationRules.Any())
            {
                foreach (ICondition validationRule in editorElement.ValidationRules.Values)
                {
                    isValidationRuleValid = RunCondition(
                        target.Id,
                        validationRule,
                        true,
                        valueGetter,
                        false
                    );

                    if (!isValidationRuleValid)
                    {
                        break;
                    }
                }
            }

            return isValidationRuleValid;
        }

        /// <summary>
        /// Stops at the first invalid element; a form in no-production mode is always valid.
        /// </summary>
        public bool IsValid(FormModel model)
        {
            if (model.IsInNoProduction)
            {
                return true;
            }

            foreach (IVisualElement visualElement in model.VisualElements.Values)
            {
                if (!IsValidRecursive(model, visualElement))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only fields and tables are checked; any other element kind passes.
        /// </summary>
        private bool IsValidRecursive(FormModel model, IVisualElement visualElement)
        {
            switch (visualElement)
            {
                case VisualField visualField:
                {
                    if (!IsValid(model, visualField))
                    {
                        return false;
                    }

                    break;
                }
                case VisualTable visualTable:
                {
                    if (!IsValid(model, visualTable))
                    {
                        return false;
                    }

                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// A field marked for external validation is not checked here; its own requirement is
        /// always applied.
        /// </summary>
        private bool IsValid(FormModel model, VisualField field)
        {
            Target target = new Target(field.Id);

            return field.EditorElement.ExternalValidation || IsValid(model, target, field.EditorElement, false);
        }

        /// <summary>
        /// Checks every cell of every row against its column's editor, stopping at the first
        /// failure.
        /// </summary>
        private bool IsValid(FormModel model, VisualTable tableVisual)
        {
            if (!model.Data.Tables.TryGetValue(tableVisual.Id, out Table tableData))
            {
                // Tables that are not currently available shouldn't fail the test
                return true;
            }

            foreach (var row in tableData.Rows)
            {
                foreach (VisualColumn column in tableVisual.Columns.Values)
                {
                    Target target = new Target(tableVisual.Id, row.Id, column.Id);

                    if (!column.EditorElement.ExternalValidation && !IsValid(model, target, column.EditorElement, false))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the condition's result when TryExecute succeeds, and defaultValue otherwise.
        /// </summary>
        public bool RunCondition(string id, ICondition condition, bool defaultValue, IValueGetter valueGetter,
            bool isRequirement)
        {
            return condition.TryExecute(
                valueGetter,
                id,
                isRequirement,
                out bool result
            )
                ? result
                : defaultValue;
        }

        /// <summary>
        /// Resolves an element id to its stored string value, or null when no value exists.
        /// </summary>
        public interface IValueGetter
        {
            string GetStringValueOf(string id);
        }
    }
}
