/*
 * One Plug and Play device: its device instance ID, name, manufacturer and status, as Windows
 * reports them. The values are XML attributes, so the dump's PNP_INFO list loads back as
 * simulation input, where only DeviceId is used.
 */
using System.Xml.Serialization;

namespace Intel.PVT.Detection.Platform.PlatformLib
{
    public class PnPInfo
    {
        public PnPInfo()
        {
            DeviceId = string.Empty;
        }

        public PnPInfo(string deviceId, string name, string manufacturer, string status)
        {
            DeviceId = deviceId;
            Name = name;
            Manufacturer = manufacturer;
            Status = status;
        }

        /// <summary>
        /// Device instance ID, e.g. USB\VID_8087&amp;PID_0A2B\5&amp;1F2E3D4C&amp;0&amp;7.
        /// </summary>
        [XmlAttribute("DeviceId")]
        public string DeviceId { get; set; }

        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Manufacturer")]
        public string Manufacturer { get; set; }

        [XmlAttribute("Status")]
        public string Status { get; set; }
    }
}
