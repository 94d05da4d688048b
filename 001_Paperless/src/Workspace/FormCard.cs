using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Obberio.Models;
using Peak.Tools;
using UIUtilities;
using UIUtilities.Workspace;
using static FormCard.FormCardConstants;

namespace Obberio.Workspace
{
    /// <summary>
    /// The card of a document in the workspace: its name, date and tags, and a panel with the archive, no production and planification actions.
    /// </summary>
    public class FormCard : Card
    {
        private FormModelLite _formModelLite;

        public FormCard() : base(true)
        {
            Width = Card.Constants.Width;
            Height = Card.Constants.Height;

            GlobalCardContainer = new Grid { Background = new SolidColorBrush(BodyBackgroundColor) };
            GlobalCardContainer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GlobalCardContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            GlobalCardContainer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            this.AddChild(GlobalCardContainer);

            var header = new StackPanel { Background = new SolidColorBrush(HeaderBackgroundColor) };
            NameLabel = new TextBlock
            {
                FontSize = NameFontSize,
                Foreground = Brushes.White,
                TextWrapping = TextWrapping.Wrap,
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxHeight = NameFontSize * 4,
                Margin = new Thickness(HeaderPadding, HeaderPadding, HeaderPadding, 0)
            };
            header.Children.Add(NameLabel);

            DateLabel = new TextBlock
            {
                FontSize = DateFontSize,
                Foreground = new SolidColorBrush(DateColor),
                Margin = new Thickness(HeaderPadding, 5, HeaderPadding, HeaderPadding)
            };
            header.Children.Add(DateLabel);
            GlobalCardContainer.AddChild(header, 0, 0);

            TagsPanel = new WrapPanel { Margin = new Thickness(HeaderPadding) };
            GlobalCardContainer.AddChild(TagsPanel, 1, 0);

            Footer = new Grid { Background = new SolidColorBrush(ButtonPanelBackgroundColor) };
            Footer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Footer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            GlobalCardContainer.AddChild(Footer, 2, 0);

            ButtonPanel = new StackPanel { Orientation = Orientation.Horizontal, Visibility = Visibility.Collapsed };
            Footer.AddChild(ButtonPanel, 0, 0);

            ArchiveButton = CreatePanelButton(Fa.Solid.Boxarchive, () => ArchiveTapped.Execute());
            NoProductionButton = CreatePanelButton(Fa.Solid.Industry, () => NoProductionTapped.Execute());
            PlanificationButton = CreatePanelButton(Fa.Solid.Calendarclock, HandlePlanificationTapped);

            MoreButton = new BasicButton
            {
                Icon = Fa.Solid.Ellipsis,
                IconSize = ButtonIconSize,
                BackgroundColor = Colors.Transparent,
                ForegroundColor = HeaderBackgroundColor,
                HighlightOnPressed = false
            };
            MoreButton.Element.Width = ButtonSize;
            MoreButton.Element.Height = ButtonSize;
            MoreButton.Tapped += _ => ToggleButtonPanel();
            Footer.AddChild(MoreButton.Element, 0, 1);
        }

        public event Action ArchiveTapped;
        public event Action NoProductionTapped;
        public event Action<bool, Action> NeedToFocus;
        public event Action Flipping;
        public event Action<Action> Unflipped;

        public Grid GlobalCardContainer { get; }

        public FormModelLite FormModelLite
        {
            get => _formModelLite;
            set
            {
                _formModelLite = value;
                UIThreadHandler.Post(Refresh);
            }
        }

        private TextBlock NameLabel { get; }
        private TextBlock DateLabel { get; }
        private WrapPanel TagsPanel { get; }
        private Grid Footer { get; }
        private StackPanel ButtonPanel { get; }
        private BasicButton MoreButton { get; }
        private BasicButton ArchiveButton { get; }
        private BasicButton NoProductionButton { get; }
        private BasicButton PlanificationButton { get; }
        private FlipperManager FlipperManager { get; set; }

        public override void Refresh()
        {
            if (FormModelLite == null)
            {
                return;
            }

            var workspaceManager = ApplicationProvider.Instance.CurrentWorkspaceManager;

            NameLabel.Text = workspaceManager?.GetTranslatedName(FormModelLite.Name, FormModelLite.FormNameTranslations) ?? FormModelLite.Name;
            DateLabel.Text = DateHelper.GetDateString(FormModelLite.FormDate.LocalDateTime, Obberio.Rendering.Properties.Resources.Today, Obberio.Rendering.Properties.Resources.Yesterday, string.Empty, FormModelLite.FormDateHasTime);

            TagsPanel.Children.Clear();
            foreach (var tag in FormModelLite.Tags ?? Enumerable.Empty<string>())
            {
                TagsPanel.Children.Add(new TextBlock
                {
                    Text = tag,
                    FontSize = TagFontSize,
                    Foreground = new SolidColorBrush(TagColor),
                    Margin = new Thickness(0, 0, 10, 5)
                });
            }

            OnPermissionsChanged();
        }

        public void OnPermissionsChanged()
        {
            var user = ApplicationProvider.Instance.CurrentWorkspaceManager?.User;
            bool isArchived = FormModelLite?.IsArchived ?? false;

            ArchiveButton.Visibility = !isArchived ? Visibility.Visible : Visibility.Collapsed;
            NoProductionButton.Visibility = !isArchived && user != null && user.Permissions[UserPermissions.CanApplyNoProduction] ? Visibility.Visible : Visibility.Collapsed;
            PlanificationButton.Visibility = !isArchived && user != null && user.Permissions[UserPermissions.CanAccessPlanification] ? Visibility.Visible : Visibility.Collapsed;
        }

        public void CloseButtonPanel(bool animated)
        {
            if (ButtonPanel.Visibility != Visibility.Visible)
            {
                return;
            }

            if (animated)
            {
                WpfAnimation.AnimateVisibility(ButtonPanelAnimationDuration, ButtonPanel, Visibility.Collapsed);
            }
            else
            {
                ButtonPanel.Visibility = Visibility.Collapsed;
            }
        }

        public void ShowArchiveActivity() => ArchiveButton.ShowActivity();

        public void HideArchiveActivity() => ArchiveButton.HideActivity();

        public void ShowApplyNoProductionActivity() => NoProductionButton.ShowActivity();

        public void HideApplyNoProductionActivity() => NoProductionButton.HideActivity();

        public void HidePlanificationActivity() => PlanificationButton.HideActivity();

        public void Unflip(Action callback)
        {
            if (FlipperManager == null)
            {
                callback.Execute();
                return;
            }

            FlipperManager.Unflip(forceFlip: true, callback);
        }

        protected override void OnTapped(MouseButtonEventArgs e)
        {
            if (FlipperManager != null || Footer.Contains(e))
            {
                return;
            }

            base.OnTapped(e);
        }

        private BasicButton CreatePanelButton(FontAwesomeIcon icon, Action tapped)
        {
            var button = new BasicButton
            {
                Icon = icon,
                IconSize = ButtonIconSize,
                BackgroundColor = Colors.Transparent,
                ForegroundColor = HeaderBackgroundColor
            };
            button.Element.Width = ButtonSize;
            button.Element.Height = ButtonSize;
            button.Tapped += _ => tapped();
            ButtonPanel.Children.Add(button.Element);

            return button;
        }

        private void ToggleButtonPanel()
        {
            if (ButtonPanel.Visibility == Visibility.Visible)
            {
                CloseButtonPanel(true);
                return;
            }

            OnPermissionsChanged();
            WpfAnimation.AnimateVisibility(ButtonPanelAnimationDuration, ButtonPanel, Visibility.Visible);
        }

        private void HandlePlanificationTapped()
        {
            PlanificationButton.ShowActivity();
            CloseButtonPanel(false);

            NeedToFocus.Execute(true, () =>
            {
                Flipping.Execute();

                FlipperManager = new FlipperManager(this);
                FlipperManager.Unflipped += callback =>
                {
                    FlipperManager.SafeDispose();
                    FlipperManager = null;

                    Unflipped.Execute(callback);
                    callback.Execute();
                };
                FlipperManager.FlipAnimation(null);
            });
        }
    }
}
