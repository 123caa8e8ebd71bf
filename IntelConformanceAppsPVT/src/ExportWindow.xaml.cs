/*
 * Collects the tester's details, saves the engine's results as timestamped XML and as
 * XSLT-rendered HTML, and writes the submission file. On load, the generate button is enabled only
 * when production mode is on, no tests were skipped, both signatures are valid and the target app
 * is TVT, BVT or EVT. CheckIfOKToExport applies the form and test-status gates for its caller.
 * ExportResults loads the tester fields into the engine's application data. It then either writes
 * the encrypted bytes with a printed HTML copy beside them or, when the production conditions
 * fail, saves only the printed HTML.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Win32;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.ApplicationModel.TestInfo;
using Intel.PVT.Conformance;
using Intel.Cryptography;
using Intel.PVT.UI.Forms;

namespace Intel.ConformanceApps.PVT
{
    /// <summary>
    ///     Interaction logic for ExportWindow.xaml
    /// </summary>
    public partial class ExportWindow
    {
        /// <summary>
        /// Shared by the XML and HTML writers: it supplies the engine's result XML and applies the
        /// XSLT transforms.
        /// </summary>
        private readonly XSLHelper _XSLhelper;
        private readonly ConformanceEngine _engine;
        private readonly InfoPanel _infoPanel;
        /// <summary>
        /// Read from a hidden text box in ExportContentRendered, so it is null until the window has
        /// rendered. The encrypted save dialog uses it for its filter and default extension.
        /// </summary>
        private string _encryptionExt;

        public ExportWindow(ConformanceEngine engine, InfoPanel infoPanel)
        {
            InitializeComponent();
            _engine = engine;
            _infoPanel = infoPanel;
            _XSLhelper = new XSLHelper(_engine);
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
             
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = "Intel® Brand Verification Tool - Generate Submission File";
            // All four conditions must hold. ExportResults repeats the same test to choose between
            // the encrypted and HTML-only paths.
            bool tmp = ConformanceEngine.ProductionEnabled && _engine.SkippedTestCount == 0 && _engine.ValidSignature && _engine.SimulatorInputSigValid;
            // The comparison is ordinal, so the target app must match exactly, including case.
            if(tmp && (string.CompareOrdinal(_engine.TargetApp, "TVT") == 0 || string.CompareOrdinal(_engine.TargetApp, "BVT") == 0 || string.CompareOrdinal(_engine.TargetApp, "EVT") == 0))
                generateFileBtn.IsEnabled = true;
            else
                generateFileBtn.IsEnabled = false;
            exportNameTextBox.Focus();
        }

        private void ExportContentRendered(object sender, EventArgs e)
        {
            // Any method other than the exact string AES gets the DES extension and note.
            if (_engine.GetEncryptionMethod().Equals("AES"))
            {
                infoNoteDES.Visibility = System.Windows.Visibility.Hidden;
                _encryptionExt = EnryptionExtAES.Text;
            }
            else
            {
                infoNoteAES.Visibility = System.Windows.Visibility.Hidden;
                _encryptionExt = EnryptionExtDES.Text;
            }
        }
        
        // Insert the form data into the XMl file before converting it to an HTML file.
        private void InsertFormsDataInXMLResult()
        {
            var tmp = UBVTTestInfoMgr._tl;
            string tmpSpec = BrandsDataMgr.SelectedPlatform(tmp.EL).TestFormsSpec;
            // The data file name comes from the spec name: for example, XSpec.xml gives XDB.xml
            // under ProgramDataPath.
            string formsDataFile = App.ProgramDataPath + tmpSpec.Replace("Spec.xml", "DB.xml");
            // If there is no forms data file, the result XML is left unchanged.
            if (File.Exists(formsDataFile))
                _engine.AddFormsDataToXMLResult(formsDataFile);
        }

        private bool HaveAllFormsCompleted()
        {
            var tmp = UBVTTestInfoMgr.GetTestInfoList();
            foreach(var info in tmp)
            {
                // Only entries with a form name are checked, so an empty list, or one with no
                // forms, returns true.
                if(!string.IsNullOrEmpty(info.FormName))
                {
                    // Status is compared as a string with the enum name, so it must read exactly
                    // Completed, as UpdateTestStatus writes it.
                    if(!info.Status.Equals(TestStatus.Completed.ToString()))
                        return false;
                }
            }
            return true;
        }

        internal static void CopyPlatformDumpFile(string timeStamp)
        {
                if (File.Exists("PlatformDump.xml"))
                {
                    // Rename the PlatformDump to include a timestamp on the filename, and move it to the ProgramAttachment folder.
                    string tmstmp = "PlatformDump." + timeStamp + ".XML";
                    // Both copies keep the original file. The timestamped copy goes to the current
                    // directory, and overwrite is allowed so that repeating a timestamp does not
                    // throw.
                    File.Copy("PlatformDump.XML", tmstmp, true);
                    File.Copy("PlatformDump.XML", App.ProgramDataPath + "PlatformDump.XML", true);
                    // The dump in the current directory is zipped, not the timestamped copy.
                    CopyZippedPlatformDumpToAttachmentsFolder("PlatformDump.XML");
                }
        }

        private static void CopyZippedPlatformDumpToAttachmentsFolder(string platformDumpFile)
        {
            if (File.Exists(platformDumpFile))
            {
                using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
                {
                    // Each call builds a new archive that holds only this one file and saves it
                    // under a fixed name in the attachments folder.
                    zip.AddFile(platformDumpFile);
                    zip.Comment = @"This is the zipped platformDump file with the timestamp in the filename";
                    zip.Save(App.ProgramAttachmentsPath + "\\" + "PlatformDump.zip");
                }
            }
        }

        private void Name_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled drops the typed text before it reaches the box; a keystroke is kept
            // only if it is a letter.
            e.Handled = !Regex.IsMatch(e.Text, @"[A-Za-z]");
        }

        private void Email_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Email keystrokes may be letters, digits, or one of @ . + _ -.
            e.Handled = !Regex.IsMatch(e.Text, @"[A-Za-z0-9@.+_-]");
        }

        private void CompanyName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Company names also allow parentheses and &, on top of the email set minus @.
            e.Handled = !Regex.IsMatch(e.Text, @"[A-Za-z0-9()&.+_-]");
        }

        private void viewResultBtn_Click(object sender, RoutedEventArgs e)
        {
            // Opens the copy that CopyResultFilesToProgramData writes, so SaveResultFiles must
            // have run for this file to exist.
            _infoPanel.ViewResults(this, App.ProgramDataPath + "BVTResult.html", true);
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            Utility.saveButton_Click(sender, e, true, "BVT");
        }

        private void generateFileBtn_Click(object sender, RoutedEventArgs e)
        {
            ExportResults();
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ShowWebPage(object sender, RequestNavigateEventArgs e)
        {
            _infoPanel.ShowWebPage(sender, e);
        }

        private void ShowProgramDataDirectory(object sender, RequestNavigateEventArgs e)
        {
            _infoPanel.ShowLocalFolder(sender, e);
        }

        private bool HaveFormsBeenUpdated()
        {
            //Get the test name that is set in the application's config file.
            string tmpLegacyTestName = System.Configuration.ConfigurationManager.AppSettings["LegacyTestName"];

            // Uses the same Spec.xml to DB.xml naming as InsertFormsDataInXMLResult.
            // GetLastWriteTime returns an earliest-possible placeholder time for a missing file,
            // so a missing forms file never counts as newer.
            DateTime formsLastWriteTime = System.IO.File.GetLastWriteTime(App.ProgramDataPath + BrandsDataMgr.SelectedPlatform(UBVTTestInfoMgr._tl.EL).TestFormsSpec.Replace("Spec.xml", "DB.xml"));
            DateTime resultsLastWriteTime = System.IO.File.GetLastWriteTime(App.ProgramDataPath + "BvtResult.xml");

            // A positive result means the forms were saved after the results XML was written, so
            // the results lack those edits and export is blocked.
            if (DateTime.Compare(formsLastWriteTime, resultsLastWriteTime) > 0)
            {
                string message = "You have updated some of the data in the test forms since you last ran the " + tmpLegacyTestName
                    + ".  You must run the " + tmpLegacyTestName + " again, in order to include the updated data in the submission file.";

                MsgBox msgbox = new MsgBox(null, message, "Warning!", UserAlertOptions.OK, Icons.warning, FontColor.Blue, FontWght.Normal);
                msgbox.ShowDialog();

                return true;
            }

            return false;
        }

        public bool CheckIfOKToExport()
        {
            //Get the test name that is set in the application's config file.
            string tmpLegacyTestName = System.Configuration.ConfigurationManager.AppSettings["LegacyTestName"];

            // The checks run in this order and the first failure stops the export: forms complete,
            // a target app set this session, results newer than forms, then the legacy test
            // status.
            if (!HaveAllFormsCompleted())
            {
                MsgBox cannotExportMsgBox1 = new MsgBox(null, "All forms must be completed before a file can be generated for submission to the Intel web portal.", "", UserAlertOptions.OK, Icons.warning, FontColor.Blue, FontWght.Normal);
                cannotExportMsgBox1.ShowDialog();
                return false;
            }

            if (string.IsNullOrEmpty(_engine.TargetApp))
            {
                string message = "In order to generate the submission file, you must first run the " 
                    + tmpLegacyTestName + " during this verification tool session.  "
                    + "Please run the " + tmpLegacyTestName + " and then try this action again.";
                
                MsgBox msgBox = new MsgBox(null, message, "", UserAlertOptions.OK, Icons.warning, FontColor.Blue, FontWght.Normal);
                msgBox.ShowDialog();
                return false;
            }

            if(HaveFormsBeenUpdated())
                return false;

            // If the configured test name has a record, its status decides; signatures decide only
            // when no record exists.
            var bvtTestInfo = UBVTTestInfoMgr.GetTestInfo(tmpLegacyTestName);
            // A stored status of "Not Run" matches the NotRun name only after its spaces are
            // removed.
            if (bvtTestInfo != null)
            {
                //Verify that the Legacy Test Status is Passed.
                if (!bvtTestInfo.Status.Equals(TestStatus.Passed.ToString()))
                {
                    //Check if the Status is 'Not Run'.
                    if (bvtTestInfo.Status.Replace(" ", "").Equals(TestStatus.NotRun.ToString()))
                    {
                        string tmp = string.Format("The {0} must be run before a file can be generated for submission to the Intel web portal.", System.Configuration.ConfigurationManager.AppSettings["LegacyTestName"]);
                        var cannotExportMsgBox = new MsgBox(null, tmp, "", UserAlertOptions.OK, Icons.warning, FontColor.Blue, FontWght.Normal);
                        cannotExportMsgBox.ShowDialog();
                        return false;
                    }

                    // Any status other than Passed or Not Run asks the user whether to go on.
                    var exportWarningMsgBox = new MsgBox(null, "The system has not passed all required tests. You should not generate a file for submission to the Intel web portal unless you have already discussed the failing issues with Intel and have been instructed to submit these failing results.\n\nWould you like to continue?", "Warning!", UserAlertOptions.YesNo, Icons.warning, FontColor.Blue, FontWght.Normal);
                    bool? Continue = exportWarningMsgBox.ShowDialog();
                    // Only an explicit No stops the export; a null dialog result falls through to
                    // true.
                    if (Continue.HasValue && !(bool)Continue)
                    {
                        return false;
                    }
                }
                return true;
            }

            return Utility.AreAllSignaturesValid();
        }

        public void ShowResults(System.Windows.Window win)
        {
            // Shows Result.html from BasePath, then warns if the System Preparation Test is
            // recorded as failed; a missing entry gives no warning.
            _infoPanel.ViewResults(win, App.BasePath + @"\Result.html", true);

            if (PVTTestInfoMgr.TestResults.ContainsKey("System Preparation Test") &&
                !PVTTestInfoMgr.TestResults["System Preparation Test"])
            {
                var msg = new MsgBox(null, Properties.Resources.SystemRequirementNotice, "Attention",
                                     UserAlertOptions.OK, Icons.warning, FontColor.Blue, FontWght.Normal);
                msg.Focus();
                msg.ShowDialog();
            }
        }

        public void ExportResults()
        {
            using (new Tracer("ExportPage"))
            {
                // Application data is cleared first so that repeated exports do not carry over
                // earlier entries.
                _engine.ClearApplicationData();

                // Currently, are results are 1.0, whether they came from legacy or
                // from XSL
                _engine.SetResultFileFormatVersion("1.0");

                // The platform entry joins the brand's technology and the platform's display text
                // with a space.
                _engine.AddApplicationData("Selected Platform",
                    BrandsDataMgr.SelectedBrand(UBVTTestInfoMgr._tl.EL).Technology + " " + BrandsDataMgr.SelectedPlatform(UBVTTestInfoMgr._tl.EL).DisplayInfoText);
                _engine.AddApplicationData("Tester Name", exportNameTextBox.Text);
                _engine.AddApplicationData("Tester Email", exportEmailTextBox.Text);
                _engine.AddApplicationData("Tester Comment", exportCommentTextBox.Text);
                _engine.AddApplicationData("Company Name", exportCompanyTextBox.Text);

                // This is the same test as in Window_Loaded, without the target-app check; failing
                // it leads to the HTML-only save.
                if (ConformanceEngine.ProductionEnabled && _engine.ValidSignature && _engine.SkippedTestCount == 0 && _engine.SimulatorInputSigValid)
                {
                    try
                    {
                        // The encrypted bytes are built before the dialog opens, so a failure here
                        // shows the error box without asking for a file name.
                        byte[] results = PortalResultsFormatter.GenerateEncryptedSctuResults(_engine,
                                                                                             App.ProgramDataPath,
                                                                                             App.ProgramAttachmentsPath);

                        // The save dialog can change the process's current directory. Restoring it
                        // keeps relative names such as BVTPrintedResult.html pointing at the same
                        // folder.
                        string currentDir = Directory.GetCurrentDirectory();
                        var dialog = new SaveFileDialog
                            {AddExtension = true, Filter = "Encrypted Results|*." + _encryptionExt, DefaultExt = _encryptionExt};

                        bool? result = dialog.ShowDialog();
                        Directory.SetCurrentDirectory(currentDir);

                        if (result == true)
                        {
                            string encryFileName = dialog.FileName;
        
                            // Forces the name to end in -BVT plus the extension, compared
                            // case-insensitively: results.ext becomes results-BVT.ext, while
                            // results-bvt.ext is kept.
                            if (!dialog.FileName.ToLower().EndsWith((@"-BVT." + _encryptionExt).ToLower()))
                            {
                                encryFileName = dialog.FileName.Replace("." + _encryptionExt, "-BVT." + _encryptionExt);
                            }

                            // FileMode.Create truncates any existing file the user chose to
                            // overwrite.
                            using (FileStream fileStream = File.Open(encryFileName, FileMode.Create))
                            {
                                fileStream.Write(results, 0, results.Length);
                                fileStream.Flush();
                                fileStream.Close();
                            }

                            // The printed copy shares the encrypted file's base name, for example
                            // results-BVT.html.
                            string htmlFileName = Path.ChangeExtension(encryFileName, ".html");

                            // Regenerates BVTPrintedResult.html in the current directory from the
                            // engine's present results before it is copied.
                            File.Delete("BVTPrintedResult.html");
                            SavePrintedHtmlResultsFile();

                            File.Copy("BVTPrintedResult.html", htmlFileName, true);

                        }
                    }
                    catch (Exception ex)
                    {
                        // Covers failures in formatting, writing and copying. Nothing is logged;
                        // the user is shown the exception's message.
                        var msgBox = new MsgBox(Window.GetWindow(this), MsgIcon.Exclamation,
                            Properties.Resources.ErrorExportResult + ex.Message, Properties.Resources.OK, null);
                        msgBox.ShowDialog();
                    }
                }
                else
                {
                    string currentDir = Directory.GetCurrentDirectory();
                    var dialog = new SaveFileDialog {AddExtension = true, Filter = "HTML File|*.html", DefaultExt = "html"};
                    var result = dialog.ShowDialog();
                    Directory.SetCurrentDirectory(currentDir);

                    if (result == true)
                    {
                        File.Delete("BVTPrintedResult.html");
                        SavePrintedHtmlResultsFile();
                        if (!File.Exists("BVTPrintedResult.html"))
                        {
                            var errorMsgBox = new MsgBox(Window.GetWindow(this), MsgIcon.Exclamation,
                                Properties.Resources.ErrorExportResult + "BVTPrintedResult.html", Properties.Resources.OK, null);
                            errorMsgBox.ShowDialog();
                            return;
                        }
                        File.Copy("BVTPrintedResult.html", dialog.FileName, true);
                        // A successful HTML save enables the generate button.
                        generateFileBtn.IsEnabled = true;
                    }
                }
            }
        }

        public void SaveResultFiles()
        {
            //The XMl Result file needs to be updated with Platform information
            InsertFormsDataInXMLResult();

            // The timestamped name is reused later as the source of the fixed-name program-data
            // copy.
            string xmlFileName = "xmlResults." + Utility.GenerateTimeStampForFilename() + ".XML";

            SaveXmlResultFileWithTimeStamp(xmlFileName);

            SaveResultHtmlFile();

            SavePrintedHtmlResultsFile();

            CopyResultFilesToProgramData(xmlFileName);
        }

        private void SaveXmlResultFileWithTimeStamp(string xmlFileName)
        {
            // The engine's XML is written as it is, under the timestamped name, in the current
            // directory.
            string tmpResults = _XSLhelper.GetEngineResults;
            File.WriteAllText(xmlFileName, tmpResults);
        }

        private void SaveResultHtmlFile()
        {
            string xslFileName = App.FullResourcePath + "NewTestResult2.xslt";
            SaveHtmlResultFile("Result.html", xslFileName);
        }

        private void SavePrintedHtmlResultsFile()
        {
            string xslFileName = App.FullResourcePath + "PrintTestResult2.xslt";
            SaveHtmlResultFile("BVTPrintedResult.html", xslFileName);
        }

        private void SaveHtmlResultFile(string filenameToSave, string xslFilename)
        {
            try
            {
                // Each call writes the results to a new temp XML file, because the transform takes
                // file URLs rather than strings.
                string xmlFileUrl = GetXmlFileUrl(_XSLhelper.GetEngineResults);
                string xslFileUrl = GetXslFileUrl(xslFilename);

                string tmpResults = _XSLhelper.ApplyXSLTransform(xmlFileUrl, xslFileUrl);

                File.WriteAllText(filenameToSave, tmpResults);

                // remove temp xml file. it is no longer required.
                var xmlFileUri = new Uri(xmlFileUrl);
                // GetXmlFileUrl leaves both an empty .tmp file and the .xml beside it; both are
                // deleted here, so a successful render leaves no temp files.
                if (File.Exists(xmlFileUri.LocalPath))
                {
                    File.Delete(xmlFileUri.LocalPath);
                }

                // remove temp file. it is no longer required.
                string tempFile = Path.ChangeExtension(xmlFileUri.LocalPath, ".tmp");
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so callers carry on with whatever file is
                // already on disk.
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(
                    string.Format("Exception occurred creating the {0} file: exception msg = {1}, exceptionType = {2}", filenameToSave, ex.Message, ex.GetType()), "ExportPage",
                    (int) Category.Exception);
            }
        }

        private string GetXslFileUrl(string xslFileName)
        {
            // GetFullPath resolves a relative name against the current directory before the file
            // URI is built.
            var xslPath = Path.GetFullPath(xslFileName);
            var uri = new Uri(xslPath);
            string xslUrl = uri.ToString();

            return xslUrl;
        }

        private string GetXmlFileUrl(string xmlResults)
        {
            // GetTempFileName creates a unique zero-length .tmp file. The results go to a sibling
            // file with an .xml extension, and SaveHtmlResultFile later deletes both.
            string xmlFileName = Path.GetTempFileName();
            var xmlPath = Path.ChangeExtension(xmlFileName, ".xml");
            File.WriteAllText(xmlPath, xmlResults);
            
            var xmlFilePath = new Uri(xmlPath);
            string xmlFileUrl = xmlFilePath.ToString();

            return xmlFileUrl;
        }

        private void CopyResultFilesToProgramData(string xmlFileName)
        {
            // Copies under fixed names: the timestamped XML becomes BVTResult.xml and Result.html
            // becomes BVTResult.html, the name viewResultBtn_Click opens under ProgramDataPath.
            Utility.CopyFileToProgramData("BVTPrintedResult.html", "BVTPrintedResult.html");
            Utility.CopyFileToProgramData(xmlFileName, "BVTResult.xml");
            Utility.CopyFileToProgramData("Result.html", "BVTResult.html");
        }

        public string GetWindowsTempDir()
        {
            string WindowsTempFolderPath;
            string SystemDrive;

            // Built from the windir variable, so C:\Windows gives C:\Windows\Temp\. An empty
            // string means that folder does not exist.
            SystemDrive = Environment.GetEnvironmentVariable("windir");
            WindowsTempFolderPath = SystemDrive + @"\Temp\";
            if (Directory.Exists(WindowsTempFolderPath))
                return WindowsTempFolderPath;

            return "";
        }
    }
}
