/*
 * The data files that ship with the wizard (its src/Resources, src/XmlConfigs, src/Schemas, copied
 * into AppData\ and beside the test assembly): a platform's policy loads (validated against the
 * shipped schemas) and runs on a small simulation file, the stylesheets turn results, a
 * fingerprint and form answers into tables, and a submission made under the wizard's
 * configuration (app.config) carries its attachments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Intel.PVT.ApplicationModel.SystemFingerprint;
using Intel.Cryptography;
using Intel.PVT.Common;
using Intel.PVT.Common.Entities;
using Intel.PVT.Conformance;
using Xunit;

namespace Intel.PVT.Tests
{
    /// <summary>
    /// Runs the wizard's shipped AppData files through a ConformanceEngine in simulator mode. Start
    /// builds each engine from an XmlConfigs policy, with its simulation file, forms database and
    /// output folder placed in a per-instance temporary folder that Dispose deletes. The tests then
    /// read engine.Results, pass the results through the Resources stylesheets, or build a
    /// submission in a second AppDomain configured with BVTWizard.exe.config. The collection
    /// attribute keeps these tests from running in parallel with other classes in the same
    /// collection.
    /// </summary>
    [Collection("Conformance engine")]
    public class AppDataFilesTests : IDisposable
    {
        /// <summary>
        /// Resolved against the test assembly's base directory, so the AppData tree must be copied
        /// beside the assembly for any test here to find its files.
        /// </summary>
        private static readonly string AppData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppData");
        private static readonly string Resources = Path.Combine(AppData, "Resources");
        private static readonly string XmlConfigs = Path.Combine(AppData, "XmlConfigs");

        /// <summary>
        /// One BatteryForm answer, Capacity 45.00. The same text is the engine's forms database in
        /// Start and the input of FormTransformer, which is why 45.00 turns up both as the Design
        /// capacity detected value and as a form table cell.
        /// </summary>
        private const string FormsDb = "<BvtFormDb Version='1.0'><Form Name='BatteryForm'><Field Name='Capacity' Value='45.00' /></Form></BvtFormDb>";

        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each instance, and with it each
        /// test, writes into a folder of its own.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "AppDataFilesTests" + Guid.NewGuid().ToString("N"));

        public AppDataFilesTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Overwrites any file of the same name and returns its full path. Start writes sim.xml and
        /// ExampleDB.xml on every call, so a second Start on one instance replaces the first one's
        /// files.
        /// </summary>
        private string Write(string name, string text)
        {
            string path = Path.Combine(_dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// An engine on the simulation file, initialized with a shipped config as TestWorker does
        /// (unsigned: not a valid signature).
        /// </summary>
        private ConformanceEngine Start(string configFile)
        {
            string path = Path.Combine(XmlConfigs, configFile);
            var engine = new ConformanceEngine();
            // On success the caller owns the engine and must dispose it. The catch disposes it
            // only when setup or initialization fails, and the bare throw keeps the original
            // exception and stack.
            try
            {
                engine.UseSimulator = true;
                engine.SimulatorDataFile = Write("sim.xml", SimulationTestHelpers.LpcSimFile);
                engine.UvtDataDir = _dir;
                engine.FormsDatabaseFilePath = Write("ExampleDB.xml", FormsDb);
                // Pins that the shipped config does not verify as signed XML. This reader is used
                // up by the check, so Initialize gets a fresh one below.
                Assert.False(new DOPDSignedXml(XmlReader.Create(path)).Verify());
                using (XmlReader reader = XmlReader.Create(path))
                {
                    engine.Initialize(reader, path, false);
                }
                return engine;
            }
            catch
            {
                engine.Dispose();
                throw;
            }
        }

        [Fact]
        public void PlatformPolicyRunsOnTheSimulationFile()
        {
            using (ConformanceEngine engine = Start("Example2025.xml"))
            {
                int failed, passed;
                engine.RunAllTests(out failed, out passed);

                // The Sunrise Point-LP bridge: an Intel U-series PCH without VT-d; no TPM in the file.
                XDocument results = XDocument.Parse(engine.Results);
                Assert.Equal("2025", (string)results.Root.Attribute("Year"));
                // Takes only groups whose TestPass attribute is true, in document order, and
                // requires exactly these two. The bool cast throws if a group lacks the attribute.
                Assert.Equal(new[] { "System Preparation Test", "Battery Form" },
                    results.Descendants("TestGroups.Results").Where(g => (bool)g.Attribute("TestPass")).Select(g => (string)g.Attribute("Name")));
                // Read positionally: PCH model must be SPT_KBL_U_PREMIUM, VT-d capable false, and
                // Design capacity 45.00, the value from FormsDb.
                Assert.Equal(new[] { "SPT_KBL_U_PREMIUM", "false", "45.00" },
                    new[] { "PCH model", "VT-d capable", "Design capacity" }.Select(n => (string)ConformanceTests.Named(results, n).Attribute("DetectedValue")));
                Assert.Equal("true", (string)ConformanceTests.Named(results, "TPM 2.0 ACPI table").Attribute("TestError"));
            }
        }

        [Fact]
        public void SubmissionUnderTheWizardsConfigurationCarriesThePlatformDump()
        {
            Write("PlatformDump.xml", "<PlatformDumpContainer />");
            // Reuses the current domain's setup so the new domain still finds the test assembly
            // and its dependencies, and swaps only the configuration file, which a domain takes
            // from the setup it is created with.
            AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
            setup.ConfigurationFile = Path.Combine(AppData, "BVTWizard.exe.config");
            AppDomain domain = AppDomain.CreateDomain("BVTWizard", null, setup);
            try
            {
                domain.SetData("dir", _dir);
                domain.DoCallBack(GenerateSubmission);
                XDocument sctu = XDocument.Parse((string)domain.GetData("sctu"));
                // Collects every FileName attribute anywhere in the document, so PlatformDump.xml
                // must be the one and only attachment listed.
                Assert.Equal(new[] { "PlatformDump.xml" }, sctu.Descendants().Attributes("FileName").Select(a => a.Value));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// In the domain of the wizard's configuration: the submission results of a run, with the
        /// program data directory and an attachments directory in it, as ExportWindow makes them.
        /// </summary>
        private static void GenerateSubmission()
        {
            string dir = (string)AppDomain.CurrentDomain.GetData("dir");
            // Runs in the other domain, so this instance makes its own temporary folder for the
            // engine's files, separate from dir, and removes it in the finally below.
            var tests = new AppDataFilesTests();
            try
            {
                using (ConformanceEngine engine = tests.Start("Example2024.xml"))
                {
                    int failed, passed;
                    engine.RunAllTests(out failed, out passed);
                    AppDomain.CurrentDomain.SetData("sctu", PortalResultsFormatter.GenerateSctuResults(engine, dir, Path.Combine(dir, "Attachments")));
                }
            }
            finally
            {
                tests.Dispose();
            }
        }

        [Fact]
        public void StylesheetsTurnResultsFingerprintAndFormIntoTables()
        {
            string results;
            using (ConformanceEngine engine = Start("Example2024.xml"))
            {
                int failed, passed;
                engine.RunAllTests(out failed, out passed);
                results = Write("BVTResult.xml", engine.Results);
            }
            var curPath = new List<XslParam> { new XslParam("CurPath", _dir) };
            // Transforms an XML file with a stylesheet from Resources and writes the output into
            // the temp folder as the stylesheet name plus .html, then returns its text. Using one
            // stylesheet twice overwrites the earlier output.
            Func<FileInfo, string, List<XslParam>, string> html = (xml, xslt, p) =>
                File.ReadAllText(XslUtils.ApplyXslTransform(xml, Path.Combine(_dir, xslt + ".html"), Path.Combine(Resources, xslt), p).FullName);

            Assert.Contains("<td>Intel chipset</td>", html(new FileInfo(results), "NewTestResult2.xslt", curPath));
            Assert.Contains("<td>Design capacity</td>", html(new FileInfo(results), "PrintTestResult2.xslt", curPath));
            string prep = html(new FileInfo(results), "SystemPrepTestResultsFormatter.xslt", curPath);
            Assert.Contains("<td>Intel chipset</td>", prep);
            // The system-preparation formatter keeps the chipset row but leaves out the Design
            // capacity row that both full result tables include.
            Assert.DoesNotContain("Design capacity", prep);

            var fingerprint = new SystemFingerprintInfo { Name = "Overall BVT Test", AppName = "BVTWizard" };
            fingerprint.Items.Add(new SystemFingerprintItem { Category = "System", Name = "Manufacturer", Value = "Example" });
            string fpHtml = File.ReadAllText(XslUtils.ApplyXslTransform(fingerprint, Path.Combine(_dir, "fp.html"),
                Path.Combine(Resources, "FingerprintTransformer.xslt")).FullName);
            Assert.Contains("<td>Manufacturer</td>", fpHtml);

            string form = html(new FileInfo(Write("db.xml", FormsDb)), "FormTransformer.xslt",
                new List<XslParam> { new XslParam("CurPath", _dir), new XslParam("FormName", "BatteryForm") });
            Assert.Contains("<td>45.00</td>", form);
        }
    }
}
