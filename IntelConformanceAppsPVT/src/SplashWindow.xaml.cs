/*
 * Shows the splash screen while the application's AppInitialize delegate runs on a thread-pool
 * thread, then closes itself. On Loaded it publishes the title text and starts AppInitialize
 * asynchronously with the splash as argument. The completion callback ends the call and sends
 * Close back to the UI thread.
 */
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;
using System.Windows;
using System.Windows.Threading;


namespace Intel.ConformanceApps.PVT
{
    /// <summary>
    /// Splash screen with messages displayed in a sequence as program is initialized
    /// </summary>
    public partial class SplashWindow : Window
    {
        private const string THIS_MODULE = "SplashWindow.xaml.cs";


        public SplashWindow()
        {
            Logger.Write("Initializing splash screen", THIS_MODULE, 3);
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(Splash_Loaded);
            this.progVersion.Text = App.Current.VersionInfo();
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

        }

        private void Splash_Loaded(object sender, RoutedEventArgs e)
        {

            Logger.Write("Splash screen loaded", THIS_MODULE, 3);

            Action<string> CloseDelegate = delegate(string s)
            {
                Close();
            };

            AsyncCallback callback = delegate(IAsyncResult asyncResult)
            {
                // Runs on the pool thread. EndInvoke rethrows any exception from initialization,
                // and the close is then never queued. Close goes through the Dispatcher because
                // the window belongs to the UI thread.
                App.Current.AppInitialize.EndInvoke(asyncResult);
                   //close splash window
                   this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, CloseDelegate, "calling delegate");
                   Logger.Write("Splash screen closed", THIS_MODULE, 3);
               };

            Logger.Write("Initialization process of UVT application started", THIS_MODULE, 3);

            // Set before BeginInvoke so the value is in place for the whole initialization run.
            App.Current.WindowTitle = this.AppTitle.Text;

            App.Current.AppInitialize.BeginInvoke(this, callback, null);
        }
    }
}
