/*
 * Tests the forms layer: a BvtFormsApi built from the sample spec in the output's data folder and
 * a database path in a per-test temporary directory, field lookup by label, value checks,
 * dependency-driven completeness, and committing through UVTFormsDBFactory before reading back
 * with new objects. xUnit makes a new instance for each test, so the constructor and Dispose give
 * every test its own empty directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Intel.PVT.Forms;
using Xunit;

namespace Intel.PVT.Tests
{
    public class FormsTests : IDisposable
    {
        /// <summary>
        /// Resolved against the AppDomain base directory, so it does not depend on the working
        /// directory the runner uses.
        /// </summary>
        private static readonly string DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        private static readonly string SpecFile = Path.Combine(DataDir, "SampleSpec.xml");
        /// <summary>
        /// The "N" Guid format gives 32 hex digits without dashes, so repeated or parallel runs
        /// never share files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "FormsTests" + Guid.NewGuid().ToString("N"));

        public FormsTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Recursive, because the commit test leaves the database, the spec copy and an
            // Attachments folder here.
            Directory.Delete(_dir, true);
        }

        private BvtFormsApi OpenApi()
        {
            // Each call builds a new API over the same files, which is how the commit test checks
            // that answers survive on disk.
            return new BvtFormsApi(SpecFile, Path.Combine(_dir, "SampleDB.xml"));
        }

        private static IFormField Field(IFormsApi api, string label)
        {
            // Single throws when a label is missing or repeated across the groups, so these tests
            // need labels to be unique within BatteryForm.
            return api.GetFormByName("BatteryForm").GetGroups().SelectMany(g => g.GetFields()).Single(f => f.Label == label);
        }

        [Fact]
        public void SpecLoadsFormsGroupsTypedFieldsAndLinksDependencies()
        {
            var api = OpenApi();
            var form = api.GetFormByName("BatteryForm");

            Assert.Equal("Battery information", form.Label);
            Assert.Equal(new[] { "Battery", "Documents" }, form.GetGroups().Select(g => g.Label));
            var fields = form.GetGroups().SelectMany(g => g.GetFields()).ToList();
            Assert.Equal(new[] { typeof(TextFormField), typeof(UlongFormField), typeof(DecimalFormField),
                                 typeof(FileAttachmentFormField), typeof(TextFormField) },
                         fields.Select(f => f.GetType()));
            Assert.Equal(FormFieldType.Integer, fields[1].FieldType);
            Assert.Equal(new[] { "Yes", "No" }, fields[0].AllowedValues);
            Assert.Equal("PDF files (*.pdf)|*.pdf", ((FileAttachmentFormField)fields[3]).FileFilter);
            // Same, not Equal: the dependency must point at the very field object held in the
            // group, not at a copy.
            Assert.Same(fields[1], fields[0].Dependents.Single().Fields.Single());
            Assert.True(fields[0].Dependents[0].IsDisabled("No"));
            Assert.Null(api.GetFormByName("Missing"));
        }

        /// <summary>
        /// The stored column shows normalisation, e.g. "3.5" is kept as "3.50"; a refused value
        /// leaves the field empty.
        /// </summary>
        [Theory]
        [InlineData("Number of cells", "8", true, "8")]
        [InlineData("Number of cells", "9", false, "")]
        [InlineData("Number of cells", "x", false, "")]
        [InlineData("Design capacity (Wh)", "3.5", true, "3.50")]
        [InlineData("Design capacity (Wh)", "200.01", false, "")]
        [InlineData("Does the system have a battery?", "Maybe", false, "")]
        [InlineData("Model", "12345678901", false, "")]
        [InlineData("Battery test report", "No Files Selected", true, "")]
        public void FieldTakesAllowedAnswerAndRefusesOthers(string label, string value, bool accepted, string stored)
        {
            var field = Field(OpenApi(), label);

            Assert.Equal(accepted, field.SetValue(value));
            Assert.Equal(stored, field.GetValue());
        }

        [Fact]
        public void CommitDbStoresAnswersAndAttachmentsThatANewApiReadsBack()
        {
            // These are static settings, so they stay in force for any later use of the factory in
            // this process.
            UVTFormsDBFactory.ResourceDirectory = DataDir;
            UVTFormsDBFactory.ProgramDataDirectory = _dir;
            UVTFormsDBFactory.FormSpecFileName = "SampleSpec.xml";
            var source = Path.Combine(_dir, "src", "report.pdf");
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            File.WriteAllText(source, "pdf");
            // Nothing has been committed yet, so no database file is reported.
            Assert.Equal("", UVTFormsDBFactory.GetFormDbFile());

            var api = UVTFormsDBFactory.GetUvtFormsApi(false);
            Assert.True(File.Exists(Path.Combine(_dir, "SampleSpec.xml")));
            Field(api, "Design capacity (Wh)").SetValue("45.5");
            Field(api, "Battery test report").SetValue(source);
            api.GetFormByName("OtherForm").GetGroups().Single().GetFields().Single().SetValue("note");
            // Only BatteryForm is persisted, so the "note" answer on OtherForm is dropped, which
            // the checks below confirm.
            api.FormsToKeep(new List<string> { "BatteryForm" });
            api.CommitDb();
            UVTFormsDBFactory.DeleteFormSpecFile();
            // Deleting the source after the commit shows the attachment was stored as its own
            // copy.
            File.Delete(source);

            Assert.False(File.Exists(Path.Combine(_dir, "SampleSpec.xml")));
            var dbFile = UVTFormsDBFactory.GetFormDbFile();
            Assert.Equal(Path.Combine(_dir, "SampleDB.xml"), dbFile);
            var dbOnly = (BvtFormsApi)UVTFormsDBFactory.GetUvtFormsApi(true);
            Assert.Equal("2.1", dbOnly.GetDbVersion());
            Assert.False(dbOnly.IsEmpty("BatteryForm"));
            Assert.True(dbOnly.IsEmpty("OtherForm"));
            // The copy is named from the form, the field name "Report" and the original file name.
            var copy = Path.Combine(_dir, "Attachments", "BatteryForm_Report_report.pdf");
            Assert.Equal(new[] { copy }, dbOnly.GetExportedFiles("BatteryForm"));
            Assert.Equal("pdf", File.ReadAllText(copy));
            Assert.Equal("45.50", Field(OpenApi(), "Design capacity (Wh)").GetValue());
            var db = new BvtFormsDb();
            db.DeserializeFromPath(dbFile);
            // The database is keyed by field name ("Capacity"), not label, and holds the
            // normalised value.
            Assert.Equal("45.50", db.GetFieldValue("BatteryForm", "Capacity"));
            Assert.Null(db.GetFieldValue("OtherForm", "Note"));
        }

        [Fact]
        public void IsCompleteWhenEveryFieldNotDisabledByADependencyIsAnswered()
        {
            var api = OpenApi();
            // A new form has no answers, so it cannot be complete.
            Assert.False(api.IsComplete("BatteryForm"));

            // "No" disables the cells question and, through it, the capacity question.
            Field(api, "Does the system have a battery?").SetValue("No");
            Field(api, "Battery test report").SetValue("report.pdf");
            Field(api, "Model").SetValue("M1");
            Assert.True(api.IsComplete("BatteryForm"));

            // "Yes" enables the cells and capacity questions again, and neither has an answer.
            Field(api, "Does the system have a battery?").SetValue("Yes");
            Assert.False(api.IsComplete("BatteryForm"));
        }
    }
}
