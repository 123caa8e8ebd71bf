/*
 * Decodes one RMRR remapping structure: a reserved word at byte 4, a 16-bit segment number at 6,
 * and the 64-bit base and limit addresses of a reserved memory region at 8 and 16. Device scopes
 * follow from byte 24. The constructor parses the device scopes once and keeps them. The scalar
 * fields are re-read from RawBytes on each access through BitConverter, in the machine's byte
 * order. The numeric properties are marked XmlIgnore and appear in XML as hex string elements
 * whose setters do nothing.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Intel.PVT.Detection.Platform.PlatformLib.Acpi
{
    [XmlRoot("RMRR")]
    public class Rmrr : RemappingStructure
    {
        protected const int RRMR_OFFSET_RESERVED = 4;

        protected const int RRMR_OFFSET_SEGMENT_NUMBER = 6;

        protected const int RRMR_OFFSET_RESERVED_MEMORY_REGION_BASE_ADDRESS = 8;

        protected const int RRMR_OFFSET_RESERVED_MEMORY_REGION_LIMIT_ADDRESS = 16;

        /// <summary>
        /// Device scopes follow the 24-byte fixed part; all bytes from here to the end of the
        /// structure go to ParseDeviceScopes.
        /// </summary>
        protected const int OFFSET_DEVICE_SCOPE = 24;

        public Rmrr(byte[] rawBytes, int offsetInDmar)
        {
            StructureType = RemappingStructureType.Rmrr;
            RawBytes = rawBytes;
            StartOffset = offsetInDmar;
            this.DeviceScopes = ParseDeviceScopes(rawBytes, Rmrr.OFFSET_DEVICE_SCOPE, offsetInDmar);
        }

        /// <summary>
        /// Parameterless constructor for XmlSerializer; DeviceScopes stays null and every scalar
        /// reads as 0.
        /// </summary>
        public Rmrr()
        {
        }

        [XmlIgnore]
        public UInt16 Reserved
        {
            get
            {
                // The guard requires one byte past the field (7 for bytes 4–5), so a structure
                // that ends at the field reports 0.
                if (RawBytes == null || RawBytes.Length < 7)
                {
                    return 0;
                }

                return BitConverter.ToUInt16(RawBytes, RRMR_OFFSET_RESERVED);
            }
        }

        [XmlIgnore]
        public UInt16 SegmentNumber
        {
            get
            {
                if (RawBytes == null || RawBytes.Length < 9)
                {
                    return 0;
                }

                return BitConverter.ToUInt16(RawBytes, RRMR_OFFSET_SEGMENT_NUMBER);
            }
        }

        [XmlIgnore]
        public UInt64 ReservedMemoryRegionBaseAddress
        {
            get
            {
                if (RawBytes == null || RawBytes.Length < 17)
                {
                    return 0;
                }

                // The base and limit are shown exactly as stored and no region size is computed. A
                // region from 0x7A000000 to 0x7A3FFFFF prints as "7A000000" and "7A3FFFFF".
                return BitConverter.ToUInt64(RawBytes, RRMR_OFFSET_RESERVED_MEMORY_REGION_BASE_ADDRESS);
            }
        }

        [XmlIgnore]
        public UInt64 ReservedMemoryRegionLimitAddress
        {
            get
            {
                if (RawBytes == null || RawBytes.Length < 25)
                {
                    return 0;
                }

                // Requires 25 bytes for the read at 16–23; a 24-byte structure with no device
                // scopes reports limit 0.
                return BitConverter.ToUInt64(RawBytes, RRMR_OFFSET_RESERVED_MEMORY_REGION_LIMIT_ADDRESS);
            }
        }

        [XmlElement(ElementName = "Reserved")]
        public string ReservedRmrrInHex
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

        [XmlElement(ElementName = "ReservedMemoryRegionBaseAddress")]
        public string ReservedMemoryRegionBaseAddressInHex
        {
            get
            {
                return ReservedMemoryRegionBaseAddress.ToString("X");
            }

            set
            {
            }
        }

        [XmlElement(ElementName = "ReservedMemoryRegionLimitAddress")]
        public string ReservedMemoryRegionLimitAddressInHex
        {
            get
            {
                return ReservedMemoryRegionLimitAddress.ToString("X");
            }

            set
            {
            }
        }

        /// <summary>
        /// Filled by the data constructor from bytes 24 onward and serialized as a list of
        /// DeviceScope elements.
        /// </summary>
        public List<DeviceScope> DeviceScopes { get; set; }
    }
}
