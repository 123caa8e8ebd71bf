/*
 * Shows test results in a frame inside a window sized for the display's scale factor, which is
 * known only after the window loads. Window_Loaded reads the device transform into _matrix. Three
 * size properties then map its horizontal scale to one of three fixed sets of window width, window
 * height and frame height. The Close button shuts the window, and Save hands the work to the
 * shared Utility routine.
 */
using Intel.ConformanceApps.PVT.Windows;
using Intel.PVT.Conformance;
using System.Windows;
using System.Windows.Controls;


namespace Intel.ConformanceApps.PVT
{
    /// <summary>
    /// The Test results window.  Shows the test results.
    /// </summary>
    public partial class ResultsWindow : Window
    {
        /// <summary>
        /// Transform from device-independent units to device pixels. It stays the default identity
        /// matrix until Window_Loaded sets it, so any size read earlier resolves to the 100% set.
        /// </summary>
        private System.Windows.Media.Matrix _matrix;
        private const double RESULT_WINDOW_HEIGHT_100 = 695;
        private const double RESULT_WINDOW_WIDTH_100 = 805;
        private const double RESULT_FRAME_HEIGHT_100 = 605;
        private const double RESULT_WINDOW_HEIGHT_125 = 566;
        private const double RESULT_WINDOW_WIDTH_125 = 644;
        private const double RESULT_FRAME_HEIGHT_125 = 485;
        private const double RESULT_WINDOW_HEIGHT_150 = 490;
        private const double RESULT_WINDOW_WIDTH_150 = 536;
        private const double RESULT_FRAME_HEIGHT_150 = 412;

        public ResultsWindow(Window parent)
        {
            InitializeComponent();
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            // The parent is used only for its title, so "X" becomes "X - Test Results"; a null
            // parent throws.
            this.Title = parent.Title + " - Test Results";
            
        }

        private double DpiX
        {
            get { return _matrix.M11; }
        }

        private double DpiY
        {
            get { return _matrix.M22; }
        }

        private double ResultWinHeight
        {
            get
            {
                // Picks the set at or below the scale. M11 of 1.0 (96 DPI) gives 695, 1.25 (120
                // DPI) gives 566, and 1.5 (144 DPI) or more gives 490. A value such as 1.4 falls
                // to the 1.25 set.
                if (DpiX >= 1.50)
                    return RESULT_WINDOW_HEIGHT_150;
                else if (DpiX >= 1.25)
                    return RESULT_WINDOW_HEIGHT_125;
                else
                    return RESULT_WINDOW_HEIGHT_100;
            }
        }

        private double ResultWinWidth
        {
            get
            {
                // The widths keep the window about the same in device pixels: 805 × 1.0 = 805, 644
                // × 1.25 = 805, 536 × 1.5 = 804.
                if (DpiX >= 1.50)
                    return RESULT_WINDOW_WIDTH_150;
                else if (DpiX >= 1.25)
                    return RESULT_WINDOW_WIDTH_125;
                else
                    return RESULT_WINDOW_WIDTH_100;
            }
        }

        private double ResultFrameHeight
        {
            get
            {
                if (DpiX >= 1.50)
                    return RESULT_FRAME_HEIGHT_150;
                else if (DpiX >= 1.25)
                    return RESULT_FRAME_HEIGHT_125;
                else
                    return RESULT_FRAME_HEIGHT_100;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // PresentationSource exists only once the window is shown, which is why the scale is
            // read here rather than in the constructor. ResultWin is this window's own name, so
            // the next lines resize the window itself.
            _matrix = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
            this.ResultWin.Height = ResultWinHeight;
            this.ResultWin.Width = ResultWinWidth;
            this.ResultViewFrame.Height = ResultFrameHeight;
            this.closeButton.Focus();
        }
        

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            // close window.
            Close();
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            Utility.saveButton_Click(sender, e, false, "BVT");
        }

    }
}
