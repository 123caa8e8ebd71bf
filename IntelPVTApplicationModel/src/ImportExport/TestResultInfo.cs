/*
 * What an exported test result says about itself: the platform and test, who exported it and
 * why, when the test ran and was exported, the tool version that ran it, and the files that make
 * up the result with the fingerprint taken with them. The export window fills it; an import reads
 * it back from the export file.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Intel.PVT.ApplicationModel.SystemFingerprint;

namespace Intel.PVT.ApplicationModel.ImportExport
{
    public class TestResultInfo
    {
        public TestResultInfo()
        {
            ResultFiles = new List<ResultFileInfo>();
        }

        /// <summary>
        /// "Name DisplayInfoText" of the platform.
        /// </summary>
        public string PlatformName { get; set; }

        public string TestName { get; set; }

        /// <summary>
        /// The platform's EL, the key an import is matched on.
        /// </summary>
        public string EvaluationLevel { get; set; }

        public string ProjectName { get; set; }

        public string UserCompany { get; set; }

        public string UserComments { get; set; }

        public DateTime TestCreationDate { get; set; }

        public DateTime ExportDate { get; set; }

        /// <summary>
        /// Version of the tool that ran the test, as its fingerprint records it (SyncVersionInfo).
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Full path of the fingerprint file taken with the result.
        /// </summary>
        public string FingerprintFile { get; set; }

        [XmlArrayItem("ResultFile")]
        public List<ResultFileInfo> ResultFiles { get; set; }

        /// <summary>
        /// Takes Version from the fingerprint file: the version of the tool that ran the test.
        /// </summary>
        public void SyncVersionInfo()
        {
            var fingerprint = new SystemFingerprintInfo();
            fingerprint.DeserializeFromPath(FingerprintFile);
            Version = fingerprint.AppVersion;
        }
    }
}
