/*
 * One test of a test list: what it is (name, form, guides, executable, the result files it
 * leaves in program data) and where it stands (status text, alert colour and icon, the result,
 * HTML and fingerprint files of its last run or import). The console lists these objects as they
 * are, so ToString gives the test's name.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Intel.PVT.ApplicationModel.ImportExport;

namespace Intel.PVT.ApplicationModel.TestInfo
{
    public class TestInfo
    {
        public TestInfo()
        {
            ResultFiles = new List<ResultFileInfo>();
        }

        public string TestName { get; set; }

        /// <summary>
        /// Status text as the console writes it ("Passed", "Completed", "Failed", "Not Run",
        /// "Not Completed"); hand-off files from test programs carry a TestStatus member name.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Where the status came from, for example "Run locally" or "Imported".
        /// </summary>
        public string TestLocation { get; set; }

        /// <summary>
        /// An AlertColors name (Green, Yellow, Red).
        /// </summary>
        public string AlertColor { get; set; }

        /// <summary>
        /// Image file of the status, for example "GreenAlert.png".
        /// </summary>
        public string StatusIcon { get; set; }

        /// <summary>
        /// File names in program data of the last result (XML and HTML) and of the fingerprint
        /// taken with it.
        /// </summary>
        public string HTMLResultFile { get; set; }

        public string XMLResultFile { get; set; }

        public string FingerprintFile { get; set; }

        /// <summary>
        /// Name of the test's form in the forms spec; empty for a test that is run.
        /// </summary>
        public string FormName { get; set; }

        /// <summary>
        /// Program that runs the test outside the wizard.
        /// </summary>
        public string ExecutablePath { get; set; }

        /// <summary>
        /// Guides of the test in the resources folder: the help page and the PDF.
        /// </summary>
        public string TestGuideDoc { get; set; }

        public string TestGuidePDF { get; set; }

        /// <summary>
        /// Index of the test's brand in the brands file; lists without an EL take it from here.
        /// </summary>
        public string BrandIndex { get; set; }

        public Parameters Parameters { get; set; }

        /// <summary>
        /// The files in program data that make up the test's result; an export carries them and an
        /// import must bring every one that is not optional.
        /// </summary>
        [XmlArrayItem("ResultFile")]
        public List<ResultFileInfo> ResultFiles { get; set; }

        /// <summary>
        /// Oldest tool version whose exported results this test imports.
        /// </summary>
        public string MinImportVersion { get; set; }

        public override string ToString()
        {
            return TestName;
        }
    }
}
