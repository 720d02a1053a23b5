/*
 * Provides the shared media download steps that experience-specific subclasses register as
 * sub-operations; this class registers none itself. Each step gets a shared image or video file
 * system from EchoApp and starts a download for the operation's user and one media type. Its
 * callback turns unfinished statuses into a "done/total" progress text. A finished status ends the
 * step with OnSuccess or with OnFailed and a localized error. If the file system is missing, the
 * step fails at once with that same error.
 */
using Echo.Shared.Api;
using UnityEngine;

namespace Echo.Networking
{
    public abstract class MediaDownloadOperation : OperationBase
    {
        /// <summary>
        /// Localization key for the operation's display name, read through OperationName.
        /// </summary>
        private const string OPERATION_NAME_KEY = "echo_operation_media";

        /// <summary>
        /// Label keys that subclasses pass to AddSubOperation, one for each download method below.
        /// </summary>
        protected const string DOWNLOADING_USER_UPLOADED_IMAGES_KEY = "echo_operation_media_userimages";
        protected const string DOWNLOADING_INTERACTABLE_IMAGES_KEY = "echo_operation_media_interactableimages";
        protected const string DOWNLOADING_INTERACTABLE_GROUP_IMAGES_KEY = "echo_operation_media_interactablegroupimages";
        protected const string DOWNLOADING_MODEL_IMAGES_KEY = "echo_operation_media_modelimages";
        protected const string DOWNLOADING_USER_UPLOADED_VIDEOS_KEY = "echo_operation_media_uservideos";

        /// <summary>
        /// Error keys, one per download method, used both when the file system is missing and when
        /// a finished download reports no success.
        /// </summary>
        protected const string DOWNLOADING_USER_UPLOADED_IMAGES_ERROR_KEY = "echo_operation_media_userimages_error";
        protected const string DOWNLOADING_INTERACTABLE_IMAGES_ERROR_KEY = "echo_operation_media_interactableimages_error";
        protected const string DOWNLOADING_INTERACTABLE_GROUP_IMAGES_ERROR_KEY = "echo_operation_media_interactablegroupimages_error";
        protected const string DOWNLOADING_MODEL_IMAGES_ERROR_KEY = "echo_operation_media_modelimages_error";
        protected const string DOWNLOADING_USER_UPLOADED_VIDEOS_ERROR_KEY = "echo_operation_media_uservideos_error";

        /// <summary>
        /// Looked up through GetLocalizedString on every read rather than stored.
        /// </summary>
        public override string OperationName
        {
            get { return GetLocalizedString(OPERATION_NAME_KEY); }
        }

        protected MediaDownloadOperation(UserInOrganization user) : base(user) { }


        #region Subsequent Operations

        /// <summary>
        /// Downloads user-uploaded images for _user. While status.isDone is false, the callback
        /// only reports progress. Once done, it ends the step through OnSuccess or OnFailed,
        /// depending on status.result.success.
        /// </summary>
        protected void DownloadUserUploadedImages()
        {
            ImageFileSystem imageFileSystem = EchoApp.GetSharedSystem<ImageFileSystem>();
            // Without an ImageFileSystem no download starts, and the step fails right away with
            // the same error as a failed download.
            if (imageFileSystem != null)
            {
                imageFileSystem.DownloadImages(_user, ImageType.UserUploadedImage, status =>
                {
                    if (status.isDone)
                    {
                        if (status.result.success)
                            OnSuccess();
                        else
                            OnFailed(GetLocalizedString(DOWNLOADING_USER_UPLOADED_IMAGES_ERROR_KEY));
                    }
                    else
                    {
                        // Progress text is resultCount/totalCount; for example, "3/10" after three
                        // of ten images.
                        SignalSubOperationUpdate($"{status.resultCount}/{status.totalCount}");
                    }
                });
            }
            else
            {
                OnFailed(GetLocalizedString(DOWNLOADING_USER_UPLOADED_IMAGES_ERROR_KEY));
            }
        }
        /// <summary>
        /// Same pattern as DownloadUserUploadedImages, for ImageType.InteractableImage, with its
        /// own error key.
        /// </summary>
        protected void DownloadInteractableImages()
        {
            ImageFileSystem imageFileSystem = EchoApp.GetSharedSystem<ImageFileSystem>();
            if (imageFileSystem != null)
            {
                imageFileSystem.DownloadImages(_user, ImageType.InteractableImage, status =>
                {
                    if (status.isDone)
                    {
                        if (status.result.success)
                            OnSuccess();
                        else
                            OnFailed(GetLocalizedString(DOWNLOADING_INTERACTABLE_IMAGES_ERROR_KEY));
                    }
                    else
                    {
                        SignalSubOperationUpdate($"{status.resultCount}/{status.totalCount}");
                    }
                });
            }
            else
            {
                OnFailed(GetLocalizedString(DOWNLOADING_INTERACTABLE_IMAGES_ERROR_KEY));
            }
        }
        /// <summary>
        /// Same pattern for ImageType.InteractableGroupImage; failures use the interactable group
        /// error key.
        /// </summary>
        protected void DownloadInteractableGroupImages()
        {
            ImageFileSystem imageFileSystem = EchoApp.GetSharedSystem<ImageFileSystem>();
            if (imageFileSystem != null)
            {
                imageFileSystem.DownloadImages(_user, ImageType.InteractableGroupImage, status =>
                {
                    if (status.isDone)
                    {
                        if (status.result.success)
                            OnSuccess();
                        else
                            OnFailed(GetLocalizedString(DOWNLOADING_INTERACTABLE_GROUP_IMAGES_ERROR_KEY));
                    }
                    else
                    {
                        SignalSubOperationUpdate($"{status.resultCount}/{status.totalCount}");
                    }
                });
            }
            else
            {
                OnFailed(GetLocalizedString(DOWNLOADING_INTERACTABLE_GROUP_IMAGES_ERROR_KEY));
            }
        }
        /// <summary>
        /// Same pattern for ImageType.ModelImage, which is the only media step the MyEcho subclass
        /// registers.
        /// </summary>
        protected void DownloadModelImages()
        {
            ImageFileSystem imageFileSystem = EchoApp.GetSharedSystem<ImageFileSystem>();
            if (imageFileSystem != null)
            {
                imageFileSystem.DownloadImages(_user, ImageType.ModelImage, status =>
                {
                    if (status.isDone)
                    {
                        if (status.result.success)
                            OnSuccess();
                        else
                            OnFailed(GetLocalizedString(DOWNLOADING_MODEL_IMAGES_ERROR_KEY));
                    }
                    else
                    {
                        SignalSubOperationUpdate($"{status.resultCount}/{status.totalCount}");
                    }
                });
            }
            else
            {
                OnFailed(GetLocalizedString(DOWNLOADING_MODEL_IMAGES_ERROR_KEY));
            }
        }
        /// <summary>
        /// Video counterpart of the image steps: it uses VideoFileSystem and
        /// VideoType.UserUploadedVideo, with the same progress text and the same success or failure
        /// handling.
        /// </summary>
        protected void DownloadUserUploadedVideos()
        {
            VideoFileSystem videoFileSystem = EchoApp.GetSharedSystem<VideoFileSystem>();
            if (videoFileSystem != null)
            {
                videoFileSystem.DownloadVideos(_user, VideoType.UserUploadedVideo, status =>
                {
                    if (status.isDone)
                    {
                        if (status.result.success)
                            OnSuccess();
                        else
                            OnFailed(GetLocalizedString(DOWNLOADING_USER_UPLOADED_VIDEOS_ERROR_KEY));
                    }
                    else
                    {
                        SignalSubOperationUpdate($"{status.resultCount}/{status.totalCount}");
                    }
                });
            }
            else
            {
                // A missing VideoFileSystem fails the step before any download is started.
                OnFailed(GetLocalizedString(DOWNLOADING_USER_UPLOADED_VIDEOS_ERROR_KEY));
            }
        }

        #endregion
    }
}
