/*
 * Main window of a wizard that checks a PC against a brand's requirements, and the hub through
 * which every page reaches the shared ConformanceEngine. The constructor first loads brand data
 * and calls CheckEnvironment, which may upgrade, wipe or refuse saved program data, before any
 * page is built. InitPages registers six steps with StepMonitor, and UpdateStep shows the current
 * one: it hides every button and then runs that step's setup method, which shows only the buttons
 * that page needs. Pages and the engine report back through MainWindowEventCallback and
 * MainWindowMsgBoxCallback, which marshal the work onto the dispatcher thread. A window hook
 * listens for power broadcasts so a prompt can wait until the device has actually gone to sleep.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Documents.Serialization;
using System.Xml.Serialization;
using System.Xml.Linq;
using Ionic.Zip;

using Application = System.Windows.Forms.Application;
using Cursors = System.Windows.Input.Cursors;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using Microsoft.Win32;

using Intel.ConformanceApps.PVT.Properties;
using Intel.PVT.ApplicationModel;
using Intel.PVT.Forms;

using Intel.PVT.ApplicationModel.TestInfo;
using Intel.PVT.ApplicationModel.UvtVersionUpgrade;
using Intel.PVT.Common;
using Intel.PVT.Conformance;

using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common.Exceptions;

namespace Intel.ConformanceApps.PVT
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Appended to the prompts built in CheckEnvironment and VersionCheckandUpgrade. The button
        /// captions named in them match the MsgBox options those methods pass: Upgrade maps to Yes,
        /// Exit to No and Start Fresh to ThirdOption.
        /// </summary>
        private const string EXIT_MSG0 = "\\n\\nClick Exit to exit without changing the existing results\\nClick Start Fresh to delete all saved work and start over";
        private const string EXIT_MSG1 = "\\n\\nClick Upgrade to import the existing data and run the Tool\\nClick Exit to exit without changing the existing results\\nClick Start Fresh to delete all saved work and start over";
        /// <summary>
        /// Shown by VersionCheckandUpgrade when the upgrade throws an IOException. EXIT_MSG3 covers
        /// every other exception thrown by the upgrade.
        /// </summary>
        private const string EXIT_MSG2 = "An unrecoverable error occurred during the upgrade process.  Please ensure you do not have any files open in the folder '\\ProgramData\\Intel\\Intel(R) Brand Verification Tool'.  Next, restore the original data by unzipping the latest BVT_VersionUpdate_Backup zip file found in '\\ProgramData\\Intel' into the '\\ProgramData\\Intel\\Intel(R) Brand Verification Tool' folder.  Restart the tool and select Upgrade at the prompt to try again.  If the problem persists, then either select Start Fresh at the prompt to delete existing data, or restore data again and use the prior tool version to continue using the existing data.";
        private const string EXIT_MSG3 = "An unrecoverable error occurred during the upgrade process. Your original data has been restored. Please restart the Intel® Brand Verification Tool and select Upgrade at the prompt to try again. If the problem persists, then either select Start Fresh at the prompt to delete existing data or use the prior version of the tool to continue using the existing data.";

        /// <summary>
        /// Passed as the category in every Logger.Write call here. The third argument of those
        /// calls is the entry priority.
        /// </summary>
        private const string THIS_MODULE = "MainWindow.xaml.cs";

        private readonly UserAlertCallback _msgBoxCallbackFunc;  // for use by the cnformance classes
        private readonly MainWindowCallback _eventCallback;      // for use by the UIControls

        /// <summary>
        /// Each page is created once in the constructor and reused whenever its wizard step is
        /// shown again, so a page keeps its state across Back and Next.
        /// </summary>
        private readonly EulaPage _eulaPage;
        private readonly WelcomePage _welcomePage;
        private readonly CheckListPage _checkListPage;
        private readonly VerifyPage _verifyPage;
        private readonly InfoPanel _infoPanelControl;
        private readonly CarouselPage _carouselPage;
        private readonly ConsolePage _consolePage;
        private ExportWindow _exportWindow;
        private AttachmentsWindow _attachmentsWindow;
        /// <summary>
        /// Same instance as the static StepMonitor.Monitor. The code calls its instance methods
        /// through this field and reads Steps and CurrentWizardStep statically, so both paths see
        /// one wizard state.
        /// </summary>
        private readonly StepMonitor _stepMonitor = StepMonitor.Monitor;
        /// <summary>
        /// Cached results of LicenseAccepted and PlatformSelected. They are refreshed each time
        /// those methods run, and the setup methods read them to decide what to show.
        /// </summary>
        private bool _licenseAccepted;
        private bool _platformAccepted;

        private readonly ConformanceEngine _engine;
        private MsgBox _exitMsgBox;

        /// <summary>
        /// Flags and command ID for EnableMenuItem. ToggleXButton uses them to grey out or restore
        /// the Close item of the system menu, which also controls the title-bar X.
        /// </summary>
        private const int MF_ENABLED = 0x0;
        private const int MF_DISABLED = 0x2;
        private const int SC_CLOSE = 0xF060;

        /// <summary>
        /// Window message and registration flag for RegisterPowerSettingNotification. The flag
        /// makes Windows deliver notifications for GUID_MONITOR_POWER_ON to _winHandle as
        /// WM_POWERBROADCAST messages.
        /// </summary>
        private const int WM_POWERBROADCAST = 0x0218;
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        private Guid GUID_MONITOR_POWER_ON = new Guid(0x02731015, 0x4510, 0x4526, 0x99, 0xe6, 0xe5, 0xa1, 0x7e, 0xbd, 0x1a, 0xea);

        /// <summary>
        /// _hMonitorOn is the registration handle, and IntPtr.Zero means no registration is active.
        /// _winHandle is set in OnSourceInitialized. _wasPutToSleep starts true;
        /// MainWindowMsgBoxCallback clears it and WndProc sets it again when a power broadcast
        /// arrives.
        /// </summary>
        private IntPtr _hMonitorOn = IntPtr.Zero;
        private IntPtr _winHandle = IntPtr.Zero;
        private bool _wasPutToSleep = true;

        /// <summary>
        /// Signature pages use to report state changes. MainWindowEventCallback is the only
        /// implementation wired in, and it is handed to the page constructors.
        /// </summary>
        public delegate void MainWindowCallback(WizardStepPage page, UIcallbackOptions option);

        /// <summary>
        /// Events a page can raise through MainWindowCallback. How each one is handled depends on
        /// which WizardStepPage raised it; Close is handled the same way for every page.
        /// </summary>
        public enum UIcallbackOptions
        {
            Disable,
            Enable,
            Abort,
            NoResults,
            HasResults,
            TestFailed,
            TestPassed,
            TestReset,
            TestStarted,
            NextPage,
            Close,
            EnableExport,
            DisableExport,
            EnableImport,
            DisableImport,
            DisableImportExport,
            OnPause,
            Release,
            ShowSaveResults
        }

        #region System Imports
        /// <summary>
        /// Win32 imports. GetSystemMenu and EnableMenuItem serve ToggleXButton, and the power
        /// functions serve RegisterForPowerEvents and UnRegisterForPowerEvents.
        /// </summary>
        [DllImport("User32", EntryPoint = "GetSystemMenu")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        private static extern int EnableMenuItem(IntPtr hMenu, int wIDEnableItem, int wFlag);

        [DllImport("User32", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid powerSettingGuid, Int32 flags);

        [DllImport("User32", CallingConvention = CallingConvention.StdCall)]
        static extern bool UnregisterPowerSettingNotification(IntPtr handle);
        #endregion

        /// <summary>
        /// The order matters. The engine and callbacks exist before any page is built, brand data
        /// must load before CheckEnvironment can choose a brand, and CheckEnvironment runs before
        /// InitializeComponent so that upgrade or reset prompts finish before any page reads
        /// program data.
        /// </summary>
        public MainWindow()
        {
            try
            {
                _msgBoxCallbackFunc = MainWindowMsgBoxCallback;
                _engine = new ConformanceEngine(_msgBoxCallbackFunc);
                _eventCallback = MainWindowEventCallback;
                // If the brand file cannot be read, no page is created and ExitApp shows an error
                // before closing the window.
                if (BrandsDataMgr.ReadBrandData("PVTBrands.xml"))
                {
                    CheckEnvironment();
                    InitializeComponent();
                    Version.Content = App.Current.VersionInfo();
                    Title = App.Current.WindowTitle;

                    _engine.PerformPdCmdLineParam = App.Current.PerformPD;
                    _engine.IsThunderboltForcePowerSetToSkip = App.Current.IsNoThunderboltArgumentSet;

                    _infoPanelControl = new InfoPanel();

                    _welcomePage = new WelcomePage(_infoPanelControl);
                    _carouselPage = new CarouselPage(_engine, _eventCallback, _infoPanelControl);
                    _eulaPage = new EulaPage(_eventCallback, _infoPanelControl);
                    _verifyPage = new VerifyPage(_engine, _eventCallback, _infoPanelControl);
                    // CheckListPage receives whether the licence was already accepted for this
                    // exact tool version, as recorded in eula_pg.txt.
                    _checkListPage = new CheckListPage(_eventCallback, _infoPanelControl, LicenseAccepted());
                    _consolePage = new ConsolePage(_engine, _eventCallback, _infoPanelControl);

                    InitPages();
                    Show();

                    // Startup changes a protected-mode setting through Utility; Window_Closing
                    // restores it when the window closes.
                    Utility.SetKeyboardListener(this);
                    Utility.DisableAcrobatProtectedMode();
                    Logger.Write("GUI visible", THIS_MODULE, 3);

                    // Runs after Show, so its message boxes have a visible owner window.
                    CheckSimFileIntegrity();
                }
                else
                {
                    ExitApp(Properties.Resources.ErrorBrandXML);
                }
            }
            catch (EngineException)
            {
                ExitApp(Properties.Resources.MultipleInstanceRunning);
            }

        }

        /// <summary>
        /// Reads saved test state and chooses one of three paths. If neither an EL nor a test-list
        /// file name comes back, there is no recognised state: any leftover files trigger an Exit
        /// or Start Fresh prompt. Otherwise the upgrade check runs. If reading the saved state
        /// throws, the process exits at once.
        /// </summary>
        private void CheckEnvironment()
        {
            string lastProgramDataEl = string.Empty;
            string testInfoListFileName = string.Empty;
            TestInfoList programDataTestList = null;

            string simFile = "No Sim Data file";
            if (App.UseSimulator)
                simFile = App.SimulatedDataFile.FullName;
            Logger.Write(string.Format("Simulation Status: {0} Simulation File: {1}", App.UseSimulator, simFile), THIS_MODULE, 3);

            try
            {
                programDataTestList = UBVTTestInfoMgr.ReadTestInfoData();
                lastProgramDataEl = UBVTTestInfoMgr.GetEl();
                testInfoListFileName = UBVTTestInfoMgr.GetTestInfoListFileName();
            }
            catch (Exception)
            {
                ExitAppWithError("The Intel(R) Brand Verification Tool is unable to start because the program state appears to be corrupt.");
            }

            // Restores the brand chosen in the last session and takes its ProductionEnabled flag.
            // ConsoleSetup later uses that flag to enable Generate Submission File.
            if (BrandsDataMgr.SetSelectedBrand(lastProgramDataEl))
                ConformanceEngine.ProductionEnabled = BrandsDataMgr.SelectedPlatform(lastProgramDataEl).ProductionEnabled;

            var formsExportMgr = UVTFormsDBFactory.GetUvtFormsApi(true) as BvtFormsApi;

            Logger.Write(string.Format("Program Data EL: {0}  Program Data TestInfoListFileName: {1}", lastProgramDataEl, testInfoListFileName), THIS_MODULE, 3);

            // Both values must be null to take this path. Any saved EL or file name sends control
            // to VersionCheckandUpgrade instead.
            if (lastProgramDataEl == null && testInfoListFileName == null)
            {
                bool programFolderHasFiles = UBVTTestInfoMgr.ProgramDataHasState();
                Logger.Write("Program Data Folder Has State?: " + programFolderHasFiles, THIS_MODULE, 3);
                if (programFolderHasFiles)
                {
                    Logger.Write("Unrecognized data detected in the program data folder. Upgrade manager will be bypassed.", THIS_MODULE, 3);

                    // The Yes option is null, so only Exit (No) and Start Fresh (ThirdOption) are
                    // offered. Any other result leaves the files in place and startup continues.
                    MsgBox msgBox = new MsgBox(null, (int)Prompts.Prompt2, "The test results on this system are not recognized and are incompatible with this version of the Intel® Brand Verification Tool." + EXIT_MSG0,
                        null, "Exit", "Start Fresh");

                    MsgBoxResult result = msgBox.ShowMsgBox();

                    if (result == MsgBoxResult.ThirdOption)
                    {
                        Logger.Write(string.Format("User selected fresh start."), THIS_MODULE, 3);
                        UBVTTestInfoMgr.CleanProgramData();
                    }
                    else if (result == MsgBoxResult.No)
                    {
                        Logger.Write(string.Format("User selected exit."), THIS_MODULE, 3);
                        System.Environment.Exit(0);
                    }
                }
            }
            else
            {
                Logger.Write(string.Format("Starting upgrade manager..."), THIS_MODULE, 3);
                VersionCheckandUpgrade(formsExportMgr, lastProgramDataEl, testInfoListFileName, programDataTestList);
            }
        }

        /// <summary>
        /// Builds an upgrade request from program data and asks the manager how the saved data's
        /// version compares with this tool's version. If the versions match, nothing happens. Newer
        /// data only offers Exit or Start Fresh; older data also offers Upgrade. Every failure path
        /// ends the process through ExitAppWithError, which is also why the outer catch can wrap
        /// everything.
        /// </summary>
        private void VersionCheckandUpgrade(BvtFormsApi formsExportMgr, string el, string testInfoListFileName, TestInfoList testList)
        {
            var request = new UvtVersionUpdateRequest()
            {
                ProgramDataPath = new DirectoryInfo(App.ProgramDataPath),
                AttachmentsPath = new DirectoryInfo(App.ProgramAttachmentsPath),
                TestInfoListInProgramData = testList,
                ResourcesDirectory = App.FullResourcePath,
                FormsExportMgr = formsExportMgr,
                FormsImportMgr = new BvtFormsApi(),
                ELFromProgramData = el,
                TestInfoListFileName = testInfoListFileName,
                FormSpecFileName = BrandsDataMgr.SelectedPlatform(UBVTTestInfoMgr._tl.EL).TestFormsSpec,
                AppName = "BVT",

            };

            try
            {
                var upgradeMgr = new UvtVersionUpdateManager(request);
                upgradeMgr.Initialize();
                // isUvtOlder is true when the saved data comes from a newer tool, meaning this
                // tool is the older one. isUvtNewer is true when the saved data is older.
                var isUvtOlder = upgradeMgr.IsProgramDataFromNewerVersionOfUvt();
                var isUvtNewer = upgradeMgr.IsProgramDataFromOlderVersionOfUvt();

                if (isUvtOlder || isUvtNewer)
                {
                    MsgBoxResult result;
                    if (isUvtOlder)
                    {
                        Logger.Write(string.Format("Program state ({0}) is newer than executing BVT version ({1}). Application cannot continue", upgradeMgr.ProgramDataUVTVersion, upgradeMgr.CurrentUVTVersion), THIS_MODULE, 3);

                        var message = string.Format("The test results on this system were created with a newer version ({0}) of the {1}. The current version is {2}.", upgradeMgr.ProgramDataUVTVersion, "Intel® Brand Verification Tool", upgradeMgr.CurrentUVTVersion) + EXIT_MSG0;

                        var msgBox = new MsgBox(null, (int)Prompts.Prompt2,
                                             message,
                                             null, "Exit", "Start Fresh");

                        result = msgBox.ShowMsgBox();
                    }
                    else
                    {
                        var message = string.Format("The existing {0} test data on this system was created with version {1} of the Tool.\nDo you want to import the existing test results into this version ({2}) of the Tool?", "Intel® Brand Verification Tool", upgradeMgr.ProgramDataUVTVersion, upgradeMgr.CurrentUVTVersion) + EXIT_MSG1;
                        var msgBox = new MsgBox(null, (int)Prompts.Prompt2,
                                             message,
                                             "Upgrade", "Exit", "Start Fresh");

                        result = msgBox.ShowMsgBox();
                    }

                    // Yes only appears in the older-data prompt, because the newer-data prompt
                    // passes null for the Upgrade option.
                    if (result == MsgBoxResult.Yes)
                    {
                        try
                        {
                            Logger.Write(string.Format("Attempting to upgrade BVT state from {0} to {1}", upgradeMgr.ProgramDataUVTVersion, upgradeMgr.CurrentUVTVersion), THIS_MODULE, 3);
                            upgradeMgr.Upgrade();
                            Logger.Write(string.Format("BVT state upgrade successful"), THIS_MODULE, 3);
                            //force reloading of Program Data after an upgrade
                            UBVTTestInfoMgr.GetTestInfoList().Clear();
                        }
                        catch (IOException)
                        {
                            // ExitAppWithError never returns: it calls Environment.Exit, so
                            // startup stops inside this catch.
                            ExitAppWithError(EXIT_MSG2);
                        }
                        catch (Exception)
                        {
                            ExitAppWithError(EXIT_MSG3);
                        }
                    }
                    else if (result == MsgBoxResult.No)
                    {
                        Logger.Write(string.Format("BVT upgrade  from {0} to {1} was cancelled by user", upgradeMgr.ProgramDataUVTVersion, upgradeMgr.CurrentUVTVersion), THIS_MODULE, 3);
                        System.Environment.Exit(0);
                    }
                    else if (result == MsgBoxResult.ThirdOption)
                    {
                        Logger.Write(string.Format("User selected fresh start."), THIS_MODULE, 3);
                        // Both the in-memory list and the files on disk are cleared, so nothing
                        // from the old state is read back later.
                        UBVTTestInfoMgr.GetTestInfoList().Clear();
                        upgradeMgr.ClearProgramData();
                    }
                }
            }
            catch (Exception)
            {
                ExitAppWithError("An unrecoverable error occured.");
            }
        }

        private string GetCurrentUvtVersion()
        {
            var currentUvtVersion = UVTVersion.PvtVersionInfo();
            return currentUvtVersion.MajorReleaseNumber + "." + currentUvtVersion.MinorReleaseNumber + "." + currentUvtVersion.HotFixNumber + "." +
                          currentUvtVersion.BuildNumber;
        }

        /// <summary>
        /// Shows a blocking message and then ends the process with Environment.Exit. Unlike
        /// ExitApp, this does not go through Window.Close, so Window_Closing does not save state.
        /// </summary>
        private void ExitAppWithError(string msg)
        {
            var msgBox = new MsgBox(null, (int)Prompts.Prompt1, msg, Properties.Resources.OK, null);
            msgBox.ShowMsgBox();
            System.Environment.Exit(0);
        }

        /// <summary>
        /// Registers the steps in display order: Welcome, EULA, Carousel, CheckList, Console,
        /// Verify. The last argument is each step's skip state, the same flag SetStepSkipState
        /// changes later. Welcome and EULA are skipped once this version's licence is accepted,
        /// Carousel once a platform is chosen, CheckList only after a reboot, and Console and
        /// Verify never.
        /// </summary>
        private void InitPages()
        {

            StepMonitor.Steps.Add(new WizardStep(WizardStepPage.Welcome, "WelcomePage",
                                                  WelcomeSetup, null, _welcomePage, LicenseAccepted() || App.IsAfterReboot));
            StepMonitor.Steps.Add(new WizardStep(WizardStepPage.EULA, "EULApage",
                                                  EulaSetup, null, _eulaPage, LicenseAccepted() || App.IsAfterReboot));
            StepMonitor.Steps.Add(new WizardStep(WizardStepPage.Carousel, "Carousel",
                                                  CarouselSetup, null, _carouselPage, PlatformSelected() || App.IsAfterReboot));
            StepMonitor.Steps.Add(new WizardStep(WizardStepPage.CheckList, "CheckListpage",
                                                  CheckListSetup, ChecklistValidateMethod, _checkListPage, App.IsAfterReboot));
            StepMonitor.Steps.Add(new WizardStep(WizardStepPage.Console, "Console",
                                                  ConsoleSetup, ConsoleValidationMethod, _consolePage, false));
            StepMonitor.Steps.Add(new WizardStep(WizardStepPage.Verify, "VerifyPage",
                                                  VerifySetup, null, _verifyPage, false));

            // SetInitialStep picks the first step that is not skipped, and UpdateStep then shows
            // it.
            StepMonitor.Monitor.SetInitialStep();
            UpdateStep();
        }

        /// <summary>
        /// Runs the current step's validator first and stays on the page if it fails. Leaving the
        /// EULA page records the current version string in eula_pg.txt, which is how
        /// LicenseAccepted skips the licence on later runs. A failed write is only logged: the
        /// wizard still moves on, but the licence will be asked for again next time.
        /// </summary>
        private void buttonNext_Click(object sender, RoutedEventArgs e)
        {
            Logger.Write("Next button clicked", THIS_MODULE, 3);
            if (!ValidationCheck())
                return;

            if (_eulaPage.IsVisible)
            {   // EULA/License has been accepted so take a note
                const string profileText = "eula_pg.txt";
                byte[] data;
                string license_flag;
                string profile;

                try
                {
                    // The path is built by plain concatenation, so ProgramDataPath is expected to
                    // end with a directory separator.
                    profile = App.ProgramDataPath + profileText;
                    license_flag = GetCurrentUvtVersion();
                    // Convert the string to an array of bytes.
                    data = new UTF8Encoding(true).GetBytes(license_flag);

                    // Both branches leave the file holding only the current version string. Any
                    // earlier version's line is replaced.
                    if (!File.Exists(profile))
                    {
                        using (FileStream fs = File.Create(profile))
                        {
                            // Add some text to file 
                            fs.Write(data, 0, data.Length);
                        }
                    }
                    else
                    {
                        File.WriteAllText(profile, license_flag);
                    }                    
                }
                catch (IOException)
                {
                    Logger.Write("Could not save license agreement state", THIS_MODULE, 3);
                }
            }

            _stepMonitor.NextStep();
            UpdateStep();
        }

        private void buttonBack_Click(object sender, RoutedEventArgs e)
        {
            Logger.Write("Back button clicked", THIS_MODULE, 3);
            // Next may have been disabled by the EULA page or by a page callback. Going back
            // re-enables it before the previous page's setup runs.
            buttonNext.IsEnabled = true;
            _stepMonitor.PreviousStep();
            UpdateStep();
        }

        /// <summary>
        /// Backs up the test list, then takes the pre-test fingerprint on a worker thread so the UI
        /// stays responsive. UI work inside DoWork goes through Dispatcher.BeginInvoke because it
        /// runs off the UI thread. SetupTest is queued only after the fingerprint call returns.
        /// </summary>
        private void buttonStart_Click(object sender, RoutedEventArgs e)
        {
            Logger.Write("Start test button clicked", THIS_MODULE, 3);

            Logger.Write("Backing up TestInfoList File", THIS_MODULE, 3);
            UBVTTestInfoMgr.BackUpTestInfoListFile();

            // Start and Back stay disabled until the page reports TestStarted or TestReset through
            // MainWindowEventCallback.
            buttonStart.IsEnabled = false;
            buttonBack.IsEnabled = false;

            using (var backgroundWorker = new BackgroundWorker())
            {
                backgroundWorker.DoWork += (s, workerArgs) =>
                {
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        Cursor = Cursors.Wait;
                        _verifyPage.UpdateProgress(2);
                    }));
                    Logger.Write("Preparing to take pretest fingerprint.", THIS_MODULE, 3);
                    _consolePage.TakeFingerprint("PreTest.xml");

                    Dispatcher.BeginInvoke((Action)(() => _verifyPage.SetupTest()));
                };

                backgroundWorker.RunWorkerAsync();
            }
        }

        private void buttonAbort_Click(object sender, RoutedEventArgs e)
        {
            Logger.Write("Abort button clicked", THIS_MODULE, 3);
            // The wait cursor stays until the verify page reports TestReset, which sets the arrow
            // back.
            Cursor = Cursors.Wait;
            buttonAbort.IsEnabled = false;
            _verifyPage.StopTest();
        }

        private void buttonSaveChecklist_Click(object sender, RoutedEventArgs e)
        {
            Logger.Write("Save checklist button clicked", THIS_MODULE, 3);
            _checkListPage.SaveChecklist();
        }

        private void buttonViewResults_Click(object sender, RoutedEventArgs e)
        {
            Logger.Write("View results button clicked", THIS_MODULE, 3);
            // Only opens results when the console page reports a selected item.
            if (_consolePage.IsSelection())
                _consolePage.ViewResults(GetWindow(this));
        }


        private void buttonSelect_Click(object sender, RoutedEventArgs e)
        {
            // A successful selection acts like Next, including step validation. The EULA branch in
            // buttonNext_Click does not run here, because the EULA page is not visible.
            if (_carouselPage.ButtonSelect_Clicked())
                buttonNext_Click(sender, e);
        }

        private void buttonRunLocally_Click(object sender, RoutedEventArgs e)
        {
            Logger.Write("Run locally button clicked", THIS_MODULE, 3);
            _consolePage.RunLocally_Clicked();
        }

        private void buttonDone_Click(object sender, RoutedEventArgs e)
        {
            Logger.Write("Done button clicked", THIS_MODULE, 3);
            _stepMonitor.NextStep();
            UpdateStep();
        }

        /// <summary>
        /// Chooses the form export window when the selected test has a form, and the results export
        /// window otherwise. A window whose IsOkToExport check fails is closed without being shown.
        /// The cursor returns to the arrow only after the modal dialog closes.
        /// </summary>
        private void buttonExportTest_Click(object sender, RoutedEventArgs e)
        {
            Logger.Write("Export button clicked", THIS_MODULE, 3);
            Cursor = Cursors.Wait;

            if (_consolePage.HasForm())
            {
                var exportFormWindow = new ExportFormWindow();

                if (exportFormWindow.IsOkToExport())
                {
                    exportFormWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    exportFormWindow.ShowDialog();
                }
                else
                {
                    exportFormWindow.Close();
                }
            }
            else
            {
                var exportResultsWindow = new ExportResultsWindow();

                if (exportResultsWindow.IsOkToExport())
                {
                    exportResultsWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    exportResultsWindow.ShowDialog();
                }
                else
                {
                    exportResultsWindow.Close();
                }
            }


            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Mirrors the export choice between form and results import. ShowDialog returns a nullable
        /// bool, and only an explicit true counts as a completed import.
        /// </summary>
        private void buttonImportResults_Click(object sender, RoutedEventArgs e)
        {
            Logger.Write("Import button clicked", THIS_MODULE, 3);

            if (_consolePage.HasForm())
            {
                var importFormWindow = new ImportFormWindow { WindowStartupLocation = WindowStartupLocation.CenterScreen };

                var dialogRsult = importFormWindow.ShowDialog();

                if (dialogRsult != null && dialogRsult.Value)
                {
                    // A filled-in form and a form that was only attached get different statuses.
                    // The engine is then pointed at the form database and data folder again, so
                    // later runs use the imported data.
                    _consolePage.UpdateTestStatus(importFormWindow.IsFilledOut ? TestStatus.FormFilled : TestStatus.FormAttached, _consolePage.CurrentListboxIndex,
                                                  "Imported");

                    _engine.FormsDatabaseFilePath = UVTFormsDBFactory.GetFormDbFile();
                    _engine.UvtDataDir = App.ProgramDataPath;

                }
            }
            else
            {
                var importResultsWindow = new ImportResultsWindow { WindowStartupLocation = WindowStartupLocation.CenterScreen };
                var dialogRsult = importResultsWindow.ShowDialog();

                if (dialogRsult != null && dialogRsult.Value)
                {
                    _consolePage.UpdateTestStatus(TestStatus.ResultImported, _consolePage.CurrentListboxIndex,
                                                  "Imported");
                    buttonViewResults.IsEnabled = true;
                }
            }
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            Utility.saveButton_Click(sender, e, true, "BVT");
        }

        /// <summary>
        /// Setup methods run from UpdateStep after HideButtons, so each one only needs to make
        /// visible the buttons its page uses. All return true.
        /// </summary>
        private bool WelcomeSetup()
        {
            viewPagePanel.Fill = _welcomePage.bkgnd;
            infoPanelBkgnd.Fill = _infoPanelControl.infoPanelBkgnd;
            ProgressPanel.Fill = Brushes.Transparent;

            InfoPanelView.Content = _infoPanelControl;

            buttonNext.Visibility = Visibility.Visible;
            buttonNext.Focus();
            ActionsMenu.Visibility = Visibility.Collapsed;
            
            return true;
        }

        private bool EulaSetup()
        {
            viewPagePanel.Fill = _eulaPage.bkgnd;
            InfoPanelView.Content = _infoPanelControl;

            buttonNext.Visibility = Visibility.Visible;
            buttonBack.Visibility = Visibility.Visible;
            // Next stays disabled until the EULA page sends Enable through
            // MainWindowEventCallback.
            buttonNext.IsEnabled = false;
            ActionsMenu.Visibility = Visibility.Collapsed;

            return true;
        }

        private bool CarouselSetup()
        {
            viewPagePanel.Fill = _carouselPage._bkgnd;
            infoPanelBkgnd.Fill = _infoPanelControl.infoPanelBkgnd;
            InfoPanelView.Content = _infoPanelControl;

            // When the licence is already accepted, Welcome and EULA are skipped, so Back is
            // hidden because there is nothing to return to.
            if (!_licenseAccepted)
            {
                buttonBack.Visibility = Visibility.Visible;
            }

            buttonSelect.Visibility = Visibility.Visible;
            // Select stays disabled until the carousel page reports a choice through
            // MainWindowEventCallback.
            buttonSelect.IsEnabled = false;
            buttonSelect.Focus();
            ActionsMenu.Visibility = Visibility.Collapsed;

            return true;
        }

        private bool CheckListSetup()
        {
            viewPagePanel.Fill = _checkListPage.bkgnd;
            infoPanelBkgnd.Fill = _infoPanelControl.infoPanelBkgnd;
            InfoPanelView.Content = _infoPanelControl;

            buttonBack.Visibility = Visibility.Visible;
            buttonNext.Visibility = Visibility.Visible;
            buttonNext.IsEnabled = true;
            buttonBack.IsEnabled = true;
            buttonNext.Focus();

            ActionsMenu.Visibility = Visibility.Collapsed;
            return true;
        }

        private bool ConsoleSetup()
        {
            viewPagePanel.Fill = _consolePage.bkgnd;
            infoPanelBkgnd.Fill = _infoPanelControl.infoPanelBkgnd;
            InfoPanelView.Content = _infoPanelControl;

            // The welcome and licence parts of the shared info panel are hidden only when both the
            // licence and the platform were accepted. This reads the cached fields, not the files.
            if (_licenseAccepted && _platformAccepted)
            {
                _infoPanelControl.EulaInfo.Visibility = Visibility.Collapsed;
                _infoPanelControl.EulaInfo1.Visibility = Visibility.Collapsed;
                _infoPanelControl.WelcomeGrid.Visibility = Visibility.Collapsed;
            }

            buttonRunLocally.Visibility = Visibility.Visible;
            buttonViewResults.Visibility = Visibility.Visible;
            buttonExportTest.Visibility = Visibility.Visible;
            buttonImportResults.Visibility = Visibility.Visible;

            ActionsMenu.Visibility = Visibility.Visible;

            // Follows the ProductionEnabled flag of the selected platform, which CheckEnvironment
            // sets at startup.
            GenerateSubmissionFile.IsEnabled = ConformanceEngine.ProductionEnabled;

            return true;
        }

        private bool VerifySetup()
        {
            viewPagePanel.Fill = _verifyPage.bkgnd;
            InfoPanelView.Content = _infoPanelControl;

            buttonBack.Visibility = Visibility.Visible;
            buttonStart.Visibility = Visibility.Visible;
            buttonStart.IsEnabled = true;
            buttonBack.IsEnabled = true;
            buttonStart.Focus();

            ActionsMenu.Visibility = Visibility.Collapsed;
            return true;
        }
        public bool ConsoleValidateMethod()
        {
            return true;
        }

        public bool ChecklistValidateMethod()
        {
            return _checkListPage.ValidateMethod();
        }

        public bool ConsoleValidationMethod()
        {
            return true;
        }

        /// <summary>
        /// A step without a validator always passes. Otherwise the step's validator decides whether
        /// Next may leave the page.
        /// </summary>
        private bool ValidationCheck()
        {
            WizardStep wizardStep = StepMonitor.CurrentWizardStep;
            if ((wizardStep.ValidateMethod != null) && !wizardStep.ValidateMethod())
                return false;

            return true;
        }

        /// <summary>
        /// Turns simulation off in both App and the engine if the simulator file is missing or is
        /// not well-formed XML. XDocument.Load throws in either case. On success the path goes to
        /// the engine and the fingerprint factory, and the Help menu text takes the colour
        /// 255,8,96,171, the same colour as TitleBorder's #FF0860AB.
        /// </summary>
        public void CheckSimFileIntegrity()
        {
            if (App.UseSimulator)
            {
                if (!File.Exists(App.Current.SimulatorDataFile()))
                {
                    var msgBox = new MsgBox(GetWindow(this), "Simulation file not found");
                    msgBox.ShowDialog();
                    _engine.UseSimulator = App.UseSimulator = false;
                }
                else
                {
                    try
                    {
                        XDocument.Load(App.Current.SimulatorDataFile());
                        _engine.SimulatorDataFile = App.Current.SimulatorDataFile();
                        Intel.PVT.ApplicationModel.SystemFingerprint.SystemFingerprintFactory.SimulatorFilename = App.Current.SimulatorDataFile();
                        _engine.UseSimulator = App.UseSimulator;
                        SolidColorBrush blackBrush = new SolidColorBrush();
                        blackBrush.Color = System.Windows.Media.Color.FromArgb(255, 8, 96, 171);
                        HelpMenu.Foreground = blackBrush;
                    }
                    catch (Exception e)
                    {
                        var msgBox = new MsgBox(GetWindow(this), "Invalid simulation file." + e.Message);
                        msgBox.ShowDialog();
                        _engine.UseSimulator = App.UseSimulator = false;
                    }
                }
            }
        }

        #region Menu Event Handlers
        private void QuickStartGuide_Click(object sender, RoutedEventArgs e)
        {
            // Each Help item opens its document in the info panel and marks the click handled so
            // it does not bubble further.
            _infoPanelControl.ShowPDFDoc(_welcomePage.StartGuide);
            e.Handled = true;
        }

        private void Support_Click(object sender, RoutedEventArgs e)
        {
            _infoPanelControl.ShowHTMLPage(App.FullResourcePath + "HELP.HTML");
            e.Handled = true;
        }

        private void License_Click(object sender, RoutedEventArgs e)
        {
            _infoPanelControl.ShowHTMLPage(App.FullResourcePath + "EULA.HTML");
            e.Handled = true;
        }

        /// <summary>
        /// The window is kept in _exportWindow but closed unshown when CheckIfOKToExport fails.
        /// </summary>
        private void GenerateSubmissionFile_Click(object sender, RoutedEventArgs e)
        {
            _exportWindow = new ExportWindow(_engine, _infoPanelControl);
            if (_exportWindow.CheckIfOKToExport())
            {
                _exportWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                _exportWindow.ShowDialog();
            }
            else
            {
                _exportWindow.Close();
            }
        }

        /// <summary>
        /// Refuses when no test has run. Otherwise it zips the whole program data folder to a
        /// location the user chooses. The default name uses the current time in yyyy_MM_dd.hh_mm
        /// form, where hh is the 12-hour clock.
        /// </summary>
        private void ExportDebug_Click(object sender, RoutedEventArgs e)
        {   
            //In case last state has not been written, 
            //Write out current state, zip and package PD folder contents and open save file dlg
            UBVTTestInfoMgr.WriteTestInfoData();

            if (!UBVTTestInfoMgr.HaveAnyTestsBeenRun())
            {
                MsgBox m = new MsgBox(GetWindow(this), "\nUnable to create debug file because no tests have been run. Please run at least one test before attempting to export debug information.", "Export Debug Files");
                m.ShowDialog();
                return;
            }

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Zip file|*.zip";
            dlg.Title = "Save debugging zip file";
            dlg.FileName = "BVT_DebugInfo-" + DateTime.Now.ToString("yyyy_MM_dd.hh_mm");
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var sourceFolder = new DirectoryInfo(App.ProgramDataPath);
                var destDebugFileInfo = new FileInfo(dlg.FileName);

                ZipHelper.ZipDirectory(sourceFolder, destDebugFileInfo);

                MsgBox m = new MsgBox(GetWindow(this), "\nDebugging zip archive successfully saved to " + destDebugFileInfo.FullName, "Export Debug Files", UserAlertOptions.OKOnly, Icons.info);
                m.ShowDialog();
            }
        }

        private void SystemInfo_Click(object sender, RoutedEventArgs e)
        {
            var systemInfoWindow = new SystemInfoWindow();
            systemInfoWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            systemInfoWindow.ShowDialog();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ChangePlatform_Click(object sender, RoutedEventArgs e)
        {
            // A confirmation is required, because picking a new platform discards form entries,
            // attachments and results.
            MsgBox m = new MsgBox(GetWindow(this), "\nSelecting a new platform will have the effect of removing all Form Entries, Attachments" +
                " and Results for Tests you have run so far. Are you sure you want to change the platform?", "Warning", UserAlertOptions.YesNo, Icons.warning);
            bool? res = m.ShowDialog();

            if (res != null && (bool)res)
            {
                Logger.Write("Change platform selected", THIS_MODULE, 3);
                // Records the current brand's index, taken from the saved EL, on the console page
                // before the wizard leaves it.
                _consolePage.CurrentSelectedBrandIndex = BrandsDataMgr.SelectedBrandIndex(UBVTTestInfoMgr._tl.EL);

                _checkListPage.DisableBackButton = false;
                // Clears the skip flags on Carousel and CheckList so both pages appear again.
                // Without this, NextStep would jump past them.
                _stepMonitor.SetStepSkipState(WizardStepPage.Carousel, false);
                _stepMonitor.SetStepSkipState(WizardStepPage.CheckList, false);

                // In InitPages order position 1 is EULA, so stepping on lands on the Carousel
                // page, which now is not skipped.
                _stepMonitor.SetStep(1);
                _stepMonitor.NextStep();

                UpdateStep();
                // Set after UpdateStep so the Select button state resets after CarouselSetup has
                // already run.
                _carouselPage.EnableSelectBtn = false;
            }
        }

        /// <summary>
        /// Initialize must run before HasAttachments is read. The form-spec file is deleted
        /// whichever branch runs.
        /// </summary>
        private void AttachedFiles_Click(object sender, RoutedEventArgs e)
        {
            _attachmentsWindow = new AttachmentsWindow(_consolePage);
            _attachmentsWindow.Initialize();
            if (_attachmentsWindow.HasAttachments)
            {
                _attachmentsWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                _attachmentsWindow.ShowDialog();
            }
            else
            {
                MsgBox m = new MsgBox(GetWindow(this), "\nThere are no attachment files to display.", "Info:", UserAlertOptions.OKOnly, Icons.info);
                m.ShowDialog();
                _attachmentsWindow.Close();
            }
            UVTFormsDBFactory.DeleteFormSpecFile();
        }

        #endregion

        /// <summary>
        /// Callable from any thread. All work is queued with Dispatcher.BeginInvoke, so it runs
        /// later on the UI thread and the caller does not wait. Close closes the window whatever
        /// page sent it; every other option is read according to the page.
        /// </summary>
        public void MainWindowEventCallback(WizardStepPage page, UIcallbackOptions option)
        {
            Action<string> uiAction = delegate
            {
                switch (option)
                {
                    case UIcallbackOptions.Close:
                        Close();
                        return;
                }

                switch (page)
                {
                    case WizardStepPage.EULA:
                        if (option == UIcallbackOptions.Disable)
                            buttonNext.IsEnabled = false;
                        else if (option == UIcallbackOptions.Enable)
                        {
                            buttonNext.IsEnabled = true;
                            buttonNext.Focus();
                        }
                        else if (option == UIcallbackOptions.Abort)
                            Close();
                        break;
                    case WizardStepPage.CheckList:
                        if (option == UIcallbackOptions.Disable)
                            buttonBack.IsEnabled = false;
                        else if (option == UIcallbackOptions.Abort)
                            Close();
                        break;
                    case WizardStepPage.Verify:
                        switch (option)
                        {
                            // Both outcomes return the wizard to the Console page. They then save
                            // and show the result files, record pass or fail on the console page,
                            // and enable the result buttons.
                            case UIcallbackOptions.TestFailed:
                            case UIcallbackOptions.TestPassed:
                                CloseExitMessageBox();
                                // Position 3 in InitPages order is CheckList, so the following
                                // NextStep lands on Console.
                                _stepMonitor.SetStep(3);
                                _stepMonitor.NextStep();
                                UpdateStep();
                                _exportWindow = new ExportWindow(_engine, _infoPanelControl);
                                _exportWindow.SaveResultFiles();
                                _exportWindow.ShowResults(GetWindow(this));
                                _exportWindow.Close();
                                _consolePage.UpdateBVTStatus(option == UIcallbackOptions.TestFailed ? TestStatus.Failed : TestStatus.Passed);
                                buttonViewResults.IsEnabled = true;
                                buttonSaveResults.IsEnabled = true;
                                break;
                            case UIcallbackOptions.TestReset:
                                Cursor = Cursors.Arrow;
                                buttonBack.Visibility = Visibility.Visible;
                                buttonAbort.Visibility = Visibility.Collapsed;
                                buttonStart.Visibility = Visibility.Visible;
                                buttonBack.IsEnabled = true;
                                buttonStart.IsEnabled = true;
                                buttonStart.Focus();
                                // Resets the verify page after an abort or a reset, restoring the
                                // arrow cursor that buttonAbort_Click replaced.
                                _verifyPage.UpdateProgress(0);

                                CloseExitMessageBox();
                                break;
                            case UIcallbackOptions.TestStarted:
                                Cursor = Cursors.Arrow;
                                buttonStart.Visibility = Visibility.Collapsed;
                                buttonAbort.Visibility = Visibility.Visible;
                                buttonAbort.IsEnabled = true;
                                buttonAbort.Focus();
                                break;
                        }
                        break;
                    case WizardStepPage.Carousel:
                        if (option == UIcallbackOptions.Disable)
                            buttonSelect.IsEnabled = false;
                        else
                        {
                            buttonSelect.IsEnabled = true;
                            buttonSelect.Focus();
                        }
                        break;
                    // Enable, DisableExport, DisableImportExport and EnableExport all collapse
                    // Save Results; only ShowSaveResults makes it visible again. NextPage and any
                    // option not listed advance the wizard.
                    case WizardStepPage.Console:
                        switch (option)
                        {
                            case UIcallbackOptions.Disable:
                                buttonRunLocally.IsEnabled = false;
                                buttonViewResults.IsEnabled = false;
                                buttonSaveResults.IsEnabled = false;
                                break;
                            case UIcallbackOptions.Enable:
                                buttonRunLocally.IsEnabled = true;
                                buttonSaveResults.Visibility = Visibility.Collapsed;
                                break;
                            case UIcallbackOptions.DisableExport:
                                buttonSaveResults.Visibility = Visibility.Collapsed;
                                buttonExportTest.IsEnabled = false;
                                break;
                            case UIcallbackOptions.DisableImportExport:
                                buttonSaveResults.Visibility = Visibility.Collapsed;
                                buttonExportTest.IsEnabled = false;
                                buttonImportResults.IsEnabled = false;
                                break;
                            case UIcallbackOptions.EnableExport:
                                buttonSaveResults.Visibility = Visibility.Collapsed;
                                buttonExportTest.IsEnabled = true;
                                break;
                            case UIcallbackOptions.EnableImport:
                                buttonImportResults.IsEnabled = true;
                                break;
                            case UIcallbackOptions.DisableImport:
                                buttonImportResults.IsEnabled = false;
                                break;
                            case UIcallbackOptions.NoResults:
                                buttonViewResults.IsEnabled = false;
                                buttonSaveResults.IsEnabled = false;
                                break;
                            case UIcallbackOptions.HasResults:
                                buttonViewResults.IsEnabled = true;
                                buttonSaveResults.IsEnabled = true;
                                break;
                            case UIcallbackOptions.NextPage:
                            default:
                                _stepMonitor.NextStep();
                                UpdateStep();
                                break;
                            case UIcallbackOptions.ShowSaveResults:
                                buttonSaveResults.Visibility = Visibility.Visible;
                                break;

                            // OnPause disables the whole window, the info panel's PDF icon and the
                            // title-bar Close item. Release restores all three.
                            case UIcallbackOptions.OnPause:
                                MainWin.IsEnabled = false;
                                _infoPanelControl.pdfIcon.IsEnabled = false;
                                ToggleXButton(MF_DISABLED);
                                break;

                            case UIcallbackOptions.Release:
                                MainWin.IsEnabled = true;
                                _infoPanelControl.pdfIcon.IsEnabled = true;
                                ToggleXButton(MF_ENABLED);
                                break;
                        }
                        break;
                    default:
                        break;
                }
            };
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, uiAction, "invoking delegate");
        }

        /// <summary>
        /// Shows a prompt for the engine and blocks the calling thread until the user answers. The
        /// prompt runs on the dispatcher and signals uiEvent when done, so this must not be called
        /// on the UI thread, or WaitOne would block the thread the prompt needs. It returns Success
        /// only when the user confirms.
        /// </summary>
        public UserAlertResponse MainWindowMsgBoxCallback(string message, string caption,
            UserAlertOptions buttonOptions, UserAlertIcon icon, UserAlertCondition cond, string nagMessage)
        {
            UserAlertResponse retval = UserAlertResponse.Failure;

            using (ManualResetEvent uiEvent = new ManualResetEvent(false))
            {
                CloseExitMessageBox();

                // For EnableDevice, power notifications are registered and _wasPutToSleep is
                // cleared after a one-second pause. A confirmation is then accepted only once
                // WndProc has seen a power broadcast. Any other condition accepts the first
                // confirmation.
                if (cond == UserAlertCondition.EnableDevice)
                {
                    RegisterForPowerEvents();
                    Thread.Sleep(1000);
                    _wasPutToSleep = false;
                }
                else
                {
                    _wasPutToSleep = true;
                }

                Action<string> uiAction = delegate
                {
                    while (true)
                    {
                        MsgBox msgBox = new MsgBox(GetWindow(this), message, caption, buttonOptions);
                        bool? result = msgBox.ShowDialog();

                        retval = result != null && ((bool)result) ? UserAlertResponse.Success : UserAlertResponse.Failure;

                        // Cancelling or closing the prompt ends the loop at once with Failure and
                        // leaves Abort untouched.
                        if (retval != UserAlertResponse.Success)
                        {
                            uiEvent.Set();
                            return;
                        }

                        if (_wasPutToSleep)
                            break;

                        // The user confirmed, but no power broadcast has arrived yet. The nag
                        // message is shown and then the original prompt is asked again.
                        MsgBox m = new MsgBox(GetWindow(this), nagMessage);
                        m.ShowDialog();
                    }

                    // Abort is disabled only after a confirmed answer.
                    buttonAbort.IsEnabled = false;
                    uiEvent.Set();
                };

                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, uiAction, "invoking delegate");

                uiEvent.WaitOne();
            }

            return retval;
        }

        /// <summary>
        /// Returns true when any line of eula_pg.txt equals the current version string. A missing
        /// or empty file, or only lines from other versions, gives false. The field is reset first
        /// so a stale true from an earlier call is not kept.
        /// </summary>
        private bool LicenseAccepted()
        {
            _licenseAccepted = false;
            const string profileText = "eula_pg.txt";
            string uvtVersion = GetCurrentUvtVersion();
            string thisAccept;

            string profile = App.ProgramDataPath + profileText;
            if (File.Exists(profile))
            {
                using (StreamReader sr = new StreamReader(profile))
                {
                    while ((thisAccept = sr.ReadLine()) != null)
                    {
                        if (thisAccept.Equals(uvtVersion))
                        {
                            _licenseAccepted = true;
                        }
                    }
                }
            }
            return _licenseAccepted;      
        }

        /// <summary>
        /// Checks only the first platform of each brand. A test-list file for any brand in program
        /// data counts as a selection, and the licence must also be accepted for this version.
        /// </summary>
        private bool PlatformSelected()
        {
            _platformAccepted = false;
            foreach (Brand brand in BrandsDataMgr._brandList)
            {
                if (!string.IsNullOrEmpty(brand.Platforms[0].TestListInfo) && File.Exists(App.ProgramDataPath + brand.Platforms[0].TestListInfo))
                {
                    _platformAccepted = true;
                }
            }
            return _platformAccepted && LicenseAccepted();
        }

        /// <summary>
        /// Closes the window normally, so Window_Closing still runs. Both constructor failure paths
        /// use it.
        /// </summary>
        private void ExitApp(string msg)
        {
            MsgBox msgBox = new MsgBox(null, (int)Prompts.Prompt1, msg, Properties.Resources.OK, null);
            msgBox.ShowDialog();
            Close();
        }

        /// <summary>
        /// Puts the current step's control in the page area, hides every button, then lets the
        /// step's setup method show its own buttons. The setup result is returned.
        /// </summary>
        public bool UpdateStep()
        {
            WizardStep wizardStep = StepMonitor.CurrentWizardStep;
            viewPageControl.Content = wizardStep.UControl;
            viewPageControl.Focusable = false;

            HideButtons();

            Logger.Write(String.Format("Page loaded: {0}: ", StepMonitor.CurrentWizardStep.Step), THIS_MODULE, 1);

            return wizardStep.SetupMethod();
        }

        private void HideButtons()
        {
            buttonBack.Visibility = Visibility.Collapsed;
            buttonStart.Visibility = Visibility.Collapsed;
            buttonNext.Visibility = Visibility.Collapsed;
            buttonAbort.Visibility = Visibility.Collapsed;
            buttonViewResults.Visibility = Visibility.Collapsed;
            buttonSave.Visibility = Visibility.Collapsed;
            buttonSelect.Visibility = Visibility.Collapsed;
            buttonExportTest.Visibility = Visibility.Collapsed;
            buttonRunLocally.Visibility = Visibility.Collapsed;
            buttonImportResults.Visibility = Visibility.Collapsed;
            buttonDone.Visibility = Visibility.Collapsed;
            buttonSaveResults.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Saves the test list only when it holds entries, so an empty in-memory list never
        /// overwrites the file. It also restores the protected-mode setting changed at startup.
        /// Closing is never cancelled.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Logger.Write("The BVT is closing", THIS_MODULE, 3);
            Logger.Write("-------------------------------------------------------------------------------", THIS_MODULE, 3);

            if (UBVTTestInfoMgr.GetTestInfoList().Count > 0)
                UBVTTestInfoMgr.WriteTestInfoData();

            Utility.RestoreAcrobatProtectedMode();

            e.Cancel = false;
        }

        /// <summary>
        /// Power notifications are unregistered at once on the calling thread. The pending exit
        /// prompt, if any, is closed later on the dispatcher.
        /// </summary>
        private void CloseExitMessageBox()
        {
            UnRegisterForPowerEvents();
            Action<string> uiAction = delegate
            {
                if (_exitMsgBox != null)
                {
                    _exitMsgBox.Close();
                    _exitMsgBox = null;
                }
            };
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, uiAction, "invoking delegate");
        }

        /// <summary>
        /// Subscribes only after the window has loaded, so DisplaySettingsChanged always has a
        /// laid-out window to resize and move.
        /// </summary>
        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            SystemEvents.DisplaySettingsChanged += DisplaySettingsChanged;
        }

        /// <summary>
        /// In landscape the size returns to the XAML values of 550 by 784. In either orientation
        /// the window is recentred using its current size.
        /// </summary>
        private void DisplaySettingsChanged(object sender, EventArgs e)
        {
            if (!Utility.IsPortraitOrientation())
            {
                MainWin.Height = 550;
                MainWin.Width = 784;
            }

            Left = Utility.GetCenterLeftCoordinate(Width);
            Top = Utility.GetCenterTopCoordinate(Height);
        }

        /// <summary>
        /// Passing MF_DISABLED greys out the Close item of the system menu, and MF_ENABLED restores
        /// it.
        /// </summary>
        private void ToggleXButton(int flag)
        {
            var handle = new WindowInteropHelper(this);
            EnableMenuItem(GetSystemMenu(handle.Handle, false), SC_CLOSE, flag);
        }

        /// <summary>
        /// Uses the handle captured in OnSourceInitialized; before that point _winHandle is still
        /// IntPtr.Zero.
        /// </summary>
        private void RegisterForPowerEvents()
        {
            _hMonitorOn = RegisterPowerSettingNotification(_winHandle, ref GUID_MONITOR_POWER_ON, DEVICE_NOTIFY_WINDOW_HANDLE);        
        }

        private void UnRegisterForPowerEvents()
        {
            // Skipped when nothing is registered, so repeated calls do nothing.
            if (_hMonitorOn != IntPtr.Zero)
            {
                UnregisterPowerSettingNotification(_hMonitorOn);
                _hMonitorOn = IntPtr.Zero;
            }
        }

        /// <summary>
        /// The hook is added once the native window exists, which is the earliest point where
        /// WndProc can receive WM_POWERBROADCAST.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null)
            {
                source.AddHook(WndProc);
                _winHandle = source.Handle;
            }
        }

        /// <summary>
        /// Any power broadcast sets _wasPutToSleep, which lets the prompt loop in
        /// MainWindowMsgBoxCallback accept the next confirmation. It returns zero and leaves
        /// handled false, so WPF still processes every message.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_POWERBROADCAST)
            {
                if (!_wasPutToSleep)
                {
                    _wasPutToSleep = true;
                }
            }

            return IntPtr.Zero;
        }

    }
}
