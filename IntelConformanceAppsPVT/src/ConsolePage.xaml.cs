/*
 * Drives the console step of the wizard: it binds the shared test list held by UBVTTestInfoMgr to
 * a ListBox, shows the selected test's help document in the InfoPanel, and reports button states
 * to the main window through MainWindowEventCallback. Double-clicking a test, or calling
 * RunLocally_Clicked, either advances to the full suite, opens a form, or runs the system
 * preparation check. The full suite can first be gated by a hypervisor warning and a Thunderbolt
 * dialog whose Reboot choice restarts the machine. External test executables run as child
 * processes; when one exits, its result is imported on the UI thread, signed, and the window is
 * released. Every status change writes to the shared TestInfo entries, so the list, the buttons
 * and later pages all read the same state, addressed by _currentListboxIndex.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Intel.PVT.Forms;
using Intel.PVT.Forms.LocControls;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Win32;
using Intel.PVT.Common;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using System.Windows.Input;
using Intel.PVT.Detection.Platform.PlatformLib;
using Intel.PVT.Detection.Platform.PlatformLib.ThunderboltData;
using Intel.PVT.ApplicationModel.TestInfo;
using Intel.PVT.Conformance;

namespace Intel.ConformanceApps.PVT
{
    public partial class ConsolePage : UserControl
    {
        /// <summary>
        /// Background brush loaded from the ConsoleBkgnd resource in the constructor; FindResource
        /// throws if that key cannot be resolved, so the page cannot be built without it.
        /// </summary>
        public ImageBrush bkgnd;
        /// <summary>
        /// Shared info panel owned by the caller; this page hides its console grid on construction
        /// and unload and shows it once a test is selected.
        /// </summary>
        private readonly InfoPanel _infoPanelControl;
        /// <summary>
        /// Sends page-level requests such as enabling import, pausing, releasing or moving to the
        /// next page; every call passes WizardStepPage.Console as the source.
        /// </summary>
        private readonly MainWindow.MainWindowCallback MainWindowEventCallback;
        /// <summary>
        /// Engine that receives the forms database path and data directory on every load and is
        /// handed to the system preparation window.
        /// </summary>
        readonly private ConformanceEngine _engine;
        /// <summary>
        /// Position of the selected test in UBVTTestInfoMgr's list; each selection or double-click
        /// copies it into UBVTTestInfoMgr._selectedTestListIndex, and most methods below index the
        /// shared list with it.
        /// </summary>
        private int _currentListboxIndex;
        public int CurrentListboxIndex
        {
            get
            {
                return _currentListboxIndex;
            }
            set
            {
                _currentListboxIndex = value;
            }
        }

        //**** Private variables and constants ****
        private bool _firstLoad = true;
        /// <summary>
        /// Category string passed to Logger.Write for most entries from this page.
        /// </summary>
        private const string THIS_MODULE = "ConsolePage";
        /// <summary>
        /// Per-user key under HKEY_CURRENT_USER holding the RemoteWizardMode and AfterReboot values
        /// used to talk to launched tests and to the next session.
        /// </summary>
        private const string PARAMETER_REGISTRY_PATH = @"Software\Intel\BVT";
        private const string HYPER_V_REGISTRY_PATH = @"SOFTWARE\Microsoft\ServerManager\BestPractices\20";
        /// <summary>
        /// Name of the service looked up as a driver to decide whether the hypervisor warning must
        /// be shown.
        /// </summary>
        private const string HYPER_V_SERVICE = "vmms";
        /// <summary>
        /// Windows runs each value under this key once at the next logon and then removes it, which
        /// the reboot path uses to relaunch the launcher.
        /// </summary>
        public const string REGISTRY_KEY_FOR_RUN_ONCE = @"Software\Microsoft\Windows\CurrentVersion\RunOnce";


        /// <summary>
        /// Only stores its collaborators and hides the info grid; the test list is not read until
        /// the Loaded event, so nothing here depends on test data.
        /// </summary>
        public ConsolePage(ConformanceEngine engine, MainWindow.MainWindowCallback CallbackFunc, InfoPanel infoPanelControl)
        {
            InitializeComponent();
            bkgnd = (ImageBrush)this.FindResource("ConsoleBkgnd");
            _infoPanelControl = infoPanelControl;
            _infoPanelControl.ConsoleInfoGrid.Visibility = Visibility.Hidden;
            MainWindowEventCallback = CallbackFunc;
            _engine = engine;
        }

        // ************************************************
        // EVENT: TestSelection_Loaded
        // ************************************************
        private void TestSelection_Loaded(object sender, RoutedEventArgs e)
        {

            // Loaded fires each time the page is shown again in the wizard, so the one-time
            // reading and importing is guarded by this flag.
            if (_firstLoad)
            {
                _firstLoad = false;

                // Reads test data only when the shared list is still empty, so a list already
                // filled elsewhere is kept as it is.
                if (UBVTTestInfoMgr.GetTestInfoList().Count == 0)
                {
                    UBVTTestInfoMgr.ReadTestInfoData();
                    AssignStatusColors();
                }

                // Picks up result files left by tests that ran in an earlier session before the
                // list is shown; see ImportResult.
                ImportResults();
                // Clearing the source first forces the ListBox to rebuild its items, because
                // assigning the same list reference again would not refresh the view.
                TestListbox.ItemsSource = null;
                TestListbox.ItemsSource = UBVTTestInfoMgr.GetTestInfoList();
                // Recording the brand now makes the ResetAllTests call at the end of this handler
                // return early on first load; only a later brand change resets results.
                CurrentSelectedBrandIndex = BrandsDataMgr.SelectedBrandIndex(UBVTTestInfoMgr._tl.EL);
                _currentListboxIndex = 0;

            }
            else
            {
                // On return visits the colours are recomputed from each Status string and the list
                // is rebound so that changes made while away are drawn.
                TestListbox.ItemsSource = null;
                AssignStatusColors();
                TestListbox.ItemsSource = UBVTTestInfoMgr.GetTestInfoList();

            }

            // Produces text such as "Tests for X on Y platform" from the selected brand's
            // Technology and the selected platform's Name.
            selectedPlatform.Text = "Tests for " +
                BrandsDataMgr.SelectedBrand(UBVTTestInfoMgr._tl.EL).Technology +
                " on " +
                BrandsDataMgr.SelectedPlatform(UBVTTestInfoMgr._tl.EL).Name +
                " platform";

            // show the first test as the selected one
            TestListbox.SelectedIndex = _currentListboxIndex;
            // Giving the list keyboard focus lets the user move through tests with the arrow keys
            // right after the page appears.
            TestListbox.Focus();

            // Set the Form database file name
            _engine.FormsDatabaseFilePath = UVTFormsDBFactory.GetFormDbFile();
            // Both engine paths are set on every load, so pages reached later always see the
            // current forms database file and data directory.
            _engine.UvtDataDir = App.ProgramDataPath;
            ResetAllTests();
        }

        /// <summary>
        /// Updates the help panel, the document icon and the button states for the newly selected
        /// test and stores its index for the other methods.
        /// </summary>
        private void SystemAlertsListbox_SelectionChanged(System.Object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = e.Source as ListBox;

            // Selection events raised before the ListBox is loaded, or bubbled from a nested
            // control that is not a ListBox, are ignored.
            if (lb == null || !lb.IsLoaded)  
            {
                return;
            }
            TestInfo tl = lb.SelectedValue as TestInfo;

            if (tl == null)
            {
                return;
            }



            // The icon follows the guide's extension: a name containing ".pdf" gets the PDF icon,
            // any other name gets the HTML icon.
            if (!string.IsNullOrEmpty(tl.TestGuidePDF) && tl.TestGuidePDF.Contains(".pdf"))
            {
                _infoPanelControl.InfoDocIcon.Source = new BitmapImage(new Uri(App.FullImagePath + "pdf_icon.ico"));
            }
            else
            {
                _infoPanelControl.InfoDocIcon.Source = new BitmapImage(new Uri(App.FullImagePath + "html.png"));
            }


            _infoPanelControl.ConsoleInfoGrid.Visibility = Visibility.Visible;
            // The help document is resolved under App.FullResourcePath, so TestGuideDoc is treated
            // as a relative name.
            _infoPanelControl.consoleHelpPanel.Source = new Uri(App.FullResourcePath + tl.TestGuideDoc);
            _currentListboxIndex = lb.SelectedIndex;
            // Mirrors the index into the shared manager so other pages know which test is current.
            UBVTTestInfoMgr._selectedTestListIndex = _currentListboxIndex;


            // Without a guide the document block is hidden and the help panel's bottom margin
            // shrinks from 75 to 5 to take its space.
            if (string.IsNullOrEmpty(tl.TestGuidePDF))
            {
                _infoPanelControl.testInfoDocBlock.Visibility = Visibility.Hidden;
                _infoPanelControl.consoleHelpPanel.Margin = new Thickness(1, 21, 24, 5);
            }
            else
            {
                _infoPanelControl.consoleHelpPanel.Margin = new Thickness(1, 21, 24, 75);
                _infoPanelControl.testInfoDocBlock.Visibility = Visibility.Visible;
            }
            // Runs last because UpdateButtons reads the index stored just above.
            UpdateButtons();

        }

        /// <summary>
        /// Hides the shared info grid so this page's help does not stay visible on other pages.
        /// </summary>
        private void TestSelection_Unloaded(object sender, RoutedEventArgs e)
        {
            _infoPanelControl.ConsoleInfoGrid.Visibility = Visibility.Hidden;
        }

        // ************************************************
        // METHOD: ResetAllTests
        // ************************************************
        private void ResetAllTests()
        {
            // Only Reset if we are in a different brand
            if (CurrentSelectedBrandIndex == BrandsDataMgr.SelectedBrandIndex(UBVTTestInfoMgr._tl.EL))
            {
                return;
            }
            CurrentSelectedBrandIndex = BrandsDataMgr.SelectedBrandIndex(UBVTTestInfoMgr._tl.EL);
            // Each test goes back to Not Run with a yellow icon, and its HTML, XML and fingerprint
            // files are deleted before their names are cleared.
            foreach (TestInfo pl in UBVTTestInfoMgr._tl._testInfoList)
            {
                pl.Status = "Not Run";
                pl.TestLocation = "";
                pl.AlertColor = AlertColors.Yellow.ToString();
                pl.StatusIcon = "YellowAlert.Png";
                DeleteResultFile(pl.HTMLResultFile);
                DeleteResultFile(pl.XMLResultFile);
                DeleteResultFile(pl.FingerprintFile);
                pl.HTMLResultFile = "";
                pl.XMLResultFile = "";
                pl.FingerprintFile = "";

                // Delete any possible form remains
                if (
                    File.Exists(App.ProgramDataPath + BrandsDataMgr.SelectedPlatform(UBVTTestInfoMgr._tl.EL).TestFormsSpec.Replace("Spec.xml", "DB.xml")))
                {
                    File.Delete(App.ProgramDataPath + BrandsDataMgr.SelectedPlatform(UBVTTestInfoMgr._tl.EL).TestFormsSpec.Replace("Spec.xml", "DB.xml"));
                }
            }
        }

        /// <summary>
        /// Runs the selected test on double-click; the index is refreshed from the ListBox before
        /// RunLocally_Clicked, which depends on it.
        /// </summary>
        private void ListBoxItem_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            var testItem = UBVTTestInfoMgr.GetTestInfo(_currentListboxIndex).TestName;
            Logger.Write(string.Format("User double clicked on test : {0}. Test is starting...", testItem), THIS_MODULE, 3);
            _currentListboxIndex = TestListbox.SelectedIndex;
            UBVTTestInfoMgr._selectedTestListIndex = _currentListboxIndex;
            RunLocally_Clicked();
        }

        // ************************************************
        // METHOD: ImportResult
        // ************************************************
        private void ImportResult(int index)
        {

            // The result file name is the test name plus ".xml"; a missing file is logged and
            // leaves the entry unchanged.
            if (!UBVTTestInfoMgr.ReadImportedTestData(UBVTTestInfoMgr.GetTestInfo(index).TestName + ".xml"))
            {
                Logger.Write(string.Format("Test result file does not exist for test: {0}", UBVTTestInfoMgr.GetTestInfo(index).TestName), "ImportResults", 1);
                return;
            }

            // The imported Status string must match a TestStatus member name exactly, for example
            // "Passed" gives TestStatus.Passed; any other text makes Enum.Parse throw.
            TestStatus trStatus = (TestStatus)Enum.Parse(typeof(TestStatus),
                                                         UBVTTestInfoMgr.GetImportedTestInfo().Status);

            UpdateTestStatus(trStatus, index, "Run Locally");
            UpdateHTMLResultFile(index, UBVTTestInfoMgr.GetImportedTestInfo().HTMLResultFile);
            UpdateXMLResultFile(index, UBVTTestInfoMgr.GetImportedTestInfo().XMLResultFile);
            UpdateFingerprintFile(index, UBVTTestInfoMgr.GetImportedTestInfo().FingerprintFile);

            // The deleted path is App.ProgramDataPath followed directly by the test name and
            // ".xml".
            File.Delete(App.ProgramDataPath + UBVTTestInfoMgr.GetTestInfo(index).TestName + ".xml");

        }

        // ************************************************
        // METHOD: ImportResults
        // ************************************************
        private void ImportResults()
        {

            for (int i = 0; UBVTTestInfoMgr.GetTestInfoList().Count > i; i++)
            {
                ImportResult(i);
            }
        }

        // ************************************************
        // METHOD: SignResultFiles
        // ************************************************
        private void SignResultFiles()
        {
            // Signs the fingerprint and the XML result of the current test; missing files are
            // skipped by SignResultFile.
            SignResultFile(UBVTTestInfoMgr.GetTestInfo(_currentListboxIndex).FingerprintFile);
            SignResultFile(UBVTTestInfoMgr.GetTestInfo(_currentListboxIndex).XMLResultFile);
        }

        // ************************************************
        // METHOD: SignResultFile
        // ************************************************
        private void SignResultFile(string filename)
        {
            // Signs the file only when it exists under App.ProgramDataPath; any exception from
            // signing is shown as a warning and not passed on, so callers continue.
            try
            {
                var resultfile = new FileInfo(Path.Combine(App.ProgramDataPath, filename));
                if (resultfile.Exists)
                {
                    AuthenticateResultFile.SignResultFile(resultfile);
                }
            }
            catch (Exception ex)
            {
                var messageBoxCs = new MsgBox(Window.GetWindow(this), ex.Message, "Warning", UserAlertOptions.None, Icons.warning, FontColor.Blue, FontWght.Normal);
                messageBoxCs.ShowDialog();
            }
        }

        // ************************************************
        // METHOD: DeleteResultFile
        // ************************************************
        private void DeleteResultFile(string fname)
        {
            // The name is appended directly to App.ProgramDataPath; with an empty name the path is
            // the directory itself, for which FileInfo.Exists is false, so cleared entries cause
            // no deletion.
            var resultFile = new FileInfo(App.ProgramDataPath + fname);

            if (resultFile.Exists)
            {
                resultFile.Delete();
            }
        }

        // ************************************************
        // METHOD: UpdateButtons
        // ************************************************
        private void UpdateButtons()
        {
            // Import is enabled only for tests without a form whose XML result file exists; the
            // checks below then decide export in this order: Overall, MobileMark, form or
            // Completed, otherwise disabled.
            MainWindowEventCallback(WizardStepPage.Console, HasResultFile() ? MainWindow.UIcallbackOptions.EnableImport : MainWindow.UIcallbackOptions.DisableImport);
            // A test whose name contains "Overall" gets the save-results option and skips the
            // export checks.
            if (UBVTTestInfoMgr.GetTestInfo(_currentListboxIndex).TestName.Contains("Overall"))
            {
                MainWindowEventCallback(WizardStepPage.Console, MainWindow.UIcallbackOptions.ShowSaveResults);
                return;
            }
            if (UBVTTestInfoMgr.GetTestInfo(_currentListboxIndex).TestName.Contains("MobileMark"))
            {
                MainWindowEventCallback(WizardStepPage.Console, MainWindow.UIcallbackOptions.DisableImportExport);
                return;
            }
            // For example a test with a FormName, or any test whose Status is "Completed", gets
            // export enabled.
            if (HasForm() || UBVTTestInfoMgr.GetTestInfo(_currentListboxIndex).Status.Equals(TestStatus.Completed.ToString()))
            {
                MainWindowEventCallback(WizardStepPage.Console, MainWindow.UIcallbackOptions.EnableExport);
                return;
            }

            MainWindowEventCallback(WizardStepPage.Console, MainWindow.UIcallbackOptions.DisableExport);
        }

        // ************************************************
        // METHOD: IsSelection
        // ************************************************
        public bool IsSelection()
        {
            // Shows an error and returns false when no test is selected; the selection helpers
            // below cast SelectedItem and need this check first.
            if (TestListbox.SelectedItem == null)
            {
                //No item selected in the Test list, report to the user and return false.
                var messageBoxCs = new MsgBox(Window.GetWindow(this),
                                              "No test has been been selected in the test list.\n" +
                                              "Please select a test by clicking on one of the tests listed.",
                                              "Error",
                                              UserAlertOptions.None, Icons.warning, FontColor.Blue, FontWght.Normal);
                messageBoxCs.ShowDialog();
                return false;
            }
            return true;
        }

        // ************************************************
        // METHOD: IsBVTselected
        // ************************************************
        public bool IsBVTselected()
        {
            TestListbox.Focus();
            // Matches on the name containing "Overall"; when it matches, the test info data is
            // written out as a side effect before returning true.
            if (((TestInfo)TestListbox.SelectedItem).TestName.Contains("Overall"))
            {
                UBVTTestInfoMgr.WriteTestInfoData();
                return true;
            }
            return false;
        }

        // ************************************************
        // METHOD: IsSystemPrepSelected
        // ************************************************
        public bool IsSystemPrepSelected()
        {
            TestListbox.Focus();
            // Same pattern as IsBVTselected for a name containing "Preparation", including writing
            // the test info data on a match.
            if (((TestInfo)TestListbox.SelectedItem).TestName.Contains("Preparation"))
            {
                UBVTTestInfoMgr.WriteTestInfoData();
                return true;
            }
            return false;
        }

        // ************************************************
        // METHOD: HasForm
        // ************************************************
        public bool HasForm()
        {
            // Requires a selected item; a test counts as having a form when its FormName is not
            // null or empty.
            return !String.IsNullOrEmpty(((TestInfo)TestListbox.SelectedItem).FormName);
        }

        // ************************************************
        // METHOD: HasResultFile
        // ************************************************
        public bool HasResultFile()
        {
            // A test with a form never reports a result file, even if its XML result file exists.
            return !HasForm() && File.Exists(App.ProgramDataPath + UBVTTestInfoMgr.GetTestInfo(_currentListboxIndex).XMLResultFile);
        }

        // ************************************************
        // METHOD: DisplayForm
        // ************************************************
        public void DisplayForm()
        {
            // An empty spec file name stops here with an error before any form window is created.
            if (UVTFormsDBFactory.GetFormSpecFile() == "")
            {
                var messageBoxCs = new MsgBox(Window.GetWindow(this),
                                              "\nUnable to find spec or data file.",
                                              "Error",
                                              UserAlertOptions.None, Icons.warning, FontColor.Blue, FontWght.Normal);
                messageBoxCs.ShowDialog();
                return;
            }

            var dialog = new FormWindow(Window.GetWindow(this));
            var tName = ((TestInfo)TestListbox.SelectedItem).FormName;
            // A true dialog result marks the form Completed; false or null, such as closing the
            // window, marks it Not Completed.
            if (dialog.InitializeForm(((TestInfo)TestListbox.SelectedItem).FormName))
            {
                var result = dialog.ShowDialog();
                if (result != null && result.Value)
                {
                    UpdateFormStatus(tName, TestStatus.Completed);
                }
                else
                {
                    UpdateFormStatus(tName, TestStatus.NotComplete);
                }

                // Set the Form database file name
                _engine.FormsDatabaseFilePath = UVTFormsDBFactory.GetFormDbFile();
                UVTFormsDBFactory.DeleteFormSpecFile();
            }
            else
            {
                // The window was created but never shown, so it is closed before reporting the
                // failure.
                dialog.Close();
                var messageBoxCs = new MsgBox(Window.GetWindow(this),
                                              "\nUnable to initialize the form spec file.",
                                              "Error",
                                              UserAlertOptions.None, Icons.warning, FontColor.Blue, FontWght.Normal);
                messageBoxCs.ShowDialog();
            }
        }

        // ************************************************
        // METHOD: UpdateFormStatus
        // ************************************************
        public void UpdateFormStatus(string formName, TestStatus status)
        {
            // Finds the first test whose FormName equals the given name and updates only that
            // entry; tests without a form are skipped.
            foreach (TestInfo pl in UBVTTestInfoMgr._tl._testInfoList)
            {
                if (!String.IsNullOrEmpty(pl.FormName))
                {
                    if (pl.FormName.Equals(formName))
                    {
                        UpdateTestStatus(status, UBVTTestInfoMgr._tl._testInfoList.IndexOf(pl), "Run locally");
                        return;
                    }
                }
            }
        }

        // ************************************************
        // METHOD: RunLocally_Clicked
        // ************************************************
        public void RunLocally_Clicked()
        {
            // Stays false unless one of the checks below sets it, so the next page is reached only
            // when proceed ends up true.
            bool proceed = false;
            if (IsSelection())
            {
                if (IsBVTselected()) //this check to launch some tests before others
                {
                    // Returns true when no hypervisor service is found or when the user chooses to
                    // continue despite the warning.
                    if (CheckHyperVSetting())
                    {
                        proceed = true;
                    }
                    else
                    {
                        return;
                    }
                    // The Thunderbolt dialog is skipped when the ACPI WMI registry key is already
                    // present or when the app was relaunched after the reboot below.
                    if (TbHw.AcpiWmiRegistryKeyPresent() || App.IsAfterReboot)
                    {
                        proceed = true;
                    }
                    else
                    {
                        if (!_engine.IsThunderboltForcePowerSetToSkip)
                        {
                            // Detection can take a while, so a wait cursor is shown around it.
                            this.Cursor = Cursors.Wait;
                            MsgBoxResult res = CheckThunderboltSetting();
                            this.Cursor = Cursors.Arrow;
                            // The dialog's third option is the reboot path: it prepares the ACPI
                            // WMI environment, schedules a relaunch, marks the reboot in the
                            // registry, restarts the machine and closes the wizard.
                            if (res == MsgBoxResult.ThirdOption)
                            {
                                Logger.Write("Thunderbolt dialog Reboot", THIS_MODULE, 3);
                                TbHw.SetupAcpiWmiEnvironment();
                                // The RunOnce value starts App.LauncherPath once at the next
                                // logon; if the key cannot be opened the relaunch is not
                                // scheduled.
                                var runKey = Registry.CurrentUser.OpenSubKey(REGISTRY_KEY_FOR_RUN_ONCE, true);
                                if (runKey != null)
                                    runKey.SetValue("BVT", App.LauncherPath);

                                // The AfterReboot marker is written only when the parameter key
                                // already exists; RemoveParametersFromRegistry deletes it again
                                // before the next test launch.
                                RegistryKey rkBvt = Registry.CurrentUser.OpenSubKey(PARAMETER_REGISTRY_PATH, true);
                                if (rkBvt != null)
                                    rkBvt.CreateSubKey("AfterReboot", RegistryKeyPermissionCheck.ReadWriteSubTree);

                                if (rkBvt != null) rkBvt.SetValue("AfterReboot", "true");

                                Logger.Write("Preparing to restart", THIS_MODULE, 3);
                                // Runs the Windows shutdown command to restart after a 10 second
                                // delay, leaving time for the wizard to close.
                                System.Diagnostics.Process.Start("Shutdown", "-r -t 10");

                                proceed = false;
                                MainWindowEventCallback(WizardStepPage.Console, MainWindow.UIcallbackOptions.Disable);
                                MainWindowEventCallback(WizardStepPage.Console, MainWindow.UIcallbackOptions.Close);
                            }
                            else if (res == MsgBoxResult.No)
                            {
                                Logger.Write("Thunderbolt dialog Cancel ", THIS_MODULE, 3);
                                proceed = false;
                                //cancel
                            }
                            else
                            {
                                // Continue leaves proceed as the earlier checks set it.
                                Logger.Write("Thunderbolt dialog Continue", THIS_MODULE, 3);
                            }
                        }
                        else
                        {
                            Logger.Write("_engine.IsThunderboltForcePowerSetToSkip true", THIS_MODULE, 3);
                        }

                    }

                    if (proceed)
                    {
                        // The generic TestInfoList.xml must exist before the next page runs the
                        // suite.
                        UBVTTestInfoMgr.CreateGenericNameTestInfoListFile(); // we need to create the TestInfoList.xml
                        MainWindowEventCallback(WizardStepPage.Console, MainWindow.UIcallbackOptions.NextPage);
                    }
                }
                
                else
                {
                    if (HasForm())
                    {
                        DisplayForm();
                    }
                    else
                    {
                        // Run the System Prep Test
                        RunSystemPrepTest();
                    }
                }
                
                
            }

           
            
        }

        /// <summary>
        /// Returns true when the hypervisor driver service is not found; when it is found, returns
        /// true only if the user answers Yes to the warning, and false for No or a closed dialog.
        /// </summary>
        private bool CheckHyperVSetting()
        {
                    if (PlatformService.FindService(HYPER_V_SERVICE, PlatformService.ServiceType.Driver) != null)
                    {
                        MsgBox messageBox = new MsgBox(Window.GetWindow(this),
                                                            "The verification tool has detected that Microsoft* Windows* Hyper-V* is enabled." +
                                                            "\nPlease exit and disable Hyper-V before running the verification tool." +
                                                            "\nContinuing with Hyper-V enabled may cause test failures or a possible OS crash." +
                                                            "\nTo disable Hyper-V:" +
                                                            "\n1.  In Control Panel select Programs and Features" +
                                                            "\n2.  In Programs and Features select Turn Windows Features on or off" +
                                                            "\n3.  Uncheck Hyper-V and then click OK" +
                                                            "\n4.  When Windows prompts to restart the system, click Restart Now." +
                                                            "\n" +
                                                            "\nWould you like to continue with the Hardware Detection & Security tests?",
                                                            "Warning",
                                                            UserAlertOptions.YesNo, Icons.warning, FontColor.Blue, FontWght.Normal);


                        bool? res = messageBox.ShowDialog();
                        if (res.HasValue && res.Value)
                        {
                            return true;
                        }
                    }

                    else
                    {
                        return true;
                    }
            return false;
        }

        /// <summary>
        /// Returns Yes without asking when a Thunderbolt device ID is found; otherwise it logs that
        /// the ID is 0 and returns the user's choice from a three-button warning.
        /// </summary>
        private MsgBoxResult CheckThunderboltSetting()
        {
            // The engine's skip flag is passed to the detector and also echoed in the log line
            // below.
            Intel.PVT.Detection.Platform.PlatformLib.ThunderboltData.TbControllerInfo tbInfo = new Intel.PVT.Detection.Platform.PlatformLib.ThunderboltData.TbHw(_engine.IsThunderboltForcePowerSetToSkip).GetThunderboltInfo();
            Logger.Write(
            string.Format("Thunderbolt info: PowerUpStatus[{0}] ", tbInfo.PowerUpStatus) +
            string.Format("PowerUpStatus[{0}] ", tbInfo.PowerUpStatus) +
            string.Format("SkipThunderboltForcePower[{0}] ", tbInfo.IsThunderboltForcePowerSetToSkip) +
            string.Format("Description[{0}] ", tbInfo.Description) +
            string.Format("DeviceID[{0}] ", tbInfo.DeviceID) +
            string.Format("SubSystemID[{0}] ", tbInfo.SubSystemID) +
            string.Format("DriverVersion[{0}] ", tbInfo.DriverVersion),
          THIS_MODULE, 3
            );
            // A non-zero DeviceID counts as a detected controller, so no dialog is needed.
            if (tbInfo.DeviceID != 0) //no issues
            {
                return MsgBoxResult.Yes;
            }
            Logger.Write(
          "Device ID for Thunderbolt is 0x00, pop up Thunderbolt warning", THIS_MODULE, 3
          );

            MsgBox messageCs = new MsgBox(Window.GetWindow(this), MsgBoxQuestionType.Warning, 
                "Warning- Thunderbolt™ controller is undetected or powered down.\n"
                + "OPTIONS:\n"
                + "    • Plug in a Thunderbolt device OR\n"
                + "    • Install DLL loaded by the Windows* WMI ACPI driver service at startup\n"
                + "        - Exposes a software interface to force power up of the Thunderbolt controller\n"
                + "\n"
                + "Please choose one of the following:\n"
                + "    1. Reboot (install Thunderbolt DLL and reboot before continuing)\n"
                + "    2. Continue (skip install/reboot)  *NOTE- Thunderbolt tests may show as failure.\n"
                + "    3. Cancel (return to current page)",
                "Continue", "Cancel", "Reboot");
            messageCs.ShowDialog();
            // The selection is read after the modal dialog closes; the caller maps ThirdOption to
            // Reboot and No to Cancel and treats anything else as Continue.
            return messageCs.UserSelection;

        }

        /// <summary>
        /// Brand index in effect when the results were last kept or reset; ResetAllTests compares
        /// it with the current brand to decide whether to clear everything.
        /// </summary>
        public int CurrentSelectedBrandIndex
        {
            get
            {
                return _currentSelectedBrandIndex;
            }
            set
            {
                _currentSelectedBrandIndex = value;
            }
        }

        private int _currentSelectedBrandIndex;
        // ************************************************
        // METHOD: ViewResults
        // ************************************************
        public void ViewResults(Window win)
        {
            if (IsBVTselected())
            {
                var fileName = App.ProgramDataPath + UBVTTestInfoMgr.GetTestInfo(_currentListboxIndex).HTMLResultFile;
                _infoPanelControl.ViewResults(win, fileName, true);
            }

            // Checked separately rather than as an else branch; both selection helpers write the
            // test info data when they match.
            if (IsSystemPrepSelected())
            {
                // False opens the window in view mode, the opposite of RunSystemPrepTest, which
                // passes true.
                var dialog = new SystemPrepResultWindow(_engine, false) { WindowStartupLocation = WindowStartupLocation.CenterScreen };
                dialog.SetupResultFile();
                dialog.ShowDialog();
            }
        }


        // ************************************************
        // METHOD: UpdateXMLResultFile
        // ************************************************
        public void UpdateXMLResultFile(int index, string filename)
        {
            // Stores only the file name; readers add App.ProgramDataPath when they open it.
            UBVTTestInfoMgr.GetTestInfo(index).XMLResultFile = filename;
        }

        // ************************************************
        // METHOD: UpdateHTMLResultFile
        // ************************************************
        public void UpdateHTMLResultFile(int index, string filename)
        {
            UBVTTestInfoMgr.GetTestInfo(index).HTMLResultFile = filename;
        }

        // ************************************************
        // METHOD: UpdateFingerprintFile
        // ************************************************
        public void UpdateFingerprintFile(int index, string filename)
        {
            UBVTTestInfoMgr.GetTestInfo(index).FingerprintFile = filename;
        }

        // ************************************************
        // METHOD: UpdateTestStatus
        // ************************************************
        public void UpdateTestStatus(TestStatus status, int index, string location)
        {
            switch (status)
            {
                case TestStatus.Passed:
                case TestStatus.Completed:
                case TestStatus.FormFilled:
                case TestStatus.ResultImported:
                    // Passed and Completed share green and differ only in text, for example
                    // Completed gives "Completed" with GreenAlert.png; a filled-out form and
                    // imported results read as Completed.
                    UBVTTestInfoMgr.GetTestInfo(index).Status = status == TestStatus.Passed ? "Passed" : "Completed";
                    UBVTTestInfoMgr.GetTestInfo(index).TestLocation = location;
                    UBVTTestInfoMgr.GetTestInfo(index).AlertColor = AlertColors.Green.ToString();
                    UBVTTestInfoMgr.GetTestInfo(index).StatusIcon = "GreenAlert.png";
                    break;
                case TestStatus.Fail:
                case TestStatus.Failed:
                    UBVTTestInfoMgr.GetTestInfo(index).Status = "Failed";
                    UBVTTestInfoMgr.GetTestInfo(index).TestLocation = location;
                    UBVTTestInfoMgr.GetTestInfo(index).AlertColor = AlertColors.Red.ToString();
                    UBVTTestInfoMgr.GetTestInfo(index).StatusIcon = "RedAlert.png";
                    break;
                case TestStatus.NotRun:
                case TestStatus.NotComplete:
                case TestStatus.FormAttached:
                case TestStatus.Untested:
                    // NotRun and NotComplete share yellow; NotComplete and a partly filled form
                    // show "Not Completed", NotRun and Untested show "Not Run".
                    UBVTTestInfoMgr.GetTestInfo(index).Status = status == TestStatus.NotRun || status == TestStatus.Untested ? "Not Run" : "Not Completed";
                    UBVTTestInfoMgr.GetTestInfo(index).TestLocation = location;
                    UBVTTestInfoMgr.GetTestInfo(index).AlertColor = AlertColors.Yellow.ToString();
                    UBVTTestInfoMgr.GetTestInfo(index).StatusIcon = "YellowAlert.png";
                    break;
            }
        }

        // ************************************************
        // METHOD: StartLocalApplication
        // ************************************************
        public void StartLocalApplication()
        {
            // The test info data is written and backed up before launch so the external test sees
            // the current list.
            UBVTTestInfoMgr.WriteTestInfoData();

            try
            {
                Logger.Write("Backing up TestInfoList File", THIS_MODULE, 3);
                UBVTTestInfoMgr.BackUpTestInfoListFile();

                var appFileInfo = new FileInfo(UBVTTestInfoMgr.GetTestInfo(_currentListboxIndex).ExecutablePath);
                // A missing executable throws ApplicationException, whose message the first catch
                // shows to the user unchanged.
                if (!File.Exists(appFileInfo.FullName))
                {
                    throw new ApplicationException("\nExecutable not found: " + appFileInfo.FullName);
                }

                Logger.Write("Starting local application: " + appFileInfo, THIS_MODULE, 3);

                //set new working directory, so that we can locate the test dll(s)
                Directory.SetCurrentDirectory(appFileInfo.DirectoryName);

                var process = new System.Diagnostics.Process();
                process.StartInfo.FileName = appFileInfo.FullName;

                System.Diagnostics.Process app = process;
                {
                    // OnPause is sent before launching and paired with Release in LocalAppExited.
                    MainWindowEventCallback(WizardStepPage.Console, MainWindow.UIcallbackOptions.OnPause);
                    // Old values are removed first, so a RemoteWizardMode from an earlier test
                    // never carries over to a test without a mode.
                    RemoveParametersFromRegistry();
                    SetParametersInRegistry();

                    //We need this property enabled
                    app.EnableRaisingEvents = true;
                    // Exited is only raised when EnableRaisingEvents is true, which is why it is
                    // set first.
                    app.Exited += LocalAppExited;

                    // Lets Windows show its own error dialog if the file cannot be started.
                    app.StartInfo.ErrorDialog = true;


                    //Add params
                    if (App.UseSimulator)
                    {
                        // In simulator mode the test gets "/simulator" followed by the full path
                        // of the simulated data file; otherwise it starts with no arguments.
                        string lsParms = "/simulator \"" + App.SimulatedDataFile.FullName + "\"";
                        app.StartInfo.Arguments = lsParms;
                    }

                    Logger.Write(String.Format("Starting new process: {0} with args: {1}", app.StartInfo.FileName, app.StartInfo.Arguments), THIS_MODULE, 1);
                    app.Start();
                } //End process start block
            } //End try
            catch (ApplicationException ae)
            {
                var messageBoxCs = new MsgBox(Window.GetWindow(this), ae.Message, "Error", UserAlertOptions.None, Icons.warning, FontColor.Blue, FontWght.Normal);
                messageBoxCs.ShowDialog();
            }
            catch (Exception we)
            {
                // Any other failure is logged with its message, and the user sees only a generic
                // launch error.
                Logger.Write("Local application start failure, ex = " + we.Message, "LocalApplication", 1);
                var messageBoxCs = new MsgBox(Window.GetWindow(this), "\nUnable to launch test", "Error", UserAlertOptions.None, Icons.warning, FontColor.Blue, FontWght.Normal);
                messageBoxCs.ShowDialog();
            }
        }

        // ************************************************
        // METHOD: LocalAppExited
        // ************************************************
        public void LocalAppExited(object sender, System.EventArgs e)
        {
            //Note: since process was started on a non-UI thread, program should not access UI objects directly.
            //Note: to avoid complicated interop, we must use the dispatcher.
            Dispatcher.BeginInvoke(
                new Action(
                    () =>
                    {
                        Logger.Write("BVT Wizard has resumed", THIS_MODULE, 3);

                        // Order matters: the working directory is restored before the result file
                        // is imported, the buttons reflect the import, and the files are signed
                        // before the wizard is released.
                        Directory.SetCurrentDirectory(App.BasePath);
                        ImportResult(_currentListboxIndex);
                        UpdateButtons();
                        SignResultFiles();
                        MainWindowEventCallback(WizardStepPage.Console, MainWindow.UIcallbackOptions.Release);
                    }),
                System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        // ************************************************
        // METHOD: TakeFingerprint
        // ************************************************
        public bool TakeFingerprint(string fpName)
        {
            var testname = UBVTTestInfoMgr.GetTestInfo(_currentListboxIndex).TestName;
            Logger.Write("Taking fingerprint for test: " + testname, THIS_MODULE, 3);

            if (Utility.TakeFingerprint(Path.Combine(App.ProgramDataPath, fpName), testname, UVTVersion.Make(UBVTTestInfoMgr.UVTVersion), "Intel(R) Brand Verification Tool"))
            {
                return true;
            }

            var messageBoxCs = new MsgBox(Window.GetWindow(this), "\nUnable to take fingerprint of the system.", "Error", UserAlertOptions.None, Icons.warning, FontColor.Blue, FontWght.Normal);
            messageBoxCs.ShowDialog();
            return false;
        }

        // ************************************************
        // METHOD: UpdateBVTStatus
        // ************************************************
        public void UpdateBVTStatus(TestStatus status)
        {
            UpdateTestStatus(status, CurrentListboxIndex, "Run locally");
            UpdateXMLResultFile(CurrentListboxIndex, "BVTResult.xml");
            UpdateHTMLResultFile(CurrentListboxIndex, "BVTResult.html");
            // The fingerprint is taken with the XML result name, and the recorded fingerprint name
            // swaps the extension, for example BVTResult.xml gives BVTResult.fp.xml; on failure
            // the fingerprint name is not changed.
            if (TakeFingerprint(UBVTTestInfoMgr.GetTestInfo(_currentListboxIndex).XMLResultFile))
            {
                UpdateFingerprintFile(_currentListboxIndex,
                                      UBVTTestInfoMgr.GetTestInfo(_currentListboxIndex).XMLResultFile.Replace(".xml", ".fp.xml"));
            }
            UBVTTestInfoMgr.CreateGenericNameTestInfoListFile();
            SignResultFiles();
        }

        // ************************************************
        // METHOD: RunSystemPrepTest
        // ************************************************
        public void RunSystemPrepTest()
        {
            var dialog = new SystemPrepResultWindow(_engine, true) { WindowStartupLocation = WindowStartupLocation.CenterScreen };
            var result = dialog.ShowDialog();
            if (result != null && result.Value)
            {
                UpdateTestStatus(TestStatus.Passed, CurrentListboxIndex, "Run locally");
            }
            else
            {
                UpdateTestStatus(TestStatus.Fail, CurrentListboxIndex, "Run locally");
            }

            UpdateXMLResultFile(CurrentListboxIndex, "SystemPrepTestResults.xml");
            UpdateHTMLResultFile(CurrentListboxIndex, "SystemPrepTestResults.html");
            // Clears the engine's target application once the check is done.
            _engine.TargetApp = "";
        }

        // ************************************************
        // METHOD: SetParametersInRegistry
        // ************************************************
        private void SetParametersInRegistry()
        {
            // CreateSubKey opens the key or creates it, so the value can be written even on a
            // first run.
            RegistryKey rkBvt = Registry.CurrentUser.CreateSubKey(PARAMETER_REGISTRY_PATH);
            if (rkBvt == null)
            {
                return;
            }
            Parameters eTestParams = UBVTTestInfoMgr.GetTestInfo(_currentListboxIndex).Parameters;
            // RemoteWizardMode is written only when the test has Parameters with a non-empty Mode.
            if (eTestParams != null)
                if (!string.IsNullOrEmpty(eTestParams.Mode))
                {
                    rkBvt.SetValue("RemoteWizardMode", eTestParams.Mode);
                    rkBvt.Close();

                 }
            rkBvt.Close();

        }

        // ************************************************
        // METHOD: RemoveParametersFromRegistry
        // ************************************************
        private void RemoveParametersFromRegistry()
        {
            // Each value is checked first because DeleteValue throws when the named value does not
            // exist.
            RegistryKey rkBvt = Registry.CurrentUser.OpenSubKey(PARAMETER_REGISTRY_PATH, true);
            if (rkBvt != null)
            {
                if (rkBvt.GetValue("RemoteWizardMode") != null) rkBvt.DeleteValue("RemoteWizardMode");
                if (rkBvt.GetValue("AfterReboot") != null) rkBvt.DeleteValue("AfterReboot");
                rkBvt.Close();

            }
        }

        // ************************************************
        // METHOD: AssignStatusColors
        // ************************************************
        private void AssignStatusColors()
        {
            foreach (TestInfo pl in UBVTTestInfoMgr._tl._testInfoList)
            {
                if (pl.Status.Equals("Completed"))
                {
                    pl.AlertColor = AlertColors.Green.ToString();
                    pl.StatusIcon = "GreenAlert.Png";
                }
                else if (pl.Status.Equals("Not Completed") || pl.Status.Equals("Not Run"))
                {
                    pl.AlertColor = AlertColors.Yellow.ToString();
                    pl.StatusIcon = "YellowAlert.Png";
                }
                else if (pl.Status.Equals("Failed"))
                {
                    pl.AlertColor = AlertColors.Red.ToString();
                    pl.StatusIcon = "RedAlert.Png";
                }
            }
        }
    }
}
