/*
 * Describes the Intel Bluetooth adapter: whether its driver is enabled ("True"/"False" text, read
 * by NIC with Convert.ToBoolean), its description and its driver version. The values are XML
 * attributes, so the dump's BluetoothAdapterData element loads back as simulation input. A default
 * object has empty strings, which NIC reads as "not present".
 */
using System.Xml.Serialization;

namespace Intel.PVT.Detection.Platform.PlatformLib.Bluetooth
{
    public class BluetoothAdapterData
    {
        public BluetoothAdapterData()
            : this(string.Empty, string.Empty, string.Empty)
        {
        }

        public BluetoothAdapterData(string btEnabled, string description, string version)
        {
            BtEnabled = btEnabled;
            Description = description;
            Version = version;
        }

        [XmlAttribute("BtEnabled")]
        public string BtEnabled { get; set; }

        [XmlAttribute("Description")]
        public string Description { get; set; }

        [XmlAttribute("Version")]
        public string Version { get; set; }
    }
}
