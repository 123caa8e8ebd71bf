/*
 * Decodes one ANDD remapping structure of a DMAR table. The constructor stores the structure's own
 * bytes and its start offset within the DMAR, and the byte getters read fixed offsets from the
 * start of that structure, returning empty values for short buffers. The string properties marked
 * XmlElement present those bytes as hex or as filtered ASCII for the XmlSerializer in
 * AcpiTable.WriteRemappingStructures. Their setters do nothing, because XmlSerializer serializes
 * only public properties that have both get and set, and this type is only ever written out.
 */
using System;
using System.Xml.Serialization;

namespace Intel.PVT.Detection.Platform.PlatformLib.Acpi
{
    [XmlRoot("ANDD")]
    public class Andd : RemappingStructure
    {
        /// <summary>
        /// Offsets within the structure: reserved bytes 4-6, ACPI device number at 7, and the
        /// object name from 8 to the end of the buffer.
        /// </summary>
        protected const int ANDD_OFFSET_RESERVED = 4;
        protected const int ANDD_RESERVED_SIZE = 3;
        protected const int ANDD_OFFSET_ACPI_DEVICE_NUMBER = 4 + ANDD_RESERVED_SIZE;
        protected const int ANDD_OFFSET_ACPI_OBJECT_NAME = 8;
   
        /// <summary>
        /// The getters index from zero, so rawBytes must start at this structure's first byte;
        /// offsetInDmar only records where that was in the table.
        /// </summary>
        public Andd(byte[] rawBytes, int offsetInDmar)
        {
            StructureType = RemappingStructureType.Andd;
            RawBytes = rawBytes;
            StartOffset = offsetInDmar;
        }

        /// <summary>
        /// Needed so that XmlSerializer can construct the type.
        /// </summary>
        public Andd()
        {
        }

        [XmlIgnore]
        public byte[] Reserved
        {
            get
            {
                // Needs at least eight bytes, one more than the end of the reserved field.
                if (RawBytes == null || RawBytes.Length < ANDD_OFFSET_RESERVED + ANDD_RESERVED_SIZE + 1)
                    return new byte[0];

                byte[] returnBytes = new byte[ANDD_RESERVED_SIZE];
                Array.ConstrainedCopy(RawBytes, ANDD_OFFSET_RESERVED, returnBytes, 0, returnBytes.Length);
                return returnBytes;
            }
        }

        [XmlIgnore]
        public byte AcpiDeviceNumber
        {
            get
            {
                if (RawBytes == null || RawBytes.Length < ANDD_OFFSET_ACPI_DEVICE_NUMBER + 1)
                    return 0;

                return RawBytes[ANDD_OFFSET_ACPI_DEVICE_NUMBER];
            }
        }

        [XmlIgnore]
        public byte[] AcpiObjectName
        {
            get
            {
                if (RawBytes == null || RawBytes.Length < ANDD_OFFSET_ACPI_OBJECT_NAME)
                    return new byte[0];

                // The name runs to the end of the buffer, e.g. a 12-byte structure gives a 4-byte
                // name and an 8-byte one gives an empty name.
                int acpiObjNameLength = RawBytes.Length - ANDD_OFFSET_ACPI_OBJECT_NAME;
                byte[] returnBytes = new byte[acpiObjNameLength];
                Array.ConstrainedCopy(RawBytes, ANDD_OFFSET_ACPI_OBJECT_NAME, returnBytes, 0, returnBytes.Length);

                return returnBytes;
            }
        }

        /// <summary>
        /// XML Serialize property for the ANDD reserved bytes as a hex string.
        /// </summary>
        [XmlElement(ElementName = "Reserved")]
        public string ReservedAnddInHex
        {
            get
            {
                return AcpiTable.BytesToString(this.Reserved);
            }
            set
            {
                // do nothing
            }
        }

        /// <summary>
        /// XML Serialize property for the ACPI device number in hex.
        /// </summary>
        [XmlElement(ElementName = "AcpiDeviceNumber")]
        public string AcpiDeviceNumberInHex
        {
            get
            {
                // Unpadded hex, e.g. 5 gives "5" and 26 gives "1A".
                return this.AcpiDeviceNumber.ToString("X");
            }
            set
            {
                // do nothing
            }
        }

        /// <summary>
        /// XML Serialize property for the ACPI object name converted to Ascii.
        /// </summary>
        [XmlElement(ElementName = "AcpiObjectName")]
        public string AcpiObjectNameInAscii
        {
            get
            {
                // The filter drops zero padding and markup characters, so a zero-terminated name
                // appears without its trailing zeros.
                var safeAsciiBytes = AcpiTable.RemoveInvalidXmlCharsFromByteArray(this.AcpiObjectName);
                try
                {
                    return System.Text.Encoding.ASCII.GetString(safeAsciiBytes);
                }
                catch
                {
                    return "";
                }
            }
            set
            {
                // do nothing
            }
        }
       
    }
}
