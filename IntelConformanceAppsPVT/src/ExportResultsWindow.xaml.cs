/*
 * Exports the selected test's results, fingerprint and the user's company, project and notes to an
 * XML file through the shared ImportExportManager. IsOkToExport is what loads _ieData with the
 * result file list and fingerprint path; it rejects a test whose files are missing. PopulateData
 * shows the test details and any existing fingerprint HTML. exportButton_Click validates the path
 * and fields, copies the text boxes into _ieData and writes the file.
 */
using System;
using System.IO;
using System.Windows;
using Intel.PVT.ApplicationModel.ImportExport;
using Intel.PVT.Common;
using Intel.PVT.Conformance;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.ConformanceApps.PVT
{
    public class ExportResultsWindow : ImportExportResultsWindow
    {
        public ExportResultsWindow()
        {
        }

        private const string THIS_MODULE = "ExportResultsWindow";

        protected override void PopulateData()
        {
            var xmlResult = new FileInfo(App.ProgramDataPath + UBVTTestInfoMgr.GetSelectedTestInfo().XMLResultFile);
            // The test date shown is the result file's creation time on disk.
            _ieData.TestCreationDate = xmlResult.CreationTime;

            _ieData.PlatformName = BrandsDataMgr.SelectedPlatform(UBVTTestInfoMgr._tl.EL).Name + " " +
                                    BrandsDataMgr.SelectedPlatform(UBVTTestInfoMgr._tl.EL).DisplayInfoText;
            _ieData.TestName = UBVTTestInfoMgr.GetSelectedTestInfo().TestName;

            _ieData.ExportDate = DateTime.Now;

            exportButton.Visibility = Visibility.Visible;
            // Export starts disabled; key-up in the text boxes or a folder choice enables it once
            // company, project and path are all filled.
            exportButton.IsEnabled = false;
            exportBrowseButton.Visibility = Visibility.Visible;
            Title = "Ultrabook™ Verification Tool - Export Window";

            // Only a fingerprint HTML that already exists is shown; none is created here.
            if (File.Exists(HTMLFingerprintFilepath))
                fingerprintFrame.Source = new Uri(HTMLFingerprintFilepath);

            ImpExpGrid.DataContext = _ieData;

            Logger.Write("Export result target: " + _ieData.TestName, THIS_MODULE, 3);
        }


        protected override void exportButton_Click(object sender, RoutedEventArgs e)
        {
            // ValidateExportFolder runs first because it may rewrite the path text that
            // ExportResults reads below. The && stops at the first failed check, so at most one
            // warning appears.
            if (ValidateExportFolder() && ValidateEnteredExportData())
            {
                // _ieData receives the current box contents and the selected platform's EL just
                // before writing.
                _ieData.ProjectName = ProjectNameBlock.Text;
                _ieData.UserCompany = companyNameBlock.Text;
                _ieData.UserComments = userNoteBlock.Text;
                _ieData.EvaluationLevel = BrandsDataMgr.SelectedPlatform(UBVTTestInfoMgr._tl.EL).EL;

                try
                {
                    _ieMgr.ExportResults(_ieData, new FileInfo(filePathTextBox.Text));
                    Logger.Write("The test results were successfully exported to file: " + filePathTextBox.Text,
                                 THIS_MODULE, 3);
                    DisplayMessage(
                                        $"\nThe test results were successfully exported to file: {filePathTextBox.Text}",
                                        Icons.checkmark, "Done.");
                    // DialogResult true closes the dialog; after a failure, the window stays open
                    // for another try.
                    DialogResult = true;
                }

                catch (Exception ex)
                {
                    DisplayMessage("\nExport process did not succeed. " + ex.Message, Icons.warning, "Error");
                }
            }
        }


        /// <summary>
        /// Checks that the selected test has something to export and loads _ieData with absolute
        /// paths. Every failure, including any exception on the way, shows a message and returns
        /// false.
        /// </summary>
        public bool IsOkToExport()
        {
            try
            {
                // First check fingerprint file and result files exist, copy them to internal structure
                _ieData.ResultFiles.Clear();
                // The list is cleared first so repeated calls do not add the same files twice; a
                // test with no configured result files cannot be exported.
                if (UBVTTestInfoMgr.GetSelectedTestInfo().ResultFiles.Count == 0)
                {
                    var msgBox = new MsgBox(GetWindow(this),
                                        "\nResult files are missing for this test.", 
                                        "Error:",
                                        default(UserAlertOptions),
                                        Icons.warning,
                                        FontColor.Blue,
                                        FontWght.Normal);
                    msgBox.ShowDialog();
                    return false;
                }
                foreach (var info in UBVTTestInfoMgr.GetSelectedTestInfo().ResultFiles)
                {
                    var resultFile = Path.Combine(App.ProgramDataPath, info.Name);
                    // Only required files must exist. With A.xml required and present and B.log
                    // optional and absent, both are added, B.log is flagged Optional, and the
                    // check passes.
                    if (!info.Optional && !File.Exists(resultFile))
                    {
                        DisplayMessage($"\nA result file is missing for this test. File: {info.Name}", 
                                       Icons.warning, "Error");
                        return false;
                    }
                    var ieInfo = new ResultFileInfo
                    {
                        Name = resultFile,
                        Optional = info.Optional
                    };
                    _ieData.ResultFiles.Add(ieInfo);
                }

                // The path comes from the test's FingerprintFile, which a successful import also
                // sets; without that file, nothing is exported.
                var fpFile = Path.Combine(App.ProgramDataPath, UBVTTestInfoMgr.GetSelectedTestInfo().FingerprintFile);
                if (!File.Exists(fpFile))
                {
                    DisplayMessage($"\nFingerprint file '{XMLFingerprintFilename}' is missing for the selected test. Cannot export test results. ",
                                   Icons.warning, "Error");
                    return false;
                }
                _ieData.FingerprintFile = fpFile;

                // After version info is synced, the fingerprint XML goes through the system info
                // XSLT; an exception here is caught below like any other.
                _ieData.SyncVersionInfo();
                Utility.TransformXmlFile(_ieData.FingerprintFile, SystemInfoWindow.XsltFile); 
                return true;
            }
            catch (Exception e)
            {
                DisplayMessage(String.Format("\nAn exception occured while validating the test for exporting.{0}",
                                             e.Message),
                    Icons.warning, "Error");
                return false;
            }
        }
    }
}
