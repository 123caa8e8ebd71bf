/*
 * Shows a borderless modal message dialog whose button texts, caption and icon are set by one of
 * three constructors, then reports which button was pressed. Each constructor fills the controls
 * declared in the XAML, starts the answer at No and hides buttons it does not need. The click
 * handlers record the choice in a private field and close the window. Callers build the box, call
 * ShowMsgBox, and can read UserSelection afterwards.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using Intel.PVT.Conformance;

namespace Intel.ConformanceApps.PVT
{
    public partial class MsgBox : Window
    {
        
        /// <summary>
        /// Holds the answer that ShowMsgBox and UserSelection report; every constructor starts it
        /// at No, so only a button click changes it.
        /// </summary>
        private MsgBoxResult _userSelection;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="parentWindow">parent of message box</param>
        /// <param name="icon">icon to display in mesage</param>
        /// <param name="message">message text</param>
        /// <param name="OKtext">text for the OK button</param>
        /// <param name="cancelText">text for Cancel button</param>
        public MsgBox(Window parentWindow, int icon, string message, string OKtext, string cancelText)
        {
            InitializeComponent();

            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            _userSelection = MsgBoxResult.No;

            buttonYes.Focus();

            // A null text collapses the button through VanishButton instead of showing it with
            // empty content.
            if (cancelText == null)
            {
               VanishButton(buttonNo);
            }
            else
            {
                buttonNo.Content = cancelText;
            }
            if (OKtext == null)
            {
                VanishButton(buttonYes);
            }
            else
            {
                buttonYes.Content = OKtext;
            }

            // Replaces the two-character sequence backslash-n with a real line break, so a message
            // stored as the text "Line one\nLine two" shows on two lines.
            messageBlock.Text = message.Replace("\\n", Environment.NewLine);

            // Icon codes map as 1 warning, 2 question, 3 info and 4 check mark; any other number
            // leaves the icon image empty. FindResource throws if the resource key cannot be
            // found.
            if (icon == 1)
            {
                msgBoxIcon.Source = ((System.Windows.Media.ImageSource)FindResource("WarningIcon"));
            }
            else if (icon == 4) 
            {
                msgBoxIcon.Source = ((System.Windows.Media.ImageSource)FindResource("CheckMarkIcon"));
            }
            else if (icon == 2)
            {
                msgBoxIcon.Source = ((System.Windows.Media.ImageSource)FindResource("QuestionIcon"));
            }
            else if (icon == 3)
            {
                msgBoxIcon.Source = ((System.Windows.Media.ImageSource)FindResource("InfoIcon"));
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="parentWindow">parent of message box</param>
        /// <param name="icon">icon to display in mesage</param>
        /// <param name="message">message text</param>
        /// <param name="OKtext">text for the OK button</param>
        /// <param name="cancelText">text for Cancel button</param>
        /// <param name="thirdOptionButtonText">text for the third option button</param>
        public MsgBox(Window parentWindow, int icon, string message, string OKtext, string cancelText, string thirdOptionButtonText)
            :this(parentWindow, icon, message, OKtext, cancelText)
        {
            // The third button starts Collapsed in the XAML, so it only appears when this overload
            // receives a non-null text; the five-argument constructor never shows it.
            if (thirdOptionButtonText == null)
            {
                VanishButton(buttonThirdOption);
            }
            else
            {
                buttonThirdOption.Visibility = System.Windows.Visibility.Visible;
                buttonThirdOption.Content = thirdOptionButtonText;
            }
        }

        /// <summary>
        /// constructor for a box with the OK button only
        /// </summary>
        /// <param name="parentWindow">parent of message box</param>
        /// <param name="icon">icon to display in mesage</param>
        /// <param name="message">message text</param>
        /// <param name="OKtext">text for the OK button</param>
        public MsgBox(Window parentWindow, int icon, string message, string OKtext)
            : this(parentWindow, icon, message, OKtext, null)
        {
        }

        /// <summary>
        /// constructor for user selection boxes with blue text of normal weight; by default an OK
        /// box with a warning icon and no caption
        /// </summary>
        /// <param name="parentWindow">parent of message box</param>
        /// <param name="message">message text</param>
        /// <param name="caption">caption text</param>
        /// <param name="buttonOptions">buttons to show</param>
        /// <param name="icon">icon to display in message</param>
        public MsgBox(Window parentWindow, string message, string caption = "", UserAlertOptions buttonOptions = UserAlertOptions.OK, Icons icon = Icons.warning)
            : this(parentWindow, message, caption, buttonOptions, icon, FontColor.Blue, FontWght.Normal)
        {
        }

        /// <summary>
        /// constructor for user selection boxes
        /// </summary>
        /// <param name="parentWindow">parent of message box</param>
        /// <param name="message">message text</param>
        /// <param name="caption">caption text</param>
        /// <param name="buttonOptions">buttons to show</param>
        /// <param name="icon">icon to display in message</param>
        /// <param name="color">font color of the message</param>
        /// <param name="FontW">font weight of the message</param>
        public MsgBox(Window parentWindow, string message, string caption, UserAlertOptions buttonOptions, Icons icon, FontColor color, FontWght FontW)
        {
            InitializeComponent();

            // Yes and No are made visible explicitly because here the button layout comes from
            // buttonOptions, not from null texts.
            buttonNo.Visibility = System.Windows.Visibility.Visible;
            buttonYes.Visibility = System.Windows.Visibility.Visible;

            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            _userSelection = MsgBoxResult.No;

            buttonYes.Focus();

            // Yes is always the affirmative button and No the negative one; for Ok only Yes
            // remains, labelled OK. Any other option value leaves both buttons visible with no
            // text set here.
            switch (buttonOptions)
            {
                case UserAlertOptions.OkCancel:
                        buttonNo.Content = "Cancel";
                        buttonYes.Content = "OK";

                        break;
                case UserAlertOptions.Ok:
                        buttonNo.Visibility = System.Windows.Visibility.Collapsed;
                        buttonYes.Content = "OK";
                        break;
                case UserAlertOptions.RetryCancel:
                        buttonNo.Content = "Cancel";
                        buttonYes.Content = "Retry";
                        break;
                case UserAlertOptions.YesNo:
                        buttonNo.Content = "No";
                        buttonYes.Content = "Yes";
                        break;
                default:
                        break;
            }
            
            // Resetting to Normal first means only FontWght.Bold gives bold text; every other
            // value stays Normal.
            messageBlock.FontWeight = System.Windows.FontWeights.Normal;
               
             
            if (FontW == FontWght.Bold)
            {
                messageBlock.FontWeight = System.Windows.FontWeights.Bold;
            }
            messageBlock.Text = message.Replace("\\n", Environment.NewLine);

            // Only this constructor fills the caption; boxes built with the other constructors
            // show an empty caption.
            captionBlock.Text = caption;

            if (icon == Icons.warning)
            {
                msgBoxIcon.Source = ((System.Windows.Media.ImageSource)FindResource("WarningIcon"));
            }
            else if (icon == Icons.question)
            {
                msgBoxIcon.Source = ((System.Windows.Media.ImageSource)FindResource("QuestionIcon"));
            }
            else if (icon == Icons.checkmark)
            {
                msgBoxIcon.Source = ((System.Windows.Media.ImageSource)FindResource("CheckMarkIcon"));
            }
            else if (icon == Icons.info )
            {
                msgBoxIcon.Source = ((System.Windows.Media.ImageSource)FindResource("InfoIcon"));
            }
        }

        /// <summary>
        /// call this from calling form to get the outcome of the messgae box
        /// </summary>
        /// <returns>result of message box.</returns>
        public MsgBoxResult ShowMsgBox()
        {
            // Blocks until the window closes. If ShowDialog yields a value, the choice recorded by
            // the click handlers is returned, including ThirdOption, whose handler closes without
            // setting DialogResult; a null result gives MsgBoxResult.Null.
            Nullable<bool> result = ShowDialog();

            if(result.HasValue)
            {
                return _userSelection;
            }

            return MsgBoxResult.Null;
        }

        /// <summary>
        /// return which user selection they made
        /// </summary>
        public MsgBoxResult UserSelection
        {
            get { return _userSelection; }
        }

        /// <summary>
        /// this function will make the button vanish from the form.
        /// </summary>
        /// <param name="b">button to vanish</param>
        private void VanishButton(System.Windows.Controls.Button b)
        {
            // Zero size keeps the button hidden even if its Visibility is later set back to
            // Visible.
            b.Visibility = System.Windows.Visibility.Collapsed;
            b.Height = 0; b.Width = 0;
        }

        /// <summary>
        /// allow user to move the message box aroud the screen.
        /// </summary>
        private void MsgBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The window has no title bar (WindowStyle None), so a left press anywhere on it
            // starts DragMove and lets the user move the box.
            this.DragMove();
        }

        private void buttonYes_Click(object sender, RoutedEventArgs e)
        {
            // WPF only allows DialogResult on a window opened with ShowDialog, so the box must be
            // shown through ShowMsgBox or ShowDialog; setting it also ends the dialog.
            DialogResult = true;
            _userSelection = MsgBoxResult.Yes;
            Close();
        }

        private void buttonNo_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            _userSelection = MsgBoxResult.No;
            Close();
        }

        private void buttonThirdOption_Click(object sender, RoutedEventArgs e)
        {
            _userSelection = MsgBoxResult.ThirdOption;
            Close();
        }
    }
}
