/*
 * Holds one battery's report as strings for XML output, with each property written as the
 * attribute named in its XmlAttribute. The constructors only copy their arguments through Init.
 */
namespace Intel.PVT.Detection.Platform.PlatformLib
{
    using System.Xml.Serialization;

    public class BatteryInfo
    {
        /// <summary>
        /// The parameterless constructor, which XmlSerializer needs, sets every property to an
        /// empty string rather than null.
        /// </summary>
        public BatteryInfo()
        {
            Init(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
        }

        public BatteryInfo(string exists, string description, string batteryCapacity,
                            string manufacturerName, string deviceName,
                                string batteryFullChargeCapacity)
        {
            Init(exists, description, batteryCapacity, manufacturerName,
                     deviceName, batteryFullChargeCapacity);
        }

        private void Init(string exists, string description, string batteryCapacity,
                                string manufacturerName, string deviceName,
                                      string batteryFullChargeCapacity)
        {
            Exists = exists;
            Description = description;
            // The batteryCapacity argument is stored as BatteryInfoData and written under that
            // attribute name.
            BatteryInfoData = batteryCapacity;
            BatteryManufacturerName = manufacturerName;
            BatteryDeviceName = deviceName;
            BatteryFullChargeCapacity = batteryFullChargeCapacity;
        }

        /// <summary>
        /// Holds the text "True" or "False" as set by the WMI reader, not a bool.
        /// </summary>
        [XmlAttribute(AttributeName = "Exists")]
        public string Exists { get; set; }

        [XmlAttribute(AttributeName = "Description")]
        public string Description { get; set; }

        [XmlAttribute(AttributeName = "BatteryInfoData")]
        public string BatteryInfoData { get; set; }

        [XmlAttribute(AttributeName = "BatteryFullChargeCapacity")]
        public string BatteryFullChargeCapacity { get; set; }

        [XmlAttribute(AttributeName = "ManufacturerName")]
        public string BatteryManufacturerName { get; set; }

        [XmlAttribute(AttributeName = "DeviceName")]
        public string BatteryDeviceName { get; set; }
        
    }
}
