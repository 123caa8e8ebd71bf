/*
 * Drives the verification step of the wizard: on load it shows the selected brand logo, technology
 * and platform and builds the platform configuration path, and SetupTest then starts the run on a
 * thread-pool thread through a TestWorker. The worker reports back through TestProgressUpdate on
 * that background thread, so every UI change is queued onto the dispatcher by UpdateProgress,
 * DisableCheckBox and DisplayError. The main window learns of start, pass, fail and reset through
 * the callback given to the constructor. VerifyPage_Loaded must run before SetupTest, which hands
 * the worker the _configFile that Loaded computes. StopTest and the FailStop case share _userAbort
 * to tell a user abort from a test failure.
 */
using System;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Media;
using Intel.PVT.Conformance;
using System.Windows.Controls;
using System.Windows.Input;
using Intel.PVT.Detection.Platform.PlatformLib.ThunderboltData;
using System.Windows.Threading;
using System.Diagnostics;
using System.IO;

namespace Intel.ConformanceApps.PVT
{
    /// <summary>
    /// Interaction logic for VerifyPage.xaml
    /// </summary>
    public partial class VerifyPage : UserControl
    {
        public ImageBrush bkgnd;

        /// <summary>
        /// Tells the main window about test state changes; it is invoked from the test thread in
        /// TestProgressUpdate and from the UI thread inside DisplayError.
        /// </summary>
        private readonly MainWindow.MainWindowCallback MainWindowEventCallback;
        private readonly ConformanceEngine _engine;
        /// <summary>
        /// Replaced on every SetupTest call; it carries the engine, the progress callback and the
        /// config path for one run.
        /// </summary>
        private TestWorker PVTTestWorker;
        private readonly InfoPanel _infoPanelControl;

        private string _configFile;
        /// <summary>
        /// Set by StopTest so repeated stops are ignored and the following FailStop report is
        /// treated as a reset rather than an error; only the FailStop case clears it.
        /// </summary>
        private bool _userAbort;
        /// <summary>
        /// Holds the last message from the worker and is read by the queued UpdateProgress delegate
        /// to build "Testing: name"; it is cleared on Completed, Abort, FailStop and Error so the
        /// text falls back to "Initializing...".
        /// </summary>
        private string _testName;

        public VerifyPage(ConformanceEngine engine, MainWindow.MainWindowCallback CallbackFunc, InfoPanel infoPanelControl)
        {
            InitializeComponent();

            // set imagebrush resources to private objects
            this.bkgnd = (ImageBrush)this.FindResource("VerifyBkgnd");
            // progressStep is created by its field initializer before this constructor body runs,
            // so indices 0 to 6 already exist here.
            this.progressStep[0] = (ImageBrush)this.Resources["progress_0"];
            this.progressStep[1] = (ImageBrush)this.Resources["progress_1"];
            this.progressStep[2] = (ImageBrush)this.Resources["progress_2"];
            this.progressStep[3] = (ImageBrush)this.Resources["progress_3"];
            this.progressStep[4] = (ImageBrush)this.Resources["progress_4"];
            this.progressStep[5] = (ImageBrush)this.Resources["progress_5"];
            this.progressStep[6] = (ImageBrush)this.Resources["progress_6"];
            
            // set progress bar intial variable setting
            this.progressBar.Minimum = 0;
            // Worker steps are assigned straight to the bar's Value, so they are read as
            // percentages on this 0 to 100 scale.
            this.progressBar.Maximum = 100;

            this._engine = engine;
            this.MainWindowEventCallback = CallbackFunc;
            this._infoPanelControl = infoPanelControl;
            // Hidden until VerifyPage_Loaded shows it, so the verify info appears only while this
            // page is on screen.
            this._infoPanelControl.VerifyInfo.Visibility = Visibility.Hidden;

            if (!_engine.IsThunderboltForcePowerSetToSkip)
            {
                // force power on the Thunderbolt hardware in the background
                Action<string> callback = new Action<string>((str) =>
                    {
                        TbHw tb = new TbHw();
                        tb.ExecutePowerCommand("true");
                        return;
                    });
                // Background priority runs the power command on the UI thread after pending
                // higher-priority work; the string argument only fills the Action<string>
                // parameter and is not used.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, callback, "delegate TB Force Power");
            }
        }

        /// <summary>
        /// Call only after VerifyPage_Loaded has set _configFile. The checkbox state is copied into
        /// the engine only here, and the box is locked once the worker reports Start.
        /// </summary>
        public void SetupTest()
        {
            // since there is not initial callback to indicate that the orchestration engine
            // is started, force the progress to first graphic image and text - docs
            UpdateProgress(5.0);

            // sets the flags for state of skip tests
            if (skipTestCheckbox.IsChecked.HasValue)
                this._engine.IsSkipTestsEnabled = skipTestCheckbox.IsChecked.Value;

            // instantiate the Tester() and set it on a separate thread to launch the tests
            TestCallback Callback = new TestCallback(TestProgressUpdate);
            this.PVTTestWorker = new TestWorker(this._engine, Callback, this._configFile);

            NoArgDelegate TestDelegate = this.PVTTestWorker.StartPvtTest;
            // BeginInvoke runs StartPvtTest on a thread-pool thread and returns at once, so this
            // method never waits for the tests; results arrive only through TestProgressUpdate.
            TestDelegate.BeginInvoke(null, null);
        }

        #region event handlers

        /// <summary>
        /// Reads the selected brand and platform on every load, so coming back after a different
        /// selection refreshes the logo, labels and config path.
        /// </summary>
        private void VerifyPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Set the progress logo based on selected brand logo 2013/2014 have different image file names

            if (BrandsDataMgr.SelectedBrand(UBVTTestInfoMgr._tl.EL).Image.Contains("2013") |
                BrandsDataMgr.SelectedBrand(UBVTTestInfoMgr._tl.EL).Image.Contains("M_Processor"))
            {
                // Brands whose image name contains "2013" or "M_Processor" get a 100x75 logo;
                // every other brand gets 100x100.
                this.Logo.Width = 100;
                this.Logo.Height = 75;
            }
            else
            {
                this.Logo.Width = 100;
                this.Logo.Height = 100;
            }
            this.Logo.Source = (ImageSource)BrandsDataMgr.SelectedBrand(UBVTTestInfoMgr._tl.EL).BtmpImage;

            // update the platform name the test will be using to verify
            this.TechnologyText.Text = BrandsDataMgr.SelectedBrand(UBVTTestInfoMgr._tl.EL).Technology;
            this.PlatformText.Text = BrandsDataMgr.SelectedPlatform(UBVTTestInfoMgr._tl.EL).DisplayInfoText;

            // create the full fileName of the platform that will be loaded for this test
            this._configFile = App.BasePath + App.ConfigPath +
                                              BrandsDataMgr.SelectedPlatform(UBVTTestInfoMgr._tl.EL).ConfigFile;

            // If Beta indicate Beta version otherwise production version
            this.BetaNotice.Visibility = ConformanceEngine.ProductionEnabled ? Visibility.Hidden : Visibility.Visible;
            // Both notices show only when ConformanceEngine.ProductionEnabled is false.
            this.ProductionWarning.Visibility = ConformanceEngine.ProductionEnabled ? Visibility.Hidden : Visibility.Visible;

            this._infoPanelControl.VerifyInfo.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Asks the engine to stop, then passes the -1 marker so UpdateProgress shows the aborting
        /// text. While _userAbort is set, further calls do nothing until the FailStop case clears
        /// it.
        /// </summary>
        public void StopTest()
        {
            if (!this._userAbort)
            {
                this._engine.RunAllTests_stop();
                this._userAbort = true;
                UpdateProgress((-1));
            }
        }

        #endregion event handlers

        // this event is fired when the progress bar is loaded.  
        private void progressBar_Loaded(object sender, RoutedEventArgs e)
        {
            // this needs to be set to initialize the progress bar properly
            UpdateProgress(0.0);
        }

        #region helper functions

        /// <summary>
        /// Called by TestWorker on the test thread. msg is stored before the switch so queued
        /// progress delegates can show it; in FailStop it is the failing test's name and in Error
        /// the error text. The delegate reads _testName when it runs, not when it is queued.
        /// </summary>
        public void TestProgressUpdate(TestReturnState returnState, double step, bool testPass, string msg)
        {
            _testName = msg; // Prepare to update progressText;

            switch (returnState)
            {
                // Initiated - update the progress
                case (TestReturnState.Initiated):
                    this.UpdateProgress(step);
                    break;

                // this is the intial call to start the testing procedure
                case (TestReturnState.Start):
                    // Make a copy of the Platform Dump.xml file for review if there was a failure.
                    Utility.CopyPlatformDumpFile();

                    // Start leaves the bar where SetupTest put it (5) and locks the skip checkbox
                    // for the rest of the run.
                    this.MainWindowEventCallback.Invoke(WizardStepPage.Verify, MainWindow.UIcallbackOptions.TestStarted);
                    this.DisableCheckBox(false);
                    break;

                // this indicates the testing will continue
                case (TestReturnState.Continue):
                    // Continue repeats TestStarted to the main window, then moves the bar to the
                    // reported step.
                    this.MainWindowEventCallback.Invoke(WizardStepPage.Verify, MainWindow.UIcallbackOptions.TestStarted);
                    this.UpdateProgress(step);
                    break;

                // this call indicates the engine has completed and all testing is finished
                case (TestReturnState.Completed):
                    // The engine's application data is rebuilt with a single SelectedPlatform
                    // entry; technology "X" and platform "Y" give "X Y".
                    _engine.ClearApplicationData();
                   _engine.AddApplicationData("SelectedPlatform", BrandsDataMgr.SelectedBrand(UBVTTestInfoMgr._tl.EL).Technology + " " + BrandsDataMgr.SelectedPlatform(UBVTTestInfoMgr._tl.EL).DisplayInfoText);

                    this.UpdateProgress(step);

                    // A run counts as passed only when testPass is true and no tests were skipped,
                    // so a single skipped test reports TestFailed even if every test that ran
                    // passed.
                    if (testPass == true && _engine.SkippedTestCount == 0)
                    {
                        this.MainWindowEventCallback.Invoke(WizardStepPage.Verify, MainWindow.UIcallbackOptions.TestPassed);
                    }
                    else
                    {
                        this.MainWindowEventCallback.Invoke(WizardStepPage.Verify, MainWindow.UIcallbackOptions.TestFailed);
                    }

                    // The checkbox is unlocked so the next run can change the skip setting.
                    DisableCheckBox(true);
                    _testName = null;
                    break;

                // The tests have been aborted/stopped so we need to roll back and indicate so
                case (TestReturnState.Abort):
                    // A step of 0 makes UpdateProgress show the "Click 'Start'" prompt instead of
                    // a test name.
                    this.UpdateProgress(0);
                    _testName = null; 
                    break;

                case (TestReturnState.FailStop):
                    // since the _userAbort is caught on the orchestration engine side we need to
                    // check to see the state of this. If user abort then call the TestReset callback
                    // we need to do this here as well.
                    if (this._userAbort == false)
                    {
                        // For msg "Memory" the box reads: The "Memory" did not pass acceptance
                        // criteria. DisplayError resets the bar and sends TestReset after the box
                        // is closed.
                        DisplayError("The \"" + msg + "\" did not pass acceptance criteria.\nThe program cannot continue testing.");
                    }
                    else
                    {
                        // Cleared so a later StopTest works again; TestReset goes out directly
                        // with no message box because the stop was requested by the user.
                        this._userAbort = false;
                        this.MainWindowEventCallback.Invoke(WizardStepPage.Verify, MainWindow.UIcallbackOptions.TestReset);
                    }

                    DisableCheckBox(true);
                    _testName = null; 
                    break;

                case (TestReturnState.Error):
                    // DisplayError shows msg and performs the reset once the user dismisses the
                    // box.
                    _testName = null; 
                    DisplayError(msg);
                    DisableCheckBox(true);

                    break;
            }
        }

        /// <summary>
        /// Queues a modal MsgBox on the UI thread and returns at once. Only after the user closes
        /// it are the bar reset to 0 and TestReset sent, so the page keeps its failed state while
        /// the box is open.
        /// </summary>
        public void DisplayError(string msg)
        {
            // We have to return to the MainWindow thread for error messaging - BeginInvoke async
            Action<string> CallMsg = new Action<string>((str) =>
            {
                MsgBox msgForm = new MsgBox(null, 1, msg, Properties.Resources.OK, null);
                
                msgForm.ShowDialog();

                this.UpdateProgress(0);
                this.MainWindowEventCallback.Invoke(WizardStepPage.Verify, MainWindow.UIcallbackOptions.TestReset);
               
                return;
            });
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, CallMsg, "invoking delegate");
        }

        // This callback function is used to disable the skip test checkbox on the UI.  
        // It is called from a different thread (pvt test thread) so we must call it in the
        // the main UI thread
        public void DisableCheckBox(bool state)
        {
            // return to the MainWindow thread to update checkbox
            Action<string> CallMsg = new Action<string>((str) =>
            {
                // state goes straight to IsEnabled: callers pass false to lock the box while tests
                // run and true to free it.
                this.skipTestCheckbox.IsEnabled = state;

                return;
            });
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, CallMsg, "invoking delegate");
        }

        // this callback function is used to update the progress bar and text on the UI
        // It is run on the TestRun thread so we must update the UI properly by calling
        // Dispatcher.BeginInvoke to process on the UI thread.
        public void UpdateProgress(double step)
        {

            // run the delegate that will update the UI on the UI thread
            Action<string> UpdateProgress = new Action<string>((str) =>
            {
                // Doubles are compared within 0.01. A step near -1 means a user abort: only the
                // text changes and the bar stays where it was.
                double epsilon = 0.01;
                // if at -1 then we are in a user aborted state
                if (Math.Abs(step - (-1.0)) < epsilon)
                {
                    this.progressText.Text = "Aborting! One moment please...";
                    return;
                }

                // setup the progress indicators to the proper location w/ current percent and stage title
                this.progressBar.Value = step;
                // A step of 5 with no name yet gives "Initializing..."; a step of 40 with name
                // "Memory" gives "Testing: Memory".
                this.progressText.Text = String.IsNullOrEmpty(this._testName) ? "Initializing..." :
                    "Testing: " + this._testName;
                // A step near 0 replaces any test text with the Start prompt, which is what Abort
                // and DisplayError use to reset the page.
                this.progressText.Text = Math.Abs(step) < epsilon ? "Click 'Start' to begin verifying your system." : this.progressText.Text;

                return;
            });

            // Calls queued at the same Normal priority run in the order they were queued, so
            // progress from the test thread appears in sequence.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, UpdateProgress, "invoking delegate");
        }

        #endregion helper functions

        // To show the skip list, open it in the browser
        private void ViewSkipList_Click(object sender, RoutedEventArgs e)
        {
            // The path is built by plain concatenation with no separator added between
            // App.FullResourcePath and the platform's SkipTestList.
            string skipURL = App.FullResourcePath + BrandsDataMgr.SelectedPlatform(UBVTTestInfoMgr._tl.EL).SkipTestList;

            // FileExits shows its own error box when the file is missing, so nothing more is done
            // here.
            if (FileExits(skipURL))
            {
                Cursor = Cursors.Wait;

                try
                {
                    // Any exception from starting iexplore.exe is shown as the browser-not-found
                    // message; the catch swallows it, so the cursor is restored either way.
                    Process.Start("iexplore.exe", "\"" + skipURL + "\"");
                    e.Handled = true;
                }
                catch
                {
                    MsgBox browserNotFoundForm = new MsgBox(Window.GetWindow(this), 1, Properties.Resources.ErrorIExplorerNotFound, Properties.Resources.OK, null);
                    browserNotFoundForm.ShowDialog();
                }
                Cursor = Cursors.Arrow;
            }
        }
        
        /// <summary>
        /// Returns true when the file exists. Otherwise it shows a modal box with the path appended
        /// to the ErrorFileOpen text and returns false, so it is called from the UI thread.
        /// </summary>
        public bool FileExits(string filename)
        {
            // Test for existance of file before using it
            FileInfo fileinfo = new FileInfo(filename);

            if (fileinfo.Exists)
                return true;
            else
            {
                MsgBox missingFileForm = new MsgBox(System.Windows.Window.GetWindow(this), 1, Properties.Resources.ErrorFileOpen + filename, Properties.Resources.OK, null);
                missingFileForm.ShowDialog();
                return false;
            }
        }

        /// <summary>
        /// Pairs with VerifyPage_Loaded, which makes the verify info visible.
        /// </summary>
        private void VerifyPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // reset info panel when we are done viewing page
            this._infoPanelControl.VerifyInfo.Visibility = Visibility.Hidden;
        }

        public ImageBrush[] progressStep = new ImageBrush[7];
    }
}
