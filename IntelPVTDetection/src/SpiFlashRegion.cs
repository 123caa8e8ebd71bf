/*
 * Holds one named block of recorded SPI flash bytes, such as an SFDP table or a descriptor
 * section, with an optional component number. The class writes its own XML form: Name and
 * Component are attributes of the element, and the bytes go into a child Data element that
 * TableData reads and writes.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Intel.PVT.Detection
{
    public class SpiFlashRegion : IXmlSerializable
    {
        private const string SPI_FLASH_XML_ELEMENT_NAME = "SPI_Flash";
        private const string COMPONENT_ATTRIBUTE_NAME = "Component";

        public SpiFlashRegion()
        {
            // Used by deserialization; Data must exist before ReadXml calls into it.
            Data = new TableData();
        }

        public SpiFlashRegion(string name, byte[] data, ulong? componentNumber = null)
        {
            Name = name;
            Data = new TableData(data);
            ComponentNumber = componentNumber;
        }

        public string Name { get; set; }
        public ulong? ComponentNumber { get; set; }
        public TableData Data { get; set; }
        public XmlSchema GetSchema() { return null; } 
        public void ReadXml(XmlReader reader)
        {
            Name = reader["Name"];
            // Convert.ToUInt64 with base 10 parses the decimal text written by WriteXml.
            ComponentNumber = reader[COMPONENT_ATTRIBUTE_NAME] == null ? (ulong?)null : Convert.ToUInt64(reader[COMPONENT_ATTRIBUTE_NAME], 10);
            reader.ReadToFollowing("Data");
            
            Data.ReadXml(reader);
            reader.ReadEndElement();  // Data table

            while (reader.NodeType != XmlNodeType.EndElement && reader.Name != SPI_FLASH_XML_ELEMENT_NAME)
            {
                reader.Read();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Name", Name);
            // Component is written only when set, so regions without a component number carry no
            // such attribute.
            if (ComponentNumber.HasValue)
            {
                writer.WriteAttributeString(COMPONENT_ATTRIBUTE_NAME, ComponentNumber.ToString());
            }

            writer.WriteStartElement("Data");
            // A table with no bytes gets Tabs cleared before it is written.
            if (Data.Bytes.Length == 0)
                Data.Tabs = "";
            Data.WriteXml(writer);

            writer.WriteEndElement();   // Data table
        }
    }
}
