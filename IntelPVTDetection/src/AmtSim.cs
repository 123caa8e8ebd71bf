/*
 * Answers management-engine commands from recorded AMTData entries, looked up only by command
 * name; IDs, payloads and firmware command types exist to match the interface and never change the
 * result. Response bytes are returned as is or laid over the requested struct with
 * Marshal.PtrToStructure. A recorded status containing "Exception:" becomes a thrown
 * DetectionException, and a name with no entry gives null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Platform.PlatformLib.ME;

namespace Intel.PVT.Detection
{
    public class AmtSim : IAmtCmdResponseApi
    {
        private readonly List<AMTData> _amtCmdRspList;

        public AmtSim(List<AMTData> cmdRspList)
        {
            _amtCmdRspList = cmdRspList;
        }

        public T? PerformCommand<T>(uint commandId, uint responseId, string commandName) where T : struct
        {
            return PerformCommand<T>(commandId, responseId, commandName, new byte[0]);
        }

        /// <summary>
        /// The struct is filled from the recorded response starting at its first byte; a missing
        /// entry yields null, not default(T).
        /// </summary>
        public T? PerformCommand<T>(uint commandId, uint responseId, string commandName, byte[] payload) where T : struct
        {
            byte[] buff = GetResponseFromTable(commandName);
            if (buff != null)
            {
                return AmtCommand.MapReply<T>(buff);
            }
            return null;
        }

        /// <summary>
        /// addressOfData stays IntPtr.Zero when no entry matches; otherwise it points at a copy of
        /// the recorded buffer in unmanaged memory, which the caller frees.
        /// </summary>
        public T? PerformCommand<T>(uint commandId, uint responseId, string commandName, out IntPtr addressOfData) where T : struct
        {
            addressOfData = IntPtr.Zero;
            byte[] buff = GetResponseFromTable(commandName);
            if (buff != null)
            {
                return AmtCommand.MapReply<T>(buff, out addressOfData);
            }
            return null;

        }

        public T? PerformCommand<T>(FWU_CMD_TYPE fwCmdType, string commandName) where T : struct
        {
            byte[] buff = GetResponseFromTable(commandName);
            if (buff != null)
            {
                return AmtCommand.MapReply<T>(buff);
            }
            return null;
        }

        /// <summary>
        /// These overloads skip marshalling and return the recorded response bytes, or null when no
        /// entry matches.
        /// </summary>
        public byte[] PerformCommand<T>(FWU_CMD_TYPE fwCmdType, string commandName, string pd) where T : struct
        {
            return GetResponseFromTable(commandName);
        }

        public byte[] PerformCommand<T>(uint commandId, uint responseId, string commandName, string pd) where T : struct
        {
            return GetResponseFromTable(commandName);
        }

        public byte[] PerformCommand<T>(uint commandId, uint responseId, string commandName, byte[] payload, string pd) where T : struct
        {
            return GetResponseFromTable(commandName);
        }

        public byte[] GetCommandBuffer(uint commandId, uint responseId, string cmdName)
        {
          return  GetCommandFromTable(cmdName);
        }

        public byte[] GetCommandBuffer(uint commandId, uint responseId, string cmdName, byte[] payload)
        {
            return GetCommandFromTable(cmdName);
        }

        public byte[] GetCommandBuffer(FWU_CMD_TYPE fwCmdType, string cmdName)
        {
            return GetCommandFromTable(cmdName);
        }

        /// <summary>
        /// Scans in list order and stops at the first entry whose CmdType equals the name exactly,
        /// so with duplicate names only the earliest counts. For an exception status the first 11
        /// characters are dropped and the rest becomes the message: "Exception: timeout" gives
        /// "timeout".
        /// </summary>
        private byte[] GetResponseFromTable(string cmdName)
        {
            foreach (AMTData data in _amtCmdRspList)
            {
                if (data.CmdType.Equals(cmdName))
                {
                    if (data.Status.Contains("Exception:"))
                    {
                        throw new DetectionException(data.Status.Remove(0,11));
                    }
                    else
                    {
                        return data.RspBuff.Bytes;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same first-match lookup, but Status is ignored, so an entry recorded as an exception
        /// still yields its command bytes.
        /// </summary>
        private byte[] GetCommandFromTable(string cmdName)
        {
            foreach (AMTData data in _amtCmdRspList)
            {
                if (data.CmdType.Equals(cmdName))
                {
                    return data.CmdBuff.Bytes;
                }
            }
            return null;
        }
    }
}
