/*
 * An abstract tag chip: a Border holding a dock panel with a title on the left and a round remove
 * button on the right. Pressing the button raises RemoveTapped with the view itself, so a listener
 * can remove that exact instance. Subclasses call the base constructor with their CriteriaType,
 * fill TitleLabel and override the colours it sets. EstimatedWidth predicts the chip's width from
 * the title text.
 */
using System;
using System.Windows.Media;
using Peak.Tools;
using UIUtilities.Titles;
using UIUtilities.TagComponents.Models;
using System.Windows.Controls;
using System.Windows;

namespace UIUtilities.TagComponents
{
    public abstract class CriteriaView : Border
    {
        public static class Constants
        {
            public const double FontSize = 12;

            public static readonly Thickness DefaultMargin = new Thickness(5, 5, 0, 0);

            public static readonly Color TagBackgroundColor = Color.FromRgb(240, 240, 215);

            public const float RemoveIconSize = 8;

            public const float SpaceBetweenTag = 5;

            public const double Height = 30;

            public const int WidthMargin = 22;

            /// <summary>
            /// The wider margin that NameView.EstimateWidth uses when the remove button is counted;
            /// the plain 22 applies without it.
            /// </summary>
            public const int WidthMarginWithButton = 41;
        }

        protected CriteriaView(CriteriaType type)
        {
            Type = type;

            Container = new DockPanel();
            // The dock panel is the Border's single child; every other element goes inside it.
            Child = Container;

            TitleLabel = new TextBlock()
            {
                Foreground = Brushes.White,
                FontSize = Constants.FontSize,
                MaxHeight = 15,
                Margin = new Thickness(10, 7, 10, 6),
                VerticalAlignment = VerticalAlignment.Center
            };
            Container.AddChild(TitleLabel, Dock.Left);

            // Border's default style
            Height = Constants.Height;
            BorderThickness = new Thickness(1);
            BorderBrush = new SolidColorBrush(Color.FromArgb(50, 0, 0, 0));

            Background = new SolidColorBrush(Constants.TagBackgroundColor);

            RemoveButton = new BasicButton()
            {
                Icon = Fa.Solid.Xmark,
                IconSize = Constants.RemoveIconSize,
                ForegroundColor = Constants.TagBackgroundColor,
                BackgroundColor = Color.FromRgb(120, 120, 107),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 5, 0),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(4, 3, 4, 3)
            };

            // The view is passed along because one handler may serve many chips.
            RemoveButton.Tapped += _ => RemoveTapped.Execute(this);

            Container.AddChild(RemoveButton.Element, Dock.Right);
        }

        public event Action<CriteriaView> RemoveTapped;

        private DockPanel Container { get; }

        protected TextBlock TitleLabel { get; }

        public string Title => TitleLabel.Text;

        public CriteriaType Type { get; private set; }

        public BasicButton RemoveButton { get; set; }

        public double EstimatedWidth
        {
            get
            {
                // Measures the title with the label's own typeface and size at the main window's
                // DPI, which needs Application.Current.MainWindow to exist, then adds 22 for
                // padding. For example, 60 units of text give 82.
                var estimatedTextWidth = new FormattedText(Title, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new Typeface(TitleLabel.FontFamily, TitleLabel.FontStyle, TitleLabel.FontWeight, TitleLabel.FontStretch), TitleLabel.FontSize, Brushes.Black, VisualTreeHelper.GetDpi(System.Windows.Application.Current.MainWindow).PixelsPerDip).Width + Constants.WidthMargin;   
                // In WPF MaxWidth is infinite unless set, so the cap only applies once a caller
                // limits it.
                return Math.Min(estimatedTextWidth, MaxWidth);
            }
        }
    }
}
