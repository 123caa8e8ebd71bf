/*
 * Holds one recorded TPM command and its reply, with the command type and a success flag, as
 * stored in simulation input. The class writes its own XML: CmdType and Success as attributes,
 * then CmdBuff and RspBuff child elements, each holding a TableData. ReadXml expects that same
 * order. Equality covers all four parts.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Intel.PVT.Common;

namespace Intel.PVT.Detection
{
    public class TPMData : IXmlSerializable, IEquatable<TPMData>
    {
        /// <summary>
        /// Deserialization needs both tables created before ReadXml fills them.
        /// </summary>
        public TPMData()
        {
            CmdBuff = new TableData();
            RspBuff = new TableData();
        }

        public TPMData(string cmdType, TableData cmdBuff, TableData rspBuff, string success)
        {
            CmdType = cmdType;
            CmdBuff = cmdBuff;
            RspBuff = rspBuff;
            Success = success;
        }

        [XmlAttribute(AttributeName = "CmdType")]
        public string CmdType { get; set; }


        [XmlAttribute(AttributeName = "Success")]
        public string Success { get; set; }

        [XmlAttribute(AttributeName = "CmdBuff")]
        public TableData CmdBuff { get; set; }

        [XmlAttribute(AttributeName = "RspBuff")]
        public TableData RspBuff { get; set; }


        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            CmdType = reader["CmdType"];
            Success = reader["Success"];

            reader.ReadToFollowing("CmdBuff");
            CmdBuff.ReadXml(reader);
            reader.ReadEndElement();  // CmdBuff

            reader.ReadToFollowing("RspBuff");
            RspBuff.ReadXml(reader);
            reader.ReadEndElement();  // RspBuff

            // Consumes the end tag of the record's own element, leaving the reader at the next
            // record.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("CmdType", CmdType);
            writer.WriteAttributeString("Success", Success);

            writer.WriteStartElement("CmdBuff");
            CmdBuff.WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteStartElement("RspBuff");
            RspBuff.WriteXml(writer);
            writer.WriteEndElement();
        }

        public bool Equals(TPMData other)
        {
            return CmdType == other.CmdType
                   && Success == other.Success
                   && CmdBuff.Equals(other.CmdBuff)
                   && RspBuff.Equals(other.RspBuff);
        }

        public override bool Equals(object obj)
        {
            return obj != null && (obj is TPMData) && Equals(obj as TPMData);
        }

        /// <summary>
        /// Hashes only CmdType, which equal records always share; records of one type collide in
        /// hash sets but are still told apart by Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return CmdType.GetHashCode();
        }
    }
}
