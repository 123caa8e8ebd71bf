/*
 * Keys of the results encryption and of the signature check. Neither key is part of this source;
 * each is a placeholder like the other keys the code names. The conformance results key must be
 * replaced with the portal's key before encrypted results can be read there; the signing public
 * key (an RSAKeyValue XML string) must be replaced with the signer's before any signed policy or
 * simulation input verifies.
 */
namespace Intel.Cryptography
{
    public static class Constants
    {
        /// <summary>
        /// Key of the AES encryption of the portal results.
        /// </summary>
        public const string ConformanceAESKey = "CONFORMANCE_AES_KEY_PLACEHOLDER";

        /// <summary>
        /// Public key that signed policies and simulation inputs are checked against.
        /// </summary>
        public const string SigningPublicKey = "SIGNING_PUBLIC_KEY_PLACEHOLDER";
    }
}
