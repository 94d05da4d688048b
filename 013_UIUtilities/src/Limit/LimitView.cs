/*
 * Provides a slide-out strip shown beside an invalid value. A red arrow tab stays visible, and
 * dragging or tapping it slides the view left to reveal a link button and a notify button. The
 * four grid columns hold the arrow, a shadow slot, the link button and the notify button. The
 * negative right margin keeps those last two, 74 + 74 = 148 pixels, past the visible edge until
 * the view is translated by -148. IsOpened, InteractionEnabled and IsLinked are shared by the drag
 * handlers, the slide animations and UpdateUI, and OpenedLimitView tracks which view is currently
 * open. Button taps raise LinkTapped or NotifyTapped and show an activity indicator until
 * HideLinkActivity or HideNotifyActivity is called.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Peak.Tools;


namespace UIUtilities.Limit
{
    public class LimitView : Grid, ILimitView
    {
        public static class Constants
        {
            public const float LinkButtonMargin = 17;
            public const float LinkButtonSize = 40;
            public const float LinkButtonWidth = 74;
            public const float NotifyButtonMargin = 14;
            public const float NotifyButtonSize = 51;
            public const float NotifyButtonWidth = 74;
            public const float ArrowButtonWidth = 15;
            public const float ArrowIconSize = 20;
            public const float ShadowWidth = 15;
            /// <summary>
            /// Equals LinkButtonWidth plus NotifyButtonWidth; it is both the hidden right margin
            /// and the translation that fully opens the view.
            /// </summary>
            public const float LimitWidthWithoutArrow = 148;
            public const float PlusIconBorderWidth = 2;
            public static readonly Color ArrowBackgroundColor = Color.FromRgb(205, 28, 25);
            public static readonly Color BackgroundColor = Color.FromRgb(255, 79, 76);
            /// <summary>
            /// The same red as BackgroundColor at alpha 180 of 255, so the arrow looks dimmed while
            /// validation is external.
            /// </summary>
            public static readonly Color ExternalValidationBackgroundColor = Color.FromArgb(180, 255, 79, 76);
            public static readonly Color TextColor = Colors.White;
            /// <summary>
            /// A transparent arrow background with a red icon marks a linked value that can be
            /// viewed, while the view is closed.
            /// </summary>
            public static readonly Color LowImpactArrowBackgroundColor = Colors.Transparent;
        }

        private BasicButton LinkButton { get; }
        private Border AddLinkIcon { get; }
        private BasicButton NotifyButton { get; }
        private BasicButton ArrowButton { get; }

        public bool IsOpened { get; private set; }
        public bool CanAddLink { get; set; }
        public bool CanSeeLinkedDocument { get; set; }
        public bool ExternalValidation { get; set; }
        /// <summary>
        /// This flag is false while a slide animation runs. Toggles and button taps are ignored
        /// until the animation's last step sets it back to true.
        /// </summary>
        private bool InteractionEnabled { get; set; }
        private bool IsLinked { get; set; }
        /// <summary>
        /// Pointer position at mouse-down; each move measures its offset from this point.
        /// </summary>
        private Point LastPoint { get; set; }
        public event Action<LimitAction> LinkTapped;
        public event Action<LimitAction> NotifyTapped;
        private Rectangle Shadow { get; }
        /// <summary>
        /// When set, dragging is disabled and releasing the arrow runs this action instead of
        /// sliding.
        /// </summary>
        public Action ReplacedAction { get; set; }

        public Color? ArrowButtonColor
        {
            get => ArrowButton.BackgroundColor;
            // Assigning null restores the default arrow red.
            set => ArrowButton.BackgroundColor = value ?? Constants.ArrowBackgroundColor;
        }

        public LimitView()
        {
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Constants.ArrowButtonWidth) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Constants.ShadowWidth) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Constants.LinkButtonWidth) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Constants.NotifyButtonWidth) });

            Height = 68;
            InteractionEnabled = true;

            NotifyButton = new BasicButton();
            NotifyButton.BackgroundColor = Constants.BackgroundColor;
            NotifyButton.ForegroundColor = Constants.TextColor;
            NotifyButton.IconSize = Constants.NotifyButtonSize;
            NotifyButton.CornerRadius = new CornerRadius(0);
            NotifyButton.IconOffset = new Thickness(Constants.NotifyButtonMargin, 0, Constants.NotifyButtonMargin, 0);
            NotifyButton.Icon = Fa.Solid.Rss;
            NotifyButton.Tapped += HandleNotifyButtonTapped;
            this.AddChild(NotifyButton.Element, 0, 3);

            LinkButton = new BasicButton();
            LinkButton.BackgroundColor = Constants.BackgroundColor;
            LinkButton.ForegroundColor = Constants.TextColor;
            LinkButton.IconSize = Constants.LinkButtonSize;
            LinkButton.CornerRadius = new CornerRadius(0);
            LinkButton.IconOffset = new Thickness(Constants.LinkButtonMargin, 0, Constants.LinkButtonMargin, 0);
            LinkButton.Icon = Fa.Regular.File;
            // The badge sits over the button with hit testing off, so it cannot show the press
            // itself. These handlers darken its background by 0.2 on mouse-down and restore it
            // when the pointer leaves, so it follows the button underneath.
            LinkButton.Element.BindTapEvent(tapped: null, mouseDown: () =>
            {
                AddLinkIcon.Background = new SolidColorBrush(Constants.BackgroundColor.Darken(0.2f));
            }, mouseLeave: () =>
            {
                AddLinkIcon.Background = new SolidColorBrush(Constants.BackgroundColor);
            });
            LinkButton.Tapped += HandleLinkButtonTapped;
            this.AddChild(LinkButton.Element, 0, 2);

            AddLinkIcon = new Border();
            AddLinkIcon.SetIcon(Fa.Solid.Circleplus, 20, Constants.TextColor);
            AddLinkIcon.Background = new SolidColorBrush(Constants.BackgroundColor);
            // The badge is placed in the bottom-left corner of the link column. Its visibility
            // depends on IsLinked: it is shown only while no link exists.
            AddLinkIcon.Margin = new Thickness(10, 0, 0, 6);
            AddLinkIcon.VerticalAlignment = VerticalAlignment.Bottom;
            AddLinkIcon.HorizontalAlignment = HorizontalAlignment.Left;
            AddLinkIcon.Height = 21;
            AddLinkIcon.Width = 21;
            AddLinkIcon.IsHitTestVisible = false;
            this.AddChild(AddLinkIcon, 0, 2);

            ArrowButton = new BasicButton();
            ArrowButton.BackgroundColor = Constants.ArrowBackgroundColor;
            ArrowButton.ForegroundColor = Constants.TextColor;
            ArrowButton.Icon = Fa.Solid.Caretleft;
            ArrowButton.IconSize = Constants.ArrowIconSize;
            ArrowButton.CornerRadius = new CornerRadius(0);
            ArrowButton.Element.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            ArrowButton.Element.PreviewMouseMove += OnPreviewMouseMove;
            ArrowButton.Element.PreviewMouseLeftButtonUp += OnPreviewMouseLeftButtonUp;
            this.AddChild(ArrowButton.Element, 0, 1);

            ImageBrush shadowBrush = new ImageBrush();
            shadowBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("Images/BlackShadow_RightToLeft.png".ToResourceUri()));
            Shadow = new Rectangle();
            // The shadow starts fully transparent; SlideOpen fades it in and Close fades it out.
            Shadow.Opacity = 0;
            Shadow.Width = Constants.ShadowWidth;
            Shadow.HorizontalAlignment = HorizontalAlignment.Left;
            Shadow.Fill = shadowBrush;
            Shadow.IsHitTestVisible = false;
            this.AddChild(Shadow, 0, 0);

            Visibility = Visibility.Hidden;
            // The view starts hidden with the two buttons pushed off the right edge;
            // ShowInvalidityIndicator makes it visible.
            Margin = new Thickness(0, 0, -Constants.LimitWidthWithoutArrow, 0);
        }

        public void ShowInvalidityIndicator(bool isLinked)
        {
            // IsLinked must be stored before UpdateUI, which picks the arrow's look from it.
            IsLinked = isLinked;
            LinkButton.ForegroundColor = Constants.TextColor;
            Visibility = Visibility.Visible;
            UpdateUI();
            AddLinkIcon.Visibility = IsLinked ? Visibility.Hidden : Visibility.Visible;
        }

        public void HideInvalidityIndicator()
        {
            // This closes whichever view is registered as open, which may be this one or another
            // one.
            OpenedLimitView.CloseCurrent();
            Visibility = Visibility.Hidden;
        }

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ReplacedAction != null)
                return;

            if (!IsOpened)
            {
                // Pressing a closed view first closes any other open view and then registers this
                // one, so one view is tracked as open.
                OpenedLimitView.CloseCurrent();
                OpenedLimitView.Current = this;
            }

            LastPoint = e.GetPosition(this);
            // A linked view with a transparent arrow turns it back to solid red as soon as the
            // pointer goes down.
            if (IsLinked && ArrowButton.BackgroundColor != Constants.ArrowBackgroundColor)
            {

                ActionQueue queue = new();
                queue.Enqueue(() =>
                {
                    ArrowButton.AnimateBackgroundColor(0.2, Constants.ArrowBackgroundColor);
                    ArrowButton.AnimateForegroundColor(0.2, Constants.TextColor);
                });
                queue.Run();
            }
            ((UIElement)sender).CaptureMouse();
        }

        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (ReplacedAction != null)
                return;

            if (!((UIElement)sender).IsMouseCaptured)
                return;
            Point nextPoint = e.GetPosition(this);
            // LastPoint is not updated during the move, so the offset is measured from the press
            // point.
            double offset = nextPoint.X - LastPoint.X;

            ActionQueue queue = new();
            queue.Enqueue(next =>
            {
                ArrowButton.ScaleIconX(0.2, IsOpened ? -1 : 1, next);
            });
            if (IsLinked && ArrowButton.BackgroundColor != Constants.ArrowBackgroundColor)
            {
                queue.Enqueue(next =>
                {
                    ArrowButton.AnimateBackgroundColor(0.2, Constants.ArrowBackgroundColor);
                    ArrowButton.AnimateForegroundColor(0.2, Constants.TextColor, next);
                });
            }

            // The queued icon flip and color change run only when the drag direction flips
            // IsOpened. The flip reads IsOpened after it has changed, so it scales to -1 when
            // opening and to 1 when closing.
            if (offset > 0 && !IsOpened)
            {
                IsOpened = true;
                queue.Run();
            }
            else if (offset < 0 && IsOpened)
            {
                IsOpened = false;
                queue.Run();
            }

            // The new offset is clamped to the range -148 to 0. For example, a current OffsetX of
            // -100 with an offset of -70 gives -170, which is clamped to -148.
            RenderTransform = new TranslateTransform(Math.Min(Math.Max(RenderTransform.Value.OffsetX + offset, -Constants.LimitWidthWithoutArrow), 0), 0);
            // The shadow's opacity is taken from the negated sum of the transform offset just set
            // and this move's offset.
            ShadowHelper.UpdateShadowsAlpha(Shadow, -(RenderTransform.Value.OffsetX + offset), 0, 5);
        }

        private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ReplacedAction != null)
                ReplacedAction.Execute();
            else
                ToggleSlide();
            ((UIElement)sender).ReleaseMouseCapture();
        }

        /// <summary>
        /// ToggleSlide decides by IsOpened as it stands at release, and a move during the drag may
        /// already have changed it. InteractionEnabled is cleared here and set again only by the
        /// last queued step of SlideOpen or Close.
        /// </summary>
        private void ToggleSlide()
        {
            if (!InteractionEnabled)
                return;

            InteractionEnabled = false;
            if (!IsOpened)
                SlideOpen();
            else
                Close();
        }

        private void SlideOpen()
        {
            // A linked view shows a solid red arrow while it is open.
            if (IsLinked)
            {
                ArrowButton.BackgroundColor = Constants.ArrowBackgroundColor;
                ArrowButton.ForegroundColor = Constants.TextColor;
            }

            ActionQueue queue = new();
            // Step one slides and fades the shadow in. The queue goes on when the opacity
            // animation ends, waits 0.1 seconds, and then mirrors the arrow icon.
            queue.Enqueue(next =>
            {
                WpfAnimation.TranslateToX(0.2, this, -Constants.LimitWidthWithoutArrow, EasingFunctions.Sine);
                WpfAnimation.AnimateDouble(0.2, Shadow, OpacityProperty, 1, next);
            });
            queue.Wait(0.1);
            queue.Enqueue(next =>
            {
                ArrowButton.ScaleIconX(0.2, -1, next);
            });
            queue.Enqueue(() =>
            {
                // IsOpened is set before the check so that Close, which returns early when the
                // view is closed, still runs. If another view became current during the animation,
                // this one slides back instead of staying open.
                IsOpened = true;
                if (this != OpenedLimitView.Current)
                {
                    Close();
                    return;
                }
                InteractionEnabled = true;
            });
            queue.Run();
        }

        public void Close()
        {
            // Nothing happens for a view that is already closed, so CloseCurrent can be called at
            // any time.
            if (!IsOpened)
                return;

            ActionQueue queue = new();
            queue.Enqueue(next =>
            {
                WpfAnimation.TranslateToX(0.2, this, 0);
                WpfAnimation.AnimateDouble(0.2, Shadow, OpacityProperty, 0, next);
            });
            queue.Wait(0.1);
            queue.Enqueue(next =>
            {
                ArrowButton.ScaleIconX(0.2, 1, next);
            });
            // After closing, a linked view fades back to the transparent arrow with a red icon.
            if (IsLinked)
            {
                queue.Enqueue(next =>
                {
                    ArrowButton.AnimateBackgroundColor(0.2, Constants.LowImpactArrowBackgroundColor);
                    ArrowButton.AnimateForegroundColor(0.2, Constants.BackgroundColor, next);
                });
            }
            queue.Enqueue(() =>
            {
                IsOpened = false;
                InteractionEnabled = true;
            });
            queue.Run();
        }

        private void UpdateUI()
        {
            // External validation wins over every other state: the arrow is disabled and its icon
            // is made fully transparent.
            if (ExternalValidation)
            {
                ArrowButton.IsEnabled = false;
                ArrowButton.BackgroundColor = Constants.ExternalValidationBackgroundColor;
                ArrowButton.ForegroundColor = Color.FromArgb(0, 0, 0, 0);
                return;
            }
            // This branch covers an open view, no link yet, or a link the user may not see. The
            // arrow is solid red, and when CanAddLink is false the icon gets the background color,
            // so it cannot be seen and the arrow is disabled.
            if (IsOpened || !IsLinked || !CanSeeLinkedDocument)
            {
                ArrowButton.BackgroundColor = Constants.ArrowBackgroundColor;
                ArrowButton.ForegroundColor = CanAddLink ? Constants.TextColor : Constants.ArrowBackgroundColor;
                ArrowButton.IsEnabled = CanAddLink;
                // Mirrors the icon at once, with a duration of 0, so an open view points the right
                // way.
                if (IsOpened)
                    ArrowButton.ScaleIconX(0, -1);
            }
            else
            {
                ArrowButton.BackgroundColor = Constants.LowImpactArrowBackgroundColor;
                ArrowButton.ForegroundColor = Constants.BackgroundColor;
                ArrowButton.Visibility = Visibility.Visible;
                ArrowButton.IsEnabled = true;
            }
        }

        private void HandleLinkButtonTapped(BasicButton button)
        {
            if (!InteractionEnabled)
                return;

            // For a new link the badge is hidden while the activity indicator shows;
            // HideLinkActivity brings it back if the view is still unlinked.
            if (!IsLinked)
                AddLinkIcon.Visibility = Visibility.Hidden;
            LinkButton.ShowActivity();
            LinkTapped.Execute(LimitAction.AddLink);
            UpdateUI();
        }

        private void HandleNotifyButtonTapped(BasicButton button)
        {
            if (!InteractionEnabled)
                return;

            // The icon shrinks from 51 to 40 during the activity indicator; HideNotifyActivity
            // restores it.
            NotifyButton.IconSize = Constants.LinkButtonSize;
            NotifyButton.ShowActivity();
            NotifyTapped.Execute(LimitAction.NotifyUser);
            UpdateUI();
        }

        public void HideLinkActivity()
        {
            LinkButton.HideActivity();
            AddLinkIcon.Visibility = IsLinked ? Visibility.Hidden : Visibility.Visible;
        }

        public void HideNotifyActivity()
        {
            NotifyButton.HideActivity();
            NotifyButton.IconSize = Constants.NotifyButtonSize;
        }
    }
}
