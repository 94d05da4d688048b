/*
 * Records camera frames in memory and encodes them into an MP4 file. StartCapture begins a
 * recording with a new Id and an empty frame list, ProcessImageFrame adds copies of frames while
 * recording, and a one-second timer counts down and stops the recording automatically. StopAsync
 * pipes the frames through FFmpeg (libx264, yuv420p, fast start) into DraftAttachmentFolderPath,
 * and UseCapture passes the Id to SaveAndDisplayVideo.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Threading;
using FFMpegCore;
using FFMpegCore.Enums;
using FFMpegCore.Extensions.System.Drawing.Common;
using FFMpegCore.Pipes;
using Peak.Tools;
using UIUtilities.Properties;

namespace UIUtilities.Editors
{
    public class VideoTaker : VisualMediaTaker
    {
        public VideoTaker()
        {

            StartCaptureButton.Caption = Resources.TakeVideoManually;
            RetakeCaptureButton.Caption = Resources.RetakeVideo;
            UseCaptureButton.Caption = Resources.UseVideo;

            // Ticks are posted to the UI thread at Render priority because they change button
            // captions.
            RecordingTimer = new PeakTimer(1000, () =>
            {
                UIThreadHandler.Post(RecordingTimerTick, DispatcherPriority.Render);
            });
        }

        public Action<string> SaveAndDisplayVideo { get; set; }

        public string DraftAttachmentFolderPath { get; set; }

        private bool IsRecording { get; set; }

        private List<IVideoFrame> CurrentFrames { get; set; }

        private string Id { get; set; }

        private PeakTimer RecordingTimer { get; set; }

        private int SecondsLeft { get; set; }

        protected override void StartCapture(BasicButton button)
        {
            Id = Media.GenerateVideoFileName();

            CurrentFrames = new List<IVideoFrame>();

            IsRecording = true;

            ShowStopCaptureButton();

            // The countdown start. With the tick logic, the caption runs from 0:30 down to 0:00
            // before recording stops.
            SecondsLeft = 30;

            // The spinner stays until the first tick hides it.
            StopRecordingButton.ShowActivity();

            RecordingTimer.Start();
        }

        private void RecordingTimerTick()
        {
            if (IsRecording == false)
            {
                return;
            }

            StopRecordingButton.HideActivity();
            StopRecordingButton.Caption = Resources.StopRecording + $" (0:{SecondsLeft:00})";

            // The post-decrement compares the old value, so the tick that shows 0:00 sees 0 and
            // stops. The 31st tick ends the recording.
            if (SecondsLeft-- == 0)
            {
                RecordingTimer.Stop();
                StopRecordingButton.Caption = Resources.StopRecording;

                StopRecording();
            }
        }

        /// <summary>
        /// Ends a recording from either the button or the countdown. Clearing the flag stops frame
        /// collection, and FinishCapture receives the stop button with its spinner showing.
        /// </summary>
        public void StopRecording()
        {
            IsRecording = false;
            RecordingTimer.Stop();
            StopRecordingButton.Caption = Resources.StopRecording;
            StopRecordingButton.ShowActivity();
            FinishCapture(StopRecordingButton);
        }

        /// <summary>
        /// Hides the taker, then passes the recording Id to the callback.
        /// </summary>
        protected override void UseCapture(BasicButton button)
        {
            // Hide the taker
            Hide(false);

            SaveAndDisplayVideo(Id);
        }

        /// <summary>
        /// Stores a clone, so the list holds its own copy rather than the bitmap that was passed
        /// in.
        /// </summary>
        protected override void ProcessImageFrame(Bitmap image)
        {
            if (IsRecording == false)
            {
                return;
            }

            CurrentFrames.Add(new BitmapVideoFrameWrapper((Bitmap)image.Clone()));
        }

        /// <summary>
        /// Cancelling drops the frames, so nothing is written, and with no frames there is no
        /// output either. Otherwise FFmpeg writes an MP4 at DraftAttachmentFolderPath combined with
        /// Id, with overwrite turned off.
        /// </summary>
        protected override async Task StopAsync(bool cancellingCapture = false)
        {
            if (cancellingCapture)
            {
                IsRecording = false;
                CurrentFrames = null;
            }

            if (CurrentFrames == null || CurrentFrames.Count == 0)
            {
                return;
            }

            await FFMpegArguments
                               .FromPipeInput(new RawVideoPipeSource(CurrentFrames))
                               .OutputToFile(Path.Combine(DraftAttachmentFolderPath, Id), false, options => options
                                   .WithVideoCodec(VideoCodec.LibX264)
                                   .WithCustomArgument("-pix_fmt yuv420p")
                                   .WithFastStart()
                                   .ForceFormat("mp4"))
                               .ProcessAsynchronously();
        }
    }
}
