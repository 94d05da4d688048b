/*
 * Turns popover events into a ComboModel value and shows that value in the editor's cell. Picking
 * a list choice first clears any custom text, then selects only the matching key and stores it in
 * the model. Custom text clears every selection and becomes the value, NA stores an NA model, and
 * both list picks and NA call OnResign(true). RefreshValueInUI works in the other direction: it
 * resolves the first key's caption, translated when possible, and hands it to ComboFormatter.
 */
using System;
using System.Linq;
using UIUtilities.Editors.Models;

namespace UIUtilities.Editors
{
    public class ComboEditor : ChoiceEditor<ComboModel>
    {
        public override string ShownValue => Cell.Value;

        protected override string GetCustomInputPlaceholder() => Properties.Resources.Other;
        protected override string GetCustomInputValue() => Value?.CustomInput;

        /// <summary>
        /// Custom text and list selections are exclusive, so every choice is deselected first.
        /// Empty or null text sets Value to null rather than to an empty model.
        /// </summary>
        protected override void HandleCustomInputChanged(string customValue)
        {
            foreach (var choice in Choices)
                choice.Selected = false;
            Value = string.IsNullOrEmpty(customValue) ? null : new ComboModel(customValue);
        }

        /// <summary>
        /// The NA value uses the bool constructor of ComboModel instead of a key list, and the
        /// editor resigns straight away.
        /// </summary>
        protected override void HandleNASelected()
        {
            Choices.ForEach(c => c.Selected = false);
            Value = new ComboModel(true);
            OnResign(true);
        }

        /// <summary>
        /// ComboModel is enumerated as a set of keys, so a choice shows as selected exactly when
        /// its key is in the current value.
        /// </summary>
        protected override void UpdateChoiceSelection()
        {
            if (Value != null)
                Choices.ForEach(c => c.Selected = Value.Contains(c.Key));
            else
                Choices.ForEach(c => c.Selected = false);
        }

        /// <summary>
        /// Clears the popover's custom text so a stale custom entry doesn't survive a list pick.
        /// </summary>
        protected override void HandleChoiceSelected(Choice selectedChoice)
        {
            if (Popover != null)
                Popover.CustomInputText = null;

            foreach (var choice in Choices)
                choice.Selected = choice.Key == selectedChoice.Key;

            // If no selection was applied to the choice, we need to force it
            if (Choices.Where(c => c.Selected).Select(c => c.Key).ToArray().Length == 0)
            {
                // Fallback for when no key matched. A scanned code arrives as a Choice whose Key
                // and Caption are both the scanned text, so a scan of "ABC" matches a choice
                // captioned "ABC" even if that choice's key differs.
                var label = selectedChoice.Caption;
                selectedChoice = Choices.FirstOrDefault(c => c.Caption == label);
                if (selectedChoice == null)
                {
                    // With no caption match either, the label becomes custom input when that is
                    // allowed. Otherwise an alert names the missing item and Value is left
                    // unchanged.
                    if (AllowCustomInput)
                    {
                        HandleCustomInputChanged(label);
                        return;
                    }
                    else
                    {
                        Alerts.Alert.ShowOk(Properties.Resources.MissingItem, string.Format(Properties.Resources.MissingItemText, label));
                        return;
                    }
                }
                selectedChoice.Selected = true;
            }

            // Builds the new value from the keys of the selected choices.
            Value = new ComboModel(Choices.Where(c => c.Selected).Select(c => c.Key).ToArray());
            OnResign(true);
        }

        /// <summary>
        /// Does nothing without a cell and clears the cell when Value is null. A caption is
        /// resolved only when there is no custom input and the model holds at least one key, and
        /// only for its first key. A key absent from Choices is shown as the raw key, and a
        /// translated caption is used only when TranslatedLanguage is set and that choice has an
        /// entry for it.
        /// </summary>
        public override void RefreshValueInUI(bool animated = true)
        {
            if (Cell == null)
                return;

            if (Value == null)
            {
                Cell.Value = null;
                return;
            }

            var captions = new System.Collections.Generic.List<string>();
            if (string.IsNullOrEmpty(Value.CustomInput) && Value.Any())
            {
                var key = Value.First();
                var choice = Choices.FirstOrDefault(c => c.Key == key);
                if (choice == null)
                    captions.Add(key);
                else if (TranslatedLanguage != null && choice.TranslatedCaptions != null && choice.TranslatedCaptions.TryGetValue(TranslatedLanguage, out var caption))
                    captions.Add(caption);
                else
                    captions.Add(choice.Caption);
            }
            // The captions list is empty for custom input or an empty model, so the formatter
            // works from the model alone in those cases.
            Cell.Value = ComboFormatter.GetStringValue(Value, captions);
        }
    }
}
