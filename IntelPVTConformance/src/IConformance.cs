/*
 * Defines what callers need from a conformance engine: set it up from a configuration reader, run
 * every test (blocking with pass and fail counts, or started and stopped with a progress
 * callback), run single tests by name, and read the results back as text or encrypted bytes. The
 * test names and the tests that run both come from the configuration given to Initialize, so that
 * call comes first.
 */
using System;
using System.Collections.Generic;
using Intel.PVT.Forms;
using System.Xml;

namespace Intel.PVT.Conformance
{
    public interface IConformance
    {
        /// <summary>
        /// Initialize the engine based on the config file
        /// </summary>
        /// <param name="cfgFileReader"></param>
        /// <param name="configName"></param>
        /// <param name="doPlatformDump"></param>
        void Initialize(XmlReader cfgFileReader, string configName, bool doPlatformDump);

        /// <summary>
        /// Runs all tests described in the config file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="progressCallback"></param>
        void RunAllTests_start(object sender, TestCompleteSignal progressCallback);

        /// <summary>
        /// Stops the test run
        /// </summary>
        void RunAllTests_stop();

        /// <summary>
        /// Runs all tests described in the config file
        /// </summary>
        /// <param name="testsFailed">Number of tests failed</param>
        /// <param name="testsPassed">Number of tests passed</param>
        void RunAllTests(out Int32 testsFailed, out Int32 testsPassed);

        /// <summary>
        /// Runs a test by name
        /// </summary>
        /// <param name="testName">Name of test in test run engine</param>
        /// <param name="testPass">Whether the test passed or not</param>
        /// <param name="testCompleted">If a test runs to completion or is halted due to error or exception</param>
        /// <param name="continueRunning">Whether testing can proceed, ie, no serious errors</param>
        void RunTest(string testName, out bool testPass, out bool testCompleted, out bool continueRunning);

        /// <summary>
        /// For the Gui
        /// </summary>
        List<string> TestNames { get; }
        
        /// <summary>
        /// The string containing the encrypted serialized test results
        /// </summary>
        byte[] EncryptedResults { get; }

        /// <summary>
        /// The string containing the serialized test results
        /// </summary>
        string Results { get; }

        /// <summary>
        /// TestSpecResult's method of the same name logs and returns null when no test group has
        /// that exact name, so callers should expect null.
        /// </summary>
        string GetNamedTestResults(string testName);

        /// <summary>
        /// The report reads tester contact fields from application data by exact name ("Tester
        /// Name", "Tester Phone", "Tester Email", "Tester Comment"); the first match wins and a
        /// missing name becomes an empty string.
        /// </summary>
        void AddApplicationData(string name, string value);

        void AddFormsDataToXMLResult(string dbPath);

        void FormsToKeep(List<string> formNames);

        void ClearApplicationData();

        /// <summary>
        /// SCTUResults copies the result's ResultFileFormatVersion, which replaces its default of
        /// "1.0".
        /// </summary>
        void SetResultFileFormatVersion(string version);

        bool ValidSignature { get; set; }

        string EngineVersion { get; }

        string TargetApp { get; }

        bool IsSkipTestsEnabled { get; set; }
    }
}
