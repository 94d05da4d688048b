/*
 * Gives a ScrollViewer writable, animatable horizontal and vertical offset dependency properties.
 * A change callback on each scrolls the viewer to the new value, and a ScrollChanged handler
 * copies the viewer's offsets back so the properties track scrolling from other sources.
 */
using System.Windows;
using System.Windows.Controls;

namespace UIUtilities;

public class ScrollViewerOffsetAnimationController : FrameworkElement
{
    public ScrollViewerOffsetAnimationController(ScrollViewer scrollViewer)
    {
        ScrollViewer = scrollViewer;

        ScrollViewer.ScrollChanged += (sender, args) =>
        {
            // Only the axis that moved is copied. Writing back the value the viewer already has
            // leaves the property unchanged, so no callback fires and scrolling does not loop.
            if (args.VerticalChange != 0)
                VerticalOffset = args.VerticalOffset;

            if (args.HorizontalChange != 0)
                HorizontalOffset = args.HorizontalOffset;
        };
    }

    /// <summary>
    /// The property fields are public so animations can target them even though the CLR wrappers
    /// are private.
    /// </summary>
    public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register(nameof(HorizontalOffset), typeof(double), typeof(ScrollViewerOffsetAnimationController), new PropertyMetadata(OnHorizontalOffsetChanged));

    public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register(nameof(VerticalOffset), typeof(double), typeof(ScrollViewerOffsetAnimationController), new PropertyMetadata(OnVerticalOffsetChanged));

    public static readonly DependencyProperty ScrollViewerProperty = DependencyProperty.Register(nameof(ScrollViewer), typeof(ScrollViewer), typeof(ScrollViewerOffsetAnimationController));

    private ScrollViewer ScrollViewer
    {
        get => (ScrollViewer)GetValue(ScrollViewerProperty);
        set => SetValue(ScrollViewerProperty, value);
    }

    private double HorizontalOffset
    {
        get => (double)GetValue(HorizontalOffsetProperty);
        set => SetValue(HorizontalOffsetProperty, value);
    }

    private double VerticalOffset
    {
        get => (double)GetValue(VerticalOffsetProperty);
        set => SetValue(VerticalOffsetProperty, value);
    }

    private static void OnHorizontalOffsetChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
        ((ScrollViewerOffsetAnimationController)o).ScrollViewer?.ScrollToHorizontalOffset((double)e.NewValue);
    }

    private static void OnVerticalOffsetChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
        ((ScrollViewerOffsetAnimationController)o).ScrollViewer?.ScrollToVerticalOffset((double)e.NewValue);
    }
}
