/*
 * Settings of the TPM 2.0 response checks. QuickCheck off (the default) makes
 * Tpm20Response.ValidateResponseBytes test a reply's tag as well as its size; on, only the size.
 */
namespace Intel.PVT.Detection.TpmModel
{
    public static class Tpm20Controller
    {
        /// <summary>
        /// True to check only the size of a TPM 2.0 reply
        /// </summary>
        public static bool QuickCheck { get; set; }
    }
}
