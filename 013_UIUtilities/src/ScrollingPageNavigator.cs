/*
 * Slides one full-size page out and the next in, keeping only the current page as a child once
 * each transition ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Peak.Tools;

namespace UIUtilities;

public class ScrollingPageNavigator : Grid
{
    public ScrollingPageNavigator(FrameworkElement firstElement)
    {
        CurrentElement = firstElement;
        Children.Add(CurrentElement);
    }

    private FrameworkElement CurrentElement { get; set; }

    public void NavigateTo(FrameworkElement element, ScrollDirection direction, double animationTime, Action? callback = null)
    {
        // The new page starts one full size away on the side it enters from, and the old page
        // moves the same distance the opposite way; for Up with ActualHeight 600, the new page
        // starts at y 600 and the old one ends at y -600.
        var (x, y) = GetTranslation(direction);

        element.HorizontalAlignment = HorizontalAlignment.Stretch;
        element.VerticalAlignment = VerticalAlignment.Stretch;
        element.RenderTransform = new TranslateTransform(x, y);
        Children.Add(element);

        WpfAnimation.TranslateTo(animationTime, CurrentElement, -x, -y, EasingFunctions.Cubic);
        WpfAnimation.TranslateTo(animationTime, element, 0, 0, EasingFunctions.Cubic, () =>
        {
            // The old page is removed and replaced only when the incoming animation completes,
            // then the caller's callback runs.
            Children.Remove(CurrentElement);
            CurrentElement = element;
            callback.Execute();
        });
    }

    private (double X, double Y) GetTranslation(ScrollDirection direction)
    {
        switch (direction)
        {
            case ScrollDirection.Up:
                return (0, ActualHeight);
            case ScrollDirection.Down:
                return (0, -ActualHeight);
            case ScrollDirection.Left:
                return (ActualWidth, 0);
            case ScrollDirection.Right:
                return (-ActualWidth, 0);
            default:
                throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
        }
    }
}
