/*
 * Asks the ME's NFC information client (HECI_NFC_INFO) for the NFC interface version. The request
 * is the client's 11-byte command header (command, status, request id, reserved dword, data size)
 * followed by one data byte, the sub-command: MAINTENANCE with IF_VERSION. The reply repeats the
 * header, then the sub-command and its own status byte, then the 13-byte interface version
 * (radio software and hardware versions, I2C address, firmware IVN, vendor id, radio type). A
 * reply answers the query when it is long enough to hold the version, echoes the command and
 * sub-command and carries zero in both status bytes. A null reply throws DetectionException, as in
 * AmtFirmwareUpdateCommand.
 */
using System;
using Intel.PVT.Common.Exceptions;

namespace Intel.PVT.Detection.Platform.PlatformLib.ME
{
    public class NfcInterfaceVersionCommand : IMeCommand
    {
        private const byte NFC_CMD_MAINTENANCE = 0x00;
        private const byte NFC_SUBCMD_IF_VERSION = 0x01;

        private const int COMMAND_INDEX = 0;
        private const int STATUS_INDEX = 1;
        private const int DATA_SIZE_INDEX = 8;
        private const int SUB_COMMAND_INDEX = 10;
        private const int REPLY_STATUS_INDEX = 11;

        /// <summary>
        /// Header and sub-command of the request.
        /// </summary>
        private const int COMMAND_SIZE = 11;

        /// <summary>
        /// Reply header (12 bytes) plus the interface version (13 bytes).
        /// </summary>
        private const int RESPONSE_SIZE = 25;

        public Guid ClientGuid
        {
            get { return WinConstants.HECI_NFC_INFO; }
        }

        public byte[] GetCommand()
        {
            byte[] command = new byte[COMMAND_SIZE];
            command[COMMAND_INDEX] = NFC_CMD_MAINTENANCE;
            // The data size field counts the sub-command byte only; status, request id and the
            // reserved dword stay zero.
            BitConverter.GetBytes((ushort)1).CopyTo(command, DATA_SIZE_INDEX);
            command[SUB_COMMAND_INDEX] = NFC_SUBCMD_IF_VERSION;
            return command;
        }

        public bool VerifyResponse(byte[] response)
        {
            if (response == null)
            {
                throw new DetectionException("Unable to check NFC interface version. Null response.");
            }
            if (response.Length < RESPONSE_SIZE)
            {
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(String.Format("Unable to check NFC interface version. Invalid response length = {0}", response.Length));
                return false;
            }
            return response[COMMAND_INDEX] == NFC_CMD_MAINTENANCE
                && response[SUB_COMMAND_INDEX] == NFC_SUBCMD_IF_VERSION
                && response[STATUS_INDEX] == 0
                && response[REPLY_STATUS_INDEX] == 0;
        }
    }
}
