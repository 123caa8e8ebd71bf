/*
 * Reads the raw SMBIOS blob once through WMI when the class is first used, cuts it into one byte
 * array per structure, and serves lookups from that cached list. Each structure's size is its
 * formatted length plus its trailing string set, found by scanning for the double zero that ends
 * it. Typed getters take the structures of one type, index into them, and read a byte, word,
 * doubleword, quadword or string at a given offset. All state is static and is filled only by the
 * static constructor, so every call sees the same data for the life of the process.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Text;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Platform.PlatformLib.Acpi;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection.Platform.PlatformLib
{
    public class BiosTables
    {
        /// <summary>
        /// Whole SMBIOS blob as WMI returns it; set in the static constructor and only read
        /// afterwards.
        /// </summary>
        private static byte[] _rawTableData;
        /// <summary>
        /// Structures in blob order; each array starts with its type byte and then its length byte.
        /// </summary>
        private static List<byte[]> _tables;

        /// <summary>
        /// Runs once, before first use. An exception thrown here reaches callers as a
        /// TypeInitializationException, and every later use of the class fails the same way.
        /// </summary>
        static BiosTables()
        {
            using (Tracer TRACE = new Tracer("BiosTables"))
            {
                _tables = new List<byte[]>();
                using (ManagementObjectSearcher searcher = new
                ManagementObjectSearcher("root\\WMI",
                "SELECT * FROM MSSmBios_RawSMBiosTables"))
                {
                    // If WMI returns more than one instance, each one overwrites the blob and the
                    // version fields, so the last one wins.
                    foreach (ManagementObject queryObj in
                    searcher.Get())
                    {
                        // ...and the data we've found
                        if (queryObj["SMBiosData"] == null)
                        {
                            throw new DetectionException("No SMBiosData available");
                        }
                        _rawTableData = (byte[])queryObj["SMBiosData"];
                        if (queryObj["SmbiosMajorVersion"] == null)
                        {
                            Logger.Write("Did not find WMI SmbiosMajorVersion info", "SmbiosMajorVersion", (int)Severity.Warning);
                        }
                        else
                        {
                            // Stays zero when WMI gives no version; the warning is the only record
                            // of that.
                            _majorVersion = (byte)queryObj["SmbiosMajorVersion"];
                        }
                        if(queryObj["SmbiosMinorVersion"] == null)
                        {
                            Logger.Write("Did not find WMI SmbiosMinorVersion info", "SmbiosMinorVersion", (int)Severity.Warning);
                        }
                        else
                        {
                            _minorVersion = (byte)queryObj["SmbiosMinorVersion"];
                        }
                    }
                }
                // Must run after the query loop, because it walks the blob stored there.
                splitTableData();
            }
        }

        private static byte _majorVersion;
        /// <summary>
        /// Instance accessor over the static field; returns the same value as
        /// GetSMBIOSMajorVersion.
        /// </summary>
        public byte getMajorVersion()
        {
            return _majorVersion;
        }
        private static byte _minorVersion;
        public byte getMinorVersion()
        {
            return _minorVersion;
        }

        /// <summary>
        /// Matches on byte 0, the SMBIOS type, and returns a new list in blob order, which is empty
        /// when no structure has that type; the arrays inside it are the cached ones, not copies.
        /// </summary>
        public static List<byte[]> GetBiosTables(uint tableType)
        {
            using (Tracer TRACE = new Tracer("BiosTables"))
            {
                List<byte[]> tables = new List<byte[]>();
                foreach (byte[] table in _tables)
                {
                    if (table[0] == tableType)
                    {
                        tables.Add(table);
                    }
                }
                return tables;
            }
        }

        /// <summary>
        /// Returns the cached list itself, so any change a caller makes to it is seen by every
        /// later lookup.
        /// </summary>
        public static List<byte[]> GetBiosTables()
        {
            using (Tracer TRACE = new Tracer("BiosTables"))
            {
                return _tables;
            }
        }

        /// <summary>
        /// Each pass copies one structure and then advances by its full size, so the next pass
        /// starts on the next structure's header.
        /// </summary>
        private static void splitTableData()
        {
            using (Tracer TRACE = new Tracer("BiosTables"))
            {
                uint offset = 0;
                while (offset < _rawTableData.GetLength(0))
                {
                    uint tableSize = GetTableSize(offset);
                    byte[] table = new byte[tableSize];
                    Array.Copy(_rawTableData, offset, table, 0, tableSize);
                    _tables.Add(table);
                    offset += tableSize;
                }
            }
        }

        /// <summary>
        /// Starts at the formatted length in byte 1 and walks the string area until two zeros in a
        /// row, returning a size that includes both. Example: with length 16 and the strings "AB"
        /// then the terminator, bytes 16 and 17 leave the flag clear, byte 18 sets it, byte 19 ends
        /// the loop, and the size is 20. A structure with no strings has only two zeros there and
        /// gives 18. The scan also stops at the end of the blob.
        /// </summary>
        private static uint GetTableSize(uint offset)
        {
            using (Tracer TRACE = new Tracer("BiosTables"))
            {
                // length of formated area
                uint tableSize = _rawTableData[offset + 1];
                bool zeroCount = false;    // Indicator of consequtive zeroes
                bool endOfTable = false;    // Flag to indicate end of the table
                while (!endOfTable && ((offset + tableSize) < _rawTableData.Length))
                {
                    if (_rawTableData[offset + tableSize] == 0)  // Is it zero
                    {
                        if (zeroCount == false)
                        {
                            zeroCount = true;         // First zero
                        }
                        else
                        {
                            endOfTable = true;        // Second zero ends
                        }
                    }
                    else
                    {
                        zeroCount = false;            // Wasn't a zero, reset
                    }
                    tableSize++;                    // Increment for next loop
                }

                return tableSize;
            }
        }

        /// <summary>
        /// tableIndex counts only structures of type tableNumber, so 0 is the first structure of
        /// that type, not the first in the blob.
        /// </summary>
        public static byte GetTableByte(uint tableNumber, int tableIndex, int offset)
        {
            using (Tracer TRACE = new Tracer("BIOS"))
            {
                byte rtnValue = 0;
                List<byte[]> tables = GetBiosTables(tableNumber);
                if (tables.Count > 0)
                {
                    rtnValue = tables[tableIndex][offset];
                }
                else
                {
                    throw new DetectionException("SMBIOS table not present");
                }
                return rtnValue;
            }
        }

        /// <summary>
        /// Returns the smallest value at sizeOffset across all structures of the type; a current
        /// value of zero counts as unset and is replaced by the next one. Example: values 8 then 4
        /// give 4.
        /// </summary>
        public static byte GetTableSize(uint tableNumber, int sizeOffset)
        {
            using (Tracer TRACE = new Tracer("BIOS"))
            {
                byte rtnValue = 0;
                List<byte[]> tables = GetBiosTables(tableNumber);
                if (tables.Count > 0)
                {
                    foreach (byte[] table in tables)
                    {
                        if (rtnValue == 0 || rtnValue > table[sizeOffset])
                        {
                            rtnValue = table[sizeOffset];
                        }
                    }
                }
                else
                {
                    throw new DetectionException("SMBIOS table not present");
                }
                return rtnValue;
            }
        }

        public static ushort  GetTableWord(uint tableNumber, int tableIndex, int offset)
        {
            using (Tracer TRACE = new Tracer("BIOS"))
            {
                UInt16 rtnValue = 0;
                List<byte[]> tables = GetBiosTables(tableNumber);
                if (tables.Count > 0)
                {
                    // BitConverter uses the machine's byte order, which on Windows x86 and x64 is
                    // little-endian, the order SMBIOS stores its fields in.
                    rtnValue = BitConverter.ToUInt16(tables[tableIndex], offset);
                }
                else
                {
                    throw new DetectionException("SMBIOS table not present");
                }
                return rtnValue;
            }
        }

        public static UInt32 GetTableDWord(uint tableNumber, int tableIndex, int offset)
        {
            using (Tracer TRACE = new Tracer("BIOS"))
            {
                List<byte[]> tables = GetBiosTables(tableNumber);
                if (tables.Count <= 0)
                {
                    string formattedError = string.Format("SMBIOS Table{0} not present.", tableNumber);
                    Logger.Write(formattedError, "BIOS", (int)Severity.Error);
                    throw new DetectionException(formattedError);
                }
                else if (tables[tableIndex].Length - offset < 4)
                {
                    string formattedError = string.Format(
                        "Type{0} returns {1} bytes, requesting {2} bytes at offset {3}.",
                        tableNumber, tables[tableIndex].Length, 4, offset);
                    Logger.Write(formattedError, "BIOS", (int)Severity.Error);
                    throw new ArgumentException(formattedError);
                }
                return BitConverter.ToUInt32(tables[tableIndex], offset);
            }
        }

        public static UInt64 GetTableQWord(uint tableNumber, int tableIndex, int offset)
        {
            using (Tracer TRACE = new Tracer("BIOS"))
            {
                UInt64 rtnValue = 0;
                List<byte[]> tables = GetBiosTables(tableNumber);
                if (tables.Count > 0)
                {
                    rtnValue = BitConverter.ToUInt64(tables[tableIndex], offset);
                }
                else
                {
                    throw new DetectionException("SMBIOS table not present");
                }
                return rtnValue;
            }
        }

        /// <summary>
        /// stringStart is where the string set begins in the structure, and stringNumber is
        /// one-based, so 1 picks the first string. Example: "Foo", "Bar" and the terminator split
        /// into "Foo", "Bar", "", "", and stringNumber 2 gives "Bar". Any exception inside, such as
        /// a string number past the end or a start beyond the structure, returns null rather than
        /// an empty string.
        /// </summary>
        public static string GetTableString(uint tableType, int tableNumber, int stringStart, int stringNumber)
        {
            using (Tracer TRACE = new Tracer("BiosTables"))
            {
                string rtnValue = string.Empty;
                List<byte[]> tables = GetBiosTables(tableType);
                if (tables.Count > 0)
                {
                    // Create manipulatable array
                    try
                    {
                        byte[] byteStings =
                            new byte[(tables[tableNumber].Length) - stringStart];
                        // Copy string(s) from table of interest
                        // Destination:			bytestrings
                        // Destination index:	0
                        // Size:				(table length) - bytestart
                        Array.Copy(tables[tableNumber],
                            stringStart, byteStings, 0,
                            tables[tableNumber].Length - stringStart);
                        // ACPI tables and SMBIOS tables have bios-provided strings that
                        // are not always XML compatible, as their values can exceed XML
                        // allowed bounds.  Filter out these unwanted values by calling
                        // ReplaceInvalidXMLCharsFromByteArray
                        byte[] xmlFriendlyStrings =
                            AcpiTable.ReplaceInvalidXmlCharsExceptNullFromByteArray(byteStings);
                        // Convert, cleanup and split strings
                        rtnValue = ASCIIEncoding.ASCII.GetString(xmlFriendlyStrings).Split('\0')[stringNumber - 1];
                    }
                    catch (Exception)
                    {
                        // Probably out of index, meaning no strings, return null
                        rtnValue = null;
                    }
                }
                else
                {
                    throw new DetectionException("SMBIOS table not present");
                }
                return rtnValue;
            }
        }

        /// <summary>
        /// Static counterpart of getMajorVersion; both read the field the static constructor set.
        /// </summary>
        public static byte GetSMBIOSMajorVersion()
        {
            return _majorVersion;
        }

        public static byte GetSMBIOSMinorVersion()
        {
            return _minorVersion;
        }
    }
}
