/*
 * Draws a 200 by 170 tile with a caption and an icon stacked in one grid cell, and runs a caller's
 * action when tapped. A tap shows a white activity overlay, hides the caption and icon, and
 * disables the tile. It then hands HideActivity to the action as its completion callback, so the
 * tile stays busy until that callback runs. BigButtonOption carries the settings and turns a plain
 * Action into this callback form.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Peak.Tools;
using UIUtilities.Containers;

namespace UIUtilities
{
    public class BigButton : Border
    {
        public BigButton(string caption, FontAwesomeIcon icon, Color backgroundColor, Action<Action> tappedWithCallback)
        {
            BackgroundColor = backgroundColor;
            Background = new SolidColorBrush(BackgroundColor);
            Width = 200;
            Height = 170;
            CornerRadius = new CornerRadius(5);
            Cursor = Cursors.Hand;
            Effect = new System.Windows.Media.Effects.DropShadowEffect
            {
                Color = Colors.Black,
                Opacity = 0.3,
                BlurRadius = 5
            };
            Container = new Grid();
            Child = Container;
            Caption = new TextBlock
            {
                Margin = new Thickness(17, 30, 17, 0),
                Text = caption,
                FontSize = 20,
                Foreground = Brushes.White,
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap
            };
            Container.Children.Add(Caption);
            Icon = new Border();
            // A top margin of 80 puts the icon below the caption, which starts 30 from the top.
            Icon.SetIcon(icon, 50, Colors.White, new Thickness(0, 80, 0, 20));
            Container.Children.Add(Icon);

            TappedWithCallback += tappedWithCallback;

            // ShowActivity runs first, so the tile is already covered and disabled before the
            // action starts.
            this.BindTapEvent(() =>
            {
                ShowActivity();
                TappedWithCallback.Execute(HideActivity);
            });
        }

        private event Action<Action> TappedWithCallback;

        private Grid Container { get; }

        private TextBlock Caption { get; }

        private Border Icon { get; }

        private Color BackgroundColor { get; }

        private ActivityOverlay Activity { get; set; }

        public class BigButtonOption
        {
            /// <summary>
            /// The plain-Action overloads wrap the action so the callback runs as soon as it
            /// returns; on a BigButton the overlay therefore goes away right after the synchronous
            /// work.
            /// </summary>
            public BigButtonOption(string caption, FontAwesomeIcon icon, Action tapped) : this(caption, icon,
                BasicButton.Constants.DefaultBackgroundColor, (callback) => { tapped.Execute(); callback.Execute(); })
            {
            }

            public BigButtonOption(string caption, FontAwesomeIcon icon, Action<Action> tappedWithCallback) : this(
                caption, icon, BasicButton.Constants.DefaultBackgroundColor, tappedWithCallback)
            {
            }

            public BigButtonOption(string caption, FontAwesomeIcon icon, Color color, Action tapped) : this(caption,
                icon, color, (callback) => { tapped.Execute(); callback.Execute(); })
            {
            }

            public BigButtonOption(string caption, FontAwesomeIcon icon, Color color, Action<Action> tappedWithCallback)
            {
                Caption = caption;
                Icon = icon;
                BackgroundColor = color;
                TappedWithCallback = tappedWithCallback;
            }

            public Action<Action> TappedWithCallback { get; set; }

            public string Caption { get; set; }

            public FontAwesomeIcon Icon { get; set; }

            public Color BackgroundColor { get; set; }
        }

        /// <summary>
        /// Returns early while an overlay exists, so repeated calls never stack overlays.
        /// </summary>
        public void ShowActivity()
        {
            if (Activity != null)
            {
                return;
            }

            Activity = ActivityOverlay.CreateClearAndWhiteActivity();
            Activity.ActivityIndicatorSize = 50;
            // Hidden, unlike Collapsed, keeps the layout space of the caption and icon, so the
            // tile keeps its shape under the overlay.
            Caption.Visibility = Visibility.Hidden;
            Icon.Visibility = Visibility.Hidden;
            Activity.Show(Container);
            // The tile stays disabled until HideActivity sets IsEnabled back to true.
            IsEnabled = false;
            UIThreadHandler.ForceRefresh();
        }

        /// <summary>
        /// Returns at once when no overlay is showing, so a second call of the callback changes
        /// nothing.
        /// </summary>
        public void HideActivity()
        {
            if (Activity == null)
            {
                return;
            }

            Activity.Hide();
            Caption.Visibility = Visibility.Visible;
            Icon.Visibility = Visibility.Visible;
            Activity = null;
            IsEnabled = true;
            UIThreadHandler.ForceRefresh();
        }
    }
}
