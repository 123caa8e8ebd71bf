/*
 * Exports the selected test's filled-in form, with company, project and notes, to an XML file.
 * IsOkToExport must be called before Export is used: it rejects a missing or empty forms database
 * and stores the BvtFormsApi that exportButton_Click passes to ExportForm. PopulateData renders
 * the form to HTML and shows it in the frame that the base window uses for the fingerprint.
 */
using System;
using System.IO;
using System.Windows;
using Intel.PVT.ApplicationModel.ImportExport;
using Intel.PVT.Common;
using Intel.PVT.Conformance;
using Intel.PVT.Forms;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.ConformanceApps.PVT
{
    public class ExportFormWindow : ImportExportResultsWindow
    {
        private const string THIS_MODULE = "ExportFormWindow";
        private readonly FormExportInfo _formExportInfo = new FormExportInfo();
        /// <summary>
        /// Set only in IsOkToExport; it is null before that call, or when the forms API is of
        /// another type.
        /// </summary>
        private BvtFormsApi _formsMgr;

        public ExportFormWindow()
        {
        }

        protected override void PopulateData()
        {
            // No form object is passed, so CreateFormHtmlFile reads the forms DB file.
            var exportedFormFile = CreateFormHtmlFile(UBVTTestInfoMgr.GetSelectedTestInfo().FormName);
            var xmlFormFile = new FileInfo(UVTFormsDBFactory.GetFormDbFile());
            // The form date shown is the forms DB file's last write time.
            _formExportInfo.FormModifyDate = xmlFormFile.LastWriteTime;

            _formExportInfo.PlatformName = BrandsDataMgr.SelectedPlatform(UBVTTestInfoMgr._tl.EL).Name + " " +
                                    BrandsDataMgr.SelectedPlatform(UBVTTestInfoMgr._tl.EL).DisplayInfoText;
            _formExportInfo.FormName = UBVTTestInfoMgr.GetSelectedTestInfo().FormName;
            _formExportInfo.Label = UBVTTestInfoMgr.GetSelectedTestInfo().TestName;
            _formExportInfo.ExportDate = DateTime.Now;
            _formExportInfo.FormDbVersion = UVTFormsDBFactory.GetUvtFormsApi(true).GetDbVersion();
            _formExportInfo.AppVersion = UVTVersion.Make(UBVTTestInfoMgr.UVTVersion);

            // The frame shared with the fingerprint view shows form content here, so its header
            // and date label are renamed.
            HTMLtitle.Header = "Content";
            completionDateLabel.Content = "Form Date:";

            exportButton.Visibility = Visibility.Visible;
            exportButton.IsEnabled = false;
            exportBrowseButton.Visibility = Visibility.Visible;
            Title = "Ultrabook™ Verification Tool - Form Export Window";

            if (exportedFormFile.Exists)
                fingerprintFrame.Source = new Uri(exportedFormFile.FullName);

            ImpExpGrid.DataContext = _formExportInfo;

            Logger.Write("Export form target: " + _formExportInfo.FormName, THIS_MODULE, 3);
        }

        protected override void exportButton_Click(object sender, RoutedEventArgs e)
        {
            // Same order as the results export: the path is normalized first, then the required
            // fields are checked, then the values are copied into _formExportInfo.
            if (ValidateExportFolder() && ValidateEnteredExportData())
            {
                _formExportInfo.ProjectName = ProjectNameBlock.Text;
                _formExportInfo.UserCompany = companyNameBlock.Text;
                _formExportInfo.UserComments = userNoteBlock.Text;
                _formExportInfo.EvaluationLevel = BrandsDataMgr.SelectedPlatform(UBVTTestInfoMgr._tl.EL).EL;

                try
                {
                    _ieMgr.ExportForm(_formsMgr, _formExportInfo, new FileInfo(filePathTextBox.Text), false);
                    Logger.Write("The form was successfully exported to file: " + filePathTextBox.Text,
                                 THIS_MODULE, 3);
                    DisplayMessage($"\nThe test results were successfully exported to file: {filePathTextBox.Text}",
                                   Icons.checkmark, "Done.");
                    DialogResult = true;
                }

                catch (Exception ex)
                {
                    DisplayMessage("\nExport process did not succeed. " + ex.Message, Icons.warning, "Error");
                }
            }
        }

        /// <summary>
        /// Fails when there is no forms DB file or when the selected test's form holds no data. If
        /// the cast to BvtFormsApi yields null, the emptiness check is skipped and true is
        /// returned.
        /// </summary>
        public bool IsOkToExport()
        {
            if (string.IsNullOrEmpty(UVTFormsDBFactory.GetFormDbFile()))
            {
                DisplayMessage("\nThere is no form data to export.", Icons.warning, "Error");
                return false;
            }

            _formsMgr = (UVTFormsDBFactory.GetUvtFormsApi(true) as BvtFormsApi);

            if (_formsMgr != null && _formsMgr.IsEmpty(UBVTTestInfoMgr.GetSelectedTestInfo().FormName))
            {
                DisplayMessage("\nThere is no form data to export.", Icons.warning, "Error");
                return false;
            }

            return true;
        }
    }
}
