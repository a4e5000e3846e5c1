using System;
using System.Security.Cryptography;
using System.Text;

namespace Utils
{
    /// <summary>
    /// The game server protocol: requests are JSON encrypted with AES in CBC mode (PKCS7 padding)
    /// and sent as Base64 in the "data" form field; replies come back the same way. The key and
    /// IV are the UTF-8 bytes of GameVariables.SecretKey (16, 24 or 32 bytes) and SecretIv (16
    /// bytes).
    /// </summary>
    public static class Encryption
    {
        private static readonly Encoding Utf8 = new UTF8Encoding(false);

        public static string Encrypt(string json, string key, string iv)
        {
            using (var aes = CreateAes(key, iv))
            using (var encryptor = aes.CreateEncryptor())
            {
                var plain = Utf8.GetBytes(json ?? string.Empty);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        /// <summary>
        /// Reverse of Encrypt. Throws (FormatException, CryptographicException) when the text is
        /// not Base64 or was not encrypted with this key and IV.
        /// </summary>
        public static string Decrypt(string text, string key, string iv)
        {
            using (var aes = CreateAes(key, iv))
            using (var decryptor = aes.CreateDecryptor())
            {
                var cipher = Convert.FromBase64String(text);
                return Utf8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        /// <summary>
        /// MD5 of the UTF-8 text as 32 lowercase hex digits. Null or empty text gives an empty
        /// string, so ProfileManager falls back to the device id when there is no account.
        /// </summary>
        public static string Md5Sum(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Utf8.GetBytes(text));
                var sb = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        private static Aes CreateAes(string key, string iv)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = Utf8.GetBytes(key ?? string.Empty);
            aes.IV = Utf8.GetBytes(iv ?? string.Empty);
            return aes;
        }
    }
}
