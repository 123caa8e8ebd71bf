/*
 * Imports a saved verification form in two stages. Browsing for a file calls BeginImportForm to
 * load and preview the package without storing it. The import button then calls EndImportForm to
 * store it and commits the forms database. PopulateData fills a FormImportRequest from the
 * selected platform and test, binds it to the grid, and leaves import disabled until a file has
 * been previewed. The forms API and the loaded package are kept in fields between the two clicks,
 * so the browse step must succeed before import runs, and the user is warned first about attached
 * files the import will delete.
 */
using System;
using System.Windows;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Intel.PVT.Forms;
using Intel.PVT.Conformance;
using Intel.PVT.ApplicationModel;
using Intel.PVT.ApplicationModel.ImportExport;
using Microsoft.Practices.EnterpriseLibrary.Logging;


namespace Intel.ConformanceApps.PVT
{

    public class ImportFormWindow : ImportExportResultsWindow
    {

        #region private data members

        public new const string THIS_MODULE = "ImportFormWindow";
        /// <summary>
        /// Set only by CanAccessFormsMgr during a browse; importButton_Click, CheckForAttachments
        /// and IsFilledOut all read it, so they rely on a browse having run first.
        /// </summary>
        private BvtFormsApi _formsMgr;
        /// <summary>
        /// Describes the target form; filled in PopulateData, passed to BeginImportForm, and bound
        /// to the grid until a preview replaces that binding.
        /// </summary>
        private readonly FormImportRequest _formRequestData = new FormImportRequest();

        /// <summary>
        /// Package returned by BeginImportForm; its ExportInfo and ExportedForm feed the preview,
        /// and the same object is handed to EndImportForm on import.
        /// </summary>
        private FormExportPackage _formToImport;

        #endregion private data members

        #region constructor

        public ImportFormWindow()
        {
        }

        #endregion constructor

        #region override base abstract methods

        protected override void PopulateData()
        {

            // The platform name is Name and DisplayInfoText joined by one space, so Name "A1" with
            // text "Rev B" gives "A1 Rev B".
            _formRequestData.PlatformName = BrandsDataMgr.SelectedPlatform(UBVTTestInfoMgr._tl.EL).Name + " " + BrandsDataMgr.SelectedPlatform(UBVTTestInfoMgr._tl.EL).DisplayInfoText;

            _formRequestData.FormName = UBVTTestInfoMgr.GetSelectedTestInfo().FormName;
            _formRequestData.Label = UBVTTestInfoMgr.GetSelectedTestInfo().TestName;
            _formRequestData.EvaluationLevel = BrandsDataMgr.SelectedPlatform(UBVTTestInfoMgr._tl.EL).EL;


            importButton.Visibility = importBrowseButton.Visibility = Visibility.Visible;
            filepathTextLabel.Content = "Import Filepath: *";
            companyNameLabel.Content = "Company:";
            projectNameLabel.Content = "Project Name:";



            Title = @"Ultrabook™ Verification Tool - Form Import Window";
            HTMLtitle.Header = "Content";
            filePathTextBox.Text = "To begin, please select a file to import...";
            completionDateLabel.Content = "Form Date:";

            // Stays disabled until a browse produces a previewed package, so import cannot run
            // before _formToImport is loaded.
            importButton.IsEnabled = false;
            companyNameBlock.IsReadOnly = true;
            ProjectNameBlock.IsReadOnly = true;
            userNoteBlock.IsReadOnly = true;
            filePathTextBox.IsReadOnly = true;
            ImpExpGrid.DataContext = _formRequestData;

            Logger.Write("Import form target: " + _formRequestData.FormName, THIS_MODULE, LogLvl);
        }

        const int LogLvl = 3;

        protected override void importButton_Click(object sender, RoutedEventArgs e)
        {

            // If the user declines the attachment warning, the method returns before anything is
            // stored.
            if (!CheckForAttachments())
                return;

            try
            {
                // If this throws, the method returns after the message, so CommitDb is skipped and
                // the dialog stays open.
                _ieMgr.EndImportForm(_formsMgr, _formToImport);

            }

            catch (Exception ex)
            {

                DisplayMessage("\nUnable to perform import of the form. " + ex.Message, Icons.warning, "Error");

                return;
            }
            _formsMgr.CommitDb();


            Logger.Write("Form was imported successfully.", THIS_MODULE, LogLvl);

            DisplayMessage("\nForm was imported successfully.", Icons.checkmark, "Done.");

            // Setting DialogResult closes the window and reports success to whoever called
            // ShowDialog.
            DialogResult = true;

        }


        protected override void importBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            string selectFilePath;
            // If the file dialog is cancelled, the path, preview and button state are left as they
            // were.
            if (DisplayImportBrowseDialogBox(out selectFilePath))
            {
                filePathTextBox.Text = selectFilePath;

                Logger.Write("Attempting to import form from file: " + selectFilePath, THIS_MODULE, LogLvl);

                try
                {
                    if (CanAccessFormsMgr())
                    {
                        // Loads the chosen file into a package for preview only; nothing is
                        // committed to the database at this step.
                        _formToImport = _ieMgr.BeginImportForm(_formsMgr, _formRequestData, new FileInfo(filePathTextBox.Text), false, false);
                    }
                    else
                    {
                        filePathTextBox.Text = "To begin, please select a file to import...";
                        importButton.IsEnabled = false;
                        return;
                    }


                    //pass the ExportInfo to display it
                    ImpExpGrid.DataContext = _formToImport.ExportInfo;

                    //import the HTML
                    var tmpHtmlFile = CreateFormHtmlFile(_formToImport.ExportedForm.Name, _formToImport);

                    // The preview frame is pointed at the HTML only when the file was actually
                    // written.
                    if (tmpHtmlFile.Exists)
                    {
                        fingerprintFrame.Source = new Uri(tmpHtmlFile.FullName);
                    }

                    importButton.IsEnabled = true;

                }
                catch (Exception ex)
                {

                    // Any failure while loading or previewing resets the path text and disables
                    // import, so the half-loaded result cannot be stored.
                    DisplayMessage("\nUnable to import form from the selected file.\n\n" + ex.Message, Icons.warning, "Error");

                    filePathTextBox.Text = "To begin, please select a file to import...";

                    importButton.IsEnabled = false;
                }
            }
        }

        private bool CanAccessFormsMgr()
        {
            // A null result, or an object of another type, becomes null through the cast; that is
            // reported and false is returned.
            _formsMgr = UVTFormsDBFactory.GetUvtFormsApi(false) as BvtFormsApi; ;
            
            if (_formsMgr == null)
            {

                
                DisplayMessage("\nUnable to import form, infrastructure not properly initialized.", Icons.warning, "Error");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Asks the forms API whether the selected form is complete; it needs _formsMgr to be set
        /// by a browse first.
        /// </summary>
        public bool IsFilledOut { get { return _formsMgr.IsComplete(UBVTTestInfoMgr.GetSelectedTestInfo().FormName); } }


        #endregion override base class abstract methods

        #region public methods






        public bool CheckForAttachments()
        {

            // Lists the files currently attached to the selected form, which are the ones the
            // import will delete.
            List<string> attachments = _formsMgr.GetExportedFiles(UBVTTestInfoMgr.GetSelectedTestInfo().FormName);

            if (attachments.Count > 0)
            {
                StringBuilder attachmentsStrBuilder = new StringBuilder();
                foreach (var fname in attachments)
                {
                    attachmentsStrBuilder.Append("- ");
                    attachmentsStrBuilder.Append(fname);
                    attachmentsStrBuilder.Append("\n");
                }
                // Each name becomes a line "- name", and Trim drops the last newline, so files a
                // and b read "- a\n- b." in the message.
                string msg = string.Format("The following attached files will be deleted from your current form if you proceed.\n\n{0}. \n\nWould you like to continue?", attachmentsStrBuilder.ToString().Trim());
                MsgBox wouldyoulikelikelikelikedialog = new MsgBox(Window.GetWindow(this), msg, "Warning", UserAlertOptions.YesNo, Icons.warning, FontColor.Blue, FontWght.Normal);

                var result = wouldyoulikelikelikelikedialog.ShowDialog();
                // A dialog closed without a choice returns null, which counts as No; when there
                // are no attachments the import goes ahead without asking.
                return result != null && (bool)result;

            }
            return true;
        }



        #endregion public methods

    }


}
