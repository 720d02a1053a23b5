/*
 * Runs the media browser panel of the create UI: it fades the panel in and out with LeanTween on
 * its CanvasGroup and rebuilds the list on every open. The list is built from the cached thumbnail
 * names of user-uploaded images and the cached names of user-uploaded videos, with empty
 * placeholder rows added up to fullListCount. An upload goes from WebGLFileUploader through
 * OnFileSelected, which checks the file and decodes it, then UploadRoutine, and then a thumbnail
 * download, after which the list is rebuilt. A deletion goes from a confirm popup to a routine
 * that deletes the file and then to removal of the row. Each of these steps reuses one Popup, and
 * the delete steps share _mediaBrowserEntryToDelete.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;
using System.Collections;
using TMPro;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using UnityEngine.Localization;


//For loading Images
using Echo.Shared;

namespace Echo.Create.UI
{
    /// <summary>
    /// Central manager for the media browser tab of the create UI
    /// </summary>
    /// 
    public class CreateMediaBrowserUIManager : MonoBehaviour
    {
        /// <summary>
        /// Each instance of this prefab must carry a MediaBrowserEntry component, because it is
        /// read with GetComponent right after Instantiate.
        /// </summary>
        [Header("Entry Prefabs")]
        [SerializeField] private GameObject _mediaBrowserEntry;
        /// <summary>
        /// Each instance of this prefab must carry an EmptyMediaBrowserEntry component, which pads
        /// short lists.
        /// </summary>
        [SerializeField] private GameObject _emptyMediaBrowserEntry;

        /// <summary>
        /// The content transform of this scroll list is the parent of every row, and
        /// ClearMediaBrowserList destroys all of its children, so anything else placed under it is
        /// lost on refresh.
        /// </summary>
        [Header("List Components")]
        [SerializeField] private ScrollRect _mediaBrowserScrollList;

        [Header("Preview Components")]
        [SerializeField] private TMP_Text _previewText;
        [SerializeField] private Image _previewImage;
        [SerializeField] private LocalizedString _previewMessage;

        [Header("Popup")]
        [SerializeField] private Popup _uploadPopup;

        //Message for file selection errors
        [SerializeField] private LocalizedString _popupErrorTitle;
        [SerializeField] private LocalizedString _popupNameErrorText;
        [SerializeField] private LocalizedString _popupSizeErrorText;

        [SerializeField] private LocalizedString _popupUploadTitle;
        [SerializeField] private LocalizedString _popupUploadText;

        [SerializeField] private LocalizedString _popupRefreshTitle;
        [SerializeField] private LocalizedString _popupRefreshText;

        [SerializeField] private LocalizedString _popupDeleteTitle;
        [SerializeField] private LocalizedString _popupDeleteText;
        [SerializeField] private LocalizedString _popupDeletingTitle;
        [SerializeField] private LocalizedString _popupDeletingText;
        [SerializeField] private LocalizedString _popupDeletedTitle;
        [SerializeField] private LocalizedString _popupDeletedText;

        [Header("Visibility Settings")]
        [SerializeField] private float fadeDuration = 0.25f;
        /// <summary>
        /// This is the minimum number of rows shown. With 2 real entries and the default of 6, four
        /// empty rows are added; with 6 or more entries, none are added.
        /// </summary>
        [SerializeField] private int fullListCount = 6;

        [Header("Development List")]
        [SerializeField] List<MediaBrowserEntryData> _mediaBrowserEntries;

        /// <summary>
        /// These are the instantiated rows in display order. Sorting reorders this list, and
        /// ClearMediaBrowserList empties it together with the empty-row list.
        /// </summary>
        List<MediaBrowserEntry> _mediaBrowserEntryObjectsList = new List<MediaBrowserEntry>();
        List<EmptyMediaBrowserEntry> _emptyMediaBrowserEntryObjectsList = new List<EmptyMediaBrowserEntry>();

        //Thumbnail
        private int MAX_THUMBNAIL_DIMENSION = 512;
        private int THUMBNAIL_JPG_QUALITY = 50;
        /// <summary>
        /// The size limit is compared in whole megabytes using integer division; see
        /// OnFileSelected.
        /// </summary>
        private int MAX_IMAGE_SIZE_MB = 10;

        /// <summary>
        /// This is the logical open state. It flips as soon as a fade starts, not when the fade
        /// ends.
        /// </summary>
        private bool isOpen;

        /// <summary>
        /// Raised when the browser is closed, so media fields can list the files again.
        /// </summary>
        public event Action Closed;
        /// <summary>
        /// It is fetched from this GameObject in Awake, and every fade depends on it.
        /// </summary>
        private CanvasGroup _canvasGroup;

        /// <summary>
        /// Holds the row awaiting deletion from DeleteMediaFile until OnMediaFileDeleted. The
        /// deletion routine sets it to null when it cannot resolve the file, which tells the
        /// completion step that no row should be removed.
        /// </summary>
        private MediaBrowserEntry _mediaBrowserEntryToDelete;

        static private Action<Texture2D> _fileSelectionCallback;

        #region General Methods
        private void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        public void Open()
        {
            OpenPopup();
        }

        private void OpenPopup()
        {
            // The canvas-group fades are registered on this GameObject, so cancelling here stops a
            // running fade-out from finishing and calling Disable after the panel has been
            // reopened.
            LeanTween.cancel(gameObject);

            if (!isOpen)
            {
                // Alpha is forced to 0 only when the panel was inactive. A panel that is still
                // active, for example during a fade-out, fades back in from its current alpha.
                if (!gameObject.activeInHierarchy)
                {
                    gameObject.SetActive(true);
                    _canvasGroup.alpha = 0f;
                }

                LeanTween.alphaCanvas(_canvasGroup, 1f, fadeDuration);
                isOpen = true;
            }
            // The refresh runs on every call, even when the panel was already open.
            RefreshMediaBrowserList();
        }

        public void Close()
        {
            if (isOpen)
            {
                // Deactivation waits for the fade to finish, but Closed is raised at once.
                LeanTween.alphaCanvas(_canvasGroup, 0f, fadeDuration).setOnComplete(Disable);
                isOpen = false;
                Closed?.Invoke();
            }
        }
        private void Disable()
        {
            gameObject.SetActive(false);
        }
        #endregion
        #region Media Browser Fill

        /// <summary>
        /// Sorts the media browser display by the title field in accending order
        /// </summary>
        public void SortMediaBrowserByTitle(bool selected)
        {
            // Toggle callbacks also arrive with false when the toggle is deselected, and only the
            // true case sorts.
            if (!selected)
                return;

            // string.CompareTo compares using the current culture. List.Sort is not stable, so
            // entries with equal titles may end up in any order.
            _mediaBrowserEntryObjectsList.Sort((a, b) =>
            {
                return a.MediaBrowserEntryData.title.CompareTo(b.MediaBrowserEntryData.title);
            });

            // Sorting changes only the list; this call applies the new order to the hierarchy.
            UpdateMediaBrowserList();
        }

        /// <summary>
        /// Sorts the media browser display by the type field in accending order
        /// </summary>
        public void SortMediaBrowserByType(bool selected)
        {

            if (!selected)
                return;

            _mediaBrowserEntryObjectsList.Sort((a, b) =>
            {
                // Rows are ordered by type name and then by title. Alphabetically "Image" comes
                // before "Unknown", which comes before "Video", so images come first.
                int typeComparison = a.MediaBrowserEntryData.type.CompareTo(b.MediaBrowserEntryData.type);
                return typeComparison == 0
                    ? a.MediaBrowserEntryData.title.CompareTo(b.MediaBrowserEntryData.title)
                    : typeComparison;
            });

            UpdateMediaBrowserList();
        }

        private void FillMediaBrowserList()
        {
            // Images are added before videos, so right after a refresh the rows are images and
            // then videos, in cache order.
            List<MediaBrowserEntryData> allMedia = new List<MediaBrowserEntryData>();

            FillImageMediaEntries(allMedia);
            FillVideoMediaEntries(allMedia);
            CreateMediaBrowserListEntries(allMedia);
        }

        private void RefreshMediaBrowserList()
        {
            // The preview is reset before the rows are destroyed because the selected row is among
            // them.
            DeselectMediaFile();
            ClearMediaBrowserList();
            FillMediaBrowserList();
        }

        private void FillImageMediaEntries(List<MediaBrowserEntryData> entries)
        {
            //Collect cached image thumbnail names
            foreach (string imageName in EchoCreate.images.GetCachedThumbnailNames(ImageType.UserUploadedImage))
            {
                //get the texture
                Texture2D tex = EchoCreate.images.GetTexture(imageName);

                MediaBrowserEntryData mediaBrowserEntryData = new MediaBrowserEntryData()
                {
                    title = imageName,
                    type = GetMediaTypeName(imageName),
                    texture = tex
                };
                entries.Add(mediaBrowserEntryData);
            }
        }

        /// <summary>
        /// The match is case-sensitive, so "a.PNG" returns "Unknown". A ".thumb" name counts as an
        /// image.
        /// </summary>
        private string GetMediaTypeName(string imageName)
        {
            string extension = Path.GetExtension(imageName);
            switch (extension)
            {
                case ".png":
                case ".jpg":
                case ".thumb":
                    return "Image";
                default:
                    return "Unknown";
            }
        }

        private void FillVideoMediaEntries(List<MediaBrowserEntryData> entries)
        {
            // Videos get a null texture, so selecting one shows its title in the preview instead
            // of an image.
            foreach (string video in EchoCreate.videos.GetCachedFileNames(VideoType.UserUploadedVideo))
            {
                MediaBrowserEntryData mediaBrowserEntryData = new MediaBrowserEntryData()
                {
                    title = video,
                    type = "Video",
                    texture = null
                };
                entries.Add(mediaBrowserEntryData);
            }
        }

        private void CreateMediaBrowserListEntries(List<MediaBrowserEntryData> entries)
        {
            foreach (MediaBrowserEntryData mediaBrowserEntry in entries)
            {
                GameObject newMediaBrowserEntry = Instantiate(_mediaBrowserEntry, _mediaBrowserScrollList.content);
                MediaBrowserEntry newMediaBrowserEntryComponent = newMediaBrowserEntry.GetComponent<MediaBrowserEntry>();

                // Every row joins the ToggleGroup on this GameObject, which keeps at most one row
                // selected.
                newMediaBrowserEntryComponent.toggle.group = GetComponent<ToggleGroup>();
                newMediaBrowserEntryComponent.SetEntryData(mediaBrowserEntry);

                _mediaBrowserEntryObjectsList.Add(newMediaBrowserEntryComponent);

            }
            // The empty rows are instantiated after the real ones, so they sit below them.
            CreateEmptyMediaBrowserListEntries(entries.Count);
        }


        private void CreateEmptyMediaBrowserListEntries(int mediaBrowserListEntryCount)
        {
            // When the entry count is at least fullListCount, the bound is zero or negative and
            // the loop does not run.
            for (int i = 0; i < fullListCount - mediaBrowserListEntryCount; i++)
            {
                // create an empty list entry for each
                GameObject emptyMediaBrowserEntry = Instantiate(_emptyMediaBrowserEntry, _mediaBrowserScrollList.content);
                EmptyMediaBrowserEntry emptyMediaBrowserEntryComponent = emptyMediaBrowserEntry.GetComponent<EmptyMediaBrowserEntry>();
                // Each empty row receives both the number of real entries and its own index among
                // the empty rows.
                emptyMediaBrowserEntryComponent.SetStyleFromListIndex(mediaBrowserListEntryCount, i);

                _emptyMediaBrowserEntryObjectsList.Add(emptyMediaBrowserEntryComponent);
            }
        }

        private void UpdateMediaBrowserList()
        {
            // The real rows take sibling indices 0 to n-1 in list order, which pushes the empty
            // rows after them.
            for (int i = 0; i < _mediaBrowserEntryObjectsList.Count; i++)
            {
                _mediaBrowserEntryObjectsList[i].transform.SetSiblingIndex(i);
            }
        }

        private void ClearMediaBrowserList()
        {
            _mediaBrowserEntryObjectsList.Clear();
            _emptyMediaBrowserEntryObjectsList.Clear();

            // Unity's Destroy takes effect only at the end of the frame, so childCount stays the
            // same during this loop and indexing by i reaches every child.
            for (int i = 0; i < _mediaBrowserScrollList.content.childCount; i++)
            {
                Destroy(_mediaBrowserScrollList.content.GetChild(i).gameObject);
            }
        }
        /// <summary>
        /// No empty row is added here, so the list can show fewer than fullListCount rows until the
        /// next refresh.
        /// </summary>
        private void DeleteMediaBrowserListEntry(MediaBrowserEntry entry)
        {
            _mediaBrowserEntryObjectsList.Remove(entry);
            Destroy(entry.gameObject);
        }
        #endregion
        #region Entry Selection
        public void AddMediaFile()
        {
            // OnFileSelected is passed as the callback and receives the chosen file's name and
            // bytes.
            WebGLFileUploader.SelectFile(OnFileSelected);
        }

        /// <summary>
        /// Changes the preview window to display the data of the entry selected by the user
        /// </summary>
        /// <param name="data">The data of the newly selected entry</param>
        public void SelectMediaFile(MediaBrowserEntryData data)
        {
            //only entries with a texture (images) get a visual preview, others show their title
            if (data.texture != null)
            {
                // A non-null texture converts to true here, so this call always activates the
                // image.
                _previewImage.gameObject.SetActive(data.texture);
                // A new sprite is built on every selection.
                _previewImage.sprite = TextureUtility.TextureToSprite(data.texture);
                _previewText.text = string.Empty;
            }
            else
            {
                _previewImage.gameObject.SetActive(false);
                _previewText.text = data.title;
            }

        }

        /// <summary>
        /// Returns the preview window to its default state
        /// </summary>
        public void DeselectMediaFile()
        {
            _previewImage.gameObject.SetActive(false);
            _previewImage.sprite = null;
            // The preview text goes back to the localized default message.
            LocalizationUtility.SetLocalizedString(_previewText, _previewMessage);
        }
        #endregion
        #region File Upload
        private void OnFileSelected(string fileName, byte[] data)
        {
            // A cancelled or empty selection returns without any popup.
            if (data == null || data.Length == 0)
            {
                return;
            }

            //Check the size of image files
            string extension = Path.GetExtension(fileName).ToLowerInvariant();
            // The extension was lowercased, so "A.PNG" is size-checked too. Files with other
            // extensions skip the size check.
            if (extension == ".jpg" || extension == ".jpeg" || extension == ".png")
            {
                // Integer division truncates, so a file of 10.9 MB gives 10 and passes, while a
                // file of 11 MB gives 11 and is rejected.
                if (data.Length / (1024 * 1024) > MAX_IMAGE_SIZE_MB)
                {
                    _uploadPopup.OpenWithLocalizedText(_popupErrorTitle, _popupSizeErrorText);
                    return;
                }
            }

            // Convert the loaded byte[] into Texture2D for preview
            Texture2D texture = new Texture2D(8, 8);
            texture.LoadImage(data); // Automatically resizes Texture2D based on data
            texture.name = fileName;

            // Passes the currently logged in user
            var user = EchoCreate.authentication.currentUser;

            //File upload
            // Prevent whitespaces
            if (fileName.Contains(" "))
            {
                // replacement does not work since the server does not know about the relacement and the
                // operations would no longer be interchangable
                _uploadPopup.OpenWithLocalizedText(_popupErrorTitle, _popupNameErrorText);
                // The texture is never handed to the upload routine on this path, so it is
                // released here.
                Destroy(texture);
                return;
            }

            Debug.Log($"Uploading file: {fileName}, size: {data.Length} bytes");
            // This only creates the routine; the popup is given it together with
            // OnImageUploadComplete as the continuation.
            IEnumerator routine = UploadRoutine(user, fileName, texture);
            _uploadPopup.OpenForRoutineLocalized(_popupUploadTitle, _popupUploadText, routine, OnImageUploadComplete);

        }


        //handle the whole upload thing here since we know the types of images
        private IEnumerator UploadRoutine(UserInOrganization user, string fileName, Texture2D texture)
        {
            // The decoded texture is encoded again, so the bytes that are cached and uploaded are
            // newly encoded PNG or JPG data rather than the original file bytes.
            string extension = Path.GetExtension(fileName).ToLowerInvariant();
            byte[] data;
            switch (extension)
            {
                case ".png":
                    data = texture.EncodeToPNG();
                    break;
                case ".jpg":
                case ".jpeg":
                    data = texture.EncodeToJPG();
                    break;
                default:
                    // Only .png, .jpg and .jpeg (in any case) are images; any other extension,
                    // such as a video's, throws once the popup runs the routine.
                    throw new Exception("Unsupported file type");
            }

            // Add image to cache
            EchoCreate.images.AddImage(fileName, ImageType.UserUploadedImage, data);

            yield return EchoCreate.images.UploadUserImageRoutine(user, fileName, data);

            //Prepare thumbnail
            //resize the image ( shrink)
            Texture2D thumbnail = texture;
            // thumbnail refers to the same Texture2D object as texture, not a copy, so the resize
            // also affects texture, which is destroyed after both uploads.
            TextureUtility.SetMaxDimension(thumbnail, MAX_THUMBNAIL_DIMENSION);

            data = thumbnail.EncodeToJPG(THUMBNAIL_JPG_QUALITY);
            // Thumbnails are always stored as JPG, so "photo.png" gets the thumbnail name
            // "photo.jpg".
            fileName = Path.GetFileNameWithoutExtension(fileName) + ".jpg";
            yield return EchoCreate.images.UploadUserImageThumbnailRoutine(user, fileName, data);
            Destroy(texture);

        }


        /// <summary>
        /// The same popup is reused to run the thumbnail refresh right after the upload finishes.
        /// </summary>
        private void OnImageUploadComplete(Popup popup)
        {
            //Clear cache so the new images show up in the media browser.
            EchoCreate.images.ClearRuntimeCache(ImageType.UserUploadedImage, ImageCacheClearOptions.Thumbnails);
            // Download new thumbnails for images
            var user = EchoCreate.authentication.currentUser;
            // Thumbnails are downloaded again after the runtime thumbnail cache is cleared, so
            // FillImageMediaEntries sees the new image.
            var routine = EchoCreate.images.DownloadThumbnailRoutine(user, ImageType.UserUploadedImage);
            popup.OpenForRoutineLocalized(_popupRefreshTitle, _popupRefreshText, routine, OnImageDownloadComplete);
        }

        private void OnImageDownloadComplete(Popup popup)
        {
            // Close refreshing popup after download is done
            popup.Close();
            // Refresh MediaBrowser list
            RefreshMediaBrowserList();
        }
        #endregion #endregion

        #region File Deletion
        public void DeleteMediaFile(MediaBrowserEntry mediaBrowserEntry)
        {
            // Stored so that the confirm and completion steps, which take no arguments, know which
            // row is being deleted.
            _mediaBrowserEntryToDelete = mediaBrowserEntry;

            Popup popup = _uploadPopup;
            if (popup != null)
            {
                //open the page
                popup.OpenWithLocalizedText(_popupDeleteTitle, _popupDeleteText, true);
                popup.onButtonConfirm += ConfirmDeleteMediaFile;

            }
            else // You got lucky. just wipe without popup
            {
                Debug.Log("Popup not found when trying to delete media file.");
                ConfirmDeleteMediaFile();
            }
        }

        private void ConfirmDeleteMediaFile()
        {
            // The routine reads _mediaBrowserEntryToDelete only once it runs, not when it is
            // created.
            IEnumerator routine = MediaFileDeletionRoutine();

            Popup popup = _uploadPopup;
            if (popup != null)
            {
                popup.OpenForRoutineLocalized(_popupDeletingTitle, _popupDeletingText, routine, OnMediaFileDeleted);
            }
        }

        #region Handling
        private IEnumerator MediaFileDeletionRoutine()
        {
            // Get the local methid var user
            UserInOrganization user = EchoCreate.authentication.currentUser;
            // Prepare the media name for deletion
            string thumbnailName = _mediaBrowserEntryToDelete.MediaBrowserEntryData.title;
            // The row title is a thumbnail name, which is mapped back to the stored file name. A
            // null result stops the routine before anything is deleted.
            string fileName = EchoCreate.images.GetFileNameFromThumbnailName(thumbnailName);

            if (fileName == null)
            {
                Debug.LogError($"Failed deleting file for thumbnail: {thumbnailName} - could not determine original file name.");
                // No entry is left to remove, so the completion callback reports no deletion.
                _mediaBrowserEntryToDelete = null;
                yield break;
            }

            Debug.Log($"Deleting file: {fileName}");
            // Delete file on the server and locally in the image services cache
            yield return EchoCreate.images.DeleteUserImageRoutine(user, fileName);
        }
        private void OnMediaFileDeleted(Popup popup)
        {
            // A null here means the routine could not resolve the file, so the popup just closes.
            if (_mediaBrowserEntryToDelete == null)
            {
                popup.Close();
                return;
            }
            //Delete the list entry in the GUI too
            DeleteMediaBrowserListEntry(_mediaBrowserEntryToDelete);
            _mediaBrowserEntryToDelete = null;
            // The same popup is reused to show the result message.
            popup.OpenWithLocalizedText(_popupDeletedTitle, _popupDeletedText, false);
        }
        #endregion
        #endregion
    }
}
