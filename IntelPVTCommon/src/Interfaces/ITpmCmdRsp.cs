/*
 * Declares how a TPM command is sent and its response obtained. Implemented by TpmHw (the TPM
 * device) and TpmSim (the recorded command and response pairs).
 */
namespace Intel.PVT.Common
{
    /// <summary>
    /// Sends TPM commands and returns their responses
    /// </summary>
    public interface ITpmCmdRsp
    {
        /// <summary>
        /// Sends a TPM 1.2 command and returns the response bytes
        /// </summary>
        byte[] GetTpmCmdRspPair(byte[] tpmCmd);

        /// <summary>
        /// Sends a TPM 2.0 command and returns the response bytes
        /// </summary>
        byte[] GetTpm20CmdRspPair(byte[] numberOfBytes, byte[] tpmCmd);

        /// <summary>
        /// Sends a command and returns the TDDL result code, with the response in rsp
        /// </summary>
        uint submit(byte[] cmd, out byte[] rsp);
    }
}
