/*
 * Registers five localized media download steps for the Create app, which the base class then runs
 * one at a time.
 */
using Echo.Platform.Systems;
using Echo.Shared.Api;
using UnityEngine;
using UnityEngine.Networking;

namespace Echo.Networking {
    public class CreateMediaDownloadOperation : MediaDownloadOperation {
        public CreateMediaDownloadOperation(UserInOrganization user) : base(user) {}
        /// <summary>
        /// This runs only after the string table has loaded, because the labels come from
        /// GetLocalizedString. Labels are dictionary keys, so two keys that resolve to the same
        /// text make AddSubOperation throw.
        /// </summary>
        protected override void LoadSubOperations() {
            AddSubOperation(GetLocalizedString(DOWNLOADING_USER_UPLOADED_IMAGES_KEY), DownloadUserUploadedImages);
            AddSubOperation(GetLocalizedString(DOWNLOADING_INTERACTABLE_IMAGES_KEY), DownloadInteractableImages);
            AddSubOperation(GetLocalizedString(DOWNLOADING_INTERACTABLE_GROUP_IMAGES_KEY), DownloadInteractableGroupImages);
            AddSubOperation(GetLocalizedString(DOWNLOADING_MODEL_IMAGES_KEY), DownloadModelImages);
            AddSubOperation(GetLocalizedString(DOWNLOADING_USER_UPLOADED_VIDEOS_KEY), DownloadUserUploadedVideos);
        }
    }
}
