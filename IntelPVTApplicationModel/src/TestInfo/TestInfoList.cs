/*
 * The test list of a platform: which tests the wizard shows for it and how far each has got. The
 * platform's list ships in the resources folder under the name its TestListInfo gives; once the
 * platform is chosen the wizard keeps its own copy in program data, and that file is what selects
 * the platform at the next start. The same format carries one test's outcome from an external
 * test program back to the wizard (<TestName>.xml, first entry). Read and written with
 * XmlSerializer:
 *
 *   <TestInfoList EL="42" Version="2" AppVersion="4.1.0.12">
 *     <TestInfo>
 *       <TestName>Overall</TestName>
 *       <Status>Not Run</Status>
 *       <XMLResultFile>BVTResult.xml</XMLResultFile>
 *       <ResultFiles><ResultFile Name="BVTResult.xml" Optional="false" /></ResultFiles>
 *       ...
 *     </TestInfo>
 *   </TestInfoList>
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Intel.PVT.Common;

namespace Intel.PVT.ApplicationModel.TestInfo
{
    [XmlRoot("TestInfoList")]
    public class TestInfoList : Serializeable
    {
        /// <summary>
        /// The platform's key (its evaluation level), compared ordinally with the brands' ELs.
        /// </summary>
        [XmlAttribute("EL")]
        public string EL { get; set; }

        /// <summary>
        /// Version of the list format; the wizard compares it with its TestListInfoVersion setting.
        /// </summary>
        [XmlAttribute("Version")]
        public string Version { get; set; }

        /// <summary>
        /// Version (major.minor.hotfix.build) of the tool that made the list from its template;
        /// the upgrade tells older and newer program data apart by it.
        /// </summary>
        [XmlAttribute("AppVersion")]
        public string AppVersion { get; set; }

        /// <summary>
        /// The tests, in the order the console shows them.
        /// </summary>
        [XmlElement("TestInfo")]
        public ObservableCollection<TestInfo> _testInfoList = new ObservableCollection<TestInfo>();
    }
}
