using System;

namespace Echo
{
    /// <summary>
    /// The organisation's images, by type, kept in the user's cache.
    /// </summary>
    public class ImageFileSystem : MediaFileSystem
    {
        protected override string MediaFolder => "images";

        protected override string ListFunction => "GetImageList";

        public void DownloadImages(UserInOrganization user, ImageType type, Action<FileDownloadStatus> status)
        {
            DownloadFiles(user, type.ToString(), status);
        }
    }
}
