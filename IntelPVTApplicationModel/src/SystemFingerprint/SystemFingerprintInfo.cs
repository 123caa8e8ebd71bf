/*
 * A system fingerprint: what identified the machine when a test ran or when the user looked at
 * its system information (the system, board, BIOS, processor and operating system as the
 * detection code reads them), with the tool that took it. Kept beside a result as
 * <result>.fp.xml and turned into HTML by FingerprintTransformer.xslt:
 *
 *   <SystemFingerprint Name="Overall" CreationDate="..." AppName="..." AppVersion="4.1.0.12" SimulationFile="...">
 *     <Item Category="System" Name="Manufacturer" Value="Intel" />
 *     ...
 *   </SystemFingerprint>
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Intel.PVT.Common;

namespace Intel.PVT.ApplicationModel.SystemFingerprint
{
    [XmlRoot("SystemFingerprint")]
    public class SystemFingerprintInfo : Serializeable
    {
        public SystemFingerprintInfo()
        {
            Items = new List<SystemFingerprintItem>();
        }

        /// <summary>
        /// What the fingerprint was taken for: a test's name, or "Local Host Fp Info".
        /// </summary>
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("CreationDate")]
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// The tool that took the fingerprint with a test's result, and its version.
        /// </summary>
        [XmlAttribute("AppName")]
        public string AppName { get; set; }

        [XmlAttribute("AppVersion")]
        public string AppVersion { get; set; }

        /// <summary>
        /// The simulation file the values were read from; absent when they are the machine's own.
        /// </summary>
        [XmlAttribute("SimulationFile")]
        public string SimulationFile { get; set; }

        [XmlElement("Item")]
        public List<SystemFingerprintItem> Items { get; set; }
    }

    /// <summary>
    /// One value of a fingerprint; "Not available" when the detection code could not read it.
    /// </summary>
    public class SystemFingerprintItem
    {
        [XmlAttribute("Category")]
        public string Category { get; set; }

        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Value")]
        public string Value { get; set; }
    }
}
