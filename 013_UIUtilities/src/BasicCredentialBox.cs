using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace UIUtilities;
/// <summary>
/// Derived boxes add their controls to Grid, since a Border holds only one child.
/// </summary>
public abstract class BasicCredentialBox : Border
{
    protected BasicCredentialBox()
    {
        // A Border is not focusable by default; this lets the box take keyboard focus.
        Focusable = true;
        Padding = new Thickness(10);
        Background = Brushes.White;
        BorderThickness = new Thickness(1);
        // Matches Background, so the border stays invisible until a brush is changed.
        BorderBrush = Brushes.White;
        CornerRadius = new CornerRadius(8);
        Grid = new Grid();
        // Left alignment sizes the grid to its content rather than stretching it.
        Grid.HorizontalAlignment = HorizontalAlignment.Left;
        Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        Grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        Child = Grid;
    }


    protected Grid Grid { get; }


    #region Shared variables
    //
    // Summary:
    //     Common constant values for BasicCredentialBox components.
    public static class Constants
    {
        //
        // Summary:
        //     Default font size for BasicCredentialBox components.
        public const int CredentialsFontSize = 20;

        //
        // Summary:
        //     Default line height for the text Grid in BasicCredentialBox components.
        public const int CredentialsLineHeight = 48;

        //
        // Summary:
        //     Corner radius value for BasicCredentialBox components.
        public const int CornerRadius = 8;

        //
        // Summary:
        //     Default padding for TextBoxes.
        public const int TextBoxPadding = 10;

        //
        // Summary:
        //     Default line height for the text boxes in BasicCredentialBox components.
        public const int TextBoxLineHeight = 38;
    }
    #endregion

}
