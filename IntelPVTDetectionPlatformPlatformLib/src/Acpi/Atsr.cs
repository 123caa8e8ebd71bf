/*
 * Decodes one ATSR remapping structure: flags at byte 4, a reserved byte at 5, a 16-bit segment
 * number at 6, and device scopes from byte 8 onward. The constructor parses the device scopes once
 * through the inherited ParseDeviceScopes. It passes the structure's offset in the DMAR table so
 * each scope can report its own position there. The scalar fields are re-read from RawBytes on
 * every get. XML output uses the hex string properties and the flag description, while the numeric
 * properties are marked XmlIgnore.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Intel.PVT.Detection.Platform.PlatformLib.Acpi
{
    [XmlRoot("ATSR")]
    public class Atsr : RemappingStructure
    {
        protected const int ATSR_OFFSET_FLAGS = 4;

        protected const int ATSR_OFFSET_RESERVED = 5;

        protected const int ATSR_OFFSET_SEGMENT_NUMBER = 6;

        /// <summary>
        /// Device scopes start right after the eight-byte fixed part; this offset is handed to
        /// ParseDeviceScopes together with the whole structure.
        /// </summary>
        protected const int OFFSET_DEVICE_SCOPE = 8;

        public Atsr(byte[] rawBytes, int offsetInDmar)
        {
            StructureType = RemappingStructureType.Atsr;
            RawBytes = rawBytes;
            StartOffset = offsetInDmar;
            this.DeviceScopes = ParseDeviceScopes(rawBytes, Atsr.OFFSET_DEVICE_SCOPE, offsetInDmar);
        }

        /// <summary>
        /// Parameterless constructor for XmlSerializer; DeviceScopes stays null and the getters
        /// return 0.
        /// </summary>
        public Atsr()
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

                return RawBytes[Atsr.ATSR_OFFSET_FLAGS];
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

                return RawBytes[Atsr.ATSR_OFFSET_RESERVED];
            }
        }

        [XmlIgnore]
        public UInt16 SegmentNumber
        {
            get
            {
                // The guard requires 8 bytes for the read at bytes 6–7, so a shorter structure
                // reports segment 0.
                if (RawBytes == null || RawBytes.Length < 8)
                {
                    return 0;
                }

                return BitConverter.ToUInt16(RawBytes, Atsr.ATSR_OFFSET_SEGMENT_NUMBER);
            }
        }

        [XmlElement(ElementName = "Flags")]
        public string FlagsInHex
        {
            get
            {
                return Flags.ToString("X");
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
                // Only bit 0 is decoded: flags 0x01 or 0x03 give the all-root-ports text, and 0x00
                // or 0x02 give the device-scope text.
                if ((Flags & 1) == 1)
                {
                    return "All PCI-Express Root Ports in the specified PCI Segment supports ATS transactions";
                }

                return "ATS transactions are supported only on Root Ports identified through the Device Scope field";
            }

            set
            {
            }
        }

        [XmlElement(ElementName = "Reserved")]
        public string ReservedAtsrInHex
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

        /// <summary>
        /// Filled by the data constructor and serialized as a nested list of DeviceScope elements.
        /// </summary>
        public List<DeviceScope> DeviceScopes { get; set; }
    }
}
