/*
 * Makes a ScrollViewer's read-only offsets animatable through two double dependency properties
 * that act as proxies, where a change in either proxy scrolls the viewer through the base scroll
 * methods. The Animate overloads fill in zero delay and no easing, seed the proxy with the current
 * offset, then hand it to WpfAnimation.AnimateDouble. The hiding ScrollTo methods keep the proxies
 * in step with direct scrolls and raise Scrolled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Peak.Tools;

namespace UIUtilities;
    
public class AnimatableScrollViewer : ScrollViewer
{
    /// <summary>
    /// Raised only by the ScrollTo methods declared here, not for each animation step and not for
    /// scrolls made through a ScrollViewer-typed reference.
    /// </summary>
    public Action Scrolled { get; set; }

    public static readonly DependencyProperty AnimatableVerticalOffsetProperty =
        DependencyProperty.Register(nameof(AnimatableVerticalOffset), typeof(double), typeof(AnimatableScrollViewer), 
            new PropertyMetadata(AnimatableVerticalOffsetChanged));

    public static readonly DependencyProperty AnimatableHorizontalOffsetProperty =
        DependencyProperty.Register(nameof(AnimatableHorizontalOffset), typeof(double), typeof(AnimatableScrollViewer), 
            new PropertyMetadata(AnimatableHorizontalOffsetChanged));

    public double AnimatableVerticalOffset
    {
        get => (double)GetValue(AnimatableVerticalOffsetProperty);
        set => SetValue(AnimatableVerticalOffsetProperty, value);
    }

    public double AnimatableHorizontalOffset
    {
        get => (double)GetValue(AnimatableHorizontalOffsetProperty);
        set => SetValue(AnimatableHorizontalOffsetProperty, value);
    }
    
    /// <summary>
    /// The cast to ScrollViewer binds to the base scroll method, so animation frames skip the
    /// hiding method below and do not raise Scrolled.
    /// </summary>
    private static void AnimatableVerticalOffsetChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        (sender as ScrollViewer)?.ScrollToVerticalOffset((double)e.NewValue);
    }
    
    private static void AnimatableHorizontalOffsetChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        (sender as ScrollViewer)?.ScrollToHorizontalOffset((double)e.NewValue);
    }

    /// <summary>
    /// The shorter overloads forward to the full overload, with delay 0 and EasingFunctions.None
    /// wherever these are omitted.
    /// </summary>
    public void AnimateHorizontalOffset(double duration, double targetOffset, Action callback)
    {
        AnimateHorizontalOffset(duration, 0, targetOffset, EasingFunctions.None, callback);
    }

    public void AnimateHorizontalOffset(double duration, double targetOffset, EasingFunctions easingFunction = EasingFunctions.None, Action callback = null)
    {
        AnimateHorizontalOffset(duration, 0, targetOffset, easingFunction, callback);
    }
    
    public void AnimateHorizontalOffset(double duration, double delay, double targetOffset, Action callback)
    {
        AnimateHorizontalOffset(duration, delay, targetOffset, EasingFunctions.None, callback);
    }
    
    public void AnimateHorizontalOffset(double duration, double delay, double targetOffset, EasingFunctions easingFunction = EasingFunctions.None, Action callback = null)
    {
        // Seeds the proxy with the actual offset, which may have moved by scrollbar or wheel since
        // the proxy was last written.
        SetValue(AnimatableHorizontalOffsetProperty, HorizontalOffset);
        WpfAnimation.AnimateDouble(duration, delay, this, AnimatableHorizontalOffsetProperty, targetOffset, easingFunction, callback);
    }
    
    public void AnimateVerticalOffset(double duration, double targetOffset, Action callback)
    {
        AnimateVerticalOffset(duration, 0, targetOffset, EasingFunctions.None, callback);
    }
    
    public void AnimateVerticalOffset(double duration, double targetOffset, EasingFunctions easingFunction = EasingFunctions.None, Action callback = null)
    {
        AnimateVerticalOffset(duration, 0, targetOffset, easingFunction, callback);
    }

    public void AnimateVerticalOffset(double duration, double delay, double targetOffset, Action callback)
    {
        AnimateVerticalOffset(duration, delay, targetOffset, EasingFunctions.None, callback);
    }
    
    public void AnimateVerticalOffset(double duration, double delay, double targetOffset, EasingFunctions easingFunction = EasingFunctions.None, Action callback = null)
    {
        SetValue(AnimatableVerticalOffsetProperty, VerticalOffset);
        WpfAnimation.AnimateDouble(duration, delay, this, AnimatableVerticalOffsetProperty, targetOffset, easingFunction, callback);
    }

    public new void ScrollToHorizontalOffset(double offset)
    {
        // Writing the proxy first keeps it equal to the offset; its change callback already
        // scrolls, and the base call below still scrolls when the value is unchanged and no
        // callback fires.
        SetValue(AnimatableHorizontalOffsetProperty, offset);
        base.ScrollToHorizontalOffset(offset);
        Scrolled.Execute();
    }

    public new void ScrollToVerticalOffset(double offset)
    {
        SetValue(AnimatableVerticalOffsetProperty, offset);
        base.ScrollToVerticalOffset(offset);
        Scrolled.Execute();
    }
}
