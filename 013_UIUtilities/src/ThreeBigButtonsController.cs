/*
 * Lines up three BigButtons in a horizontal row, each built from its own option object. Each
 * button's tap handler runs its own event and then the callback that BigButton passes to it; the
 * buttons share no state.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Peak.Tools;
namespace UIUtilities;
public class ThreeBigButtonsController : StackPanel
{
    public ThreeBigButtonsController(BigButton.BigButtonOption leftButtonOption, BigButton.BigButtonOption middleButtonOption, BigButton.BigButtonOption rightButtonOption)
    {
        Orientation = Orientation.Horizontal;

        // The event is executed before callback, so LeftTapped subscribers see the tap before the
        // callback BigButton supplied runs.
        LeftButton = new BigButton(leftButtonOption.Caption, leftButtonOption.Icon, leftButtonOption.BackgroundColor, callback => { LeftTapped.Execute(); callback.Execute(); });
        LeftButton.Margin = new Thickness(0, 0, 50, 0);
        Children.Add(LeftButton);

        MiddleButton = new BigButton(middleButtonOption.Caption, middleButtonOption.Icon, middleButtonOption.BackgroundColor, callback => { MiddleTapped.Execute(); callback.Execute(); });
        // The left and middle buttons both carry a 50-unit right margin, giving two equal gaps
        // between the three buttons.
        MiddleButton.Margin = new Thickness(0, 0, 50, 0);
        Children.Add(MiddleButton);


        // The right button has no margin and is added last, so the order of Children matches left,
        // middle, right on screen with no trailing gap.
        RightButton = new BigButton(rightButtonOption.Caption, rightButtonOption.Icon, rightButtonOption.BackgroundColor, callback => { RightTapped.Execute(); callback.Execute(); });
        Children.Add(RightButton);
    }
    public event Action LeftTapped;
    public event Action MiddleTapped;
    public event Action RightTapped;


    private BigButton LeftButton { get; set; }
    private BigButton MiddleButton { get; set; }
    private BigButton RightButton { get; set; }
}
