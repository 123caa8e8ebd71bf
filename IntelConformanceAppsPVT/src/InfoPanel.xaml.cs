/*
 * Handles the information panel's hyperlinks, which open web pages, local HTML and PDF guides, and
 * folders, and save a checklist. Each RequestNavigate handler reads the link's NavigateUri as a
 * keyword, such as "TestGuidePDF" or "ProgramDataDir", to choose which file or folder to use, and
 * then starts an external process. Document paths are built by putting App.FullResourcePath in
 * front of a name taken from the selected test or platform. Launches show a wait cursor while the
 * process starts and a message box if it cannot be started. ViewResults shows a result file either
 * in an external browser or in a modal window inside the application.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Navigation;
using Intel.PVT.Conformance;
using Intel.ConformanceApps.PVT.Properties;
using System.Diagnostics;
using System.Windows.Threading;
using Microsoft.Practices.EnterpriseLibrary.Logging;


namespace Intel.ConformanceApps.PVT
{
    /// <summary>
    /// Interaction logic for InfoPanel.xaml
    /// </summary>
    public partial class InfoPanel : UserControl
    {

        public System.Windows.Media.ImageBrush infoPanelBkgnd;

        public string docname = "something.something";
        public InfoPanel()
        {
            this.InitializeComponent();
            
            // FindResource throws if the "infoPanelBkgnd" key is not in the control's resources,
            // so construction depends on that resource.
            infoPanelBkgnd = (ImageBrush)this.FindResource("infoPanelBkgnd");
            
           
        }


        public void ShowWebPage(object sender, RequestNavigateEventArgs e)
        {
            // Nothing opens unless the user confirms; the link's URI is passed to the browser as a
            // plain string argument.
            if (ConfirmExternalBrowsing())
            {
                Cursor = Cursors.Wait;

                try
                {
                    Process.Start("iexplore.exe", e.Uri.ToString());
                    // Handled is set only when the browser actually starts.
                    e.Handled = true;
                }
                catch (Exception)
                {
                    MsgBox msg = new MsgBox(Window.GetWindow(this), 1,
                                            Properties.Resources.ErrorIExplorerNotFound, Properties.Resources.OK);
                    msg.ShowDialog();
                }

                // The catch does not rethrow, so the cursor goes back to the arrow after both
                // success and failure.
                Cursor = Cursors.Arrow;
            }
        }

        public void ShowHTMLPage(string fname)
        {
           
            // When the file is missing, nothing happens and no message is shown, unlike
            // ShowPDFDoc.
            if (File.Exists(fname))
            {
                Cursor = Cursors.Wait;

                try
                {
                    Process.Start("IExplore.exe", "\"" + fname + "\"");
                }
                catch (Exception)
                {
                    MsgBox msg = new MsgBox(Window.GetWindow(this), 1,
                                            Properties.Resources.ErrorIExplorerNotFound, Properties.Resources.OK);
                    msg.ShowDialog();
                }
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Opens the test guide or the platform document
        /// </summary>
        private void ShowDoc(object sender, RequestNavigateEventArgs e)
        {
          
            // The keyword "TestGuidePDF" selects the current test's guide; any other URI selects
            // the document of the platform at UBVTTestInfoMgr.TopSlideEL.
            string fname =(String.CompareOrdinal(e.Uri.ToString(), "TestGuidePDF") == 0)
                                ? UBVTTestInfoMgr.GetSelectedTestInfo().TestGuidePDF
                                : BrandsDataMgr.SelectedPlatform(UBVTTestInfoMgr.TopSlideEL).Doc;
            // A name containing ".pdf" anywhere, in any case, goes to ShowPDFDoc, which adds the
            // resource path itself; otherwise the path is added here. For example, "Guide.PDF"
            // goes to ShowPDFDoc.
            if (fname.ToLower().Contains(".pdf"))
            {
                ShowPDFDoc(fname);
            }
            else
            {
                ShowHTMLPage(App.FullResourcePath + fname);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Opens the test guide or the platform document as a PDF
        /// </summary>
        private void ShowPDFDoc(object sender, RequestNavigateEventArgs e)
        {
            // Uses the same selection as ShowDoc but always treats the result as a PDF; a name
            // without ".pdf" is rejected by FileExists with a message.
            string fname = (String.CompareOrdinal(e.Uri.ToString(), "TestGuidePDF") == 0)
                               ? UBVTTestInfoMgr.GetSelectedTestInfo().TestGuidePDF
                               : BrandsDataMgr.SelectedPlatform(UBVTTestInfoMgr.TopSlideEL).Doc;

          ShowPDFDoc(fname);
            e.Handled = true;
        }

        /// <summary>
        /// Displays a Adobe Reader if found on system
        /// and loads a PDF file
        /// </summary>
        public void ShowPDFDoc(string fname)
        {
            // FileExists shows its own message when it fails, so nothing more is done here.
            if (FileExists(App.FullResourcePath + fname))
            {
                Cursor = Cursors.Wait;

                try
                {
                    // The path is quoted so that spaces in the resource path reach the reader as a
                    // single argument.
                    Process.Start("AcroRD32.exe", "\"" + App.FullResourcePath + fname + "\"");
                }
                catch (Exception)
                {
                    try
                    {
                        // As a fallback, starting the file itself lets the shell open it with
                        // whatever program is registered for it.
                        Process.Start(App.FullResourcePath + fname);
                    }
                    catch (Exception)
                    {
                        // The message appears only when both launch attempts have failed.
                        MsgBox msg = new MsgBox(Window.GetWindow(this), 1,
                                                Properties.Resources.AdobeReaderNotFound, Properties.Resources.OK);
                        msg.ShowDialog();
                    }
                }
                Cursor = Cursors.Arrow;
            }
        }

                
        
        /// <summary>
        /// Display the program data directory or the Windows Temp directory
        /// </summary>
        /// <param name="sender">Link assigned to ShowLocalFolder</param>
        /// <param name="e">System.Windows.Navigation.RequestNavigateEventArgs</param>
        public void ShowLocalFolder(object sender, RequestNavigateEventArgs e)
        {
            string fname;

            //Open Data folder

            if (e.Uri.ToString().Equals("ProgramDataDir"))
            {
                // The "ProgramDataDir" keyword opens the application data folder; any other URI
                // opens a Temp folder under the Windows directory.
                fname = App.ProgramDataPath;
            }

            //Open Temp folder
            else
            {
                fname = Environment.GetEnvironmentVariable("windir");
                fname += "\\\\Temp";
            }

            // The folder is checked first, and a missing folder produces a message instead of
            // starting Explorer.
            if (Directory.Exists(fname))
            {
                Cursor = Cursors.Wait;
                Process.Start("Explorer.exe", fname);
                e.Handled = true;
                Cursor = Cursors.Arrow;
            }
            else
            {
                MsgBox msg = new MsgBox(Window.GetWindow(this), 1,
                                        Properties.Resources.FolderDoesNotExist, Properties.Resources.OK);
                msg.ShowDialog();
            }
        }




        /// <summary>
        /// This function allows the System checklist file to be saved to a user specified directory.
        /// </summary>
        /// <param name="sender">"System Checklist" row</param>
        /// <param name="e">RequestNavigateEventArgs</param>
        public void SaveChecklist(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // The current directory is saved because the save dialog may change it, and it is
                // restored after the dialog closes whatever the user chose.
                string defaultDirectory = Directory.GetCurrentDirectory();
                // The source is the selected platform's checklist file under the resource path,
                // and it is copied byte for byte.
                string htmlFilePath = App.FullResourcePath + BrandsDataMgr.SelectedPlatform(UBVTTestInfoMgr._tl.EL).CheckListFile;
                var sfd = new Microsoft.Win32.SaveFileDialog()
                {
                    AddExtension = true,
                    FileName = "System Preparation Requirements",
                    Filter = "HTML File|*.html",
                    DefaultExt = "html"
                };
                // ShowDialog returns a nullable bool; Cancel gives false, and a null would make
                // the cast throw into the catch below.
                bool result = (bool) sfd.ShowDialog();
                Directory.SetCurrentDirectory(defaultDirectory); //reset dir. Chrome has a tendancy not to save its dir.

                if (result)
                {

                   
                        // Overwrite is true, so an existing file at the chosen path is replaced;
                        // copy errors, such as a missing source, reach the catch and show the
                        // exception message.
                        File.Copy(htmlFilePath, sfd.FileName, true);
                    

                }
            }
            catch (Exception ex)
            {
                MsgBox msgBox = new MsgBox(Window.GetWindow(this), 1, ex.Message,
                                           Properties.Resources.OK);
                msgBox.ShowDialog();
            }
        }


        /// <summary>
        /// Asks the user whether to open the link in an external browser.
        /// </summary>
        /// <returns>true if the user agreed</returns>
        public bool ConfirmExternalBrowsing()
        {
            MsgBox redirectQuestion = new MsgBox(Window.GetWindow(this), 1,
                                                 Properties.Resources.HTMLRedirection, Properties.Resources.OK,
                                                 Properties.Resources.Cancel);

            var result = redirectQuestion.ShowDialog();
            // A dialog closed without a choice returns null, which is treated as a refusal.
            return result != null && (bool) result;
        }
        /// <summary>
        /// Procedure to check if file exist.  If the file name is not a .pdf or the file is missing
        /// a warning appears.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool FileExists(string filename)
        {

            // This check looks only at the name, after lower-casing it, so "Guide.PDF" passes; the
            // file system is not touched yet.
            if (!filename.ToLower().Contains(".pdf")) 
            {
                 MsgBox noFileToOpen = new MsgBox(Window.GetWindow(this), 1,
                                            "A PDF file has not been assigned to this icon.", Properties.Resources.OK);
                noFileToOpen.ShowDialog();
                return false;
            }
            // Existence is checked second, so a name without ".pdf" never reaches the file system,
            // and the missing path is shown in full.
            if (!new FileInfo(filename).Exists)
            {
                MsgBox fileDoesNotExist = new MsgBox(Window.GetWindow(this), 1,
                                        Properties.Resources.ErrorFileOpen + filename, Properties.Resources.OK);
                fileDoesNotExist.ShowDialog();
                return false;
            }
            return true;
        }

        /// <summary>
        /// In some instances, the result file must be rendered with IE to obtain certain results.
        /// For those instances, using Explorer to view the result will be more reliable.
        /// All other cases, the in-app viewer is more secure testing environment than IE.
        /// </summary>
        public void ViewResults(Window win, string fname, bool useIe)
        {
         
            // The tracer wraps the whole method, so entry and exit are traced even when an
            // exception is logged.
            using (new Tracer("ConsolePage"))
            {
                if (File.Exists(fname))
                {
                    try
                    {
                        if (useIe)
                        {
                            // Disposing the Process object right after Start releases its handle
                            // but leaves the browser running.
                            using (Process p = new Process())
                            {
                                
                                p.StartInfo.FileName = "IExplore.exe";
                                p.StartInfo.Arguments = "\"" + fname + "\"";
                                p.StartInfo.WindowStyle = ProcessWindowStyle.Maximized;
                                p.Start();
                            }
                        }
                        else
                        {
                            // The in-app route opens a modal window owned by win, loads the file
                            // into its frame, and blocks until that window is closed.
                            ResultsWindow resultsWindow = new ResultsWindow(win);
                            resultsWindow.ResultViewFrame.Source = new Uri(fname);
                            resultsWindow.ShowDialog();

                        }
                    }
                    catch (Exception e2)
                    {
                        // Display errors are only logged, at level 1, and are never shown to the
                        // user.
                        Logger.Write("Exception occurred with displaying test result: " + fname + e2.Message, "ExportPage", 1);
                    }
                }
                else
                {
                    // A missing result file produces a message only; nothing is logged in that
                    // case.
                    var msg = new MsgBox(Window.GetWindow(this), "\nThe result file does not exist.", "Error",
                                         UserAlertOptions.OkOnly, Icons.warning, FontColor.Blue, FontWght.Normal);
                    msg.ShowDialog();
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //code to add text with a hyperlink.
            var tb = new TextBlock();
          
            var tbr = new Run("Text preceeding the hyperlink.");
            var tbr2 = new Run("Text following the hyperlink.");
            var hl = new Hyperlink(new Run("Link Text."))
                         {
                             NavigateUri = new Uri("http://search.msn.com"),
                         };

            tb.Inlines.Add(tbr);
            tb.Inlines.Add(hl);
            tb.Inlines.Add(tbr2);
        }

    }

  
}
