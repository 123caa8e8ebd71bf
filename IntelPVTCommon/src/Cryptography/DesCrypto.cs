/*
 * Encrypts result text with the framework's DES, the fallback when AES is not available. The key
 * is the first 8 bytes of the SHA-256 hash of the key string's UTF-8 bytes. As with AESCrypto, the
 * text is encrypted as UTF-8 in CBC mode with PKCS7 padding under a fresh random IV, and the output
 * is the 8-byte IV followed by the ciphertext.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.Cryptography
{
    public static class DesCrypto
    {
        private const string THIS_MODULE = "DesCrypto";

        /// <summary>
        /// Encrypts plainText with the given key into cipherBuffer (IV, then ciphertext). Returns
        /// false, leaving cipherBuffer as it was, when DES fails.
        /// </summary>
        public static bool EncryptBuffer(string plainText, ref byte[] cipherBuffer, string key)
        {
            try
            {
                using (DES des = DES.Create())
                using (SHA256 sha = SHA256.Create())
                {
                    byte[] desKey = new byte[8];
                    Array.Copy(sha.ComputeHash(Encoding.UTF8.GetBytes(key)), desKey, desKey.Length);
                    des.Key = desKey;
                    des.GenerateIV();
                    cipherBuffer = AESCrypto.Encrypt(des, plainText);
                    return true;
                }
            }
            catch (CryptographicException e)
            {
                Logger.Write("DES encryption failed: " + e.Message, THIS_MODULE, 1);
                return false;
            }
        }
    }
}
