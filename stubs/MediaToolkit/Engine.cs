// Stand-in for the MediaToolkit library (not served by NuGet): the members Peak.Tools.Media calls,
// handed on to FFMpegCore and the system's ffmpeg/ffprobe binaries.
using FFMpegCore;
using MediaToolkit.Model;
using MediaToolkit.Options;

namespace MediaToolkit
{
    public class Engine : IDisposable
    {
        /// <summary>
        /// Reads the duration and the video stream of the file into <see cref="MediaFile.Metadata"/>.
        /// </summary>
        public void GetMetadata(MediaFile inputFile)
        {
            var analysis = FFProbe.Analyse(inputFile.Filename);
            var video = analysis.PrimaryVideoStream;
            inputFile.Metadata = new Metadata
            {
                Duration = analysis.Duration,
                VideoData = video == null ? null : new Metadata.Video
                {
                    Format = video.CodecName,
                    FrameSize = $"{video.Width}x{video.Height}",
                    Fps = video.AverageFrameRate,
                    BitRateKbs = video.BitRate > 0 ? (int?)(video.BitRate / 1000) : null
                }
            };
        }

        /// <summary>
        /// Writes the input file into the output file (format from its extension) with the options given.
        /// </summary>
        public void Convert(MediaFile inputFile, MediaFile outputFile, ConversionOptions options = null)
        {
            FFMpegArguments
                .FromFileInput(inputFile.Filename)
                .OutputToFile(outputFile.Filename, true, arguments =>
                {
                    if (options?.MaxVideoDuration != null)
                    {
                        arguments.WithDuration(options.MaxVideoDuration);
                    }
                    if (options?.VideoFps != null)
                    {
                        arguments.WithFrameRate(options.VideoFps.Value);
                    }
                    if (options?.VideoBitRate != null)
                    {
                        arguments.WithVideoBitrate(options.VideoBitRate.Value);
                    }
                })
                .ProcessSynchronously();
        }

        public void Dispose()
        {
        }
    }
}
