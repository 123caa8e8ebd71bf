/*
 * Holds recorded touch and docking metrics as the simulator reads them. Three values are stored as
 * numbers and round-trip through hex string attributes, while the touch-point count is a plain
 * decimal attribute.
 */
namespace Intel.PVT.Detection
{
    using System;
    using System.Xml.Serialization;

    public class SystemMetricsInfo
    {
        [XmlIgnore]
        public byte DigitizerCapabilitiesBitField;

        [XmlAttribute(AttributeName = "DigitizerCapabilities")]
        public string DigitizerCapabilities
        {
            get
            {
                return DigitizerCapabilitiesBitField.ToString("x").ToUpper();
            }
            set
            {
                DigitizerCapabilitiesBitField = Convert.ToByte(value, 16);
            }
        }

        /// <summary>
        /// Serialized as an ordinary decimal attribute, unlike the hex-encoded values around it.
        /// </summary>
        [XmlAttribute(AttributeName = "MaxDigitizerTouchPoints")]
        public int MaxDigitizerTouchPoints { get; set; }

        [XmlIgnore]
        public int SlateClamshellStatusVal;

        [XmlAttribute(AttributeName = "SlateClamshellStatus")]
        public string SlateClamshellStatus
        {
            get
            {
                return SlateClamshellStatusVal.ToString("x").ToUpper();
            }
            set
            {
                // Convert.ToInt32 with base 16 reads eight digits as two's complement, so
                // "FFFFFFFF" gives -1, and -1 is written back as "FFFFFFFF"; "1" gives 1.
                SlateClamshellStatusVal = Convert.ToInt32(value, 16);
            }
        }

        [XmlIgnore]
        public int SystemDockStatusVal;

        [XmlAttribute(AttributeName = "SystemDockStatus")]
        public string SystemDockStatus
        {
            get
            {
                return SystemDockStatusVal.ToString("x").ToUpper();
            }
            set
            {
                SystemDockStatusVal = Convert.ToInt32(value, 16);
            }
        }
    }
}
