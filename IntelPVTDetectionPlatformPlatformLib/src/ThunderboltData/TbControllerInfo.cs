/*
 * Holds the controller report and the power-up outcome. Every constructor fills the object through
 * one private Init, and the values are written as attributes of a single XML element. WriteXml
 * stores both IDs as hexadecimal text and ReadXml parses them back in base 16, so a written object
 * reads back with the same numbers.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Intel.PVT.Detection.Platform.PlatformLib.ThunderboltData
{
    public class TbControllerInfo : IXmlSerializable
    {

        #region Properties

        [XmlAttribute("PowerUpStatus")]
        public string PowerUpStatus { get; set; }

        [XmlAttribute("SkipThunderboltForcePower")]
        public bool IsThunderboltForcePowerSetToSkip { get; set; }

        [XmlAttribute("DeviceIDInfoOnly")]
        public ushort DeviceID { get; set; }

        [XmlAttribute("SubSystemIDInfoOnly")]
        public ushort SubSystemID { get; set; }

        [XmlAttribute("Description")]
        public string Description { get; set; }

        [XmlAttribute("DriverVersion")]
        public string DriverVersion { get; set; }

        #endregion

        #region C-tors
        public TbControllerInfo()
        {
            Init(string.Empty, false, 0,0,string.Empty, string.Empty);
        }

        public TbControllerInfo(string powerUpStatus, bool isThunderboltForcePowerSetToSkip)
        {
            Init(powerUpStatus, isThunderboltForcePowerSetToSkip, 0, 0, string.Empty, string.Empty);
        }

        public TbControllerInfo(string powerupStatus, bool isTbForcePowerSetToSkip, ushort deviceID, ushort subSystemID, string description, string driverVersion)
        {
            Init(powerupStatus, isTbForcePowerSetToSkip, deviceID, subSystemID, description, driverVersion);
        }

        #endregion

        #region Methods

        private void Init(string powerUpStatus, bool isTbForcePowerSetToSkip, ushort deviceID, ushort subSystemID, string description, string driverVersion)
        {
            PowerUpStatus = powerUpStatus;
            IsThunderboltForcePowerSetToSkip = isTbForcePowerSetToSkip;
            DeviceID = deviceID;
            SubSystemID = subSystemID;
            Description = description;
            DriverVersion = driverVersion;
        }

        /// <summary>
        /// True when both IDs are 0 and both strings are exactly empty. PowerUpStatus and the skip
        /// flag are ignored. A null Description or DriverVersion, as after reading an element
        /// without those attributes, makes it return false.
        /// </summary>
        public bool IsEmpty()
        {
            if (DeviceID == 0 && SubSystemID == 0 && Description == string.Empty && DriverVersion == string.Empty)
                return true;
            else
                return false;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// A missing attribute gives a null string, false for the flag and 0 for an ID, because
        /// Convert treats null input that way. The final Read moves the reader past this element so
        /// the caller continues after it.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            PowerUpStatus = reader["PowerUpStatus"];
            IsThunderboltForcePowerSetToSkip = System.Convert.ToBoolean(reader["SkipThunderboltForcePower"]);
            DeviceID = System.Convert.ToUInt16(reader["DeviceIDInfoOnly"], 16);
            SubSystemID = System.Convert.ToUInt16(reader["SubSystemIDInfoOnly"], 16);
            Description = reader["Description"];
            DriverVersion = reader["DriverVersion"];
            reader.Read();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("PowerUpStatus", PowerUpStatus);
            // Boolean.ToString writes "True" or "False", and Convert.ToBoolean accepts both when
            // reading.
            writer.WriteAttributeString("SkipThunderboltForcePower", IsThunderboltForcePowerSetToSkip.ToString());
            // Written as uppercase hex without a prefix. For example, 0x00FF is written "FF" and
            // ReadXml turns it back into 255.
            writer.WriteAttributeString("DeviceIDInfoOnly", DeviceID.ToString("X"));
            writer.WriteAttributeString("SubSystemIDInfoOnly", SubSystemID.ToString("X"));
            writer.WriteAttributeString("Description", Description);
            writer.WriteAttributeString("DriverVersion", DriverVersion);
        }
        #endregion
    }
}
