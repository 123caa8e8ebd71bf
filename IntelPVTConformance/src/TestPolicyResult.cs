/*
 * Holds the full outcome of a policy run for serialization. It records the policy's identity
 * attributes and run metadata: a new result id, the run date, and the entry assembly's name and
 * version. It also holds optional application name/value pairs, an optional forms database and the
 * TestSpec results. The internal constructor is the one TestPolicy.Eval uses, and the public one
 * serves the XML serializer. Further helpers encrypt a serialized results string, forward
 * named-test lookup and pass/fail counts to TestSpecResult, and manage the application data and
 * forms.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Xml.Serialization;
using Intel.Cryptography;
using Intel.PVT.Common;
using Intel.PVT.Conformance;
using Intel.PVT.Forms;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Conformance
{
    [XmlType(AnonymousType = false, TypeName = "TestPolicy.Result")]
    [XmlInclude(typeof(TestListResult))]
    [XmlInclude(typeof(ApplicationData))]
    public class TestPolicyResult : Serializeable
    {
        private const string THIS_MODULE = "TestPolicyResult.cs";
        #region public properties
        [XmlAttribute(AttributeName = "PVTversion")]
        public string PvtVersion { get; set; }

        [XmlAttribute(AttributeName = "TargetApp")]
        public string TargetApp { get; set; }

        [XmlAttribute("Date")]
        public string Date { get; set; }

        [XmlAttribute(AttributeName = "ConfigFileVersion")]
        public string ConfigFileVersion { get; set; }

        [XmlAttribute(AttributeName = "Brand")]
        public string Brand { get; set; }

        [XmlAttribute(AttributeName = "Year")]
        public string Year { get; set; }

        [XmlAttribute(AttributeName = "AppName")]
        public string AppName { get; set; }
        
        [XmlAttribute(AttributeName = "ProductionStatus")]
        public string ProductionStatus { get; set; }

        [XmlAttribute(AttributeName = "CfgFileName")]
        public string CfgFileName { get; set; }

        [XmlAttribute(AttributeName = "ResultId")]
        public string ResultId { get; set; }

        [XmlAttribute(AttributeName = "ResultFileFormatVersion")]
        public string ResultFileFormatVersion { get; set; }

        [XmlAttribute(AttributeName = "EncryptionMethod")]
        public string EncryptionMethod { get; set; }
        
        [XmlElement("AppData")]        
        public List<ApplicationData> AppData { get; set; }

        [XmlElement("BvtFormDb")]
        public BvtFormsDb BvtFormDb { get; set; }

        [XmlElement("TestSpec.Results")]
        public TestSpecResult TestSpecResult { get; set; }
        #endregion
        
        #region public methods

        /// <summary>
        /// Sets no Date or policy attributes. AppName stays null when GetEntryAssembly returns
        /// null, which happens when the process has no managed entry point.
        /// </summary>
        public TestPolicyResult()
        {
            TestSpecResult = new TestSpecResult();
            AppData = new List<ApplicationData>();
            BvtFormDb = null;
            ResultId = Guid.NewGuid().ToString();
            
            var currentExe = Assembly.GetEntryAssembly();
            if (currentExe != null)
            {
                AppName = currentExe.GetName().Name;
            }
        }

        internal TestPolicyResult(TestPolicy pol)
        {
            ProductionStatus = pol.ProductionStatus;
            Brand = pol.Brand;
            Year = pol.Year;
            PvtVersion = pol.PvtVersion;
            TargetApp = pol.TargetApp;
            ConfigFileVersion = pol.ConfigFileVersion;
            CfgFileName = pol.ConfigFileName;
            TestSpecResult = new TestSpecResult();
            AppData = new List<ApplicationData>();
            BvtFormDb = null;
            ResultId = Guid.NewGuid().ToString();
            // Local time formatted with the invariant culture as month/day/year and a 12-hour
            // clock with an AM/PM marker, so the output does not vary with the machine's regional
            // settings.
            Date = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt", CultureInfo.InvariantCulture);
            
            var currentExe = Assembly.GetEntryAssembly();
            if (currentExe != null)
            {
                AppName = currentExe.GetName().Name;
                // This overwrites the policy's PvtVersion copied above with the entry assembly's
                // version, but only when an entry assembly exists.
                PvtVersion = currentExe.GetName().Version.ToString();
                Logger.Write(String.Format("App version: {0}", PvtVersion), "TestPolicyResult", 3);
            }
        }

        /// <summary>
        /// Tries AES first and falls back to DES with the same key only when the AES call returns
        /// false. The returned array is whatever the call that ran last left in the buffer.
        /// </summary>
        public byte[] GetEncryptedResults(string results)
        {
            byte[] encryptedResults;
            if ( !AESCrypto.EncryptBuffer(results, out encryptedResults, "<RESULTS_KEY_PLACEHOLDER>") )
            {
                DesCrypto.EncryptBuffer(results, ref encryptedResults, "<RESULTS_KEY_PLACEHOLDER>");
            }
            return encryptedResults;
        }

        public string GetNamedTestResults(string namedTest)
        {
            return TestSpecResult.GetNamedTestResults(namedTest);
        }

        public void AddApplicationData(string name, string value)
        {
            var appData = new ApplicationData(name, value);
            AppData.Add(appData);
        }

        /// <summary>
        /// Creates the forms database on first use; later calls deserialize into the same object.
        /// </summary>
        public void AddFormsData(string dbPath)
        {
            if (BvtFormDb == null)
            {
                BvtFormDb = new BvtFormsDb();
            }
            BvtFormDb.DeserializeFromPath(dbPath);
        }

        /// <summary>
        /// Does nothing when no forms have been loaded through AddFormsData.
        /// </summary>
        public void FormsToKeep(List<string>formNames)
        {
            if (BvtFormDb == null)
            {
                return;
            }
            BvtFormDb.FormsToKeep(formNames);
        }

        public void ClearApplicationData()
        {
            AppData.Clear();
        }

        /// <summary>
        /// Counts come straight from TestSpecResult and are not recomputed here.
        /// </summary>
        public void GetResultsSummary(out int testsFailed, out int testsPassed)
        {
            testsFailed = TestSpecResult.TestsFailed;
            testsPassed = TestSpecResult.TestsPassed;
        } 
        #endregion
    }
}
