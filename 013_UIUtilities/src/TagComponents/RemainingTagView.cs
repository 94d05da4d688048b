/*
 * A transparent label that reads how many tags are not shown, using a singular or plural resource
 * string and Arial at the chip font size. EstimatedWidth lets a layout reserve room for it beside
 * the chips.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UIUtilities.TagComponents
{
    public class RemainingTagView : Border
    {
        public static class Constants
        {
            public const double Height = 30;

            public const double WidthMargin = 10;
        }

        public RemainingTagView(int remainingTags)
        {
            TitleLabel = new TextBlock()
            {
                Foreground = Brushes.Black,
                FontSize = CriteriaView.Constants.FontSize,
                FontFamily = new FontFamily("Arial"),
                Margin = new Thickness(5, 7, 5, 6),
                VerticalAlignment = VerticalAlignment.Center
            };

            Child = TitleLabel;

            Height = Constants.Height;
            Background = Brushes.Transparent;
            SetRemainingTagText(remainingTags);
        }

        protected TextBlock TitleLabel { get; }

        public string Title => TitleLabel.Text;

        public double EstimatedWidth
        {
            get
            {
                // Measures at a fixed 1.0 pixels per DIP, not at the window's DPI, then adds 10.
                // Unlike CriteriaView, no MaxWidth cap is applied.
                var estimatedWidth = new FormattedText(Title, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new Typeface(TitleLabel.FontFamily, TitleLabel.FontStyle, TitleLabel.FontWeight, TitleLabel.FontStretch), TitleLabel.FontSize, Brushes.Black, 1).Width + Constants.WidthMargin;
                return estimatedWidth;
            }
        }

        public void SetRemainingTagText(int remainingTags)
        {
            // Exactly 1 picks OtherTag; every other count, including 0, picks OtherTags. The count
            // is passed as the format's first argument.
            TitleLabel.Text = string.Format(remainingTags == 1 ? Properties.Resources.OtherTag : Properties.Resources.OtherTags, remainingTags);
        }
    }
}
