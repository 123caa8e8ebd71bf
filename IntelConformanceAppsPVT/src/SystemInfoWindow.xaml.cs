/*
 * Displays a report of the machine's system information. On load it fills the header with the
 * selected platform, app version and current date. A BackgroundWorker then captures system
 * information, turns it into HTML in a temp file through an XSLT, and points the frame at that
 * file. A busy wheel shows while the work runs and hides when it ends. A missing output file
 * brings up an error box instead. Every UI change from the worker is queued through the
 * Dispatcher.
 */
using Intel.PVT.Common;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;


namespace Intel.ConformanceApps.PVT
{
    /// <summary>
    /// The System Info Window.  Shows the System Info of the test machine.  
    /// The display will be shown using the HTML format.  
    /// </summary>
    public partial class SystemInfoWindow : Window
    {
        public static readonly string HtmlSystemInfoFilePath = Path.Combine(App.BasePath, SYSTEM_INFO_FILE_BASE_NAME + "." + DEFAULT_HTML_EXTENSION);
        public static readonly string XmlSystemInfoFilePath = Path.Combine(App.BasePath, SYSTEM_INFO_FILE_BASE_NAME + "." + DEFAULT_XML_EXTENSION);
        /// <summary>
        /// Stylesheet that turns the captured system information into the HTML shown in the frame.
        /// </summary>
        public static readonly string XsltFile = Path.Combine(App.FullResourcePath, "FingerprintTransformer.xslt");

        private const string SYSTEM_INFO_FILE_BASE_NAME = "SystemInfo";
        private const string DEFAULT_HTML_EXTENSION = "html";
        private const string DEFAULT_XML_EXTENSION = "xml";

        public SystemInfoWindow()
        {
            InitializeComponent();
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = "Intel® Brand Verification Tool - System Information Window";

            // Both header lines come from the platform selected for the current test list;
            // SelectedPlatform is called twice with the same argument.
            this.platformBlock.Text = BrandsDataMgr.SelectedPlatform(Intel.ConformanceApps.PVT.UBVTTestInfoMgr._tl.EL).Name;
            this.technologyBlock.Text = BrandsDataMgr.SelectedPlatform(Intel.ConformanceApps.PVT.UBVTTestInfoMgr._tl.EL).DisplayInfoText;
            this.versionBlock.Text = Intel.PVT.Common.UVTVersion.Make(Intel.ConformanceApps.PVT.UBVTTestInfoMgr.TestInfoListObject.AppVersion).VersionString;
            // Short date pattern of the current culture.
            this.dateBlock.Text = DateTime.Now.ToString("d");
            using (var bw = new BackgroundWorker())
            {
                bw.DoWork += delegate(object o, DoWorkEventArgs args)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        pictureBoxLoading.Image = System.Drawing.Image.FromFile(App.BasePath + App.ImagePath + "wheel.gif");
                        this.WheelAnimation.Visibility = Visibility.Visible;
                    }));

                    //one time system info capture
                    var fingerPrint = SystemInfo.SysInfo;
                    // GetTempFileName creates an empty, uniquely named .tmp file, which is renamed
                    // to .html so the frame renders the output as HTML. File.Move throws if a file
                    // with the new name already exists. Each load leaves a new file in the temp
                    // folder.
                    string tempFileName = Path.GetTempFileName();
                    string newFileName = Path.ChangeExtension(tempFileName, DEFAULT_HTML_EXTENSION);
                    File.Move(tempFileName, newFileName);
                    var htmlFile = XslUtils.ApplyXslTransform(fingerPrint, newFileName, XsltFile, null);

                    // A missing output file is the only failure checked here. Returning after
                    // queuing the error box leaves the frame without a source.
                    if (!htmlFile.Exists)
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.WheelAnimation.Visibility = Visibility.Hidden;
                            MsgBox acMsgBox = new MsgBox(null, "\nUnable to get system information.", "Error:", Intel.PVT.Conformance.UserAlertOptions.OK, Icons.warning, FontColor.Blue, FontWght.Normal);
                            acMsgBox.ShowDialog();
                        }));
                        return;
                    }

                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.WheelAnimation.Visibility = Visibility.Hidden;
                        // Navigating the frame to the file's full local path displays the rendered
                        // report.
                        systemInformationFrame.Source = new Uri(htmlFile.FullName);
                    }));
                };
                bw.RunWorkerCompleted += delegate(object o, RunWorkerCompletedEventArgs args)
                {
                    if (args.Error != null)
                    {
                        this.WheelAnimation.Visibility = Visibility.Hidden;
                        MsgBox acMsgBox = new MsgBox(null, "\nUnable to get system information.", "Error:", Intel.PVT.Conformance.UserAlertOptions.OK, Icons.warning, FontColor.Blue, FontWght.Normal);
                        acMsgBox.ShowDialog();
                    }
                };
                bw.RunWorkerAsync();
            }
        }
    }
}
