/*
 * Adds mouse zoom and pan to a Border's child by giving the child a scale-then-translate render
 * transform. Setting Child calls Initialize, which builds the transform pair and hooks the
 * border's mouse events. The wheel and a double click go through Zoom, a left-button drag pans in
 * HandleChildMouseMove, and a right press calls Reset, as does a double click while zoomed in.
 * _start and _origin carry one drag from the press to the moves. Translation is clamped between
 * MaximumXTranslation/MaximumYTranslation and 0 so the scaled child keeps covering its own area.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace UIUtilities
{
    public class ZoomBorder : Border
    {
        private UIElement _child;
        private Point _origin;
        private Point _start;

        public override UIElement Child
        {
            get
            {
                return base.Child;
            }

            set
            {
                // Setting null or the same child skips Initialize, so _child and its transforms
                // stay as they were.
                if (value != null && value != Child)
                    Initialize(value);

                base.Child = value;
            }
        }

        // x > 0, so minimum X translation should be less than or equal to 0
        private double MaximumXTranslation
        {
            get
            {
                var scaleTransform = GetScaleTransform(_child);
                // Returns width × (1 − scale), the most negative allowed X offset. For width 100
                // at scale 1.2 this is −20; at scale 1 it is 0, so no panning.
                return ((FrameworkElement)_child).ActualWidth - (((FrameworkElement)_child).ActualWidth * scaleTransform.ScaleX);
            }
        }

        // y > 0, so minimum Y translation should be less than or equal to 0
        private double MaximumYTranslation
        {
            get
            {
                var scaleTransform = GetScaleTransform(_child);
                return ((FrameworkElement)_child).ActualHeight - (((FrameworkElement)_child).ActualHeight * scaleTransform.ScaleY);
            }
        }

        private static TranslateTransform GetTranslateTransform(UIElement element)
        {
            // Both casts assume RenderTransform is still the TransformGroup built by Initialize.
            // If it is replaced elsewhere, this throws.
            return (TranslateTransform)((TransformGroup)element.RenderTransform)
              .Children.First(tr => tr is TranslateTransform);
        }

        private static ScaleTransform GetScaleTransform(UIElement element)
        {
            return (ScaleTransform)((TransformGroup)element.RenderTransform)
              .Children.First(tr => tr is ScaleTransform);
        }

        public void Initialize(UIElement element)
        {
            _child = element;
            if (_child != null)
        {
                TransformGroup group = new TransformGroup();
                ScaleTransform st = new ScaleTransform();
                group.Children.Add(st);
                TranslateTransform tt = new TranslateTransform();
                group.Children.Add(tt);
                _child.RenderTransform = group;
                // A top-left origin makes a child point p render at p × scale + translate, the
                // formula Zoom and the bounds rely on.
                _child.RenderTransformOrigin = new Point(0.0, 0.0);
                this.MouseWheel += HandleChildMouseWheel;
                this.MouseLeftButtonDown += HandleChildMouseLeftButtonDown;
                this.MouseLeftButtonUp += HandleChildMouseLeftButtonUp;
                this.MouseMove += HandleChildMouseMove;
                this.PreviewMouseRightButtonDown += HandleChildPreviewMouseRightButtonDown;
            }
        }

        public void Reset()
        {
            if (_child == null) return;

            var scaleTransform = GetScaleTransform(_child);
            scaleTransform.ScaleX = 1.0;
            scaleTransform.ScaleY = 1.0;

            var translateTransform = GetTranslateTransform(_child);
            translateTransform.X = 0.0;
            translateTransform.Y = 0.0;
        }

        private void HandleChildMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (_child == null)
                return;

            var zoomFactor = e.Delta > 0 ? Constants.ZoomFactorIncrement : -Constants.ZoomFactorIncrement;
            var relativePoint = e.GetPosition(_child);
            Zoom(zoomFactor, relativePoint);
        }

        private void Zoom(double zoomFactor, Point relative)
        {
            if (_child == null) return;
            var st = GetScaleTransform(_child);
            var tt = GetTranslateTransform(_child);

            // Trims the step so the scale ends exactly at a limit. For example, at 1.1 a −0.2 step
            // becomes −0.1, landing on 1.0. Only ScaleX is checked, because both axes always
            // change together.
            if (zoomFactor < 0 && st.ScaleX + zoomFactor <= Constants.MinimumZoom)
                zoomFactor = Constants.MinimumZoom - st.ScaleX;
            else if (zoomFactor > 0 && st.ScaleX + zoomFactor >= Constants.MaximumZoom)
                zoomFactor = Constants.MaximumZoom - st.ScaleX;

            // Screen position of the point under the mouse before scaling; the new translation is
            // chosen to keep it there.
            var absoluteX = relative.X * st.ScaleX + tt.X;
            var absoluteY = relative.Y * st.ScaleY + tt.Y;

            st.ScaleX += zoomFactor;
            st.ScaleY += zoomFactor;

            // Example: width 100, scale 1→1.2, cursor at x 50: 50 − 60 = −10. This lies within
            // [−20, 0], so it is kept.
            tt.X = Math.Max(Math.Min(absoluteX - relative.X * st.ScaleX, 0), MaximumXTranslation);
            tt.Y = Math.Max(Math.Min(absoluteY - relative.Y * st.ScaleY, 0), MaximumYTranslation);
        }

        private void HandleChildMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_child == null)
                return;

            // A double click only zooms or resets and returns before capture, so no drag begins.
            if (e.ClickCount == 2)
            {
                this.HandleDoubleClick(e);
                return;
            }

            var tt = GetTranslateTransform(_child);
            _start = e.GetPosition(this);
            _origin = new Point(tt.X, tt.Y);
            this.Cursor = Cursors.Hand;
            // Capture keeps moves arriving during a drag and acts as the drag flag checked in
            // HandleChildMouseMove.
            _child.CaptureMouse();
        }

        private void HandleDoubleClick(MouseButtonEventArgs e)
        {
            var scaleTransform = GetScaleTransform(_child);
            if (scaleTransform.ScaleX > 1.0)
            {
                this.Reset();
                return;
            }

            var relativePoint = e.GetPosition(_child);
            // One double click zooms three wheel steps, so 1.0 becomes 1.6, centred on the click.
            Zoom(Constants.ZoomFactorIncrement * 3, relativePoint);
        }

        private void HandleChildMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_child == null) return;
            _child.ReleaseMouseCapture();
            this.Cursor = Cursors.Arrow;
        }

        private void HandleChildPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Reset();
        }

        private void HandleChildMouseMove(object sender, MouseEventArgs e)
        {
            if (_child == null || !_child.IsMouseCaptured) return;

            var translateTransform = GetTranslateTransform(_child);

            // v is the drag distance reversed, so newX is the pressed-down offset plus how far the
            // mouse has moved.
            Vector v = _start - e.GetPosition(this);
            double newX = _origin.X - v.X;
            double newY = _origin.Y - v.Y;

            bool isXSet = false;
            bool isYSet = false;

            // Past the 0 edge, the transform keeps its last value and _origin is rebased so newX
            // at this position equals 0. Dragging back then moves the content at once.
            if (newX > 0)
            {
                _origin.X = v.X;
                isXSet = true;
            }

            if (newY > 0)
            {
                _origin.Y = v.Y;
                isYSet = true;
            }

            // Same rebasing at the other edge: newX at this position becomes MaximumXTranslation.
            if (newX < MaximumXTranslation)
            {
                _origin.X = v.X + MaximumXTranslation;
                isXSet = true;
            }

            if (newY < MaximumYTranslation)
            {
                _origin.Y = v.Y + MaximumYTranslation;
                isYSet = true;
            }

            if (!isXSet)
                translateTransform.X = newX;

            if (!isYSet)
                translateTransform.Y = newY;
        }

        private static class Constants
        {
            /// <summary>
            /// A minimum of 1 means the child is never shrunk below its own size, which keeps
            /// MaximumXTranslation at or below 0.
            /// </summary>
            public const double MinimumZoom = 1.0;
            public const double MaximumZoom = 5.0;
            public const double ZoomFactorIncrement = 0.2;
        }
    }
}
