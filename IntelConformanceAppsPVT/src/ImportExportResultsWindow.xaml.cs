/*
 * Shared base for the import, export and form-export windows; the XAML wires every button and text
 * box to handlers here. Window_Loaded calls the abstract PopulateData, so each subclass fills its
 * own data object and sets the grid's DataContext. The import, export and import-browse handlers
 * are empty virtuals that each subclass overrides. The base validates the export path and the
 * required user fields, and keeps the Export button's enabled state in step with the text boxes.
 * It also builds file paths from the selected test's result file name, renders form data to a
 * temporary HTML file, and holds one ImportExportManager per window.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Intel.PVT.ApplicationModel.ImportExport;
using Intel.PVT.ApplicationModel.SystemFingerprint;
using Intel.PVT.Common;
using Intel.PVT.Common.Entities;
using Intel.PVT.Conformance;
using Intel.PVT.Forms;
using Microsoft.Win32;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System.Windows.Controls;
using System.Collections.Generic;

namespace Intel.ConformanceApps.PVT
{
    public abstract partial class ImportExportResultsWindow
    {
        /// <summary>
        /// Root used as the default browse folder and for export names typed without a folder;
        /// after construction it always ends with a backslash.
        /// </summary>
        protected string HomeDrive;

        protected ImportExportResultsWindow()
        {
            InitializeComponent();

            // If HOMEDRIVE is unset or empty, C: is used; either way a backslash is appended, so
            // "D:" becomes "D:\".
            HomeDrive = System.Environment.GetEnvironmentVariable("HomeDrive");
            if (string.IsNullOrEmpty(HomeDrive))
                HomeDrive = "C:";
            HomeDrive = HomeDrive + @"\";

            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        /// Transforms form data with FormTransformer.xslt into a fresh .html temp file, passing
        /// CurPath and FormName as XSLT parameters. Without formDbObj it reads the forms DB file,
        /// and it returns null when that file, the XSLT or the form name is missing; with formDbObj
        /// it transforms that object instead. A null transform result throws.
        /// </summary>
        protected static FileInfo CreateFormHtmlFile(string formName, Serializeable formDbObj = null)
        {
            var strXsltPath = Path.Combine(App.FullResourcePath, "FormTransformer.xslt");
            string strHtmlPath = System.IO.Path.GetTempFileName();
            // GetTempFileName yields a unique name such as tmpA1.tmp; the extension is switched to
            // give tmpA1.html, and any file already at that path is deleted so the transform
            // writes a new one.
            File.Delete(strHtmlPath);
            strHtmlPath = Path.ChangeExtension(strHtmlPath, ".html");
            File.Delete(strHtmlPath);
            var xslParams = new List<XslParam> { new XslParam("CurPath", App.BasePath), new XslParam("FormName", formName) };

            FileInfo retval;
            if (formDbObj == null)
            {
                var xmlFormFile = new FileInfo(UVTFormsDBFactory.GetFormDbFile());

                if (!xmlFormFile.Exists || !new FileInfo(strXsltPath).Exists || string.IsNullOrEmpty(formName))
                {
                    Logger.Write("ExportFormWindow.CreateFormHtmlFile error: Invalid input(s).", "ImportExportResultsWindow.xaml.cs", 1);
                    return null;
                }

                retval = XslUtils.ApplyXslTransform(xmlFormFile, strHtmlPath, strXsltPath, xslParams);
            }
            else
            {
                retval = XslUtils.ApplyXslTransform(formDbObj, strHtmlPath, strXsltPath, xslParams);
            }

            if (retval == null)
                throw new Exception("Error creating form html file.");

            // Refresh reloads the size after the transform has written the file; output under 100
            // bytes is deleted, but the FileInfo is still returned.
            retval.Refresh();
            if (retval.Length < 100)
                retval.Delete();

            return retval;
        }

        /// <summary>
        /// Fingerprint HTML beside the selected test's result file: Result.xml under
        /// ProgramDataPath gives Result.fp.html in the same folder.
        /// </summary>
        protected string HTMLFingerprintFilepath
        {
            get
            {
                return Path.ChangeExtension(Path.Combine(App.ProgramDataPath, UBVTTestInfoMgr.GetSelectedTestInfo().
                    XMLResultFile), ".fp.html");
            }
        }

        /// <summary>
        /// A bare file name, not a path: every ".xml" in the result name is replaced, so Result.xml
        /// becomes Result.fp.xml.
        /// </summary>
        protected string XMLFingerprintFilename
        {
            get
            {
                return UBVTTestInfoMgr.GetSelectedTestInfo().
                    XMLResultFile.Replace(".xml", ".fp.xml");
            }
        }

        protected string XMLResultFilepath
        {
            get
            {
                return Path.Combine(App.ProgramDataPath, UBVTTestInfoMgr.GetSelectedTestInfo().
                        XMLResultFile);
            }
        }

        /// <summary>
        /// Also a bare name: Result.xml becomes Result.html.
        /// </summary>
        protected string HTMLResultFilename
        {
            get
            {
                return UBVTTestInfoMgr.GetSelectedTestInfo().
                    XMLResultFile.Replace(".xml", ".html");
            }
        }

        protected string FormHTMLFilepath
        {
            get
            {
                return UVTFormsDBFactory.GetFormDbFile().Replace(".xml", ".html");
            }
        }

        /// <summary>
        /// Runs from Window_Loaded, after InitializeComponent, so the named controls exist. Each
        /// override fills its data object, shows its own buttons and sets ImpExpGrid.DataContext,
        /// which the XAML bindings read.
        /// </summary>
        protected abstract void PopulateData();

        /// <summary>
        /// Bound to the grid; the export window fills it locally, and the import window replaces it
        /// with the imported result info.
        /// </summary>
        protected TestResultInfo _ieData = new TestResultInfo();

        /// <summary>
        /// One manager per window, rooted at the program data and attachments folders; the import
        /// window calls BeginImportResults and EndImportResults on this same instance from two
        /// different handlers.
        /// </summary>
        protected ImportExportManager
                            _ieMgr = new ImportExportManager
                                            {
                                                ProgramDataDir = new DirectoryInfo(App.ProgramDataPath),
                                                AttachmentsDir = new DirectoryInfo(App.ProgramAttachmentsPath)
                                            };

        /// <summary>
        /// Shows a modal message owned by the window that hosts this one and returns only after the
        /// user closes it.
        /// </summary>
        protected void DisplayMessage(string msg, Icons icon, string title)
        {
            var msgBox = new MsgBox(GetWindow(this),
                                    msg,
                                    title,
                                    default(UserAlertOptions),
                                    icon,
                                    FontColor.Blue,
                                    FontWght.Normal);
            msgBox.ShowDialog();
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PopulateData();
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Cancels Paste and Cut on the company, project and notes boxes. The Export button state
        /// is only recalculated on key-up, so text changed without a keystroke would not update it.
        /// </summary>
        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Paste ||
                e.Command == ApplicationCommands.Cut)
                e.Handled = true;
        }

        /// <summary>
        /// Runs after each key in the company, project and path boxes; Export is enabled only when
        /// all three are non-empty. Whitespace-only text counts as filled.
        /// </summary>
        private void textBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (string.IsNullOrEmpty(ProjectNameBlock.Text) ||
                string.IsNullOrEmpty(companyNameBlock.Text) ||
                string.IsNullOrEmpty(filePathTextBox.Text))
            {
                exportButton.IsEnabled = false;
            }
            else
            {
                exportButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Notes are optional; only company and project are required, and the warning is shown when
        /// either one is empty.
        /// </summary>
        protected bool ValidateEnteredExportData()
        {
            if (string.IsNullOrEmpty(ProjectNameBlock.Text) ||
                string.IsNullOrEmpty(companyNameBlock.Text))
            {
                DisplayMessage("\nYou must fill in the compnay and project name information.", Icons.warning, "Error");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Normalizes the path in filePathTextBox in place, so callers must read the text box only
        /// after this returns true. A bare name is placed under HomeDrive and gets .xml added, so
        /// "report" becomes "C:\report.xml". A name with another extension, such as "D:\out\r.txt",
        /// is rejected, and so is a folder that does not exist.
        /// </summary>
        protected bool ValidateExportFolder()
        {
            string fname = Path.GetFileName(filePathTextBox.Text);
            string dirname = Path.GetDirectoryName(filePathTextBox.Text);

            if (string.IsNullOrEmpty(fname))
            {
                DisplayMessage("\nYou must select or type a valid export file path.", Icons.warning, "Error");
                return false;
            }
            if (string.IsNullOrEmpty(dirname))
            {
                filePathTextBox.Text = HomeDrive + fname;
            }
            else
            {
                if (!Directory.Exists(dirname))
                {
                    DisplayMessage("\nInvalid export file path specified. Please select or type a valid export file path.", Icons.warning, "Error");
                    return false;
                }
            }
            // The extension test uses the name as typed; after ".xml" is appended, the text box
            // holds the final path.
            if (string.IsNullOrEmpty(Path.GetExtension(fname)))
            {
                filePathTextBox.Text = filePathTextBox.Text + ".xml";
            }
            else
            {
                if (string.Compare(Path.GetExtension(fname), ".xml", System.StringComparison.OrdinalIgnoreCase) != 0)
                {
                    DisplayMessage("\nExport file names must have an '.XML' extension. Please select or type a valid a export file path.", Icons.warning, "Error");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true with the chosen path when the user confirms; on cancel, fname stays empty.
        /// </summary>
        protected bool DisplayImportBrowseDialogBox(out string fname)
        {
            fname = String.Empty;

            // Keep the current directory.
            var prevDir = Directory.GetCurrentDirectory();

            var dlg = new OpenFileDialog
            {
                AddExtension = true,
                Filter = "Import Files|*.xml",
                DefaultExt = "xml"
            };

            bool dlgResult = dlg.ShowDialog().Value;
            if (dlgResult)
                fname = dlg.FileName;

            // Browsing in OpenFileDialog can change the process working directory, so it is
            // restored to keep relative paths resolving as before.
            Directory.SetCurrentDirectory(prevDir);
            return dlgResult;
        }


        /// <summary>
        /// Puts a generated name in the chosen folder. For test "Battery Life" in C:\Data, the text
        /// becomes C:\Data\Export_BatteryLife_, then the yyyy_MM_dd.HH_mm timestamp and .xml; HH is
        /// the 24-hour hour.
        /// </summary>
        protected void exportBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var dirDialog =
                new System.Windows.Forms.FolderBrowserDialog
                {
                    Description =
                        "Select the directory where you would like to store the exported result files.",
                    SelectedPath = HomeDrive
                };

            using (dirDialog)
            {
                if (dirDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // A drive root such as C:\ has no parent and already ends with a backslash, so
                    // one is added only for deeper folders such as C:\Data.
                    filePathTextBox.Text = !string.IsNullOrEmpty(Path.GetDirectoryName(dirDialog.SelectedPath))
                                               ? dirDialog.SelectedPath + @"\"
                                               : dirDialog.SelectedPath;

                    filePathTextBox.Text = filePathTextBox.Text + "Export_" +
                                           UBVTTestInfoMgr.GetSelectedTestInfo().TestName.Replace(" ", "") + "_" +
                                           Utility.GenerateTimeStampForFilename() + ".xml";
                    // Setting the text in code raises no key-up, so the check from
                    // textBox_PreviewKeyUp is repeated here.
                    if (!string.IsNullOrEmpty(ProjectNameBlock.Text) &&
                        !string.IsNullOrEmpty(companyNameBlock.Text))
                    {
                        exportButton.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Empty defaults; the XAML binds all three buttons to these, and each subclass overrides
        /// the ones it shows.
        /// </summary>
        protected virtual void importButton_Click(object sender, RoutedEventArgs e)
        {}

        protected virtual void exportButton_Click(object sender, RoutedEventArgs e)
        {}


        protected virtual void importBrowseButton_Click(object sender, RoutedEventArgs e)
        {}

    }
}
