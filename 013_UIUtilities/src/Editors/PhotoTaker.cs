/*
 * Takes a still picture with the camera, or scans a barcode, through the VisualMediaTaker base.
 * The three capture buttons get photo captions. Starting a capture shows activity on the button
 * and finishes the capture at once. Using it hides the taker and passes a copy scaled to 800
 * pixels high to SaveAndDisplayPicture. ScanCode stores the callback, creates a ZXing
 * BarcodeReader the first time it is needed and launches the camera.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AForge.Video.DirectShow;
using Properties = UIUtilities.Properties;
using System.Threading.Tasks;
using Environment = System.Environment;
using ZXing;

namespace UIUtilities.Editors
{
    public class PhotoTaker : VisualMediaTaker
    {
        #region Constructor & Destructor

        public PhotoTaker()
        {
            StartCaptureButton.Caption = Properties.Resources.TakePicture;
            RetakeCaptureButton.Caption = Properties.Resources.RetakePicture;
            UseCaptureButton.Caption = Properties.Resources.UsePicture;
        }
        /// <summary>
        /// Must be set before UseCapture runs, since it is called there without a null check.
        /// </summary>
        public Action<BitmapFrame> SaveAndDisplayPicture { get; set; }

        protected override void StartCapture(BasicButton button)
        {
            button.ShowActivity();
            FinishCapture(button);
        }


        protected override void UseCapture(BasicButton button)
        {
            Hide();

            // The scale keeps the aspect ratio and targets a height of 800 pixels: a
            // 1600-pixel-high picture gives 0.5, a 400-pixel one gives 2.
            float ratio = 800f / CurrentPicture.PixelHeight;

            TransformedBitmap resizedImage = new TransformedBitmap(CurrentPicture, new ScaleTransform(scaleX: ratio, scaleY: ratio));
            
            SaveAndDisplayPicture(BitmapFrame.Create(resizedImage));
        }

        public void ScanCode(Action<string> scanCodeCallback)
        {
            ScanCodeCallback = scanCodeCallback;
            // The reader is created only once and reused on later scans.
            if (Reader == null)
            {
                Reader = new BarcodeReader();
            }
            LaunchCamera();
        }

        protected override void ProcessImageFrame(System.Drawing.Bitmap image)
        {
        }

        protected override Task StopAsync(bool cancellingCapture = false)
        {
            return Task.CompletedTask;
        }

        #endregion
    }
}
