/*
 * Thrown by the TPM library when a command cannot be sent or the TPM answers with an error. The
 * error code, and the command and response buffers when there were any, travel with it, so the
 * platform dump can record a failed command and the TPM checks can report the code.
 */
using System;

namespace TpmLib
{
    /// <summary>
    /// A TPM command failed
    /// </summary>
    public class TpmLibException : Exception
    {
        public TpmLibException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// A command the TPM (or the TPM driver layer) answered with an error
        /// </summary>
        /// <param name="message">message</param>
        /// <param name="errorCode">TPM or TDDL result code</param>
        /// <param name="cmdBuf">command sent</param>
        /// <param name="rspBuf">response received</param>
        public TpmLibException(string message, uint errorCode, byte[] cmdBuf, byte[] rspBuf)
            : base(message)
        {
            ErrorCode = errorCode;
            CmdBuf = cmdBuf;
            RspBuf = rspBuf;
        }

        /// <summary>
        /// result code; 0 when the exception carries none
        /// </summary>
        public uint ErrorCode { get; private set; }

        public byte[] CmdBuf { get; private set; }

        public byte[] RspBuf { get; private set; }
    }
}
