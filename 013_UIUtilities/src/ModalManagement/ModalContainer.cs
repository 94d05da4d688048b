/*
 * Presents one Modal at a time in a shared grid pushed onto the default adorner decorator, fading
 * and scaling it in and out over 0.15 s. Three pieces of state drive it: CurrentModal (shown),
 * NextModal (a single queued request) and IsInAnimation (a transition is running). ShowModal
 * queues a modal, and ShowNextModal either presents it directly or first hides the current one,
 * whose hide completion then calls ShowNextModal again. UI interaction is switched off for each
 * animation and back on in its completion handler.
 */
using Peak.Tools;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using TranslateTransform = System.Windows.Media.TranslateTransform;

namespace UIUtilities.ModalManagement {

    public class ModalContainer  {
        private static class ModalConstants
        {
            public const double ModalFadeAnimationTime = 0.15; // seconds
        }
        private static ModalContainer _instance;
        /// <summary>
        /// Builds a 3×4 grid: the star rows and columns centre the auto-sized middle cell, where
        /// the content sits in row 2 and the title bar with its buttons in row 1. The dim rectangle
        /// spans every cell, so taps anywhere outside the content reach it. The container starts
        /// transparent.
        /// </summary>
        public ModalContainer()
        {

            GlobalContainer = new Grid();
            GlobalContainer.Opacity = 0;
            GlobalContainer.RenderTransformOrigin = new Point(0.5, 0.5);
            GlobalContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            GlobalContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            GlobalContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            GlobalContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            GlobalContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45, GridUnitType.Pixel) });
            GlobalContainer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GlobalContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            DarkForeground = new Rectangle();
            DarkForeground.BindTapEvent(HandleBackgroundTapped);
            GlobalContainer.AddChild(DarkForeground, 0, 0, GlobalContainer.RowDefinitions.Count, GlobalContainer.ColumnDefinitions.Count);

            ModalContent = new Grid();
            GlobalContainer.AddChild(ModalContent, 2, 1);

            ModalTitleContainer = new Rectangle();
            ModalTitleContainer.Fill = Brushes.Black;
            GlobalContainer.AddChild(ModalTitleContainer, 1, 1);

            ModalTitle = new TextBlock();
            ModalTitle.HorizontalAlignment = HorizontalAlignment.Center;
            ModalTitle.VerticalAlignment = VerticalAlignment.Center;
            ModalTitle.Foreground = Brushes.White;
            ModalTitle.FontSize = 18;
            GlobalContainer.AddChild(ModalTitle, 1, 1);
        }

        public event Action AllModalClosed;

        /// <summary>
        /// Created on first access and then reused.
        /// </summary>
        public static ModalContainer Instance => _instance ?? (_instance = new ModalContainer());
        public bool HasVisibleModal => CurrentModal != null;

        private Grid GlobalContainer { get; }
        private Rectangle ModalTitleContainer { get; }
        private TextBlock ModalTitle { get; }
        private BasicButton RightButton { get; set; }
        private BasicButton LeftButton { get; set; }

        public Modal CurrentModal { get; private set; }
        private Modal NextModal { get; set; }
        private Rectangle DarkForeground { get; }
        public Panel ModalContent { get; }
        public bool IsInAnimation { get; private set; }

        public static bool IsInitialized() {
            return _instance != null;
        }

        /// <summary>
        /// A modal that opted out of tap-to-close ignores the tap. Otherwise a custom handler
        /// replaces the default hide; with no modal shown, HideModal only runs its callback.
        /// </summary>
        private void HandleBackgroundTapped(MouseButtonEventArgs e)
        {
            if (CurrentModal != null && !CurrentModal.ShouldCloseWhenTappingOutside)
                return;

            if (CurrentModal?.OnDarkForegroundTapped != null)
                CurrentModal.OnDarkForegroundTapped.Invoke();
            else
                HideModal();
        }

        public void ShowModal(Modal modal)
        {
            ShowModal(modal, null);
        }

        /// <summary>
        /// Only one modal can be queued. A request made while another is queued is dropped, and the
        /// dropped modal receives its begin and finished hiding events so its listeners see it as
        /// closed, unless it is the modal already queued or shown.
        /// </summary>
        public void ShowModal(Modal modal, Action callback)
        {
            // if there's already a modal queued for presentation
            if (NextModal != null)
            {
                // if the modal is not the one already queued or presented
                if (NextModal != modal && CurrentModal != modal)
                {
                    modal.OnBeginHiding();
                    modal.OnFinishedHiding();
                }
                return;
            }

            // if an animation is in progress
            if (IsInAnimation)
            {
                // wait until the animation is complete
                UIThreadHandler.WaitUntilAsync(() => !IsInAnimation, 2000, () =>
                {
                    IsInAnimation = true; // prevent potential race condition by setting in the callback UI thread
                    NextModal = modal;
                    ShowNextModal(callback);
                });
                return;
            }

            // Not animating: queue the modal and present it now.
            NextModal = modal;
            ShowNextModal(callback);

        }

        /// <summary>
        /// With a modal already shown, IsInAnimation is cleared so HideModal does not return early;
        /// the waiting path in ShowModal sets it just before this call. HideModal's completion sees
        /// NextModal and re-enters here with CurrentModal null. The original callback then runs
        /// after the new modal has finished showing.
        /// </summary>
        private void ShowNextModal(Action callback)
        {
            // if there's a current modal, let's transition
            if (CurrentModal != null)
            {
                IsInAnimation = false;
                HideModal(callback);
                return;
            }
            
            // present the modal
            var modalToShow = CurrentModal = NextModal;
            NextModal = null;

            UIThreadHandler.UIUtilitiesCallToInteractionEnabledMessage.Execute("False in ShowNextModal");
            UIThreadHandler.InteractionEnabled = false;
            IsInAnimation = true;
            modalToShow.OnBeginShowing();

            // With no title, the title row collapses to 0 px, so the content sits directly under
            // the centring row.
            GlobalContainer.RowDefinitions[1].Height = modalToShow.ModalTitle.IsNullOrEmpty() ? new GridLength(0, GridUnitType.Pixel) : new GridLength(45, GridUnitType.Pixel);

            // The buttons share the title bar cell and are pinned to its left and right edges.
            if (modalToShow.LeftButton != null)
            {
                LeftButton = modalToShow.LeftButton;
                LeftButton.HorizontalAlignment = HorizontalAlignment.Left;
                LeftButton.Margin = new Thickness(4);
                GlobalContainer.AddChild(LeftButton.Element, 1, 1);
            }

            if (modalToShow.RightButton != null)
            {
                RightButton = modalToShow.RightButton;
                RightButton.HorizontalAlignment = HorizontalAlignment.Right;
                RightButton.Margin = new Thickness(4);
                GlobalContainer.AddChild(RightButton.Element, 1, 1);
            }

            ModalTitle.Text = modalToShow.ModalTitle;


            RefreshModalPosition();

            // A WPF element can have only one parent, so the content is detached from wherever it
            // was before it is added to the panel.
            modalToShow.ModalContent.Parent.RemoveChild(modalToShow.ModalContent);
            ModalContent.Children.Add(modalToShow.ModalContent);

            DarkForeground.Fill = new SolidColorBrush(modalToShow.DarkForegroundColor);
            // The modal starts at its AnimationScale and is animated to 1 while fading from 0 to
            // 1. With the default scale of 1, it only fades.
            GlobalContainer.RenderTransform = new ScaleTransform(modalToShow.AnimationScale, modalToShow.AnimationScale);
            // Pushed onto the decorator's modal stack; HideModal pops it after the fade-out.
            CustomAdornerDecorator.DefaultDecorator.ModalAdornerContents.Push(GlobalContainer);

            // animate the transition
            WpfAnimation.ScaleTo(ModalConstants.ModalFadeAnimationTime, GlobalContainer, 1d);
            // Runs when the fade-in ends: interaction is re-enabled and the animation flag is
            // cleared before the modal's finished event and the caller's callback run.
            WpfAnimation.AnimateDouble(ModalConstants.ModalFadeAnimationTime, GlobalContainer, UIElement.OpacityProperty, 1,
                () =>
                {
                    UIThreadHandler.UIUtilitiesCallToInteractionEnabledMessage.Execute("True in ShowNextModal");
                    UIThreadHandler.InteractionEnabled = true;
                    UIThreadHandler.ForceRefresh();
                    IsInAnimation = false;
                    modalToShow.OnFinishedShowing();
                    callback.Execute();
                });
        }

        public void HideModal()
        {
            HideModal(null);
        }

        /// <summary>
        /// A hide requested during an animation is ignored, and its callback does not run. With no
        /// modal shown, the callback runs at once. CurrentModal is cleared before the animation, so
        /// HasVisibleModal is already false while the modal fades out.
        /// </summary>
        public void HideModal(Action callback)
        {
            if (IsInAnimation)
                return;

            if (CurrentModal == null)
            {
                IsInAnimation = false;
                callback.Execute();
                return;
            }

            IsInAnimation = true;

            var modalToHide = CurrentModal;
            CurrentModal = null;

            UIThreadHandler.UIUtilitiesCallToInteractionEnabledMessage.Execute("False in HideModal");
            UIThreadHandler.InteractionEnabled = false;
            modalToHide.OnBeginHiding();

            // Reverses the show animation: scales back to the modal's AnimationScale and fades to
            // 0.
            WpfAnimation.ScaleTo(ModalConstants.ModalFadeAnimationTime, GlobalContainer, modalToHide.AnimationScale);
            WpfAnimation.AnimateDouble(ModalConstants.ModalFadeAnimationTime, GlobalContainer, UIElement.OpacityProperty, 0, () =>
            {
                // The content, the buttons and the adorner entry are removed only after the
                // fade-out, so they stay visible while it runs.
                ModalContent.Children.RemoveRange(0, ModalContent.Children.Count);

                if (RightButton != null)
                    GlobalContainer.Children.Remove(RightButton.Element);

                if (LeftButton != null)
                    GlobalContainer.Children.Remove(LeftButton.Element);

                CustomAdornerDecorator.DefaultDecorator.ModalAdornerContents.Pop();
                modalToHide.OnFinishedHiding();

                // Clears the translation set by RefreshModalPosition, so the next modal starts
                // centred.
                ModalContent.RenderTransform = null;

                // Restores interaction and clears the animation flag. If a modal is queued,
                // ShowNextModal runs this only after that modal has finished showing.
                Action partialCallback = () =>
                {
                    UIThreadHandler.UIUtilitiesCallToInteractionEnabledMessage.Execute("True in HideModal");
                    UIThreadHandler.InteractionEnabled = true;
                    IsInAnimation = false;

                    callback.Execute();
                };

                // AllModalClosed fires only when nothing is queued to replace the modal.
                if (NextModal != null)
                {
                    ShowNextModal(partialCallback);
                }
                else
                {
                    AllModalClosed.Execute();
                    partialCallback.Execute();
                }


            });
        }

        /// <summary>
        /// The offset moves only the content panel, not the dim layer, and only for a relative
        /// modal with a non-zero offset. Otherwise any existing transform is left in place.
        /// </summary>
        public void RefreshModalPosition()
        {
            if (CurrentModal != null)
            {
                if (CurrentModal.Offset.X != 0 || CurrentModal.Offset.Y != 0)
                {
                    if (CurrentModal.IsRelativePosition)
                        ModalContent.RenderTransform = new TranslateTransform(CurrentModal.Offset.X, CurrentModal.Offset.Y);
                }
            }
            
        }
    }
}
