/*
 * Holds one platform's catalogue entry as XML attributes. Most of them are file names that other
 * code joins onto base paths: ConfigFile names the policy file read at load time, and TestListInfo
 * names the saved test list, alongside document and image names.
 */
using System.Xml.Serialization;
using System.Resources;
using Intel.PVT.Common;


namespace Intel.ConformanceApps.PVT
{
    public class Platform: Serializeable
    {
        [XmlAttribute()]
        public string Name { get; set; }

        [XmlAttribute()]
        public string CPU { get; set; }

        [XmlAttribute()]
        public string Chipset { get; set; }

        [XmlAttribute()]
        public string NIC { get; set; }

        [XmlAttribute()]
        public string Doc { get; set; }

        [XmlAttribute()]
        public string DocImg { get; set; }

        [XmlAttribute()]
        public string ConfigFile { get; set; }

        [XmlAttribute()]
        public string CheckListFile { get; set; }

        [XmlAttribute()]
        public string FAQDoc { get; set; }

        [XmlAttribute()]
        public string TechRefDoc { get; set; }

        [XmlAttribute()]
        public string TroubleshootDoc { get; set; }

        [XmlAttribute()]
        public string HWReference { get; set; }

        /// <summary>
        /// File name of this platform's test list, used both for the saved copy in program data and
        /// for the shipped template.
        /// </summary>
        [XmlAttribute()]
        public string TestListInfo { get; set; }

        [XmlAttribute()]
        public string DisplayInfoText { get; set; }

        [XmlAttribute()]
        public string SkipTestList { get; set; }

        [XmlAttribute()]
        public string TestFormsSpec { get; set; }

        [XmlAttribute()]
        public string InfoFile { get; set; }

        /// <summary>
        /// Key used to match platforms: brand selection and the saved test list both compare it
        /// ordinally.
        /// </summary>
        [XmlAttribute()]
        public string EL { get; set; }

        /// <summary>
        /// Not read from XML; ReadBrandData computes it from the platform's policy file.
        /// </summary>
        [XmlIgnore]
        public bool ProductionEnabled { get; set; }
    }

}
