/*
 * The application model's jobs, on files the tests make in a temporary folder: a test list saves
 * and loads; results and forms export to one file and import into another program data folder;
 * a fingerprint is taken on a simulation file; program data from an older version upgrades, or is
 * restored when the upgrade fails; an attachment is listed and deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Intel.PVT.ApplicationModel;
using Intel.PVT.ApplicationModel.ImportExport;
using Intel.PVT.ApplicationModel.SystemFingerprint;
using Intel.PVT.ApplicationModel.TestInfo;
using Intel.PVT.ApplicationModel.UvtVersionUpgrade;
using Intel.PVT.Common;
using Intel.PVT.Forms;
using Xunit;
using static Intel.PVT.Tests.SimulationTestHelpers;

namespace Intel.PVT.Tests
{
    /// <summary>
    /// Drives the application model's file jobs against folders made under a per-instance temporary
    /// directory, which Dispose deletes. Helpers build what each job consumes: NewTestList builds
    /// test lists from name and status pairs, ExportResults writes a results export that imports
    /// check by test name, evaluation level and minimum version, and OldProgramData lays out
    /// version 0.1 program data beside a resources folder for UvtVersionUpdateManager. Results and
    /// form imports are split into a begin that reads and checks and an end that writes, and the
    /// tests assert that the target is untouched in between.
    /// </summary>
    public class ApplicationModelTests : IDisposable
    {
        /// <summary>
        /// Form spec copied beside the test assembly; Field looks up BatteryForm labels in it.
        /// </summary>
        private static readonly string SpecFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "SampleSpec.xml");
        /// <summary>
        /// A GUID-suffixed folder per instance; xUnit makes one instance per test, so tests never
        /// share files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ApplicationModelTests" + Guid.NewGuid().ToString("N"));

        public ApplicationModelTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Accepts a nested relative path and creates any missing parents, returning the full path;
        /// an existing folder is reused.
        /// </summary>
        private string NewDir(string name)
        {
            return Directory.CreateDirectory(Path.Combine(_dir, name)).FullName;
        }

        /// <summary>
        /// Arguments alternate test name and status, so ("Overall", "Passed", "Battery form", "Not
        /// Run") gives two entries. An odd count reads past the end and throws
        /// IndexOutOfRangeException. EL and Version are fixed at "42" and "2".
        /// </summary>
        private static TestInfoList NewTestList(string appVersion, params string[] testNameAndStatus)
        {
            var list = new TestInfoList { EL = "42", Version = "2", AppVersion = appVersion };
            for (int i = 0; i < testNameAndStatus.Length; i += 2)
            {
                list._testInfoList.Add(new TestInfo { TestName = testNameAndStatus[i], Status = testNameAndStatus[i + 1] });
            }
            return list;
        }

        private static void Save(object obj, string path)
        {
            File.WriteAllText(path, Serializeable.Serialize(obj));
        }

        /// <summary>
        /// Searches every group of BatteryForm; Single throws if the label is missing or appears
        /// more than once.
        /// </summary>
        private static IFormField Field(IFormsApi api, string label)
        {
            return api.GetFormByName("BatteryForm").GetGroups().SelectMany(g => g.GetFields()).Single(f => f.Label == label);
        }

        [Fact]
        public void TestListSavesAndLoadsAsTheWizardReadsIt()
        {
            var list = NewTestList("4.1.0.12", "Overall", "Passed", "Battery form", "Not Run");
            list._testInfoList[0].ResultFiles.Add(new ResultFileInfo { Name = "BVTResult.xml" });
            list._testInfoList[0].ResultFiles.Add(new ResultFileInfo { Name = "PlatformDump.xml", Optional = true });
            list._testInfoList[0].Parameters = new Parameters { Mode = "Remote" };
            list._testInfoList[1].FormName = "BatteryForm";
            var file = Path.Combine(_dir, "List.xml");
            Save(list, file);

            TestInfoList read;
            // Read back with a plain XmlSerializer rather than through the list's own loader, so
            // the saved file must be ordinary XmlSerializer output.
            using (var reader = new StreamReader(file))
            {
                read = (TestInfoList)new XmlSerializer(typeof(TestInfoList)).Deserialize(reader);
            }

            Assert.Equal(new[] { "42", "2", "4.1.0.12" }, new[] { read.EL, read.Version, read.AppVersion });
            // ToString yields the test name, in saved order.
            Assert.Equal(new[] { "Overall", "Battery form" }, read._testInfoList.Select(t => t.ToString()));
            var overall = read._testInfoList[0];
            Assert.Equal("Passed", overall.Status);
            Assert.Equal("Remote", overall.Parameters.Mode);
            // Optional reads back as false where it was never set; the bools format as False and
            // True.
            Assert.Equal(new[] { "BVTResult.xml:False", "PlatformDump.xml:True" }, overall.ResultFiles.Select(f => f.Name + ":" + f.Optional));
            Assert.Equal("BatteryForm", read._testInfoList[1].FormName);
            // The second test saved no result files and reads back as an empty, non-null list.
            Assert.Empty(read._testInfoList[1].ResultFiles);
        }

        /// <summary>
        /// Exports the results of test Overall on platform 42, run with version 4.1, and returns
        /// the export file.
        /// </summary>
        private FileInfo ExportResults()
        {
            var source = NewDir("source");
            File.WriteAllText(Path.Combine(source, "BVTResult.xml"), "<Results/>");
            File.WriteAllText(Path.Combine(source, "BVTResult.html"), "<html/>");
            var fingerprint = new SystemFingerprintInfo { Name = "Overall", AppVersion = "4.1.0.0" };
            fingerprint.Items.Add(new SystemFingerprintItem { Category = "System", Name = "Manufacturer", Value = "Intel" });
            Save(fingerprint, Path.Combine(source, "BVTResult.fp.xml"));

            var info = new TestResultInfo
                {
                    TestName = "Overall",
                    EvaluationLevel = "42",
                    ProjectName = "P1",
                    FingerprintFile = Path.Combine(source, "BVTResult.fp.xml")
                };
            info.ResultFiles.Add(new ResultFileInfo { Name = Path.Combine(source, "BVTResult.xml") });
            info.ResultFiles.Add(new ResultFileInfo { Name = Path.Combine(source, "BVTResult.html") });
            // Listed as optional and never created, so the export must skip it rather than fail.
            info.ResultFiles.Add(new ResultFileInfo { Name = Path.Combine(source, "Missing.log"), Optional = true });
            info.SyncVersionInfo();
            var export = new FileInfo(Path.Combine(_dir, "Export.xml"));
            new ImportExportManager().ExportResults(info, export);
            return export;
        }

        /// <summary>
        /// Builds an import request for the given name and level, with Version 4.2 and the given
        /// minimum, that requires BVTResult.xml and lets Missing.log be absent.
        /// </summary>
        private static TestImportRequest ImportRequest(string testName, string el, string minVersion)
        {
            var request = new TestImportRequest
                {
                    TestName = testName,
                    EvaluationLevel = el,
                    Version = UVTVersion.Make("4.2"),
                    MinRequiredVersion = UVTVersion.Make(minVersion)
                };
            request.ResultFiles.Add(new ResultFileInfo { Name = "BVTResult.xml" });
            request.ResultFiles.Add(new ResultFileInfo { Name = "Missing.log", Optional = true });
            return request;
        }

        [Fact]
        public void ResultsExportToOneFileThatImportsIntoAnotherProgramData()
        {
            var export = ExportResults();
            var target = NewDir("target");
            var manager = new ImportExportManager { ProgramDataDir = new DirectoryInfo(target) };

            // Begin reads and checks the export without writing: the fingerprint and result info
            // are already available, yet the target folder stays empty until EndImportResults.
            manager.BeginImportResults(ImportRequest("Overall", "42", "4.0"), export);
            Assert.Equal("Intel", manager.GetImportedResultFingerprint().Items.Single().Value);
            Assert.Equal("P1", manager.ImportTestResultInfo.ProjectName);
            Assert.Equal("4.1.0.0", manager.ImportTestResultInfo.Version);
            Assert.Empty(Directory.GetFiles(target));
            manager.EndImportResults();

            // The files land under their bare names, with the source paths dropped, and the
            // optional Missing.log is absent. Ordinal sorting fixes the order for the comparison.
            Assert.Equal(new[] { "BVTResult.fp.xml", "BVTResult.html", "BVTResult.xml" },
                         Directory.GetFiles(target).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal("<Results/>", File.ReadAllText(Path.Combine(target, "BVTResult.xml")));
            var fingerprint = new SystemFingerprintInfo();
            fingerprint.DeserializeFromPath(Path.Combine(target, "BVTResult.fp.xml"));
            Assert.Equal("4.1.0.0", fingerprint.AppVersion);
        }

        [Theory]
        [InlineData("Other test", "42", "4.0", false)]
        [InlineData("Overall", "43", "4.0", false)]
        [InlineData("Overall", "42", "4.1.0.1", false)]
        [InlineData("Overall", "42", "4.1.0.1", true)]
        public void ImportIsRefusedForAnotherTestOrPlatformOrATooOldVersion(string testName, string el, string minVersion, bool ignoreVersion)
        {
            var export = ExportResults();
            var manager = new ImportExportManager { ProgramDataDir = new DirectoryInfo(NewDir("target")), IgnoreVersionCheck = ignoreVersion };

            Action begin = () => manager.BeginImportResults(ImportRequest(testName, el, minVersion), export);

            if (ignoreVersion)
            {
                begin();
                Assert.NotNull(manager.GetImportedResultFingerprint());
            }
            else
            {
                // A refused Begin throws InvalidDataException, keeps no fingerprint, and leaves
                // nothing for EndImportResults, which then throws InvalidOperationException.
                Assert.Throws<InvalidDataException>(begin);
                Assert.Null(manager.GetImportedResultFingerprint());
                Assert.Throws<InvalidOperationException>(() => manager.EndImportResults());
            }
        }

        [Fact]
        public void FormExportsAndImportsWithItsAttachments()
        {
            var source = NewDir("source");
            var report = Path.Combine(_dir, "report.pdf");
            File.WriteAllText(report, "pdf");
            var sourceApi = new BvtFormsApi(SpecFile, Path.Combine(source, "SampleDB.xml"));
            Field(sourceApi, "Design capacity (Wh)").SetValue("45.5");
            Field(sourceApi, "Battery test report").SetValue(report);
            sourceApi.CommitDb();
            // The original is deleted after the commit, so the export and the later attachment
            // copy can only come from a copy made before the delete.
            File.Delete(report);
            var export = new FileInfo(Path.Combine(_dir, "Form.xml"));
            new ImportExportManager().ExportForm(sourceApi, new FormExportInfo { FormName = "BatteryForm", EvaluationLevel = "42" }, export, false);

            // The target has its own attachment, which the import replaces.
            var target = NewDir("target");
            var attachments = Path.Combine(target, "Attachments");
            var targetApi = new BvtFormsApi(SpecFile, Path.Combine(target, "SampleDB.xml"));
            var old = Path.Combine(_dir, "old.pdf");
            File.WriteAllText(old, "old");
            Field(targetApi, "Battery test report").SetValue(old);
            targetApi.CommitDb();
            var manager = new ImportExportManager { AttachmentsDir = new DirectoryInfo(attachments) };
            var request = new FormImportRequest { FormName = "BatteryForm", EvaluationLevel = "42" };

            // A request for another form name is refused with InvalidDataException before the real
            // Begin.
            Assert.Throws<InvalidDataException>(() => manager.BeginImportForm(targetApi, new FormImportRequest { FormName = "OtherForm", EvaluationLevel = "42" }, export, false, false));
            var package = manager.BeginImportForm(targetApi, request, export, false, false);
            Assert.Equal("BatteryForm", package.ExportedForm.Name);
            // Begin returns the package but applies nothing: the target's capacity stays empty
            // until EndImportForm.
            Assert.Equal("", Field(targetApi, "Design capacity (Wh)").GetValue());
            manager.EndImportForm(targetApi, package);
            targetApi.CommitDb();

            var reopened = new BvtFormsApi(SpecFile, Path.Combine(target, "SampleDB.xml"));
            // Reopening from disk shows that the commit kept the imported values; 45.5 comes back
            // formatted as 45.50.
            Assert.Equal("45.50", Field(reopened, "Design capacity (Wh)").GetValue());
            Assert.Equal(report, Field(reopened, "Battery test report").GetValue());
            // The attachment copy is named from the form name, "Report" and the source file name.
            // It must be the only exported file for the form and hold the source's content.
            var copy = Path.Combine(attachments, "BatteryForm_Report_report.pdf");
            Assert.Equal(new[] { copy }, reopened.GetExportedFiles("BatteryForm"));
            Assert.Equal("pdf", File.ReadAllText(copy));
            // The target's own attachment copy is gone, replaced by the imported one.
            Assert.False(File.Exists(Path.Combine(attachments, "BatteryForm_Report_old.pdf")));
        }

        // An MCFG table (a simulation file has ACPI tables), SMBIOS type 1 with the strings "Intel"
        // and "PVT" (no type 0 or 2), CPUID leaves 0 and 1 of a GenuineIntel processor with the
        // MSRs that make CPUID simulated, and the OS data.
        private static readonly string SimFile = @"<?xml version=""1.0"" encoding=""utf-8""?>
<PlatformDumpContainer>
	<AcpiTables>" + McfgTable + @"
	</AcpiTables>" + SmbiosType1 + @"
	<PciConfig>" + LpcBridge + @"
	</PciConfig>
	<CpuIdInfo>
		<CpuPackage Package=""0"">
			<CpuId Function=""0"" Ecx_Input=""0"" EAX=""16"" EBX=""756E6547"" ECX=""6C65746E"" EDX=""49656E69"" />
			<CpuId Function=""1"" Ecx_Input=""0"" EAX=""806EC"" EBX=""0"" ECX=""0"" EDX=""0"" />
		</CpuPackage>
	</CpuIdInfo>
	<MSRs>
		<MSR CpuPackage=""0"" Address=""CE"" Value=""80838F11900"" MSR_Name=""PLATFORM_INFO"" />" + FeatureControlMsrs("5") + @"
	</MSRs>
	<OsInfo OsName=""Windows 10 Pro"" OSLanguage=""en-US"" OSBitSize=""64"" />
</PlatformDumpContainer>";

        [Fact]
        public void FingerprintOnASimulationFileNamesThePlatformsValues()
        {
            // DetectionEngine keeps its interfaces for the whole process, so the fingerprint is
            // taken in a fresh domain and comes back as XML.
            Dictionary<string, string> read = RunInFreshDomain(TakeFingerprint, SimFile);
            var fingerprint = new SystemFingerprintInfo();
            fingerprint.Deserialize(read["fingerprint"]);

            // Keys are Category/Name. ToDictionary throws on a duplicate key, so each pair must
            // appear only once.
            var values = fingerprint.Items.ToDictionary(i => i.Category + "/" + i.Name, i => i.Value);
            Assert.Equal(read["file"], fingerprint.SimulationFile);
            Assert.Equal("Intel", values["System/Manufacturer"]);
            Assert.Equal("PVT", values["System/Product Name"]);
            Assert.Equal("3.1", values["BIOS/SMBIOS Version"]);
            // A value the file cannot supply is reported as "Not available".
            Assert.Equal("Not available", values["BIOS/Vendor"]);
            Assert.Equal("GenuineIntel", values["Processor/Vendor"]);
            // The processor signature is leaf 1's EAX as written in the file.
            Assert.Equal("806EC", values["Processor/Signature"]);
            Assert.Equal("Windows 10 Pro", values["Operating System/Name"]);
        }

        /// <summary>
        /// Runs inside the fresh domain. SimulatorFilename is static and must be set before Create,
        /// and both values return as text through Report.
        /// </summary>
        private static void TakeFingerprint()
        {
            string file = (string)AppDomain.CurrentDomain.GetData("file");
            SystemFingerprintFactory.SimulatorFilename = file;
            var fingerprint = new SystemFingerprintFactory().Create("Local Host Fp Info");
            Report("file", file);
            Report("fingerprint", Serializeable.Serialize(fingerprint));
        }

        /// <summary>
        /// Program data of version 0.1 for platform 42 (test list with a passed Overall and a test
        /// the new version dropped, forms answers written against spec version 1.0) beside the
        /// running version's resources, whose template adds a test; returns the upgrade request.
        /// </summary>
        private UvtVersionUpdateRequest OldProgramData(string specContent)
        {
            // Nested two levels so that the backup zip, which the upgrade writes to the parent of
            // program data, can be found beside it.
            var programData = NewDir(Path.Combine("Intel", "Intel(R) Brand Verification Tool"));
            var resources = NewDir("Resources");
            var saved = NewTestList("0.1.0.0", "Overall", "Passed", "Dropped test", "Passed");
            saved._testInfoList[0].XMLResultFile = "BVTResult.xml";
            Save(saved, Path.Combine(programData, "List.xml"));
            // The template in resources has no AppVersion and adds New test, which the upgrade
            // must merge in.
            Save(NewTestList(null, "Overall", "Not Run", "New test", "Not Run"), Path.Combine(resources, "List.xml"));
            File.WriteAllText(Path.Combine(programData, "SampleDB.xml"),
                @"<BvtFormDb Version=""1.0""><Form Name=""BatteryForm""><Field Name=""Capacity"" Value=""45.50"" /></Form></BvtFormDb>");
            // The real spec in the success test; in the failure test a truncated document makes
            // the upgrade throw.
            File.WriteAllText(Path.Combine(resources, "SampleSpec.xml"), specContent);

            // The export side opens the old database with no spec and the import side starts
            // empty; TestInfoListInProgramData is the saved list object itself.
            return new UvtVersionUpdateRequest
                {
                    ProgramDataPath = new DirectoryInfo(programData),
                    AttachmentsPath = new DirectoryInfo(Path.Combine(programData, "Attachments")),
                    TestInfoListInProgramData = saved,
                    ResourcesDirectory = resources,
                    ELFromProgramData = "42",
                    TestInfoListFileName = "List.xml",
                    FormSpecFileName = "SampleSpec.xml",
                    FormsExportMgr = new BvtFormsApi(null, Path.Combine(programData, "SampleDB.xml")),
                    FormsImportMgr = new BvtFormsApi(),
                    AppName = "BVT"
                };
        }

        [Fact]
        public void OlderProgramDataUpgradesKeepingTestListAndAnswers()
        {
            var request = OldProgramData(File.ReadAllText(SpecFile));
            var manager = new UvtVersionUpdateManager(request);
            // Initialize runs before the version queries and Upgrade; the program data version it
            // reports is the saved list's 0.1.0.0.
            manager.Initialize();
            Assert.Equal("0.1.0.0", manager.ProgramDataUVTVersion.VersionString);
            Assert.True(manager.IsProgramDataFromOlderVersionOfUvt());
            Assert.False(manager.IsProgramDataFromNewerVersionOfUvt());

            manager.Upgrade();

            var list = new TestInfoList();
            list.DeserializeFromPath(Path.Combine(request.ProgramDataPath.FullName, "List.xml"));
            Assert.Equal(manager.CurrentUVTVersion.VersionString, list.AppVersion);
            Assert.Equal("42", list.EL);
            // The merged list follows the template's order. Overall keeps its Passed status and
            // result file, Dropped test is gone, and New test arrives Not Run with no result file,
            // its null printing as empty.
            Assert.Equal(new[] { "Overall:Passed:BVTResult.xml", "New test:Not Run:" },
                         list._testInfoList.Select(t => t.TestName + ":" + t.Status + ":" + t.XMLResultFile));
            var db = new BvtFormsDb();
            db.DeserializeFromPath(Path.Combine(request.ProgramDataPath.FullName, "SampleDB.xml"));
            // The database is rewritten at version 2.1, with the 1.0 answer 45.50 kept.
            Assert.Equal("2.1", db.Version);
            Assert.Equal("45.50", db.GetFieldValue("BatteryForm", "Capacity"));
            // Exactly one backup zip, placed in the parent folder and not inside program data.
            Assert.Single(Directory.GetFiles(request.ProgramDataPath.Parent.FullName, "BVT_VersionUpdate_Backup_*.zip"));
        }

        [Fact]
        public void FailedUpgradeLeavesTheOldDataInPlace()
        {
            var request = OldProgramData("<FormsSpec><Form");
            var programData = request.ProgramDataPath.FullName;
            // A snapshot of each top-level file's name and content; dictionary equality later also
            // catches any added or removed file.
            var before = Directory.GetFiles(programData).ToDictionary(Path.GetFileName, File.ReadAllText);
            var manager = new UvtVersionUpdateManager(request);
            manager.Initialize();

            Assert.ThrowsAny<Exception>(() => manager.Upgrade());

            Assert.Equal(before, Directory.GetFiles(programData).ToDictionary(Path.GetFileName, File.ReadAllText));
        }

        [Fact]
        public void AttachmentIsListedAndDeleted()
        {
            var programData = NewDir("ProgramData");
            var dbFile = Path.Combine(programData, "SampleDB.xml");
            var report = Path.Combine(_dir, "report.pdf");
            File.WriteAllText(report, "pdf");
            var api = new BvtFormsApi(SpecFile, dbFile);
            Field(api, "Battery test report").SetValue(report);
            Field(api, "Model").SetValue("M1");
            api.CommitDb();

            // A fresh api reads the committed database from disk.
            api = new BvtFormsApi(SpecFile, dbFile);
            var manager = new UserAttachmentManager(api);
            var attachment = manager.UserAttachments.Single();
            Assert.Equal(report, attachment.SourceFilePath);
            Assert.Equal("BatteryForm", attachment.OwnerFormName);
            // The size in bytes of the three-character text "pdf".
            Assert.Equal(3, attachment.SourceFileSize);
            // The destination is a stored copy with the same content.
            Assert.Equal("pdf", File.ReadAllText(attachment.DestinationFileFullName));

            manager.DeleteAttachment(attachment);
            api.CommitDb();

            // After the commit the stored copy is gone and the field is empty, while the unrelated
            // Model answer is kept.
            Assert.False(File.Exists(attachment.DestinationFileFullName));
            var reopened = new BvtFormsApi(SpecFile, dbFile);
            Assert.Empty(new UserAttachmentManager(reopened).UserAttachments);
            Assert.Equal("", Field(reopened, "Battery test report").GetValue());
            Assert.Equal("M1", Field(reopened, "Model").GetValue());
        }
    }
}
