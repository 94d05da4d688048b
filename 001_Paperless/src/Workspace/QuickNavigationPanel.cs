/*
 * Builds a slide-out navigation side panel on top of a grid. A round tab button opens the panel,
 * and a backdrop tap or a call to ClosePanel shuts it. A caller supplies three delegates through
 * UpdateActions: one returns the link descriptions, one scrolls to a given element, and one
 * scrolls to the top. Each opening rebuilds the link list: table entries become an icon beside a
 * column of row-group links, and every other entry becomes a single arrow link. The backdrop and
 * side panel share a container that is not a child of this grid; it is pushed onto the default
 * decorator's popover stack on opening and popped once the closing width animation finishes.
 */
using System;
using System.Collections.Generic;
using Obberio.Properties;
using Peak.Tools;
using UIUtilities;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Input;

namespace Obberio.Workspace
{
    public class QuickNavigationPanel : Grid
    {
        #region Static members.

        /// <summary>
        /// Pixel sizes for the layout. The panel, a header link and a table block are each 450
        /// wide, which is the 44-px table icon plus the 406-px row-group column.
        /// </summary>
        private static class Constants
        {
            public const int QuickNavigationPanelWidth = 450;

            public const int QuickLinkHeight = 35;

            public const int QuickLinkLateralMargin = 5;
            public const int QuickLinkWidth = 450;

            public const int TableIconWidth = 44;

            public const int TableLinksContainerWidth = 450;
            public const int RowGroupLinksContainerWidth = 406;

            public const int QuickLinkIconLeftOffset = 10;
            public const int QuickLinkIconRightOffset = 5;

            public const int QuickLinkHeaderIconLeftOffset = 5;
            public const int QuickLinkHeaderIconRightOffset = 10;
        }

        #endregion Static members.

        #region Construction and Finalization.

        /// <summary>
        /// Only derived classes can create the panel. The whole visual tree is built here, while
        /// the three delegates stay unset until UpdateActions assigns them.
        /// </summary>
        protected QuickNavigationPanel()
        {
            InitQuickNavigationPanel();
        }

        #endregion Construction and Finalization.

        #region Protected properties.

        /// <summary>
        /// These delegates are read when the panel opens or a link is tapped, not when they are
        /// assigned, so a later UpdateActions call takes effect without rebuilding anything.
        /// </summary>
        protected Func<List<QuickLinkInfo>> GetQuickLinkInfosAction { get; set; }
        protected Action<UIElement> ScrollToQuickLinkAction { get; set; }
        protected Action ScrollToTopAction { get; set; }

        #endregion Protected properties.

        #region Private properties and methods.

        private Border OpenPanelButton { get; set; }
        private Grid BackgroundAndSidePanelContainer { get; set; }
        private Border Background { get; set; }
        private DockPanel SidePanelHeaderStackPanel { get; set; }
        private DockPanel SidePanel { get; set; }
        private DockPanel QuickLinks { get; set; }
        /// <summary>
        /// Guards OpenPanel and ClosePanel, so repeated taps neither repopulate and push the
        /// container twice nor pop it twice.
        /// </summary>
        private bool IsOpen { get; set; }
        private TextBlock QuickNavigationTitle { get; set; }
        private Border BackToTopButton { get; set; }

        /// <summary>
        /// Order matters here. The container must exist before InitBackground and InitSidePanel add
        /// to it, and RefreshTranslations needs the title and back-to-top button that InitSidePanel
        /// creates.
        /// </summary>
        private void InitQuickNavigationPanel()
        {
            InitOpenPanelButton();
            InitContainerForBackgroundAndForSidePanel();
            InitBackground();
            InitSidePanel();
            RefreshTranslations();
        }

        private void InitOpenPanelButton()
        {
            OpenPanelButton = new Border
            {
                Background = new SolidColorBrush(Colors.Black),
                BorderBrush = new SolidColorBrush(Color.FromArgb(210, 41, 101, 186)),
                BorderThickness = new Thickness(0),
                Height = 50,
                Width = 60,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 30, 0, 0),
                CornerRadius = new CornerRadius(25, 0, 0, 25),
                Cursor = Cursors.Hand,
                Effect = new DropShadowEffect
                {
                    Color = Colors.Black,
                    Opacity = 0.3,
                    BlurRadius = 10,
                    Direction = 180
                }
            };
            // Only the brush's opacity is lowered, so the white icon set next is not faded along
            // with the background.
            OpenPanelButton.Background.Opacity = 0.55;

            OpenPanelButton.SetIcon(Fa.Solid.Bars, 30, Color.FromRgb(255, 255, 255), new Thickness(8, 0, 0, 0));
            OpenPanelButton.BindTapEvent(OpenPanel);
            this.AddChild(OpenPanelButton);
        }

        /// <summary>
        /// Two rows: a 40-px strip and the remaining space. The side panel is placed in the lower
        /// row and the backdrop is added across both.
        /// </summary>
        private void InitContainerForBackgroundAndForSidePanel()
        {
            BackgroundAndSidePanelContainer = new Grid();
            BackgroundAndSidePanelContainer.RowDefinitions.Add(new RowDefinition{ Height = new GridLength(40, GridUnitType.Pixel) });
            BackgroundAndSidePanelContainer.RowDefinitions.Add(new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) });
        }

        private void InitBackground()
        {
            Background = new Border
            {
                Background = new SolidColorBrush(Colors.Black),
                Visibility = Visibility.Collapsed
            };
            // The backdrop brush is fully transparent, so nothing is visibly dimmed. A non-null
            // brush still takes hits, though, so the backdrop catches taps outside the side panel
            // and closes it.
            Background.Background.Opacity = 0;
            Background.BindTapEvent(ClosePanel);
            BackgroundAndSidePanelContainer.AddChild(Background, 0, 0, 2, 1);
        }

        private void InitSidePanel()
        {
            // Width starts at 0, which keeps the panel hidden; OpenPanel animates it to 450 and
            // ClosePanel back to 0. LastChildFill is false so the link area keeps its own size
            // instead of stretching over the rest.
            SidePanel = new DockPanel
            {
                Width = 0,
                HorizontalAlignment = HorizontalAlignment.Right,
                LastChildFill = false,
                Background = new SolidColorBrush(Color.FromRgb(41, 39, 41))
            };
            SidePanel.Background.Opacity = 0.88;
            SidePanel.Effect = new DropShadowEffect
            {
                Color = Colors.Black,
                Opacity = 0.3,
                BlurRadius = 10,
                Direction = 180
            };
            BackgroundAndSidePanelContainer.AddChild(SidePanel, 1, 0, 1, 1);

            InitHeaderSection();
            InitQuickLinksScrollView();
        }

        private void InitHeaderSection()
        {
            var headerSection = new Border
            {
                BorderBrush = Brushes.White,
                BorderThickness = new Thickness(0, 0, 0, 1),
                Width = Constants.QuickNavigationPanelWidth,
                Height = 50,
                Background = new SolidColorBrush(Color.FromRgb(41, 39, 41))
            };
            // The title docks to the left and the back-to-top button to the right inside this
            // header.
            SidePanelHeaderStackPanel = new DockPanel();
            headerSection.Child = SidePanelHeaderStackPanel;
            InitQuickNavigationTitle();
            InitBackToTopButton();
            SidePanel.AddChild(headerSection, Dock.Top);
        }

        private void InitQuickNavigationTitle()
        {
            QuickNavigationTitle = new TextBlock
            {
                Text = Obberio.Properties.Resources.QuickNavigation,
                FontSize = 21,
                Foreground = new SolidColorBrush(Colors.White),
                Margin = new Thickness(10, 10, 15, 10),
                TextAlignment = TextAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };
            SidePanelHeaderStackPanel.AddChild(QuickNavigationTitle, Dock.Left);
        }

        private void InitBackToTopButton()
        {
            BackToTopButton = new Border
            {
                Height = Constants.QuickLinkHeight,
                Cursor = Cursors.Hand,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                Padding = new Thickness(5, 10, 10, 10)
            };
            // ScrollToTopAction is looked up at tap time, so the delegate in force at that moment
            // is the one used.
            BackToTopButton.BindTapEvent(() => ScrollToTopAction.Execute());
            SetBackgroundChangeOnHover(BackToTopButton);
            SidePanelHeaderStackPanel.AddChild(BackToTopButton, Dock.Right);
        }

        /// <summary>
        /// Runs at construction and again on every opening, so the title and the button caption are
        /// re-read from the resources each time the panel is shown.
        /// </summary>
        private void RefreshTranslations()
        {
            QuickNavigationTitle.Text = Obberio.Properties.Resources.QuickNavigation;
            BackToTopButton.SetIconAndText(Fa.Solid.Arrowup, 15, Obberio.Properties.Resources.GoBackToTop, 16, Color.FromRgb(255, 255, 255), 0, HorizontalAlignment.Center, TextTrimming.None, new Thickness(5, 0, 5, 0));
        }

        /// <summary>
        /// The link DockPanel sits in a vertical draggable scroll viewer with a hidden scrollbar,
        /// and a shadow panel tied to that viewer is overlaid on it. Only QuickLinks is cleared and
        /// refilled later; the viewer and shadow are built once.
        /// </summary>
        private void InitQuickLinksScrollView()
        {
            var quickLinksContainer = new Grid();
            SidePanel.AddChild(quickLinksContainer, Dock.Top);

            var scrollViewer = new DraggableScrollViewer(Orientation.Vertical)
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Hidden
            };
            quickLinksContainer.AddChild(scrollViewer);

            var shadowTopPanel = new VerticalShadowForScrollView(scrollViewer, 30, 30 + 10, "DarkBlackShadow");
            quickLinksContainer.AddChild(shadowTopPanel);

            QuickLinks = new DockPanel();
            scrollViewer.Content = QuickLinks;
        }

        public void UpdateActions(Func<List<QuickLinkInfo>> getQuickLinkInfosAction, Action<UIElement> scrollToQuickLinkAction, Action scrollToTopAction)
        {
            GetQuickLinkInfosAction = getQuickLinkInfosAction;
            ScrollToQuickLinkAction = scrollToQuickLinkAction;
            ScrollToTopAction = scrollToTopAction;
        }

        /// <summary>
        /// Clears the old links and adds a 10-px spacer. It then docks each entry to the top in
        /// list order, so the list order is the on-screen order. Table entries are matched by type
        /// first; any other QuickLinkInfo becomes a header link.
        /// </summary>
        private void PopulatePanel()
        {
            RefreshTranslations();
            QuickLinks.Children.Clear();
            var topMargin = new Border { Height = 10 };
            QuickLinks.AddChild(topMargin, Dock.Top);

            List<QuickLinkInfo> quickInfos = GetQuickLinkInfosAction.Execute();
            foreach (var quickLinkInfo in quickInfos)
            {
                if (quickLinkInfo is FormTableQuickLinkInfo tableQuickLinkInfo)
                {
                    AddTableQuickLinkToSidePanel(tableQuickLinkInfo);
                    continue;
                }

                AddHeaderQuickLinkToSidePanel(quickLinkInfo);
            }
        }

        private void AddTableQuickLinkToSidePanel(FormTableQuickLinkInfo formTableQuickLinkInfo)
        {
            // Height is the row-group count times 35. For example, 4 row groups give 140 px, plus
            // 5 px of margin above and below.
            var tableQuickLinkContainer = new DockPanel
            {
                Margin = new Thickness(0, 5 , 0, 5),
                Width = Constants.TableLinksContainerWidth,
                Height = formTableQuickLinkInfo.RowGroupInfos.Count * Constants.QuickLinkHeight
            };
            QuickLinks.AddChild(tableQuickLinkContainer, Dock.Top);

            var tableIcon = new Border
            {
                Width = Constants.TableIconWidth,
                Height = Constants.QuickLinkHeight,
                Cursor = Cursors.Hand,
                Padding = new Thickness(8, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Top
            };
            tableIcon.SetIcon(Fa.Sharp_Regular.Table, 15, Colors.White);
            // The table icon scrolls to the whole table's element, while each row-group link below
            // scrolls to its own element.
            tableIcon.BindTapEvent(() => ScrollToQuickLinkAction.Execute(formTableQuickLinkInfo.VisualElement));
            SetBackgroundChangeOnHover(tableIcon);
            tableQuickLinkContainer.AddChild(tableIcon, Dock.Left);

            var rowGroupLinksContainer = new Border
            {
                Width = Constants.RowGroupLinksContainerWidth,
                Height = formTableQuickLinkInfo.RowGroupInfos.Count * Constants.QuickLinkHeight,
                BorderThickness = new Thickness(1, 0, 0, 0),
                BorderBrush = new SolidColorBrush(Colors.White)
            };
            tableQuickLinkContainer.AddChild(rowGroupLinksContainer, Dock.Left);
            var rowGroupLinksStackPanel = new DockPanel
            {
                Width = Constants.RowGroupLinksContainerWidth,
                Height = formTableQuickLinkInfo.RowGroupInfos.Count * Constants.QuickLinkHeight
            };
            rowGroupLinksContainer.Child = rowGroupLinksStackPanel;
            foreach (var rowGroupInfo in formTableQuickLinkInfo.RowGroupInfos)
            {

                var widgetRowGroupQuickLink = new Border
                {
                    Height = Constants.QuickLinkHeight,
                    Width = Constants.RowGroupLinksContainerWidth,
                    Cursor = Cursors.Hand
                };
                int iconSize = 8;
                // Text room is 406 - 8 - 10 - 5 - 10 = 373 px. This leaves space for the 8-px dot,
                // its 10-px left and 5-px right offsets, and 10 px more; longer text is cut with
                // an ellipsis.
                int maxTextWidth = Constants.RowGroupLinksContainerWidth - iconSize - 10 - Constants.QuickLinkIconRightOffset - 10;
                widgetRowGroupQuickLink.SetIconAndText(Fa.Solid.Circle, iconSize, rowGroupInfo.Text, 16, Colors.White, maxTextWidth, HorizontalAlignment.Left, TextTrimming.CharacterEllipsis, iconOffset: new Thickness(Constants.QuickLinkIconLeftOffset, 0, Constants.QuickLinkIconRightOffset, 0));
                rowGroupLinksStackPanel.AddChild(widgetRowGroupQuickLink, Dock.Top);
                SetBackgroundChangeOnHover(widgetRowGroupQuickLink);
                // rowGroupInfo is a foreach variable, which C# scopes per iteration, so each link
                // captures and scrolls to its own row group.
                widgetRowGroupQuickLink.BindTapEvent(() => ScrollToQuickLinkAction.Execute(rowGroupInfo.VisualElement));
            }
        }

        private void AddHeaderQuickLinkToSidePanel(QuickLinkInfo quickLinkInfo)
        {
            var widgetHeaderQuickLink = new Border
            {
                Height = Constants.QuickLinkHeight,
                Width = Constants.QuickLinkWidth,
                Padding = new Thickness(10, 5, 5, 5),
                Cursor = Cursors.Hand
            };
            int iconSize = 15;
            // 450 - 15 - 5 - 10 - 20 = 400 px of text room next to the 15-px arrow icon.
            int maxTextWidth = Constants.QuickLinkWidth - iconSize - Constants.QuickLinkHeaderIconLeftOffset - Constants.QuickLinkHeaderIconRightOffset - 20;
            widgetHeaderQuickLink.SetIconAndText(Fa.Solid.Arrowright, iconSize, quickLinkInfo.Text, 16, Color.FromRgb(255, 255, 255), maxTextWidth, HorizontalAlignment.Left, TextTrimming.CharacterEllipsis, iconOffset: new Thickness(Constants.QuickLinkHeaderIconLeftOffset, 0, Constants.QuickLinkHeaderIconRightOffset, 0));
            widgetHeaderQuickLink.BindTapEvent(() => ScrollToQuickLinkAction.Execute(quickLinkInfo.VisualElement));
            SetBackgroundChangeOnHover(widgetHeaderQuickLink);
            QuickLinks.AddChild(widgetHeaderQuickLink, Dock.Top);
        }

        /// <summary>
        /// Each border gets its own new Style, which replaces any style it had. The normal
        /// background is a fully transparent brush, so the whole border area, not only its icon and
        /// text, responds to the mouse; while hovered, the background turns grey (95, 95, 95).
        /// </summary>
        private void SetBackgroundChangeOnHover(Border border)
        {
            var defaultStyle = new Style(typeof(Border));
            defaultStyle.Setters.Add(new Setter(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0, 41, 39, 41))));
            var hoverStyle = new Trigger { Property = Border.IsMouseOverProperty, Value = true };
            hoverStyle.Setters.Add(new Setter(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(95, 95, 95))));
            defaultStyle.Triggers.Add(hoverStyle);

            border.Style = defaultStyle;
        }

        /// <summary>
        /// The panel is repopulated before it is pushed, so it opens with the current links. The
        /// tab button then fades out while the side panel widens to 450 and the backdrop is shown.
        /// </summary>
        private void OpenPanel()
        {
            if (IsOpen)
            {
                return;
            }

            IsOpen = true;
            PopulatePanel();

            CustomAdornerDecorator.DefaultDecorator.PopoverAdornerContents.Push(BackgroundAndSidePanelContainer);

            WpfAnimation.AnimateVisibility(0.2, OpenPanelButton, Visibility.Collapsed);
            WpfAnimation.AnimateDouble(0.5, SidePanel, WidthProperty, Constants.QuickNavigationPanelWidth, EasingFunctions.CircularEaseOut);
            WpfAnimation.AnimateVisibility(0.5, Background, Visibility.Visible);
        }

        public void ClosePanel()
        {
            if (!IsOpen)
            {
                return;
            }

            IsOpen = false;

            WpfAnimation.AnimateVisibility(0.5, Background, Visibility.Collapsed);
            WpfAnimation.AnimateDouble(0.5, SidePanel, WidthProperty, 0, EasingFunctions.CircularEaseOut, () =>
            {
                // The pop runs in the width animation's completion callback, so the container
                // stays in the adorner until the panel has slid shut.
                CustomAdornerDecorator.DefaultDecorator.PopoverAdornerContents.Pop();
            });
            WpfAnimation.AnimateVisibility(0.2, 0.3, OpenPanelButton, Visibility.Visible);
        }

        /// <summary>
        /// These two methods only change the tab button's visibility; they neither open nor close
        /// the panel.
        /// </summary>
        public void HideButton()
        {
            OpenPanelButton.Visibility = Visibility.Collapsed;
        }

        public void ShowButton()
        {
            OpenPanelButton.Visibility = Visibility.Visible;
        }

        #endregion Private properties and methods.
    }
}
