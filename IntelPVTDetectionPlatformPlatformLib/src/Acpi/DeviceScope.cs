/*
 * Decodes one device scope entry, a variable-length record that names a device by type,
 * enumeration ID, start bus and a path of bytes. RawBytes holds just this entry and OffsetInDmar
 * holds its position in the whole DMAR table; both are set by whoever builds the object. Every
 * getter reads RawBytes at a fixed offset and returns 0 or an empty array when the bytes are
 * missing. The decoded type name, a bus/device/function string and the DMAR offset are written as
 * XML attributes, and the raw fields as hex elements whose setters do nothing.
 */
using System;
using System.Xml.Serialization;

namespace Intel.PVT.Detection.Platform.PlatformLib.Acpi
{
    public class DeviceScope
    {
        public const int DEVICE_SCOPE_OFFSET_TYPE = 0;

        public const int DEVICE_SCOPE_OFFSET_LENGTH = 1;

        public const int DEVICE_SCOPE_OFFSET_RESERVED = 2;

        public const int DEVICE_SCOPE_OFFSET_ENUMERATION_ID = 4;

        public const int DEVICE_SCOPE_OFFSET_START_BUS_NUMBER = 5;

        public const int DEVICE_SCOPE_OFFSET_PATH = 6;

        /// <summary>
        /// Bytes of this entry only, with the type byte at index 0 and the path from index 6.
        /// </summary>
        [XmlIgnore]
        public byte[] RawBytes { get; set; }

        /// <summary>
        /// Absolute position of the entry in the DMAR table, written out in hex through
        /// HexOffsetInDmar.
        /// </summary>
        [XmlIgnore]
        public int OffsetInDmar { get; set; }

        public byte Type
        {
            get
            {
                if (RawBytes == null || RawBytes.Length < 1)
                {
                    return 0;
                }

                return RawBytes[DEVICE_SCOPE_OFFSET_TYPE];
            }
        }

        public byte Length
        {
            get
            {
                if (RawBytes == null || RawBytes.Length < 2)
                {
                    return 0;
                }

                return RawBytes[DEVICE_SCOPE_OFFSET_LENGTH];
            }
        }

        public UInt16 Reserved
        {
            get
            {
                // The guard requires 5 bytes, although the 16-bit read at offset 2 only reaches
                // index 3.
                if (RawBytes == null || RawBytes.Length < 5)
                {
                    return 0;
                }

                return BitConverter.ToUInt16(RawBytes, DEVICE_SCOPE_OFFSET_RESERVED);
            }
        }

        public byte EnumerationId
        {
            get
            {
                if (RawBytes == null || RawBytes.Length < 5)
                {
                    return 0;
                }

                return RawBytes[DEVICE_SCOPE_OFFSET_ENUMERATION_ID];
            }
        }

        public byte StartBusNumber
        {
            get
            {
                if (RawBytes == null || RawBytes.Length < 6)
                {
                    return 0;
                }

                return RawBytes[DEVICE_SCOPE_OFFSET_START_BUS_NUMBER];
            }
        }

        public byte[] Path
        {
            get
            {
                // The path is everything from index 6 to the end of RawBytes. A 10-byte entry
                // yields a 4-byte path, of which GetBdfString reads only the first two bytes.
                if (RawBytes == null || RawBytes.Length < DEVICE_SCOPE_OFFSET_PATH)
                {
                    return new byte[0];
                }

                int pathLength = RawBytes.Length - DEVICE_SCOPE_OFFSET_PATH;

                byte[] path = new byte[pathLength];
                Array.ConstrainedCopy(RawBytes, DEVICE_SCOPE_OFFSET_PATH, path, 0, pathLength);

                return path;
            }
        }

        [XmlAttribute(AttributeName = "BDF")]
        public string BdfDecoded
        {
            get
            {
                return this.GetBdfString();
            }

            set
            {
            }
        }

        [XmlAttribute(AttributeName = "Type")]
        public string TypeDecoded
        {
            get
            {
                return this.GetTypeName(this.Type);
            }

            set
            {
            }
        }

        [XmlAttribute]
        public string HexOffsetInDmar
        {
            get
            {
                return this.OffsetInDmar.ToString("X");
            }

            set
            {
            }
        }

        [XmlElement(ElementName = "RawBytes")]
        public string RawBytesInHexForDeviceScope
        {
            get
            {
                // The whole entry, formatted by AcpiTable.BytesToString for the RawBytes element.
                return AcpiTable.BytesToString(RawBytes);
            }

            set
            {
            }
        }

        [XmlElement(ElementName = "Type")]
        public string TypeInHex
        {
            get
            {
                return Type.ToString("X");
            }

            set
            {
            }
        }

        [XmlElement(ElementName = "Length")]
        public string LengthInHex
        {
            get
            {
                return Length.ToString("X");
            }

            set
            {
            }
        }

        [XmlElement(ElementName = "Reserved")]
        public string ReservedInHex
        {
            get
            {
                return Reserved.ToString("X");
            }

            set
            {
            }
        }

        [XmlElement(ElementName = "EnumerationId")]
        public string EnumerationIdInHex
        {
            get
            {
                return EnumerationId.ToString("X");
            }

            set
            {
            }
        }

        [XmlElement(ElementName = "StartBusNumber")]
        public string StartBusNumberIdInHex
        {
            get
            {
                return StartBusNumber.ToString("X");
            }

            set
            {
            }
        }

        [XmlElement(ElementName = "Path")]
        public string PathAsString
        {
            get
            {
                return AcpiTable.BytesToString(Path);
            }

            set
            {
            }
        }

        /// <summary>
        /// Maps type bytes 1 through 5 to readable names; 0 and anything above 5 fall to the
        /// default text.
        /// </summary>
        private string GetTypeName(byte type)
        {
            switch (type)
            {
                case 1:
                    return "PCI Endpoint Device";

                case 2:
                    return "PCI Sub-hierarchy";

                case 3:
                    return "IOAPIC";

                case 4:
                    return "MSI_CAPABLE_HPET";

                case 5:
                    return "ACPI_NAMESPACE_DEVICE";

                default:
                    return "Unkown";
            }
        }

        /// <summary>
        /// Builds a decimal "bus, device, function" string from StartBusNumber and the first two
        /// path bytes. For example, start bus 0 and path 1F 03 give "0, 31, 3". Later path bytes
        /// are ignored, and a path shorter than two bytes gives an empty string.
        /// </summary>
        private string GetBdfString()
        {
            if (this.Path.Length >= 2)
            {
                return this.StartBusNumber + ", " + this.Path[0] + ", " + this.Path[1];
            }

            return string.Empty;
        }
    }
}
