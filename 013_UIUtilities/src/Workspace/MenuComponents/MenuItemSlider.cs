/*
 * Pairs a toolbar button with a drop-down panel whose height animates between 0 and the content
 * height plus ContentY. Tapping the button toggles the panel. Opening pushes a transparent overlay
 * onto the modal adorner stack and raises Moved with the panel height; closing pops it and raises
 * Moved with 0. Opened or Closed fire after the animation, and the panel grid reaches the menu
 * through IMenuItem.SubMenuContent.
 */
using Peak.Tools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace UIUtilities.Workspace.MenuComponents
{
    public class MenuItemSlider : IMenuItem, IDisposable
    {
        public MenuItemSlider(double contentHeight)
        {
            Visible = true;
            // For contentHeight 200, the open panel is 265 high and the overlay starts 305 from
            // the top.
            PanelHeight = contentHeight + Constants.ContentY;
            Button = new BasicButton();
            Button.Margin = new Thickness(10, 5, 0, 5);
            Button.Padding = new Thickness(5);
            Button.BackgroundColor = BasicButton.Constants.DefaultBackgroundColor;
            Button.ForegroundColor = Colors.White;

            Button.Tapped += _ => { if (IsOpened) Close(); else Open(); };

            SubMenu = new Grid();

            var background = new Rectangle { Fill = new SolidColorBrush(Constants.SubMenuContentColor) };
            SubMenu.AddChild(background, 0, 0);

            // Covers the area below the panel so that a tap there raises TouchedOutside; it is
            // pushed onto the modal adorner stack only while the slider is open.
            OutsideOverlay = new Rectangle { Fill = Brushes.Transparent, Margin = new Thickness(0, PanelHeight + 40, 0, 0) };
            OutsideOverlay.BindTapEvent(() => TouchedOutside.Execute());

            ContentViewer = new ScrollViewer();
            ContentViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            ContentViewer.CanContentScroll = false;
            // Starts collapsed; Open and Close animate this height.
            ContentViewer.Height = 0;
            ContentViewer.FocusVisualStyle = null;
            ContentViewer.Focusable = false;

            // Added after the background, so it draws on top of it in the same cell.
            SubMenu.AddChild(ContentViewer, 0, 0);
        }

        public event Action Opened;
        public event Action Closed;
        public event Action<double> Moved;
        public event Action TouchedOutside;

        private double PanelHeight { get; set; }
        private Rectangle OutsideOverlay { get; set; }

        private BasicButton Button { get; }

        public UIElement Element => Button.Element;
        private Grid SubMenu { get; }
        Panel IMenuItem.SubMenuContent => SubMenu;

        #region IMenuItem

        public bool Visible { get; set; }
        public string Name { get; set; }
        public bool IsOpened { get; private set; }

        private ScrollViewer ContentViewer { get; }

        #endregion

        #region PUBLIC METHODS

        public void SetContent(FrameworkElement content)
        {
            // The content gets 20 of space above and below, and the view starts scrolled to its
            // end.
            content.Margin = new Thickness(0, 20, 0, 20);
            ContentViewer.Content = content;
            ContentViewer.ScrollToBottom();
        }

        #endregion

        #region PRIVATE METHODS

        private void Open()
        {
            // Guarded so the overlay is pushed only once per opening; the guard in Close keeps
            // each Pop matched to a Push.
            if (IsOpened) return;
            var queue = new ActionQueue();
            queue.Enqueue(() =>
            {
                IsOpened = true;
                CustomAdornerDecorator.DefaultDecorator.ModalAdornerContents.Push(OutsideOverlay);
                // WorkspaceMenu shows its shadow for any value above 1.
                Moved?.Execute(PanelHeight);
            });
            queue.EnqueueAnimateDouble(Constants.SliderAnimationDuration, ContentViewer, FrameworkElement.HeightProperty, PanelHeight);
            queue.Enqueue(() => Opened?.Execute());
            queue.Run();
        }

        public void Close()
        {
            Close(true, null);
        }

        public void Close(bool animated, Action callback)
        {
            // An already closed slider still runs the callback, so callers waiting on it can
            // continue.
            if (!IsOpened)
            {
                callback.Execute();
                return;
            }
            var queue = new ActionQueue();
            queue.Enqueue(() =>
            {
                IsOpened = false;
                CustomAdornerDecorator.DefaultDecorator.ModalAdornerContents.Pop();
                Moved.Execute(0);
            });
            queue.EnqueueAnimateDouble(Constants.SliderAnimationDuration, ContentViewer, FrameworkElement.HeightProperty, 0);
            queue.Enqueue(() =>
            {
                Closed?.Execute();
                callback.Execute();
            });
            // The animated flag is passed to the queue run; either way, the state change, Pop and
            // Moved(0) are queued before the animation.
            queue.Run(animated);
        }
        public void SetIcon(FontAwesomeIcon icon, int iconSize)
        {
            Button.Icon = icon;
            Button.IconSize = iconSize;
        }

        #endregion

        public void Dispose() { }

        public static class Constants
        {
            public const double ContentY = 65;
            public const double SliderAnimationDuration = 0.3;
            public const int DefaultButtonSize = 45;
            public const double DefaultButtonYOffset = 10;
            public const double ShadowOpacity = 0.5;

            public static readonly Color SubMenuContentColor = Color.FromRgb(128, 128, 128);
        }
    }
}
