/*
 * Lists language codes and reports the user's choice. Populate turns each code into a display
 * item, tapping a cell calls Select, and assigning SelectedLanguage raises LanguageSelected with
 * the value and whether it is non-null. Assigning the selection does not mark any cell, so
 * SetupSelectionUI must be called to highlight the cell that matches, with null treated as
 * "default".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Peak.Tools;
using Obberio.Properties;
using UIUtilities.Workspace;

namespace Obberio.Workspace
{
    public class LanguageSelectionController : StackPanel
    {
        public static class Constants
        {
            public const int CellBuffer = 1;
            public const int MaxVisibleCell = 8;
            public const float ModalWidth = 500;
            public const float CellHeight = 63;
            /// <summary>
            /// Upper bound for the list height used by SetupView.
            /// </summary>
            public const double ListHeight = 300;
        } // Constants

        public event Action<string, bool> LanguageSelected;

        public ListController<LanguageEscapedItem> ListController { get; private set; }
        public string UserPreferredFormLanguage { get; set; }

        private string _selectedLanguage;
        public string SelectedLanguage {
            get { return _selectedLanguage; }
            set
            {
                _selectedLanguage = value;
                // Null means no preferred form language was chosen, and the flag tells listeners
                // which case applies.
                var userHasSetFormPreferredLanguage = value != null;
                LanguageSelected.Execute(_selectedLanguage, userHasSetFormPreferredLanguage);
            }
        }

        public LanguageSelectionController()
        {
            ListController = new ListController<ListControllerCellLanguage, LanguageEscapedItem>(Constants.ModalWidth, Constants.CellHeight);
            ListController.CellSelected += (LanguageEscapedItem language) =>
            {
                Select(language.Language);
            };
            Children.Add(ListController);
        }

        private void SetupView(int languageCount)
        {
            // Each cell is 63 high, so 3 languages give 189, while 8 give 504, which is capped to
            // 300.
            ListController.Height = Math.Min(Constants.ListHeight, languageCount * Constants.CellHeight);
        }

        private IEnumerable<ListControllerCellLanguage> GetLanguageCells()
        {
            return ListController.VisualChildren.OfType<ListControllerCellLanguage>();
        }

        public void Populate(string[] languageCodes)
        {
            if(languageCodes == null)
            {
                // A null array leaves the list contents and the height unchanged.
                return;
            }

            SetupView(languageCodes.Length);

            var escapedItems = new List<LanguageEscapedItem>();
            escapedItems.AddRange(languageCodes.Select((languageCode) =>
            {
                if (languageCode == "default")
                {
                    // "default" gets the localised label, or an empty string when that resource is
                    // null.
                    return new LanguageEscapedItem("default", Obberio.Properties.Resources.DefaultLanguage ?? "");
                }

                var languageName = PeakLanguages.ResourceManager.GetString(languageCode);
                // A code shows as "Name (code)" only if it is a valid language and has a resource
                // name; otherwise the bare code is shown.
                return (PeakCultureInfo.ValidLanguages.Any(l => l == languageCode) && languageName != null)
                    ? new LanguageEscapedItem(languageCode, $"{languageName} ({languageCode})")
                    : new LanguageEscapedItem(languageCode, languageCode);
            }));
            ListController.Populate(escapedItems);
        }

        public void SetupSelectionUI()
        {
            foreach (var languageCell in GetLanguageCells())
            {
                // A null selection marks the "default" cell.
                languageCell.Selected = languageCell.Model.Language == (SelectedLanguage ?? "default");
            }
        }

        public void Select(string language)
        {
            SelectedLanguage = language;
        }

    } // LanguageSelectionController
}
