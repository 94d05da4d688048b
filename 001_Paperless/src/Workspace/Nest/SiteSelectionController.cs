/*
 * Shows a modal list of the current user's companies as checkable sites, with a separate
 * select-all row, and on import passes the ids of the checked sites to the caller's callback and
 * closes the modal. Each row cell and its SiteItem mirror each other: a click toggles the cell,
 * the cell writes Model.Selected, and the item's SelectionChanged delegate notifies both the
 * controller's handlers and the cell. Equality guards in both Selected setters stop this round
 * trip after one pass. The OtherSiteDeselected flag lets a single unchecked site clear the
 * select-all box without the select-all handler unchecking every other site.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Peak.Tools;
using UIUtilities;
using Alerts = UIUtilities.Alerts;
using static Obberio.Models.User;
using UIUtilities.ModalManagement;
using UIUtilities.Workspace;

namespace Obberio.Workspace.Nest
{
    public class SiteSelectionController : DockPanel
    {
        #region Constructors
        public SiteSelectionController(Action<IEnumerable<string>> propagationCallback)
        {
            PropagationCallback = propagationCallback;
            SiteListController = CreateListController();

            SiteItems = new List<SiteItem>();
            // The select-all item has an empty site id and is kept out of SiteItems, so it is
            // never listed, never reset by HandleSelectAll and never among the imported ids.
            SiteItem allSiteItem = new SiteItem(Properties.Resources.SelectAll, string.Empty);
            allSiteItem.SelectionChanged += HandleSelectAll;

            // The select-all cell is built here rather than by the list controller; assigning
            // Model hooks the cell's UpdateValue onto the item next to HandleSelectAll.
            SelectAllCell = new SiteListControllerCell();
            SelectAllCell.Model = allSiteItem;

            // One SiteItem per company of the current workspace user, in that collection's order;
            // with no companies the list is empty and import passes an empty sequence.
            foreach (Company company in ApplicationProvider.Instance.CurrentWorkspaceManager.User.Companies)
            {
                SiteItem siteItem = new SiteItem(company.Name, company.Id);
                siteItem.SelectionChanged += HandleSiteSelected;
                SiteItems.Add(siteItem);
            }

            SiteListController.Populate(SiteItems);
            InitializeUI();
        }
        #endregion

        #region Properties
        private SiteListControllerCell SelectAllCell { get; set; }
        private ListController<SiteItem> SiteListController { get; set; }
        private List<SiteItem> SiteItems { get; set; }
        /// <summary>
        /// True only while HandleSiteSelected clears the select-all cell, telling HandleSelectAll
        /// to ignore the false that this produces.
        /// </summary>
        private bool OtherSiteDeselected { get; set; }

        private Action<IEnumerable<string>> PropagationCallback { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Checking select-all sets every site item to true, and each item that changes updates its
        /// own cell through its delegate. When the flag is set, the call comes from a single site
        /// being unchecked, so it returns and the other sites keep their state.
        /// </summary>
        private void HandleSelectAll(bool selected)
        {
            if (OtherSiteDeselected)
            {
                return;
            }

            foreach (SiteItem siteItem in SiteItems)
            {
                siteItem.Selected = selected;
            }
        }

        /// <summary>
        /// Example: with three sites checked, unchecking the second sets the flag and clears the
        /// select-all cell, which sets the select-all item to false and calls
        /// HandleSelectAll(false); that returns early, so sites one and three stay checked.
        /// Checking a site does nothing here.
        /// </summary>
        private void HandleSiteSelected(bool selected)
        {
            if (!selected)
            {
                OtherSiteDeselected = true;
                SelectAllCell.Selected = false;
                OtherSiteDeselected = false;
            }
        }

        private void HandleImportTapped()
        {
            // The LINQ query is deferred, so the selection is read when the callback enumerates
            // it, not at this line.
            var selectedSiteIds = SiteItems.
                Where(siteItem => siteItem.Selected).
                Select(siteItem => siteItem.SiteId);

            PropagationCallback.Execute(selectedSiteIds);

            ModalContainer.Instance.HideModal();
        }

        private void HandleCancelTapped()
        {
            ModalContainer.Instance.HideModal();
        }

        private void InitializeUI()
        {
            Background = Brushes.White;
            Width = Constants.ModalWidth;
            Height = Constants.ModalHeight;

            // The bottom border line separates the select-all row from the site list below it.
            var selectAllBorder = new Border()
            {
                BorderBrush = Brushes.DarkGray,
                BorderThickness = new Thickness(0, 0, 0, 1),
                Child = SelectAllCell
            };

            var importCancelContainer = new Grid();
            importCancelContainer.Background = Brushes.White;
            // Five columns: outer spacing, cancel button, a star column that pushes the two
            // buttons apart, import button, outer spacing. The three rows put the buttons in the
            // middle row between two spacing rows.
            importCancelContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Constants.ButtonSpacing) });
            importCancelContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            importCancelContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            importCancelContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            importCancelContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Constants.ButtonSpacing) });

            importCancelContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(Constants.ButtonSpacing) });
            importCancelContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(Constants.ButtonHeight) });
            importCancelContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(Constants.ButtonSpacing) });

            var cancelButton = new BasicButton(Properties.Resources.Cancel);
            cancelButton.Icon = Fa.Solid.Circlexmark;
            cancelButton.BackgroundColor = Alerts.AlertSettings.DefaultConstants.RedButtonBackgroundColor;
            cancelButton.Tapped += (_) => HandleCancelTapped();
            cancelButton.Padding = new Thickness(Constants.ButtonPadding, 0, Constants.ButtonPadding, 0);
            cancelButton.FontSize = 15;

            var importButton = new BasicButton(Properties.Resources.Import);
            importButton.Icon = Fa.Solid.Floppydisk;
            importButton.BackgroundColor = Alerts.AlertSettings.DefaultConstants.NeutralButtonBackgroundColor;
            importButton.Tapped += (_) => HandleImportTapped();
            importButton.Padding = new Thickness(Constants.ButtonPadding, 0, Constants.ButtonPadding, 0);
            importButton.FontSize = 15;

            importCancelContainer.AddChild(cancelButton.Element, 1, 1);
            importCancelContainer.AddChild(importButton.Element, 1, 3);

            this.AddChild(selectAllBorder, Dock.Top);
            this.AddChild(importCancelContainer, Dock.Bottom);
            // The list is added last so the DockPanel, which by default stretches its last child,
            // gives it the space left between the select-all row and the buttons.
            this.AddChild(SiteListController, Dock.Top);
        }

        private ListController<SiteListControllerCell, SiteItem> CreateListController()
        {
            return new ListController<SiteListControllerCell, SiteItem>(Constants.ModalWidth, Constants.SiteRowHeight);
        }
        #endregion

        #region Subclasses
        private class SiteListControllerCell : ListControllerCell<SiteItem>
        {
            #region Constructors
            public SiteListControllerCell()
            {
                Background = Brushes.Transparent;
                MaxWidth = SiteSelectionController.Constants.ModalWidth;
                Height = SiteSelectionController.Constants.SiteRowHeight;

                // Columns are a left margin, the checkbox, the name and a star filler that takes
                // the rest of the row.
                ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Constants.TextMargin) });
                ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                CheckBox = new BasicButton();
                CheckBox.IconSize = Constants.CheckboxSize;
                CheckBox.ForegroundColor = Colors.Black;
                CheckBox.BackgroundColor = Colors.Transparent;
                CheckBox.Icon = Fa.Regular.Square;
                CheckBox.HorizontalAlignment = HorizontalAlignment.Left;

                TextBlock = new TextBlock
                {
                    Margin = new Thickness(Constants.TextMargin),
                    VerticalAlignment = VerticalAlignment.Center,
                    FontSize = Constants.FontSize,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };

                // Re-caps the width whenever the text block resizes, so long site names end in an
                // ellipsis instead of overflowing the modal.
                TextBlock.SizeChanged += (obj, e) =>
                {
                    LimitTextBlockSize();
                };

                this.AddChild(CheckBox.Element, 0, 1);
                this.AddChild(TextBlock, 0, 2);

                // The cell forwards its own changes to its model, which is how a click reaches the
                // SiteItem.
                SelectionChanged += OnSelectionChanged;
            }
            #endregion

            #region Event
            public event Action<bool> SelectionChanged;
            #endregion

            #region Properties
            public override SiteItem Model
            {
                get => base.Model;
                // Unhooks from the previous item before hooking the new one, so a reused cell
                // stops reacting to its old item. Copying Model.Selected raises SelectionChanged,
                // which writes the same value back to the model and stops at the item's equality
                // guard.
                set
                {
                    if (Model != null)
                    {
                        Model.SelectionChanged -= UpdateValue;
                    }

                    base.Model = value;

                    if (value != null)
                    {
                        Model.SelectionChanged += UpdateValue;
                        Selected = Model.Selected;
                        TextBlock.Text = Model.DisplayName;
                    }
                }
            }

            private BasicButton CheckBox { get; set; }
            private TextBlock TextBlock { get; set; }
            private bool _selected;

            public bool Selected
            {
                get
                {
                    return _selected;
                }
                set
                {
                    // Without this guard the cell and its item would keep notifying each other.
                    if (_selected == value)
                    {
                        return;
                    }
                    _selected = value;
                    this.ChangeCheckBoxState(_selected);
                    this.SelectionChanged.Execute(_selected);
                }
            }

            /// <summary>
            /// Shared by every cell, including the select-all cell. A press records the cell and a
            /// release toggles only when that same cell received the press, so pressing one row and
            /// releasing on another toggles neither.
            /// </summary>
            public static SiteListControllerCell CurrentDraggedSelectedCell { get; protected set; }
            #endregion

            #region Methods
            private void UpdateValue(bool value)
            {
                Selected = value;
            }

            private void OnSelectionChanged(bool value)
            {
                if (Model == null)
                {
                    return;
                }

                Model.Selected = value;
            }

            protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
            {
                base.OnPreviewMouseLeftButtonDown(e);

                CurrentDraggedSelectedCell = this;
            }

            protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
            {
                base.OnPreviewMouseLeftButtonUp(e);

                if (CurrentDraggedSelectedCell != this)
                {
                    return;
                }

                CurrentDraggedSelectedCell = null;

                Selected = !Selected;
            }

            private void ChangeCheckBoxState(bool isChecked)
            {
                CheckBox.Icon = isChecked ? Fa.Regular.Squarecheck : Fa.Regular.Square;
            }

            private void LimitTextBlockSize()
            {
                // Example: with a checkbox 20 wide, the cap is 500 - 20 - 10*2 - 10 = 450; a wider
                // text block is fixed at 450 so the character ellipsis shows.
                var maxWidth = SiteSelectionController.Constants.ModalWidth - CheckBox.Element.ActualWidth - Constants.TextMargin * 2 - Constants.CheckboxSpacing;
                TextBlock.MaxWidth = maxWidth;

                if (TextBlock.ActualWidth > TextBlock.MaxWidth)
                {
                    TextBlock.Width = TextBlock.MaxWidth;
                }
            }
            #endregion

            #region Subclasses
            private static class Constants
            {
                public const int TextMargin = 10;
                public const int CheckboxSpacing = 10;
                public const int CheckboxSize = 20;
                public const int FontSize = 18;
            }
            #endregion
        }

        private class SiteItem
        {
            #region Constructors
            public SiteItem(string displayName, string siteId)
            {
                DisplayName = displayName;
                SiteId = siteId;
            }
            #endregion

            #region Properties
            /// <summary>
            /// A plain delegate property, so += in the controller and in the cell combine handlers
            /// on it; setting Selected to its current value raises nothing.
            /// </summary>
            public Action<bool> SelectionChanged { get; set; }
            public string DisplayName { get; set; }
            public string SiteId { get; set; }
            private bool _selected;
            
            public bool Selected
            {
                get
                {
                    return _selected;
                }
                set
                {
                    if (_selected != value)
                    {
                        _selected = value;
                        this.SelectionChanged.Execute(_selected);
                    }
                }
            }
            #endregion
        }

        private static class Constants
        {
            public const int ModalHeight = 500;
            public const int ModalWidth = 500;
            public const int SiteRowHeight = 45;
            public const int ButtonSpacing = 10;
            public const int ButtonHeight = 40;
            public const int ButtonPadding = 40;
        }
        #endregion
    }
}
