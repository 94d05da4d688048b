using System.Diagnostics;
using FFMpegCore;

namespace Peak.Tools.Tests;

/// <summary>
/// Makes sure the ffmpeg and ffprobe binaries are on the machine (Debian's package when missing).
/// </summary>
public sealed class FfmpegFixture
{
    public FfmpegFixture()
    {
        if (Run("which", "ffmpeg") != 0 || Run("which", "ffprobe") != 0)
        {
            Run("apt-get", "install -y -q ffmpeg");
            if (Run("which", "ffmpeg") != 0)
            {
                Run("apt-get", "update -q");
                Run("apt-get", "install -y -q ffmpeg");
            }
        }
    }

    public static int Run(string file, string arguments)
    {
        using var process = Process.Start(new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true, RedirectStandardError = true })!;
        process.StandardOutput.ReadToEndAsync();
        process.StandardError.ReadToEndAsync();
        process.WaitForExit();
        return process.ExitCode;
    }
}

public class MediaTests : IClassFixture<FfmpegFixture>
{
    [Fact]
    public async Task Long_videos_are_cut_to_30_seconds_at_24_fps()
    {
        var folder = Directory.CreateTempSubdirectory("peak-media-").FullName;
        try
        {
            var input = Path.Combine(folder, "input.mkv");
            var output = Path.Combine(folder, Media.GenerateVideoFileName());
            Assert.Equal(0, FfmpegFixture.Run("ffmpeg", $"-v error -f lavfi -i testsrc=duration=33:size=64x48:rate=10 -c:v libx264 -preset ultrafast \"{input}\""));

            Assert.True(await Media.CompressAndCropVideoFileAsync(input, output));

            var analysis = FFProbe.Analyse(output);
            Assert.InRange(analysis.Duration.TotalSeconds, 29.5, 30.5);
            Assert.Equal(24, analysis.PrimaryVideoStream!.AverageFrameRate, 0.5);
            Assert.True(Media.IsVideo(output));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Theory]
    [InlineData("clip.MP4?download=1", true, false)]
    [InlineData("webm", true, false)]
    [InlineData("photo.jpeg#frag", false, true)]
    [InlineData("scan.pdf", false, false)]
    public void Files_are_classified_by_extension(string name, bool isVideo, bool isImage)
    {
        Assert.Equal(isVideo, Media.IsVideo(name));
        Assert.Equal(isImage, Media.IsImage(name));
    }

    [Fact]
    public void Media_types_and_sizes_choose_editors_and_compression()
    {
        Assert.True(MediaType.PhotoVideo.IsVideoEditor() && MediaType.PhotoVideo.IsImageEditor());
        Assert.True(MediaType.VideoOnly.IsVideoEditor() && !MediaType.VideoOnly.IsImageEditor());
        Assert.True(MediaType.PhotoOrPhotoOnly.IsImageEditor() && !MediaType.MultiPhoto.IsVideoEditor());

        Assert.False(Media.ShouldCompressVideoFile(new byte[Media.Constants.DefaultCompressionSizeMb]));
        Assert.True(Media.ShouldCompressVideoFile(new byte[Media.Constants.DefaultCompressionSizeMb + 1]));
        Media.VideoBitRate = Media.Constants.DefaultVideoBitRate / 2;
        try
        {
            Assert.True(Media.ShouldCompressVideoFile(new byte[Media.Constants.DefaultCompressionSizeMb / 2 + 1]));
        }
        finally
        {
            Media.VideoBitRate = null;
        }
    }
}
