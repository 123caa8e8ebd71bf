/*
 * Shows the licence agreement step of the wizard and tells the main window, through its callback,
 * whether the wizard may go on. Checking the accept box sends Enable and clearing it sends
 * Disable. On each load the page resends the current checkbox state, loads the agreement HTML into
 * the frame and shows the info panel's EULA grid. The grid is hidden at construction and again on
 * unload. If the agreement file is missing, the page shows a message and sends Abort for this
 * step.
 */
using System;
using System.Windows;
using Intel.PVT.UI.Forms;
using System.Windows.Media;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.ConformanceApps.PVT
{
    /// <summary>
    ///     Interaction logic for EULAPage.xaml
    /// </summary>
    public partial class EulaPage
    {
        public ImageBrush bkgnd;

        private const string THIS_MODULE = "EulaPage.xaml.cs";
        /// <summary>
        /// This page uses this callback, with its own step and an option, to enable, disable or
        /// abort the wizard.
        /// </summary>
        private readonly MainWindow.MainWindowCallback m_mainCallback;
        private readonly InfoPanel m_infoPanelControl;


        public EulaPage(MainWindow.MainWindowCallback CallbackFunc, InfoPanel infoPanelControl)
        {
            InitializeComponent();
            bkgnd = (ImageBrush) FindResource("EULABkgnd");
            m_mainCallback = CallbackFunc;
            m_infoPanelControl = infoPanelControl;
            // The grid starts hidden so that it is visible only while this page is loaded.
            m_infoPanelControl.EULAGrid.Visibility = System.Windows.Visibility.Hidden;
        }

        private void DisplayEula()
        {
            try
            {
                string pathToEulaFile;
                // The path is built by plain concatenation, so FullResourcePath must already end
                // with a separator.
                pathToEulaFile = App.FullResourcePath + "eula.html";
                if (System.IO.File.Exists(pathToEulaFile))
                    EULAFrame.Source = new Uri(pathToEulaFile);
                else
                {
                    string msg = Properties.Resources.ErrorEULA + " " + pathToEulaFile;
                    var msgDlg = new MsgBox(Window.GetWindow(this), MsgIcon.Exclamation,
                        msg, Properties.Resources.OK, null);
                    msgDlg.ShowDialog();
                    // ShowDialog blocks, so Abort is sent only after the user has dismissed the
                    // message.
                    m_mainCallback(WizardStepPage.EULA, MainWindow.UIcallbackOptions.Abort);
                }
            }
            catch (Exception ex)
            {
                // Errors from loading the frame are only logged, so the page stays up with an
                // empty frame and its accept state unchanged.
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("Exception occurred with reading EULA: " + ex,
                    "EulaPage", (int) Category.Exception);
            }
        }

        

        private void acceptEulaCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            m_mainCallback(WizardStepPage.EULA, MainWindow.UIcallbackOptions.Enable);
        }

        private void acceptEulaCheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            m_mainCallback(WizardStepPage.EULA, MainWindow.UIcallbackOptions.Disable);
        }


        private void EulaPage_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so a null state takes the Enable branch. Resending the
            // state on every load keeps the wizard's button in step when the user returns to this
            // page.
            if (acceptEulaCheckBox.IsChecked == false)
                m_mainCallback(WizardStepPage.EULA, MainWindow.UIcallbackOptions.Disable);
            else
                m_mainCallback(WizardStepPage.EULA, MainWindow.UIcallbackOptions.Enable);
            DisplayEula();
            m_infoPanelControl.EULAGrid.Visibility = System.Windows.Visibility.Visible;
            acceptEulaCheckBox.Focus();
        }

        private void EulaPage_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            m_infoPanelControl.EULAGrid.Visibility = System.Windows.Visibility.Hidden;
        }
    }
}
