/*
 * One result file of a test: its name (in a test list, relative to program data; in an export,
 * the full path it was read from) and whether the test may leave it out.
 */
using System.Xml.Serialization;

namespace Intel.PVT.ApplicationModel.ImportExport
{
    public class ResultFileInfo
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Optional")]
        public bool Optional { get; set; }
    }
}
