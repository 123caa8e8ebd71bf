/*
 * Backs the welcome step of the wizard and routes the page's two hyperlinks. The web link first
 * asks for confirmation in a modal MsgBox and then opens the address in iexplore.exe, while the
 * Start Guide link is handed to the shared InfoPanel to show as a PDF. The InfoPanel passed to the
 * constructor is the only shared state, and Loaded and Unloaded toggle its WelcomeGrid so it shows
 * only while this page does.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using Intel.ConformanceApps.PVT.Properties;
using System.Windows.Navigation;

namespace Intel.ConformanceApps.PVT
{
    /// <summary>
    /// Interaction logic for WelcomePage.xaml
    /// </summary>
    public partial class WelcomePage : UserControl
    {
        public ImageBrush bkgnd;

        private readonly InfoPanel m_infoPanelControl;
        private const string THIS_MODULE = "Welcomepage.xaml.cs";

        public WelcomePage(InfoPanel infoPanelControl)
        {
            InitializeComponent();

            this.bkgnd = (ImageBrush)this.FindResource("welcomeBkgnd");
            this.m_infoPanelControl = infoPanelControl;
        }

       // this callback is used to invoke a web page window with the desired page
        private void ShowWebPage(object sender, RequestNavigateEventArgs e)
        {
            // Nothing opens unless the user picks OK. Cancel, or closing the box, leaves the link
            // unhandled.
            if (ConfirmExternalBrowsing())
            {
                Cursor = Cursors.Wait;

                try
                {
                    Process.Start("iexplore.exe", e.Uri.ToString());
                    e.Handled = true;
                }
                catch
                {
                    MsgBox browserNotFoundForm = new MsgBox(System.Windows.Window.GetWindow(this), 1, Properties.Resources.ErrorIExplorerNotFound, Properties.Resources.OK, null);
                    browserNotFoundForm.ShowDialog();
                }
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Returns the Start Guide hyperlink's NavigateUri as a string.
        /// </summary>
        public string StartGuide
        {
            get { return StartGuideLink.NavigateUri.ToString(); }
        }

        private void ShowPDFDoc(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            //Open PDF doc in InfoPanel
            this.m_infoPanelControl.ShowPDFDoc(e.Uri.ToString());
            // Marking the event handled keeps it from going further up the element tree.
            e.Handled = true;
        }

        /// <summary>
        /// Returns true when the file exists; otherwise it shows a modal box with the path appended
        /// to the ErrorFileOpen text and returns false.
        /// </summary>
        public bool FileExists(string filename)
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

        public bool ConfirmExternalBrowsing()
        {
            string question = Properties.Resources.HTMLRedirection;
            MsgBox confirmationForm = new MsgBox(System.Windows.Window.GetWindow(this), 1, question, Properties.Resources.OK, Properties.Resources.Cancel);
            bool? dialogResult = confirmationForm.ShowDialog();

            // A null dialog result, as when the box closes without a choice, counts as a refusal.
            return (dialogResult.HasValue && dialogResult.Value);
        }

        /// <summary>
        /// Pairs with WelcomePage_Unloaded, which hides the grid again.
        /// </summary>
        private void WelcomePage_Loaded(object sender, RoutedEventArgs e)
        {
            // show the welcome info in the info panel while this page is visible
            this.m_infoPanelControl.WelcomeGrid.Visibility = Visibility.Visible;
        }

        private void WelcomePage_Unloaded(object sender, RoutedEventArgs e)
        {
            this.m_infoPanelControl.WelcomeGrid.Visibility = Visibility.Hidden;
            
        }
    }
}
