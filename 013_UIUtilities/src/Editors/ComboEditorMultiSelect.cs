/*
 * Turns a combo editor into a multi-selection editor. Each tapped choice flips its Selected flag,
 * and Value is rebuilt as a ComboModel from every selected key plus the popover's custom text.
 * RefreshValueInUI reads that Value back and lists the matching captions in the cell.
 */
using System.Collections.Generic;
using System.Linq;
using UIUtilities.Editors.Models;

namespace UIUtilities.Editors
{
    public class ComboEditorMultiSelect : ComboEditor
    {
        protected override void HandleChoiceSelected(Choice selectedChoice)
        {
            // Selection state lives on the Choice objects, so Value is recomputed from all of them
            // rather than by adding or removing one key.
            selectedChoice.Selected = !selectedChoice.Selected;
            Value = GetSelection();
        }

        protected override void HandleCustomInputChanged(string customValue)
        {
            Value = GetSelection();
        }

        private ComboModel GetSelection()
        {
            var selectionKeys = Choices.Where(c => c.Selected).Select(c => c.Key).ToArray();
            // Empty custom text is stored as null, so an empty entry and no entry give equal
            // models.
            var customInput = string.IsNullOrEmpty(Popover.CustomInputText) ? null : Popover.CustomInputText;
            return new ComboModel(selectionKeys, customInput);
        }

        public override void RefreshValueInUI(bool animated = true)
        {
            if (Cell == null)
                return;

            if (Value == null)
            {
                Cell.Value = null;
                return;
            }
            
            var valuesToShow = new List<string>();

            // A ComboModel marked NA enumerates as nothing, so it shows no captions; keys in Value
            // that match no choice are skipped.
            var selectedChoices = Choices.Where(c => Value.Contains(c.Key));
            if (TranslatedLanguage == null)
            {
                valuesToShow.AddRange(selectedChoices.Select(c => c.Caption));
            }
            else
            {
                valuesToShow.AddRange(selectedChoices.Select(c =>
                {
                    // Falls back to the plain Caption when there is no translation table or no
                    // entry for the language.
                    return c.TranslatedCaptions != null && c.TranslatedCaptions.TryGetValue(TranslatedLanguage, out var caption) ? caption : c.Caption;
                }));
            }

            Cell.Value = ComboFormatter.GetStringValue(Value, valuesToShow);
        }

        protected override ComboPopover CreateComboPopover()
        {
            var comboPopoverMultiSelect = new ComboPopoverMultiSelect(GetPopoverWidth() + 30d + 10d, ShowNA, AllowCustomInput, PopoverHeight, ShouldValidateMissingTranslation);
            // The choices list is built before the popover is returned, so callers receive it
            // populated.
            comboPopoverMultiSelect.CreateChoicesList();
            return comboPopoverMultiSelect;
        }

        private static class Constants
        {
            public const float PopoverMinimumWidth = 100;
            public const float PopoverMinimumWidthWithCustomInput = 200;
        }
    }
}
