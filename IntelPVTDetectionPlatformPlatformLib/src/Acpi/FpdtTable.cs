/*
 * Holds an FPDT table together with the performance records that FpdtTableParser extracts from it.
 * PerformanceRecords stays null until that parser assigns it.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Intel.PVT.Detection.Platform.PlatformLib.Acpi
{
    [XmlRoot("AcpiTable")]
    public class FpdtTable : AcpiTable
    {
        private void Init()
        {
            TableName = "FPDT";
        }

        public FpdtTable()
        {
            Init();
        }

        public FpdtTable(byte[] rawData)
            : base(rawData)
        {
            Init();
        }

        public List<PerformanceRecord> PerformanceRecords { get; set; }
    }

    /// <summary>
    /// One record as the parser reads it: a 16-bit type, one-byte length and revision, a 32-bit
    /// reserved field at bytes 4–7 and a 64-bit pointer at bytes 8–15.
    /// </summary>
    public class PerformanceRecord
    {
        public ushort PerformanceRecordType { get; set; }

        public byte RecordLength { get; set; }

        public byte Revision { get; set; }

        public uint Reserved { get; set; }

        public ulong Pointer { get; set; }
    }
}
