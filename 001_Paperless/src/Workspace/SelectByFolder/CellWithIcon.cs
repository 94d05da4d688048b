/*
 * Draws one folder-browser row for a CellView: a horizontal stack of a square icon box and a
 * label, with thin top and bottom borders over it and an activity overlay that can cover the
 * stack. Setting Model copies the cell's text, weight and icon into these controls and subscribes
 * to the cell's tap event. Multi cells swap their icon when toggled, so each tap on one redraws
 * the icon from the model.
 */
namespace Obberio.Workspace.SelectByFolder
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using UIUtilities;
    using UIUtilities.Containers;
    using UIUtilities.Workspace;

    /// <summary>
    /// Represents a row in a folder browse table view.
    /// Displays an icon indicating the status of the cell and a text label.
    /// </summary>
    public class CellWithIcon : ListControllerCell<CellView>
    {
        /// <summary>
        /// Rows built without arguments are selectable.
        /// </summary>
        public CellWithIcon() : this(true)
        {
        }

        public CellWithIcon(bool selectable) : base(Color.FromRgb(204, 204, 204), selectable)
        {
            this.Height = CellView.Constants.CellHeight;
            // Alpha 50 of 255 gives black at about 20% opacity, a faint divider line.
            this.BottomBorder = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 1),
                BorderBrush = new SolidColorBrush(Color.FromArgb(50, 00, 00, 00))
            };
            this.AddChild(this.BottomBorder, 0, 0, int.MaxValue, int.MaxValue, 2);

            // The top border starts hidden, so stacked rows show only their bottom dividers until
            // ShowBorders is called.
            this.TopBorder = new Border
            {
                BorderThickness = new Thickness(0, 1, 0, 0),
                BorderBrush = new SolidColorBrush(Color.FromArgb(50, 00, 00, 00)),
                Visibility = Visibility.Hidden
            };
            this.AddChild(this.TopBorder, 0, 0, int.MaxValue, int.MaxValue, 2);

            this.IconContainer = new Border
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Width = this.Height
            };
            this.LabelTitle = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = CellView.Constants.LabelFontSize,
            };
            this.Container = new StackPanel
            {
                Orientation = Orientation.Horizontal
            };
            this.Container.Children.Add(this.IconContainer);
            this.Container.Children.Add(this.LabelTitle);
            this.Children.Add(this.Container);

            // The overlay is built once here but is only placed over the row in
            // ShowActivityOverlay.
            this.ActivityOverlay = ActivityOverlay.CreateClearAndBlackActivity();
            this.ActivityOverlay.ActivityIndicatorSize = 20;

            this.Cursor = Cursors.Hand;
        }

        private Border BottomBorder { get; }

        private Border TopBorder { get; }

        private StackPanel Container { get; }

        private ActivityOverlay ActivityOverlay { get; }

        private TextBlock LabelTitle { get; }

        private Border IconContainer { get; }

        public override CellView Model
        {
            get => base.Model;
            set
            {
                base.Model = value;
                this.LabelTitle.Text = value.Text;
                this.TextBold = this.Model.TextBold;
                this.IconContainer.SetIcon(value.Icon, value.IconSize, value.IconColor, value.IconMargins);
                // Taps on the model reach HandleTapped through this subscription.
                value.CellTapped += HandleTapped;
            }
        }

        public bool TextBold
        {
            // Bold means SemiBold here; any other weight reads as false.
            get => this.LabelTitle.FontWeight == FontWeights.SemiBold;
            set => this.LabelTitle.FontWeight = value ? FontWeights.SemiBold : FontWeights.Normal;
        }

        private void HandleTapped()
        {
            // Multi.OnCellTapped sets Checked before raising the base event, so by the time this
            // runs the model already holds the new icon and margins.
            if (Model is CellView.Multi)
            {
                RefreshIcon();
            }
        }
        public void RefreshIcon()
        {
            this.IconContainer.SetIcon(Model.Icon, Model.IconSize, Model.IconColor, Model.IconMargins);
        }

        public void ShowBorders()
        {
            // Both borders fade in over 0.25 seconds, which also reveals the top border hidden at
            // construction.
            WpfAnimation.AnimateVisibility(0.25, this.BottomBorder, Visibility.Visible);
            WpfAnimation.AnimateVisibility(0.25, this.TopBorder, Visibility.Visible);
        }

        public void HideBorders()
        {
            WpfAnimation.AnimateVisibility(0.25, this.BottomBorder, Visibility.Collapsed);
            WpfAnimation.AnimateVisibility(0.25, this.TopBorder, Visibility.Collapsed);
        }

        public void ShowActivityOverlay()
        {
            // The overlay covers the icon and label stack, not the borders.
            this.ActivityOverlay.Show(this.Container);
        }

        public void HideActivityOverlay()
        {
            this.ActivityOverlay.Hide();
        }
    }
}
