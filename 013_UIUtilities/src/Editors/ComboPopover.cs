/*
 * Builds a popover whose content is a vertical DockPanel: a dark top bar, an optional custom-text
 * row with an underline, and then the choice list. It turns UI actions into its events: list taps
 * raise ChoiceSelected or NASelected, text edits raise CustomInputChanged, and the Clear button
 * raises ClearSelected. CreateChoicesList must run before Populate, SetChoices or
 * HasMissingTranslation, because ListController is null until it does. When NA is shown, it
 * appears as an extra first row whose key is null. The scanner button dismisses the popover and
 * reports the scanned text as a selected choice.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Peak.Tools;
using UIUtilities.Alerts;
using UIUtilities.Workspace;

namespace UIUtilities.Editors
{
    public class ComboPopover
    {
        public static class Constants
        {
            public const float ChoiceCellTextHorizontalMargin = 15;
            public static readonly int ChoiceCellFontSize = 20;
        }

        private static class PopoverConstants
        {
            /// <summary>
            /// The NA row is identified only by a null key, so any choice with a null Key is
            /// reported through NASelected rather than ChoiceSelected.
            /// </summary>
            public const string NAValue = null;
            public const float CellHeight = 44;
            public const float VerticalCellMargin = 9;
            public const int MaxPopoverRowVisible = 10;
        }

        /// <summary>
        /// With no popoverHeight, the content can grow from 44 to 440. A given height pins
        /// MinHeight and MaxHeight to the same value.
        /// </summary>
        public ComboPopover(double popoverWidth, bool showNA, bool showCustomInput, float? popoverHeight, bool showClear, bool showScanner, bool shouldValidateMissingTranslation)
        {
            ShowNA = showNA;
            ShowCustomInput = showCustomInput;
            ShowClear = showClear;
            ShouldValidateMissingTranslation = shouldValidateMissingTranslation;

            // LastChildFill makes the last child added, the list from CreateChoicesList, take up
            // the space left below the top-docked rows.
            Content = new DockPanel()
            {
                MinHeight = popoverHeight ?? 44,
                MaxHeight = popoverHeight ?? 440,
                Width = popoverWidth,
                LastChildFill = true
            };
            Popover = new Popover(Content);
            // Relays the inner popover's dismissal to this class's Dismissed event, which may have
            // no subscribers.
            Popover.Dismissed += () => Dismissed?.Invoke();

            // With LastChildFill off, the right-docked Clear button and the left-docked scanner
            // button stay at their edges instead of stretching across the bar.
            TopBarContainer = new DockPanel()
            {
                LastChildFill = false,
                Background = new SolidColorBrush(UIUtilities.Popover.Constants.BrokenBlack)
            };
            Content.AddChild(TopBarContainer, Dock.Top);

            // The text box width is popoverWidth - 20 to allow for the container's 10-unit left
            // and right margins; for example, a width of 300 gives a 280-wide box.
            if (ShowCustomInput)
            {
                CustomInputContainer = new DockPanel() { Margin = new Thickness(10, 0, 10, 0) };
                Content.AddChild(CustomInputContainer, Dock.Top);

                CustomInputIcon = new Border();
                CustomInputContainer.AddChild(CustomInputIcon, Dock.Left);

                CustomInput = new BasicTextBox();
                CustomInput.LineHeight = 44;
                CustomInput.Height = 44;
                CustomInput.Width = popoverWidth - 20;
                CustomInput.FontSize = Constants.ChoiceCellFontSize;
                CustomInput.Foreground = new SolidColorBrush(UIConstants.GridContent.TextColor);
                CustomInput.PlaceholderText = Properties.Resources.Other;
                // Every text change reports the box's full current text.
                CustomInput.TextChanged += (s, e) => OnCustomInputChanged(CustomInput.Text);
                CustomInput.VerticalContentAlignment = VerticalAlignment.Center;
                CustomInput.Margin = new Thickness(0);
                CustomInput.HorizontalAlignment = HorizontalAlignment.Left;
                CustomInput.BorderThickness = new Thickness(0);
                CustomInputContainer.AddChild(CustomInput, Dock.Left);

                // A 2-unit bottom line in black at alpha 20 separates the custom-text row from the
                // list.
                CustomInputBorder = new Border();
                CustomInputBorder.BorderThickness = new Thickness(0, 0, 0, 2);
                CustomInputBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(20, 0, 0, 0));
                CustomInputBorder.Width = popoverWidth;
                Content.AddChild(CustomInputBorder, Dock.Top);
            }

            if (ShowClear)
            {
                ClearButton = new BasicButton(Properties.Resources.Clear);
                ClearButton.Tapped += _ => ClearSelected.Execute();
                SetTopBarButtonStyle(ClearButton);
                TopBarContainer.AddChild(ClearButton.Element, Dock.Right);
            }

            if (showScanner)
            {
                ScannerButton = new BasicButton();
                SetTopBarButtonStyle(ScannerButton);
                ScannerButton.IconSize = 20;
                ScannerButton.Icon = Fa.Solid.Qrcode;
                // The popover is dismissed before scanning starts. The scan callback builds a
                // Choice with Caption and Key both set to the scanned text, which ComboEditor then
                // matches by key or by caption.
                ScannerButton.Tapped += async button =>
                {
                    Popover.Dismiss(false);
                    var cameraPhotoTaker = new PhotoTaker();
                    cameraPhotoTaker.ScanCode((text) => ChoiceSelected.Execute(new Choice() { Caption = text, Key = text }));
                };
                TopBarContainer.AddChild(ScannerButton.Element, Dock.Left);
            }
        }

        public event Action<Choice> ChoiceSelected;
        public event Action ClearSelected;
        public event Action Dismissed;
        public event Action NASelected;
        public event Action<string> CustomInputChanged;

        protected bool ShowClear { get; }
        protected bool ShowCustomInput { get; }
        protected bool ShowNA { get; }
        protected DockPanel TopBarContainer { get; }
        protected DockPanel CustomInputContainer { get; }
        protected BasicTextBox CustomInput { get; }
        protected Border CustomInputIcon { get; }
        protected Border CustomInputBorder { get; }
        private BasicButton ClearButton { get; set; }
        private BasicButton ScannerButton { get; set; }

        private Popover Popover { get; }
        private bool ShouldValidateMissingTranslation { get; }
        protected DockPanel Content { get; }
        protected ITextListController<Choice> ListController { get; set; }

        /// <summary>
        /// Both accessors tolerate a missing custom-text row: the getter returns null and the
        /// setter does nothing.
        /// </summary>
        public string CustomInputPlaceholder { get => CustomInput?.PlaceholderText; set { if (CustomInput != null) CustomInput.PlaceholderText = value; } }
        public virtual string CustomInputText { get => CustomInput?.Text; set { if (CustomInput != null) CustomInput.Text = value; } }

        /// <summary>
        /// Creates the list through the overridable factory and routes its selections into
        /// HandleCellSelected. The list's element is appended last to Content so that LastChildFill
        /// gives it the remaining height.
        /// </summary>
        public void CreateChoicesList()
        {
            ListController = CreateTextListController();
            ListController.CellSelected += HandleCellSelected;

            ListController.CellFontSize = ComboPopover.Constants.ChoiceCellFontSize;
            ListController.TextMaxHeight = 23;
            ListController.ShouldValidateMissingTranslation = ShouldValidateMissingTranslation;

            Content.Children.Add(ListController.MainElement);
        }

        /// <summary>
        /// A null icon is ignored. The icon is drawn at the choice font size of 20.
        /// </summary>
        public void SetCustomInputPlaceholderIcon(FontAwesomeIcon icon, Color placeholderColor, Thickness iconOffset = new Thickness())
        {
            if (icon == null)
                return;

            CustomInputIcon.SetIcon(icon, iconSize: ComboPopover.Constants.ChoiceCellFontSize, foregroundColor: placeholderColor, iconOffset: iconOffset);
        }

        protected void OnCustomInputChanged(string text) => CustomInputChanged.Execute(text);

        /// <summary>
        /// Shared styling for top-bar buttons, also used by the multi-select subclass.
        /// </summary>
        protected void SetTopBarButtonStyle(BasicButton button)
        {
            button.CornerRadius = new CornerRadius(0);
            button.IconSize = 17;
            button.ForegroundColor = Colors.White;
            button.BackgroundColor = Colors.Transparent;
            button.Margin = new Thickness(6, 3, 6, 13);
        }

        /// <summary>
        /// A null sequence is ignored and leaves the current list as it is.
        /// </summary>
        public void SetChoices(System.Collections.Generic.IEnumerable<Choice> choices)
        {
            if (choices == null)
                return;

            Populate(choices);
        }

        /// <summary>
        /// With NA shown, choices [A, B] are populated as [NA, A, B], where the NA row has a null
        /// key.
        /// </summary>
        public virtual void Populate(System.Collections.Generic.IEnumerable<Choice> choices)
        {
            if (ShowNA)
                choices = new[] { new Choice() { Caption = Properties.Resources.NA, Key = PopoverConstants.NAValue } }.Concat(choices);

            ListController.Populate(choices);
        }

        /// <summary>
        /// Opens above the rectangle that the callback supplies, aligned to its left.
        /// </summary>
        public void ShowRelativeTo(Func<Rect> calculateRectangle) => Popover.ShowRelativeTo(calculateRectangle, PopoverPosition.Above, PopoverPosition.Left);

        /// <summary>
        /// NA is detected by key rather than by caption, which relies on list choices having
        /// non-null keys.
        /// </summary>
        protected void HandleCellSelected(Choice choice)
        {
            if (choice.Key == PopoverConstants.NAValue)
                OnNASelected();
            else
                ChoiceSelected.Execute(choice);
        }

        protected void OnNASelected() => NASelected.Execute();
        protected virtual ITextListController<Choice> CreateTextListController()
        {
            return new TextListController<TextCell<Choice>, Choice>();
        }
        /// <summary>
        /// Passes the language through unchanged; null is handed to CanTranslate as it is.
        /// </summary>
        public bool HasMissingTranslation(string language = null)
            => !ListController.CanTranslate(language);

        public void Dismiss()
        {
            Popover.Dismiss(true);
        }
    }
}
