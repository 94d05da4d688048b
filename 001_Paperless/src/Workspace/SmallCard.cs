using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Obberio.Models;
using Peak.Tools;
using UIUtilities;
using UIUtilities.Containers;
using LinkModels = Obberio.Models.Link;

namespace Obberio.Workspace
{
    /// <summary>
    /// A small card of the links menu: an external link (a file of the document) or a linked document.
    /// </summary>
    public abstract class SmallCard : Grid
    {
        public static class Constants
        {
            public const double Width = 114;
            public const double Height = 150;
            public const double IconSize = 40;
            public const double CaptionFontSize = 13;
            public const double DateFontSize = 11;
            public const double RemoveButtonSize = 28;
            public const double Padding = 8;
            public static readonly Color BackgroundColor = Colors.White;
            public static readonly Color CaptionColor = Color.FromRgb(60, 60, 60);
            public static readonly Color IconColor = Color.FromRgb(66, 139, 202);
        }

        protected SmallCard(string cardName, FontAwesomeIcon icon, bool canRemove)
        {
            CardName = cardName;
            Width = Constants.Width;
            Height = Constants.Height;
            Background = new SolidColorBrush(Constants.BackgroundColor);
            RenderTransformOrigin = new Point(0.5, 0.5);

            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            IconView = new Border { Margin = new Thickness(Constants.Padding) };
            IconView.SetIcon(icon, Constants.IconSize, Constants.IconColor);
            this.AddChild(IconView, 0, 0);

            CaptionLabel = new TextBlock
            {
                Text = cardName,
                FontSize = Constants.CaptionFontSize,
                Foreground = new SolidColorBrush(Constants.CaptionColor),
                TextWrapping = TextWrapping.Wrap,
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextAlignment = TextAlignment.Center,
                MaxHeight = Constants.CaptionFontSize * 3.5,
                Margin = new Thickness(Constants.Padding, 0, Constants.Padding, Constants.Padding)
            };
            this.AddChild(CaptionLabel, 1, 0);

            if (canRemove)
            {
                RemoveButton = new BasicButton
                {
                    Icon = Fa.Solid.Xmark,
                    IconSize = Constants.RemoveButtonSize / 2,
                    BackgroundColor = BasicButton.Constants.RedBackgroundColor,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    CornerRadius = new CornerRadius(Constants.RemoveButtonSize / 2)
                };
                RemoveButton.Element.Width = Constants.RemoveButtonSize;
                RemoveButton.Element.Height = Constants.RemoveButtonSize;
                RemoveButton.Tapped += _ => RemoveButtonTapped.Execute(this);
                this.AddChild(RemoveButton.Element, 0, 0);
            }

            Activity = new ActivityOverlay();
            this.BindTapEvent(_ => Tapped.Execute(this), RemoveButton?.Element);
        }

        public event Action<SmallCard> Tapped;

        public event Action<SmallCard> RemoveButtonTapped;

        public string CardName { get; protected set; }

        protected Border IconView { get; }

        protected TextBlock CaptionLabel { get; }

        private BasicButton RemoveButton { get; }

        private ActivityOverlay Activity { get; }

        public void ShowActivity()
        {
            Activity.Show(this);
        }

        public void HideActivity()
        {
            Activity.Hide();
        }

        public void ShowRemoveButton()
        {
            if (RemoveButton != null)
            {
                RemoveButton.Visibility = Visibility.Visible;
            }
        }

        public void HideRemoveButton()
        {
            if (RemoveButton != null)
            {
                RemoveButton.Visibility = Visibility.Collapsed;
            }
        }

        public class ExternalLink : SmallCard
        {
            public ExternalLink(LinkModels.ExternalLink externalLink, bool canRemove)
                : base(externalLink.Name, externalLink.GetIcon(), canRemove)
            {
                ExternalLinkModel = externalLink;
            }

            public LinkModels.ExternalLink ExternalLinkModel { get; }

            public string Path => ExternalLinkModel.Path;

            public string OriginalPath => ExternalLinkModel.OriginalPath;
        }

        public class RefExternalLink : ExternalLink
        {
            public RefExternalLink(LinkModels.RefExternalLink refExternalLink, bool canRemove)
                : base(refExternalLink, canRemove)
            {
                var linkIcon = new Border
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = new Thickness(Constants.Padding)
                };
                linkIcon.SetIcon(Fa.Solid.Link, Constants.RemoveButtonSize / 2, Constants.CaptionColor);
                this.AddChild(linkIcon, 0, 0);
            }
        }

        public class Form : SmallCard
        {
            public Form(string name, DateTimeOffset date, bool formDateHasTime, string id, FormModelLite model, bool canRemove)
                : base(name, Fa.Regular.Filelines, canRemove)
            {
                Id = id;

                DateLabel = new TextBlock
                {
                    FontSize = Constants.DateFontSize,
                    Foreground = new SolidColorBrush(Constants.CaptionColor),
                    TextAlignment = TextAlignment.Center,
                    Margin = new Thickness(Constants.Padding, 0, Constants.Padding, Constants.Padding)
                };
                this.AddChild(DateLabel, 2, 0);

                Model = model;
                ShowDate(model?.FormDate ?? date, model?.FormDateHasTime ?? formDateHasTime);
            }

            public string Id { get; }

            public FormModelLite Model { get; private set; }

            private TextBlock DateLabel { get; }

            public void UpdateModel(FormModelLite model)
            {
                Model = model;
                CardName = ApplicationProvider.Instance.CurrentWorkspaceManager.GetTranslatedName(model.Name, model.FormNameTranslations);
                CaptionLabel.Text = CardName;
                ShowDate(model.FormDate, model.FormDateHasTime);
            }

            private void ShowDate(DateTimeOffset date, bool formDateHasTime)
            {
                DateLabel.Text = DateHelper.GetDateString(date.LocalDateTime, Obberio.Rendering.Properties.Resources.Today, Obberio.Rendering.Properties.Resources.Yesterday, string.Empty, formDateHasTime);
            }
        }
    }
}
