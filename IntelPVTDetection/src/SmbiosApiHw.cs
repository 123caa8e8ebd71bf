/*
 * Implements ISmbios for a real machine by passing every call straight to the static BiosTables
 * class. Its results, its errors and the meaning of tableIndex and offset are therefore those of
 * BiosTables, and it keeps no state of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intel.PVT.Common;
using Intel.PVT.Detection.Platform.PlatformLib;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Stateless, so every instance behaves the same; SmbiosApiFactory creates one and caches it.
    /// </summary>
    public class SmbiosApiHw : ISmbios
    {
        /// <summary>
        /// Wrapper for call to Driver
        /// </summary>
        /// <returns>list of bytes-array (SMBIOS tables)</returns>
        public List<byte[]> GetBiosTables()
        {
            // Returns the tables exactly as BiosTables reports them, with no filtering or copying
            // here.
            return BiosTables.GetBiosTables();
        }


        /// <summary>
        /// Wrapper for call to Driver
        /// </summary>
        /// <param name="tableType">Table number of the requested SMBIOS table</param>
        /// <returns>list of bytes-array (SMBIOS tables)</returns>
        public List<byte[]> GetBiosTables(uint tableType)
        {
            return BiosTables.GetBiosTables(tableType);
        }


        /// <summary>
        /// Get the SMBIOS Major Version
        /// </summary>
        /// <returns>a byte value of the SMBIOS table's MajorVersion</returns>
        public byte GetSMBIOSMajorVersion()
        {
            return BiosTables.GetSMBIOSMajorVersion();
        }

        /// <summary>
        /// Get the SMBIOS Minor Version
        /// </summary>
        /// <returns>a byte value of the SMBIOS table's MinorVersion</returns>
        public byte GetSMBIOSMinorVersion()
        {
            return BiosTables.GetSMBIOSMinorVersion();
        }


        /// <summary>
        /// Get a single byte from an array of byte-arrays
        /// </summary>
        /// <param name="tableNumber">Table number of the requested SMBIOS table</param>
        /// <param name="tableIndex">Index of where in the SMBIOS table; each table goes on by sets for different OEMs of the same device</param>
        /// <param name="offset">Which byte within the array</param>
        /// <returns>value at the given array index</returns>
        public byte GetTableByte(uint tableNumber, int tableIndex, int offset)
        {
            return BiosTables.GetTableByte(tableNumber, tableIndex, offset);
        }

        /// <summary>
        /// SmbiosApiSim.GetTableSize, with the same signature, reduces several tables of one type
        /// to the smallest value at sizeOffset; here the result is whatever BiosTables returns.
        /// </summary>
        public byte GetTableSize(uint tableNumber, int sizeOffset)
        {
            return BiosTables.GetTableSize(tableNumber, sizeOffset);
        }

        /// <summary>
        /// Reads 16 bits at offset in the tableIndex-th table whose type is tableNumber; the
        /// simulated counterpart reads them with BitConverter in the machine's byte order.
        /// </summary>
        public ushort GetTableWord(uint tableNumber, int tableIndex, int offset)
        {
            return BiosTables.GetTableWord(tableNumber, tableIndex, offset);
        }

        /// <summary>
        /// Returns the value of a double word (32 bits) from the byte array in the requested table/instance
        /// </summary>
        /// <param name="tableNumber"></param>
        /// <param name="tableIndex"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public uint GetTableDWord(uint tableNumber, int tableIndex, int offset)
        {
            return BiosTables.GetTableDWord(tableNumber, tableIndex, offset);
        }
        /// <summary>
        /// Reads 64 bits at offset in the tableIndex-th table whose type is tableNumber, using the
        /// same type-then-instance addressing as the other getters.
        /// </summary>
        public ulong GetTableQWord(uint tableNumber, int tableIndex, int offset)
        {
            return BiosTables.GetTableQWord(tableNumber, tableIndex, offset);
        }

        /// <summary>
        /// Get a string from a given table
        /// </summary>
        /// <param name="tableType">Table number of the requested SMBIOS table</param>
        /// <param name="tableNumber">Index of where in the SMBIOS table; each table goes on by sets for different OEMs of the same device</param>
        /// <param name="stringStart">Index of where in the table the string starts</param>
        /// <param name="stringNumber">Which string we want</param>
        /// <returns></returns>
        public string GetTableString(uint tableType, int tableNumber, int stringStart, int stringNumber)
        {
            // The parameter names differ here: tableType is the SMBIOS type and tableNumber is the
            // instance index, while in the other getters tableNumber is the type and tableIndex
            // the instance.
            return BiosTables.GetTableString(tableType, tableNumber, stringStart, stringNumber);
        }
    }
}
