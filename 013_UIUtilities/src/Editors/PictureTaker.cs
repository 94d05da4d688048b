/*
 * A camera dialog built in code. It opens a DirectShow video device, shows its live frames in a
 * modal, and either captures a still picture or reads a barcode from the stream. Frames arrive on
 * the capture thread and are posted to the UI thread. There RefreshImageCaptureModal converts each
 * one with zoom cropping, builds the live layout on the first frame after a start, and in scan
 * mode decodes frames at intervals. Every stop goes through StopVideoCapture, which sets
 * StoppingCamera so late frames are dropped, then runs its continuation on the UI thread. Callers
 * start with LaunchCamera or ScanCode, and results leave through SaveAndDisplayPicture or
 * ScanCodeCallback, so those must be set before the user can finish.
 */
using AForge.Video;
using AForge.Video.DirectShow;
using Peak.Tools;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using UIUtilities.Containers;
using UIUtilities.ModalManagement;
using ZXing;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;

namespace UIUtilities.Editors
{
    /// <summary>
    /// Holds the visual tree, the open device and the scan counters for one dialog;
    /// HideAndClearModal empties the container and resets zoom so the same instance can be shown
    /// again.
    /// </summary>
    public class PictureTaker
    {
        /// <summary>
        /// Cache for the Thumb property; it stays null until the slider's template has produced a
        /// thumb.
        /// </summary>
        private Thumb _thumb;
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
        private BasicButton TakePictureButton { get; }
        private BasicButton CancelButton { get; }
        private BasicButton UsePictureButton { get; }
        private BasicButton RetakePictureButton { get; }
        private BasicButton ChangeCameraButton { get; }
        private Slider ZoomSlider { get; }
        private Grid ZoomContainer { get; }

        /// <summary>
        /// Index into Cameras; LaunchCamera starts at the last device and FindNextCameraIndex walks
        /// downward from there.
        /// </summary>
        public int CurrentCameraIndex { get; set; }
        private VideoCaptureDevice Camera { get; set; }

        private FilterInfoCollection Cameras { get; set; }
        /// <summary>
        /// False until the first frame after a start has built the live layout; it gates both that
        /// setup and the window resize handler.
        /// </summary>
        private bool VideoCaptureRunning { get; set; }
        /// <summary>
        /// Latest frame with zoom already applied; after TakePicture stops the stream it is the
        /// still image that UsePicture scales.
        /// </summary>
        private BitmapFrame CurrentPicture { get; set; }
        /// <summary>
        /// Looked up by walking the slider's visual tree; while no thumb exists the lookup repeats
        /// on every access because nothing is cached.
        /// </summary>
        private Thumb Thumb
        {
            get
            {
                if (_thumb != null)
                {
                    return _thumb;
                }

                _thumb = GetThumb(ZoomSlider) as Thumb;
                return _thumb;
            }
        }

        /// <summary>
        /// Non-null only after ScanCode; its presence is what switches layout and frame handling
        /// into scan mode.
        /// </summary>
        private BarcodeReader Reader { get; set; }
        public Action<string> ScanCodeCallback { get; set; }
        /// <summary>
        /// Counts posted frames so decoding runs at most once per ScanFrameThreshold frames, 10 by
        /// default.
        /// </summary>
        private int ScanFrameCounter { get; set; }
        private int ScanFrameThreshold { get; set; } = 10;
        private string CurrentScannedValue { get; set; }
        /// <summary>
        /// Number of consecutive decodes with the same text; ScannedSameValueThreshold (2) of them
        /// end the scan.
        /// </summary>
        private int ScannedSameValueCounter { get; set; }
        private int ScannedSameValueThreshold { get; set; } = 2;
        public Action<BitmapFrame> SaveAndDisplayPicture { get; set; }
        /// <summary>
        /// Set before the device is told to stop, so frames already queued for the UI thread are
        /// ignored; cleared whenever capture restarts.
        /// </summary>
        private bool StoppingCamera { get; set; }

        public PictureTaker()
        {
            // Builds the whole visual tree once; later methods only move these prebuilt elements
            // in and out of Container.
            Container = new Grid
            {
                Height = 554,
                Width = 672,
                Background = new SolidColorBrush(Color.FromRgb(85, 85, 85)),
            };

            Container.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // Title row is zero height in picture mode; ShowBarcodeScanningButtons expands it to
            // 50 pixels.
            TopRowDefinition = new RowDefinition { Height = new GridLength(0, GridUnitType.Pixel) };
            Container.RowDefinitions.Add(TopRowDefinition);
            Container.RowDefinitions.Add(new RowDefinition { Height = new GridLength(504, GridUnitType.Star) });
            BottomButtonsRowDefinition = new RowDefinition { Height = new GridLength(50, GridUnitType.Pixel) };
            Container.RowDefinitions.Add(BottomButtonsRowDefinition);

            ImageView = new Image
            {
                Stretch = Stretch.UniformToFill
            };

            Container.AddChild(ImageView, 1);

            // Replaces all content when no device exists or a frame arrives null.
            ErrorLabel = new TextBlock
            {
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 15,
                TextWrapping = TextWrapping.WrapWithOverflow,
                TextAlignment = TextAlignment.Center,
                Text = Properties.Resources.ErrorOccurredCamera
            };

            TopContainer = new Grid();
            TitleLabel = new Label
            {
                Content = Properties.Resources.ScanCodeTitle,
                FontSize = 17,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Background = new SolidColorBrush(Color.FromRgb(25, 25, 25)),
                Foreground = new SolidColorBrush(BasicButton.Constants.DefaultCaptionColor)
            };

            TopContainer.AddChild(TitleLabel);

            BottomButtonsContainer = new Grid();
            BottomButtonsContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            BottomButtonsContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The row is an attached property on the grid itself, so it survives the
            // Children.Clear and Add calls in RefreshContainerElements.
            Grid.SetRow(BottomButtonsContainer, 2);

            TakePictureButton = new BasicButton
            {
                BackgroundColor = Color.FromRgb(25, 25, 25),
                ForegroundColor = Colors.White,
                IconSize = Constants.IconSize,
                Icon = Fa.Solid.Camera,
                Caption = Properties.Resources.TakePicture,
                CornerRadius = new CornerRadius(0),
                BorderThickness = new Thickness(0, 1, 1, 0),
                BorderBrush = new SolidColorBrush(Colors.Gray)
            };

            TakePictureButton.Tapped += TakePicture;
            // Take and Retake share column 0 and Cancel and Use share column 1; only one pair is
            // placed in BottomButtonsContainer at a time.
            Grid.SetColumn(TakePictureButton.Element, 0);

            RetakePictureButton = new BasicButton
            {
                BackgroundColor = Color.FromRgb(25, 25, 25),
                ForegroundColor = Colors.White,
                IconSize = Constants.IconSize,
                Icon = Fa.Solid.Camera,
                Caption = Properties.Resources.RetakePicture,
                CornerRadius = new CornerRadius(0),
                BorderThickness = new Thickness(0, 1, 1, 0),
                BorderBrush = new SolidColorBrush(Colors.Gray)
            };

            RetakePictureButton.Tapped += RetakePicture;
            Grid.SetColumn(RetakePictureButton.Element, 0);

            CancelButton = new BasicButton
            {
                BackgroundColor = Color.FromRgb(25, 25, 25),
                ForegroundColor = Colors.White,
                IconSize = Constants.IconSize,
                Icon = Fa.Solid.Ban,
                Caption = Properties.Resources.Cancel,
                CornerRadius = new CornerRadius(0),
                BorderThickness = new Thickness(0, 1, 0, 0),
                BorderBrush = new SolidColorBrush(Colors.Gray)
            };

            CancelButton.Tapped += Cancel;
            Grid.SetColumn(CancelButton.Element, 1);

            UsePictureButton = new BasicButton
            {
                BackgroundColor = Color.FromRgb(25, 25, 25),
                ForegroundColor = Colors.White,
                IconSize = Constants.IconSize,
                Icon = Fa.Solid.Check,
                Caption = Properties.Resources.UsePicture,
                CornerRadius = new CornerRadius(0),
                BorderThickness = new Thickness(0, 1, 0, 0),
                BorderBrush = new SolidColorBrush(Colors.Gray)
            };

            UsePictureButton.Tapped += UsePicture;
            Grid.SetColumn(UsePictureButton.Element, 1);

            // Dark colour with alpha 90 of 255, used by the controls that float over the video so
            // the picture shows through.
            var gray = Color.FromArgb(90, 25, 25, 25);

            ChangeCameraButton = new BasicButton
            {
                BackgroundColor = gray,
                ForegroundColor = Colors.White,
                IconSize = Constants.ChangeCameraIconSize,
                Icon = Fa.Solid.Camerarotate,
                CornerRadius = new CornerRadius(3),
                BorderThickness = new Thickness(Constants.ButtonBorder),
                BorderBrush = new SolidColorBrush(Colors.White),
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Right,
                IconOffset = new Thickness(Constants.ChangeCameraIconLeftAndRightOffset, Constants.ChangeCameraIconTopAndBottomOffset, Constants.ChangeCameraIconLeftAndRightOffset, Constants.ChangeCameraIconTopAndBottomOffset),
                Margin = new Thickness(0, Constants.ChangeCameraIconMargin, Constants.ChangeCameraIconMargin, 0)
            };

            ChangeCameraButton.Tapped += ChangeCamera;
            // Added straight into Container in RefreshImageCaptureModal, top right over the image,
            // and only when more than one device exists.
            Grid.SetColumn(ChangeCameraButton.Element, 0);

            ZoomContainer = new Grid
            {
                Height = Constants.ZoomContainerHeight
            };

            ZoomContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            ZoomContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Star) });
            ZoomContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            ZoomContainer.VerticalAlignment = VerticalAlignment.Center;
            ZoomContainer.HorizontalAlignment = HorizontalAlignment.Left;
            ZoomContainer.Background = new SolidColorBrush(gray);
            ZoomContainer.Margin = new Thickness(Constants.ZoomContainerMargin, 0, 0, 0);
            Grid.SetColumn(ZoomContainer, 0);

            var increaseZoomButton = new BasicButton
            {
                BackgroundColor = gray,
                ForegroundColor = Colors.White,
                IconSize = Constants.ZoomIconSize,
                Icon = Fa.Solid.Magnifyingglassplus,
                CornerRadius = new CornerRadius(0),
                Margin = new Thickness(0, 0, 0, Constants.ZoomIconMargin)
            };

            increaseZoomButton.Tapped += IncreaseZoom;
            ZoomContainer.AddChild(increaseZoomButton.Element, 0);

            // The value is the fraction cropped from each edge by ApplyZoom, from 0 up to 0.45;
            // LargeChange equals the step used by the plus and minus buttons.
            ZoomSlider = new Slider
            {
                Orientation = Orientation.Vertical,
                HorizontalAlignment = HorizontalAlignment.Center,
                Minimum = 0,
                Maximum = Constants.ZoomMaxValue,
                Value = 0,
                LargeChange = Constants.ZoomModificator
            };

            ZoomContainer.AddChild(ZoomSlider, 1);

            var decreaseZoomButton = new BasicButton
            {
                BackgroundColor = gray,
                ForegroundColor = Colors.White,
                IconSize = Constants.ZoomIconSize,
                Icon = Fa.Solid.Magnifyingglassminus,
                CornerRadius = new CornerRadius(0),
                Margin = new Thickness(0, Constants.ZoomIconMargin, 0, 0)
            };

            decreaseZoomButton.Tapped += DecreaseZoom;
            ZoomContainer.AddChild(decreaseZoomButton.Element, 2);

            ActivityOverlay = new ActivityOverlay();

            Modal = new Modal(Container);
            // Clicking outside the dialog closes it as Cancel does, with no result delivered.
            Modal.OnDarkForegroundTapped += Hide;
        }

        /// <summary>
        /// Subscribed on the first live frame and removed in HideAndClearModal; it refits the
        /// container to the new window size while keeping the image's aspect.
        /// </summary>
        private void HandleWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (VideoCaptureRunning)
            {
                var window = Window.GetWindow(Container);
                (Container.Width, Container.Height) = ImageViewerHelper.ResizeContainerToFitImageDimensions(ImageView.Source.Width, ImageView.Source.Height, window.RenderSize.Width, window.RenderSize.Height);
            }
        }

        public void LaunchCamera()
        {
            // Shows the modal with its loading spinner on the UI thread; device enumeration below
            // goes on without waiting for it.
            UIThreadHandler.Post(() =>
            {
                Show();
            });

            Cameras = new FilterInfoCollection(FilterCategory.VideoInputDevice);

            // With no devices, capture is marked not running and the error label replaces the
            // content at the default 672 by 554 size, and no device is opened.
            if (Cameras.Count == 0)
            {
                VideoCaptureRunning = false;
                Container.Children.Clear();
                Container.AddChild(ErrorLabel, 1, 1);
                Container.Height = 554;
                Container.Width = 672;
                return;
            }

            CurrentCameraIndex = Cameras.Count - 1;
            InitializeCamera(CurrentCameraIndex);
        }

        /// <summary>
        /// Creating Reader here puts the dialog into scan mode; the reader is kept across later
        /// calls.
        /// </summary>
        public void ScanCode(Action<string> scanCodeCallback)
        {
            ScanCodeCallback = scanCodeCallback;
            if (Reader == null)
            {
                Reader = new BarcodeReader();
            }
            LaunchCamera();
        }

        /// <summary>
        /// Depth-first search that returns the first Thumb found; a leaf that is not a Thumb yields
        /// null, so the result is null whenever no thumb exists.
        /// </summary>
        private DependencyObject GetThumb(DependencyObject root)
        {
            if (root is Thumb)
            {
                return root;
            }

            DependencyObject de = null;
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                de = GetThumb(VisualTreeHelper.GetChild(root, i));
                if (de is Thumb thumb)
                {
                    return de;
                }
            }

            return de;
        }

        /// <summary>
        /// Runs on the capture thread, so all work with WPF objects is posted to the UI thread; the
        /// thumb size is reapplied per frame because the thumb only appears once the slider has
        /// been laid out.
        /// </summary>
        private void ProcessNewVideoFrame(object sender, NewFrameEventArgs eventArgs)
        {
            UIThreadHandler.Post(() =>
            {
                ScanFrameCounter++;
                SetSliderThumbSize();
                var image = eventArgs.Frame;
                RefreshImageCaptureModal(image);
            });
        }

        private void SetSliderThumbSize()
        {
            if (Thumb != null)
            {
                Thumb.Height = Constants.SliderThumbHeight;
                Thumb.Width = Constants.SliderThumbWidth;
                Thumb.Cursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Stopping leaves the last frame in ImageView as the still; the container goes back to
        /// default size and is rebuilt without zoom and camera controls, with Retake and Use shown.
        /// </summary>
        private void TakePicture(BasicButton button)
        {
            button.ShowActivity();

            StopVideoCapture(() =>
            {
                Container.Height = 554;
                Container.Width = 672;
                RefreshContainerElements();
                button.HideActivity();
                ShowPictureTakenButtons();
            });
        }

        /// <summary>
        /// Restarts the same device; StopVideoCapture already cleared VideoCaptureRunning, so the
        /// first new frame rebuilds the live layout.
        /// </summary>
        private void RetakePicture(BasicButton button)
        {
            ShowLoadingOverlay();
            StoppingCamera = false;
            Thread.Sleep(200);
            Camera.Start();
        }

        private void UsePicture(BasicButton button)
        {
            Hide();
            // EnlargedImageHeight is a float, so this divides in floating point: a 480-pixel-high
            // frame gives 800 / 480 ≈ 1.667, turning 640x480 into about 1067x800.
            var ratio = Constants.EnlargedImageHeight / CurrentPicture.PixelHeight;
            var transformedSource = new TransformedBitmap(CurrentPicture, new ScaleTransform(ratio, ratio));
            SaveAndDisplayPicture(BitmapFrame.Create(transformedSource));
        }

        private void Cancel(BasicButton button)
        {
            // The button's spinner stays until the modal has finished hiding.
            button.ShowActivity();
            Hide(button.HideActivity);
        }

        private void InitializeCamera(int cameraIndex)
        {
            StoppingCamera = false;
            Camera = new VideoCaptureDevice(Cameras[cameraIndex].MonikerString);
            // Uses the last entry of the device's reported capabilities as the capture resolution.
            Camera.VideoResolution = Camera.VideoCapabilities.Last();
            Camera.NewFrame += ProcessNewVideoFrame;
            Camera.Start();
        }

        /// <summary>
        /// Cycles downward and wraps: with 3 devices the index goes 2, 1, 0, 2.
        /// </summary>
        private int FindNextCameraIndex()
        {
            if (CurrentCameraIndex == 0)
            {
                CurrentCameraIndex = Cameras.Count - 1;
            }
            else
            {
                CurrentCameraIndex--;
            }

            return CurrentCameraIndex;
        }

        private void ChangeCamera(BasicButton button)
        {
            button.ShowActivity();

            // The new device is opened only after the old one's stop continuation runs, so the two
            // never share the frame path.
            StopVideoCapture(() =>
            {
                button.HideActivity();
                ShowLoadingOverlay();
                InitializeCamera(FindNextCameraIndex());
            });
        }

        /// <summary>
        /// Base layout of image plus button bar; callers add the title, zoom and camera-switch
        /// overlays on top.
        /// </summary>
        private void RefreshContainerElements()
        {
            Container.Children.Clear();

            Container.Children.Add(ImageView);
            Container.Children.Add(BottomButtonsContainer);
        }

        private void ShowPictureTakenButtons()
        {
            BottomButtonsContainer.Children.Clear();

            BottomButtonsContainer.Children.Add(RetakePictureButton.Element);
            BottomButtonsContainer.Children.Add(UsePictureButton.Element);
        }

        private void ShowTakingPictureButtons()
        {
            BottomButtonsContainer.Children.Clear();

            // NaN width means Auto, so the buttons stretch to their columns again.
            TakePictureButton.Element.Width = double.NaN;
            CancelButton.Element.Width = double.NaN;
            BottomButtonsContainer.Children.Add(TakePictureButton.Element);
            BottomButtonsContainer.Children.Add(CancelButton.Element);
        }

        private void ShowBarcodeScanningButtons()
        {
            TopRowDefinition.Height = new GridLength(50, GridUnitType.Pixel);
            // The span of int.MaxValue lets the title cover every column, because Grid clamps the
            // span to the columns that exist.
            Container.AddChild(TopContainer, 0, 0, 1, int.MaxValue);
            BottomButtonsContainer.Children.Clear();
            CancelButton.Element.Width = double.NaN;
            Grid.SetColumn(CancelButton.Element, 0);
            // Cancel is the only scan-mode button, so it spans both columns of the bar.
            Grid.SetColumnSpan(CancelButton.Element, 2);
            BottomButtonsContainer.Children.Add(CancelButton.Element);
        }

        private void Show()
        {
            ShowLoadingOverlay();
            ModalContainer.Instance.ShowModal(Modal);
        }

        /// <summary>
        /// Shrinks the container to the 60 by 60 spinner size until the first frame resizes it.
        /// </summary>
        private void ShowLoadingOverlay()
        {
            Container.Children.Clear();
            Container.Width = Constants.LoadingOverlaySize;
            Container.Height = Constants.LoadingOverlaySize;
            ActivityOverlay.Show(Container, true);
        }

        private void RefreshImageCaptureModal(Bitmap image)
        {
            // Drops frames posted after a stop was requested.
            if (StoppingCamera)
            {
                return;
            }
            CurrentPicture = ObtainBitmapFrameFromBitmap(image);
            ImageView.Source = CurrentPicture;

            // A null frame switches to the error label at default size and leaves capture marked
            // as not running.
            if (image == null)
            {
                VideoCaptureRunning = false;
                Container.Children.Clear();
                Container.AddChild(ErrorLabel, 1, 1);
                Container.Height = 554;
                Container.Width = 672;
                return;
            }

            // First frame since a start: hide the spinner, size the container to fit the frame
            // inside the window, and build the mode's controls.
            if (!VideoCaptureRunning)
            {
                ActivityOverlay.Hide(false);
                Application.Current.MainWindow.SizeChanged += HandleWindowSizeChanged;
                var window = Window.GetWindow(Container);
                (Container.Width, Container.Height) = ImageViewerHelper.ResizeContainerToFitImageDimensions(CurrentPicture.PixelWidth, CurrentPicture.PixelHeight, window.RenderSize.Width, window.RenderSize.Height);
                RefreshContainerElements();

                if (Reader != null)
                {
                    ShowBarcodeScanningButtons();
                }
                else
                {
                    ShowTakingPictureButtons();
                }

                // The switch button appears only when there is another device to cycle to.
                if (Cameras.Count > 1)
                {
                    Container.Children.Add(ChangeCameraButton.Element);
                }

                Container.AddChild(ZoomContainer, 1, 0);
                VideoCaptureRunning = true;
            }

            else if (Reader != null)
            {
                // Throttle: with threshold 10, decoding runs on frame 10, the counter resets, and
                // the next decode waits for 10 more frames.
                if (ScanFrameCounter >= ScanFrameThreshold)
                {
                    ScanFrameCounter = 0;
                    var result = Reader.Decode(image);
                    if (result != null)
                    {
                        // Trace: "A" on an empty value gives count 1, then "A" again gives 2 and
                        // closes with "A"; a different "B" in between resets the count to 1 and
                        // "B" becomes the value compared against.
                        if (CurrentScannedValue.IsNullOrEmpty() || CurrentScannedValue.Equals(result.Text))
                        {
                            ScannedSameValueCounter++;
                            if (ScannedSameValueCounter >= ScannedSameValueThreshold)
                            {
                                // Hide stops capture first, so frames after this one are dropped
                                // and the callback runs once the modal is gone.
                                Hide(() =>
                                {
                                    ScanCodeCallback(result.Text);
                                });
                            }
                        }
                        else
                        {
                            ScannedSameValueCounter = 1;
                        }
                        CurrentScannedValue = result.Text;
                    }
                }
            }
        }

        /// <summary>
        /// SignalToStop returns without waiting for the device; the flag set first guards frames
        /// still on their way to the UI thread.
        /// </summary>
        private void StopVideoCapture(Action callback)
        {
            StoppingCamera = true;
            Camera.SignalToStop();

            // The continuation goes through the same UIThreadHandler.Post path that frames use.
            UIThreadHandler.Post(() =>
            {
                VideoCaptureRunning = false;
                callback.Execute();
            });
        }

        private void Hide(Action callback)
        {
            // Only a running device needs stopping; otherwise the modal is closed at once.
            if (Camera != null && Camera.IsRunning)
            {
                StopVideoCapture(() =>
                {
                    HideAndClearModal(callback);
                });
                return;
            }

            HideAndClearModal(callback);
        }

        private void Hide()
        {
            Hide(null);
        }

        private void HideAndClearModal(Action callback)
        {
            // Removed on every close so resize events stop reaching a hidden dialog.
            Application.Current.MainWindow.SizeChanged -= HandleWindowSizeChanged;
            // If another modal is now current, this one is not hidden; only the callback runs.
            if (ModalContainer.Instance.CurrentModal != Modal)
            {
                callback.Execute();
                return;
            }
            ModalContainer.Instance.HideModal(() =>
            {
                Container.Children.Clear();
                ZoomSlider.Value = 0;
                callback.Execute();
            });
        }

        private BitmapFrame ObtainBitmapFrameFromBitmap(Bitmap bitmap) => BitmapFrame.Create(ApplyZoom(Convert(bitmap))); // Create BitmapFrame and apply zoom.

        private BitmapSource Convert(Bitmap bitmap)
        {
            // The pixels are read in the bitmap's own format but the result is declared Bgr24,
            // with width, height, stride and buffer size taken from the lock data.
            var bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);

            var bitmapSource = BitmapSource.Create(bitmapData.Width, bitmapData.Height, bitmap.HorizontalResolution, bitmap.VerticalResolution, PixelFormats.Bgr24, null, bitmapData.Scan0, bitmapData.Stride * bitmapData.Height, bitmapData.Stride);
            bitmap.UnlockBits(bitmapData);
            return bitmapSource;
        }

        private BitmapSource ApplyZoom(BitmapSource bitmapSource)
        {
            // No zoom -> return.
            if (ZoomSlider.Value == 0)
            {
                return bitmapSource;
            }

            // Trace at 0.045 on 640x480: startX 28 (28.8 truncated) and startY 21, giving a
            // 584x438 crop at the centre; at the maximum of 0.45 only 64x48 is left.
            var (startX, startY) = ((int)(ZoomSlider.Value * bitmapSource.PixelWidth), (int)(ZoomSlider.Value * bitmapSource.PixelHeight));

            // Truncation of the start offsets keeps the rectangle inside the source, since at most
            // 0.45 of each side is removed.
            var sourceRect = new Int32Rect(startX, startY, bitmapSource.PixelWidth - (2 * startX), bitmapSource.PixelHeight - (2 * startY));

            return new CroppedBitmap(bitmapSource, sourceRect);
        }

        private void IncreaseZoom(BasicButton button)
        {
            // The slider keeps its value within Minimum and Maximum, so repeated taps stop at the
            // range ends.
            ZoomSlider.Value += Constants.ZoomModificator;
        }

        private void DecreaseZoom(BasicButton button)
        {
            ZoomSlider.Value -= Constants.ZoomModificator;
        }

        /// <summary>
        /// Layout sizes and zoom limits; EnlargedImageHeight being a float is what makes the scale
        /// ratio in UsePicture fractional.
        /// </summary>
        private static class Constants
        {
            public const float IconSize = 16;
            public const float ChangeCameraIconSize = 32;
            public const float ChangeCameraIconMargin = 10;
            public const float ChangeCameraIconTopAndBottomOffset = 6;
            public const float ChangeCameraIconLeftAndRightOffset = 12;
            public const float ButtonBorder = 1;
            public const float LoadingOverlaySize = 60;
            public const float EnlargedImageHeight = 800;
            public const float ZoomMaxValue = 0.45f;
            public const float ZoomModificator = 0.045f;
            public const float ZoomContainerHeight = 360;
            public const float ZoomContainerMargin = 10;
            public const int ZoomIconSize = 26;
            public const int ZoomIconMargin = 5;
            public const int SliderThumbHeight = 35;
            public const int SliderThumbWidth = 25;
        }
    }
}
