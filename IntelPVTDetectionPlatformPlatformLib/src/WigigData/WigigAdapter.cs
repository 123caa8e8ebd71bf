/*
 * Describes the WiGig adapter found on the platform: its PCI device and subsystem IDs, its
 * description and its driver version. A default adapter (IDs 0, empty strings) means none was
 * found; NIC checks Device != 0. The values are XML attributes, so the dump's WigigAdapter element
 * loads back as simulation input.
 */
using System.Xml.Serialization;

namespace Intel.PVT.Detection.Platform.PlatformLib.WigigData
{
    public class WigigAdapter
    {
        public WigigAdapter()
            : this(0, 0, string.Empty, string.Empty)
        {
        }

        public WigigAdapter(ushort device, ushort subFunction, string description, string driverVersion)
        {
            Device = device;
            SubFunction = subFunction;
            Description = description;
            DriverVersion = driverVersion;
        }

        [XmlAttribute("Device")]
        public ushort Device { get; set; }

        /// <summary>
        /// The PCI subsystem ID.
        /// </summary>
        [XmlAttribute("SubFunction")]
        public ushort SubFunction { get; set; }

        [XmlAttribute("Description")]
        public string Description { get; set; }

        [XmlAttribute("DriverVersion")]
        public string DriverVersion { get; set; }
    }
}
