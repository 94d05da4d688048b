/*
 * A blue, rounded Name chip. Its static EstimateWidth measures any name without building a new
 * view by reading the font of one shared empty instance.
 */
using System.Windows.Controls;
using System.Windows.Media;
using UIUtilities.TagComponents.Models;

namespace UIUtilities.TagComponents
{
    public class NameView : CriteriaView
    {
        public NameView(string title) : base(CriteriaType.Name)
        {
            TitleLabel.Text = title;

            BorderBrush = new SolidColorBrush(Color.FromRgb(79, 148, 208));
            Background = new SolidColorBrush(Color.FromRgb(17, 116, 196));
            CornerRadius = new System.Windows.CornerRadius(15);
            RemoveButton.BackgroundColor = Color.FromRgb(79, 148, 208);
            RemoveButton.ForegroundColor = Color.FromRgb(17, 116, 196);
            RemoveButton.Margin = new System.Windows.Thickness(0, 0, 10, 0);
        }

        public static double EstimateWidth(string name, bool withRemoveButton)
        {
            // Adds 41 with the remove button and 22 without, so text measuring 50 gives 91 or 72.
            return new FormattedText(name, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new Typeface(NameViewForMeasure.TitleLabel.FontFamily, NameViewForMeasure.TitleLabel.FontStyle, NameViewForMeasure.TitleLabel.FontWeight, NameViewForMeasure.TitleLabel.FontStretch), NameViewForMeasure.TitleLabel.FontSize, Brushes.Black, VisualTreeHelper.GetDpi(System.Windows.Application.Current.MainWindow).PixelsPerDip).Width + (withRemoveButton ? Constants.WidthMarginWithButton : Constants.WidthMargin);
        }

        /// <summary>
        /// Built when the class's statics are first used. Like any WPF element, it belongs to the
        /// thread that creates it.
        /// </summary>
        private static NameView NameViewForMeasure { get; } = new NameView(string.Empty);
    }
}
