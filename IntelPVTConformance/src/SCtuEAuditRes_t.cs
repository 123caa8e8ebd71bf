/*
 * Defines XML shapes for a security-audit summary: a Level element holding the selected and
 * detected security level names with PASS or FAIL text, a summary wrapper around it, and a root
 * SCTUeAudit element. The root copies application details from a TestPolicyResult, builds a test
 * report from the detection outcome, and embeds the whole policy result.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Intel.PVT.Common;

namespace Intel.PVT.Conformance
{
    #region Parent node of atomic results

    /// <summary>
    /// Holds the pass or fail text for both the selected target level and the detected level; the
    /// parameterless constructor exists for XML deserialization and leaves every field null.
    /// </summary>
    public class SctuEAuditLevel : Serializeable
    {
        /// <summary>
        /// Name of selected target security level
        /// </summary>
        [XmlAttribute(AttributeName = "Name")]
        public string SelectedName;

        /// <summary>
        /// PASS/FAIL render of the selected target security level
        /// </summary>
        [XmlAttribute(AttributeName = "Result")]
        public string Result;


        /// <summary>
        /// Detected name of a security level
        /// </summary>
        [XmlAttribute(AttributeName = "DetectedLevelName")]
        public string DetectedName;

        /// <summary>
        /// PASS/FAIL render of the detected security level
        /// </summary>
        [XmlAttribute(AttributeName = "DetectedResult")]
        public string DetectedResult;

        public SctuEAuditLevel()
        {

        }

        /// <summary>
        /// res applies to the detected level and overallRes to the selected one, and each is turned
        /// into the text "PASS" or "FAIL".
        /// </summary>
        public SctuEAuditLevel(string detected, bool res, string selectedEl, bool overallRes)
        {
            SelectedName = selectedEl;
            Result = overallRes ? "PASS" : "FAIL";

            DetectedName = detected;
            DetectedResult = res ? "PASS" : "FAIL";
        }

        
    }

    #region SCtuEAuditSumary

    /// <summary>
    /// Class that represents a result atom.
    /// </summary>
    public class SctuEAuditSummary : Serializeable
    {
        [XmlElement(ElementName = "Level")]
        public SctuEAuditLevel EaLevel;

        public SctuEAuditSummary()
        {
        }

        

        public SctuEAuditSummary(string detected, bool res, string selectedEl, bool overallRes)
        {
            // Passes all four arguments straight through to SctuEAuditLevel, so the summary
            // serializes as a single Level element.
            EaLevel = new SctuEAuditLevel(detected, res, selectedEl, overallRes);
        }


    }

    #endregion SCtuEAuditSumary
    #endregion //End Parent node of atomic results

    /// <summary>
    /// eAudit results class.
    /// </summary>
    [XmlType(AnonymousType = false, TypeName = "SCTUeAudit")]
    public class SctuEAuditResults : Serializeable
    {

        /// <summary>
        /// Application version
        /// </summary>
        [XmlAttribute(AttributeName = "AppVersion")]
        public string AppVersion;

        /// <summary>
        /// Target application of the run
        /// </summary>
        [XmlAttribute(AttributeName = "TargetApp")]
        public string TargetApp;

        /// <summary>
        /// Version, taken from AppVersion
        /// </summary>
        [XmlAttribute(AttributeName = "Version")]
        public string Version = "0.0.1";

        /// <summary>
        /// Expected date of Application expiration
        /// </summary>
        [XmlAttribute(AttributeName = "ExpirationDate")]
        public string ExpirationDate = "2020-01-01";

        /// <summary>
        /// Application Description
        /// </summary>
        [XmlAttribute(AttributeName = "AppDesc")]
        public string AppDesc = "I";

        /// <summary>
        /// ISO code of language -always ENG
        /// </summary>
        [XmlAttribute(AttributeName = "AppLang")]
        public string AppLang = "ENG";

        /// <summary>
        /// Schema version used by PVT during run - for XSD generation
        /// </summary>
        [XmlAttribute(AttributeName = "ResultFileFormatVersion")]
        public string ResultFileFormatVersion = "1.0";

        /// <summary>
        /// Report of the atomic results of the test
        /// </summary>
        [XmlElement(ElementName = "TestReport")]
        public SctuEAuditTestReport SCTUReport;

        /// <summary>
        /// Results of collect in proper XML element
        /// </summary>
        [XmlElement(ElementName = "TestPolicy.Result")]
        public TestPolicyResult PvtResult;

        /// <summary>
        /// ctor needed by XmlSerializer
        /// </summary>
        public SctuEAuditResults()
        {
        }

        /// <summary>
        /// Public constructor that has to get the result of the run
        /// </summary>
        /// <param name="res"></param>
        /// <param name="detected"></param>
        /// <param name="detectedRes"></param>
        public SctuEAuditResults(TestPolicyResult res, string detected, bool detectedRes)
        {
            // AppDesc is overwritten with the policy result's application name, so the field
            // initializer only remains for deserialized or parameterless instances. A null res
            // throws NullReferenceException here.
            AppDesc = res.AppName;
            AppVersion = res.PvtVersion;
            TargetApp = res.TargetApp;
            ResultFileFormatVersion = res.ResultFileFormatVersion;
            // The report is built from the same policy result and detection outcome, and the full
            // result is also kept as a separate TestPolicy.Result element.
            SCTUReport = new SctuEAuditTestReport(res, detected, detectedRes);
            PvtResult = res;

            // Must follow the AppVersion assignment above; it replaces the initializer value with
            // the copied version.
            Version = AppVersion;
        }
    }
}
