/*
 * Downloads media for the explore experience by registering four sub-operations in order:
 * user-uploaded images, interactable images, model images, then user-uploaded videos. Each step
 * comes from MediaDownloadOperation, which reports its own progress and failure.
 */
using Echo.Shared;

namespace Echo.Networking
{
    public class ExploreMediaDownloadOperation : MediaDownloadOperation
    {
        public ExploreMediaDownloadOperation(UserInOrganization user) : base(user) { }

        protected override void LoadSubOperations()
        {
            AddSubOperation(GetLocalizedString(DOWNLOADING_USER_UPLOADED_IMAGES_KEY), DownloadUserUploadedImages);
            AddSubOperation(GetLocalizedString(DOWNLOADING_INTERACTABLE_IMAGES_KEY), DownloadInteractableImages);
            AddSubOperation(GetLocalizedString(DOWNLOADING_MODEL_IMAGES_KEY), DownloadModelImages);
            AddSubOperation(GetLocalizedString(DOWNLOADING_USER_UPLOADED_VIDEOS_KEY), DownloadUserUploadedVideos);
        }
    }
}
