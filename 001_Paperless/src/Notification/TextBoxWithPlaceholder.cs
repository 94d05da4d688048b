using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UIUtilities;

namespace Obberio.Notification
{
    /// <summary>
    /// A bordered multi-line text box that shows a placeholder while it is empty.
    /// </summary>
    public class TextBoxWithPlaceholder : Border
    {
        public static class Constants
        {
            public const double Height = 100;
            public const double FontSize = 14;
            public static readonly Color BorderColor = Color.FromRgb(204, 204, 204);
        }

        public TextBoxWithPlaceholder(string placeholder)
        {
            BorderBrush = new SolidColorBrush(Constants.BorderColor);
            BorderThickness = new Thickness(1);

            TextBox = new BasicTextBox
            {
                PlaceholderText = placeholder,
                Height = Constants.Height,
                FontSize = Constants.FontSize,
                Padding = new Thickness(6),
                BorderThickness = new Thickness(0),
                TextWrapping = TextWrapping.Wrap,
                AcceptsReturn = true,
                VerticalContentAlignment = VerticalAlignment.Top
            };
            Child = TextBox;
        }

        public BasicTextBox TextBox { get; }

        public new bool Focus()
        {
            return TextBox.Focus();
        }
    }
}
