/*
 * Downloads media for the guide experience using the same four steps as the explore variant:
 * user-uploaded images, interactable images, model images, then user-uploaded videos. Progress and
 * failure reporting come from the shared MediaDownloadOperation methods.
 */
using Echo.Shared;

namespace Echo.Networking
{
    public class GuideMediaDownloadOperation : MediaDownloadOperation
    {
        public GuideMediaDownloadOperation(UserInOrganization user) : base(user) { }

        protected override void LoadSubOperations()
        {
            AddSubOperation(GetLocalizedString(DOWNLOADING_USER_UPLOADED_IMAGES_KEY), DownloadUserUploadedImages);
            AddSubOperation(GetLocalizedString(DOWNLOADING_INTERACTABLE_IMAGES_KEY), DownloadInteractableImages);
            AddSubOperation(GetLocalizedString(DOWNLOADING_MODEL_IMAGES_KEY), DownloadModelImages);
            AddSubOperation(GetLocalizedString(DOWNLOADING_USER_UPLOADED_VIDEOS_KEY), DownloadUserUploadedVideos);
        }
    }
}
