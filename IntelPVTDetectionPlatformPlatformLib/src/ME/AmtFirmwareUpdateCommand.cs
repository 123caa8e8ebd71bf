/*
 * Describes a firmware update request for the HECI_FWU client. The request is just the 4-byte
 * command value with no PTHI header. A valid reply is exactly 12 bytes whose first 4 bytes hold
 * that value plus one, matching FWU_MESSAGE_RESPONSE. VerifyResponse logs and throws
 * DetectionException on any mismatch.
 */
using System;
using Intel.PVT.Common.Exceptions;

namespace Intel.PVT.Detection.Platform.PlatformLib.ME
{
    public class AmtFirmwareUpdateCommand : IMeCommand
    {
        private const int RESPONSE_SIZE = 12;
        private const int RESPONSE_MESSAGE_ID_INDEX = 0;

        private readonly uint _amtCmd;
        private readonly string _cmdName;

        public AmtFirmwareUpdateCommand(uint amtCmd, string cmdName)
        {
            _amtCmd = amtCmd;
            _cmdName = cmdName;
        }

        public Guid ClientGuid
        {
            get { return WinConstants.HECI_FWU; }
        }

        public byte[] GetCommand()
        {
            // Uses machine byte order, so on a little-endian machine the value 5 becomes 05 00 00
            // 00.
            return BitConverter.GetBytes(_amtCmd);
        }

        public bool VerifyResponse(byte[] response)
        {
            if (response == null)
            {
                throw new DetectionException("Unable to check " + _cmdName + ". Null response.");
            }
            if (RESPONSE_SIZE != response.Length)
            {
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(String.Format("Unable to check " + _cmdName + ". Invalid response length = {0}", response.Length));
                throw new DetectionException(String.Format("Unable to check " + _cmdName + ". Invalid response length = {0}", response.Length));
            }
            uint responseCommandId = BitConverter.ToUInt32(response, RESPONSE_MESSAGE_ID_INDEX);
            // For example, a command value of 5 expects a reply ID of 6 at offset 0.
            if ((_amtCmd + 1) != responseCommandId)
            {
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(String.Format("Unable to check " + _cmdName + ". Invalid response command ID = {0}", response[0]));
                throw new DetectionException(String.Format("Unable to check " + _cmdName + ". Invalid response command ID = {0}", response[0]));
            }
            return true;
        }

        /// <summary>
        /// As in AmtCommand, equality and the hash rest on the command value alone; the name is
        /// ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as AmtFirmwareUpdateCommand;
            return other != null && _amtCmd == other._amtCmd;
        }

        public override int GetHashCode()
        {
            return (int)_amtCmd;
        }
    }
}
