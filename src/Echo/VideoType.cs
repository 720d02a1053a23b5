/*
 * Video kinds; each name, as text, keys downloaded and cached videos.
 */
namespace Echo
{
    public enum VideoType
    {
        UserUploadedVideo,
    }
}
