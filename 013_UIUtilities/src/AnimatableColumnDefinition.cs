/*
 * Lets a grid column be resized by animating a double. The change callback of AnimatableWidth
 * turns each new value into Width as a GridLength in the unit type fixed at construction, and
 * AnimateWidthTo derives the animation time from a speed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace UIUtilities;

public class AnimatableColumnDefinition : ColumnDefinition
{
    public AnimatableColumnDefinition(GridUnitType gridUnitType)
    {
        GridUnitType = gridUnitType;
    }

    public AnimatableColumnDefinition(double width, GridUnitType gridUnitType)
    {
        // The unit type is assigned first because the change callback fired by the next line reads
        // it.
        GridUnitType = gridUnitType;
        AnimatableWidth = width;
    }
        
    public double AnimatableWidth
    {
        get => Width.Value;
        set => SetValue(AnimatableWidthProperty, value);
    }

    public static readonly DependencyProperty AnimatableWidthProperty =
        DependencyProperty.Register(nameof(AnimatableWidth), typeof(double), typeof(AnimatableColumnDefinition), new PropertyMetadata(AnimatableWidthChanged));
        
    public GridUnitType GridUnitType { get; }
    
    public static void AnimatableWidthChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
        if (sender is AnimatableColumnDefinition animatableRectangle)
        {
            animatableRectangle.Width = new GridLength((double)args.NewValue, animatableRectangle.GridUnitType);
        }
    }
        
    public void AnimateWidthTo(double toValue, double speed, Action callback)
    {
        // Copies the current width into the property first, so it matches Width even when Width
        // was set directly.
        SetValue(AnimatableWidthProperty, Width.Value);
        var distance = Math.Abs(toValue - Width.Value);
        // Example: from 100 to 300 at speed 400, distance 200 gives time 0.5; speed 0 gives time
        // 0.
        var time = speed == 0 ? 0 : distance / speed;
        WpfAnimation.AnimateDouble(time, this, AnimatableWidthProperty, toValue, callback: callback);
    }
}
