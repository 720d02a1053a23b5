using System;

namespace Echo
{
    /// <summary>
    /// The organisation's videos, by type, kept in the user's cache.
    /// </summary>
    public class VideoFileSystem : MediaFileSystem
    {
        protected override string MediaFolder => "videos";

        protected override string ListFunction => "GetVideoList";

        public void DownloadVideos(UserInOrganization user, VideoType type, Action<FileDownloadStatus> status)
        {
            DownloadFiles(user, type.ToString(), status);
        }

        public string[] GetCachedFileNames(VideoType type)
        {
            return GetCachedNames(type.ToString());
        }
    }
}
