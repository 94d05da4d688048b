/*
 * Uses the key selected in a source list combo to repoint a target list combo at another list, and
 * clears the target's value if it belonged to a different list. Setup binds the first linker whose
 * id equals FormTargetId. Apply normalizes the source key, asks the dynamic operator to set the
 * target's list id, and then resets the target if needed.
 */
using System;
using System.Collections.Generic;
using Obberio.Models.Dynamic;
using Obberio.Models;
using Obberio.Rendering.Converters;
using Obberio.Rendering.ModelLinkers;
using UIUtilities.Editors.Models;

namespace Obberio.Rendering.Dynamic
{
    public class ValueChangerFromComboAction : IDynamicMapAction
    {

        public ValueChangerFromComboAction(ILinker source, ValueChangerFromCombo changer,
            IDynamicOperator dynamicOperator, IEqualizedListProvider equalizedListProvider)
        {
            Source = source;
            Changer = changer;
            DynamicOperator = dynamicOperator;
            EqualizedListProvider = equalizedListProvider;
        }

        private IEqualizedListProvider EqualizedListProvider { get; set; }
        private IDynamicOperator DynamicOperator { get; set; }
        private ValueChangerFromCombo Changer { get; set; }
        private ILinker Source { get; set; }
        private ILinker Target { get; set; }
        public bool ShouldStopActionsOfSameType { get; set; }

        /// <summary>
        /// Splits "table.column" at the dots into its first two parts. For example, "t1.c2" gives
        /// ("t1", "c2"), "a.b.c" gives ("a", "b"), and an id without a dot gives (id, null).
        /// </summary>
        public static (string targetedId, string columnId) GetColumnAndRowId(string targetId)
        {
            string columnsId = null;
            if (targetId.Contains("."))
            {
                var ids = targetId.Split('.');
                targetId = ids[0];
                columnsId = ids[1];
            }

            return (targetId, columnsId);
        }

        public string GetTargetId()
        {
            return Target?.GetTarget().Id;
        }

        public bool IsAdminConfirmationNeededToApply()
        {
            return false;
        }

        public void Apply(Stack<string> linkerStack, bool shouldOnlyTriggerRowDependentLinkers, string reason = null)
        {
            if (Target == null || Target.EditorElement == null)
                return;

            string newKey = null;
            var listCombo = ConverterManager.Convert<ListComboModel>(Source.SerializedValue);
            if (listCombo != null)
            {
                // The key is lowercased, and spaces and newlines become underscores. For example,
                // "Spare Parts\nA" becomes "spare_parts_a". The key stays null if the source does
                // not convert to a list combo.
                newKey = listCombo.Key?.ToLower().Replace(" ", "_").Replace("\n", "_");
            }

            // A cell target is addressed as "FormTargetId.RowId", while a field uses the bare id.
            // SetListIdTo is called even when newKey is null.
            DynamicOperator.SetListIdTo(
                Target.RowId == null
                    ? Changer.FormTargetId
                    : Changer.FormTargetId + "." + Target.RowId, newKey);

            var targetComboModel = ConverterManager.Convert<ListComboModel>(Target.SerializedValue);
            // The target value is cleared only when a new key exists and differs from the target's
            // current ListId. RefreshValue then carries the change along linkerStack.
            if (targetComboModel != null && targetComboModel.ListId != newKey && newKey != null)
            {
                Target.SerializedValue = null;
                Target.RefreshValue(linkerStack, shouldOnlyTriggerRowDependentLinkers, false);
            }
        }

        public bool Setup(ILinker linker)
        {
            if (Target == null && Changer.FormTargetId == linker.Id)
            {
                Target = linker;
            }

            return false;
        }
    }
}
