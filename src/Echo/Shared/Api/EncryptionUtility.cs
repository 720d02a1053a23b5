using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Echo.Shared.Api
{
    /// <summary>
    /// Encrypts what is sent to the backend and decrypts what it answers: AES-256 in CBC mode, the
    /// random IV in front of the cipher text, as base64. The key comes from the ECHO_ENCRYPTION_KEY
    /// setting.
    /// </summary>
    public static class EncryptionUtility
    {
        private const string KeySetting = "ECHO_ENCRYPTION_KEY";
        private const int IvLength = 16;

        public static string EncryptString(string text)
        {
            using Aes aes = CreateAes();
            byte[] iv = RandomNumberGenerator.GetBytes(IvLength);
            byte[] cipherText = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), iv);
            return Convert.ToBase64String(iv.Concat(cipherText).ToArray());
        }

        public static string DecryptString(string text)
        {
            byte[] bytes = Convert.FromBase64String(text);
            using Aes aes = CreateAes();
            return Encoding.UTF8.GetString(aes.DecryptCbc(bytes[IvLength..], bytes[..IvLength]));
        }

        private static Aes CreateAes()
        {
            string key = Environment.GetEnvironmentVariable(KeySetting);
            if (string.IsNullOrEmpty(key))
            {
                throw new InvalidOperationException($"The {KeySetting} setting is not set.");
            }

            Aes aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            return aes;
        }
    }
}
