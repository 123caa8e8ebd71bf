/*
 * Holds one captured I/O port reading (address, value, register name and width) and moves it to
 * and from XML for simulation input and dumps. WriteXml writes a whole element named IoRead_8 or
 * IoRead_32 according to the width. ReadXml reads only the attributes of the element the reader is
 * on and sets Type from that element's name.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Intel.PVT.Detection
{
    public class IoRead : IXmlSerializable
    {
        public enum IoDataType : uint
        {
            IoRead_8 = 0x0,
            IoRead_32 = 0x1,
        };

        public const uint OFFSET_TCO1_CNT = 0x68;
        public const uint OFFSET_TCO1_CNT_SUNRISE_POINT = 0x08;
        public const uint OFFSET_SMI_EN = 0x30;

        [XmlAttribute(AttributeName = "Address")]
        public ulong Address { get; set; }
        [XmlAttribute(AttributeName = "RegisterName")]
        public string RegisterName { get; set; }
        [XmlAttribute(AttributeName = "Value")]
        public ulong Value { get; set; }
        [XmlAttribute(AttributeName = "Is8Bit")]
        public bool Is8Bit { get; set; }
        [XmlAttribute(AttributeName = "Type")]
        public IoDataType Type { get; set; }

        public IoRead()
        {
        }

        public IoRead(ulong address, ulong value, string name, bool is8Bit)
        {
            Address = address;
            RegisterName = name;
            Value = value;
            Is8Bit = is8Bit;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Address and Value are hexadecimal without a prefix, and a missing one reads as 0.
            Address = System.Convert.ToUInt64(reader["Address"], 16);
            // Name is tried first, and RegisterName is used only when Name is absent.
            RegisterName = reader["Name"] ?? reader["RegisterName"];
            Value = System.Convert.ToUInt64(reader["Value"], 16);

            // Any other element name leaves Type unchanged, which is IoRead_8 for a new instance.
            switch (reader.Name)
            {
                case "IoRead_8":
                    Type = IoDataType.IoRead_8;
                    Is8Bit = true;
                    break;

                case "IoRead_32":
                    Type = IoDataType.IoRead_32;
                    Is8Bit = false;
                    break;
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(Is8Bit ? "IoRead_8" : "IoRead_32");
            writer.WriteAttributeString("Address", Address.ToString("X"));
            writer.WriteAttributeString("Value", Value.ToString("X"));
            writer.WriteAttributeString("Name", RegisterName);
            // ReadFromHardware marks addresses that the simulation input had no value for, so
            // their reads went to the hardware.
            if (DetectionEngine.IoReadApi is IoReadSim && !((IoReadSim)DetectionEngine.IoReadApi).IsPresentInSimulationInput(Address))
            {
                writer.WriteAttributeString("ReadFromHardware", "true");
            }
            writer.WriteEndElement();
        }
    }
}
