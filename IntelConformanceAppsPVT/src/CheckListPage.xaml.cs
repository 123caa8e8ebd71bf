/*
 * Shows the selected platform's system preparation checklist, an HTML file, in a frame, and
 * manages the checklist part of the shared info panel. Checklist_Loaded builds the file path from
 * the platform for UBVTTestInfoMgr._tl.EL and shows the panel items, while construction and
 * unloading hide them again. SaveChecklist copies that file to a place the user chooses, and
 * ValidateMethod asks the user to confirm the pre-test warning. SaveChecklist relies on
 * m_checklistFile, which is set only on load.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Win32;
using Intel.PVT.Conformance;


namespace Intel.ConformanceApps.PVT
{
    /// <summary>
    /// Interaction logic for CheckListPage.xaml
    /// </summary>
    public partial class CheckListPage
    {
        #region Variables
        public ImageBrush bkgnd;
        private readonly InfoPanel m_infoPanelControl;
        private readonly MainWindow.MainWindowCallback m_mainCallback;

        /// <summary>
        /// Full path of the checklist HTML, set on each load from the selected platform.
        /// </summary>
        private string m_checklistFile;
        /// <summary>
        /// When true, loading the page sends Disable for this step through the main window
        /// callback.
        /// </summary>
        public bool DisableBackButton;

        #endregion

        #region [ Constructor method ]

        /// <summary> Constructor</summary>
        /// <param name="CallbackFunc"> Callback function </param>
        /// <param name="infoPanelControl"> Info panel control </param>
        /// <param name="disableBackButton"> Flag to hide back button </param>
        public CheckListPage(MainWindow.MainWindowCallback CallbackFunc, InfoPanel infoPanelControl, bool disableBackButton)
        {
            InitializeComponent();
            bkgnd = (ImageBrush)FindResource("CheckListBkgnd");
            m_mainCallback = CallbackFunc;
            m_infoPanelControl = infoPanelControl;
            DisableBackButton = disableBackButton;
            // The info panel items start hidden until Checklist_Loaded shows them.
            HideInfoPanel();
        }

        #endregion

        #region [ Help methods ]

        /// <summary> method to display CheckList </summary>
        private void DisplayChecklist()
        {
            try
            {
                // A missing file is fatal: after the message, the Abort option is sent for this
                // step. Other exceptions are only logged.
                if (File.Exists(m_checklistFile))
                {
                    //Create an instance of System.Uri and assign it to Source property
                    CheckListFrame.Source = new Uri(m_checklistFile);
                }
                else
                {
                    MsgBox msgBox = new MsgBox(Window.GetWindow(this), MsgBoxButton.OK, Properties.Resources.ErrorChecklist, Properties.Resources.OK);
                    msgBox.ShowDialog();
                    //Close the app.
                    m_mainCallback.Invoke(WizardStepPage.CheckList, MainWindow.UIcallbackOptions.Abort);
                }
            }
            catch (Exception ex)
            {
                Logger.Write("Exception occurred with reading Checklist HTML: " + ex, "CheckListPage", 1);
            }
        }

        public bool ValidateMethod()
        {
            MsgBox confirmationPreTest = new MsgBox(Window.GetWindow(this),
                Properties.Resources.PretestWarningMsg,
                "Warning",
                UserAlertOptions.YesNo, Icons.warning, FontColor.Blue, FontWght.Bold);

            // Returns the user's Yes or No answer as true or false.
            bool result = confirmationPreTest.ShowDialog().Value;
            return result;
        }

        #endregion

        #region [ Events methods ]

        /// <summary>
        /// On Loaded
        /// Actions when the page is loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Checklist_Loaded(object sender, RoutedEventArgs e)
        {
            // The path joins App.FullResourcePath with the CheckListFile of the platform that
            // matches the committed EL, so _tl.EL must already have been set when the platform was
            // selected.
            m_checklistFile = App.FullResourcePath + BrandsDataMgr.SelectedPlatform(UBVTTestInfoMgr._tl.EL).CheckListFile;
            m_infoPanelControl.ChecklistInfo.Visibility = Visibility.Visible;

            m_infoPanelControl.imageWarning.Visibility = Visibility.Visible;
            m_infoPanelControl.ChecklistInfo1.Visibility = Visibility.Visible;
            m_infoPanelControl.ChecklistInfo2.Visibility = Visibility.Visible;
            m_infoPanelControl.ChecklistInfo3.Visibility = Visibility.Visible;
            if (DisableBackButton)
                m_mainCallback.Invoke(WizardStepPage.CheckList, MainWindow.UIcallbackOptions.Disable);

            DisplayChecklist();
        }

        /// <summary>
        /// SaveChecklist
        /// Method for copying the checklist
        /// </summary>
        public void SaveChecklist()
        {
            // Any exception, for example from the copy, is caught, logged and shown to the user; an
            // existing file with the chosen name is overwritten.
            try
            {
                //Exact current directory
                string currentDir = Directory.GetCurrentDirectory();

                //Dialog box for saving file
                var saveFileDlg = new SaveFileDialog();
                saveFileDlg.AddExtension = true;
                saveFileDlg.FileName = "System Preparation Requirements";
                saveFileDlg.Filter = "HTML File|*.html";
                saveFileDlg.DefaultExt = "html";
                // The working directory is saved before the dialog and restored after it, because
                // the file dialog may change it.
                bool result = saveFileDlg.ShowDialog().Value;
                Directory.SetCurrentDirectory(currentDir);

                //Only if user confirmed to save the file
                if (result)
                {
                    //Copy checklist with custom file name.
                    File.Copy(m_checklistFile, saveFileDlg.FileName, true);
                }
            }
            catch (Exception ex)
            {
                Logger.Write("Exception occurred while saving Checklist HTML: " + ex, "CheckListPage", 1);
                MsgBox msgBox = new MsgBox(Window.GetWindow(this), MsgBoxButton.OK, "Unable to save the checklist: " + ex.Message, Properties.Resources.OK);
                msgBox.ShowDialog();
            }
        }

        /// <summary>
        /// Unload
        /// Actions when unloading this page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Checklist_Unloaded(object sender, RoutedEventArgs e)
        {
            HideInfoPanel();
        }

        /// <summary>
        /// HideInfoPanel
        /// Hide information panel
        /// </summary>
        private void HideInfoPanel()
        {
            // Also collapses WelcomeGrid, which Checklist_Loaded does not show again.
            m_infoPanelControl.ChecklistInfo.Visibility = Visibility.Collapsed;
            m_infoPanelControl.ChecklistInfo1.Visibility = Visibility.Collapsed;
            m_infoPanelControl.ChecklistInfo2.Visibility = Visibility.Collapsed;
            m_infoPanelControl.ChecklistInfo3.Visibility = Visibility.Collapsed;
            m_infoPanelControl.imageWarning.Visibility = Visibility.Collapsed;
            m_infoPanelControl.WelcomeGrid.Visibility = Visibility.Collapsed;
        }

        #endregion
    }
}
