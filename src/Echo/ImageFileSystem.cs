using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Echo.Networking;
using Echo.Shared.Api;
using UnityEngine;

namespace Echo
{
    /// <summary>
    /// The organisation's images, by type, kept in the user's cache; the thumbnails of a type are
    /// in its "Thumbnails" folder. Images are read from the cache once and then kept loaded.
    /// </summary>
    public class ImageFileSystem : MediaFileSystem
    {
        private const string THUMBNAILS_FOLDER = "Thumbnails";

        /// <summary>
        /// The loaded textures, by their path in the cache.
        /// </summary>
        private readonly Dictionary<string, Texture2D> _loadedTextures = new();

        protected override string MediaFolder => "images";

        protected override string ListFunction => "GetImageList";

        public void DownloadImages(UserInOrganization user, ImageType type, Action<FileDownloadStatus> status)
        {
            if (type != ImageType.UserUploadedImage)
            {
                DownloadFiles(user, type.ToString(), status);
                return;
            }

            // Uploaded images are listed by their thumbnails, so those follow the originals.
            DownloadFiles(user, type.ToString(), original =>
            {
                if (original.isDone && original.result.success) DownloadFiles(user, ThumbnailsOf(type), status);
                else status(original);
            });
        }

        public IEnumerator DownloadThumbnailRoutine(UserInOrganization user, ImageType type)
        {
            return DownloadFilesRoutine(user, ThumbnailsOf(type), status => LogFailure(status.result));
        }

        public string[] GetCachedFileNames(ImageType type)
        {
            return GetCachedNames(type.ToString());
        }

        public string[] GetCachedThumbnailNames(ImageType type)
        {
            return GetCachedNames(ThumbnailsOf(type));
        }

        /// <returns>The original of an uploaded image's thumbnail (the file of the same name before its extension); null when there is none.</returns>
        public string GetFileNameFromThumbnailName(string thumbnailName)
        {
            return FindSameName(GetCachedFileNames(ImageType.UserUploadedImage), thumbnailName);
        }

        /// <summary>
        /// The cached image of that name (an original before a thumbnail of the same name).
        /// </summary>
        /// <returns>The fallback when the cache has no such image.</returns>
        public Texture2D GetTexture(string fileName, Texture2D fallback = null)
        {
            string folder = GetCachePath(CurrentUser, string.Empty, string.Empty);
            string path = string.IsNullOrEmpty(fileName) || !Directory.Exists(folder) ? null
                : Directory.EnumerateFiles(folder, fileName, SearchOption.AllDirectories).OrderBy(p => p.Length).FirstOrDefault();
            if (path == null)
            {
                return fallback;
            }

            if (!_loadedTextures.TryGetValue(path, out Texture2D texture))
            {
                texture = new Texture2D(2, 2) { name = fileName };
                texture.LoadImage(File.ReadAllBytes(path));
                _loadedTextures[path] = texture;
            }
            return texture;
        }

        /// <summary>
        /// Puts an image in the cache, as if it had been downloaded.
        /// </summary>
        public void AddImage(string fileName, ImageType type, byte[] data)
        {
            string path = GetCachePath(CurrentUser, type.ToString(), fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
            _loadedTextures.Remove(path);
        }

        /// <summary>
        /// Drops the loaded textures of the type, so they are read from the cache again.
        /// </summary>
        public void ClearRuntimeCache(ImageType type, ImageCacheClearOptions options)
        {
            var folders = new List<string>();
            if (options.HasFlag(ImageCacheClearOptions.Files)) folders.Add(GetCachePath(CurrentUser, type.ToString(), string.Empty));
            if (options.HasFlag(ImageCacheClearOptions.Thumbnails)) folders.Add(GetCachePath(CurrentUser, ThumbnailsOf(type), string.Empty));
            foreach (string path in _loadedTextures.Keys.Where(p => folders.Any(f => Path.GetDirectoryName(p) == Path.GetDirectoryName(f))).ToArray())
            {
                _loadedTextures.Remove(path);
            }
        }

        public IEnumerator UploadUserImageRoutine(UserInOrganization user, string fileName, byte[] data)
        {
            return SendFile(user, "UploadUserImage", fileName, data, null);
        }

        public IEnumerator UploadUserImageThumbnailRoutine(UserInOrganization user, string fileName, byte[] data)
        {
            return SendFile(user, "UploadUserImageThumbnail", fileName, data, null);
        }

        /// <summary>
        /// Deletes the uploaded image and its thumbnail on the server, then from the cache.
        /// </summary>
        public IEnumerator DeleteUserImageRoutine(UserInOrganization user, string fileName)
        {
            return SendFile(user, "DeleteUserImage", fileName, null, () =>
            {
                const ImageType type = ImageType.UserUploadedImage;
                File.Delete(GetCachePath(user, type.ToString(), fileName));
                string thumbnailName = FindSameName(GetCachedThumbnailNames(type), fileName);
                if (thumbnailName != null) File.Delete(GetCachePath(user, ThumbnailsOf(type), thumbnailName));
                ClearRuntimeCache(type, ImageCacheClearOptions.Files | ImageCacheClearOptions.Thumbnails);
            });
        }

        private static IEnumerator SendFile(UserInOrganization user, string function, string fileName, byte[] data, Action onSuccess)
        {
            var parameters = new DatabaseConnectionParameters(user).ToJObject();
            parameters["fileName"] = fileName;
            if (data != null) parameters["data"] = Convert.ToBase64String(data);
            return BackendRequest.Send(AzureFunctionsRequest.Post(user, parameters, function), result =>
            {
                if (result.success) onSuccess?.Invoke();
                LogFailure(result.success ? RequestResult.CreateSuccess() : RequestResult.CreateError(result.error));
            });
        }

        private static string ThumbnailsOf(ImageType type) => type + "/" + THUMBNAILS_FOLDER;

        private static string FindSameName(IEnumerable<string> fileNames, string fileName)
        {
            return fileNames.FirstOrDefault(name => Path.GetFileNameWithoutExtension(name) == Path.GetFileNameWithoutExtension(fileName));
        }

        private static void LogFailure(RequestResult result)
        {
            if (!result.success)
            {
                Debug.LogError($"[{nameof(ImageFileSystem)}] {result.error}");
            }
        }
    }
}
