/*
 * The file a results export writes and a results import reads: the export's description, the
 * fingerprint taken with the result, and the result files themselves, by file name.
 *
 *   <TestResultExport>
 *     <ExportInfo> ... </ExportInfo>
 *     <SystemFingerprint ...> ... </SystemFingerprint>
 *     <ResultFiles><Attachment FileName="BVTResult.xml"><Content>...</Content></Attachment></ResultFiles>
 *   </TestResultExport>
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Intel.PVT.ApplicationModel.SystemFingerprint;
using Intel.PVT.Common;

namespace Intel.PVT.ApplicationModel.ImportExport
{
    [XmlRoot("TestResultExport")]
    public class TestResultExportPackage : Serializeable
    {
        public TestResultExportPackage()
        {
            ResultFiles = new List<FileAttachment>();
        }

        public TestResultInfo ExportInfo { get; set; }

        [XmlElement("SystemFingerprint")]
        public SystemFingerprintInfo Fingerprint { get; set; }

        [XmlArrayItem("Attachment")]
        public List<FileAttachment> ResultFiles { get; set; }
    }
}
