/*
 * Runs the system preparation test and shows its results as HTML, with a button that switches
 * between a results table and a full report. When runReport is set, Window_Loaded starts a worker
 * that runs the test through TestWorker. Back on the UI thread, it transforms the timestamped XML
 * result, copies the outputs to fixed names under App.ProgramDataPath, and enables Full Report if
 * the report exists. SetupResultFile instead shows the fixed-name table from an earlier run. Test
 * messages raise a box and set the flag that Close returns.
 */
using Intel.ConformanceApps.PVT.Windows;
using Intel.PVT.Conformance;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Threading;


namespace Intel.ConformanceApps.PVT
{
    /// <summary>
    /// The System Preparation Test Results Window.  Shows the System Preparation Test results.
    /// </summary>
    public partial class SystemPrepResultWindow : Window
    {
        private readonly ConformanceEngine _engine;
        private string _configFile;
        private TestWorker _testUtil;
        /// <summary>
        /// Returned as DialogResult on close; set from RunSystemPrepTest's return value and set to
        /// true by DisplayMessage.
        /// </summary>
        private bool _testResult;
        /// <summary>
        /// Reset to false before each run and checked before the results are transformed.
        /// </summary>
        private bool _testError;
        /// <summary>
        /// When false, Window_Loaded fills only the header and runs no test.
        /// </summary>
        private bool _runReport;
        /// <summary>
        /// _htmlFile is the table view and _htmlFullReportFile the full report;
        /// FullReportButton_OnClick switches the frame between them.
        /// </summary>
        private string _htmlFile;
        private string _htmlFullReportFile;


        public SystemPrepResultWindow(ConformanceEngine engine, bool runReport)
        {
            InitializeComponent();
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            _engine = engine;
            _runReport = runReport;
        }

        /// <summary>
        /// Called by TestWorker during the run with a message to show; only msg is passed on to
        /// DisplayMessage.
        /// </summary>
        public void TestErrorCallback(TestReturnState returnState, double step, bool testPass, string msg)
        {
            DisplayMessage(msg);
        }

        /// <summary>
        /// Points at the fixed-name copies that an earlier run left in App.ProgramDataPath, without
        /// running the test. It needs the frame built by InitializeComponent.
        /// </summary>
        public void SetupResultFile()
        {
            _htmlFullReportFile = Path.Combine(App.ProgramDataPath, "SystemPrepTestResults.html");
            _htmlFile = Path.Combine(App.ProgramDataPath, "SystemPrepTestResultsTable.html");
            systemPrepFrame.Source = new Uri(_htmlFile);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult throws InvalidOperationException unless the window was opened
            // with ShowDialog.
            this.DialogResult = _testResult;
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = "Intel® Brand Verification Tool - System Preparation Test Results Window";

            this.technologyBlock.Text = BrandsDataMgr.SelectedBrand(Intel.ConformanceApps.PVT.UBVTTestInfoMgr._tl.EL).Technology;
            // Substring(8) drops the first eight characters of the display text and throws if the
            // text is shorter than eight.
            this.platformBlock.Text = BrandsDataMgr.SelectedPlatform(Intel.ConformanceApps.PVT.UBVTTestInfoMgr._tl.EL).DisplayInfoText.Substring(8);
            this.versionBlock.Text = Intel.PVT.Common.UVTVersion.Make(Intel.ConformanceApps.PVT.UBVTTestInfoMgr.TestInfoListObject.AppVersion).VersionString;
            this.dateBlock.Text = DateTime.Now.ToString("d");

            if (!_runReport)
                return;

            using (var bw = new BackgroundWorker())
            {
                bw.DoWork += delegate(object o, DoWorkEventArgs args)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        pictureBoxLoading.Image = System.Drawing.Image.FromFile(App.BasePath + App.ImagePath + "wheel.gif");
                        this.fullReportButton.IsEnabled = false;
                        this.ShowTableHeaders(false);
                        this.WheelAnimation.Visibility = Visibility.Visible;
                    }));
                    // The same stamp goes to the test and is rebuilt into the result file names
                    // below, so both must use this format; HH is a 24-hour clock.
                    var timeStamp = Utility.GenerateTimeStampForFilename();

                    _configFile = Path.Combine(App.BasePath + App.ConfigPath, BrandsDataMgr.SelectedPlatform(Intel.ConformanceApps.PVT.UBVTTestInfoMgr._tl.EL).ConfigFile);
                    var testWorker = new TestCallback(TestErrorCallback);
                    _testUtil = new TestWorker(_engine, testWorker, _configFile);
                    _testError = false;
                    // Blocks the worker thread until the test ends; TestErrorCallback may run
                    // during this call.
                    _testResult = _testUtil.RunSystemPrepTest(timeStamp);


                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.WheelAnimation.Visibility = Visibility.Hidden;
                        // Looks for the XML the run left in App.BasePath under the same stamp. The
                        // File.Exists check after the transform is the only sign that it produced
                        // _htmlFile.
                        var resultFile = Path.Combine(App.BasePath, "SystemPrepTestResults" + timeStamp + ".xml");
                        _htmlFile = Path.Combine(App.BasePath, "SystemPrepTestResults" + timeStamp + ".html");
                        _htmlFullReportFile = Path.Combine(App.ProgramDataPath, "SystemPrepTestResults.html");

                        if (!_testError && File.Exists(resultFile))
                        {
                            var xslFile = Path.Combine(App.FullResourcePath, "SystemPrepTestResultsFormatter.xslt");
                            Utility.TransformXmlFile(resultFile, xslFile);
                            if (File.Exists(_htmlFile))
                            {
                                systemPrepFrame.Source = new Uri(_htmlFile);
                                this.ShowTableHeaders(true);

                                // Fixed-name copies in App.ProgramDataPath are overwritten on
                                // every run and are what SetupResultFile later shows.
                                File.Copy(_htmlFile, Path.Combine(App.ProgramDataPath, "SystemPrepTestResultsTable.html"), true);
                            }
                            File.Copy(resultFile, Path.Combine(App.ProgramDataPath, "SystemPrepTestResults.xml"), true);
                            var fileName = Path.Combine(App.ProgramDataPath, "SystemPrepTestResults.xml");
                            var transformFileName = Path.Combine(App.FullResourcePath, "PrintTestResult2.xslt");
                            // A second stylesheet applied to the ProgramDataPath copy produces the
                            // full report; Full Report is enabled only if _htmlFullReportFile then
                            // exists.
                            Utility.TransformXmlFile(fileName, transformFileName);

                            if (File.Exists(_htmlFullReportFile))
                            {
                                fullReportButton.IsEnabled = true;
                            }
                        }
                    }));
                };
                bw.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Column headers label20 to label23 belong to the table view only. They stay hidden while
        /// loading and while the full report is shown.
        /// </summary>
        private void ShowTableHeaders(bool show)
        {
            if (show)
            {
                label20.Visibility = Visibility.Visible;
                label21.Visibility = Visibility.Visible;
                label22.Visibility = Visibility.Visible;
                label23.Visibility = Visibility.Visible;
            }
            else
            {
                label20.Visibility = Visibility.Hidden;
                label21.Visibility = Visibility.Hidden;
                label22.Visibility = Visibility.Hidden;
                label23.Visibility = Visibility.Hidden;
            }
        }

        private void DisplayMessage(string msg)
        {
            // Any message from the test makes Close return DialogResult true.
            _testResult = true;
            Action<string> inUIThreadDelegate = delegate(string s)
            {
                MsgBox acMsgBox = new MsgBox(null, 1, msg, Intel.ConformanceApps.PVT.Properties.Resources.OK, null);
                acMsgBox.ShowDialog();
            };

            //display alert
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, inUIThreadDelegate, "invoking delegate");
        }

        private void FullReportButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The button's caption holds the view state: "Full Report" means the table is showing,
            // so a click switches to the full report and relabels the button "Back".
            if (fullReportButton.Content.Equals("Full Report"))
            {
                systemPrepFrame.Source = new Uri(_htmlFullReportFile);
                fullReportButton.Content = "Back";
                ShowTableHeaders(false);
            }
            else
            {
                systemPrepFrame.Source = new Uri(_htmlFile);
                fullReportButton.Content = "Full Report";
                ShowTableHeaders(true);
            }
        }
    }
}
