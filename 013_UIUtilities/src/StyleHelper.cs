using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UIUtilities
{
    /// <summary>
    /// Builds the control templates that show a text box's value or placeholder as a plain text block.
    /// </summary>
    public static class StyleHelper
    {
        private static class Constants
        {
            public static readonly Color PlaceholderColor = UIConstants.PlaceholderColor;
        }

        public static FrameworkElementFactory CreateTextBlockFactory(Control control, double lineHeight, TextAlignment textAlignment)
        {
            var factory = new FrameworkElementFactory(typeof(TextBlock));
            factory.SetValue(TextBlock.TextAlignmentProperty, textAlignment);
            factory.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
            factory.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis);
            factory.SetValue(FrameworkElement.VerticalAlignmentProperty, control.VerticalContentAlignment);
            factory.SetValue(TextBlock.PaddingProperty, control.Padding);
            factory.SetValue(TextBlock.FontSizeProperty, control.FontSize);
            factory.SetValue(TextBlock.FontFamilyProperty, control.FontFamily);
            factory.SetValue(TextBlock.ForegroundProperty, control.Foreground);
            if (lineHeight > 0 && !double.IsNaN(lineHeight))
            {
                factory.SetValue(TextBlock.LineHeightProperty, lineHeight);
                factory.SetValue(TextBlock.LineStackingStrategyProperty, LineStackingStrategy.BlockLineHeight);
            }
            return factory;
        }

        public static FrameworkElementFactory CreatePlaceholderFactory(Control control, double lineHeight, TextAlignment textAlignment, string placeholderText)
        {
            var factory = CreateTextBlockFactory(control, lineHeight, textAlignment);
            factory.SetValue(TextBlock.TextProperty, placeholderText);
            factory.SetValue(TextBlock.ForegroundProperty, new SolidColorBrush(Constants.PlaceholderColor));
            return factory;
        }

        public static Setter CreateTemplateSetter(FrameworkElementFactory content)
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, Brushes.Transparent);
            border.AppendChild(content);
            return new Setter(Control.TemplateProperty, new ControlTemplate(typeof(Control)) { VisualTree = border });
        }
    }
}
