using System;
using System.Collections;
using System.IO;
using System.Linq;
using Echo.Networking;
using Echo.Shared.Api;
using Newtonsoft.Json;
using UnityEngine.Networking;

namespace Echo
{
    /// <summary>
    /// Base of the image and video systems: downloads the organisation's files of one kind from its
    /// storage into the user's cache.
    /// </summary>
    public abstract class MediaFileSystem : EchoSystem
    {
        /// <summary>
        /// The folder of the cache and of the storage the files of this system are in.
        /// </summary>
        protected abstract string MediaFolder { get; }

        /// <summary>
        /// The backend function that lists the files of a type.
        /// </summary>
        protected abstract string ListFunction { get; }

        public string GetCachePath(UserInOrganization user, string typeName, string fileName)
        {
            return EchoApp.GetSharedSystem<CacheSystem>().GetCachePathForUser(user, Path.Combine(MediaFolder, typeName, fileName));
        }

        protected void DownloadFiles(UserInOrganization user, string typeName, Action<FileDownloadStatus> status)
        {
            StartCoroutine(DownloadFilesRoutine(user, typeName, status));
        }

        protected static UserInOrganization CurrentUser => EchoApp.GetSharedSystem<AuthenticationSystem>().currentUser;

        /// <summary>
        /// The names of the files of a type in the signed-in user's cache, in name order.
        /// </summary>
        protected string[] GetCachedNames(string typeName)
        {
            string folder = GetCachePath(CurrentUser, typeName, string.Empty);
            return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name).ToArray() : Array.Empty<string>();
        }

        protected IEnumerator DownloadFilesRoutine(UserInOrganization user, string typeName, Action<FileDownloadStatus> status)
        {
            var parameters = new DatabaseConnectionParameters(user).ToJObject();
            parameters["type"] = typeName;
            DataRequestResult<string> list = null;
            yield return BackendRequest.Send(AzureFunctionsRequest.Post(user, parameters, ListFunction), result => list = result);
            if (!list.success)
            {
                status(new FileDownloadStatus { isDone = true, result = RequestResult.CreateError(list.error) });
                yield break;
            }

            string[] fileNames = JsonConvert.DeserializeObject<string[]>(list.data);
            for (int i = 0; i < fileNames.Length; i++)
            {
                status(new FileDownloadStatus { result = RequestResult.CreateSuccess(), resultCount = i, totalCount = fileNames.Length });
                string url = $"{user.blob_storage_url}/{user.storage}/{MediaFolder}/{typeName}/{fileNames[i]}{user.blob_storage_sas_token}";
                using UnityWebRequest request = UnityWebRequest.Get(url);
                yield return request.SendWebRequest();
                if (request.result != UnityWebRequest.Result.Success)
                {
                    status(new FileDownloadStatus { isDone = true, result = RequestResult.CreateError(request.error), resultCount = i, totalCount = fileNames.Length });
                    yield break;
                }

                string path = GetCachePath(user, typeName, fileNames[i]);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, request.downloadHandler.data);
            }

            status(new FileDownloadStatus { isDone = true, result = RequestResult.CreateSuccess(), resultCount = fileNames.Length, totalCount = fileNames.Length });
        }
    }
}
