/*
 * Wraps the bytes of one ANDD remapping structure whose length field is read as a single byte, and
 * exposes its fields as hex or ASCII strings for XML output. DmarTable.ParseRemappingStructures
 * builds it only when the 16-bit length at offset 2 would run past the end of the table, after
 * masking that length to its low byte. Each raw getter returns 0 or an empty array when RawBytes
 * is null or too short. The XML-facing string properties have empty setters, so input is ignored.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace Intel.PVT.Detection.Platform.PlatformLib.Acpi
{
    [XmlRoot("ANDD_OldVersion2PointZero")]
    public class AnddOldVersion2PointZero : RemappingStructure
    {
        /// <summary>
        /// These offset constants give the same positions as the literal indexes that the getters
        /// below use.
        /// </summary>
        protected const int ANDD_OFFSET_ACPI_DEVICE_NUMBER = 3;

        protected const int ANDD_OFFSET_ACPI_OBJECT_NAME = 4;

        public AnddOldVersion2PointZero(byte[] rawBytes, int offsetInDmar)
        {
            StructureType = RemappingStructureType.Andd;
            RawBytes = rawBytes;
            StartOffset = offsetInDmar;
        }

        /// <summary>
        /// Parameterless constructor for XmlSerializer; RawBytes stays null, so every getter falls
        /// back to its default.
        /// </summary>
        public AnddOldVersion2PointZero()
        {
        }

        [XmlIgnore]
        public override ushort Length
        {
            get
            {
                if (RawBytes == null || RawBytes.Length < 4)
                {
                    return 0;
                }

                // In this layout only byte 2 is the length, and byte 3 is the device number. For
                // example, raw 0x0C 0x01 at offsets 2–3 gives Length 0xC and AcpiDeviceNumber 1.
                return RawBytes[2];
            }
        }

        [XmlIgnore]
        public byte AcpiDeviceNumber
        {
            get
            {
                if (RawBytes == null || RawBytes.Length < 4)
                {
                    return 0;
                }

                return RawBytes[3];
            }
        }

        [XmlIgnore]
        public byte[] AcpiObjectName
        {
            get
            {
                // The name is everything after the four leading bytes; a 10-byte structure yields
                // 6 bytes copied from index 4.
                if (RawBytes == null || RawBytes.Length < 4)
                {
                    return new byte[0];
                }

                int acpiObjectNameLength = RawBytes.Length - 4;

                byte[] acpiObjectName = new byte[acpiObjectNameLength];
                Array.ConstrainedCopy(RawBytes, 4, acpiObjectName, 0, acpiObjectNameLength);

                return acpiObjectName;
            }
        }

        [XmlElement(ElementName = "Length")]
        public override string LengthInHex
        {
            get
            {
                return Length.ToString("X");
            }

            set
            {
            }
        }

        [XmlElement(ElementName = "AcpiDeviceNumber")]
        public string AcpiDeviceNumberInHex
        {
            get
            {
                return AcpiDeviceNumber.ToString("X");
            }

            set
            {
            }
        }

        [XmlElement(ElementName = "AcpiObjectName")]
        public string AcpiObjectNameInAscii
        {
            get
            {
                // The bytes pass through AcpiTable.RemoveInvalidXmlCharsFromByteArray before ASCII
                // decoding, so the XML string comes from the filtered array, not the raw name.
                byte[] cleanedAcpiObjectName = AcpiTable.RemoveInvalidXmlCharsFromByteArray(AcpiObjectName);
                return Encoding.ASCII.GetString(cleanedAcpiObjectName);
            }

            set
            {
            }
        }
    }
}
