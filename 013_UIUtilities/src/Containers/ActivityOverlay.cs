/*
 * Shows a busy indicator over a whole Panel. The overlay is itself a Grid with three stacked
 * layers: a stretched background rectangle, a 60 by 60 rectangle behind the indicator, and a
 * centered Decorator whose spinner icon is rebuilt whenever its size or color changes. Show adds
 * the overlay as a child of the given panel and Hide removes it from the Panel that holds it, so
 * being shown simply means having a visual parent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Peak.Tools;
using Orientation = System.Windows.Controls.Orientation;

namespace UIUtilities.Containers
{
    public class ActivityOverlay : Grid
    {
        /// <summary>
        /// Both defaults are black with low alpha, which dims the content underneath without hiding
        /// it.
        /// </summary>
        private Color _backgroundColor = Color.FromScRgb(0.3f, 0, 0, 0);
        private Color _foregroundColor = Color.FromScRgb(0.4f, 0, 0, 0);
        private Color _activityIndicatorColor = Colors.White;
        private double _activityIndicatorSize = 28;

        /// <summary>
        /// Children are added back to front; at equal z-index a Grid draws later children above
        /// earlier ones, so the spinner sits over both rectangles.
        /// </summary>
        public ActivityOverlay()
        {
            DarkBackgroundView = new Rectangle { Fill = new SolidColorBrush(_backgroundColor), Stretch = Stretch.Fill };
            ActivityContainerView = new Rectangle { Fill = new SolidColorBrush(_backgroundColor), Stretch = Stretch.Fill, Height = 60, Width = 60 };
            ActivityIndicator = new Decorator() { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center};
            RefreshActivityIndicator();

            Children.Add(DarkBackgroundView);
            Children.Add(ActivityContainerView);
            Children.Add(ActivityIndicator);
            
            // Spanning int.MaxValue rows and columns lets the overlay cover every cell when the
            // parent is a Grid, and the maximum z-index puts it above its siblings.
            SetColumnSpan(this, int.MaxValue);
            SetRowSpan(this, int.MaxValue);
            SetZIndex(this, int.MaxValue);
        }
        
        private Decorator ActivityIndicator { get; }
        private Rectangle DarkBackgroundView { get; set; }
        private Rectangle ActivityContainerView { get; set; }

        public double ActivityIndicatorSize
        {
            get
            {
                return _activityIndicatorSize;
            }
            set
            {
                _activityIndicatorSize = value;
                RefreshActivityIndicator();
            }
        }
        public bool IsShown => VisualTreeHelper.GetParent(this) != null;
        public Color BackgroundColor
        {
            get
            {
                return _backgroundColor;
            }
            set
            {
                _backgroundColor = value;
                DarkBackgroundView.Fill = new SolidColorBrush(_backgroundColor);
            }
        }
        public Color ForegroundColor
        {
            get
            {
                return _foregroundColor;
            }
            set
            {
                _foregroundColor = value;
                ActivityContainerView.Fill = new SolidColorBrush(_foregroundColor);
            }
        }
        public Color ActivityIndicatorColor
        {
            get
            {
                return _activityIndicatorColor;
            }
            set
            {
                _activityIndicatorColor = value;
                RefreshActivityIndicator();
            }
        }

        /// <summary>
        /// Replaces the decorator's content with the Spinner icon at the current size and color, so
        /// it must run after any change to either value.
        /// </summary>
        private void RefreshActivityIndicator()
        {
            ActivityIndicator.SetIcon(Fa.Solid.Spinner, _activityIndicatorSize, _activityIndicatorColor);

        }

        /// <summary>
        /// Both rectangles are transparent, so only the white spinner shows over the content.
        /// </summary>
        public static ActivityOverlay CreateClearAndWhiteActivity()
        {
            return new ActivityOverlay
            {
                BackgroundColor = Colors.Transparent,
                ForegroundColor = Colors.Transparent,
                ActivityIndicatorColor = Colors.White
            };
        }

        public static ActivityOverlay CreateClearAndBlackActivity()
        {
            return new ActivityOverlay()
            {
                BackgroundColor = Colors.Transparent,
                ForegroundColor = Colors.Transparent,
                ActivityIndicatorColor = Colors.Black
            };
        }

        public void Show(Panel onView)
        {
            Show(onView, true);
        }

        /// <summary>
        /// A null panel is ignored. If the overlay is already shown, it is removed first and
        /// re-added in the callback, so it is never the child of two panels at once.
        /// </summary>
        public void Show(Panel onView, bool animated)
        {
            if (onView == null)
                return;

            if (IsShown)
            {
                Hide(animated, () => Show(onView, animated));
                return;
            }

            onView.Children.Add(this);
        }

        public void Hide()
        {
            Hide(true);
        }

        public void Hide(bool animated)
        {
            Hide(animated, null);
        }

        /// <summary>
        /// The callback runs on both paths, including when nothing was shown, so callers can chain
        /// work on it. Only a Panel parent is detached.
        /// </summary>
        public void Hide(bool animated, Action callback)
        {
            if (!IsShown)
            {
                callback.Execute();
                return;
            }

            if (VisualTreeHelper.GetParent(this) is Panel parent)
                parent.Children.Remove(this);
            callback.Execute();
        }
    }
}
