/*
 * Wraps the raw bytes of one ACPI firmware table and reads the standard header fields at fixed
 * offsets, each getter returning 0 or an empty array when the buffer is too short. WriteXml writes
 * a TableName attribute, any attributes a subclass adds, and a Data element built by TableData;
 * for a DMAR table it also adds a DMAR_Decoded section built from a DmarTable and its parsed
 * remapping structures. ReadXml restores the name and the bytes. AcpiTableFactory picks a subclass
 * by the four-character signature. The static byte filters keep text attributes XML-safe and are
 * shared with remapping structures such as Andd.
 */
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Intel.PVT.Detection.Platform.PlatformLib.Acpi
{
    public class AcpiTable : IXmlSerializable
    {
        /// <summary>
        /// Header layout in bytes: signature 0-3, length 4-7, revision 8, checksum 9, OEMID 10-15,
        /// OEM table id 16-23, OEM revision 24-27, creator id 28-31, creator revision 32-35.
        /// </summary>
        protected const int ACPI_STRUCT_OFFSET_SIG = 0;
        protected const int ACPI_STRUCT_OFFSET_LENGTH = 4;
        protected const int ACPI_STRUCT_OFFSET_REVNUM = 8;
        protected const int ACPI_STRUCT_OFFSET_CHECKSUM = 9;
        protected const int ACPI_STRUCT_OFFSET_OEMID = 10;
        protected const int ACPI_STRUCT_OFFSET_OEM_TABLEID = 16;
        protected const int ACPI_STRUCT_OFFSET_OEMREV = 24;
        protected const int ACPI_STRUCT_OFFSET_CREATORID = 28;
        protected const int ACPI_STRUCT_OFFSET_CREATORREV = 32;

        protected const int SIGNATURE_LENGTH = 4;
        protected const int OEMID_LENGTH = 6;


        /// <summary>
        /// Not serialized directly; the bytes travel inside the Data element through TableData.
        /// </summary>
        [XmlIgnore]
        public byte[] RawBytes { get; set; }

        public AcpiTable()
        {
            RawBytes = new byte[0];
        }

        public AcpiTable(byte[] rawData)
        {
            // A null buffer becomes an empty array, so every header getter returns its default
            // instead of throwing.
            RawBytes = rawData ?? new byte[0];
        }

        [XmlAttribute("TableName")]
        public string TableName { get; set; }

        public byte[] Signature
        {
            get
            {
                // Returns a new four-byte copy, so changes to the result do not reach RawBytes.
                if (RawBytes == null || RawBytes.Length < SIGNATURE_LENGTH + 1)
                    return new byte[0];

                byte[] returnBytes = new byte[SIGNATURE_LENGTH];
                Array.ConstrainedCopy(RawBytes, ACPI_STRUCT_OFFSET_SIG, returnBytes, 0, returnBytes.Length);
                return returnBytes;
            }
        }

        public uint Length
        {
            get
            {
                if (RawBytes == null || RawBytes.Length < ACPI_STRUCT_OFFSET_REVNUM + 1)
                    return 0;

                // BitConverter uses the machine's byte order, which is little-endian on x86 and
                // x64, matching ACPI's byte order.
                return BitConverter.ToUInt32(RawBytes, ACPI_STRUCT_OFFSET_LENGTH);
            }
        }

        public byte Revision
        {
            get
            {
                if (RawBytes == null || RawBytes.Length < ACPI_STRUCT_OFFSET_REVNUM + 1)
                    return 0;

                return RawBytes[ACPI_STRUCT_OFFSET_REVNUM];
            }
        }

        public byte Checksum
        {
            get
            {
                // At least ten bytes are required, so index 9 is in range.
                if (RawBytes == null || RawBytes.Length < ACPI_STRUCT_OFFSET_OEMID)
                    return 0;

                return RawBytes[ACPI_STRUCT_OFFSET_CHECKSUM];
            }
        }

        public byte[] Oemid
        {
            get
            {
                if (RawBytes == null || RawBytes.Length < ACPI_STRUCT_OFFSET_OEMID + OEMID_LENGTH + 1)
                    return new byte[0];

                byte[] returnBytes = new byte[OEMID_LENGTH];
                Array.ConstrainedCopy(RawBytes, ACPI_STRUCT_OFFSET_OEMID, returnBytes, 0, returnBytes.Length);
                return returnBytes;
            }
        }

        public ulong OemTableId
        {
            get
            {
                if (RawBytes == null || RawBytes.Length < ACPI_STRUCT_OFFSET_OEM_TABLEID + sizeof(ulong) + 1)
                    return 0;

                // Read as one 8-byte integer; WriteDmarHeader turns it back into bytes to show it
                // as text.
                return BitConverter.ToUInt64(RawBytes, ACPI_STRUCT_OFFSET_OEM_TABLEID);
            }
        }

        public uint OemRevision
        {
            get
            {
                if (RawBytes == null || RawBytes.Length < ACPI_STRUCT_OFFSET_OEMREV + sizeof(uint) + 1)
                    return 0;

                return BitConverter.ToUInt32(RawBytes, ACPI_STRUCT_OFFSET_OEMREV);
            }
        }

        public uint CreatorId
        {
            get
            {
                if (RawBytes == null || RawBytes.Length < ACPI_STRUCT_OFFSET_CREATORID + sizeof(uint) + 1)
                    return 0;

                return BitConverter.ToUInt32(RawBytes, ACPI_STRUCT_OFFSET_CREATORID);
            }
        }

        public uint CreatorRevision
        {
            get
            {
                if (RawBytes == null || RawBytes.Length < ACPI_STRUCT_OFFSET_CREATORREV + sizeof(uint) + 1)
                    return 0;

                return BitConverter.ToUInt32(RawBytes, ACPI_STRUCT_OFFSET_CREATORREV);
            }
        }

        /// <summary>
        /// Valid when all Length bytes sum to zero modulo 256, e.g. bytes summing to 0x300 wrap to
        /// 0x00 and pass.
        /// </summary>
        [XmlIgnore]
        public bool IsChecksumValid
        {
            get
            {
                if (RawBytes == null || RawBytes.Length < ACPI_STRUCT_OFFSET_OEMID)
                    return false;

                return CalcChecksum() == 0;
            }
        }


        private byte CalcChecksum()
        {
            byte cs = 0;
            // Sum all bytes of the table; a valid table sums to 0x00
            for (var x = 0; x < Length; ++x)
            {
                // Byte addition wraps in the default unchecked context, e.g. 0xFF + 0x02 leaves
                // 0x01.
                cs += RawBytes[x];
            }
            return cs;
        }

        /// <summary>
        /// Gets the raw bytes as a comma separated list of hex values.
        /// </summary>
        /// <returns>The string</returns>
        public string ToString()
        {
            if (RawBytes == null)
                return string.Empty;

            // BitConverter gives "41-0B" for {0x41, 0x0B}; replacing each dash produces "0x41,
            // 0x0B".
            return "0x" + BitConverter.ToString(RawBytes).Replace("-", ", 0x");
        }


        /// <summary>
        /// Set the attribute in this function on the XML write of each inheriting table
        /// </summary>
        protected virtual void WriteCustomAttributes(XmlWriter writer)
        {

        }

        #region XML Serialization Methods

        /// <summary>
        /// Get the xml schema for serialize/deserialize (This method is required by IXmlSerializable interface. Implemented from interface).
        /// </summary>
        public XmlSchema GetSchema()
        {
            // No schema is provided, which is the usual IXmlSerializable answer.
            return null;
        }


        public void ReadXml(XmlReader reader)
        {
            // The attribute has to be read before ReadToFollowing moves the reader away from the
            // table element.
            TableName = reader["TableName"];
            reader.ReadToFollowing("Data");
            // TableData receives the current bytes and reads the Data element, and its Bytes then
            // replace RawBytes.
            TableData data = new TableData(RawBytes);
            data.ReadXml(reader);
            RawBytes = data.Bytes;
        }

        public void WriteXml(XmlWriter writer)
        {
            // XmlWriter accepts attributes only before child content, so the name and the subclass
            // attributes are written before the Data element.
            writer.WriteAttributeString("TableName", TableName);
            WriteCustomAttributes(writer);
            writer.WriteStartElement("Data");
           
            TableData tableData = new TableData(RawBytes);
            tableData.WriteXml(writer);
            writer.WriteEndElement();
            // Decoding errors are logged and swallowed, so the raw Data element is still written
            // for a DMAR table that does not decode.
            if(TableName == "DMAR")
            {
                try
                {
                    WriteDmarDecoded(writer);
                }
                catch(Exception ex)
                {
                    Logger.Write(string.Format("Exception occurred adding the DMAR Decoded section to the platformDump, Error {0}", ex.Message), "AcpiTables");
                }
            }
            
        }

        private void WriteDmarDecoded(XmlWriter writer)
        {
            DmarTable dmarTable = new DmarTable(this.RawBytes);
            // The remapping structures must be parsed before RemappingStructures is read below.
            dmarTable.ParseRemappingStructures();
            
            writer.WriteStartElement("DMAR_Decoded");
            WriteDmarHeader(writer, dmarTable);
            WriteRemappingStructures(writer, dmarTable);
            writer.WriteEndElement();
        }

        private void WriteRemappingStructures(XmlWriter writer, DmarTable dmarTable)
        {
            writer.WriteStartElement("RemappingStructures");
            
            foreach (var t in dmarTable.RemappingStructures)
            {
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // An empty prefix mapped to an empty namespace keeps XmlSerializer from adding xsi
                // and xsd declarations to every structure element.
                ns.Add("", "");
                // Built for the runtime type, so the subclass's XmlRoot name, e.g. ANDD, becomes
                // the element name.
                XmlSerializer xmlSerializer = new XmlSerializer(t.GetType());
                try
                {
                    xmlSerializer.Serialize(writer, t, ns);
                }
                catch(Exception exception)
                {
                    Logger.Write(string.Format("Serialization Exception occurred adding a {1} remapping structure to the DMAR Decoded, Error {0}", exception.Message, t.StructureType), "WriteRemappingStructures");
                    // Stops at the first structure that fails, leaving the ones already written in
                    // place.
                    break;
                }
            }
            writer.WriteEndElement();
        }

        private void WriteDmarHeader(XmlWriter writer, DmarTable dmarTable)
        {
            writer.WriteStartElement("Header");

            writer.WriteStartElement("TableSignature");
            writer.WriteAttributeString("Bytes", BytesToString(dmarTable.Signature));
            // "Bytes" shows every byte in hex, while "Ascii" keeps only the bytes that survive the
            // filter, so the two can differ in length.
            var tableSignature = RemoveInvalidXmlCharsFromByteArray(dmarTable.Signature);
            writer.WriteAttributeString("Ascii", Encoding.ASCII.GetString(tableSignature));
            writer.WriteEndElement();

            writer.WriteStartElement("Length");
            // "X" gives hex without padding, e.g. a length of 136 is written as "88" beside "136".
            writer.WriteAttributeString("ValueInHex", $"{dmarTable.Length:X}");
            writer.WriteAttributeString("ValueInDecimal", dmarTable.Length.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement("Revision");
            writer.WriteAttributeString("ValueInHex", $"{dmarTable.Revision:X}");
            writer.WriteAttributeString("ValueInDecimal", dmarTable.Revision.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement("Checksum");
            writer.WriteAttributeString("ValueInHex", $"{dmarTable.Checksum:X}");
            writer.WriteAttributeString("ValueInDecimal", dmarTable.Checksum.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement("OEMID");
            var oemIdAscii = RemoveInvalidXmlCharsFromByteArray(dmarTable.Oemid);
            writer.WriteAttributeString("Bytes", BytesToString(dmarTable.Oemid));
            writer.WriteAttributeString("Ascii", Encoding.ASCII.GetString(oemIdAscii));
            writer.WriteEndElement();

            writer.WriteStartElement("OEMTableID");
            // Splits the 8-byte integer back into its bytes in memory order so they can be shown
            // as hex and as text.
            var oemTableID = BitConverter.GetBytes(dmarTable.OemTableId);
            var oemTableID_Ascii = RemoveInvalidXmlCharsFromByteArray(oemTableID);
            writer.WriteAttributeString("Bytes", BytesToString(oemTableID));
            writer.WriteAttributeString("Ascii", Encoding.ASCII.GetString(oemTableID_Ascii));
            writer.WriteEndElement();

            writer.WriteStartElement("OEMRevision");
            writer.WriteAttributeString("ValueInHex", $"{dmarTable.OemRevision:X}");
            writer.WriteAttributeString("ValueInDecimal", dmarTable.OemRevision.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement("CreatorID");
            var creatorID = BitConverter.GetBytes(dmarTable.CreatorId);
            var creatorID_Ascii = RemoveInvalidXmlCharsFromByteArray(creatorID);
            writer.WriteAttributeString("Bytes", BytesToString(creatorID));
            writer.WriteAttributeString("Ascii", Encoding.ASCII.GetString(creatorID_Ascii));
            writer.WriteEndElement();

            writer.WriteStartElement("CreatorRevision");
            writer.WriteAttributeString("ValueInHex", $"{dmarTable.CreatorRevision:X}");
            writer.WriteAttributeString("ValueInDecimal", dmarTable.CreatorRevision.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement("HostAddressWidth");
            writer.WriteAttributeString("ValueInHex", $"{dmarTable.HostAddressWidth:X}");
            // Written as the value plus one, e.g. a stored 0x26 gives "26" in hex and "39" here.
            writer.WriteAttributeString("ValueInDecimalPlusOne", Convert.ToUInt32(dmarTable.HostAddressWidth + 1).ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement("Flags");
            writer.WriteAttributeString("ValueInHex", $"{dmarTable.Flags:X}");
            writer.WriteAttributeString("FlagsMeaning", dmarTable.GetDmarFlagsMeaning());
            writer.WriteEndElement();

            writer.WriteStartElement("Reserved");
            writer.WriteAttributeString("Bytes", BytesToString(dmarTable.Reserved));
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Removes any character that is not printable ASCII or that must be escaped in XML from a byte array.
        /// </summary>
        public static byte[] RemoveInvalidXmlCharsFromByteArray(byte[] byteArray)
        {
            // Filtered bytes are removed rather than replaced, so the result can be shorter, e.g.
            // {0x41, 0x00, 0x3C, 0x42} gives "AB".
            var byteList = new List<byte>(byteArray);
            byteList.RemoveAll(b => IsIllegalXmlCharacter(b));
            return byteList.ToArray();
        } // end of RemoveInvalidXmlCharsFromByteArray()


        /// <summary>
        /// Gets a boolean that checks if the byte is not printable ASCII or must be escaped in XML.
        /// </summary>
        /// <param name="b">The character to verify</param>
        /// <returns>true if the byte is an illegal character in XML</returns>
        private static bool IsIllegalXmlCharacter(byte b)
        {
            if (b == 0x22) // "
                return true;

            if (b == 0x27) // '
                return true;

            if (b == 0x26)  // &
                return true;

            if (b == 0x3C) // <
                return true;

            if (b == 0x3E) // >
                return true;

            // Beyond the five markup characters, only printable ASCII from 0x20 to 0x7E is kept.
            return (b < (byte)32 || b > (byte)126);
        }


        /// <summary>
        /// Replaces invalid characters from a byte array with a defined char (to avoid
        /// converting a byte[] into a string). There are certain exceptions we won't replace,
        /// such as 0x00, because that can indicated the end of string in a fixed-length byte[]
        /// </summary>
        public static byte[] ReplaceInvalidXmlCharsExceptNullFromByteArray(byte[] byteArray)
        {
            // Works on a copy of the same length, so positions are kept, e.g. {0x41, 0x3C, 0x00}
            // becomes {0x41, 0x3F, 0x00}.
            byte[] cleanedByteArray = new byte[byteArray.Length];
            Array.Copy(byteArray, cleanedByteArray, byteArray.Length);
            for (int i = 0; i < cleanedByteArray.Length; i++)
            {
                if (IsIllegalXmlCharacterExceptNull(cleanedByteArray[i]))
                    cleanedByteArray[i] = 0x3f; // ascii character '?'
            }
            return cleanedByteArray;
        }

        /// <summary>
        /// Gets a boolean that checks if the byte, other than 0x00, is not printable ASCII or must be escaped in XML.
        /// </summary>
        private static bool IsIllegalXmlCharacterExceptNull(byte b)
        {
            // Zero bytes are left in place, so a terminator in a fixed-length field keeps its
            // position.
            if (b == 0x00) // null
                return false;

            if (b == 0x22) // "
                return true;

            if (b == 0x27) // '
                return true;

            if (b == 0x26)  // &
                return true;

            if (b == 0x3C) // <
                return true;

            if (b == 0x3E) // >
                return true;

            return (b < (byte)32 || b > (byte)126);
        }

        public static string BytesToString(byte[] bytes)
        {
           // Space-separated uppercase hex, e.g. {0x01, 0xAB} gives "01 AB".
           return BitConverter.ToString(bytes).Replace("-", " ");
        }

        #endregion
    }

    [XmlRoot("AcpiTable")]
    public class AcpiTableFactory
    {
        public static AcpiTable CreateTable(string signature, byte[] data)
        {
            // The signature has to match exactly, including case and the "!" in "ASF!"; each known
            // subclass is built from the same bytes and sets its own TableName.
            switch (signature)
            {
                case "TCPA":
                    return new TcpaTable(data);
                case "DMAR":
                    return new DmarTable(data);
                case "APIC":
                    return new ApicTable(data);
                case "FADT":
                    return new FadtTable(data);
                case "MCFG":
                    return new McfgTable(data);
                case "ASF!":
                    return new AsfTable(data);
                case "FPDT":
                    return new FpdtTable(data);
                case "DSDT":
                    return new DsdtTable(data);
                case "SSDT":
                    return new SsdtTable(data);
                default:
                    // Unknown signatures get a plain table that takes the signature as its name,
                    // so it is still written with its raw bytes.
                    return new AcpiTable(data) {TableName = signature};
            }
        }
    }
}
