/*
 * Builds a three-column strip with a round previous-chevron button at its left edge and a next one
 * at its right, each in a fixed-width zone. Each button is a dark circle holding a white icon,
 * wrapped in a transparent hand-cursor border that takes the tap, runs the given action and
 * switches the circle between half and full opacity through its other two callbacks.
 */
using System;
using Peak.Tools;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace UIUtilities;

public class PreviousNextButton : Grid
{
    public PreviousNextButton(float padding, float iconSize, float previousNextZoneWidth, Action previousTapEvent, Action nextTapEvent)
    {
        RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        // The outer columns are fixed at previousNextZoneWidth pixels; the star column between
        // them takes the remaining width and gets no child here.
        ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(previousNextZoneWidth, GridUnitType.Pixel) });
        ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(previousNextZoneWidth, GridUnitType.Pixel) });

        RoundBorderPrevious = new Border
        {
            Background = new SolidColorBrush(Constants.RoundBorderColor),
            Width = iconSize * Constants.RoundBorderRatio,
            Height = iconSize * Constants.RoundBorderRatio,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            CornerRadius = Constants.RoundCornerRadius
        };
        RoundBorderPrevious.SetIcon(Constants.PreviousIcon, iconSize, Constants.IconColor);

        // A transparent instead of null background makes the whole zone, padding included,
        // hit-testable, so taps anywhere in it count.
        PreviousClickable = new Border
        {
            Background = new SolidColorBrush(Colors.Transparent),
            BorderThickness = new Thickness(0.0),
            Padding = new Thickness(padding, 0, 0, 0),
            Cursor = Cursors.Hand,
            Child = RoundBorderPrevious
        };

        PreviousClickable.BindTapEvent(
            _ => previousTapEvent.Execute(),
            () =>
            {
                RoundBorderPrevious.Opacity = 0.5;
            },
            () =>
            {
                RoundBorderPrevious.Opacity = 1;
            });

        RoundBorderNext = new Border
        {
            Background = new SolidColorBrush(Constants.RoundBorderColor),
            Width = iconSize * Constants.RoundBorderRatio,
            Height = iconSize * Constants.RoundBorderRatio,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            CornerRadius = Constants.RoundCornerRadius
        };
        RoundBorderNext.SetIcon(Constants.NextIcon, iconSize, Constants.IconColor);

        NextClickable = new Border
        {
            Background = new SolidColorBrush(Colors.Transparent),
            BorderThickness = new Thickness(0.0),
            Padding = new Thickness(0, 0, padding, 0),
            Cursor = Cursors.Hand,
            Child = RoundBorderNext
        };

        NextClickable.BindTapEvent(
            _ => nextTapEvent.Execute(),
            () =>
            {
                RoundBorderNext.Opacity = 0.5;
            },
            () =>
            {
                RoundBorderNext.Opacity = 1;
            });

        // Placed in row 0, in the first and third columns.
        this.AddChild(PreviousClickable, 0, 0);
        this.AddChild(NextClickable, 0, 2);
    }

    private Border PreviousClickable { get; }

    private Border RoundBorderPrevious { get; }

    private Border NextClickable { get; }

    private Border RoundBorderNext { get; }

    public static class Constants
    {
        /// <summary>
        /// For a 40-unit circle, a radius of 50 exceeds half the side, so the square border renders
        /// as a circle.
        /// </summary>
        public static CornerRadius RoundCornerRadius { get; } = new CornerRadius(50);

        public static Color IconColor { get; } = Colors.White;

        public static Color RoundBorderColor { get; } = Color.FromRgb(25, 25, 25);

        public static float RoundBorderRatio { get; } = 5.0f / 3;

        public static FontAwesomeIcon PreviousIcon { get; } = Fa.Solid.Chevronleft;

        public static FontAwesomeIcon NextIcon { get; } = Fa.Solid.Chevronright;
    }
}
