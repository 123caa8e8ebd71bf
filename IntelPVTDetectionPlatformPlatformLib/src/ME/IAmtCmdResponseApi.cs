/*
 * Declares overloads that send a firmware command and read back its response, either as a struct
 * of type T or as raw bytes, plus methods that only build the command buffer.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common.CommonTools;

namespace Intel.PVT.Detection.Platform.PlatformLib.ME
{
    public interface IAmtCmdResponseApi
    {
        /// <summary>
        /// The nullable T? return lets an implementation report a missing response as null instead
        /// of as a default-filled struct.
        /// </summary>
        T? PerformCommand<T>(UInt32 commandId, UInt32 responseId, string commandName) where T : struct;
    
        T? PerformCommand<T>(UInt32 commandId, UInt32 responseId, String commandName, byte[] payload)
                        where T : struct;

        /// <summary>
        /// addressOfData points at a copy of the whole reply in unmanaged memory, or is IntPtr.Zero
        /// when there is none; the caller frees it with Marshal.FreeHGlobal.
        /// </summary>
        T? PerformCommand<T>(UInt32 commandId, UInt32 responseId, String commandName, out IntPtr addressOfData)
                        where T : struct;

        T? PerformCommand<T>(FWU_CMD_TYPE fwCmdType, string commandName)
                        where T : struct;
        
        /// <summary>
        /// The overloads that take pd return raw bytes, even though T is still supplied.
        /// </summary>
        byte[] PerformCommand<T>(FWU_CMD_TYPE fwCmdType, string commandName, string pd) where T : struct;
        
        byte[] PerformCommand<T>(UInt32 commandId, UInt32 responseId, String commandName, byte[] payload, string pd) where T : struct;

        byte[] PerformCommand<T>(UInt32 commandId, UInt32 responseId, String commandName, string pd) where T : struct;

        byte[] GetCommandBuffer(UInt32 commandId, UInt32 responseId, String commandName);

        byte[] GetCommandBuffer(UInt32 commandId, UInt32 responseId, String commandName, byte[] payload);

        byte[] GetCommandBuffer(FWU_CMD_TYPE fwuType, string commandName);
    }
}
