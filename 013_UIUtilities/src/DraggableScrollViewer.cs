/*
 * Lets the user scroll by dragging with the left button along Orientation, and only starts once
 * the pointer has moved 5 units. On a press it records the start offset and point and raises
 * SaveOtherAxisOffset. On a move it checks the threshold, captures the mouse, chooses an axis once
 * and then scrolls itself or forwards the delta through OtherAxisScrolled. On release it gives up
 * capture and raises ReleasedMouseCapture. When some other element captures the mouse, that
 * element is remembered, and presses inside it start no drag until it loses focus.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using Peak.Tools;

namespace UIUtilities {
    
    /// <summary>
    /// Contains a scroller that lets you click and drag the scrollviewer.
    /// </summary>
    public class DraggableScrollViewer : AnimatableScrollViewer {
        
        

        /// <summary>
        /// Raised on each press that falls outside FocusedElement, with the press point relative to
        /// this viewer.
        /// </summary>
        public event Action<System.Windows.Point> SaveOtherAxisOffset;
        /// <summary>
        /// Raised during a drag whose chosen axis is perpendicular to Orientation, with the delta
        /// along that axis and the shared args. A listener sets IsHandled to keep that axis;
        /// otherwise the axis is chosen again on the next move.
        /// </summary>
        public event Action<double, DraggableScrollingEventArgs> OtherAxisScrolled;
        // needed for keeping track of scroll offset when other axis is scrolled
        public event Action ReleasedMouseCapture;
       
        public Orientation Orientation { get; }
        private System.Windows.FrameworkElement FocusedElement { get; set; }
        /// <summary>
        /// One instance is reused for every drag, and IsHandled is reset to false only when a drag
        /// starts, so once a listener sets it, it stays true for the rest of that drag.
        /// </summary>
        private DraggableScrollingEventArgs DraggableScrollingEventArgs { get; set; }
        /// <summary>
        /// The offset along Orientation at the moment of the press. Each scroll position is this
        /// value minus the total drag distance, not a sum of small steps.
        /// </summary>
        private double LastOffset { get; set; }
        /// <summary>
        /// Starts as the press point and is moved to the point where the threshold was crossed.
        /// </summary>
        private System.Windows.Point LastPoint { get; set; }
        private bool IsPressed { get; set; }
        private bool IsMoving { get; set; }

        /// <summary>
        /// Communicates if we should look for which axis we should scroll (not predetermined)
        /// </summary>
        private bool NeedsToSetScrollingAxis { get; set; }

        /// <summary>
        /// When the axis is not predetermined, determines if we should scroll the X or Y axis
        /// determined at an early point in move
        /// Perpendicular is next to scrolling axis
        /// </summary>
        private System.Windows.Controls.Orientation CurrentScrollingAxis { get; set; }
        private bool MouseWheelEnabled { get; set; }
        /// <summary>
        /// Fixed at construction, unlike MouseWheelEnabled, which ToggleMouseWheelEnabled can
        /// change.
        /// </summary>
        private bool HorizontalMouseWheelEnabled { get; }
        
        private static class Constants {
            /// <summary>
            /// Measured in the same units that GetPosition returns.
            /// </summary>
            public const int DragOffsetThreshold = 5;
        }

        /// <summary>
        /// The chained defaults are horizontal orientation, wheel enabled and horizontal wheel
        /// mapping off.
        /// </summary>
        public DraggableScrollViewer() : this(Orientation.Horizontal) { }
        public DraggableScrollViewer(Orientation orientation) : this(orientation, true) { }
        public DraggableScrollViewer(Orientation orientation, bool mouseWheelEnabled) : this(orientation, mouseWheelEnabled, false) { }
        public DraggableScrollViewer(Orientation orientation, bool mouseWheelEnabled, bool horizontalMouseWheelEnabled) {
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            Orientation = orientation;
            MouseWheelEnabled = mouseWheelEnabled;
            DraggableScrollingEventArgs = new DraggableScrollingEventArgs();
            Focusable = false;
            HorizontalMouseWheelEnabled = horizontalMouseWheelEnabled;
        }

        /// <summary>
        /// Clears only IsPressed, so later moves are ignored until the next press, while capture
        /// and IsMoving are left for the button-up handler.
        /// </summary>
        public void CancelDragging() {
            IsPressed = false;
        }

        public void ToggleMouseWheelEnabled(bool enabled) {
            MouseWheelEnabled = enabled;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e) {
            if (!MouseWheelEnabled) {
                return;
            }
            if (HorizontalMouseWheelEnabled) {
                // The wheel drives the horizontal offset instead: a Delta of 120 at offset 300
                // scrolls to 180.
                ScrollToHorizontalOffset(-1 * e.Delta + HorizontalOffset);
                e.Handled = true;
            } else {
                base.OnMouseWheel(e);
            }
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e) {
            if (!MouseWheelEnabled) {
                return;
            }
            // Same mapping in the preview phase, so the wheel is handled before child elements see
            // it.
            if (HorizontalMouseWheelEnabled) {
                ScrollToHorizontalOffset(-1 * e.Delta + HorizontalOffset);
                e.Handled = true;
            } else {
                base.OnMouseWheel(e);
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e) {
            // A press on the element that captured the mouse is left to that element, and no drag
            // state is touched.
            if (FocusedElement != null && FocusedElement.Contains(e)) {
                return;
            }

            IsMoving = false;
            IsPressed = true;
            NeedsToSetScrollingAxis = true;
            LastOffset = Orientation == Orientation.Horizontal ? HorizontalOffset : VerticalOffset;
            LastPoint = e.GetPosition(this);
            SaveOtherAxisOffset.Execute(LastPoint);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e) {

            // Skips the move when no press is active or when another element holds the mouse
            // capture.
            if (!IsPressed || (Mouse.Captured != null && !IsMouseCaptured)) {
                return;
            }


            var point = e.GetPosition(this);
            var horizontalOffsetDelta = (point.X - LastPoint.X);
            var verticalOffsetDelta = (point.Y - LastPoint.Y);

            // Example: from a press at (100,100), a move to (103,104) is ignored, while a move to
            // (106,101) starts the drag.
            if (!IsMoving && Math.Abs(horizontalOffsetDelta) < Constants.DragOffsetThreshold && Math.Abs(verticalOffsetDelta) < Constants.DragOffsetThreshold) {
                return;
            }

            if (!IsMoving) {

                IsMoving = true;
                // Capturing keeps move events coming when the pointer leaves the viewer. Moving
                // LastPoint here keeps the threshold distance from showing up as a jump: press at
                // x=100, crossing at x=106, so scrolling starts from zero change.
                CaptureMouse();
                LastPoint = e.GetPosition(this);
                DraggableScrollingEventArgs.IsHandled = false;
            }

            //predetermining an axis to scroll on, instead of deciding on 5 px offset each time, an axis will be decided on at an early stage and used for the whole size
            if (NeedsToSetScrollingAxis) {
                // The deltas used here were computed before LastPoint moved, so they measure from
                // the press point. Example: a horizontal viewer pressed at (100,100) with a first
                // drag move to (103,107) gets |dx| of 3, below 5, so the Vertical axis is chosen
                // and the drag is forwarded.
                if (Orientation == Orientation.Horizontal) {
                    CurrentScrollingAxis = Math.Abs(horizontalOffsetDelta) >= Constants.DragOffsetThreshold ? Orientation.Horizontal : Orientation.Vertical;
                } else {
                    CurrentScrollingAxis = Math.Abs(verticalOffsetDelta) >= Constants.DragOffsetThreshold ? Orientation.Vertical : Orientation.Horizontal;
                }
                NeedsToSetScrollingAxis = false;
            }
            
            // Recomputed against the possibly updated LastPoint, so on the first drag move both
            // deltas are zero.
            horizontalOffsetDelta = (point.X - LastPoint.X);
            verticalOffsetDelta = (point.Y - LastPoint.Y);
            
            e.Handled = true;
            // Content follows the pointer: at offset 200, dragging right by 30 scrolls to 170.
            if (Orientation == Orientation.Horizontal) {
                if (CurrentScrollingAxis == Orientation.Horizontal)
                    ScrollToHorizontalOffset(LastOffset - horizontalOffsetDelta);
                else {
                    // When no listener claims the delta, the axis is chosen again on the next
                    // move, so a drag can switch back to this viewer's own axis.
                    OtherAxisScrolled.Execute(verticalOffsetDelta, DraggableScrollingEventArgs);
                    if (!DraggableScrollingEventArgs.IsHandled) {
                        NeedsToSetScrollingAxis = true;
                    }
                }
                // Returning here leaves the code below to vertical viewers only.
                return;
            }

            if (CurrentScrollingAxis == Orientation.Vertical)

                ScrollToVerticalOffset(LastOffset - verticalOffsetDelta);
            else {
                OtherAxisScrolled.Execute(horizontalOffsetDelta, DraggableScrollingEventArgs);
                if (!DraggableScrollingEventArgs.IsHandled) {
                    NeedsToSetScrollingAxis = true;
                }
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e) {
            // Leaving the viewer ends the press, so later moves stop scrolling.
            IsPressed = false;
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e) {
            IsPressed = false;
            // Capture is released and the event raised only when a drag actually started; a simple
            // click raises nothing.
            if (IsMoving) {
                ReleaseMouseCapture();
                ReleasedMouseCapture.Execute();
            }
        }

        /// <summary>
        /// Captures taken by descendants are tracked; the viewer's own capture from the drag is
        /// skipped.
        /// </summary>
        protected override void OnGotMouseCapture(MouseEventArgs e) {
            // ignore mouse capture from self
            if (this == e.Source) {
                return;
            }
            var source = e.Source as System.Windows.FrameworkElement;
            if (source != null) {
                FocusedElement = source;
                source.LostFocus += new System.Windows.RoutedEventHandler(OnLostFocus);
            }
        }

        /// <summary>
        /// A separately created delegate can unsubscribe the handler, because delegates compare
        /// equal by target and method.
        /// </summary>
        private void OnLostFocus(object sender, System.Windows.RoutedEventArgs e) {
            if (FocusedElement != null) {
                IsPressed = false;
                FocusedElement.LostFocus -= new System.Windows.RoutedEventHandler(OnLostFocus);
                FocusedElement = null;
            }
        }

        /// <summary>
        /// Clears the tracked element by hand; OnLostFocus reads neither of its arguments, so the
        /// nulls are fine.
        /// </summary>
        public void ResetFocusedElement() {
            OnLostFocus(null, null);
        }
       
    }
}
