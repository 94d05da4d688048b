/*
 * Base for fixed-size white card panels: the constructor sets size, name and an optional black
 * drop shadow, and routes taps to OnTapped, which raises Tapped. Subclasses supply Refresh;
 * Dispose and ResetTappedAction both drop every Tapped subscriber.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Peak.Tools;

namespace UIUtilities.Workspace;

public abstract class Card : Grid, IDisposable {
    public static class Constants {
        public const double Width = 316;
        public const double Height = 415.5;
        public const double ShadowBlurRadius = 5;
        public const double ShadowOpacity = 0.3;
        public const string Name = "CardView";
    }
    
    protected Card(bool canHaveShadow) {
        Background = new SolidColorBrush(Colors.White);
        Name = Constants.Name;
        Width = Constants.Width;
        Height = Constants.Height;
        
        if (canHaveShadow) {
            Effect = new System.Windows.Media.Effects.DropShadowEffect {
                Color = Colors.Black,
                Opacity = Constants.ShadowOpacity,
                BlurRadius = Constants.ShadowBlurRadius
            };
        }
        
        // Taps go through the virtual OnTapped, so a subclass can replace or extend what a tap
        // does; the default only raises Tapped.
        this.BindTapEvent(OnTapped);
    }
    
    public event Action? Tapped;
    
    public double Alpha {
        get => Opacity;
        set => Opacity = value;
    }
    
    public void ResetTappedAction() {
        Tapped = null;
    }
    
    protected virtual void OnTapped(MouseButtonEventArgs e) {
        Tapped.Execute();
    }
    
    /// <summary>
    /// Only clears Tapped subscribers; nothing else is released.
    /// </summary>
    public void Dispose() {
        Tapped = null;
    }
    
    public abstract void Refresh();
}
