/*
 * Row counterpart of the animatable column: a double AnimatableHeight dependency property whose
 * change callback rebuilds Height as a GridLength in the unit type fixed at construction, while
 * AnimateHeightTo turns a speed into an animation time.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace UIUtilities;

public class AnimatableRowDefinition : RowDefinition
{
    public AnimatableRowDefinition(GridUnitType gridUnitType)
    {
        GridUnitType = gridUnitType;
    }
        
    public AnimatableRowDefinition(double height, GridUnitType gridUnitType)
    {
        GridUnitType = gridUnitType;
        AnimatableHeight = height;
    }
        
    public double AnimatableHeight
    {
        // Reads Height rather than the dependency property, so it reports the real row height.
        get => Height.Value;
        set => SetValue(AnimatableHeightProperty, value);
    }

    public static readonly DependencyProperty AnimatableHeightProperty =
        DependencyProperty.Register(nameof(AnimatableHeight), typeof(double), typeof(AnimatableRowDefinition), new PropertyMetadata(AnimatableHeightChanged));
        
    public GridUnitType GridUnitType { get; }
    
    public static void AnimatableHeightChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
        if (sender is AnimatableRowDefinition animatableRectangle)
        {
            animatableRectangle.Height = new GridLength((double)args.NewValue, animatableRectangle.GridUnitType);
        }
    }
        
    public void AnimateHeightTo(double toValue, double speed, Action callback)
    {
        SetValue(AnimatableHeightProperty, Height.Value);
        var distance = Math.Abs(toValue - Height.Value);
        // Time is distance over speed: from 250 down to 50 at speed 100 gives 200 / 100 = 2; speed
        // 0 gives time 0.
        var time = speed == 0 ? 0 : distance / speed;
        WpfAnimation.AnimateDouble(time, this, AnimatableHeightProperty, toValue, callback: callback);
    }
}
