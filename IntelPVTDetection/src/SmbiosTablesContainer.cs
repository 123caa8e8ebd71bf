/*
 * Holds the SMBIOS section of the simulation input: the major and minor version plus the list of
 * SMBIOSTable entries, filled only through ReadXml, since writing is not supported. SmbiosApiSim
 * serves the versions and tables from this object, and DetectionEngine chooses simulated SMBIOS
 * only when the list has entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Intel.PVT.Detection;
using Intel.PVT.Detection.Platform.PlatformLib;

namespace Intel.PVT.Detection
{
    public class SmbiosTablesContainer : IXmlSerializable
    {
        public SmbiosTablesContainer()
        {
            // Starts with an empty list and version 0.0, so an input without SMBIOS tables leads
            // DetectionEngine to the hardware SMBIOS object.
            ListSmbiosTable = new List<SMBIOSTable>();
            MajorVersion = 0;
            MinorVersion = 0;
        }

        /// <summary>
        /// Property for xml attribute for a list of SMBIOS Table
        /// </summary>
        public List<SMBIOSTable> ListSmbiosTable { get; set; }

        /// <summary>
        /// Property for xml attribute for SMBIOS Table Major Version
        /// </summary>
        public byte MajorVersion { get; set; }

        /// <summary>
        /// Property for xml attribute for SMBIOS Table Minor Version
        /// </summary>
        public byte MinorVersion { get; set; }

        /// <summary>
        /// Overrides of IXmlSerializable, reads the SMBIOSTables element with its versions and tables
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(XmlReader reader)
        {
            // If the reader is not already on SMBIOSTables, it skips forward to the next such
            // element, and the attributes are read from wherever the reader then sits.
            if (reader.LocalName != "SMBIOSTables")
            {
                reader.ReadToFollowing("SMBIOSTables");
            }
            byte value;
            // A missing or unparsable version attribute, or a value above 255, leaves the version
            // as it was, 0 by default.
            if (byte.TryParse(reader["MajorVersion"], out value))
            {
                MajorVersion = value;
            }
            if (byte.TryParse(reader["MinorVersion"], out value))
            {
                MinorVersion = value;
            }

            // The element's own name is handed to the collection reader as the container name.
            ListSmbiosTable = PlatformDataSerializer.DeserializeCollection<SMBIOSTable>(reader, reader.LocalName);
        }

        /// <summary>
        /// Overrides of IXmlSerializable, write out impl is just for class integrity
        /// This will never be called.
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlWriter writer)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Because we are inheriting from IXmlSerializable should return a generated or static Xml Schema.
        /// Use XSDGenerator to generate this. 
        /// </summary>
        /// <returns></returns>
        public XmlSchema GetSchema() { return null; }
    }
}
