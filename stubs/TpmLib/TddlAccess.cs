// Stand-in for the TPM library's TDDL access layer (TpmLib.TddlAccess: ITddlAccess, CTddlAccess),
// which sends TPM commands to the TPM through Windows TPM Base Services (TBS). There is no TPM and
// no TBS here. Make still returns an access object, because the TPM object model holds one even
// in a simulated run (where commands go to DetectionEngine.TpmCmdRsp instead), but sending a
// command through it throws TpmLibException, which the TPM checks already report as a failure.
// ValidateResults is the layer's own check of a TPM response and works on any response.
namespace TpmLib.TddlAccess
{
    /// <summary>
    /// Sends one TPM command and receives its response
    /// </summary>
    public interface ITddlAccess
    {
        /// <summary>
        /// Returns 0 when the command was delivered; the TPM's own result is in the response.
        /// </summary>
        uint Submit(byte[] cmd, out byte[] rsp);
    }

    public static class CTddlAccess
    {
        private const string NO_TPM = "TPM Base Services are not available: no TPM device on this machine";

        /// <summary>
        /// Response header: tag (2 bytes), size (4), result code (4), big-endian
        /// </summary>
        private const int RSP_HEADER_SIZE = 10;
        private const int RSP_RESULT_OFFSET = 6;

        /// <summary>
        /// TPM version the next command is sent for
        /// </summary>
        public static TddlAccessTbsDefs.TbsTpmVersion TpmType { get; set; }

        public static bool IsTpm20 { get; set; }

        /// <summary>
        /// The access object; its commands fail, since there is no TPM
        /// </summary>
        public static ITddlAccess Make()
        {
            return new TbsAccess();
        }

        /// <summary>
        /// Sends the command and returns the response once the TPM accepted it.
        /// </summary>
        public static byte[] GetValidatedTpmData(ITddlAccess tddl, byte[] cmd)
        {
            byte[] rsp;
            var result = tddl.Submit(cmd, out rsp);
            if (result != 0)
            {
                throw new TpmLibException(string.Format("TPM command was not delivered, result 0x{0:X}", result), result, cmd, rsp);
            }

            ValidateResults(cmd, rsp);
            return rsp;
        }

        /// <summary>
        /// Throws TpmLibException carrying the TPM's result code when the response reports an
        /// error, or when it is too short to hold a result.
        /// </summary>
        public static void ValidateResults(byte[] cmd, byte[] rsp)
        {
            if (rsp == null || rsp.Length < RSP_HEADER_SIZE)
            {
                throw new TpmLibException("TPM response is shorter than its header", 0, cmd, rsp);
            }

            var result = (uint)((rsp[RSP_RESULT_OFFSET] << 24) | (rsp[RSP_RESULT_OFFSET + 1] << 16) |
                                (rsp[RSP_RESULT_OFFSET + 2] << 8) | rsp[RSP_RESULT_OFFSET + 3]);
            if (result != 0)
            {
                throw new TpmLibException(string.Format("TPM returned error 0x{0:X}", result), result, cmd, rsp);
            }
        }

        /// <summary>
        /// TBS access without a TPM
        /// </summary>
        private class TbsAccess : ITddlAccess
        {
            public uint Submit(byte[] cmd, out byte[] rsp)
            {
                throw new TpmLibException(NO_TPM);
            }
        }
    }
}
