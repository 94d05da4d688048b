/*
 * A multi-select variant of the combo popover without Clear or scanner buttons. NA moves from the
 * list into the top bar, and a Done button dismisses the popover. The custom-text row gets a
 * right-docked checkbox icon whose state follows focus and text, and tapping it toggles the state.
 * List rows use a custom cell that shows a checkbox beside the caption and takes its initial state
 * from Model.Selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Peak.Tools;
using UIUtilities.Workspace;

namespace UIUtilities.Editors
{
    public class ComboPopoverMultiSelect : ComboPopover
    {
        public static class MultiConstants
        {
            public const int UIBarButtonItemFontSize = 17;
            public const float CheckMarkSize = 30;
            public const float CheckMarkHorizontalMargin = 10;
            public const float CheckMarkWidth = 50;
            public const float UncheckCheckmarkAdditionnalRightMargin = 3;
            public const float TopBarBottomMargin = 10;
            public const float TopBarButtonVerticalMargin = 3;
        }

        /// <summary>
        /// Backing field for CustomInputChecked. Its setter also swaps the checkbox icon.
        /// </summary>
        private bool _customInputChecked = false;

        /// <summary>
        /// Always passes false for showClear and showScanner, so this variant never builds those
        /// buttons.
        /// </summary>
        public ComboPopoverMultiSelect(double popoverWidth, bool showNA, bool showCustomInput, float? popoverHeight, bool shouldValidateMissingTranslation)
            : base(popoverWidth, showNA, showCustomInput, popoverHeight, false, false, shouldValidateMissingTranslation)
        {
            if (ShowCustomInput)
            {
                DockPanel.SetDock(CustomInputIcon, Dock.Right);
                // Any text edit recomputes the checkbox from the text, and gaining focus forces it
                // checked.
                CustomInputChanged += text => HandleCustomInputEditingChanged(false);
                CustomInput.GotFocus += (s, e) => HandleCustomInputEditingChanged(true);

                SetCustomInputPlaceholderIcon(Fa.Regular.Square, UIConstants.PlaceholderColor, new Thickness(0));
                CustomInputIcon.BindTapEvent(ToggleCustomInput);

                CustomInput.SetRightMargin(10);
                // Narrower than the base class's popoverWidth - 20, to leave room for the
                // right-docked checkbox icon.
                CustomInput.Width = popoverWidth - 50;
            }

            // NA is offered only as this top-bar button, because the Populate override below never
            // adds an NA row.
            if (ShowNA)
            {
                NAButton = new BasicButton(Properties.Resources.NA);
                NAButton.Tapped += _ => OnNASelected();
                SetTopBarButtonStyle(NAButton);
                TopBarContainer.AddChild(NAButton.Element, Dock.Left);
            }

            ConfirmButton = new BasicButton(Properties.Resources.Done);
            ConfirmButton.Tapped += _ => Dismiss();
            SetTopBarButtonStyle(ConfirmButton);
            TopBarContainer.AddChild(ConfirmButton.Element, Dock.Right);
        }

        private BasicButton NAButton { get; set; }
        private BasicButton ConfirmButton { get; set; }
        /// <summary>
        /// Checked shows a black square-check icon; unchecked shows an empty square in the
        /// placeholder color.
        /// </summary>
        private bool CustomInputChecked { get => _customInputChecked; set { _customInputChecked = value; if (_customInputChecked) SetCustomInputPlaceholderIcon(Fa.Regular.Squarecheck, Colors.Black, new Thickness(0)); else SetCustomInputPlaceholderIcon(Fa.Regular.Square, UIConstants.PlaceholderColor, new Thickness(0)); } }

        /// <summary>
        /// The text is cleared after any focus change, so the box starts empty whether the checkbox
        /// was just checked or unchecked.
        /// </summary>
        private void ToggleCustomInput()
        {
            CustomInputChecked = !CustomInputChecked;
            if (CustomInputChecked)
                CustomInput.Focus();
            CustomInput.Text = null;
        }

        /// <summary>
        /// For example, focusing the box checks it, typing "x" keeps it checked, and deleting back
        /// to "" unchecks it.
        /// </summary>
        private void HandleCustomInputEditingChanged(bool forceCheckMark)
        {
            if (forceCheckMark || !string.IsNullOrEmpty(CustomInput.Text))
                CustomInputChecked = true;
            else
                CustomInputChecked = false;
        }

        /// <summary>
        /// Passes the choices through without prepending the NA row that the base class adds.
        /// </summary>
        public override void Populate(System.Collections.Generic.IEnumerable<Choice> choices) => ListController.Populate(choices);

        protected override ITextListController<Choice> CreateTextListController()
        {
            // The list width is the content width truncated to an int.
            return new TextListController<Cell, Choice>((int)Content.Width, 45);
        }

        /// <summary>
        /// Rebuilds the base text cell's layout as a DockPanel inside Border, with the caption
        /// docked left and a checkbox button docked right.
        /// </summary>
        public class Cell : TextCell<Choice>
        {
            public Cell()
            {
                TextContainer = new DockPanel();
                TextContainer.LastChildFill = false;

                ComboCheckMark = new BasicButton();
                ComboCheckMark.IconSize = CellFontSize;
                ComboCheckMark.ForegroundColor = CellLabelTextColor;
                ComboCheckMark.BackgroundColor = Colors.Transparent;
                ComboCheckMark.Icon = Fa.Regular.Square;
                ComboCheckMark.Margin = GetComboCheckMargin(Checked);
                TextContainer.AddChild(ComboCheckMark.Element, Dock.Right);

                // Border's child is cleared before TextBlock is added to the panel, because a WPF
                // element can have only one parent at a time.
                Border.Child = null;
                TextContainer.AddChild(TextBlock, Dock.Left);
                Border.Child = TextContainer;


                Tapped += e => OnTapped();
                // When the cell is created, its checkbox is synced from Model.Selected.
                CellCreated += SetModelAndRefreshUI;
            }

            private BasicButton ComboCheckMark { get; set; }
            private DockPanel TextContainer { get; set; }
            private bool _checked;
            /// <summary>
            /// Setting this replaces the margin from GetComboCheckMargin with a plain 10-unit right
            /// margin.
            /// </summary>
            public bool Checked
            {
                get => _checked; set
                {
                    _checked = value;
                    ComboCheckMark.Icon = value ? Fa.Regular.Squarecheck : Fa.Regular.Square;
                    ComboCheckMark.Margin = new Thickness() { Right = 10 };
                }
            }

            /// <summary>
            /// A selected checkbox gets margins of (10, 0, 10, 0). An unselected one gets 13 on the
            /// right.
            /// </summary>
            private Thickness GetComboCheckMargin(bool selected)
            {
                var checkMarkMargin = new Thickness(MultiConstants.CheckMarkHorizontalMargin, 0, MultiConstants.CheckMarkHorizontalMargin, 0);
                checkMarkMargin.Right += selected ? 0 : MultiConstants.UncheckCheckmarkAdditionnalRightMargin;
                return checkMarkMargin;
            }

            public void SetModelAndRefreshUI()
            {
                ComboCheckMark.IconSize = CellFontSize;
                ComboCheckMark.ForegroundColor = CellLabelTextColor;
                ComboCheckMark.BackgroundColor = Colors.Transparent;
                Checked = Model.Selected;
            }

            /// <summary>
            /// A tap toggles only the cell's own Checked flag and does not write Model.Selected
            /// here.
            /// </summary>
            protected void OnTapped()
            {
                Checked = !Checked;
            }
        }
    }
}
