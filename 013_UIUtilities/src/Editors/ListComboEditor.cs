using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Peak.Tools;

namespace UIUtilities.Editors
{
    public partial class ListComboEditor : ChoiceEditor<Editors.Models.ListComboModel>
    {
        public ListComboEditor() : base()
        {
            CachedEscapedChoices = new List<EscapedChoice>();
        }

        #region Specific Choice Editors Methods

        protected override void HandleChoiceSelected(Choice selectedChoice)
        {
            // Selection is exclusive. Every choice sharing the tapped key is marked and all others
            // are cleared, so nothing ends up marked when the key is absent from Choices.
            Choices.ForEach(c => c.Selected = c.Key == selectedChoice.Key);

            string[] selectedChoices = Choices.Where(c => c.Selected).Select(c => c.Key).ToArray();
            // If no choice is selected
            if(selectedChoices.Length == 0)
            {
                // Reached only when no choice in Choices has the tapped key. The caption is then
                // used as a second way to find the entry.
                string captionToSelect = selectedChoice.Caption;
                // Pick an other choice with same caption, this could be happen because we are using Caption to filter for field which are in MsSql
                selectedChoice = Choices.FirstOrDefault(c => c.Caption == captionToSelect);

                // if we can't find any choice with such caption show an alert
                if(selectedChoice == null)
                {
                    Alerts.Alert.ShowOk(Properties.Resources.MissingItem, string.Format(Properties.Resources.MissingItemText, captionToSelect));
                    // Returning here leaves Value unchanged and the editor still active.
                    return;
                }
                else
                {
                    selectedChoice.Selected = true;
                }
            }

            if(this.Popover != null)
            {
                this.Popover.CustomInputText = null;
            }

            // Built from the resolved choice, so after a caption fallback both Key and Display
            // come from the substitute choice.
            Value = new Editors.Models.ListComboModel() { ListId = ListId, Key = selectedChoice.Key, Display = selectedChoice.Caption };
            BoundElementLinker.TranslatedValues = selectedChoice.TranslatedCaptions;
            OnResign(closeKeyboard: false);
        }

        protected override string GetCustomInputPlaceholder()
        {
            return Properties.Resources.Search;
        }

        protected override FontAwesomeIcon GetCustomInputIcon()
        {
            return Fa.Solid.Magnifyingglass;
        }

        protected override void HandleCustomInputChanged(string customValue)
        {
            if(string.IsNullOrEmpty(customValue))
            {
                // An empty search text restores the full, unfiltered list.
                Popover.Populate(Choices);
            }
            else
            {
                Popover.Populate(SearchChoices(customValue));
            }
        }

        public string ListId { get; set; }
        public override string ShownValue => Cell.Value;

        #endregion

        #region Cache Methods

        private partial class EscapedChoice : EscapedItem
        {
            public EscapedChoice(string key, string caption) : base(caption)
            {
                Key = key;
            }

            public string Key { get; set; }
        }

        /// <summary>
        /// Kept in step with the base choice list only through AddChoice and ClearChoices; any
        /// other change to Choices leaves this cache stale.
        /// </summary>
        private List<EscapedChoice> CachedEscapedChoices { get; set; }

        #endregion

        #region Private Methods

        protected override void HandleNASelected()
        {
            throw new System.NotImplementedException();
        }

        protected override void UpdateChoiceSelection()
        {
            if (Value != null)
            {
                Choices.ForEach(c => c.Selected = c.Key == Value.Key);
            }
            else
            {
                Choices.ForEach(c => c.Selected = false);
            }
        }

        protected override string GetCustomInputValue()
        {
            return null;
        }

        public override void RefreshValueInUI(bool animated = true)
        {
            // For FormulaViewer or LayoutFormView method RefreshValueInUI is called without the initialization of the Cell, we abort because these classes doesn't use this method.
            if(Cell == null)
            {
                return;
            }

            // Checked in order: no value clears the cell, an unknown key shows the stored Display,
            // a translation wins over the caption.
            if(Value == null)
            {
                Cell.Value = null;
                return;
            }

            // We search a choice in the Choices list from the Key of the currently selected Value.
            Choice choice = Choices.FirstOrDefault(c => c.Key == Value.Key);

            // If the choice is null (This could be happen if the user can't use one of the option in the Choices) we use the Value data to display the information that was send from C# level.
            if(choice == null)
            {
                Cell.Value = Value.Display;
                return;
            }

            // TranslatedLanguage is a member of BoundElementLinker (since the action is always linked to a FormBoundElement) and is settled by the FormBoundElement when changing the form language
            // When the choice is not null, it means that we can find an iteration in the Choices list that has the same Key than our selected Value
            // if the TranslatedLanguage of the current user language is found in the TranslatedCaptions list of the choice, it means we have a special caption for this language (and so displaying the Caption in the editor would result in a language mixed form) then we display that caption
            if(TranslatedLanguage != null && choice.TranslatedCaptions != null && choice.TranslatedCaptions.TryGetValue(TranslatedLanguage, out string translatedCaption))
            {
                Cell.Value = translatedCaption;
            }
            // else at least you the the Caption.
            else
            {
                Cell.Value = choice.Caption;
            }
        }

        public override void ClearChoices()
        {
            base.ClearChoices();
            CachedEscapedChoices.Clear();
        }

        public override void AddChoice(string key, string caption, Dictionary<string, string> translatedCaptions = null)
        {
            base.AddChoice(key, caption, translatedCaptions);
            CachedEscapedChoices.Add(new EscapedChoice(key, caption));
        }

        #endregion

        #region Search

        private IEnumerable<Choice> SearchChoices(string customValue)
        {
            // If translation isn't supported in current form or we are compiling the form we populate with all Choices as EscapedChoices
            // Else we pass by all Choices and update them with the translated Caption of their current language if any, resulting in EscapedChoices populating (should be the same behaviour than previously)
            IEnumerable<EscapedChoice> escapedChoices = TranslatedLanguage == null ? CachedEscapedChoices : Choices.Select(choice => new EscapedChoice(choice, TranslatedLanguage));

            // The search term is lowercased and stripped of accents before matching.
            IEnumerable<EscapedChoice> matchingChoices = SearchEngine.MultiSearchTerms(customValue.ToLower().RemoveAccents(), escapedChoices).Cast<EscapedChoice>();
            // Matches are mapped back by Key, so the result keeps the order of Choices and
            // includes every choice sharing a matched key.
            HashSet<string> matchedKeys = new HashSet<string>(matchingChoices.Select(result => result.Key));
            return Choices.Where(choice => matchedKeys.Contains(choice.Key));
        }

        #endregion
    }
}
