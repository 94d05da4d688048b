/*
 * Lays out one BigButton per option from left to right in the given order. Each button has a left
 * and right margin of 25, so neighbours sit 50 apart; passing no options gives an empty panel.
 */
using System.Windows;
using System.Windows.Controls;

namespace UIUtilities
{
    public class BigButtonsController : StackPanel
    {
        public BigButtonsController(params BigButton.BigButtonOption[] buttonOptions)
        {
            Orientation = Orientation.Horizontal;
            foreach (var option in buttonOptions)
            {
                var bigButton = new BigButton(option.Caption, option.Icon, option.BackgroundColor,
                    option.TappedWithCallback)
                {
                    Margin = new Thickness(25, 0, 25, 0)
                };
                Children.Add(bigButton);
            }
        }
    }
}
