// Stand-in for MediaToolkit's conversion options (see Engine.cs).
namespace MediaToolkit.Options
{
    public class ConversionOptions
    {
        /// <summary>
        /// Longest duration kept from the start of the input.
        /// </summary>
        public TimeSpan? MaxVideoDuration { get; set; }

        /// <summary>
        /// Frames per second of the output.
        /// </summary>
        public int? VideoFps { get; set; }

        /// <summary>
        /// Video bit rate of the output, in kbit/s.
        /// </summary>
        public int? VideoBitRate { get; set; }
    }
}
