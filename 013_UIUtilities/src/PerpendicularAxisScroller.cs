using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UIUtilities
{
    public class PerpendicularAxisScroller : AnimatableScrollViewer
    {
        /// <summary>
        /// An axis scroller that subscribes to the ScrollViewer being used and responds to the ScrollViewers movement. This movement excludes scrolling any of the contents via the
        /// scroller. It simple moves to match the perpendicular axis that the contents are being slided across. 
        /// </summary>
        /// <param name="orientation">The axis the the ScrollViewer is being scrolled across</param>
        /// <param name="interactionZone">Only responds to scrolling if the cursor is within the zone in the orthogonal axis</param>
        public PerpendicularAxisScroller(Orientation orientation, System.Windows.FrameworkElement interactionZone) {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            RequestBringIntoView += (s, e) => e.Handled = true;
            Orientation = orientation;
            InteractionZone = interactionZone;
        }

        private bool CanScroll { get; set; }
        private double LastOffset { get; set; }
        private Orientation Orientation { get; }
        private FrameworkElement InteractionZone { get; }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e) {
            CanScroll = false;
        }

        public void OnReleasedMouseCapture()
        {
            CanScroll = false;
        }

        public void OnSaveOtherAxisOffset(System.Windows.Point point) {
            var ancestor = WpfExtensions.FindParent<DraggableScrollViewer>(this);
            if (ancestor == null) {
                throw new InvalidOperationException("This class requires an ancestor of type DraggableScrollViewer");
            }
            if (!InteractionZone.Contains(ancestor.TranslatePoint(point, InteractionZone))) {
                return;
            }
            LastOffset = Orientation == Orientation.Horizontal ? HorizontalOffset : VerticalOffset;
            CanScroll = true;
        }

        public bool OnOtherAxisScrolled(double delta) {
            if (!CanScroll) {
                return false;
            }
            if (Orientation == Orientation.Horizontal) {
                ScrollToHorizontalOffset(LastOffset - delta);
            } else {
                ScrollToVerticalOffset(LastOffset - delta);
            }
            return true;
        }
    }
}
