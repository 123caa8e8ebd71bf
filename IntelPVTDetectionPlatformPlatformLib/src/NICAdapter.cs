/*
 * Describes one network adapter and writes it to XML as attributes of a single element. Both
 * constructors go through Init, and the parameterless one lets XML serialization create the
 * object. ReadXml and WriteXml are paired by hand: the two numeric IDs are written as hex and
 * parsed back as hex, so they round-trip.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Intel.PVT.Detection.Platform.PlatformLib
{
    public class NICAdapter : IXmlSerializable
    {
        /// <summary>
        /// Zero IDs, empty strings, and the driver marked disabled.
        /// </summary>
        public NICAdapter()
        {
            Init((ushort)0, (ushort)0, string.Empty, false, string.Empty, string.Empty);
        }

        public NICAdapter(ushort device, ushort subFunction, string description, bool driverEnabled, string driverVersion, string macAddress)
        {
            Init(device, subFunction, description, driverEnabled, driverVersion, macAddress);
        }

        void Init(ushort device, ushort subFunction, string description, bool driverEnabled, string driverVersion, string macAddress)
        {
            this.Device = device;
            this.SubFunction = subFunction;
            this.Description = description;
            this.DriverEnabled = driverEnabled;
            this.DriverVersion = driverVersion;
            this.MACAddress = macAddress;
        }

        [XmlAttribute(AttributeName = "Device")] public UInt16 Device { get; set; }
        [XmlAttribute(AttributeName = "SubFunction")] public UInt16 SubFunction { get; set; }
        [XmlAttribute(AttributeName = "Description")] public string Description { get; set; }
        [XmlAttribute(AttributeName = "DriverEnabled")] public bool DriverEnabled { get; set; }
        [XmlAttribute(AttributeName = "DriverVersion")] public string DriverVersion { get; set; }
        [XmlAttribute(AttributeName = "MACAddress")] public string MACAddress { get; set; }

        public bool IsEmpty()
        {
            return ((this.Device == 0)
                && (this.SubFunction == 0)
                && (this.Description == string.Empty)
                && (this.MACAddress == string.Empty));
        }

        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// A missing attribute reads as null, which Convert turns into 0 for the IDs and false for
        /// DriverEnabled, while the string properties stay null. Only attributes of the current
        /// element are read.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            this.Device = Convert.ToUInt16(reader["Device"], 16);
            this.SubFunction = Convert.ToUInt16(reader["SubFunction"], 16);
            this.Description = reader["Description"];
            this.DriverEnabled = Convert.ToBoolean(reader["DriverEnabled"]);
            this.DriverVersion = reader["DriverVersion"];
            this.MACAddress = reader["MACAddress"];
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // Hex with no prefix or padding: 0x15B8 is written as "15B8", which matches the
            // base-16 parse in ReadXml.
            writer.WriteAttributeString("Device", this.Device.ToString("X"));
            writer.WriteAttributeString("SubFunction", this.SubFunction.ToString("X"));
            writer.WriteAttributeString("Description", this.Description);
            // Boolean.ToString gives "True" or "False", which Convert.ToBoolean accepts when
            // reading.
            writer.WriteAttributeString("DriverEnabled", this.DriverEnabled.ToString());
            writer.WriteAttributeString("DriverVersion", this.DriverVersion);
            writer.WriteAttributeString("MACAddress", this.MACAddress);
        }

        #endregion
    }
}
