using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace Echo
{
    /// <summary>
    /// Keeps downloaded text on disk, in a folder per organisation and user under the app's
    /// persistent data path.
    /// </summary>
    public class CacheSystem : EchoSystem
    {
        public static string CacheRoot => Path.Combine(Application.persistentDataPath, "Cache");

        public string GetCachePathForUser(UserInOrganization user, string fileName)
        {
            return Path.Combine(CacheRoot, ToFolderName(user.organization), ToFolderName(user.email), fileName);
        }

        public bool FileExists(UserInOrganization user, string fileName)
        {
            return File.Exists(GetCachePathForUser(user, fileName));
        }

        /// <returns>Null when the file could not be read.</returns>
        public string ReadTextFromCache(string path)
        {
            try
            {
                return File.ReadAllText(path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Debug.LogError($"[CacheSystem] Could not read {path}: {e.Message}");
                return null;
            }
        }

        /// <returns>Null when the file could not be read.</returns>
        public async Task<string> ReadTextFromCacheAsync(string path)
        {
            try
            {
                return await File.ReadAllTextAsync(path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Debug.LogError($"[CacheSystem] Could not read {path}: {e.Message}");
                return null;
            }
        }

        /// <param name="overwrite">Whether an existing file is replaced; if not, it is kept.</param>
        public void StoreTextToCache(UserInOrganization user, string text, string fileName, bool overwrite)
        {
            string path = GetCachePathForUser(user, fileName);
            if (!overwrite && File.Exists(path))
            {
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private static string ToFolderName(string name)
        {
            return string.Join("_", (name ?? "unknown").Split(Path.GetInvalidFileNameChars()));
        }
    }
}
