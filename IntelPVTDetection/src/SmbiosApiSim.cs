/*
 * Serves SMBIOS data from tables loaded out of the simulation file. The constructor gathers each
 * table's byte array into one list. Every getter first filters that list by byte 0 of each
 * structure, the SMBIOS type field, and then indexes into the chosen instance. An empty result
 * raises DetectionException. A bad instance index or offset surfaces as the exception from the
 * list indexer or BitConverter, except in GetTableString, which returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Platform.PlatformLib.Acpi;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public class SmbiosApiSim : ISmbios
    {
        private readonly SmbiosTablesContainer _smbiosTables;
        /// <summary>
        /// Byte arrays in input order; they are the same array objects held by the SMBIOSTable
        /// entries.
        /// </summary>
        private readonly List<byte[]> _theBiosTables = new List<byte[]>();

        public SmbiosApiSim(SmbiosTablesContainer tables)
        {
            _smbiosTables = tables;
            foreach (SMBIOSTable table in _smbiosTables.ListSmbiosTable)
            {
                _theBiosTables.Add(table.Data.Bytes);
            }
        }

        public List<byte[]> GetBiosTables()
        {
            // Returns the internal list itself, so a caller that adds or removes entries changes
            // what every later call sees.
            return _theBiosTables;
        }

        public List<byte[]> GetBiosTables(uint tableType)
        {
            List<byte[]> tables = new List<byte[]>();
            foreach (byte[] table in _theBiosTables)
            {
                // Byte 0 of an SMBIOS structure is its type; an empty byte array throws
                // IndexOutOfRangeException here.
                if (table[0] == tableType)
                {
                    tables.Add((table));
                }
            }
            return tables;
        }

        public byte GetSMBIOSMajorVersion()
        {
            return _smbiosTables.MajorVersion;
        }

        public byte GetSMBIOSMinorVersion()
        {
            return _smbiosTables.MinorVersion;
        }

        public byte GetTableByte(uint tableNumber, int tableIndex, int offset)
        {
            byte value;
            List<byte[]> theTables = GetBiosTables(tableNumber);
            if (theTables.Count > 0)
            {
                // tableIndex counts only tables of the requested type: with types 17, 4, 17 in the
                // input, type 17 with index 1 is the third array.
                value = theTables[tableIndex][offset];
            }
            else
            {   // empty
                throw new DetectionException("SMBIOS table not present");
            }

            return value;
        }

        public ushort GetTableWord(uint tableNumber, int tableIndex, int offset)
        {
            ushort value;
            List<byte[]> theTables = GetBiosTables(tableNumber);
            if (theTables.Count > 0)
            {
                // BitConverter reads in the machine's byte order, which on little-endian hosts
                // matches SMBIOS field layout; offset must leave at least two bytes in the array.
                value = BitConverter.ToUInt16(theTables[tableIndex], offset);
            }
            else
            {   // empty
                throw new DetectionException("SMBIOS table not present");
            }

            return value;
        }

        public uint GetTableDWord(uint tableNumber, int tableIndex, int offset)
        {
            List<byte[]> theTables = GetBiosTables(tableNumber);
            if (theTables.Count <= 0)
            {   // empty
                var msg = String.Format("Simulated SMBIOS Table {0} not present.", tableNumber);
                Logger.Write(msg, "BIOS", 1);
                throw new DetectionException(msg);
            }


            // Only DWord reads check the length up front, logging and raising ArgumentException.
            // With a 10-byte table, offset 6 leaves 4 bytes and passes, while offset 7 leaves 3
            // and is refused.
            if (theTables[tableIndex].Length - offset < 4)
            {
                string msg = string.Format("Type{0} returns {1} bytes, requesting {2} bytes at offset {3}.",
                    tableNumber, theTables[tableIndex].Length, 4, offset);
                Logger.Write(msg, "SimBIOS", 1);
                throw new ArgumentException(msg);
            }

            return BitConverter.ToUInt32(theTables[tableIndex], offset);
        }

        public ulong GetTableQWord(uint tableNumber, int tableIndex, int offset)
        {
            ulong value;
            List<byte[]> theTables = GetBiosTables(tableNumber);
            if (theTables.Count > 0)
            {
                value = BitConverter.ToUInt64(theTables[tableIndex], offset);
            }
            else
            {   // empty
                throw new DetectionException("SMBIOS table not present");
            }

            return value;
        }

        /// <summary>
        /// Return null string if the string cannot be read
        /// Throws if the table is not present
        /// </summary>
        public string GetTableString(uint tableType, int tableNumber, int stringStart, int stringNumber)
        {
            string value;
            List<byte[]> theTables = GetBiosTables(tableType);
            if (theTables.Count > 0)
            {
                try
                {
                    // Takes every byte from stringStart to the end of the array, replaces invalid
                    // XML characters while keeping nulls, and splits on null; stringNumber is
                    // 1-based. With bytes "ABC\0DEF\0\0", stringNumber 2 gives "DEF". A
                    // stringNumber of 0, a stringNumber beyond the last string, a stringStart past
                    // the end or a bad instance index all land in the catch and yield null.
                    byte[] sBytes = new byte[theTables[tableNumber].Length - stringStart];
                    Array.Copy(theTables[tableNumber], stringStart, sBytes, 0, theTables[tableNumber].Length - stringStart);
                    byte[] replacedBytes = AcpiTable.ReplaceInvalidXmlCharsExceptNullFromByteArray(sBytes);
                    value = Encoding.ASCII.GetString(replacedBytes).Split('\0')[stringNumber - 1];
                    
                }
                catch (Exception)
                {
                    value = null;
                }
            }
            else
            {   // empty
                throw new DetectionException("SMBIOS table not present");
            }

            return value;
        }

        /// <summary>
        /// This function assumes that sizeOffset is the same for all tables with same table number. 
        /// If not, then this won't work.
        /// </summary>
        /// <param name="tableNumber">Type of table being looked for</param>
        /// <param name="sizeOffset">length of buffer to look through</param>
        /// <returns></returns>
        public byte GetTableSize(uint tableNumber, int sizeOffset)
        {
            // Returns the smallest byte at sizeOffset among all tables of this type, so values 10,
            // 8, 12 give 8. A zero value is replaced by the next table's value, so 5, 0, 7 gives
            // 7.
            byte size = 0;
            List<byte[]> theTables = GetBiosTables(tableNumber);
            if (theTables.Count > 0)
            {
                foreach (byte[] table in theTables)
                {
                    if (size == 0 || size > table[sizeOffset])
                    {
                        size = table[sizeOffset];
                    }
                }
            }
            else
            {   // empty
                throw new DetectionException("SMBIOS table not present");
            }

            return size;
        }
    }
}
