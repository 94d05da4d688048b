/*
 * Defines a clickable card whose body is a translucent rounded rectangle with a circular hole in
 * the middle and a plus glyph centred in that hole. CreateSeeThroughCard builds the shape for any
 * size, and the constructor uses it at a fixed 316 × 415.5.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace UIUtilities.Workspace
{
    public class AddCardView : Card
    {
        public static class Constants
        {
            public const double IconSizeRatio = 0.8;
            public const double PlusToCircleRatio = 0.7;
            public const double CornerRadius = 10;
            public static readonly Color BackgroundColor = Color.FromArgb(89, 0, 0, 0);
        }

        public AddCardView() : base(false)
        {
            Background = Brushes.Transparent;
            Children.Add(CreateSeeThroughCard(316, 415.5));
            Cursor = Cursors.Hand;
        }

        public static UIElement CreateSeeThroughCard(double width, double height)
        {
            // Create outer rectangle
            var outerRect = new RectangleGeometry(new Rect(0, 0, width, height), Constants.CornerRadius, Constants.CornerRadius);

            // Create notch path
            double notchRadius = width * Constants.IconSizeRatio;
            // notchRadius is really the circle's diameter, width × 0.8, so the ellipse radii are
            // half of it. For width 316 the hole is 252.8 across, centred at (158, 207.75).
            var notch = new EllipseGeometry(new System.Windows.Point(width / 2, height / 2), notchRadius / 2, notchRadius / 2);

            // Exclude removes the circle from the rectangle, so only the area outside the hole is
            // filled. The plus, sized 252.8 × 0.7 ≈ 177 for the default card, is drawn in the same
            // translucent colour over the gap.
            var combinedPath = new Path
            {
                Data = new CombinedGeometry(GeometryCombineMode.Exclude, outerRect, notch),
                Fill = new SolidColorBrush(Constants.BackgroundColor)
            };

            // Plus icon
            var plusIcon = new FontAwesomeIconElement
            {
                Icon = Fa.Solid.Plus,
                FontSize = notchRadius * Constants.PlusToCircleRatio,
                Foreground = new SolidColorBrush(Constants.BackgroundColor),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            // Original overlayGrid based on width and height, added by child items
            var overlayGrid = new Grid() { Width = width, Height = height,
                Children = { combinedPath, plusIcon }
            };

            return overlayGrid;
        }

        public override void Refresh()
        {
        }
    }
}
