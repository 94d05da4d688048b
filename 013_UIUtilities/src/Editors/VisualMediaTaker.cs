/*
 * Shows a modal camera viewer that lists the DirectShow video input devices, starts the last one
 * and draws each frame, cropped by the zoom slider, into a WriteableBitmap behind an Image. Frames
 * arrive on the capture thread and are posted to the UI thread. The first frame replaces the
 * loading overlay with the image and buttons. Later frames either go to barcode decoding every few
 * frames, when a Reader is set, or to the subclass's ProcessImageFrame. Stopping always sets
 * StoppingCamera, signals the device, waits for it, awaits StopAsync and only then runs the
 * caller's callback. Changing camera steps through the devices, and a timer moves on to the next
 * one when a device delivers no frame in time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using AForge.Video;
using AForge.Video.DirectShow;
using Peak.Tools;
using UIUtilities.Containers;
using UIUtilities.ModalManagement;
using UIUtilities.Properties;
using ZXing;
using Path = System.IO.Path;
using Color = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;
using Brushes = System.Windows.Media.Brushes;

namespace UIUtilities.Editors {
    /// <summary>
    /// Subclasses supply the capture actions and per-frame handling through the four abstract
    /// members at the end, and call FinishCapture, ShowStopCaptureButton and Hide to move between
    /// states.
    /// </summary>
    public abstract class VisualMediaTaker {
        protected static class Constants {
            public const float IconSize = 16f;
            public const float ChangeCameraIconSize = 32f;
            public const float ChangeCameraIconMargin = 10f;
            public const float ChangeCameraIconTopAndBottomOffset = 6f;
            public const float ChangeCameraIconLeftAndRightOffset = 12f;
            public const float ButtonBorder = 1.0f;
            public const float LoadingOverlaySize = 60f;
            public const float EnlargedImageHeight = 800f;
            /// <summary>
            /// The zoom value is the fraction cut from each edge, so at 0.45 the visible area is 1
            /// - 2 * 0.45 = 10% of the frame's width and height.
            /// </summary>
            public const float ZoomMaxValue = 0.45f;
            /// <summary>
            /// This is the step for each zoom button tap and the slider's LargeChange, giving ten
            /// steps from 0 to ZoomMaxValue.
            /// </summary>
            public const float ZoomModificator = 0.045f;
            public const float ZoomContainerHeight = 360f;
            public const float ZoomContainerMargin = 10f;
            public const int ZoomIconSize = 26;
            public const int ZoomIconMargin = 5;
            public const int SliderThumbHeight = 35;
            public const int SliderThumbWidth = 25;
            /// <summary>
            /// A new camera that shows no frame within this time is skipped and the next device is
            /// tried.
            /// </summary>
            public const int CameraSwitchTimeoutMilliseconds = 5000;
        }

        private ActivityOverlay ActivityOverlay { get; set; }
        private Grid Container { get; }
        private Image ImageView { get; }
        private RowDefinition TopRowDefinition { get; }
        private RowDefinition BottomButtonsRowDefinition { get; }
        private Grid BottomButtonsContainer { get; }
        private Grid TopContainer { get; }
        private Modal Modal { get; set; }
        private Label TitleLabel { get; }
        private TextBlock ErrorLabel { get; }
        protected BasicButton StartCaptureButton { get; }
        private BasicButton CancelButton { get; }
        protected BasicButton UseCaptureButton { get; }
        protected BasicButton RetakeCaptureButton { get; }
        protected BasicButton StopRecordingButton { get; }
        private BasicButton ChangeCameraButton { get; }
        private Slider ZoomSlider { get; }
        /// <summary>
        /// Each frame compares the slider with this value, so zoom changes take effect on the next
        /// frame rather than in a slider event.
        /// </summary>
        private double LastZoomValue { get; set; }
        /// <summary>
        /// This is set when the zoom changes or a camera is initialised, so the crop rectangle and
        /// target bitmap are rebuilt only then and not on every frame.
        /// </summary>
        private bool NeedToRecaculateZoomArea { get; set; }
        private Int32Rect ZoomArea { get; set; }
        private Grid ZoomContainer { get; }
        /// <summary>
        /// The index starts at the last device and counts down, wrapping from 0 back to Count - 1.
        /// </summary>
        public int CurrentCameraIndex { get; set; }
        private VideoCaptureDevice Camera { get; set; }
        private FilterInfoCollection Cameras { get; set; }
        /// <summary>
        /// This stays false until the first frame has built the viewer UI, and goes false again on
        /// stop or error, so the next frame after a restart rebuilds the UI.
        /// </summary>
        private bool VideoCaptureRunning { get; set; }
        private Thumb _thumb;
        /// <summary>
        /// The bitmap is recreated with the cropped frame size whenever the zoom area is
        /// recalculated, and its pixel size drives ResizeContainerToFitCurrentImage.
        /// </summary>
        protected WriteableBitmap CurrentPicture { get; private set; }
        /// <summary>
        /// The thumb is fetched lazily and cached only once it is non-null, so a null from
        /// GetThumbObject is retried on the next access.
        /// </summary>
        private Thumb Thumb {
            get {
                if (_thumb != null) { return _thumb; }
                _thumb = ZoomSlider.GetThumbObject();
                return _thumb;
            }
        }

        /// <summary>
        /// Decoding is tried about once every 10 frames, and a value is accepted after it is read 2
        /// times in a row.
        /// </summary>
        private int ScanFrameThreshold { get; set; } = 10;
        private int ScannedSameValueThreshold { get; set; } = 2;
        protected BarcodeReader Reader { get; set; }
        public Action<string> ScanCodeCallback { get; set; }
        private int ScanFrameCounter { get; set; }
        private string CurrentScannedValue { get; set; }
        private int ScannedSameValueCounter { get; set; }
        /// <summary>
        /// This is set before SignalToStop so that frames already posted to the UI thread are
        /// dropped and never drawn.
        /// </summary>
        private bool StoppingCamera { get; set; }
        /// <summary>
        /// A non-null timer means a camera switch is in progress, and the start index lets the
        /// cycle end after trying every device once.
        /// </summary>
        private PeakTimer CameraSwitchTimeoutTimer { get; set; }
        private int CameraSwitchStartIndex { get; set; }

        /// <summary>
        /// The constructor only builds the 672x554 layout: a title row of height 0, the image row
        /// and a 50 px button row. Nothing runs until LaunchCamera.
        /// </summary>
        protected VisualMediaTaker() {
            Container = new Grid {
                Height = 554,
                Width = 672,
                Background = new SolidColorBrush(Color.FromRgb(85, 85, 85)),
            };
            Container.ColumnDefinitions.Add(new ColumnDefinition {
                Width = new GridLength(1, GridUnitType.Star)
            });
            // The title row stays hidden until ShowBarcodeScanningButtons raises it to 50 px.
            TopRowDefinition = new RowDefinition {
                Height = new GridLength(0, GridUnitType.Pixel)
            };
            Container.RowDefinitions.Add(TopRowDefinition);
            Container.RowDefinitions.Add(new RowDefinition {
                Height = new GridLength(504, GridUnitType.Star)
            });
            BottomButtonsRowDefinition = new RowDefinition {
                Height = new GridLength(50, GridUnitType.Pixel)
            };
            Container.RowDefinitions.Add(BottomButtonsRowDefinition);

            ImageView = new Image {
                Stretch = Stretch.UniformToFill, 
            };
            Container.AddChild(ImageView, 1);

            ErrorLabel = new TextBlock {
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 15,
                TextWrapping = TextWrapping.WrapWithOverflow,
                TextAlignment = TextAlignment.Center,
                Text = Resources.ErrorOccurredCamera
            };

            TopContainer = new Grid();
            TitleLabel = new Label {
                Content = Resources.ScanCodeTitle,
                FontSize = 17,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Background = new SolidColorBrush(Color.FromRgb(25, 25, 25)),
                Foreground = new SolidColorBrush(BasicButton.Constants.DefaultCaptionColor)
            };
            TopContainer.AddChild(TitleLabel);
            
            // Add necessary UI elements
            BottomButtonsContainer = new Grid();
            BottomButtonsContainer.ColumnDefinitions.Add(new ColumnDefinition {
                Width = new GridLength(1, GridUnitType.Star)
            });
            BottomButtonsContainer.ColumnDefinitions.Add(new ColumnDefinition {
                Width = new GridLength(1, GridUnitType.Star)
            });
            // The buttons grid gets its row here, but it joins the container only in
            // RefreshContainerElements.
            Grid.SetRow(BottomButtonsContainer, 2);
            
            StartCaptureButton = new BasicButton {
                BackgroundColor = Color.FromRgb(25, 25, 25),
                ForegroundColor = Colors.White,
                IconSize = Constants.IconSize,
                Icon = Fa.Solid.Camera,
                CornerRadius = new CornerRadius(0),
                BorderThickness = new Thickness(0, 1, 1, 0),
                BorderBrush = new SolidColorBrush(Colors.Gray),
            };
            StartCaptureButton.Tapped += StartCapture;
            // Start/Retake share column 0 and Cancel/Use share column 1, and only one pair is
            // placed in the buttons grid at a time.
            Grid.SetColumn(StartCaptureButton.Element, 0);
            
            RetakeCaptureButton = new BasicButton {
                BackgroundColor = Color.FromRgb(25, 25, 25),
                ForegroundColor = Colors.White,
                IconSize = Constants.IconSize,
                Icon = Fa.Solid.Camera,
                CornerRadius = new CornerRadius(0),
                BorderThickness = new Thickness(0, 1, 1, 0),
                BorderBrush = new SolidColorBrush(Colors.Gray),
            };
            RetakeCaptureButton.Tapped += RetakeCapture;
            Grid.SetColumn(RetakeCaptureButton.Element, 0);
            
            StopRecordingButton = new BasicButton {
                BackgroundColor = Color.FromRgb(25, 25, 25),
                ForegroundColor = Colors.White,
                IconSize = Constants.IconSize,
                Icon = Fa.Solid.Stop,
                Caption = Resources.StopRecording,
                CornerRadius = new CornerRadius(0),
                BorderThickness = new Thickness(0, 1, 1, 0),
                BorderBrush = new SolidColorBrush(Colors.Gray),
            };
            StopRecordingButton.Tapped += StopRecording;
            // The stop button is shown alone, so it spans both columns.
            Grid.SetColumnSpan(StopRecordingButton.Element, 2);
            
            CancelButton = new BasicButton {
                BackgroundColor = Color.FromRgb(25, 25, 25),
                ForegroundColor = Colors.White,
                IconSize = Constants.IconSize,
                Icon = Fa.Solid.Xmark,
                Caption = Resources.Cancel,
                CornerRadius = new CornerRadius(0),
                BorderThickness = new Thickness(0, 1, 0, 0),
                BorderBrush = new SolidColorBrush(Colors.Gray),
            };
            CancelButton.Tapped += Cancel;
            Grid.SetColumn(CancelButton.Element, 1);
            
            UseCaptureButton = new BasicButton {
                BackgroundColor = Color.FromRgb(25, 25, 25),
                ForegroundColor = Colors.White,
                IconSize = Constants.IconSize,
                Icon = Fa.Solid.Image,
                CornerRadius = new CornerRadius(0),
                BorderThickness = new Thickness(0, 1, 0, 0),
                BorderBrush = new SolidColorBrush(Colors.Gray),
            };
            UseCaptureButton.Tapped += UseCapture;
            Grid.SetColumn(UseCaptureButton.Element, 1);
            
            var containerBackgroundColor = Color.FromArgb(90, 25, 25, 25);

            ChangeCameraButton = new BasicButton {
                BackgroundColor = containerBackgroundColor,
                ForegroundColor = Colors.White,
                IconSize = Constants.ChangeCameraIconSize,
                Icon = Fa.Solid.Retweet,
                CornerRadius = new CornerRadius(3),
                BorderThickness = new Thickness(Constants.ButtonBorder),
                BorderBrush = new SolidColorBrush(Colors.White),
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Right,
                IconOffset = new Thickness(
                    Constants.ChangeCameraIconLeftAndRightOffset,
                    Constants.ChangeCameraIconTopAndBottomOffset,
                    Constants.ChangeCameraIconLeftAndRightOffset,
                    Constants.ChangeCameraIconTopAndBottomOffset),
                Margin = new Thickness(
                    0,
                    Constants.ChangeCameraIconMargin,
                    Constants.ChangeCameraIconMargin,
                    0)
            };
            ChangeCameraButton.Tapped += ChangeCamera;
            // This button goes over the image row's top right corner and is added only when more
            // than one camera exists.
            Grid.SetRow(ChangeCameraButton.Element, 1);
            Grid.SetColumn(ChangeCameraButton.Element, 0);

            ZoomContainer = new Grid {
                Height = Constants.ZoomContainerHeight,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Background = new SolidColorBrush(containerBackgroundColor),
                Margin = new Thickness(Constants.ZoomContainerMargin, 0, 0, 0),
            };
            ZoomContainer.RowDefinitions.Add(new RowDefinition {
                Height = new GridLength(1, GridUnitType.Star)
            });
            ZoomContainer.RowDefinitions.Add(new RowDefinition() {
                Height = new GridLength(10, GridUnitType.Star)
            });
            ZoomContainer.RowDefinitions.Add(new RowDefinition {
                Height = new GridLength(1, GridUnitType.Star)
            });
            Grid.SetColumn(ZoomContainer, 0);

            var incZoomButton = new BasicButton {
                BackgroundColor = containerBackgroundColor,
                ForegroundColor = Colors.White,
                IconSize = Constants.ZoomIconSize,
                Icon = Fa.Solid.Circleplus,
                CornerRadius = new CornerRadius(0),
                Margin = new Thickness(0, 0, 0, Constants.ZoomIconMargin),
            };
            incZoomButton.Tapped += IncreaseZoom;
            ZoomContainer.AddChild(incZoomButton.Element, 0);

            // The slider value is the fraction cut from each side, so 0 shows the whole frame.
            ZoomSlider = new Slider {
                Orientation = Orientation.Vertical,
                HorizontalAlignment = HorizontalAlignment.Center,
                Minimum = 0,
                Maximum = Constants.ZoomMaxValue,
                Value = 0.0,
                LargeChange = Constants.ZoomModificator,
            };
            LastZoomValue = 0.0;

            ZoomContainer.AddChild(ZoomSlider, 1);
            var decZoomButton = new BasicButton {
                BackgroundColor = containerBackgroundColor,
                ForegroundColor = Colors.White,
                IconSize = Constants.ZoomIconSize,
                Icon = Fa.Solid.Circleminus,
                CornerRadius = new CornerRadius(0),
                Margin = new Thickness(0, Constants.ZoomIconMargin, 0, 0),
            };
            decZoomButton.Tapped += DecreaseZoom;
            ZoomContainer.AddChild(decZoomButton.Element, 2);

            ActivityOverlay = new ActivityOverlay();
            Modal = new Modal(Container);
            // Tapping outside the modal hides it as a cancelled capture.
            Modal.OnDarkForegroundTapped += () => Hide(true);

        }

        /// <summary>
        /// The handler is attached on the first frame and detached in HideAndClearModal, and it
        /// ignores resizes while no capture is running.
        /// </summary>
        private void HandleWindowSizeChanged(object sender, SizeChangedEventArgs e) {
            if (!VideoCaptureRunning) { return; }
            ResizeContainerToFitCurrentImage();
            StopRecordingButton.Element.Width = Double.NaN;
        }

        /// <summary>
        /// The container is sized to fit CurrentPicture's pixel size inside the window's render
        /// size. Nothing happens while the container is not in a window.
        /// </summary>
        private void ResizeContainerToFitCurrentImage() {
            var window = Window.GetWindow(Container);
            if (window == null) { return; }
            (Container.Width, Container.Height) =
                ImageViewerHelper.ResizeContainerToFitImageDimensions(
                    CurrentPicture.PixelWidth, 
                    CurrentPicture.PixelHeight, 
                    window.RenderSize.Width, 
                    window.RenderSize.Height);
        }

        /// <summary>
        /// Show is posted at Background priority, so the modal and loading overlay appear once the
        /// dispatcher gets to it, while enumeration continues here. With no devices, the error
        /// label replaces the overlay.
        /// </summary>
        public void LaunchCamera() {
            UIThreadHandler.Post(Show, DispatcherPriority.Background);
            Cameras = new FilterInfoCollection(FilterCategory.VideoInputDevice);
            if (Cameras.Count == 0) {
                DisplayErrorLabel();
                return;
            }
            CurrentCameraIndex = Cameras.Count - 1;
            InitializeCamera(CurrentCameraIndex);
        }

        /// <summary>
        /// The whole container, buttons included, is replaced by the error text, and the default
        /// 672x554 size is restored.
        /// </summary>
        public void DisplayErrorLabel() {
            VideoCaptureRunning = false;
            Container.Children.Clear();
            Container.AddChild(ErrorLabel, 1, 1);
            Container.Height = 554;
            Container.Width = 672;
        }

        /// <summary>
        /// AForge raises NewFrame on its capture thread, so all handling is posted at Input
        /// priority to the UI thread. A frame during a switch proves the new device works, so the
        /// timeout is cancelled and the controls are restored before drawing.
        /// </summary>
        private void ProcessNewFrame(object sender, NewFrameEventArgs eventArgs) {
            UIThreadHandler.Post(() => {
                if (StoppingCamera) { return; }
                var switchingCamera = CameraSwitchTimeoutTimer != null; 
                if (switchingCamera) {
                    CancelCameraSwitchTimeout();
                    ChangeCameraButton.HideActivity();
                    ChangeCameraButton.IsEnabled = true;
                    SetBottomButtonsEnabled(true);
                }
                ScanFrameCounter++;
                SetSliderThumbSize();
                var frame = (Bitmap) eventArgs.Frame;
                if (LastZoomValue != ZoomSlider.Value) {
                    LastZoomValue = ZoomSlider.Value;
                    NeedToRecaculateZoomArea = true;
                }
                RefreshImageCaptureModal(frame);
                // The new camera may have other dimensions, so the container is resized after its
                // first frame has been written into CurrentPicture.
                if (switchingCamera) {
                    ResizeContainerToFitCurrentImage();
                    Container.UpdateLayout();
                }
            }, DispatcherPriority.Input);
        }

        /// <summary>
        /// The thumb is styled on every frame because it may only exist once the slider's template
        /// has been applied.
        /// </summary>
        private void SetSliderThumbSize() {
            if (Thumb == null) { return; }
            Thumb.Height = Constants.SliderThumbHeight;
            Thumb.Width = Constants.SliderThumbWidth;
            Thumb.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Subclasses call this to end live capture: once the device has stopped and StopAsync has
        /// finished, the last frame stays on screen with the Retake/Use buttons.
        /// </summary>
        protected void FinishCapture(BasicButton button) {
            StopVideoCapture(() => {
                ResizeContainerToFitCurrentImage();
                RefreshContainerElements();
                button.HideActivity();
                ShowCaptureTakenButtons();
            });
        }

        /// <summary>
        /// StoppingCamera is cleared so that new frames are accepted again. VideoCaptureRunning is
        /// already false from StopVideoCapture, so the first frame rebuilds the live UI.
        /// </summary>
        private void RetakeCapture(BasicButton button) {
            ShowLoadingOverlay();
            StoppingCamera = false;
            Thread.Sleep(200);
            Camera.Start();
        }

        /// <summary>
        /// The cancel flag passes through Hide to StopAsync, and the activity indicator is hidden
        /// once the modal is gone.
        /// </summary>
        private void Cancel(BasicButton button) {
            button.ShowActivity();
            Hide(button.HideActivity, true);
        }

        /// <summary>
        /// An out-of-range index shows the error label. The old device's handler is detached, but
        /// stopping it is left to the callers, which signal stop before calling this. The last
        /// entry of VideoCapabilities is used as the resolution.
        /// </summary>
        private void InitializeCamera(int cameraIndex) {
            if (cameraIndex > Cameras.Count - 1) {
                DisplayErrorLabel();
                return;
            }
            if (Camera != null) {
                Camera.NewFrame -= ProcessNewFrame;
            }
            StoppingCamera = false;
            NeedToRecaculateZoomArea = true;
            Camera = new VideoCaptureDevice(Cameras[cameraIndex].MonikerString);
            if (Camera.VideoCapabilities.Length >= 1) {
                Camera.VideoResolution = Camera.VideoCapabilities[Camera.VideoCapabilities.Length - 1];
            }
            Camera.NewFrame += ProcessNewFrame;
            Camera.Start();
        }

        /// <summary>
        /// The index moves down and wraps: with 3 cameras starting at 2, successive calls give 1,
        /// 0, 2.
        /// </summary>
        private int FindNextCameraIndex() {
            if (CurrentCameraIndex == 0) {
                CurrentCameraIndex = Cameras.Count - 1;
            }
            else {
                CurrentCameraIndex--;
            }
            return CurrentCameraIndex;
        }

        /// <summary>
        /// The camera button and bottom buttons stay disabled until a frame from the new device
        /// arrives or every device has been tried.
        /// </summary>
        private void ChangeCamera(BasicButton button) {
            button.ShowActivity();
            ChangeCameraButton.IsEnabled = false;
            SetBottomButtonsEnabled(false);
            CameraSwitchStartIndex = CurrentCameraIndex;
            SwitchToNextCamera();
        }

        /// <summary>
        /// The old device is detached and marked as stopping, then the queue waits for it to stop
        /// before opening the next one.
        /// </summary>
        private void SwitchToNextCamera() {
            Camera.NewFrame -= ProcessNewFrame;
            StoppingCamera = true;
            Camera.SignalToStop();
            var actionQueue = new ActionQueue();
            actionQueue.EnqueueAsync(async () => {
                Camera.WaitForStop();
            }, true, false);
            actionQueue.Enqueue(() => {
                var nextCameraIndex = FindNextCameraIndex();
                // Coming back to the start index means every other device timed out. The timer is
                // then dropped, the controls are re-enabled and the original camera is reopened.
                // Example with 3 cameras starting at 2: 1 times out, 0 times out, then 2 equals
                // the start.
                if (nextCameraIndex == CameraSwitchStartIndex) {
                    CancelCameraSwitchTimeout();
                    ChangeCameraButton.HideActivity();
                    ChangeCameraButton.IsEnabled = true;
                    SetBottomButtonsEnabled(true);
                    InitializeCamera(nextCameraIndex);
                }
                else {
                    CancelCameraSwitchTimeout();
                    // The timer posts the next switch to the UI thread. The null check drops a
                    // timeout that fires after a frame or Hide has already cancelled it.
                    CameraSwitchTimeoutTimer = new PeakTimer(Constants.CameraSwitchTimeoutMilliseconds, () => {
                        UIThreadHandler.Post(() => {
                            if (CameraSwitchTimeoutTimer == null) { return; }
                            SwitchToNextCamera();
                        }, DispatcherPriority.Background);
                    }, false);
                    CameraSwitchTimeoutTimer.Start();
                    InitializeCamera(nextCameraIndex);
                }
            });
            actionQueue.Run();
        }

        /// <summary>
        /// The children of the buttons grid are taken to be UIElements, which holds for the button
        /// elements added by the Show*Buttons methods.
        /// </summary>
        private void SetBottomButtonsEnabled(bool isEnabled) {
            foreach (var buttonControl in BottomButtonsContainer.Children) {
                ((UIElement)buttonControl).IsEnabled = isEnabled;
            }
        }

        private void CancelCameraSwitchTimeout() {
            if (CameraSwitchTimeoutTimer == null) { return; }
            CameraSwitchTimeoutTimer.Stop();
            CameraSwitchTimeoutTimer = null;
        }

        /// <summary>
        /// The overlay, error label, title, zoom and camera controls are all removed, leaving only
        /// the image and buttons grid. Callers add any extras afterwards.
        /// </summary>
        private void RefreshContainerElements() {
            Container.Children.Clear();
            Container.Children.Add(ImageView);
            Container.Children.Add(BottomButtonsContainer);
        }

        private void ShowCaptureTakenButtons() {
            BottomButtonsContainer.Children.Clear();
            BottomButtonsContainer.Children.Add(RetakeCaptureButton.Element);
            BottomButtonsContainer.Children.Add(UseCaptureButton.Element);
        }

        private void ShowCaptureAndCancelButtons() {
            BottomButtonsContainer.Children.Clear();
            StartCaptureButton.Element.Width = Double.NaN;
            CancelButton.Element.Width = Double.NaN;
            BottomButtonsContainer.Children.Add(StartCaptureButton.Element);
            BottomButtonsContainer.Children.Add(CancelButton.Element);
        }

        protected void ShowStopCaptureButton() {
            BottomButtonsContainer.Children.Clear();
            StopRecordingButton.Element.Width = Double.NaN;
            BottomButtonsContainer.Children.Add(StopRecordingButton.Element);
            Container.UpdateLayout();
            // For some strange reason the camera button keeps appearing again
            Container.Children.Remove(ChangeCameraButton.Element);
        }

        /// <summary>
        /// The title row spans every column, and Cancel is moved to column 0 spanning both columns
        /// because it is the only button in scanning mode.
        /// </summary>
        private void ShowBarcodeScanningButtons() {
            TopRowDefinition.Height = new GridLength(50, GridUnitType.Pixel);
            Container.AddChild(TopContainer, 0, 0, 1, Int32.MaxValue);
            BottomButtonsContainer.Children.Clear();
            CancelButton.Element.Width = Double.NaN;
            Grid.SetColumn(CancelButton.Element, 0);
            Grid.SetColumnSpan(CancelButton.Element, 2);
            BottomButtonsContainer.Children.Add(CancelButton.Element);
        }

        private void Show() {
            ShowLoadingOverlay();
            ModalContainer.Instance.ShowModal(Modal);
        }

        /// <summary>
        /// The container shrinks to the 60x60 overlay size until the first frame resizes it to the
        /// image.
        /// </summary>
        private void ShowLoadingOverlay() {
            Container.Children.Clear();
            Container.Width = Constants.LoadingOverlaySize;
            Container.Height = Constants.LoadingOverlaySize;
            ActivityOverlay.Show(Container, true);
        }

        /// <summary>
        /// Example: a 1280x720 frame at zoom 0.045 gives x = 57 and y = 32 after truncation, so the
        /// crop is 1166x656 at (57,32). A new target bitmap of that size, with the frame's DPI,
        /// becomes the image source.
        /// </summary>
        private void UpdateZoomArea(Bitmap bitmap) {
            if (NeedToRecaculateZoomArea == false) { return; }
            NeedToRecaculateZoomArea = false;
            var x = (int)(ZoomSlider.Value * bitmap.Width);
            var y = (int)(ZoomSlider.Value * bitmap.Height);
            ZoomArea = new Int32Rect(x, y, bitmap.Width - 2 * x, bitmap.Height - 2 * y);
            CurrentPicture = new WriteableBitmap(ZoomArea.Width, ZoomArea.Height,
                bitmap.HorizontalResolution, bitmap.VerticalResolution, PixelFormats.Bgr24, null);
            ImageView.Source = CurrentPicture;
        }

        /// <summary>
        /// The crop region is locked read-only in the frame's own format and copied row by row
        /// using the locked stride. Frames are expected to be 24-bit BGR to match the Bgr24 target.
        /// </summary>
        private void WriteCurrentFrame(Bitmap bitmap) {
            UpdateZoomArea(bitmap);
            BitmapData bitmapData = bitmap.LockBits(
                new System.Drawing.Rectangle(ZoomArea.X, ZoomArea.Y, ZoomArea.Width, ZoomArea.Height),
                ImageLockMode.ReadOnly, bitmap.PixelFormat);
            CurrentPicture.WritePixels(new Int32Rect(0, 0, ZoomArea.Width, ZoomArea.Height), bitmapData.Scan0,
                bitmapData.Stride * ZoomArea.Height, bitmapData.Stride); // width x height x bytes per pixel
            bitmap.UnlockBits(bitmapData);
        }

        /// <summary>
        /// There are three paths: the first frame builds the live UI, scanning mode decodes every
        /// ScanFrameThreshold frames, and every other frame goes to ProcessImageFrame. A null frame
        /// shows the error text in place of the viewer.
        /// </summary>
        private void RefreshImageCaptureModal(Bitmap image) {
            if (StoppingCamera) { return; }
            if (image == null) {
                VideoCaptureRunning = false;
                Container.Children.Clear();
                Container.AddChild(ErrorLabel, 1, 1);
                Container.Height = 554;
                Container.Width = 672;
                return;
            }
            WriteCurrentFrame(image);
            if (!VideoCaptureRunning) {
                ActivityOverlay.Hide(false);
                Application.Current.MainWindow.SizeChanged += HandleWindowSizeChanged;
                ResizeContainerToFitCurrentImage();
                RefreshContainerElements();
                if (Reader != null) {
                    ShowBarcodeScanningButtons();
                }
                else {
                    ShowCaptureAndCancelButtons();
                }
                // The zoom controls are not added for VideoTaker instances.
                if (Cameras.Count > 1) {
                    Container.Children.Add(ChangeCameraButton.Element);
                }
                if (this is not VideoTaker) {
                    Container.AddChild(ZoomContainer, 1, 0);
                }
                VideoCaptureRunning = true;
            } else if (Reader != null && ScanFrameCounter >= ScanFrameThreshold) {
                ScanFrameCounter = 0;
                var result = Reader.Decode(image);
                if (result != null) {
                    // A read with no earlier value or the same value counts toward the threshold,
                    // and a different value restarts the count at 1. Reading "A" twice in a row
                    // hides the modal and passes "A" to ScanCodeCallback.
                    if (CurrentScannedValue.IsNullOrEmpty() || CurrentScannedValue.Equals(result.Text)) {
                        ScannedSameValueCounter++;
                        if (ScannedSameValueCounter >= ScannedSameValueThreshold) {
                            // Hide stops the running camera, which sets StoppingCamera at once, so
                            // frames still queued are dropped and the callback runs only after the
                            // modal closes.
                            Hide(() => ScanCodeCallback.Invoke(result.Text));
                        }
                    }
                    else {
                        ScannedSameValueCounter = 1;
                    }
                    CurrentScannedValue = result.Text;
                }
            } else {
                // In scanning mode, frames that are not decoded also reach the subclass here.
                ProcessImageFrame(image);
            }
        }

        /// <summary>
        /// Only a VideoTaker has a recording to stop, so for other subclasses this button does
        /// nothing.
        /// </summary>
        private void StopRecording(BasicButton obj) {
            if (this is VideoTaker taker) {
                taker.StopRecording();
            }
        }

        /// <summary>
        /// Steps run in order: block new frames, signal the device, wait for it to stop, await the
        /// subclass's StopAsync, then mark capture as not running and run the callback.
        /// </summary>
        private void StopVideoCapture(Action callback, bool cancellingCapture = false) {
            StoppingCamera = true;
            Camera.SignalToStop();
            var actionQueue = new ActionQueue();
            actionQueue.EnqueueAsync(async () => {
                Camera.WaitForStop();
                await StopAsync(cancellingCapture);
            }, true, false); // Need to wait for camera to be released first before we can stop the capture
            actionQueue.Enqueue(() => {
                VideoCaptureRunning = false;
                callback.Execute();
            });
            actionQueue.Run();
        }

        /// <summary>
        /// Any pending switch timer is cancelled first, so a timeout cannot open another camera
        /// during shutdown. The stop sequence runs only when a device is running.
        /// </summary>
        protected void Hide(Action callback, bool cancellingCapture = false) {
            CancelCameraSwitchTimeout();
            if (Camera != null && Camera.IsRunning) {
                StopVideoCapture(() => HideAndClearModal(callback), cancellingCapture);
            }
            else {
                HideAndClearModal(callback);
            }
        }

        protected void Hide(bool cancellingCapture = false) {
            Hide(null, cancellingCapture);
        }

        /// <summary>
        /// When another modal is on top, only the callback runs. Otherwise the modal is hidden, its
        /// contents are cleared and zoom is reset so the next launch starts unzoomed.
        /// </summary>
        private void HideAndClearModal(Action callback) {
            Application.Current.MainWindow.SizeChanged -= HandleWindowSizeChanged;
            if (ModalContainer.Instance.CurrentModal != Modal) {
                callback.Execute();
            }
            else {
                ModalContainer.Instance.HideModal(() => {
                    Container.Children.Clear();
                    ZoomSlider.Value = 0;
                    callback.Execute();
                });
            } 
        }

        /// <summary>
        /// WPF's Slider coerces Value into its range, so repeated taps stop at 0 and ZoomMaxValue.
        /// The next frame picks up the change.
        /// </summary>
        private void IncreaseZoom(BasicButton button) {
            ZoomSlider.Value += Constants.ZoomModificator;
        }
        
        private void DecreaseZoom(BasicButton button) {
            ZoomSlider.Value -= Constants.ZoomModificator;
        }

        /// <summary>
        /// The start button's action, which can show the stop button through ShowStopCaptureButton
        /// or end with FinishCapture.
        /// </summary>
        protected abstract void StartCapture(BasicButton button);

        /// <summary>
        /// The Use button's action, reached after FinishCapture has left the last frame in
        /// CurrentPicture.
        /// </summary>
        protected abstract void UseCapture(BasicButton button);

        /// <summary>
        /// This runs on the UI thread with each frame after the first, except frames taken for
        /// barcode decoding.
        /// </summary>
        protected abstract void ProcessImageFrame(Bitmap image);

        /// <summary>
        /// This is awaited only after the camera has stopped. cancellingCapture is true when the
        /// user cancels or taps outside the modal.
        /// </summary>
        protected abstract Task StopAsync(bool cancellingCapture = false);
    }
}
