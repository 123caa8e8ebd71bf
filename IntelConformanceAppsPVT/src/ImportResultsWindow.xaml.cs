/*
 * Imports test results exported elsewhere, in two steps. PopulateData builds a TestImportRequest
 * describing the selected test, platform, app version, expected result files and minimum import
 * version. It locks the user fields, since they only display imported data. Browsing passes the
 * request and the chosen file to BeginImportResults, shows the file's fingerprint and swaps the
 * displayed data to the imported info. The Import button calls EndImportResults and records the
 * new file names on the selected test; Ctrl+S makes the manager skip its version check.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Intel.PVT.ApplicationModel.ImportExport;
using Intel.PVT.ApplicationModel.SystemFingerprint;
using Intel.PVT.Common;
using Intel.PVT.Conformance;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.ConformanceApps.PVT
{
    public class ImportResultsWindow : ImportExportResultsWindow
    {
        public ImportResultsWindow()
        {
        }

	/// <summary>
	/// Filled once in PopulateData and reused on every browse, so each file picked is checked
	/// against the same target test.
	/// </summary>
	private	readonly TestImportRequest _importRequestData = new TestImportRequest();

        private const string THIS_MODULE = "ImportResultsWindow";

        protected override void PopulateData()
        {
            _importRequestData.PlatformName = BrandsDataMgr.SelectedPlatform(UBVTTestInfoMgr._tl.EL).Name + " " +
                                        BrandsDataMgr.SelectedPlatform(UBVTTestInfoMgr._tl.EL).DisplayInfoText;
            _importRequestData.TestName = UBVTTestInfoMgr.GetSelectedTestInfo().TestName;
            _importRequestData.EvaluationLevel = BrandsDataMgr.SelectedPlatform(UBVTTestInfoMgr._tl.EL).EL;
            _importRequestData.Version = UVTVersion.Make(UBVTTestInfoMgr.TestInfoListObject.AppVersion);
            _importRequestData.ResultFiles = UBVTTestInfoMgr.GetSelectedTestInfo().ResultFiles;
            _importRequestData.MinRequiredVersion = UVTVersion.Make(UBVTTestInfoMgr.GetSelectedTestInfo().MinImportVersion);

            importButton.Visibility = Visibility.Visible;
            importBrowseButton.Visibility = Visibility.Visible;
            // The asterisks are dropped because company and project come from the imported file
            // rather than from the user.
            filepathTextLabel.Content = "Import Filepath: *";
            companyNameLabel.Content = "Company:";
            projectNameLabel.Content = "Project Name:";
            Title = "Ultrabook™ Verification Tool - Import Window";
            filePathTextBox.Text = "To begin, please select a file to import...";
            // Import stays off until a browsed file returns a fingerprint.
            importButton.IsEnabled = false;
            companyNameBlock.IsReadOnly = true;
            ProjectNameBlock.IsReadOnly = true;
            userNoteBlock.IsReadOnly = true;
            filePathTextBox.IsReadOnly = true;

            ImpExpGrid.DataContext = _importRequestData;

            Logger.Write("Import result target: " + _importRequestData.TestName, THIS_MODULE, 3);
        }

        /// <summary>
        /// Completes the import begun by the last successful browse. On failure the window stays
        /// open so another file can be tried. On success, the selected test's fingerprint and HTML
        /// names are set to the names derived from its result file, and DialogResult closes a
        /// window shown with ShowDialog.
        /// </summary>
        protected override void importButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _ieMgr.EndImportResults();
            }
            catch (Exception ex)
            {
                DisplayMessage("\nUnable to perform import of the test results. " + ex.Message, 
                               Icons.warning, "Error");
                return;
            }

            Logger.Write("Test results were imported successfully.", THIS_MODULE, 3);
            DisplayMessage("\nTest results were imported successfully.", Icons.checkmark, "Done.");

            UBVTTestInfoMgr.GetSelectedTestInfo().FingerprintFile = XMLFingerprintFilename;
            UBVTTestInfoMgr.GetSelectedTestInfo().HTMLResultFile = HTMLResultFilename;

            DialogResult = true;
        }
        

        protected override void importBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            string fname;
            if (DisplayImportBrowseDialogBox(out fname))
            {
                filePathTextBox.Text = fname;
                Logger.Write(@"Attempting to import file: " + filePathTextBox.Text, THIS_MODULE, 3);

                try
                {
                    _ieMgr.BeginImportResults(_importRequestData, new FileInfo(filePathTextBox.Text));

                    SystemFingerprintInfo fingerprintInfo = _ieMgr.GetImportedResultFingerprint();

                    // Import is enabled only when the file yields a fingerprint; that fingerprint
                    // is rendered to HTMLFingerprintFilepath with the system info XSLT and shown
                    // in the frame if the file was written.
                    if (fingerprintInfo != null)
                    {
                        var resultFile = XslUtils.ApplyXslTransform(fingerprintInfo, HTMLFingerprintFilepath, SystemInfoWindow.XsltFile);
                        if (resultFile.Exists)
                            fingerprintFrame.Source = new Uri(resultFile.FullName);
                        importButton.IsEnabled = true;
                    }
                    else
                    {
                        fingerprintFrame.Source = null;
                        importButton.IsEnabled = false;
                    }

                    _ieData = _ieMgr.ImportTestResultInfo;
                    // Rebinding the grid shows the company, project, notes and dates stored in the
                    // imported file, in place of the request's target details.
                    ImpExpGrid.DataContext = _ieData;
                }
                catch (Exception ex)
                {
                    DisplayMessage("\nUnable to import from the selected file.\n\n" + ex.Message, Icons.warning, "Error");
                    filePathTextBox.Text = "To begin, please select a file to import...";
                    importButton.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Ctrl+S, with either Ctrl key, turns on IgnoreVersionCheck for this window's manager;
        /// nothing here turns it off again.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.S)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
                    Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    _ieMgr.IgnoreVersionCheck = true;
                }
            }
        }
    }
}
