/*
 * Decodes one RHSA remapping structure: a 32-bit reserved field at byte 4, a 64-bit register base
 * address at 8 and a 32-bit proximity domain at 16. Unlike the ATSR, DRHD and RMRR classes it
 * parses no device scopes, so the constructor only records the bytes, the type and the offset in
 * the DMAR table. Each numeric getter returns 0 when the array is null or shorter than its guard,
 * and the hex string properties carry the values into XML.
 */
using System;
using System.Xml.Serialization;

namespace Intel.PVT.Detection.Platform.PlatformLib.Acpi
{
    [XmlRoot("RHSA")]
    public class Rhsa : RemappingStructure
    {
        protected const int RHSA_OFFSET_RESERVED = 4;

        protected const int RHSA_OFFSET_REGISTER_BASE_ADDRESS = 8;

        protected const int RHSA_OFFSET_PROXIMITY_DOMAIN = 16;

        public Rhsa(byte[] rawBytes, int offsetInDmar)
        {
            StructureType = RemappingStructureType.Rhsa;
            RawBytes = rawBytes;
            StartOffset = offsetInDmar;
        }

        /// <summary>
        /// Parameterless constructor for XmlSerializer; RawBytes stays null and all values read as
        /// 0.
        /// </summary>
        public Rhsa()
        {
        }

        [XmlIgnore]
        public UInt32 Reserved
        {
            get
            {
                // The first two guards are one byte past the last byte read (9 for bytes 4–7, 17
                // for 8–15); the ProximityDomain guard is 20 for bytes 16–19. A structure that ends
                // exactly at either of the first two fields therefore reports 0 for that field.
                if (RawBytes == null || RawBytes.Length < 9)
                {
                    return 0;
                }

                return BitConverter.ToUInt32(RawBytes, RHSA_OFFSET_RESERVED);
            }
        }

        [XmlIgnore]
        public UInt64 RegisterBaseAddress
        {
            get
            {
                if (RawBytes == null || RawBytes.Length < 17)
                {
                    return 0;
                }

                return BitConverter.ToUInt64(RawBytes, RHSA_OFFSET_REGISTER_BASE_ADDRESS);
            }
        }

        [XmlIgnore]
        public UInt32 ProximityDomain
        {
            get
            {
                if (RawBytes == null || RawBytes.Length < 20)
                {
                    return 0;
                }

                return BitConverter.ToUInt32(RawBytes, RHSA_OFFSET_PROXIMITY_DOMAIN);
            }
        }

        [XmlElement(ElementName = "Reserved")]
        public string ReservedRhsaInHex
        {
            get
            {
                return Reserved.ToString("X");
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
                // Printed as uppercase hex without leading zeros or prefix; 0xFED90000 becomes
                // "FED90000".
                return RegisterBaseAddress.ToString("X");
            }

            set
            {
            }
        }

        [XmlElement(ElementName = "ProximityDomain")]
        public string ProximityDomainAddressInHex
        {
            get
            {
                return ProximityDomain.ToString("X");
            }

            set
            {
            }
        }
    }
}
