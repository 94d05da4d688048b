/*
 * Seven media kinds, where PhotoOrPhotoOnly is zero and the rest count upward.
 */
namespace Peak.Tools
{
    public enum MediaType
    {
        PhotoOrPhotoOnly = 0,
        PhotoVideo,
        PhotoVideoOnly,

        Video,
        VideoOnly,

        MultiPhoto,
        MultiPhotoOnly
    }
}
