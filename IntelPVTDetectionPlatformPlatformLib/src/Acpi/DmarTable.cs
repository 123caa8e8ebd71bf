/*
 * Models the DMAR table: three header fields after the standard 36-byte ACPI header, and the
 * remapping structures that follow from byte 48. Construction only stores the bytes and creates an
 * empty list. A caller must run ParseRemappingStructures to fill RemappingStructures, and a second
 * run appends the same structures again. The parser walks the structures by their own type and
 * length fields, copies each into its own array and hands it to the matching class together with
 * its offset in the table. GetDmarFlagsMeaning turns the flags byte into comma-separated text.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection.Platform.PlatformLib.Acpi
{
    [XmlRoot("AcpiTable")]
    public class DmarTable : AcpiTable
    {
        protected const int DMAR_OFFSET_HOST_ADDRESS_WIDTH = 36;
        protected const int DMAR_OFFSET_FLAGS = 37;
        protected const int DMAR_OFFSET_RESERVED = 38;
        protected const int DMAR_RESERVED_LENGTH = 10;
        protected const int DMAR_OFFSET_REMAPPING_STRUCTURES = 48;

        /// <summary>
        /// Shared by both constructors so every instance carries the DMAR table name.
        /// </summary>
        private void Init()
        {
            TableName = "DMAR";
        }

        public DmarTable()
        {
            Init();
            RemappingStructures = new List<RemappingStructure>();
        }

        public DmarTable(byte[] rawData) : base(rawData)
        {
            Init();
            RemappingStructures = new List<RemappingStructure>();
        }

        public byte HostAddressWidth
        {
            get
            {
                // The guards compare against the next field's offset: 37 bytes cover index 36, and
                // 38 bytes cover index 37.
                if (RawBytes == null || RawBytes.Length < DMAR_OFFSET_FLAGS)
                {
                    return 0;
                }

                return this.RawBytes[DMAR_OFFSET_HOST_ADDRESS_WIDTH];
            }
        }

        public byte Flags
        {
            get
            {
                if (RawBytes == null || RawBytes.Length < DMAR_OFFSET_RESERVED)
                {
                    return 0;
                }

                return this.RawBytes[DMAR_OFFSET_FLAGS];
            }
        }

        public byte[] Reserved
        {
            get
            {
                // Requires 48 bytes, since the ten reserved bytes end at index 47; shorter
                // tables get an empty array.
                if (RawBytes == null || RawBytes.Length < DMAR_OFFSET_REMAPPING_STRUCTURES)
                {
                    return new byte[0];
                }

                byte[] reserved = new byte[DMAR_RESERVED_LENGTH];
                
                Array.ConstrainedCopy(RawBytes, DMAR_OFFSET_RESERVED, reserved, 0, DMAR_RESERVED_LENGTH);

                return reserved;
            }
        }

        public List<RemappingStructure> RemappingStructures { get; set; }

        /// <summary>
        /// Returns false at the first unrecognized type byte or zero length and keeps the
        /// structures already added. Returns true once fewer than two bytes remain.
        /// </summary>
        public bool ParseRemappingStructures()
        {
            UInt16 structureLength;
            // Each pass advances by the length read from the current structure, so the walk
            // depends on every length field pointing at the next structure.
            for (int offset = DMAR_OFFSET_REMAPPING_STRUCTURES; offset < RawBytes.Length - 1; offset += structureLength)
            {
                // The first byte of each structure is its type; it is checked against
                // RemappingStructureType before the length is read.
                var structureType = (RemappingStructureType)Convert.ToUInt16(RawBytes[offset]);
                if (!Enum.IsDefined(typeof(RemappingStructureType), structureType))
                {
                    Logger.Write(
                        $"Failed to parse a Remapping structure at offset 0x{offset:X} in the DMAR Table, type unrecognized, Type =0x{structureType:X}",
                        "ParseRemappingStructures");

                    return false;
                }

                // Every structure keeps a 16-bit length at bytes 2–3.
                structureLength = BitConverter.ToUInt16(RawBytes, offset + 2);

                bool fix = false;
                switch (structureType)
                {
                    case RemappingStructureType.Andd:
                        fix = false;
                        // A length that runs past the table end is treated as the older ANDD
                        // layout, where only byte 2 is the length. For example, bytes 0x0C 0x01
                        // read as 0x010C, which is too long; masking gives 12, and the structure
                        // goes to AnddOldVersion2PointZero.
                        if (structureLength > RawBytes.Length - offset)
                        {
                            structureLength &= 0xFF;
                            fix = true;
                        }

                        byte[] andd = new byte[structureLength];
                        Array.ConstrainedCopy(RawBytes, offset, andd, 0, structureLength);
                        if (fix)
                        {
                            RemappingStructures.Add(new AnddOldVersion2PointZero(andd, offset));
                        }
                        else
                        {
                            RemappingStructures.Add(new Andd(andd, offset));
                        }

                        break;

                    case RemappingStructureType.Atsr:
                        byte[] atsr = new byte[structureLength];
                        Array.ConstrainedCopy(RawBytes, offset, atsr, 0, structureLength);
                        RemappingStructures.Add(new Atsr(atsr, offset));
                        break;

                    case RemappingStructureType.Drhd:
                        byte[] drhd = new byte[structureLength];
                        Array.ConstrainedCopy(RawBytes, offset, drhd, 0, structureLength);
                        RemappingStructures.Add(new Drhd(drhd, offset));
                        break;

                    case RemappingStructureType.Rhsa:
                        byte[] rhsa = new byte[structureLength];
                        Array.ConstrainedCopy(RawBytes, offset, rhsa, 0, structureLength);
                        RemappingStructures.Add(new Rhsa(rhsa, offset));
                        break;

                    case RemappingStructureType.Rmrr:
                        byte[] rmrr = new byte[structureLength];
                        Array.ConstrainedCopy(RawBytes, offset, rmrr, 0, structureLength);
                        RemappingStructures.Add(new Rmrr(rmrr, offset));
                        break;

                    // A type that is defined in the enum but has no case here is passed over by
                    // its length without being stored.
                    default:
                        break;
                }

                if (structureLength == 0)
                {
                    Logger.Write(
                        $"Failed to parse a Remapping structure at offset 0x{offset:X} in the DMAR Table, length is zero",
                        "ParseRemappingStructures");

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reports bits 0, 1 and 2 of Flags in a fixed order and ignores the higher bits. Flags
        /// 0x05 give "INTR_REMAP=true, X2APIC_OPT_OUT=false, DMA_CTRL_PLATFORM_OPT_IN_FLAG=true".
        /// </summary>
        public string GetDmarFlagsMeaning()
        {
            string dmarFlags = string.Empty;

            if ((this.Flags & 0x1) == 0x1)
            {
                dmarFlags += "INTR_REMAP=true";
            }
            else
            {
                dmarFlags += "INTR_REMAP=false";
            }

            if ((this.Flags & 0x2) == 0x2)
            {
                dmarFlags += ", X2APIC_OPT_OUT=true";
            }
            else
            {
                dmarFlags += ", X2APIC_OPT_OUT=false";
            }

            if ((this.Flags & 0x4) == 0x4)
            {
                dmarFlags += ", DMA_CTRL_PLATFORM_OPT_IN_FLAG=true";
            }
            else
            {
                dmarFlags += ", DMA_CTRL_PLATFORM_OPT_IN_FLAG=false";
            }

            return dmarFlags;
        }
    }
}
