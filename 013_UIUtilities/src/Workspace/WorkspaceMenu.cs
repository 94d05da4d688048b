/*
 * Lays out a top bar as a grid: a 40-high first row holds the left items, a centered title and the
 * right items, and a second row holds slider panels and a top shadow. SetMenuItemContainer
 * attaches a MenuItemContainer whose events then drive the view. On refresh, a side is rebuilt
 * from the container's visible items, and the shadow shows while a slider reports an open height.
 * The title's margin is recomputed whenever the bar or either item strip changes size, keeping the
 * title centered when it fits.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UIUtilities.Workspace
{
    public class WorkspaceMenu : Grid
    {
        private double _titleNaturalWidth;

        public WorkspaceMenu()
        {
            ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
            ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
            ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
            RowDefinitions.Add(new RowDefinition {Height = new GridLength(40)});
            RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            Background = new SolidColorBrush(UIConstants.TopBarColor);
            Title = new Decorator();
            Title.HorizontalAlignment = HorizontalAlignment.Stretch;
            Title.VerticalAlignment = VerticalAlignment.Center;
            // Spans all three columns so it can be centered over the whole bar; the margins set by
            // ResizeTitle keep it clear of the side strips.
            this.AddChild(Title, 0, 0, 1, ColumnDefinitions.Count);
            LeftItemContainer = new StackPanel {Orientation = Orientation.Horizontal};
            this.AddChild(LeftItemContainer, 0, 0);
            RightItemContainer = new StackPanel {Orientation = Orientation.Horizontal};
            // Laid out right to left, so the first right item sits at the bar's right edge and
            // later ones extend inward.
            RightItemContainer.FlowDirection = FlowDirection.RightToLeft;
            this.AddChild(RightItemContainer, 0, 2);
            SizeChanged += ((_, args) => ResizeTitle());

            LeftItemContainer.SizeChanged += (_, args) => ResizeTitle();
            RightItemContainer.SizeChanged += (_, args) => ResizeTitle();

            Shadow = new Border();
            Shadow.Background = new ImageBrush(new System.Windows.Media.Imaging.BitmapImage(new Uri(Peak.Tools.CommonExtensions.ToResourceUri("Images/BlackShadow_TopToBottom.png"))));
            Shadow.VerticalAlignment = VerticalAlignment.Top;
            // Stays hidden until HandleSliderMoved sizes and shows it.
            Shadow.Height = 0;
            Shadow.Opacity = 0;
            this.AddChild(Shadow, 1, 0, 1, Int32.MaxValue, 1);
        }

        private static class Constants
        {
            public const float TopShadowRadius = 20f;
            public const double MenuItemAnimationDuration = 0.3;
            public const double TitleSideSpacing = 10;
        }

        private Decorator Title { get; }
        private StackPanel LeftItemContainer { get; }
        private StackPanel RightItemContainer { get; }
        private MenuComponents.MenuItemContainer CurrentMenuItemContainer { get; set; }
        private UIElement CurrentSubMenuPanel { get; set; }

        private Border Shadow { get; }

        public void SetMenuTitleAndIcon(string title, bool animated, FontAwesomeIcon titleIcon = null)
        {
            var titleWidget = Title.SetCenteredIconAndText(titleIcon, 17, title, 17, Colors.White, TextTrimming.CharacterEllipsis, animated ? 0.6 : 0);
            titleWidget.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity)); // the desired size is not available until a measure is performed.
            // Stored so ResizeTitle can compare the untrimmed width with the space left between
            // the strips.
            _titleNaturalWidth = titleWidget.DesiredSize.Width;
            ResizeTitle();
        }

        private void ResizeTitle()
        {
            // Skips the pass until layout has given the bar a width.
            if (ActualWidth <= 0) return;
            var leftMenuWidth = LeftItemContainer.ActualWidth + Constants.TitleSideSpacing;
            var rightMenuWidth = RightItemContainer.ActualWidth + Constants.TitleSideSpacing;
            var maxWidth = Math.Max(leftMenuWidth, rightMenuWidth);        // adjusted width so it should be in the center.'
            var remainingSpace = ActualWidth - maxWidth * 2;
            // With width 800 and strips of 100 and 50, the spacing gives 110 and 60, leaving 580.
            // A 300-wide title gets 110 on both sides and stays centered, while a 600-wide one
            // gets 110 and 60 for more room.
            var margin = _titleNaturalWidth > remainingSpace ? new Thickness(leftMenuWidth, 0, rightMenuWidth, 0) : new Thickness(maxWidth, 0, maxWidth, 0);
            if (Title.Margin != margin) // added so this doesn't call itself
                Title.Margin = margin;
        }

        private void AddMenuItemToView(MenuComponents.IMenuItem menuItem, MenuComponents.MenuItemContainer.Position position)
        {
            // Called directly by MenuItemAdded and by AddMenuItems during a rebuild.
            if (position.HasFlag(MenuComponents.MenuItemContainer.Position.Left))
                LeftItemContainer.Children.Add(menuItem.Element);
            if (position.HasFlag(MenuComponents.MenuItemContainer.Position.Right))
                RightItemContainer.Children.Add(menuItem.Element);

            if (menuItem.SubMenuContent != null)
            {
                CurrentSubMenuPanel = menuItem.SubMenuContent;
                // Detached from this grid first, so rebuilding the menu re-adds the panel rather
                // than inserting it a second time.
                if (menuItem.SubMenuContent.Parent != null)
                    Children.Remove(menuItem.SubMenuContent);
                // Placed in row 1, below the bar, across all columns.
                this.AddChild(menuItem.SubMenuContent, 1, 0, 1, Int32.MaxValue);
            }
        }

        private void RefreshMenu(MenuComponents.MenuItemContainer.Position position)
        {
            // Only the requested side is cleared, then refilled from the container in its current
            // order.
            if (position.HasFlag(MenuComponents.MenuItemContainer.Position.Left))
                LeftItemContainer.Children.Clear();
            if (position.HasFlag(MenuComponents.MenuItemContainer.Position.Right))
                RightItemContainer.Children.Clear();
            AddMenuItems(position);
        }

        private void AddMenuItems(MenuComponents.MenuItemContainer.Position position)
        {
            if (position.HasFlag(MenuComponents.MenuItemContainer.Position.Left))
            {
                // Hidden items are left out of the strip but stay in the container.
                foreach (var menuItem in CurrentMenuItemContainer.GetMenuItemsLeft().Where(b => b.Visible))
                {
                    AddMenuItemToView(menuItem, MenuComponents.MenuItemContainer.Position.Left);
                }
            }
            if (position.HasFlag(MenuComponents.MenuItemContainer.Position.Right))
            {
                foreach (var menuItem in CurrentMenuItemContainer.GetMenuItemsRight().Where(b => b.Visible))
                {
                    AddMenuItemToView(menuItem, MenuComponents.MenuItemContainer.Position.Right);
                }
            }
        }

        public void SetMenuItemContainer(MenuComponents.MenuItemContainer menuItemContainer)
        {
            // Unbinding first stops the old container's events from rebuilding this view.
            if (CurrentMenuItemContainer != null)
                UnbindManagerEvents();

            CurrentMenuItemContainer = menuItemContainer;
            BindManagerEvents();
            // Refreshing both sides replaces whatever the previous container put in the strips.
            RefreshMenu(MenuComponents.MenuItemContainer.Position.Both);
        }

        private void BindManagerEvents()
        {
            CurrentMenuItemContainer.NeedToRefreshMenuItems += RefreshMenu;
            CurrentMenuItemContainer.MenuItemAdded += AddMenuItemToView;
            CurrentMenuItemContainer.SliderMoved += HandleSliderMoved;
        }

        private void UnbindManagerEvents()
        {
            CurrentMenuItemContainer.NeedToRefreshMenuItems -= RefreshMenu;
            CurrentMenuItemContainer.MenuItemAdded -= AddMenuItemToView;
            CurrentMenuItemContainer.SliderMoved -= HandleSliderMoved;
        }

        private void HandleSliderMoved(double movement)
        {
            // Open sliders report their panel height and closing reports 0, so any value above 1
            // shows the 20-high shadow.
            if (movement > 1)
            {
                Shadow.Opacity = 1;
                Shadow.Height = Constants.TopShadowRadius;
            }
            else
            {
                Shadow.Opacity = 0;
                Shadow.Height = 0;
            }
        }
    }
}
