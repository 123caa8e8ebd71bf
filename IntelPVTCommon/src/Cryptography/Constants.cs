/*
 * Keys of the results encryption. The conformance results key is not part of this source; it is
 * a placeholder like the other keys the code names, and must be replaced with the portal's key
 * before encrypted results can be read there.
 */
namespace Intel.Cryptography
{
    public static class Constants
    {
        /// <summary>
        /// Key of the AES encryption of the portal results.
        /// </summary>
        public const string ConformanceAESKey = "CONFORMANCE_AES_KEY_PLACEHOLDER";
    }
}
