/*
 * Encrypts result text with the framework's AES for submission to the portal. The key string is
 * turned into a 256-bit key as the SHA-256 hash of its UTF-8 bytes, so any text can be a key. The
 * text is encrypted as UTF-8 in CBC mode with PKCS7 padding under a fresh random IV. The output is
 * the 16-byte IV followed by the ciphertext; whoever holds the same key string decrypts it with
 * the same rule. EncryptBuffer reports failure (AES not available on the system, for instance) by
 * returning false with no output; the callers then fall back to DesCrypto.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.Cryptography
{
    public static class AESCrypto
    {
        private const string THIS_MODULE = "AESCrypto";

        /// <summary>
        /// Encrypts plainText with the given key into cipherBuffer (IV, then ciphertext). Returns
        /// false, with cipherBuffer null, when AES fails.
        /// </summary>
        public static bool EncryptBuffer(string plainText, out byte[] cipherBuffer, string key)
        {
            cipherBuffer = null;
            try
            {
                using (Aes aes = Aes.Create())
                using (SHA256 sha = SHA256.Create())
                {
                    aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                    aes.GenerateIV();
                    cipherBuffer = Encrypt(aes, plainText);
                    return true;
                }
            }
            catch (CryptographicException e)
            {
                Logger.Write("AES encryption failed: " + e.Message, THIS_MODULE, 1);
                return false;
            }
        }

        /// <summary>
        /// Encrypts the UTF-8 bytes of the text with the algorithm's key and IV, and returns the IV
        /// followed by the ciphertext. DesCrypto uses it too.
        /// </summary>
        internal static byte[] Encrypt(SymmetricAlgorithm algorithm, string plainText)
        {
            algorithm.Mode = CipherMode.CBC;
            algorithm.Padding = PaddingMode.PKCS7;
            using (var output = new MemoryStream())
            {
                output.Write(algorithm.IV, 0, algorithm.IV.Length);
                using (ICryptoTransform encryptor = algorithm.CreateEncryptor())
                using (var crypto = new CryptoStream(output, encryptor, CryptoStreamMode.Write))
                {
                    byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                    crypto.Write(plainBytes, 0, plainBytes.Length);
                    crypto.FlushFinalBlock();
                    return output.ToArray();
                }
            }
        }
    }
}
