/*
 * A bordered control for entering a new tag that switches between a plus button and a text box.
 * Tapping plus sets the editing flag, raises BeginEditing, swaps the button for the focused text
 * box and refreshes a suggestion popover built from SearchTerms. Handlers for text changes, Enter,
 * lost focus and a chosen suggestion lead into UpdateSuggestionsInPopover or EditingComplete.
 * EditingComplete clears the editing flag, raises TagAdded for non-blank text and restores the
 * plus button. IsEditing is the shared state that stops suggestion refreshes outside an edit.
 */
using System;
using Peak.Tools;
using Obberio.Models;
using UIUtilities.Titles;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.Collections.Generic;
using UIUtilities.Workspace;
using System.Linq;
using UIUtilities.TagComponents.Models;

namespace UIUtilities.TagComponents
{
    public class AddTagView : Border
    {
        public event Action BeginEditing;

        public event Action<string> TagAdded;

        public static class Constants
        {
            public const float Margin = 10f;

            public const int NumberOfVisibleItem = 4;

            public const int BorderWidth = 1;

            public static readonly Color BorderColor = Color.FromRgb(200, 200, 200);

            public const float SpaceBetweenTag = 5f;

            public const double Height = 30.0;

            public static readonly Thickness DefaultMargin = new Thickness(5, 5, 0, 0);

            public static readonly Color TagBackgroundColor = Color.FromRgb(240, 240, 215);

            public const int MaxNumberOfCharacters = 35;
        }

        private DockPanel Container { get; }

        protected BasicButton PlusButton { get; }

        protected BasicTextBox NameText { get; }

        public CriteriaType Type { get; private set; }

        /// <summary>
        /// Maps the typed text to the candidate strings shown as suggestions.
        /// </summary>
        public Func<string, IEnumerable<string>> SearchTerms { get; set; }

        private TextListController Suggestions { get; set; }

        private Popover Popover { get; set; }

        /// <summary>
        /// Guards UpdateSuggestionsInPopover so a text change outside an edit, such as ClearText
        /// emptying the box, does not reopen the popover.
        /// </summary>
        private bool IsEditing { get; set; }

        private void HandlePlusTapped(BasicButton button)
        {
            // Set before the refresh below, otherwise its guard would return at once.
            IsEditing = true;
            BeginEditing.Execute();

            PlusButton.Visibility = Visibility.Collapsed;
            // The text is normally empty here, so this usually dismisses any popover left over
            // from an earlier edit.
            UpdateSuggestionsInPopover();
            NameText.Visibility = Visibility.Visible;
            NameText.Focus();
        }

        private void UpdateSuggestionsInPopover()
        {
            if (!IsEditing)
            {
                return;
            }
            var matchingSearchTermResultSet = Enumerable.Empty<EscapedItem>();
            // The border turns red only while the length equals the limit exactly. It goes back to
            // the default colour only if it was red, so any other brush is left alone.
            if (NameText.Text.Length == Constants.MaxNumberOfCharacters)
            {
                BorderBrush = Brushes.IndianRed;
            }
            else if (BorderBrush == Brushes.IndianRed)
            {
                BorderBrush = new SolidColorBrush(Constants.BorderColor);
            }

            if (!string.IsNullOrEmpty(NameText.Text))
            {
                matchingSearchTermResultSet = SearchTerms.Execute(NameText.Text).Select(n => new EscapedItem(n));
            }
            
            if (matchingSearchTermResultSet.Any())
            {
                Suggestions.Populate(matchingSearchTermResultSet.Select(s => s.Item), new []{NameText.Text});
                // Shows at most four rows of 45 units each: 7 matches give 180 and 2 matches give
                // 90.
                Suggestions.Height = Math.Min(Constants.NumberOfVisibleItem, matchingSearchTermResultSet.Count()) * 45;
                // Only the first four items are measured, and the widest is padded by 20.
                Suggestions.Width = matchingSearchTermResultSet.Take(Constants.NumberOfVisibleItem).Max(s => s.Item.MeasureString(20).Width) + 20;
                Popover.UpdateContentSize(Suggestions.Width, Suggestions.Height);
                Popover.ShowRelativeTo(NameText, PopoverPosition.Above, PopoverPosition.Left);
                return;
            }
            // Reached on empty text or when no term matches.
            Popover.Dismiss(true);
        }

        private void SuggestionsCellSelected(KeyCaptionModel model)
        {
            NameText.Text = model.Caption;
            EditingComplete();
        }

        /// <summary>
        /// Runs at Background dispatcher priority, after pending input work. Enter followed by lost
        /// focus can queue two runs, but the first clears the text, so the second raises no
        /// TagAdded. Whitespace-only text adds nothing but is still cleared.
        /// </summary>
        public void EditingComplete() => UIThreadHandler.Post(() =>
            {
                IsEditing = false;
                Popover.Dismiss(true);
                if (!string.IsNullOrWhiteSpace(NameText.Text))
                {

                    TagAdded.Execute(NameText.Text);
                }
                ClearText();
            }, System.Windows.Threading.DispatcherPriority.Background);

        public void ClearText()
        {
            NameText.Text = string.Empty;
            NameText.Visibility = Visibility.Collapsed;
            PlusButton.Visibility = Visibility.Visible;
        }

        private void TextAreaKeyUp(object b, TextChangedEventArgs e) => UpdateSuggestionsInPopover();

        private void OnLostFocus(object o, RoutedEventArgs e) => EditingComplete();

        /// <summary>
        /// Keys other than Enter are ignored; typing is handled by the text-change handler.
        /// </summary>
        private void OnCaptureEnter(object s, System.Windows.Input.KeyEventArgs key)
        {
            if (key.Key == System.Windows.Input.Key.Enter)
            {
                EditingComplete();
            }
        }
    }
}
