/*
 * Abstract rounded white Border holding a one-row, one-column star-sized Grid, which derived input
 * boxes fill with their controls. Padding and corner radius come from the nested Constants, and
 * Focusable lets the container take focus so subclasses can hand it to their inner field.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UIUtilities
{
    public abstract class BasicTextContainer : Border
    {
        protected BasicTextContainer()
        {
            Focusable = true;
            Padding = new Thickness(Constants.TextBoxPadding);
            Background = Brushes.White;
            BorderThickness = new Thickness(1);
            BorderBrush = Brushes.White;
            CornerRadius = new CornerRadius(Constants.CornerRadius);
            Grid = new Grid
            {
                HorizontalAlignment = HorizontalAlignment.Left
            };
            Grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            Grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });
            Child = Grid;
        }

        /// <summary>
        /// Only subclasses can reach it; every child placed in it shares its single cell.
        /// </summary>
        protected Grid Grid { get; }

        public static class Constants
        {
            public const int CredentialsFontSize = 20;
            public const int CredentialsLineHeight = 48;
            public const int CornerRadius = 8;
            public const int TextBoxPadding = 10;
            public const int TextBoxLineHeight = 38;
        }
    }
}
