/*
 * Tags a raw ACPI table as FADT and exposes the 32-bit flags field at offset 0x70. A public
 * single-bit mask is provided for callers to test against that field.
 */
using System;
using System.Xml.Serialization;

namespace Intel.PVT.Detection.Platform.PlatformLib.Acpi
{
    [XmlRoot("AcpiTable")]
    public class FadtTable : AcpiTable
    {
        /// <summary>
        /// Callers apply this mask to Flags; nothing inside this class uses it.
        /// </summary>
        public const uint LOW_POWER_S0_IDLE_CAPABLE_MASK = 0x200000;

        private const int ACPI_FADT_FLAG_OFFSET = 0x70;

        private void Init()
        {
            TableName = "FADT";
        }

        public FadtTable()
        {
            Init();
        }

        public FadtTable(byte[] rawData)
            : base(rawData)
        {
            Init();
        }

        [XmlIgnore]
        public uint Flags
        {
            get
            {
                // The field occupies 0x70–0x73, so shorter
                // tables report flags 0.
                if (RawBytes == null || RawBytes.Length < ACPI_FADT_FLAG_OFFSET + sizeof(uint))
                {
                    return 0;
                }
                return BitConverter.ToUInt32(RawBytes, ACPI_FADT_FLAG_OFFSET);
            }
        }
    }
}
