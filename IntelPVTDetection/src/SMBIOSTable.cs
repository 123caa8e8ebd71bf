/*
 * Wraps one SMBIOS structure from the simulation XML. The bytes live in Data, and TableType is
 * copied from byte 0 of those bytes whenever data arrives through the constructor or ReadXml.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Intel.PVT.Detection;
using Intel.PVT.Detection.Platform.PlatformLib;


namespace Intel.PVT.Detection
{
    public class SMBIOSTable : IXmlSerializable
    {
        public TableData Data { get; set; }

        public byte TableType { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public SMBIOSTable()
        {
            // The parameterless constructor, which XML deserialization uses, leaves TableType at 0
            // until ReadXml fills it.
            Data = new TableData();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="data"></param>
        public SMBIOSTable(TableData data)
        {
            Data = data;
            // A byte array without elements throws here, because the type is taken from byte 0.
            TableType = data.Bytes[0];
        }


        /// <summary>
        /// Compares two tables by their table type
        /// </summary>
        public int CompareTo(SMBIOSTable other)
        {
            // Compares byte 0 of the data rather than TableType, so the two orderings agree only
            // while TableType still matches the bytes.
            return Data.Bytes[0].CompareTo(other.Data.Bytes[0]);
        }

        /// <summary>
        /// Because we are inheriting from IXmlSerializable should return a generated or static Xml Schema.
        /// Use XSDGenerator to generate this. 
        /// </summary>
        /// <returns></returns>
        public XmlSchema GetSchema() { return null; }

        #region IXmlSerializable Members

        /// <summary>
        /// Read Xml reads the value of the element into the values of this class
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(XmlReader reader)
        {
            // Moves forward to the next Data element wherever it is. The TableType attribute that
            // WriteXml writes is not read back; the type is always taken from the bytes.
            reader.ReadToFollowing("Data");
            Data.ReadXml(reader);
            TableType = Data.Bytes[0];
        }

        /// <summary>
        /// Overrides of IXmlSerializable, writes out SMBIOSTable as xml of the following structure
        /// <Data numBytes="46">2A 2E 37 2D 4C 43 04 02 03 01 05 04 06 84 B2 07 80 08 FF 09 FF 0A FF 0B 80 00 0C 80 00 0D 0E 0E 88 80 0F FF FF 00 21 00 00 40 0E 88 88 00 00 31 40</Data>
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("TableType", TableType.ToString());
            writer.WriteStartElement("Data");
            Data.WriteXml(writer);
            writer.WriteEndElement();
        }

        #endregion
    }
}
