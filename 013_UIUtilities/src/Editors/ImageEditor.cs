/*
 * Provides an editor whose value holds one or more media attachment names, and lets the user
 * capture or pick photos and videos, view them, delete or replace them, and ask an AI to evaluate
 * the images. The MediaType setter decides which capture helpers exist and whether several files
 * are allowed. A tap leads through ShowViewerOrCaptureChoice either to a viewer or to a capture
 * modal, and each capture option ends in SaveAttachment, which writes bytes or a video id through
 * ImageManager and stores the resulting name in Value. Multiple attachments live in a single Value
 * string that Values splits and joins. Slow loads run off the UI thread and post back through
 * UIThreadHandler, behind a delayed activity overlay. ImageManager has to be assigned before
 * MediaType, because video types call it during setup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AForge.Video.DirectShow;
using static UIUtilities.BigButton;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using Obberio.Models;
using Peak.Tools;
using Peak.Tools.Attachments;
using UIUtilities.Alerts;
using UIUtilities.Containers;
using UIUtilities.ModalManagement;
using ActionExtensions = Peak.Tools.ActionExtensions;
using Constants = Peak.Tools.Media.Constants;
using Path = System.IO.Path;
using UIUtilities.Ai;
using UIUtilities.Properties;

namespace UIUtilities.Editors
{
    /// <summary>
    /// Edits a string value holding attachment names; the icon, the AI badge and the viewer
    /// contents are all rebuilt from that string.
    /// </summary>
    public class ImageEditor : EditorBase<string>
    {
        #region Public Properties

        /// <summary>
        /// Reads, writes and deletes attachments, and supplies the draft, local and remote
        /// locations and the LibVlc instance; it must be set before MediaType selects a video type.
        /// </summary>
        public IAttachmentManager ImageManager { get; set; }

        /// <summary>
        /// When true, the single-photo and multi-photo types skip the choice modal and open the
        /// camera directly.
        /// </summary>
        public bool PhotoOnly { get; set; }

        private TextAlignment _textAlignment;

        public override TextAlignment TextAlignment
        {
            get => _textAlignment;
            set
            {
                if (_textAlignment == value) return;

                // Only Right and Center are stored and applied to both icons; any other value
                // keeps the previous alignment, although the UI is still refreshed. Right also
                // pulls the AI icon 15 units rightwards with a negative margin.
                if (value == TextAlignment.Right || value == TextAlignment.Center)
                {
                    _textAlignment = value;
                    ImageIcon.HorizontalAlignment = _textAlignment.ToHorizontalAlignment();
                    AiDiscussionIcon.HorizontalAlignment = _textAlignment.ToHorizontalAlignment();
                    if (value == TextAlignment.Right)
                    {
                        AiDiscussionIcon.Margin = new Thickness(0, 0, -15, 0);
                    }
                }
                RefreshValueInUI();
            }
        }
        
        public override double FontSize { get; set; }

        public override FrameworkElement ContentView => Container;

        public CancellationTokenSource AiCancellationTokenSource { get; set; }

        public override Func<bool> CanUseAi 
        { 
            get => _canUseAi;
            // The same delegate is handed to the discussions viewer, so image validation there
            // follows the editor's permission.
            set => Viewer.AiDiscussionsViewer.CanUseImageValidation = _canUseAi = value; 
        }

        private Func<bool> _canUseAi;

        public MediaType MediaType
        {
            get => _mediaType;
            set
            {
                _mediaType = value;
                // Each media type creates only the helpers it needs: photo types get a PhotoTaker,
                // and video types get a VideoTaker with the draft folder and LibVlc from
                // ImageManager. Only the two multi types let the viewer hold several media, and an
                // unknown value throws.
                switch (_mediaType)
                {
                    case MediaType.MultiPhotoOnly:
                    case MediaType.MultiPhoto:
                        InitPhotoTaker();
                        Viewer.CanContainMultipleMedias = true;
                        break;
                    case MediaType.PhotoOrPhotoOnly:
                        InitPhotoTaker();
                        break;
                    case MediaType.PhotoVideo: 
                    case MediaType.PhotoVideoOnly:
                        InitPhotoTaker();
                        InitVideoTaker();
                        break;
                    case MediaType.Video:
                    case MediaType.VideoOnly:
                        InitVideoTaker();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
        private MediaType _mediaType;


        /// <summary>
        /// Reads VideoTaker, which only the video-capable media types create.
        /// </summary>
        public string DraftAttachmentFolderPath => VideoTaker.DraftAttachmentFolderPath;

        /// <summary>
        /// Only the presence of a value is reflected here, not the count or the kind of media.
        /// </summary>
        public override string ShownValue => Value != null ? Resources.Image : Resources.NoImage;

        
        /// <summary>
        /// True when the value's suffix-stripped name is recognised by Media as a video.
        /// </summary>
        private bool HasVideo=>Value != null && Media.IsVideo(AttachmentNameWithoutTarget);

        private string AttachmentNameWithoutTarget => GetAttachmentWithoutTarget(Value);

        /// <summary>
        /// Multiple attachments are kept joined in Value, so assigning a list here goes through the
        /// Value setter like any other change.
        /// </summary>
        public IEnumerable<string> Values
        {
            get => AttachmentValueHelper.SplitValues(Value);
            set => Value = AttachmentValueHelper.JoinValues(value);
        }

        /// <summary>
        /// True when no draft folder is known; video capture, picking and viewing are refused in
        /// that case.
        /// </summary>
        private bool IsInNestController => DraftAttachmentFolderPath.IsNullOrEmpty();

        private Grid Container { get; set; }

        private Border ImageIcon { get; set; }

        private Border AiDiscussionIcon { get; set; }

        private PhotoTaker PhotoTaker { get; set; }

        private VideoTaker VideoTaker { get; set; }

        private OpenFileDialog OpenFileDialog { get; set; }

        /// <summary>
        /// Name of the attachment that the next save should replace; null means the next save adds
        /// a new attachment.
        /// </summary>
        private string ValueToOverwrite { get; set; }

        #endregion

        private ImageViewer Viewer { get; set; }

        /// <summary>
        /// Set once the overlay has been asked to hide, so the delayed show in ShowActivityOverlay
        /// does nothing for loads that finished within the wait.
        /// </summary>
        private bool HideActivityIndicatorCalled { get; set; }

        private ActivityOverlay ActivityOverlay { get; set; }
        #region Constructor
        /// <summary>
        /// Wires the viewer's delete, change and retry requests to this editor before the visible
        /// parts are built.
        /// </summary>
        public ImageEditor()
        {
            Viewer = new ImageViewer();
            Viewer.DeleteRequested += Delete;
            Viewer.ChangeImageRequested += AddImage;
            Viewer.RetryRequested += Retry;
            // Each ask disposes the earlier token source, clears the shown discussions and reads
            // every attachment's bytes synchronously. Errors from ImageManager are gathered into
            // one text that is passed along with the bytes. The task is not awaited, so the
            // handler returns at once.
            Viewer.AiDiscussionsViewer.AskTapped += () =>
            {
                AiCancellationTokenSource?.SafeDispose();
                AiCancellationTokenSource = new CancellationTokenSource();
                Viewer.AiDiscussionsViewer.AiDiscussions = null;
                var images = new List<byte[]>();
                var errors = new StringBuilder();
                foreach (var value in Values)
                {
                    images.Add(ImageManager.Get(value, out var error));
                    if (error != null)
                    {
                        errors.AppendLine(error);
                    }
                }
                _ = AskAiPrompts(()=> (images, errors.ToString()), AiCancellationTokenSource.Token);
            };
            ActivityOverlay = ActivityOverlay.CreateClearAndBlackActivity();
            InitImageEditor();
        }
        /// <summary>
        /// Builds the grid with the 68-high tap target and the AI badge, both placed in cell 0, and
        /// then tells the base class that the editor is built.
        /// </summary>
        public void InitImageEditor()
        {
            OpenFileDialog = new OpenFileDialog
            {
                RestoreDirectory = true,
            };
            Container = new Grid
            {
                Margin = UIConstants.EditorThickness,
                Background = Brushes.Transparent
            };
            ImageIcon = new Border
            {
                Height = 68,
                Cursor = Cursors.Hand,
            };
            Container.AddChild(ImageIcon, 0);
            // The badge sits at the bottom, 36 units right of the icon's left edge, and stays
            // collapsed until RefreshValueInUI finds an AI discussion.
            AiDiscussionIcon = new Border
            {
                Height = Constants.IconSize,
                Width = Constants.IconSize,
                VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                Margin = new Thickness(36, 0, 0, 0),
                Cursor = Cursors.Hand,
            };
            Container.AddChild(AiDiscussionIcon, 0);
            
            EditorBaseBuilt();
        }

        /// <summary>
        /// Forwards to the base overload with false; Tapped is left empty, so it adds nothing to
        /// the base tap handling.
        /// </summary>
        public override void OnTapped(MouseButtonEventArgs e)
        {
            OnTapped(e, false);
        }

        protected override void Tapped(MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Opening the popover shows the viewer when there is a value, and the capture choice
        /// otherwise.
        /// </summary>
        public override void ShowPopover()
        {
            ShowViewerOrCaptureChoice();
        }

        #endregion

        private void InitPhotoTaker()
        {
            PhotoTaker = new PhotoTaker();
            Viewer.InitPhotoViewer();
        }

        /// <summary>
        /// Needs ImageManager already assigned; the draft folder it returns is what
        /// DraftAttachmentFolderPath and IsInNestController read later.
        /// </summary>
        private void InitVideoTaker()
        {
            VideoTaker = new VideoTaker();
            VideoTaker.DraftAttachmentFolderPath = ImageManager.GetDraftAttachmentFolderPath();
            Viewer.LibVlc = ImageManager.GetLibVlcInstance();
            Viewer.InitVideoViewer();
        }

        private void LaunchPhotoTaker()
        {
            // The callback is set before the camera starts. A captured frame is encoded to JPEG,
            // saved as the attachment, and then editing ends.
            PhotoTaker.SaveAndDisplayPicture = bitmapFrame =>
            {
                byte[] imageBytes = EncodeBitmapFrame(bitmapFrame);
                SaveAttachment(imageBytes);
                OnEditingEnded();
            };
            PhotoTaker.LaunchCamera();
        }

        private void LaunchVideoTaker()
        {
            // Without a draft folder there is nowhere to keep a recorded video, so the modal is
            // closed and a warning is shown instead.
            if (VideoTaker.DraftAttachmentFolderPath.IsNullOrEmpty())
            {
                ModalContainer.Instance.HideModal(() =>
                {
                    Alert.ShowOk(Resources.Warning, Resources.FeatureNotAvailableWhenImporting);
                });
                return;
            }
            // Videos are saved by the id the VideoTaker hands back; no bytes are passed.
            VideoTaker.SaveAndDisplayVideo = id =>
            {
                SaveAttachment(null, id);
                OnEditingEnded();
            };
            VideoTaker.LaunchCamera();
        }

        private void ChooseLocalPicture()
        {
            // Builds a filter such as "Image Files |*.jpg; *.png" if the extension list held jpg
            // and png.
            OpenFileDialog.Filter = "Image Files |*." + string.Join("; *.", Media.Constants.ImageExtensions);
            // Several files may be chosen only for MultiPhoto, and only when adding rather than
            // replacing one attachment.
            OpenFileDialog.Multiselect = MediaType == MediaType.MultiPhoto && ValueToOverwrite == null;
            if (OpenFileDialog.ShowDialog() == true)
            {
                // Saves are chained through the queue so that each one starts after the previous
                // one calls its continuation, and the final step runs only after all of them.
                var actionQueue = new ActionQueue();
               
                foreach (var fileName in OpenFileDialog.FileNames)
                {
                    byte[] imageBytes;
                    try
                    {
                        imageBytes = File.ReadAllBytes(fileName);
                    }
                    catch (IOException)
                    {
                        // A read failure stops the whole selection: the method returns before the
                        // queue is run, so files already prepared are not saved either.
                        Alert.ShowOk(Resources.RetryLoadingImage, Resources.FileTooLarge);
                        return;
                    }

                    using var ms = new MemoryStream(imageBytes);
                    BitmapFrame bitmapFrame;
                    var rotation = Rotation.Rotate0;
                    try {

						BitmapDecoder decoder = BitmapDecoder.Create(ms, BitmapCreateOptions.PreservePixelFormat,BitmapCacheOption.None);
						bitmapFrame = decoder.Frames[0];
						// The JPEG orientation tag is read so that the re-encoded image keeps its
						// upright orientation.
						rotation = JpegOrientationHelper.GetJpegOrientation(bitmapFrame.Metadata);
                    }
                    catch (System.NotSupportedException)
                    {
                        // A decoding failure means WPF cannot read the file as an image; as with
                        // read errors, nothing from the selection is saved.
                        Alert.ShowOk(Resources.RetryLoadingImage, Resources.NotImageFileType);
                        return;
                    }
                    // Oversized images are scaled to fit 1440 by 1080, using the side that
                    // overflows most. For 2880 by 1620, the width ratio of 2 beats the height
                    // ratio of 1.5, giving 1440 by 810. For 1000 by 2160, the height ratio of 2
                    // wins, giving 500 by 1080.
                    if (bitmapFrame.PixelWidth > Constants.MaxImageWidth || bitmapFrame.PixelHeight > Constants.MaxImageHeight)
                    {
                        var ratioWidth = bitmapFrame.PixelWidth / Constants.MaxImageWidth;
                        var ratioHeight = bitmapFrame.PixelHeight / Constants.MaxImageHeight;
                        double newWidth, newHeight;

                        if (ratioWidth > ratioHeight)
                        {
                            newWidth = Constants.MaxImageWidth;
                            newHeight = (newWidth / bitmapFrame.PixelWidth) * bitmapFrame.PixelHeight;
                        }
                        else
                        {
                            newHeight = Constants.MaxImageHeight;
                            newWidth = (newHeight / bitmapFrame.PixelHeight) * bitmapFrame.PixelWidth;
                        }
                        // Both scale factors come out equal because the second side is derived
                        // from the same ratio, so the aspect ratio is kept.
                        var scaleTransform = new ScaleTransform(newWidth / bitmapFrame.PixelWidth, newHeight / bitmapFrame.PixelHeight);
                        bitmapFrame = BitmapFrame.Create(new TransformedBitmap(bitmapFrame, scaleTransform));
                    }

                    // Every chosen image is re-encoded, including those already within the limits.
                    byte[] encodedImageBytes = EncodeBitmapFrame(bitmapFrame, rotation); 
                    // The file name is passed only for the duplicate warning text.
                    actionQueue.Enqueue(next => SaveAttachment(encodedImageBytes, null, Path.GetFileName(fileName), next));
                }
                actionQueue.Enqueue(() =>
                {
                    // Posted to the UI thread because the preceding saves may complete on another
                    // thread.
                    UIThreadHandler.Post(() =>
                    {
                        OnEditingEnded();
                        ShowPictureViewer(ReadOnly);
                    });
                });
                actionQueue.Run();
            }
            else
            {
                // Cancelling the dialog only closes the capture modal.
                ModalContainer.Instance.HideModal();
            }
        }

        /// <summary>
        /// The dialog is shown synchronously, so the returned task is already complete; null means
        /// the user cancelled.
        /// </summary>
        public async Task<string> PickLocalVideo()
        {
            OpenFileDialog.Filter = "All Videos Files |*." + string.Join("; *.", Media.Constants.VideoExtensions);
            if (OpenFileDialog.ShowDialog() == true)
            {
                return OpenFileDialog.FileName;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Encodes at the highest JPEG quality and lets the encoder apply the rotation taken from
        /// the source's orientation tag.
        /// </summary>
        private byte[] EncodeBitmapFrame(BitmapFrame bitmapFrame, Rotation imageRotation = Rotation.Rotate0)
        {
            var encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(bitmapFrame);
            encoder.Rotation = imageRotation;
            encoder.QualityLevel = 100;
            byte[] imageBytes;
            using (MemoryStream ms = new MemoryStream())
            {
                encoder.Save(ms);
                imageBytes = ms.ToArray();
            }
            return imageBytes;
        }

        /// <summary>
        /// The overlay appears only after the 0.5 wait, and only if HideActivityOverlay has not run
        /// in the meantime, so short loads never flash it. While shown, it replaces the icon and
        /// hides the AI badge.
        /// </summary>
        private void ShowActivityOverlay()
        {
            var actions = new ActionQueue();
            actions.Wait(0.5);
            actions.Enqueue(() =>
            {
                if (HideActivityIndicatorCalled) return;

                if (_textAlignment == TextAlignment.Right)
                {
                    ActivityOverlay.HorizontalAlignment = HorizontalAlignment.Right;
                }
                ActivityOverlay.Show(Container);
                ImageIcon.RemoveIconAndText();
                AiDiscussionIcon.Visibility = Visibility.Collapsed;
            });
            actions.Run();
        }

        #region EditorBase Methods Overrides
        protected override void OnForegroundColorChanged()
        {
            RefreshValueInUI();
        }

        /// <summary>
        /// Chooses the icon from the value: no value gives the placeholder text when read-only or a
        /// camera icon when editable, two or more values give a gallery icon, and one value gives a
        /// film or picture icon.
        /// </summary>
        public override void RefreshValueInUI(bool animated = true)
        {
            if (Value == null)
            {
                if (ReadOnly)
                {
                    ImageIcon.SetText(Placeholder, 20,UIConstants.PlaceholderColor, TextAlignment.ToHorizontalAlignment());
                }
                else
                {
                    ImageIcon.SetIcon(Fa.Solid.Camera, 36, ForegroundColor);
                }
            }
            else if (Values.Skip(1).Any())
            {
                ImageIcon.SetIcon(Fa.Regular.Images, 36, ForegroundColor);
            }
            else
            {
                ImageIcon.SetIcon(HasVideo ? Fa.Solid.Film : Fa.Regular.Image, 36, ForegroundColor);
            }
            
            
            // The badge is drawn only when there is a value and the linked model already holds an
            // AI discussion; otherwise it is emptied and collapsed.
            if (Value != null && ModelLinker.HasAiDiscussion)
            {
                AiDiscussionIcon.Visibility = Visibility.Visible;

                Grid grid = new Grid();
                var emptyThickness = new Thickness(0);
                double iconSize = 18;
                const double backcgroundIconSizeMultiplier = 0.47;

                var state = AiValidationVisual.StateOf(ModelLinker.HasAiError, ModelLinker.HasAiFlagged, ModelLinker.IsAiValid);
                var iconToShow = AiValidationVisual.IconFor(state);
                var iconColor = AiValidationVisual.ColorFor(state);

                var AiStatusIconBackground = new Border(); ;
                // A white dot of 18 × 0.47, about 8.5 units, sits behind the status glyph, and
                // z-indexes 1 and 2 keep it underneath.
                AiStatusIconBackground.SetIcon(Fa.Solid.Circle, iconSize * backcgroundIconSizeMultiplier, Colors.White, emptyThickness);
                
                var AiStatusIcon = new Border();
                AiStatusIcon.SetIcon(iconToShow, iconSize, iconColor, emptyThickness);

                Panel.SetZIndex(AiStatusIconBackground, 1);
                Panel.SetZIndex(AiStatusIcon, 2);

                grid.Children.Add(AiStatusIconBackground);
                grid.Children.Add(AiStatusIcon);
                
                AiDiscussionIcon.Child = grid;
            }
            else
            {
                AiDiscussionIcon.Child = null;
                AiDiscussionIcon.Visibility = Visibility.Collapsed;
            }
        }

        public override void OnResign(bool closeKeyboard)
        {
            // Leaving the editor closes any open viewer.
            Viewer?.Hide();
        }
        #endregion

        #region Local Methods

        /// <summary>
        /// An empty value opens the capture choice only when the editor is editable. A stored video
        /// is refused when the media type is not a video type or no draft folder exists, and a
        /// stored image is refused when the type is not an image type.
        /// </summary>
        public void ShowViewerOrCaptureChoice()
        {
            if (Value == null)
            {
                if (!ReadOnly)
                {
                    ShowCaptureChoiceModal();
                }
            }
            else
            {
                if (HasVideo)
                {
                    if (!MediaType.IsVideoEditor())
                    {
                        Alert.ShowOk(Resources.Warning, Resources.WrongMediaTypeVideo);
                        return;
                    }
                    if (IsInNestController)
                    {
                        Alert.ShowOk(Resources.Warning, Resources.FeatureNotAvailableWhenImporting);
                        return;
                    }
                    ShowVideoViewer(ReadOnly);
                }
                else
                {
                    if (MediaType.IsImageEditor() == false)
                    {
                        Alert.ShowOk(Resources.Warning, Resources.WrongMediaTypeImage);
                        return;
                    }
                    ShowPictureViewer(ReadOnly);
                }
            }
        }

         private void ShowCaptureChoiceModal()
        {
            // Camera devices are enumerated through DirectShow, so the capture options are offered
            // only when at least one video input exists.
            var cameraDevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
            var imageTaker = new BigButtonOption(Resources.TakePictureManually, Fa.Solid.Camera, LaunchPhotoTaker);
            var imageChooser = new BigButtonOption(Resources.ChooseLocalImage, Fa.Solid.Folder, ChooseLocalPicture);
            var videoTaker = new BigButtonOption(Resources.TakeVideoManually, Fa.Solid.Film, LaunchVideoTaker);
            var videoChooser = new BigButtonOption(Resources.ChooseLocalVideo, Fa.Solid.Folder, ChooseLocalVideo);

            switch (MediaType)
            {
                case MediaType.MultiPhotoOnly:
                case MediaType.PhotoOrPhotoOnly:
                case MediaType.MultiPhoto:
                // PhotoOnly or MultiPhotoOnly skip the choice and open the camera directly.
                if (PhotoOnly || MediaType == MediaType.MultiPhotoOnly) {LaunchPhotoTaker(); break;}
                    var imageController = new BigButtonsController(imageTaker, imageChooser);
                    // Without a camera the file dialog opens directly, instead of a modal with
                    // only one usable option.
                    if (cameraDevices.Count > 0)
                    {
                        ModalContainer.Instance.ShowModal(new Modal(imageController));
                    }
                    else ChooseLocalPicture();
                    break;
                case MediaType.PhotoVideo:
                    // Offers both photo and video options, and drops the two capture buttons when
                    // no camera exists.
                    var bothController = new BigButtonsController(cameraDevices.Count > 0 ? new[] { imageTaker, imageChooser, videoTaker, videoChooser } : new[] { imageChooser, videoChooser });
                    ModalContainer.Instance.ShowModal(new Modal(bothController));
                    break;
                case MediaType.PhotoVideoOnly:
                    // Only the capture options are offered, whatever the camera count.
                    var twoOptionsController = new BigButtonsController(imageTaker, videoTaker);
                    ModalContainer.Instance.ShowModal(new Modal(twoOptionsController));
                    break;
                case MediaType.Video:
                    var videoController = new BigButtonsController(videoTaker, videoChooser);
                    if (cameraDevices.Count > 0)
                    {
                        ModalContainer.Instance.ShowModal(new Modal(videoController));
                    }
                    else ChooseLocalVideo();
                    
                    break;
                case MediaType.VideoOnly:
                    // VideoOnly always goes straight to the recorder.
                    LaunchVideoTaker();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Marks the hide so that a pending delayed show is skipped, then restores the icon that
        /// the overlay removed.
        /// </summary>
        private void HideActivityOverlay()
        {
            HideActivityIndicatorCalled = true;
            ActivityOverlay.Hide();
            RefreshValueInUI();
        }

        /// <summary>
        /// A null attachment removes every attachment; otherwise only the named one is removed.
        /// Confirmation is asked after the viewer is hidden, and nothing changes on No.
        /// </summary>
        private void Delete(string? attachment=null)
        {
            Viewer.Hide(()=>
            {
                Alert.ShowBlockingYesNo(Resources.Warning,HasVideo? Resources.RemoveVideoConfirmation: Resources.RemoveImageConfirmation, () =>
                {
                    ValueToOverwrite = null;
                    DeleteAttachment(attachment);
                    OnEditingEnded();
                });
            });
        }

        /// <summary>
        /// Inside ImageEditor this nested class takes precedence over the imported Constants alias,
        /// so the size limits and the icon size come from here.
        /// </summary>
        private static class Constants
        {
            public const double MaxImageWidth = 1440;
            public const double MaxImageHeight = 1080;
            public const float IconSize = 36;
        }

        private void SaveAttachment(byte[] imageBytes=null, string? customId = null, string? fileName=null, Action? callback=null)
        {
            // Single-value types replace: any existing attachments are deleted before the new one
            // is written and stored as Value. For videos, imageBytes is null and customId names
            // the stored video. The callback is the queue continuation from ChooseLocalPicture or
            // ChooseLocalVideo.
            switch (MediaType)
            {
                case MediaType.PhotoOrPhotoOnly:
                case MediaType.PhotoVideo:
                case MediaType.PhotoVideoOnly:
                case MediaType.Video:
                case MediaType.VideoOnly:
                    if (Value != null) DeleteAttachment();
                    Value = ImageManager.Write(imageBytes, "jpeg", ModelLinker, null, customId);
                    callback.Execute();
                    break;
                case MediaType.MultiPhotoOnly:
                case MediaType.MultiPhoto:
                    var attachments = Values.ToList();
                    // The duplicate check compares the name GetMd5FileName derives from the bytes
                    // with each stored name stripped of its target suffix, so the same picture is
                    // not added twice.
                    var newAttachmentId = imageBytes.GetMd5FileName("jpeg");
                    if (attachments.Any(v => GetAttachmentWithoutTarget(v) == newAttachmentId))
                    {
                        // The warning's OK button runs the callback, so a queued batch moves on to
                        // the next file after a duplicate.
                        Alert.ShowBlockingModal(new AlertSettings(Resources.Warning, string.Format(Resources.ImageAlreadyAdded, fileName), Fa.Solid.Triangleexclamation)
                        {
                            ShowLeftButton = false,
                            RightButtonText = Resources.Ok,
                            HideModalAfterRightButtonClick = false,
                            RightButtonAction = callback
                        });
                        return;
                    }
                    // Adding is capped at ten attachments; at the cap, with nothing to replace,
                    // nothing is written but the callback still runs.
                    if(ValueToOverwrite == null && attachments.Count < 10)
                    {
                        var newMedia = ImageManager.Write(imageBytes, "jpeg", ModelLinker, null, customId);
                        attachments.Add(newMedia);
                        Values = attachments;
                        Viewer.CurrentMediaInfo = newMedia;
                    }else if(ValueToOverwrite != null)
                    {
                        // Replacing writes the new file first, deletes the old one, and then swaps
                        // its name inside the joined Value string, so the attachment keeps its
                        // position in the list.
                        var oldValue = (string)Value;
                        var updatedNewMediaName = ImageManager.Write(imageBytes, "jpeg", ModelLinker, null, customId);
                        DeleteAttachment(ValueToOverwrite);
                        Value = oldValue.Replace(ValueToOverwrite, updatedNewMediaName);
                        Viewer.CurrentMediaInfo = updatedNewMediaName;
                    }
                    callback.Execute();
                    break;
                default:
                    break;
            }
        }

        private void DeleteAttachment(string? attachment=null)
        {
            // Any change to the attachments invalidates AI results: the stored and shown
            // discussions are cleared and a running AI request is cancelled.
            ModelLinker.AiDiscussions = null;
            Viewer.AiDiscussionsViewer.AiDiscussions = null;
            AiCancellationTokenSource?.Cancel();
            if (attachment == null)
            {
                // With no name given, every attachment file is deleted and the value is cleared.
                var attachments = Values;
                foreach (var value in attachments)
                {
                    ImageManager.Delete(value);
                }
                Value = null;
            }
            else
            {
                // Only the named file is deleted, and the remaining names are joined back into
                // Value.
                var attachments = Values.ToList();
                ImageManager.Delete(attachment);
                Values = attachments.Where(v=>v!= attachment);
            }
        }

        /// <summary>
        /// Called by the viewer with the attachment to replace, or with null to add one; the viewer
        /// is hidden before the capture choice opens.
        /// </summary>
        private void AddImage(string? valueToOverwrite=null)
        {
            ValueToOverwrite = valueToOverwrite;
            Viewer.Hide(ShowCaptureChoiceModal);
        }

        /// <summary>
        /// Reloads the current media after a viewer error and refreshes the viewer in place. Each
        /// branch loads in the async step, waits 0.5, and then updates the viewer in the final
        /// step.
        /// </summary>
        private void Retry()
        {
            string errorMessage = string.Empty;
            var actionQueue = new ActionQueue();
            if (HasVideo)
            {
                string? videoFilePath = null;
                // The remote fetch returns a path and an error message, and both are captured for
                // the next step.
                actionQueue.EnqueueAsync(async () => 
                {
                    (videoFilePath, errorMessage) = await ImageManager.GetRemoteFormAttachmentPathAsync(AttachmentNameWithoutTarget).ConfigureAwait(false);
                });
                actionQueue.Wait(0.5);
                actionQueue.Enqueue(() =>
                   {
                       // An empty path gives a VideoData without a Uri, carrying only the error
                       // message.
                       var videoData = new VideoData(videoFilePath.IsNullOrEmpty() ? null : new Uri(videoFilePath)) { ErrorMessage = errorMessage };
                       Viewer.Refresh(videoData, ReadOnly, false);
                       HideActivityOverlay();
                   });
            }
            else if(MediaType != MediaType.MultiPhoto && MediaType != MediaType.MultiPhotoOnly)
            {
                // Outside the multi types only the single stored value is reloaded.
                ImageData image = null;
                actionQueue.EnqueueAsync(async () =>
                {
                    image = new ImageData(ImageManager.Get(Value, out errorMessage).ToImage()) { ErrorMessage = errorMessage };
                });
                actionQueue.Wait(0.5);
                actionQueue.Enqueue(() =>
                    {
                        Viewer.Refresh(image, ReadOnly, false);
                    });
            }
            else
            {
                var mediaDatas = new MediaDatas();
                actionQueue.EnqueueAsync(async () =>
                {
                    // The shared errorMessage is overwritten for each value, but each ImageData
                    // copies it when built, so every entry keeps its own message.
                    foreach (var value in Values)
                    {
                        mediaDatas.MediaDatasByMediaInfo[value] = new ImageData(ImageManager.Get(value, out errorMessage).ToImage()) { ErrorMessage = errorMessage };
                    }
                });
                actionQueue.Wait(0.5);
                actionQueue.Enqueue(() =>
                    {
                        Viewer.Refresh(mediaDatas, ReadOnly, false);
                    });
            }
            actionQueue.Run();
        }

        private void ShowPictureViewer(bool readOnly)
        {
            // Resetting the flag before ShowActivityOverlay lets the delayed overlay appear again
            // for this load.
            HideActivityIndicatorCalled = false;
            ShowActivityOverlay();
            
            // The discussions panel is shown only for a single-photo editor that has prompts
            // configured.
            if (MediaType == MediaType.PhotoOrPhotoOnly && PromptAndDisplayQuestions?.Any()==true)
            {
                Viewer?.ShowDiscussionsViewer();
            }
            else
            {
                Viewer?.HideDiscussionsViewer();
            }
            if (MediaType == MediaType.PhotoOrPhotoOnly)
            {
                // Bytes are read and decoded off the UI thread; if the form is closing, only the
                // overlay is hidden and nothing is shown.
                Task.Run(() =>
                {
                    var image = new ImageData(ImageManager.Get(Value, out var errorMessage).ToImage()) { ErrorMessage = errorMessage };
                    if (ClosingFormCancellationToken.IsCancellationRequested)
                    {
                        UIThreadHandler.Post(HideActivityOverlay);
                        return;
                    }
                    UIThreadHandler.Post(() =>
                    {
                        Viewer?.ShowMedia(image, readOnly);
                        // Stored AI discussions are shown with the image when the linked model has
                        // any.
                        if (ModelLinker?.HasAiDiscussion == true)
                        {
                            Viewer?.ShowDiscussionsViewer(ModelLinker.AiDiscussions);
                        }
                        HideActivityOverlay();
                    });
                });
                return;
            }

            // Multi-image path: every value is loaded into one MediaDatas keyed by its name, and
            // an error message is attached only when one was returned.
            Task.Run(() =>
            {
                var mediaDatas = new MediaDatas();
                foreach (var value in Values)
                {
                    mediaDatas.MediaDatasByMediaInfo[value] = new ImageData(ImageManager.Get(value, out var errorMessage).ToImage());
                    if (!string.IsNullOrEmpty(errorMessage))
                        mediaDatas.MediaDatasByMediaInfo[value].ErrorMessage = errorMessage;
                }
                if (ClosingFormCancellationToken.IsCancellationRequested)
                {
                    UIThreadHandler.Post(HideActivityOverlay);
                    return;
                }
                UIThreadHandler.Post(() =>
                {
                    //Don't show AiDiscussions on multiple image viewer
                    Viewer?.ShowMedia(mediaDatas, readOnly);

                    HideActivityOverlay();
                });
            });
        }

        private async void ShowVideoViewer(bool readOnly)
        {
            HideActivityIndicatorCalled = false;
            ShowActivityOverlay();
            var errorMessage = string.Empty;
            var videoFilePath = string.Empty;
            // Looks for the file first in the draft folder under the full value, then in the local
            // form folder under the suffix-stripped name, and only then asks for a remote copy. If
            // either folder is unknown the path stays empty, which File.Exists reports as missing,
            // so the remote fetch is used.
            if (!ImageManager.GetDraftAttachmentFolderPath().IsNullOrEmpty() && !ImageManager.GetLocalFormAttachmentFolderPath().IsNullOrEmpty())
            {
                videoFilePath = Path.Combine(ImageManager.GetDraftAttachmentFolderPath(), Value);
                if (!File.Exists(videoFilePath))
                {
                    videoFilePath = Path.Combine(ImageManager.GetLocalFormAttachmentFolderPath(), AttachmentNameWithoutTarget);
                }
            }
            if (!File.Exists(videoFilePath))
            {
                (videoFilePath, errorMessage) = await ImageManager.GetRemoteFormAttachmentPathAsync(AttachmentNameWithoutTarget).ConfigureAwait(false);
            }
            // When the form is closing, the method stops before touching the viewer.
            if (ClosingFormCancellationToken.IsCancellationRequested)
            {
                return;
            }
            // After ConfigureAwait(false) the remaining code may run on a pool thread, which is
            // why the viewer update is posted to the UI thread.
            UIThreadHandler.Post(() =>
            {
                var videoData = new VideoData(videoFilePath.IsNullOrEmpty() ? null : new Uri(videoFilePath)) { ErrorMessage = errorMessage };
                Viewer.ShowMedia(videoData, readOnly);
                HideActivityOverlay();
            });
        }
        #endregion

        /// <summary>
        /// Strips the target suffix so that names can be compared with each other or looked up in
        /// folders.
        /// </summary>
        public static string GetAttachmentWithoutTarget(string attachment)
        {
            return AttachmentValueHelper.RemoveTargetSuffix(attachment);
        }

        protected override void OnPlaceholderChanged()
        {
            //we don't care
        }

        /// <summary>
        /// Runs the configured prompts against the images at most twice: the first response is
        /// retried once when any of its discussions has an error, and the second response is kept
        /// whatever it holds. Missing images, missing prompts or no AI permission end the call with
        /// nothing changed. A cancellation of either token after a response discards it. A null
        /// response is stored as it is.
        /// </summary>
        public async Task AskAiPrompts(Func<(IEnumerable<byte[]> imagesData, string errors)> getImagesData, CancellationToken aiCancellationToken)
        {
            var retryOnAllErrors = true;
            IReadOnlyCollection<AiDiscussion> response;
            do
            {
                if (getImagesData == null || PromptAndDisplayQuestions == null || CanUseAi.Execute() == false)
                {
                    return;
                }
                Viewer.AiDiscussionsViewer.HideResponse();
                Viewer.AiDiscussionsViewer.ShowActivity();
                response = await AiDelegatesExtensions.Execute(AskAi, getImagesData, PromptAndDisplayQuestions, ProcessAiPrompt, true, RowId);
                if (aiCancellationToken.IsCancellationRequested || ClosingFormCancellationToken.IsCancellationRequested)
                {
                    return;
                }
                if (!retryOnAllErrors || response == null)
                {
                    break;
                }
                if (!response.Any(discussion=>discussion.HasError))
                {
                    break;
                }
                retryOnAllErrors = false;
            }
            while (true);
            // The accepted response is stored on the linked model and on the viewer together, so
            // the badge and later viewer openings show the same discussions.
            Viewer.AiDiscussionsViewer.AiDiscussions = ModelLinker.AiDiscussions = response;
            Viewer.AiDiscussionsViewer.ShowResponse();
        }
        private async void ChooseLocalVideo(Action? callback=null)
        {
            // Without a draft folder a picked video cannot be stored, so the modal closes with a
            // warning.
            if (IsInNestController)
            {
                ModalContainer.Instance.HideModal(()=>
                {
                    Alert.ShowOk(Resources.Warning, Resources.FeatureNotAvailableWhenImporting);
                });
                return;
            }
            string fileName = await PickLocalVideo();
            if (!String.IsNullOrEmpty(fileName))
            {
                // A fresh file name is generated, so the copy in the draft folder never takes the
                // picked file's name.
                var linkedVideoId = Media.GenerateVideoFileName();
                var videoFilePath = Path.Combine(DraftAttachmentFolderPath, linkedVideoId);
                var actions = new ActionQueue();
                actions.EnqueueAsync(async next =>
                {
                    bool? compressionSuccess = null;
                    var didntNeedCompression = false;
                    try
                    {
                        // Videos that need it are compressed and cropped into the draft folder,
                        // and the others are copied unchanged. Only a true compression result or a
                        // finished copy continues the queue.
                        if (Media.ShouldCompressVideoFile(fileName) == true)
                        {
                            compressionSuccess = await Media.CompressAndCropVideoFileAsync(fileName, videoFilePath);
                        }
                        else
                        {
                            didntNeedCompression = true;
                            File.Copy(fileName, videoFilePath);
                        }
                        if (compressionSuccess == true || didntNeedCompression)
                        {
                            next.Execute();
                            return;
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                    // On failure or any exception the continuation is never called, so the save
                    // step below does not run and only an error alert is shown.
                    UIThreadHandler.Post(() =>
                                         {
                                             ModalContainer.Instance.HideModal(() =>
                                                                               {
                                                                                   Alert.ShowOk(Resources.RetryLoadingImage, Resources.FailedToReadFile);
                                                                               });
                                         });
                });
                // The attachment is saved under the generated id without bytes; then, on the UI
                // thread, editing ends, the video viewer opens read-only and the caller's callback
                // runs.
                actions.Enqueue(() => SaveAttachment(null, linkedVideoId, null, () => UIThreadHandler.Post(() =>
                                                                                                     {
                                                                                                         OnEditingEnded();
                                                                                                         ShowVideoViewer(true);
                                                                                                         callback.Execute();
                                                                                                     })));
                actions.Run();
            }
            else
            {
                // A cancelled picker only closes the modal.
                ModalContainer.Instance.HideModal();
            }
        }
    }
}
