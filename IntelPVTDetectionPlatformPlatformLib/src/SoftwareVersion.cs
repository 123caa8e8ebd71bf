/*
 * One software version entry: a Description that names what was measured (the key constants of
 * SoftwareVersionHw) and the Version text found. Both are XML attributes, so the entries of the
 * platform dump's Software_Versions list load back as simulation input.
 */
using System.Xml.Serialization;

namespace Intel.PVT.Detection.Platform.PlatformLib
{
    public class SoftwareVersion
    {
        public SoftwareVersion()
        {
        }

        public SoftwareVersion(string description, string version)
        {
            Description = description;
            Version = version;
        }

        [XmlAttribute("Description")]
        public string Description { get; set; }

        /// <summary>
        /// Null when the software was not found.
        /// </summary>
        [XmlAttribute("Version")]
        public string Version { get; set; }
    }
}
