/*
 * Definitions of TPM Base Services (tbs.h) that the TDDL access layer is set with.
 */
namespace TpmLib.TddlAccess
{
    public static class TddlAccessTbsDefs
    {
        /// <summary>
        /// TPM version a TBS context is opened for (TPM_VERSION_12 and TPM_VERSION_20 of tbs.h)
        /// </summary>
        public enum TbsTpmVersion : uint
        {
            TPM12 = 1,
            TPM20 = 2,
        }
    }
}
