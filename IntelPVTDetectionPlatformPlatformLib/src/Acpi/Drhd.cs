/*
 * Decodes one DRHD remapping structure: flags at byte 4, a reserved byte at 5, a 16-bit segment
 * number at 6, a 64-bit register base address at 8, and device scopes from byte 16. The
 * constructor parses the scopes once through the inherited ParseDeviceScopes and passes the
 * structure's DMAR offset along. All scalar values are read on demand from RawBytes and fall back
 * to 0 when the array is null or short. Unlike the ATSR and RMRR classes, the numeric properties
 * here also have empty setters, so assigning to them changes nothing.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Intel.PVT.Detection.Platform.PlatformLib.Acpi
{
    [XmlRoot("DRHD")]
    public class Drhd : RemappingStructure
    {
        protected const int DRHD_OFFSET_FLAGS = 4;

        protected const int DRHD_OFFSET_RESERVED = 5;

        protected const int DRHD_OFFSET_SEGMENT_NUMBER = 6;

        protected const int DRHD_OFFSET_REGISTER_BASE_ADDRESS = 8;

        /// <summary>
        /// Device scopes follow the 16-byte fixed part; every byte from here to the end goes to
        /// ParseDeviceScopes.
        /// </summary>
        protected const int OFFSET_DEVICE_SCOPE = 16;

        public Drhd(byte[] rawBytes, int offsetInDmar)
        {
            this.StructureType = RemappingStructureType.Drhd;
            this.RawBytes = rawBytes;
            this.StartOffset = offsetInDmar;
            this.DeviceScopes = ParseDeviceScopes(rawBytes, Drhd.OFFSET_DEVICE_SCOPE, offsetInDmar);
        }

        /// <summary>
        /// Parameterless constructor for XmlSerializer; DeviceScopes stays null and every value
        /// reads as 0.
        /// </summary>
        public Drhd()
        {
        }

        [XmlIgnore]
        public byte Flags
        {
            get
            {
                if (RawBytes == null || RawBytes.Length < 5)
                {
                    return 0;
                }

                return RawBytes[Drhd.DRHD_OFFSET_FLAGS];
            }

            // The setter discards its value; Flags always reflects byte 4 of RawBytes.
            set
            {
            }
        }

        [XmlIgnore]
        public byte Reserved
        {
            get
            {
                if (RawBytes == null || RawBytes.Length < 6)
                {
                    return 0;
                }

                return RawBytes[Drhd.DRHD_OFFSET_RESERVED];
            }

            set
            {
            }
        }

        [XmlIgnore]
        public UInt16 SegmentNumber
        {
            get
            {
                // Requires 9 bytes for the read at bytes 6–7, so an 8-byte structure reports
                // segment 0.
                if (RawBytes == null || RawBytes.Length < 9)
                {
                    return 0;
                }

                return BitConverter.ToUInt16(RawBytes, Drhd.DRHD_OFFSET_SEGMENT_NUMBER);
            }

            set
            {
            }
        }

        [XmlIgnore]
        public UInt64 RegisterBaseAddress
        {
            get
            {
                // Requires 16 bytes for the read at 8–15.
                if (RawBytes == null || RawBytes.Length < 16)
                {
                    return 0;
                }

                return BitConverter.ToUInt64(RawBytes, Drhd.DRHD_OFFSET_REGISTER_BASE_ADDRESS);
            }

            set
            {
            }
        }

        [XmlElement(ElementName = "Flags")]
        public string FlagsInHex
        {
            get
            {
                return this.Flags.ToString("X");
            }

            set
            {
            }
        }

        [XmlElement(ElementName = "FlagsMeaning")]
        public string FlagsMeaning
        {
            get
            {
                // Only bit 0 is decoded, so flags 0x01 and 0x03 both give INCLUDE_PCI_ALL=true.
                if ((this.Flags & 1) == 1)
                {
                    return "INCLUDE_PCI_ALL=true";
                }

                return "INCLUDE_PCI_ALL=false";
            }

            set
            {
            }
        }

        [XmlElement(ElementName = "Reserved")]
        public string ReservedDrhdInHex
        {
            get
            {
                return Reserved.ToString("X");
            }

            set
            {
            }
        }

        [XmlElement(ElementName = "SegmentNumber")]
        public string SegmentNumberInHex
        {
            get
            {
                return SegmentNumber.ToString("X");
            }

            set
            {
            }
        }

        [XmlElement(ElementName = "RegisterBaseAddress")]
        public string RegisterBaseAddressInHex
        {
            get
            {
                return RegisterBaseAddress.ToString("X");
            }

            set
            {
            }
        }

        /// <summary>
        /// Filled by the data constructor and serialized as a list of DeviceScope elements.
        /// </summary>
        public List<DeviceScope> DeviceScopes { get; set; }
    }
}
