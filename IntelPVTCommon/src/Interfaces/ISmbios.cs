/*
 * Declares access to the SMBIOS structures: the raw structures of one type or of all types, the
 * SMBIOS version, and typed fields and strings read from a structure. Implemented by SmbiosApiHw
 * (the firmware tables) and SmbiosApiSim (the simulation input).
 */
using System.Collections.Generic;

namespace Intel.PVT.Common
{
    /// <summary>
    /// Reads SMBIOS tables
    /// </summary>
    public interface ISmbios
    {
        /// <summary>
        /// Every SMBIOS structure, each as its raw bytes
        /// </summary>
        List<byte[]> GetBiosTables();

        /// <summary>
        /// The SMBIOS structures of one type
        /// </summary>
        List<byte[]> GetBiosTables(uint tableType);

        byte GetSMBIOSMajorVersion();

        byte GetSMBIOSMinorVersion();

        byte GetTableByte(uint tableNumber, int tableIndex, int offset);

        byte GetTableSize(uint tableNumber, int sizeOffset);

        ushort GetTableWord(uint tableNumber, int tableIndex, int offset);

        uint GetTableDWord(uint tableNumber, int tableIndex, int offset);

        ulong GetTableQWord(uint tableNumber, int tableIndex, int offset);

        /// <summary>
        /// Reads one string of a structure's string set
        /// </summary>
        string GetTableString(uint tableType, int tableNumber, int stringStart, int stringNumber);
    }
}
