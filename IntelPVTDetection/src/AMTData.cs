/*
 * Records one management-engine command name, its status text and its command and response
 * buffers, and converts them to and from XML: name and status become attributes, the buffers
 * become CmdBuff and RspBuff child elements whose contents TableData reads and writes. Equality
 * compares all four parts, while hashing uses only the command name.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Intel.PVT.Detection
{
    public class AMTData : IXmlSerializable, IEquatable<AMTData>
    {
        [XmlAttribute(AttributeName = "CmdType")]
        public string CmdType { get; set; }

        [XmlAttribute(AttributeName = "Status")]
        public string Status { get; set; }

        [XmlAttribute(AttributeName = "CmdBuff")]
        public TableData CmdBuff { get; set; }

        [XmlAttribute(AttributeName = "RspBuff")]
        public TableData RspBuff { get; set; }

        /// <summary>
        /// IXmlSerializable needs a parameterless constructor; the empty buffers give ReadXml
        /// objects to fill.
        /// </summary>
        public AMTData()
        {
            CmdBuff = new TableData();
            RspBuff = new TableData();
        }

        public AMTData(string cmdType, TableData cmdBuff, TableData rspBuff, string status)
        {
            CmdType = cmdType;
            CmdBuff = cmdBuff;
            RspBuff = rspBuff;
            Status = status;
        }

        public XmlSchema GetSchema() { return null; }

        /// <summary>
        /// Attributes are read while the reader still sits on the outer element. Each
        /// ReadEndElement after a buffer's ReadXml closes that child, and the last one closes the
        /// outer element, so CmdBuff must come before RspBuff and TableData.ReadXml must leave the
        /// reader at the child's end tag or ReadEndElement throws.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            CmdType = reader["CmdType"];
            Status = reader["Status"];

            reader.ReadToFollowing("CmdBuff");
            CmdBuff.ReadXml(reader);
            reader.ReadEndElement();

            reader.ReadToFollowing("RspBuff");
            RspBuff.ReadXml(reader);
            reader.ReadEndElement();
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("CmdType", CmdType);
            writer.WriteAttributeString("Status", Status);

            writer.WriteStartElement("CmdBuff");
            CmdBuff.WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteStartElement("RspBuff");
            RspBuff.WriteXml(writer);
            writer.WriteEndElement();

        }

        public bool Equals(AMTData other)
        {
            return CmdType == other.CmdType && Status == other.Status &&
                   CmdBuff.Equals(other.CmdBuff) && RspBuff.Equals(other.RspBuff);
        }
        
        public override bool Equals(object obj)
        {
            return (obj != null) && (obj is AMTData) && Equals(obj as AMTData);
        }

        /// <summary>
        /// Hashing only CmdType stays consistent with Equals, because equal objects always share
        /// CmdType.
        /// </summary>
        public override int GetHashCode()
        {
            return CmdType.GetHashCode();
        }
    }
}
