/*
 * Shows an image, a video or a navigable set of media inside a modal that fills the main window,
 * with change, delete, add and retry actions and optional previous/next navigation. The
 * constructor builds the shared grid, and InitPhotoViewer and InitVideoViewer build the image and
 * video visuals that the display code relies on. ShowMedia or Refresh wraps the grid in a new
 * Modal and RefreshDisplayedMedia swaps in the right visuals. For a media set, assigning
 * CurrentMediaInfo re-enters RefreshDisplayedMedia with the chosen entry. Video plays through a
 * LibVLC player, two timers move the slider and hide the play/pause icon, and Hide stops the
 * player and clears the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using LibVLCSharp.Shared;
using LibVLCSharp.WPF;
using Peak.Tools;
using Obberio.Models;
using UIUtilities.Ai;
using UIUtilities.Containers;
using UIUtilities.ModalManagement;
using UIUtilities.Properties;
using Application = System.Windows.Application;
using Color = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;
using Media = LibVLCSharp.Shared.Media;
using MediaPlayer = LibVLCSharp.Shared.MediaPlayer;
using RowDefinition = System.Windows.Controls.RowDefinition;
using Timer = Peak.Tools.PeakTimer;
using VideoView = LibVLCSharp.WPF.VideoView;

namespace UIUtilities.Editors
{
    /// <summary>
    /// Owns a single Container grid that is reused for every media shown, and disposes only its
    /// timers; the video player is released in Hide.
    /// </summary>
    public class ImageViewer : IDisposable
    {
        /// <summary>
        /// Layout sizes and the intervals handed to the two PeakTimer instances.
        /// BottomButtonContainerHeight matches the fixed 100 px bottom row of Container, so the
        /// navigation overlay lines up with the action buttons.
        /// </summary>
        private static class Constants
        {
            public const int BottomButtonContainerHeight = 100;
            public const float IconSize = 16f;
            public const float ExitIconSize = 48f;
            public const float NextPreviousIconSize = 36f;
            public const int SeekRefreshInterval = 50;
            public const int HidePlayPauseIconTime = 500;
        }

        /// <summary>
        /// we need to store it for performances
        /// </summary>
        private Thumb _thumb;

        /// <summary>
        /// Key into MediaDatas.MediaDatasByMediaInfo for the entry on screen. It is null when a
        /// standalone video or image is shown.
        /// </summary>
        private string _currentMediaInfo;

        private MediaDatas _mediaDatas;

        /// <summary>
        /// Raised through the Execute extension. DeleteRequested and ChangeImageRequested pass the
        /// current key, and the Add button raises ChangeImageRequested with null.
        /// </summary>
        public event Action RetryRequested;
        public event Action<string> ChangeImageRequested;
        public event Action<string> DeleteRequested;

        #region  Ui Elements

        private Grid Container { get; set; }
        private Image ImageView { get; set; }
        private ZoomBorder ZoomBorder { get; set; }

        /// <summary>
        /// Slider used to update the viewed mediaPosition
        /// </summary>
        private Slider MediaPositionSlider { get; set; }

        /// <summary>
        /// Border used contain a play or a pause icon
        /// </summary>
        private Border PlayPauseIcon { get; set; }

        /// <summary>
        /// Container for the media player which contains a slider in the bottom
        /// </summary>
        private Grid MediaPlayerContainer { get; set; }

        private Canvas ClickableOverlayOnVideo { get; set; }
        private Canvas ClickableOverlayOnSlider { get; set; }

        /// <summary>
        /// Looks up the slider's thumb on first use and caches it. It must not be read before
        /// InitPlatformVideoViewer has created MediaPositionSlider. If the lookup returns null, it
        /// is repeated on the next access.
        /// </summary>
        private  Thumb Thumb => _thumb ?? (_thumb = MediaPositionSlider.GetThumbObject());
        private BasicButton CloseButton { get; set; }
        private BasicButton ChangeButton { get; set; }
        private BasicButton DeleteButton { get; set; }
        private BasicButton RetryButton { get; set; }
        private PreviousNextButton PreviousNextButtons { get; set; }
        private  RowDefinition BottomButtonsRowDefinition { get; set; }

        /// <summary>
        /// First column of BottomButtonsContainer, which holds the Add button. Width 0 hides the
        /// button and a star width shows it; UpdateVisualElementsForMultipleMedias switches between
        /// the two.
        /// </summary>
        private ColumnDefinition AddColumnDefinition { get; set; }

        private Grid BottomButtonsContainer { get; set; }

        private TextBlock EmptyImageLabel { get; set; }

        /// <summary>
        /// Container for the next and previous buttons
        /// </summary>
        private Grid MultiMediaNavigationContainer { get; set; }

        private PeakLabel ImageCountLabel { get; set; }

        private BasicButton AddButton { get; set; }
        private ActivityOverlay ActivityOverlay { get; set; }
        /// <summary>
        /// The activity overlay covers the whole viewer grid rather than only the video.
        /// </summary>
        private Grid ActivityContainer => Container;

        /// <summary>
        /// Replaced by a new Modal on every RefreshModal. Hide and RefreshDisplayedMedia compare it
        /// with ModalContainer.Instance.CurrentModal to know whether this viewer is on screen.
        /// </summary>
        private Modal Modal { get; set; }
        #endregion

        /// <summary>
        /// Last read-only flag passed to RefreshDisplayedMedia. The CurrentMediaInfo setter reuses
        /// it so that navigating keeps the same button layout.
        /// </summary>
        private bool ReadOnly { get; set; }
        /// <summary>
        /// When true and a MediaDatas is shown, the Add column is widened and navigation becomes
        /// available.
        /// </summary>
        public bool CanContainMultipleMedias { get; set; }

        #region Video

        /// <summary>
        /// Must be set before a VideoData is displayed, because both the MediaPlayer and each Media
        /// are built from it.
        /// </summary>
        public LibVLC LibVlc { get; set; }
        private VideoView VideoView { get; set; }

        /// <summary>
        /// true, when the video has buffered and the seeker can go to the bufferized range
        /// </summary>
        private bool IsSeekPossible { get; set; }

        /// <summary>
        /// true, when the viewed video has passed it's first frame
        /// </summary>
        private bool VideoPlayedAtLeastOneFrame { get; set; }

        /// <summary>
        /// Timer used to auto seek when we play a media
        /// </summary>
        private Timer MediaAutoSeekTimer { get; set; }

        /// <summary>
        /// Timer used to hide the play/pause icon
        /// </summary>
        private Timer HidePlayPauseIconTimer { get; set; }

        /// <summary>
        /// Uri of the video which is being viewed
        /// </summary>
        private Uri CurrentVideoUri { get; set; }

        #endregion

        #region Data

        /// <summary>
        /// Setting the collection also enables or disables Add. At 10 or more entries Add is
        /// disabled and faded, and at 9 it is enabled. Null enables it. AddButton must already
        /// exist, which the constructor ensures.
        /// </summary>
        private MediaDatas MediaDatas
        {
            get => _mediaDatas;
            set
            {
                _mediaDatas = value;
                if (_mediaDatas != null && _mediaDatas.MediaDatasByMediaInfo.Count() >= 10)
                {
                    AddButton.IsEnabled = false;
                    AddButton.IsFaded = true;
                }
                else
                {
                    AddButton.IsEnabled = true;
                    AddButton.IsFaded = false;
                }
            }
        }

        /// <summary>
        /// Assigning a key that exists in MediaDatas immediately re-renders that entry with the
        /// stored ReadOnly flag, even if the key is unchanged. A null or unknown key is only stored
        /// and nothing is redrawn.
        /// </summary>
        public string CurrentMediaInfo
        {
            get => _currentMediaInfo;
            set
            {
                _currentMediaInfo = value;
                if (_currentMediaInfo != null
                    && MediaDatas != null
                    && MediaDatas.MediaDatasByMediaInfo.TryGetValue(_currentMediaInfo, out var mediaData)
                   )
                {
                    RefreshDisplayedMedia(mediaData, ReadOnly);
                }
            }
        }

        #endregion

        /// <summary>
        /// Compares the displayed ImageSource with the new one through Equals. ImageView must
        /// already exist, so InitPhotoViewer has to run before an ImageData is refreshed without
        /// forcing.
        /// </summary>
        public bool IsDifferentImage(ImageData imageData)
        {
            return !Equals(ImageView.Source, imageData.Image);
        }

        #region Init

        /// <summary>
        /// Init Image Viewer frame
        /// </summary>
        public void InitImageViewer()
        {
            #region Container

            // Four columns: flexible, 800 px centre, flexible, and a 15 px right margin. The
            // centre column holds the label, the retry button and the bottom buttons.
            Container = new Grid();
            Container.Background = Brushes.Black;
            Container.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
            Container.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(800, GridUnitType.Pixel)});
            Container.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
            Container.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(15, GridUnitType.Pixel)});

            // Rows: 80 px top band for the close button and the counter, then weighted rows
            // 220/85/50/150 where media spans rows 1 to 4, the label sits in row 2 and retry in
            // row 3. Row 5 is the fixed 100 px button row.
            Container.RowDefinitions.Add(new RowDefinition {Height = new GridLength(80, GridUnitType.Pixel)});
            Container.RowDefinitions.Add(new RowDefinition {Height = new GridLength(220, GridUnitType.Star)});
            Container.RowDefinitions.Add(new RowDefinition {Height = new GridLength(85, GridUnitType.Star)});
            Container.RowDefinitions.Add(new RowDefinition {Height = new GridLength(50, GridUnitType.Star)});
            Container.RowDefinitions.Add(new RowDefinition {Height = new GridLength(150, GridUnitType.Star)});
            Container.RowDefinitions.Add(new RowDefinition {Height = new GridLength(100)});
            // An extra 50 px row, appended after the six fixed rows only in editable mode by
            // PrepareContainerForViewing. CleanContainer removes it again.
            BottomButtonsRowDefinition = new RowDefinition {Height = new GridLength(50)};

            EmptyImageLabel = new TextBlock
              {
                  Foreground = Brushes.White,
                  HorizontalAlignment = HorizontalAlignment.Center,
                  VerticalAlignment = VerticalAlignment.Center,
                  FontSize = 15,
                  TextWrapping = TextWrapping.WrapWithOverflow,
                  TextAlignment = TextAlignment.Center
              };
            Grid.SetRow(EmptyImageLabel, 2);
            Grid.SetColumn(EmptyImageLabel, 1);

            // Built here but placed in the grid only by AddRetryCase.
            RetryButton = new BasicButton
            {
                BackgroundColor = Color.FromRgb(25, 25, 25),
                ForegroundColor = Colors.White,
                Caption = Resources.RetryLoadingImage,
                IconSize = 16f,
                Icon = Fa.Solid.Cloudarrowdown
            };
            RetryButton.Tapped += HandleRetryRequest;
            Grid.SetRow(RetryButton.Element, 3);
            Grid.SetColumn(RetryButton.Element, 1);

            // Three columns: Add in the first, Change in the second, Delete in the third. The grid
            // is inserted into Container by PrepareContainerForViewing only when not read-only.
            BottomButtonsContainer = new Grid();
            BottomButtonsContainer.ColumnDefinitions.Add(AddColumnDefinition = new ColumnDefinition {Width = new GridLength(0)});
            BottomButtonsContainer.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
            BottomButtonsContainer.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
            Grid.SetRow(BottomButtonsContainer, 5);
            Grid.SetColumn(BottomButtonsContainer, 1);

            ChangeButton = new BasicButton
            {
                BackgroundColor = Color.FromRgb(25, 25, 25),
                ForegroundColor = Colors.White,
                IconSize = Constants.IconSize,
                Icon = Fa.Solid.Camera,
                Caption = Resources.Change,
                Margin = new Thickness(20),
                IconOffset = new Thickness(0, -2, 0, 0)
            };
            ChangeButton.Tapped += HandleChangeImageRequest;
            BottomButtonsContainer.Children.Add(ChangeButton.Element);
            Grid.SetColumn(ChangeButton.Element, 1);

            DeleteButton = new BasicButton()
            {
                BackgroundColor = Color.FromRgb(25, 25, 25),
                ForegroundColor = Colors.White,
                IconSize = Constants.IconSize,
                Icon = Fa.Solid.Trashcan,
                Caption = Resources.Clear,
                Margin = new Thickness(20),
                IconOffset = new Thickness(0, -2, 0, 0)
            };
            DeleteButton.Tapped += HandleDeleteRequest;
            Grid.SetColumn(DeleteButton.Element, 2);
            BottomButtonsContainer.Children.Add(DeleteButton.Element);

            AddButton = new BasicButton
            {
                BackgroundColor = Color.FromRgb(25, 25, 25),
                ForegroundColor = Colors.White,
                IconSize = Constants.IconSize,
                Icon = Fa.Solid.Plus,
                Caption = Resources.Add,
                Margin = new Thickness(20),
                IconOffset = new Thickness(0, -2, 0, 0)
            };
            // Goes into the zero-width first column, so it stays invisible until
            // UpdateVisualElementsForMultipleMedias widens that column.
            BottomButtonsContainer.AddChild(AddButton.Element, 0, 0);
            AddButton.Tapped += HandleAddImageRequest;

            // The previous and next callbacks cycle CurrentMediaInfo through the keys of the
            // current media set.
            PreviousNextButtons = new PreviousNextButton(Constants.IconSize, Constants.NextPreviousIconSize, 250, HandlePreviousRequest, HandleNextRequest);

            // Placed by PrepareContainerForViewing and deliberately kept by CleanContainer, so it
            // survives every content swap.
            CloseButton = new BasicButton()
            {
                BackgroundColor = Colors.Transparent,
                ForegroundColor = Colors.White,
                Icon = Fa.Solid.Xmark,
                IconSize = Constants.ExitIconSize,
                BorderThickness = new Thickness(0),
                Padding = new Thickness(0, 16, 32, 0),
                IconHorizontalAlignement = HorizontalAlignment.Right
            };
            CloseButton.Tapped += HandleCloseRequest;

            ImageCountLabel = new PeakLabel
            {
                Foreground = Brushes.White,
                FontSize = 40,
                VerticalAlignment = VerticalAlignment.Bottom,
                Padding = new Thickness(16, 16, 0, 8),
                FontWeight = FontWeights.Bold
            };

            // Rows of 80 px, flexible and 100 px mirror the viewer's top band and button row. The
            // count label therefore sits in the top band and the arrows in the middle without
            // covering the bottom buttons.
            MultiMediaNavigationContainer = new Grid();
            MultiMediaNavigationContainer.RowDefinitions.Add(new RowDefinition {Height = new GridLength(80)});
            MultiMediaNavigationContainer.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Star)});
            MultiMediaNavigationContainer.RowDefinitions.Add(new RowDefinition {Height = new GridLength(Constants.BottomButtonContainerHeight)});

            #endregion

            MultiMediaNavigationContainer.AddChild(PreviousNextButtons, 1, 0);
            MultiMediaNavigationContainer.AddChild(ImageCountLabel, 0, 0);
        }

        /// <summary>
        /// Safe to call repeatedly; only the first call builds anything. ZoomBorder spans the media
        /// rows 1 to 4 and the first three columns, and it is added to Container only when an image
        /// is viewed.
        /// </summary>
        public void InitPhotoViewer()
        {
            if (ImageView != null)
            {
                return;
            }

            ImageView = new Image();
            ImageView.Stretch = Stretch.Uniform;
            ZoomBorder = new ZoomBorder();
            ZoomBorder.Child = ImageView;
            Grid.SetRow(ZoomBorder, 1);
            Grid.SetRowSpan(ZoomBorder, 4);
            Grid.SetColumnSpan(ZoomBorder, 3);
        }

        /// <summary>
        /// Init Media Viewer frame
        /// </summary>
        public void InitPlatformVideoViewer()
        {
            // Repeated calls return here, so the player visuals and their handlers are created
            // once.
            if (MediaPlayerContainer != null)
            {
                return;
            }

            #region Container

            // Becomes the content layered over the video. Roughly the top 92 % takes taps on the
            // video and the bottom 8 % holds the position slider.
            MediaPlayerContainer = new Grid();
            MediaPlayerContainer.RowDefinitions.Add(new RowDefinition {Height = new GridLength(92, GridUnitType.Star)});
            MediaPlayerContainer.RowDefinitions.Add(new RowDefinition {Height = new GridLength(8, GridUnitType.Star)});

            //Create a transparent overlay to trap click on the video
            ClickableOverlayOnVideo = new Canvas
            {
                Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0))
            };
            // Any press on the video area toggles play and pause.
            ClickableOverlayOnVideo.PreviewMouseDown += (s, e) => MediaPlayerOnTouchDown();
            MediaPlayerContainer.AddChild(ClickableOverlayOnVideo);

            //Create a transparent overlay to trap click on the slider bar
            ClickableOverlayOnSlider = new Canvas
            {
                Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0))
            };
            ClickableOverlayOnSlider.PreviewMouseDown += SliderContainerOnPreviewMouseDown;
            // Sits in the slider row beneath the slider, which has a higher Z index, so presses in
            // that row that miss the slider still seek.
            MediaPlayerContainer.AddChild(ClickableOverlayOnSlider, 1, 0);

            #endregion

            #region VideoView

            VideoView = new VideoView
            {
                Background = Brushes.Black,
                Content = MediaPlayerContainer
            };

            Grid.SetRow(VideoView, 1);
            Grid.SetRowSpan(VideoView, 4);
            Grid.SetColumnSpan(VideoView, 3);

            #endregion

            #region PlayPauseIcon

            // Hidden until a tap toggles playback. A Z index of 1 keeps it above the tap overlay,
            // and spanning both rows centres it on the whole player.
            PlayPauseIcon = new Border
            {
                //match the video controller height
                Height = 68,
                Visibility = Visibility.Hidden,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetRowSpan(PlayPauseIcon, 2);
            Panel.SetZIndex(PlayPauseIcon, 1);

            #endregion

            #region MediaPositionSlider

            // IsMoveToPointEnabled makes a click jump the thumb to the pointer instead of
            // stepping, and the vertical scale enlarges the bar.
            MediaPositionSlider = new Slider
            {
                IsMoveToPointEnabled = true,
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(0, 0, 0, 10),
                RenderTransform = new ScaleTransform(1, 1.4)
            };

            #region Events

            // Every value change tries to seek, including the timer's own updates.
            // SeekToMediaPosition relies on IsSeekPossible to ignore the changes made by code.
            MediaPositionSlider.ValueChanged += (sender, args) => SeekToMediaPosition();

            #endregion

            // With a range of 0 to 1, the slider value maps directly onto the LibVLC Position
            // fraction.
            MediaPositionSlider.Maximum = 1;

            Grid.SetRow(MediaPositionSlider, 1);
            Panel.SetZIndex(MediaPositionSlider, 1);
            MediaPlayerContainer.Children.Add(MediaPositionSlider);

            MediaPlayerContainer.Children.Add(PlayPauseIcon);

            #endregion
        }

        private void SliderContainerOnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Converts the press position into a 0 to 1 fraction of the overlay width, which then
            // seeks through ValueChanged. For example, x = 300 on a 600 px wide overlay gives 0.5.
            MediaPositionSlider.Value = e.GetPosition(ClickableOverlayOnSlider).X / ClickableOverlayOnSlider.ActualWidth;
        }

        #endregion

        #region Refresh

        /// <summary>
        /// In editable mode, adds the extra row and the button grid once. The Contains checks
        /// matter because adding a WPF element that already has a parent throws. In read-only mode
        /// both are removed, which does nothing if they are absent. The close button is added once
        /// with the highest Z index.
        /// </summary>
        private void PrepareContainerForViewing(bool readOnly)
        {
            if (!readOnly)
            {
                if (!Container.RowDefinitions.Contains(BottomButtonsRowDefinition))
                {
                    Container.RowDefinitions.Add(BottomButtonsRowDefinition);
                }

                if (!Container.Children.Contains(BottomButtonsContainer))
                {
                    Container.Children.Add(BottomButtonsContainer);
                }
            }
            else
            {
                Container.RowDefinitions.Remove(BottomButtonsRowDefinition);
                Container.Children.Remove(BottomButtonsContainer);
            }
            
            if (!Container.Children.Contains(CloseButton.Element))
            {
                Container.AddChild(CloseButton.Element, 0, 2);
                Panel.SetZIndex(CloseButton.Element, int.MaxValue);
            }
        }

        private void UpdateVisualElementsForMultipleMedias()
        {
            // Removed first so that the overlay is re-added at most once and disappears when the
            // set shrinks to a single entry.
            Container.Children.Remove(MultiMediaNavigationContainer);

            if (MediaDatas != null && CanContainMultipleMedias)
            {
                // The Add column opens for any media set, even one with a single entry, while the
                // navigation overlay below needs at least two.
                AddColumnDefinition.Width = new GridLength(1, GridUnitType.Star);

                if (MediaDatas.MediaDatasByMediaInfo.Skip(1).Any())
                {
                    // Shows the one-based position of the current key. For example, the third of
                    // five keys reads "3 / 5".
                    ImageCountLabel.Content = $"{MediaDatas.MediaDatasByMediaInfo.Keys.IndexOf(CurrentMediaInfo) + 1} / {MediaDatas.MediaDatasByMediaInfo.Count}";
                    Container.AddChild(MultiMediaNavigationContainer);
                    Grid.SetRowSpan(MultiMediaNavigationContainer, 6);
                    Grid.SetColumnSpan(MultiMediaNavigationContainer, 3);
                }
            }
            else
            {
                AddColumnDefinition.Width = new GridLength(0);
            }
        }

        /// <summary>
        /// Order matters: AddErrorLabelCase first clears both the label and the retry button, so
        /// the retry button must be added after it or it would be removed again.
        /// </summary>
        private void AddRetryCase()
        {
            AddErrorLabelCase();
            Container.Children.Add(RetryButton.Element);
        }

        private void RemoveRetryCase()
        {
            RemoveErrorLabelCase();
            Container.Children.Remove(RetryButton.Element);
        }

        /// <summary>
        /// Without a message, the label keeps its previous text. It removes any retry button, so
        /// the result is a bare message with no retry option, which is the state used when a video
        /// fails to load.
        /// </summary>
        private void AddErrorLabelCase(string errorMessage = null)
        {
            if (errorMessage != null)
            {
                EmptyImageLabel.Text = errorMessage;
            }

            RemoveRetryCase();
            Container.Children.Add(EmptyImageLabel);
        }

        private void RemoveErrorLabelCase()
        {
            Container.Children.Remove(EmptyImageLabel);
        }

        private void HandleImageViewing(ImageData imageData)
        {
            // Removing the video view first leaves only one media surface in the grid.
            Container.Children.Remove(VideoView);

            if (!Container.Children.Contains(ZoomBorder))
            {
                Container.Children.Add(ZoomBorder);
            }

            // The zoom is reset before the new source is assigned, so a new image does not inherit
            // the previous zoom.
            ZoomBorder.Reset();
            ImageView.Source = imageData.Image;
            
            // The discussions overlay is removed and added again so that it stays the topmost
            // child above the image.
            if (ShouldDiscussionsViewerBeShown)
            {
                Container.Children.Remove(AiDiscussionsViewer);
                Container.AddChild(AiDiscussionsViewer, 0, 0, 6, 3);
                Panel.SetZIndex(AiDiscussionsViewer, int.MaxValue);
            }
        }

        private void HandleMediaViewing()
        {
            Container.Children.Remove(ZoomBorder);
            // The video surface stays hidden until playback progresses, when HideActivity makes it
            // visible again.
            VideoView.Visibility = MediaPlayerContainer.Visibility = Visibility.Hidden;

            if (!Container.Children.Contains(VideoView))
            {
                Container.Children.Add(VideoView);
            }
        }

        private void ResetMediaSource()
        {
            // A null check is needed because InitPhotoViewer may never have run for a video-only
            // viewer.
            if (ImageView != null)
            {
                ImageView.Source = null;
            }
        }

        /// <summary>
        /// Clean container by removing all the visuals except the close button
        /// </summary>
        private void CleanContainer()
        {
            // Walks backwards so that RemoveAt does not shift the children not yet visited.
            for (var i = Container.Children.Count - 1; i >= 0; i--)
            {
                if (Container.Children[i] != CloseButton.Element)
                {
                    Container.Children.RemoveAt(i);
                }
            }

            Container.RowDefinitions.Remove(BottomButtonsRowDefinition);
        }

        private void HandleWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeWindow();
        }

        /// <summary>
        /// Resize the imageViewer to the Main Window Size
        /// </summary>
        private void ResizeWindow()
        {
            // Sizes the grid to the main window's actual size. The handler is attached in
            // ShowMedia and detached in Hide.
            var mainWindow = Application.Current.MainWindow;
            if (mainWindow != null)
            {
                Container.Width = mainWindow.ActualWidth;
                Container.Height = mainWindow.ActualHeight;
            }
        }

        #endregion

        #region AiDiscussions

        public AiDiscussionsViewer AiDiscussionsViewer { get; private set; }
        /// <summary>
        /// The flag outlives individual images, so HandleImageViewing brings the overlay back after
        /// each image change while it is set.
        /// </summary>
        private bool ShouldDiscussionsViewerBeShown { get; set; }

        public ImageViewer()
        {
            // Builds only the shared frame and the discussions viewer; callers still need
            // InitPhotoViewer and/or InitVideoViewer before showing media.
            AiDiscussionsViewer = new AiDiscussionsViewer();
            
            InitImageViewer();
        }
        
        /// <summary>
        /// Covers six rows and three columns at top Z order. Removing it first avoids adding it
        /// twice, and the response, including null, is assigned as given.
        /// </summary>
        public void ShowDiscussionsViewer(IReadOnlyCollection<AiDiscussion> response = null)
        {
            ShouldDiscussionsViewerBeShown = true;

            Container.Children.Remove(AiDiscussionsViewer);
            Container.AddChild(AiDiscussionsViewer, 0, 0,6, 3);
            Panel.SetZIndex(AiDiscussionsViewer, int.MaxValue);
            AiDiscussionsViewer.AiDiscussions = response;
        }
        
        public void HideDiscussionsViewer()
        {
            ShouldDiscussionsViewerBeShown = false;
            Container.Children.Remove(AiDiscussionsViewer);
        }

        #endregion

        public void InitVideoViewer()
        {
            // The timers tick at the intervals from Constants. The video visuals are built
            // afterwards, and this must run before a VideoData is shown because MediaOpened starts
            // MediaAutoSeekTimer.
            MediaAutoSeekTimer = new Timer(Constants.SeekRefreshInterval, () => MediaAutoSeekTimerEllapsed(), true);
            HidePlayPauseIconTimer = new Timer(Constants.HidePlayPauseIconTime, () => HidePlayPauseIconTimerEllapsed(), true);
            InitPlatformVideoViewer();
        }

        #region Handle Requests

        /// <summary>
        /// Attaches the resize handler, then always rebuilds the modal regardless of what is
        /// currently displayed.
        /// </summary>
        public void ShowMedia(IMediaData mediaData, bool readOnly)
        {
            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.SizeChanged += HandleWindowSizeChanged;
            }

            Refresh(mediaData, readOnly, true);
        }

        /// <summary>
        /// Refresh the modal to the given image
        /// </summary>
        /// <param name="mediaData"></param>
        /// <param name="readOnly">ReadOnly the modal does not containe add or delete button</param>
        /// <param name="forceRefresh">Refresh the modal even with the same image</param>
        public void Refresh(IMediaData mediaData, bool readOnly, bool forceRefresh)
        {
            // && binds tighter than ||, so each type test pairs with its own comparison. The modal
            // is rebuilt when forced or when the new image, video URI or media set differs, and
            // the rebuild runs after ModalContainer finishes hiding the current modal.
            if (forceRefresh
                || mediaData is ImageData imageData && IsDifferentImage(imageData)
                || mediaData is VideoData videoData && IsDifferentUri(videoData)
                || mediaData is MediaDatas mediaDatas && IsDifferentMediaDatas(mediaDatas)
               )
            {
                ModalContainer.Instance.HideModal(() => { RefreshModal(mediaData, readOnly); });
            }
            else if (!string.IsNullOrEmpty(mediaData.ErrorMessage))
            {
                // For unchanged content, only the error text is updated and the retry spinner
                // stopped, for example when a retry fails again for the same image.
                EmptyImageLabel.Text = mediaData.ErrorMessage;
                RetryButton.HideActivity();
            }
        }

        private void RefreshModal(IMediaData mediaData, bool readOnly)
        {
            //Create the modal
            Modal = new Modal(Container);
            Modal.OnDarkForegroundTapped += () => Hide();
            // Runs before ShowModal, so a video here sees that this Modal is not yet current and
            // delays playback until FinishedShowing.
            RefreshDisplayedMedia(mediaData, readOnly);

            //Show the modal with the animation
            ModalContainer.Instance.ShowModal(Modal);

            ResizeWindow();
        }

        public void RefreshDisplayedMedia(IMediaData mediaData, bool readOnly)
        {
            ReadOnly = readOnly;
            if (!string.IsNullOrEmpty(mediaData.ErrorMessage))
            {
                // The error path clears any image, shows the message and offers retry, then still
                // falls through to the layout updates below.
                ResetMediaSource();
                EmptyImageLabel.Text = mediaData.ErrorMessage;
                RetryButton.HideActivity();
                AddRetryCase();
            }
            else
            {
                RemoveRetryCase();

                switch (mediaData)
                {
                    case ImageData imageData:
                        CurrentVideoUri = null;
                        HandleImageViewing(imageData);
                        break;

                    case VideoData videoData:
                        HandleMediaViewing();
                        // Hide disposes the player and sets it to null, so a new player with its
                        // two handlers is created for each video session.
                        if (VideoView.MediaPlayer == null)
                        {
                            VideoView.MediaPlayer = new MediaPlayer(LibVlc)
                            {
                                EnableHardwareDecoding = true
                            };
                            VideoView.MediaPlayer.EndReached += (sender, args) => EndReached();
                            VideoView.MediaPlayer.Opening += (sender, args) => MediaOpened();
                        }

                        CurrentVideoUri = videoData.Uri;
                        // The key is kept only if it maps to this exact VideoData instance. A
                        // standalone video clears it, and assigning null does not trigger a
                        // redraw.
                        if (CurrentMediaInfo == null
                            || MediaDatas == null
                            || !MediaDatas.MediaDatasByMediaInfo.TryGetValue(CurrentMediaInfo, out var currentData)
                            || !ReferenceEquals(currentData, videoData))
                        {
                            CurrentMediaInfo = null;
                        }
                        var vid = new Media(LibVlc, CurrentVideoUri);

                        // Plays the Media, releases this reference, shows the loading overlay
                        // until the auto-seek timer sees progress, and gives the slider thumb a
                        // hand cursor.
                        void StartVideo()
                        {
                            VideoView.MediaPlayer.Play(vid);
                            vid.Dispose();
                            ShowActivity();

                            if (Thumb != null)
                            {
                                Thumb.Cursor = Cursors.Hand;
                            }
                        }

                        // Playback starts immediately only if this modal is already on screen;
                        // otherwise it waits until the modal has finished its show animation.
                        if (ModalContainer.Instance.CurrentModal == Modal)
                        {
                            StartVideo();
                        }
                        else
                        {
                            Modal.FinishedShowing += StartVideo;
                        }
                        break;

                    case MediaDatas newMediaDatas:
                        // Assigning the collection updates the Add button, and assigning
                        // CurrentMediaInfo then re-enters RefreshDisplayedMedia for the chosen
                        // entry.
                        MediaDatas = newMediaDatas;
                        if (CurrentMediaInfo != null && newMediaDatas.MediaDatasByMediaInfo.Keys.Contains(CurrentMediaInfo))
                        {
                            // trigger the refresh
                            this.CurrentMediaInfo = CurrentMediaInfo;
                        }
                        else
                        {
                            // When the previous key no longer exists, the first key is shown. An
                            // empty set leaves nothing displayed, because first is null.
                            var first = newMediaDatas.MediaDatasByMediaInfo.Keys.FirstOrDefault();
                            if (first != null)
                            {
                                CurrentMediaInfo = first;
                            }
                        }

                        break;
                }
            }

            // Runs after every case, including the nested call made through CurrentMediaInfo, so
            // the final layout reflects the outer call.
            PrepareContainerForViewing(readOnly);
            UpdateVisualElementsForMultipleMedias();
        }

        /// <summary>
        /// Compares the sets by count and then by position. Keys are ignored, and the same values
        /// in a different order count as different. For example, [a, b] against [a, c] differs at
        /// index 1 and returns true. A null argument against a stored set gives differing counts
        /// and returns true.
        /// </summary>
        public bool IsDifferentMediaDatas(MediaDatas mediaDatas)
        {
            if (MediaDatas == null && mediaDatas == null)
            {
                return false;
            }

            if (MediaDatas == null)
            {
                return true;
            }

            if (MediaDatas?.MediaDatasByMediaInfo.Count != mediaDatas?.MediaDatasByMediaInfo.Count)
            {
                return true;
            }

            for (var i = 0; i < MediaDatas.MediaDatasByMediaInfo.Count; i++)
            {
                if (!Equals(MediaDatas?.MediaDatasByMediaInfo.ElementAt(i).Value, mediaDatas?.MediaDatasByMediaInfo.ElementAt(i).Value))
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsDifferentUri(VideoData videoData)
        {
            // System.Uri overloads != to compare by value, so two equal URIs built separately are
            // not treated as different.
            return CurrentVideoUri != videoData.Uri;
        }

        /// <summary>
        /// Raised by the player's Opening event. It starts the slider updates and allows user
        /// seeks.
        /// </summary>
        private void MediaOpened()
        {
            MediaAutoSeekTimer.Start();
            IsSeekPossible = true;
        }

        /// <summary>
        /// At the end of the video, it either loops playback or, if no frame was ever observed
        /// playing, reports that the video could not be loaded.
        /// </summary>
        private void EndReached()
        {
            var queue = new ActionQueue();
            queue.Enqueue(() =>
            {
                // Seeking is disabled during the restart so that resetting the slider to 0 does
                // not seek.
                VideoPlayedAtLeastOneFrame = false;
                IsSeekPossible = false;
                MediaPlayerContainer.Background = Brushes.Black;
            });

            queue.EnqueueAsync(async () =>
            {
                // Stopping, rewinding the slider and playing again are posted to the UI thread.
                UIThreadHandler.Post(() =>
                {
                    if (VideoView.MediaPlayer != null)
                    {
                        VideoView.MediaPlayer.Stop();
                        MediaPositionSlider.Value = 0;
                        VideoView.MediaPlayer.Play();
                    }
                });
            });

            queue.Wait(1);

            queue.Enqueue(() =>
            {
                IsSeekPossible = true;
                MediaPlayerContainer.Background = Brushes.Transparent;
            });

            // VideoPlayedAtLeastOneFrame is set only by the auto-seek timer after it sees a
            // playing player with a positive length.
            if (VideoPlayedAtLeastOneFrame)
            {
                queue.Run();
            }
            else
            {
                // The failure case clears everything except the close button and shows the load
                // error without a retry button.
                UIThreadHandler.Post(() =>
                {
                    HideActivity();
                    CleanContainer();
                    AddErrorLabelCase(Resources.VideoCannotBeLoaded);
                });
            }
        }

        private void MediaPlayerOnTouchDown()
        {
            if (VideoView.MediaPlayer == null)
            {
                return;
            }

            // The icon shows the action just taken: pause when playback stops, play when it
            // resumes.
            if (VideoView.MediaPlayer.IsPlaying)
            {
                VideoView.MediaPlayer.Pause();
                PlayPauseIcon.SetIcon(Fa.Solid.Pause, 40, Colors.White);
            }
            else
            {
                VideoView.MediaPlayer.Play();
                PlayPauseIcon.SetIcon(Fa.Solid.Play, 40, Colors.White);
            }

            PlayPauseIcon.Visibility = Visibility.Visible;

            // Restarting the timer keeps the icon visible for a full interval after the latest
            // tap.
            if (HidePlayPauseIconTimer.Enabled)
            {
                HidePlayPauseIconTimer.Stop();
            }

            HidePlayPauseIconTimer.Start();
        }

        /// <summary>
        /// Stops itself after posting the hide, so the timer fires once per tap.
        /// </summary>
        private void HidePlayPauseIconTimerEllapsed()
        {
            UIThreadHandler.Post(() => { PlayPauseIcon.Visibility = Visibility.Hidden; });
            HidePlayPauseIconTimer.Stop();
        }

        private void MediaAutoSeekTimerEllapsed()
        {
            UIThreadHandler.Post(() =>
            {
                // Updates only while a playing player reports a positive length and seeking is
                // allowed. The first such tick hides the loading overlay and marks that a frame
                // was played.
                if (VideoView.MediaPlayer?.Length > 0 && VideoView.MediaPlayer.IsPlaying && IsSeekPossible)
                {
                    HideActivity();
                    VideoPlayedAtLeastOneFrame = true;
                    // Seeking is switched off around the write so that this update does not seek
                    // through ValueChanged. A NullReferenceException during the write is ignored,
                    // and seeking is re-enabled either way.
                    IsSeekPossible = false;
                    try
                    {
                        // Max prevents the slider from moving back. For example, with the slider
                        // at 0.40 and Position at 0.38 it stays at 0.40, so a fresh seek does not
                        // jump back while the player catches up.
                        MediaPositionSlider.Value = Math.Max(MediaPositionSlider.Value, VideoView.MediaPlayer.Position);
                    }
                    catch (NullReferenceException)
                    {
                    }

                    IsSeekPossible = true;
                }
            });
        }

        private void SeekToMediaPosition()
        {
            // Blocks seeking before Opening, during the timer's own writes, during the
            // end-of-video restart and after Hide.
            if (!IsSeekPossible)
            {
                return;
            }

            if (VideoView.MediaPlayer != null)
            {
                VideoView.MediaPlayer.Position = (float) MediaPositionSlider.Value;
            }
        }

        #endregion

        /// <summary>
        /// Hide the modal
        /// </summary>
        /// <param name="callback">  method to execute once the modal is just hidden</param>
        public void Hide(Action callback = null)
        {
            // Does nothing, and the callback is not run, unless this viewer's modal is the one
            // currently shown.
            if (ModalContainer.Instance.CurrentModal != Modal)
            {
                return;
            }

            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.SizeChanged -= HandleWindowSizeChanged;
            }

            // Seeking is disabled before the slider is reset in the hide callback, so that reset
            // does not reach the player.
            IsSeekPossible = false;
            MediaAutoSeekTimer?.Stop();

            if (VideoView != null)
            {
                // The player is stopped, disposed and set to null so that the next video builds a
                // fresh one.
                VideoView.MediaPlayer?.Stop();
                VideoView.MediaPlayer?.SafeDispose();
                VideoView.MediaPlayer = null;
            }

            CleanContainer();

            ModalContainer.Instance.HideModal(() =>
            {
                if (MediaPositionSlider != null)
                {
                    MediaPositionSlider.Value = 0;
                }

                callback.Execute();
            });
        }

        public void Dispose()
        {
            // Releases only the timers; the player is released in Hide.
            MediaAutoSeekTimer?.SafeDispose();
            HidePlayPauseIconTimer?.SafeDispose();
        }

        private void HandlePreviousRequest()
        {
            if (MediaDatas?.MediaDatasByMediaInfo == null || MediaDatas.MediaDatasByMediaInfo.Keys.Count == 0)
            {
                return;
            }

            var keys = MediaDatas.MediaDatasByMediaInfo.Keys.ToList();
            var index = keys.IndexOf(CurrentMediaInfo);
            // Wraps backwards: from the first key, or from a key not in the set, it goes to the
            // last key. For example, with keys [a, b, c], a goes to c and c goes to b. The
            // assignment redraws through the setter.
            CurrentMediaInfo = index > 0 ? keys[index - 1] : keys.LastOrDefault();
        }

        private void HandleNextRequest()
        {
            if (MediaDatas?.MediaDatasByMediaInfo == null || MediaDatas.MediaDatasByMediaInfo.Keys.Count == 0)
            {
                return;
            }

            var keys = MediaDatas.MediaDatasByMediaInfo.Keys.ToList();
            var index = keys.IndexOf(CurrentMediaInfo);
            // Wraps forwards: from the last key, or from a key not in the set, it goes to the
            // first key. For example, with keys [a, b, c], c goes to a.
            CurrentMediaInfo = (index >= 0 && index < keys.Count - 1) ? keys[index + 1] : keys.FirstOrDefault();
        }

        private void HandleCloseRequest(BasicButton obj)
        {
            Hide();
        }

        private void HandleDeleteRequest(BasicButton obj)
        {
            DeleteRequested.Execute(CurrentMediaInfo);
        }

        private void HandleChangeImageRequest(BasicButton obj)
        {
            ChangeImageRequested.Execute(CurrentMediaInfo);
        }

        private void HandleAddImageRequest(BasicButton obj)
        {
            // Uses the same event as Change but passes null instead of a key.
            ChangeImageRequested.Execute(null);
        }

        private void HandleRetryRequest(BasicButton obj)
        {
            // The button spinner runs until a later Refresh or RefreshDisplayedMedia with an error
            // message calls HideActivity on the button.
            RetryButton.ShowActivity();
            RetryRequested.Execute();
        }

        public void ShowActivity()
        {
            // The overlay is created once and reused.
            if (ActivityOverlay == null)
            {
                ActivityOverlay = ActivityOverlay.CreateClearAndWhiteActivity();
            }

            // The video surface is hidden while loading. VideoView must exist, so InitVideoViewer
            // has to run first.
            VideoView.Visibility = MediaPlayerContainer.Visibility = Visibility.Hidden;
            ActivityOverlay.Show(ActivityContainer);
            // The overlay is rendered immediately rather than on the next layout pass.
            UIThreadHandler.ForceRefresh();
        }

        public void HideActivity()
        {
            ActivityOverlay?.Hide();
            // This also reveals the video surface, which makes it the point at which playback
            // becomes visible.
            VideoView.Visibility = MediaPlayerContainer.Visibility = Visibility.Visible;
            UIThreadHandler.ForceRefresh();
        }
    }
}
