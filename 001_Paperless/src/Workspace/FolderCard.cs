using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Obberio.Models;
using Obberio.Models.Link;
using Peak.Tools;
using UIUtilities;

namespace Obberio.Workspace
{
    /// <summary>
    /// A folder of external links in the links menu. The root folder has no title; the back card shows the opened folder with an arrow to go back.
    /// </summary>
    public class FolderCard : Grid
    {
        public static class Constants
        {
            public const double Width = 114;
            public const double Height = 150;
            public const double IconSize = 50;
            public const double TitleFontSize = 13;
            public const double BackArrowSize = 28;
            public const double Padding = 8;
            public static readonly Color BackgroundColor = Colors.White;
            public static readonly Color TitleColor = Color.FromRgb(60, 60, 60);
            public static readonly Color IconColor = Color.FromRgb(240, 173, 78);
        }

        private string _title;

        public FolderCard(string title, bool isBackCard)
            : this(title, new List<SmallCard.ExternalLink>(), new SortedListBy<ExternalLink, string>(l => l.Name), new SortedListBy<RefExternalLink, string>(l => l.Name), new SortedListBy<CopyExternalLink, string>(l => l.Name), isBackCard)
        {
        }

        public FolderCard(string title, List<SmallCard.ExternalLink> externalLinkCards, SortedListBy<ExternalLink, string> externalLinks, SortedListBy<RefExternalLink, string> refExternalLinks, SortedListBy<CopyExternalLink, string> copyExternalLinks, bool isBackCard)
        {
            ExternalLinkCards = externalLinkCards;
            ExternalLinks = externalLinks;
            RefExternalLinks = refExternalLinks;
            CopyExternalLinks = copyExternalLinks;

            Width = Constants.Width;
            Height = Constants.Height;
            Background = new SolidColorBrush(Constants.BackgroundColor);
            HorizontalAlignment = HorizontalAlignment.Left;
            RenderTransformOrigin = new Point(0.5, 0.5);

            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var icon = new Border { Margin = new Thickness(Constants.Padding) };
            icon.SetIcon(isBackCard ? Fa.Solid.Folderopen : Fa.Solid.Folder, Constants.IconSize, Constants.IconColor);
            this.AddChild(icon, 0, 0);

            TitleLabel = new TextBlock
            {
                FontSize = Constants.TitleFontSize,
                Foreground = new SolidColorBrush(Constants.TitleColor),
                TextWrapping = TextWrapping.Wrap,
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextAlignment = TextAlignment.Center,
                MaxHeight = Constants.TitleFontSize * 3.5,
                Margin = new Thickness(Constants.Padding, 0, Constants.Padding, Constants.Padding)
            };
            this.AddChild(TitleLabel, 1, 0);

            BackArrow = new BasicButton
            {
                Icon = Fa.Solid.Arrowleft,
                IconSize = Constants.BackArrowSize / 2,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                CornerRadius = new CornerRadius(Constants.BackArrowSize / 2),
                Visibility = Visibility.Collapsed
            };
            BackArrow.Element.Width = Constants.BackArrowSize;
            BackArrow.Element.Height = Constants.BackArrowSize;
            BackArrow.Element.Margin = new Thickness(Constants.Padding);
            this.AddChild(BackArrow.Element, 0, 0);

            Title = title;
            this.BindTapEvent(() => Tapped.Execute(this));
        }

        public event Action<FolderCard> Tapped;

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                TitleLabel.Text = value;
            }
        }

        public bool IsRoot => Title == null;

        public List<SmallCard.ExternalLink> ExternalLinkCards { get; }

        public SortedListBy<ExternalLink, string> ExternalLinks { get; }

        public SortedListBy<RefExternalLink, string> RefExternalLinks { get; }

        public SortedListBy<CopyExternalLink, string> CopyExternalLinks { get; }

        public BasicButton BackArrow { get; }

        private TextBlock TitleLabel { get; }
    }
}
