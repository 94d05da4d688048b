/*
 * Shows a tag as a criteria view: the title is trimmed with an ellipsis, the remove button is
 * optional and the corners are rounded. The constructor chain defaults to the shared default
 * margin, a height of 30 and a capped title width of 220 with a remove button or 260 without.
 * EstimateWidth predicts a tag's width before layout by measuring text in the font of a shared,
 * empty TagView and adding fixed padding for the button and edges.
 */
using UIUtilities.TagComponents.Models;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UIUtilities.Properties;

namespace UIUtilities.TagComponents
{
    public class TagView : CriteriaView
    {
        public TagView(string tagTitle, bool showRemoveButton) : this(tagTitle, Constants.DefaultMargin, 30, showRemoveButton)
        {

        }

        /// <summary>
        /// Fills in the default margin and a height of 30 while keeping the caller's max-width
        /// choice.
        /// </summary>
        public TagView(string tagTitle, bool showRemoveButton, bool shouldApplyMaxWidth) : this(tagTitle, Constants.DefaultMargin, 30, showRemoveButton, shouldApplyMaxWidth)
        {

        }

        public TagView(string tagTitle, Thickness margin, double tagHeight, bool showRemoveButton) : this(tagTitle, margin, tagHeight, showRemoveButton, true)
        {
        }
        public TagView(string tagTitle, Thickness margin, double tagHeight, bool showRemoveButton, bool shouldApplyMaxWidth) : base(CriteriaType.Tag)
        {
            TitleLabel.Text = tagTitle;
            TitleLabel.Foreground = Brushes.Black;

            TitleLabel.FontFamily = new FontFamily("Arial");
            TitleLabel.TextTrimming = TextTrimming.CharacterEllipsis;

            // The cap applies to the title label, not to the whole tag, and it is narrower when
            // the remove button takes room.
            if (shouldApplyMaxWidth)
            {
                TitleLabel.MaxWidth = showRemoveButton ? TagViewConstants.MaxWidthWithRemoveButton : TagViewConstants.MaxWidth;
            }
            Height = tagHeight;
            Margin = margin;

            CornerRadius = new CornerRadius(5);

            // Collapsed, so a tag without the button does not reserve its space.
            RemoveButton.Visibility = showRemoveButton ? Visibility.Visible : Visibility.Collapsed;

        }



        /// <summary>
        /// Forwards to the title label, which is also where EstimateWidth reads its font size.
        /// </summary>
        public double FontSize
        {
            get
            {
                return TitleLabel.FontSize;
            }
            set
            {
                TitleLabel.FontSize = value;
            }
        }

        public Thickness TagTitleMargin
        {
            get
            {
                return TitleLabel.Margin;
            }
            set
            {
                TitleLabel.Margin = value;
            }
        }

        /// <summary>
        /// A shared, never-displayed instance whose title font settings provide the typeface and
        /// size used for measuring.
        /// </summary>
        private static TagView TagViewForMeasure { get; } = new TagView(string.Empty, true);

        /// <summary>
        /// Measures the text at the main window's DPI scaling and adds 41 units of padding with the
        /// remove button, or 22 without. Application.Current.MainWindow must exist when this is
        /// called.
        /// </summary>
        public static double EstimateWidth(string tag, bool withRemoveButton)
        {
            return new FormattedText(
               tag,
               System.Globalization.CultureInfo.CurrentCulture,
               FlowDirection.LeftToRight,
               new Typeface(TagViewForMeasure.TitleLabel.FontFamily, TagViewForMeasure.TitleLabel.FontStyle, TagViewForMeasure.TitleLabel.FontWeight, TagViewForMeasure.TitleLabel.FontStretch),
               TagViewForMeasure.FontSize,
               Brushes.Black,
                VisualTreeHelper.GetDpi(Application.Current.MainWindow).PixelsPerDip).Width + (withRemoveButton ? 41 : 22);
        }

        public void SetTextTrimming(TextTrimming trim)
        {
            TitleLabel.TextTrimming = trim;
        }

        /// <summary>
        /// MinWidth is the smallest width the controller will shrink a tag to before it drops the
        /// tag.
        /// </summary>
        public static class TagViewConstants
        {
            public static readonly float MaxWidthWithRemoveButton = 220;
            public static readonly float MaxWidth = 260;
            public static readonly float MinWidth = 27;
        }

        /// <summary>
        /// Optional styling that TagContainerController applies to each tag it creates.
        /// </summary>
        public class TagViewProperties
        {

            public TagViewProperties(Thickness margin, double height, double fontSize, Thickness titleMargin)
            {
                Margin = margin;
                Height = height;
                FontSize = fontSize;
                TitleMargin = titleMargin;
            }
            public Thickness Margin { get; set; }
            public double Height { get; set; }
            public double FontSize { get; set; }
            public Thickness TitleMargin { get; set; }
        }

    }


}
