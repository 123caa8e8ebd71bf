/*
 * The data files that ship with the wizard (001 src/Resources, src/XmlConfigs, src/Schemas, copied
 * into AppData\ and beside the test assembly): the platform catalogue names files that are there,
 * the policies and AutoDetect.xml load (validated against the shipped schemas) and run on a small
 * simulation file, the stylesheets turn results, a fingerprint and form answers into tables, and
 * a submission made under the wizard's configuration (app.config) carries its attachments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Intel.PVT.ApplicationModel.SystemFingerprint;
using Intel.PVT.ApplicationModel.TestInfo;
using Intel.Cryptography;
using Intel.PVT.Common;
using Intel.PVT.Common.Entities;
using Intel.PVT.Conformance;
using Intel.PVT.Forms;
using Xunit;

namespace Intel.PVT.Tests
{
    [Collection("Conformance engine")]
    public class AppDataFilesTests : IDisposable
    {
        private static readonly string AppData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppData");
        private static readonly string Resources = Path.Combine(AppData, "Resources");
        private static readonly string XmlConfigs = Path.Combine(AppData, "XmlConfigs");

        /// <summary>
        /// An Intel LPC bridge at 0:31:0 and the MCFG table that locates its config space.
        /// </summary>
        private const string Sim = @"<?xml version=""1.0"" encoding=""utf-8""?>
<PlatformDumpContainer>
	<AcpiTables>
		<AcpiTable TableName=""MCFG"">
			<Data numBytes=""60"">
				4D 43 46 47 3C 00 00 00 01 76 49 4E 54 45 4C 20
				4B 42 4C 2D 55 4C 54 20 01 00 00 00 49 4E 54 4C
				27 05 16 20 00 00 00 00 00 00 00 00 00 00 00 E0
				00 00 00 00 00 00 00 FF 00 00 00 00
			</Data>
		</AcpiTable>
	</AcpiTables>
	<PciConfig>
		<PCIDevice Seg=""0"" Bus=""0"" Dev=""31"" Function=""0"">
			<Description DeviceId=""9D58"" VendorId=""8086"" />
			<Data numBytes=""16"">
				86 80 58 9D 07 00 10 02 21 00 01 06 00 00 00 00
			</Data>
		</PCIDevice>
	</PciConfig>
</PlatformDumpContainer>";

        private const string FormsDb = "<BvtFormDb Version='1.0'><Form Name='BatteryForm'><Field Name='Capacity' Value='45.00' /></Form></BvtFormDb>";

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "AppDataFilesTests" + Guid.NewGuid().ToString("N"));

        public AppDataFilesTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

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
            try
            {
                engine.UseSimulator = true;
                engine.SimulatorDataFile = Write("sim.xml", Sim);
                engine.UvtDataDir = _dir;
                engine.FormsDatabaseFilePath = Write("ExampleDB.xml", FormsDb);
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
        public void EveryPlatformNamesShippedFilesAndATestListWithTheBvtTest()
        {
            XDocument brands = XDocument.Load(Path.Combine(Resources, "PVTBrands.xml"));
            // the question-mark slide (Type "None") names no files
            List<XElement> platforms = brands.Descendants("Brand").Where(b => (string)b.Attribute("Type") != "None").Elements("Platform").ToList();
            Assert.Equal(2, platforms.Count);
            foreach (XElement platform in platforms)
            {
                Assert.True(File.Exists(Path.Combine(XmlConfigs, (string)platform.Attribute("ConfigFile"))));
                foreach (string file in new[] { "TestListInfo", "CheckListFile", "InfoFile", "Doc", "SkipTestList", "TestFormsSpec" })
                {
                    Assert.True(File.Exists(Path.Combine(Resources, (string)platform.Attribute(file))), (string)platform.Attribute(file));
                }

                TestInfoList list;
                using (var reader = new StreamReader(Path.Combine(Resources, (string)platform.Attribute("TestListInfo"))))
                {
                    list = (TestInfoList)new XmlSerializer(typeof(TestInfoList)).Deserialize(reader);
                }
                Assert.Equal((string)platform.Attribute("EL"), list.EL);
                Assert.Contains(list._testInfoList, t => t.TestName == "Overall BVT Test");
                Assert.All(list._testInfoList, t => Assert.True(File.Exists(Path.Combine(Resources, t.TestGuideDoc))));

                var spec = new BvtFormsSpec();
                spec.DeserializeFromPath(Path.Combine(Resources, (string)platform.Attribute("TestFormsSpec")));
                Assert.Contains(spec.Forms, f => list._testInfoList.Any(t => t.FormName == f.Name));
            }
        }

        [Theory]
        [InlineData("Example2024.xml")]
        [InlineData("Example2025.xml")]
        public void PlatformPolicyRunsOnTheSimulationFile(string configFile)
        {
            using (ConformanceEngine engine = Start(configFile))
            {
                int failed, passed;
                engine.RunAllTests(out failed, out passed);

                Assert.Contains("System Preparation Test", engine.TestNames);
                XDocument results = XDocument.Parse(engine.Results);
                Assert.Equal(Path.GetFileNameWithoutExtension(configFile).Substring(7), (string)results.Root.Attribute("Year"));
                Assert.Equal(engine.TestNames.Count, failed + passed);
            }
        }

        [Fact]
        public void AutoDetectPicksAShippedPlatform()
        {
            using (ConformanceEngine engine = Start("AutoDetect.xml"))
            {
                // As TestWorker.AutoDetect: the first passing test names the platform's config.
                string detected = null;
                foreach (string name in engine.TestNames)
                {
                    bool pass, completed, continueRunning;
                    engine.RunTest(name, out pass, out completed, out continueRunning);
                    if (pass)
                    {
                        detected = name;
                        break;
                    }
                }
                Assert.Equal("Example2025", detected);
            }
        }

        [Fact]
        public void SubmissionUnderTheWizardsConfigurationCarriesThePlatformDump()
        {
            Write("PlatformDump.xml", "<PlatformDumpContainer />");
            AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
            setup.ConfigurationFile = Path.Combine(AppData, "BVTWizard.exe.config");
            AppDomain domain = AppDomain.CreateDomain("BVTWizard", null, setup);
            try
            {
                domain.SetData("dir", _dir);
                domain.DoCallBack(GenerateSubmission);
                XDocument sctu = XDocument.Parse((string)domain.GetData("sctu"));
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
            Func<FileInfo, string, List<XslParam>, string> html = (xml, xslt, p) =>
                File.ReadAllText(XslUtils.ApplyXslTransform(xml, Path.Combine(_dir, xslt + ".html"), Path.Combine(Resources, xslt), p).FullName);

            Assert.Contains("<td>Intel chipset</td>", html(new FileInfo(results), "NewTestResult2.xslt", curPath));
            Assert.Contains("<td>Design capacity</td>", html(new FileInfo(results), "PrintTestResult2.xslt", curPath));
            string prep = html(new FileInfo(results), "SystemPrepTestResultsFormatter.xslt", curPath);
            Assert.Contains("<td>Intel chipset</td>", prep);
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
