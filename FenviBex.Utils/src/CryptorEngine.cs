using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace FenviBex.Utils
{
    /// <summary>
    /// AES encryption of the values kept in settings files. The text is Base64 of the random IV
    /// followed by the cipher text.
    /// </summary>
    public class CryptorEngine
    {
        private const string SecurityKey = "FenviBex.Utils.CryptorEngine";

        public static string Encrypt(string toEncrypt, bool useHashing)
        {
            byte[] data = Encoding.UTF8.GetBytes(toEncrypt);
            using (Aes aes = CreateAes(useHashing))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
                byte[] result = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, aes.IV.Length);
                return Convert.ToBase64String(result);
            }
        }

        /// <summary>
        /// A missing value ("" or null) decrypts to "".
        /// </summary>
        public static string Decrypt(string cipherString, bool useHashing)
        {
            if (string.IsNullOrEmpty(cipherString))
            {
                return string.Empty;
            }
            byte[] data = Convert.FromBase64String(cipherString);
            using (Aes aes = CreateAes(useHashing))
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        /// <summary>
        /// With hashing the key is the SHA-256 of the security key, else its bytes padded to 32.
        /// </summary>
        private static Aes CreateAes(bool useHashing)
        {
            Aes aes = Aes.Create();
            if (useHashing)
            {
                using (SHA256 sha = SHA256.Create())
                {
                    aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(SecurityKey));
                }
            }
            else
            {
                aes.Key = Encoding.UTF8.GetBytes(SecurityKey.PadRight(32));
            }
            return aes;
        }
    }
}
