/*
 * Bar with two 50 by 50 transparent icon buttons pinned to the left and right edges and vertically
 * centred, each forwarding its tap to a settable callback. Callers switch each button with the
 * enable methods, which also fade a disabled button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Peak.Tools;

namespace UIUtilities.Workspace;

public class NavigationController: Grid
{
    private BasicButton LeftButton { get; }
    private BasicButton RightButton { get; }

    public Action? LeftButtonTapped { get; set; }
    public Action? RightButtonTapped { get; set; }

    public NavigationController() {
        Background = null;
        
        LeftButton = new BasicButton {
            BackgroundColor = Colors.Transparent,
            Icon = Fa.Solid.Anglesleft,
            IconSize = 30
        };
        // The callback is read at tap time, so assigning LeftButtonTapped later still takes
        // effect; a null callback makes the tap do nothing.
        LeftButton.Tapped += _ => LeftButtonTapped?.Invoke();
        LeftButton.HorizontalAlignment = HorizontalAlignment.Left;
        LeftButton.VerticalAlignment = VerticalAlignment.Center;
        LeftButton.Element.Height = 50;
        LeftButton.Element.Width = 50;
        Children.Add(LeftButton.Element);
        
        RightButton = new BasicButton {
            BackgroundColor = Colors.Transparent,
            Icon = Fa.Solid.Anglesright,
            IconSize = 30
        };
        RightButton.Tapped += _ => RightButtonTapped?.Invoke();
        RightButton.HorizontalAlignment = HorizontalAlignment.Right;
        RightButton.VerticalAlignment = VerticalAlignment.Center;
        RightButton.Element.Height = 50;
        RightButton.Element.Width = 50;
        Children.Add(RightButton.Element);
    }
    
    public void SetLeftButtonEnabled(bool enabled) {
        // Returns early when the state is unchanged, so IsFaded is only touched on real changes
        // and set to the opposite of IsEnabled.
        if (LeftButton.IsEnabled == enabled) {
            return;
        }
        
        LeftButton.IsEnabled = enabled;
        LeftButton.IsFaded = !enabled;
    }

    public void SetRightButtonEnabled(bool enabled) {
        if (RightButton.IsEnabled == enabled) {
            return;
        }
        
        RightButton.IsEnabled = enabled;
        RightButton.IsFaded = !enabled;
    }
}
