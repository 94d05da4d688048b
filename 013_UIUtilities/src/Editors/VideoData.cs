/*
 * Media results that carry an error message: VideoData holds one video Uri, and MediaDatas groups
 * results in a dictionary keyed by string.
 */
using System;
using System.Collections.Generic;

namespace UIUtilities.Editors
{
    public class VideoData : IMediaData
    {
        public VideoData(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; }
        public string ErrorMessage { get; set; }
    }
    public class MediaDatas : IMediaData
    {
        public Dictionary<string, IMediaData> MediaDatasByMediaInfo { get; } = new Dictionary<string, IMediaData>();
        public string ErrorMessage { get; set; }
    }
}
