// Stand-in for MediaToolkit's media file model (see Engine.cs).
namespace MediaToolkit.Model
{
    public class MediaFile
    {
        public string Filename { get; set; }

        public Metadata Metadata { get; internal set; }
    }

    public class Metadata
    {
        public TimeSpan Duration { get; internal set; }

        public Video VideoData { get; internal set; }

        public class Video
        {
            public string Format { get; internal set; }

            public string FrameSize { get; internal set; }

            public double Fps { get; internal set; }

            public int? BitRateKbs { get; internal set; }
        }
    }
}
