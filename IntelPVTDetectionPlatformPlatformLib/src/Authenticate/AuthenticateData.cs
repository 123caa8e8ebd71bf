/*
 * Holds the results of the platform security checks (four text flags and a 32-bit capability mask)
 * and writes them as attributes of a single XML element through IXmlSerializable. The type can be
 * built empty or with all five values. WriteXml prints the mask as eight hex digits and ReadXml
 * parses it back in base 16, so a change to either format must be made in both. ReadXml takes only
 * the element's attributes and then calls Read once to move past the element.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Intel.PVT.Detection.Platform.PlatformLib.Authenticate
{
    /// <summary>
    /// This class is used to XML Serialize current/live authenticate data on the platform.
    /// The JHI.dll and IPT.dll file names are known to all and so they are not serialized.
    /// If other technologies other than BPET need the file names and version of those files,
    /// the file name and the SDK version can be moved from PlatformCpu to this class's
    /// XML.
    /// </summary>
    public class AuthenticateData : IXmlSerializable
    {

        /// <summary>
        /// These names are used both by the XmlAttribute markers below and by the hand-written
        /// ReadXml and WriteXml, so renaming one constant renames the attribute on both paths.
        /// </summary>
        private const string DAL_ENABLED_ATTRIBUTE = "DalEnabled";
        private const string JHI_ENABLED_ATTRIBUTE = "JhiEnabled";
        private const string PTD_ENABLED_ATTRIBUTE = "PtdEnabled";
        private const string TLS_ENABLED_IN_ME_ATTRIBUTE = "TlsEnabledInMe";
        private const string ME_CAPABILITIES_ATTRIBUTE = "MeCapabilities";

        [XmlAttribute(AttributeName = DAL_ENABLED_ATTRIBUTE)]
        public string DalEnabled { get; set; }

        [XmlAttribute(AttributeName = JHI_ENABLED_ATTRIBUTE)]
        public string JhiEnabled { get; set; }

        [XmlAttribute(AttributeName = PTD_ENABLED_ATTRIBUTE)]
        public string PtdEnabled { get; set; }

        [XmlAttribute(AttributeName = TLS_ENABLED_IN_ME_ATTRIBUTE)]
        public string TlsEnabledInMe { get; set; }

        /// <summary>
        /// A public field rather than a property, but WriteXml and ReadXml handle it explicitly
        /// like the other four values.
        /// </summary>
        [XmlAttribute(AttributeName = ME_CAPABILITIES_ATTRIBUTE)]
        public uint MeCapabilities;

        public AuthenticateData()
        {
            // XmlSerializer needs this parameterless constructor; it starts with empty flags and a
            // zero mask.
            Init(string.Empty, string.Empty, string.Empty, string.Empty, 0);
        }

        /// <summary>
        /// Initializes the data.
        /// </summary>
        public AuthenticateData(string dalEnabled, string jhiEnabled, string ptdEnabled, string tlsEnabledInMe, uint meCapabilites)
        {
            Init(dalEnabled, jhiEnabled, ptdEnabled, tlsEnabledInMe, meCapabilites);
        }

        /// <summary>
        /// Initializes all member variables.
        /// </summary>
        private void Init(string dalEnabled, string jhiEnabled, string ptdEnabled, string tlsEnabledInMe, uint meCapabilities)
        {
            DalEnabled = dalEnabled;
            JhiEnabled = jhiEnabled;
            PtdEnabled = ptdEnabled;
            TlsEnabledInMe = tlsEnabledInMe;
            MeCapabilities = meCapabilities;
        }

        /// <summary>
        /// Get the xml schema for serialize/deserialize (This method is required by IXmlSerializable interface. Implemented from interface).
        /// </summary>
        public XmlSchema GetSchema()
        {
            // Returning null is the usual IXmlSerializable answer when no schema is provided.
            return null;
        }

        /// <summary>
        /// Reads the XML for deserialization (This method is required by IXmlSerializable interface. Implemented from interface).
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // The reader indexer returns null for an attribute that is absent, so a missing flag
            // is read back as null, not as an empty string.
            DalEnabled = reader[DAL_ENABLED_ATTRIBUTE];
            JhiEnabled = reader[JHI_ENABLED_ATTRIBUTE];
            PtdEnabled = reader[PTD_ENABLED_ATTRIBUTE];
            TlsEnabledInMe = reader[TLS_ENABLED_IN_ME_ATTRIBUTE];
            string tmp = reader[ME_CAPABILITIES_ATTRIBUTE];
            // Parsed in base 16 to match the "X8" output of WriteXml, e.g. "00040000" becomes
            // 0x40000 (262144); a missing attribute gives 0, and text that is not hex throws
            // FormatException.
            MeCapabilities = Convert.ToUInt32(reader[ME_CAPABILITIES_ATTRIBUTE], 16); //This has to be in hex!!!
            reader.Read(); // reads the end tag so the reader advances to the next element
        }
        /// <summary>
        /// Writes the xml for serialization (This method is required by IXmlSerializable interface. Implemented from interface).
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString(DAL_ENABLED_ATTRIBUTE, DalEnabled);
            writer.WriteAttributeString(JHI_ENABLED_ATTRIBUTE, JhiEnabled);
            writer.WriteAttributeString(PTD_ENABLED_ATTRIBUTE, PtdEnabled);
            writer.WriteAttributeString(TLS_ENABLED_IN_ME_ATTRIBUTE, TlsEnabledInMe);
            // "X8" pads to eight uppercase hex digits with no 0x prefix, e.g. 0x40000 is written
            // as "00040000".
            writer.WriteAttributeString(ME_CAPABILITIES_ATTRIBUTE, MeCapabilities.ToString("X8").ToUpper());
        }
    }
}
