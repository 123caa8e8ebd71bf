/*
 * Builds, sends and checks firmware commands for the PTHI client. A command is a 12-byte header
 * (version 1.1, zero reserved field, command ID, payload length) followed by the payload. The
 * PerformCommand overloads pass it to MECommunication.ExecuteCommand, run VerifyResponse, which
 * throws on a bad reply, and map the reply onto a caller-chosen struct with Marshal.PtrToStructure
 * (the overload that hands back the reply's address maps it first). A null reply yields null, not an exception. Firmware update requests go through
 * AmtFirmwareUpdateCommand, which has its own format and checks.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Intel.PVT.Common.Exceptions;

namespace Intel.PVT.Detection.Platform.PlatformLib.ME
{
    public class AmtCommand : IMeCommand, IAmtCmdResponseApi
    {
        private const byte MAJOR_VERSION = 0x01;
        private const byte MINOR_VERSION = 0x01;
        private const int COMMAND_ID_INDEX = 4;
        private const int RESERVED_INDEX = 2;
        private const ushort RESERVED = 0;
        /// <summary>
        /// Equals the size of PTHI_MESSAGE_HEADER, so every field VerifyResponse reads lies inside
        /// the buffer.
        /// </summary>
        private const int MIN_RESPONSE_SIZE = 12;

        private readonly uint _commandId;
        private readonly string _name;
        private readonly byte[] _payload;
        private readonly uint _responseId;

        /// <summary>
        /// Leaves _payload null and the IDs zero, so GetCommand and VerifyResponse need one of the
        /// other constructors. The PerformCommand and GetCommandBuffer methods build their own
        /// instance and read nothing from this one.
        /// </summary>
        public AmtCommand()
        {
        }

        public AmtCommand(uint commandId, uint responseId, string name)
        {
            _commandId = commandId;
            _responseId = responseId;
            _name = name;
            // An empty array rather than null, so CreateMemoryBuffer can read payload.Length and
            // writes a length field of 0.
            _payload = new byte[0];
        }

        public AmtCommand(uint commandId, uint responseId, string name, byte[] payload)
        {
            _commandId = commandId;
            _responseId = responseId;
            _name = name;
            _payload = payload;
        }

        /// <summary>
        /// Reports the PTHI client through IMeCommand; AmtFirmwareUpdateCommand reports HECI_FWU
        /// instead.
        /// </summary>
        public Guid ClientGuid
        {
            get { return WinConstants.HECI_PTHI; }
        }

        public virtual byte[] GetCommand()
        {
            using (var stream = new MemoryStream())
            {
                return CreateMemoryBuffer(stream, _commandId, _payload);
            }
        }

        /// <summary>
        /// Checks run in order: null, length, command ID, reserved field. The length check comes
        /// first because reading past a short buffer would make BitConverter throw
        /// ArgumentException instead of DetectionException. The method returns true or throws,
        /// never false.
        /// </summary>
        public bool VerifyResponse(byte[] response)
        {
            if (response == null)
            {
                throw new DetectionException("Unable to check " + _name + ". Null response.");
            }
            if (response.Length < MIN_RESPONSE_SIZE)
            {
                throw new DetectionException(String.Format("Unable to check " + _name + ". Response length is too short = {0}. Minimum valid response length = {1}", response.Length, MIN_RESPONSE_SIZE));
            }
            // A reply that echoes the request ID instead of the response ID is rejected here.
            uint responseCommandId = BitConverter.ToUInt32(response, COMMAND_ID_INDEX);
            if (responseCommandId != _responseId)
            {
                throw new DetectionException(String.Format("Unable to check " + _name + ". Invalid response command ID = {0}", responseCommandId));
            }
            ushort reserved = BitConverter.ToUInt16(response, RESERVED_INDEX);
            if (reserved != RESERVED)
            {
                throw new DetectionException(String.Format("Unable to check " + _name + ". Invalid reserve field value {0}", reserved));
            }
            return true;
        }

        /// <summary>
        /// With command ID 0x0400001A and no payload, on a little-endian machine, the 12 bytes are
        /// 01 01 00 00 1A 00 00 04 00 00 00 00. A 3-byte payload sets the last header word to 3 and
        /// makes 15 bytes in all.
        /// </summary>
        protected byte[] CreateMemoryBuffer(MemoryStream stream, uint commandId, byte[] payload)
        {
            //Pthi Message Version
            stream.WriteByte(MAJOR_VERSION);
            stream.WriteByte(MINOR_VERSION);

            //Reserved
            stream.Write(BitConverter.GetBytes(RESERVED), 0, sizeof(ushort));

            //Command ID
            stream.Write(BitConverter.GetBytes(_commandId), 0, sizeof(uint));

            //Length
            stream.Write(BitConverter.GetBytes(payload.Length), 0, sizeof(uint));
            if (payload.Length != 0)
            {
                stream.Write(payload, 0, payload.Length);
            }
            // The stream is rewound and copied into an array of exactly its length, so the result
            // holds only what was written.
            var commandBuf = new byte[stream.Length];
            stream.Position = 0;
            stream.Read(commandBuf, 0, (int)stream.Length);
            return commandBuf;
        }

        /// <summary>
        /// Equality and the hash use only the command ID and ignore name, response ID and payload,
        /// so two commands with the same ID but different payloads compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as AmtCommand;
            return other != null && _commandId == other._commandId;
        }

        public override int GetHashCode()
        {
            return (int)_commandId;
        }

        public T? PerformCommand<T>(uint commandId, uint responseId, string commandName) where T : struct
        {
            return PerformCommand<T>(commandId, responseId, commandName, new byte[] { });
        }

        public T? PerformCommand<T>(uint commandId, uint responseId, string commandName, byte[] payload) where T : struct
        {
            var mc = new MECommunication(commandName);
            var cmd = new AmtCommand(commandId, responseId, commandName, payload);
            var response = mc.ExecuteCommand(cmd);
            if (response != null)
            {
                // The reply is checked before the struct is copied from it; if VerifyResponse
                // throws, the DetectionException reaches the caller.
                cmd.VerifyResponse(response);
                // A reply that ends in a variable-length field (CFG_GetFQDN with a short host name)
                // can be shorter than T; the missing tail reads as zeros.
                if (response.Length < Marshal.SizeOf(typeof(T)))
                {
                    Array.Resize(ref response, Marshal.SizeOf(typeof(T)));
                }
                return MapReply<T>(response);
            }
            return null;
        }

        /// <summary>
        /// Maps a reply onto T from its first byte, with the array pinned while it is read.
        /// </summary>
        internal static T MapReply<T>(byte[] reply) where T : struct
        {
            var handle = GCHandle.Alloc(reply, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// Maps a reply onto T from a copy in unmanaged memory, whose address the caller frees with
        /// Marshal.FreeHGlobal.
        /// </summary>
        internal static T MapReply<T>(byte[] reply, out IntPtr address) where T : struct
        {
            address = Marshal.AllocHGlobal(reply.Length);
            Marshal.Copy(reply, 0, address, reply.Length);
            return (T)Marshal.PtrToStructure(address, typeof(T));
        }

        public T? PerformCommand<T>(uint commandId, uint responseId, string commandName, out IntPtr addressOfData) where T : struct
        {
            addressOfData = IntPtr.Zero;
            var mc = new MECommunication(commandName);
            var cmd = new AmtCommand(commandId, responseId, commandName, new byte[] { });
            var response = mc.ExecuteCommand(cmd);
            if (response != null)
            {
                // Gives back the address of a copy of the checked reply in unmanaged memory, which
                // the caller frees, so it can read data beyond T, such as the entries after
                // PARTIAL_CFG_GET_CODE_VERSIONS_RESPONSE. It stays IntPtr.Zero when there is no reply.
                cmd.VerifyResponse(response);
                return MapReply<T>(response, out addressOfData);
            }
            return null;
        }

        public T? PerformCommand<T>(FWU_CMD_TYPE fwuType, string commandName) where T : struct
        {
            var mc = new MECommunication(commandName);
            var cmd = new AmtFirmwareUpdateCommand((uint)fwuType, commandName);
            var response = mc.ExecuteCommand(cmd);
            if (response != null)
            {
                cmd.VerifyResponse(response);
                return MapReply<T>(response);
            }
            return null;
        }

        public byte[] PerformCommand<T>(uint commandId, uint responseId, string commandName, string pd) where T : struct
        {
            var mc = new MECommunication(commandName);
            var cmd = new AmtCommand(commandId, responseId, commandName, new byte[] { });
            var response = mc.ExecuteCommand(cmd);
            // Returns the raw checked reply bytes, or null without any check when nothing came
            // back.
            if (response != null) cmd.VerifyResponse(response);
            return response;
        }

        public byte[] PerformCommand<T>(uint commandId, uint responseId, string commandName, byte[] payload, string pd) where T : struct
        {
            var mc = new MECommunication(commandName);
            var cmd = new AmtCommand(commandId, responseId, commandName, payload);
            var response = mc.ExecuteCommand(cmd);
            if (response != null) cmd.VerifyResponse(response);
            return response;
        }

        public byte[] PerformCommand<T>(FWU_CMD_TYPE fwuType, string commandName, string pd) where T : struct
        {
            var mc = new MECommunication(commandName);
            var cmd = new AmtFirmwareUpdateCommand((uint)fwuType, commandName);
            var response = mc.ExecuteCommand(cmd);
            if (response != null) cmd.VerifyResponse(response);
            return response;
        }

        /// <summary>
        /// Builds the bytes without sending them; responseId is stored but takes no part in the
        /// buffer.
        /// </summary>
        public byte[] GetCommandBuffer(uint commandId, uint responseId, string commandName)
        {
            var cmd = new AmtCommand(commandId, responseId, commandName);
            return cmd.GetCommand();
        }

        public byte[] GetCommandBuffer(uint commandId, uint responseId, string commandName, byte[] payload)
        {
            var amtCommand = new AmtCommand(commandId, responseId, commandName, payload);
            return amtCommand.GetCommand();
        }

        public byte[] GetCommandBuffer(FWU_CMD_TYPE fwuType, string commandName)
        {
            var amtCommand = new AmtFirmwareUpdateCommand((uint)fwuType, commandName);
            return amtCommand.GetCommand();
        }
    }
}
