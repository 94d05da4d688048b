/*
 * Decides whether a video should be shrunk and classifies files as image or video. The size
 * threshold scales with the optional VideoBitRate, and the same bitrate is used when converting
 * with MediaToolkit, which limits output to 30 seconds at 24 fps. The type checks cut off
 * query-like suffixes, take the extension and match it against the extension lists.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MediaToolkit;
using MediaToolkit.Model;
using MediaToolkit.Options;

namespace Peak.Tools
{
    public static class Media
    {
        public static class Constants
        {
            public const int MaximumVideoLength = 30;
            public const int DefaultCompressionSizeMb = 10000000;
            public const int DefaultVideoBitRate = 2500;
            
            public static readonly string[] ImageExtensions = { "png", "gif", "jpeg", "jpg", "tif", "bmp"};
            public static readonly string[] ImageExtensionsWithDots = ImageExtensions.Select(ext => $".{ext}").ToArray();
            
            public static readonly string[] VideoExtensions = { "mp4", "mkv", "webm", "f4v" };
            public static readonly string[] VideoExtensionsWithDots = VideoExtensions.Select(ext => $".{ext}").ToArray();
        }

        /// <summary>
        /// When null, the defaults apply both to the size threshold and to the conversion bitrate.
        /// </summary>
        public static int? VideoBitRate { get; set; }

        /// <summary>
        /// Compared directly against byte counts. Example: with VideoBitRate 5000 the threshold is
        /// 10000000 * 5000 / 2500 = 20000000; the product is computed as a long because 50000000000
        /// would overflow int.
        /// </summary>
        private static int ApproximateCompressionSizeMb => VideoBitRate == null ? Constants.DefaultCompressionSizeMb :
            (int)((long)Constants.DefaultCompressionSizeMb * VideoBitRate.Value / Constants.DefaultVideoBitRate);

        public static bool ShouldCompressVideoFile(byte[] bytes)
        {
            return bytes.Length > ApproximateCompressionSizeMb;
        }

        public static bool ShouldCompressVideoFile(string fileName)
        {
            return new FileInfo(fileName).Length > ApproximateCompressionSizeMb;
        }

        /// <summary>
        /// The conversion runs synchronously on the calling thread, and the returned task is
        /// already completed, so any exception is thrown from the call itself rather than through
        /// the task.
        /// </summary>
        public static Task<bool> CompressAndCropVideoFileAsync(string inputPath, string outputPath)
        {
            var taskCompletionSource = new TaskCompletionSource<bool>();
            var inputFile = new MediaFile { Filename = inputPath };
            var outputFile = new MediaFile { Filename = outputPath };
            
            using (var engine = new Engine())
            {
                engine.GetMetadata(inputFile);

                var options = new ConversionOptions();
                options.MaxVideoDuration = TimeSpan.FromSeconds(Constants.MaximumVideoLength);
                options.VideoFps = 24;
                options.VideoBitRate = VideoBitRate ?? Constants.DefaultVideoBitRate;
                engine.Convert(inputFile, outputFile, options);
                
                taskCompletionSource.SetResult(true);
            }
            
            return taskCompletionSource.Task;
        }

        public static string GenerateVideoFileName()
        {
            return (Guid.NewGuid()).Normalize() + ".mp4";
        }

        public static bool IsVideo(string fileNameOrExtension)
        {
            fileNameOrExtension = GetCleanFileName(fileNameOrExtension);
            // With no extension, the whole cleaned input is taken as the extension, so both
            // "clip.mp4?v=2" and "mp4" reach the list check.
            var extension = Path.HasExtension(fileNameOrExtension) ? Path.GetExtension(fileNameOrExtension) : fileNameOrExtension;
            return extension.IsExtension(Constants.VideoExtensions);
        }

        public static bool IsImage(string fileNameOrExtension)
        {
            fileNameOrExtension = GetCleanFileName(fileNameOrExtension);
            var extension = Path.HasExtension(fileNameOrExtension) ? Path.GetExtension(fileNameOrExtension) : fileNameOrExtension;
            return extension.IsExtension(Constants.ImageExtensions);
        }

        public static string GetCleanFileName(string fileNameOrExtension)
        {
            // Keeps only the text before the first '!', '?' or '#'; a string with none of them is
            // returned whole.
            return fileNameOrExtension.Split('!','?','#')[0];
        }

        public static bool IsVideoEditor(this MediaType mediaType)
        {
            // PhotoVideo and PhotoVideoOnly count as both video and image editors.
            return mediaType is MediaType.PhotoVideo or MediaType.PhotoVideoOnly or MediaType.Video or  MediaType.VideoOnly;
        }

        public static bool IsImageEditor(this MediaType mediaType)
        {
            return mediaType is MediaType.PhotoVideo or MediaType.PhotoVideoOnly or MediaType.PhotoOrPhotoOnly or 
                MediaType.MultiPhoto or MediaType.MultiPhotoOnly;
        }
    }
}
