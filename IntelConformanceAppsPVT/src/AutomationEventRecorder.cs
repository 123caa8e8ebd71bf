/*
 * Records clicks on buttons, check boxes, radio buttons, menu items, list box entries and carousel
 * controls as TestStep entries in one shared AutomationData, so they can be replayed later.
 * StartRecording fills the header data, registers class-level routed event handlers and sets
 * IsRecording; every handler returns at once while IsRecording is false. Each recorded event
 * stores the current wizard view or step and the seconds since the previous event, then resets
 * _startTime. Save then rewrites the full step list to two XML files. SetWindow must run before
 * StartRecording or StopRecording, because both of those set ParentWindow.Title.
 */
using System;
using System.Windows.Controls;
using System.IO;
using System.Windows.Markup;
using System.Windows;
using System.Reflection;
using PVTAutomationTool;
using System.Windows.Controls.Primitives;
using System.Text.RegularExpressions;
using System.Globalization;
namespace Intel.ConformanceApps.PVT
{
    public class AutomationEventRecorder
    {

        /// <summary>
        /// This single step list is shared by all handlers and lives for the whole process, so
        /// StopRecording clears its steps rather than replacing it.
        /// </summary>
        private static readonly AutomationData _automationData = new AutomationData();
        private static string Title { get; set; }
        public static bool IsRecording { get; set; }
        public static Window ParentWindow { get; set; }

        /// <summary>
        /// Time of the last recorded event; each handler subtracts it to get the delay and then
        /// sets it to now.
        /// </summary>
        private static DateTime _startTime = DateTime.Now;
        /// <summary>
        /// The name is fixed once at type initialization, so every recording in the process uses
        /// the same name; the hour uses the 24-hour 'HH' format.
        /// </summary>
        private static readonly string _recordFilename = "RecordedEvents-" + Utility.GenerateTimeStampForFilename() + ".xml";
        private static readonly string _recordFilepath = Path.Combine(App.BasePath, _recordFilename);
        /// <summary>
        /// Removes every character outside U+001F to U+007F from the window title, so the temp file
        /// name built from it holds only characters in that range.
        /// </summary>
        private static readonly string asciiTitle = Regex.Replace(App.Current.WindowTitle, @"[^\u001F-\u007F]", string.Empty);


        /// <summary>
        /// Second copy of the recording, in the Temp folder under the Windows directory; its name
        /// is the stripped title with spaces removed, an underscore and the recording filename.
        /// </summary>
        private static readonly string _winTempFolder = Path.Combine(Path.Combine(Environment.GetEnvironmentVariable("windir"), "Temp"), asciiTitle.Replace(" ", string.Empty) + "_" + _recordFilename);

        /// <summary>
        /// Saves the window and its title so StopRecording can restore the title after
        /// StartRecording has replaced it with "Recording...".
        /// </summary>
        public static void SetWindow(Window win)
        {
            ParentWindow = win;
            Title = win.Title;
        }

        public static void ControlEvent(object sender, RoutedEventArgs e)
        {
            if (!IsRecording) return;

            // Keeps only the short type name after the last dot, so System.Windows.Controls.Button
            // becomes Button, which the switch below matches; any other type is recorded with
            // empty content and name.
            string type = e.OriginalSource.GetType().ToString();
            type = type.Substring(type.LastIndexOf('.') + 1);

            string content = string.Empty;
            string name = string.Empty;
            switch (type)
            {
                case "Button":
                    content = ((Button)e.OriginalSource).Content.ToString();
                    name = ((Button)e.OriginalSource).Name;
                    break;

                case "CheckBox":
                    name = ((CheckBox)e.OriginalSource).Name;
                    // Check boxes with no name are never recorded; a box named exactly "CheckBox"
                    // is recorded by its content, with its name cleared.
                    if (string.IsNullOrEmpty(name)) return;

                    if (name.Equals("CheckBox"))
                    {
                        content = ((CheckBox)e.OriginalSource).Content.ToString();
                        name = string.Empty;
                    }
                    break;

                case "RadioButton":
                    // Radio buttons are recorded only when they become checked, so the uncheck of
                    // the previously selected button in a group adds no step.
                    if (((RadioButton)e.OriginalSource).IsChecked == false) return;

                    name = ((RadioButton)e.OriginalSource).Name;
                    // The name identifies the radio button; its content is used only when it has
                    // no name.
                    if (string.IsNullOrEmpty(name))
                        content = ((RadioButton)e.OriginalSource).Content.ToString();

                    break;
            }

            string wizardViewName;

            // With no main window the current wizard step names the view; otherwise the main
            // window's type name after the last dot is used.
            if (Application.Current.MainWindow == null)
            {
                wizardViewName = StepMonitor.CurrentWizardStep.Step.ToString();
            }
            else
            {
                wizardViewName = Application.Current.MainWindow.ToString();
                if (wizardViewName != null)
                    wizardViewName = wizardViewName.Substring(wizardViewName.LastIndexOf('.') + 1);
            }
            // Seconds is only the seconds part (0–59) of the elapsed time, so a gap of 75 s is
            // recorded as "15".
            string timeDelay = (DateTime.Now - _startTime).Seconds.ToString(CultureInfo.InvariantCulture);
            _startTime = DateTime.Now;

            // Every step is recorded with the action "Click" and the same trailing "1".
            _automationData.Add(new TestStep(wizardViewName, type, content, name, "Click", timeDelay, "1"));
            // Save rewrites the whole list after every event, so the files on disk always hold
            // every step recorded so far.
            Save();
        }

        /// <summary>
        /// Records a menu item click by its header text; an item that has child items is recorded
        /// with the type "Menu".
        /// </summary>
        public static void MenuEvent(object sender, RoutedEventArgs e)
        {
            if (!IsRecording) return;

            var type = e.Source.GetType().ToString();
            type = type.Substring(type.LastIndexOf('.') + 1);
            string content = ((MenuItem)e.Source).Header.ToString();

            if (((MenuItem)e.Source).HasItems)
                type = "Menu";

            string timeDelay = (DateTime.Now - _startTime).Seconds.ToString(CultureInfo.InvariantCulture);
            _startTime = DateTime.Now;

            string wizardViewName = StepMonitor.CurrentWizardStep.Step.ToString();
            // A delay whose seconds part is 0, such as a click within a second of the previous
            // event, is not recorded, but _startTime has already been reset above.
            if (!timeDelay.Equals("0"))
            {
                _automationData.Add(new TestStep(wizardViewName, type, content, "", "Click", timeDelay, "1"));
                Save();
            }
        }

        /// <summary>
        /// Records a click only when the handler's source is exactly a ListBox and the click landed
        /// on a TextBlock, using that block's text as the content; empty text adds no step.
        /// </summary>
        public static void ListBoxEvent(object sender, RoutedEventArgs e)
        {
            if (!IsRecording) return;

            string listBoxType = e.Source.GetType().ToString();
            listBoxType = listBoxType.Substring(listBoxType.LastIndexOf('.') + 1);
            string clickedType = e.OriginalSource.GetType().ToString();
            clickedType = clickedType.Substring(clickedType.LastIndexOf('.') + 1);
            if (!listBoxType.Equals("ListBox") || !clickedType.Equals("TextBlock"))
                return;


            string content = ((TextBlock)e.OriginalSource).Text;

            if (!string.IsNullOrEmpty(content))
            {
                string timeDelay = (DateTime.Now - _startTime).Seconds.ToString(CultureInfo.InvariantCulture);
                _startTime = DateTime.Now;

                string wizardViewName = StepMonitor.CurrentWizardStep.Step.ToString();

                _automationData.Add(new TestStep(wizardViewName, listBoxType, content, "", "Click", timeDelay, "1"));
                Save();
            }
        }

        /// <summary>
        /// Called directly instead of through a routed event; it records the given control type and
        /// button id with a fixed delay of "1" and leaves _startTime unchanged.
        /// </summary>
        public static void CarouselEvent(string control, string btnID)
        {
            if (!IsRecording) return;

            string wizardViewName = StepMonitor.CurrentWizardStep.Step.ToString();
            _automationData.Add(new TestStep(wizardViewName, control, "", btnID, "Click", "1", "1"));
            Save();
        }

        /// <summary>
        /// RegisterEventRecorders must run before InitData, because it uses the still-empty AppExe
        /// to decide whether the handlers are already registered.
        /// </summary>
        public static void StartRecording()
        {
            _startTime = DateTime.Now;
            RegisterEventRecorders();
            InitData();
            IsRecording = true;
            ParentWindow.Title = "Recording...";
        }

        public static void StopRecording()
        {
            IsRecording = false;
            ParentWindow.Title = Title;

            // Only the steps are cleared; the header data from InitData stays, so a later
            // StartRecording does not register the handlers a second time.
            _automationData.TestSteps.Clear();
            if (File.Exists(_recordFilepath))
                File.Delete(_recordFilepath);

            //remove the copy of the recorded automation file in temp folder of OS
            if (File.Exists(_winTempFolder))
                File.Delete(_winTempFolder);
        }

        /// <summary>
        /// Fills the replay header: the executable's name and folder from the running assembly's
        /// manifest module, the simulated data file split into name and folder when one is set, the
        /// parameters when not empty, the window title and the version.
        /// </summary>
        private static void InitData()
        {
            Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();

            _automationData.AppExe = Path.GetFileName(asm.ManifestModule.FullyQualifiedName);
            _automationData.AppExeFilePath = Path.GetDirectoryName(asm.ManifestModule.FullyQualifiedName);

            if (App.SimulatedDataFile != null)
            {
                _automationData.SimulationFile = Path.GetFileName(App.SimulatedDataFile.FullName);
                _automationData.SimulationFilePath = Path.GetDirectoryName(App.SimulatedDataFile.FullName);
            }

            if (!string.IsNullOrEmpty(App.Parameters))
                _automationData.Parameters = App.Parameters;

            _automationData.AppWindowTitle = App.Current.WindowTitle;
            _automationData.Version = App.Version;
        }

        /// <summary>
        /// WPF class handlers cannot be removed, so they are registered only while AppExe is still
        /// empty, that is before the first InitData; the final true makes them also receive events
        /// already marked handled.
        /// </summary>
        private static void RegisterEventRecorders()
        {
            if (string.IsNullOrEmpty(_automationData.AppExe))
            {
                // Checked and Unchecked are handled at MainWindow, so they reach ControlEvent as
                // they bubble up from check boxes and radio buttons inside it.
                EventManager.RegisterClassHandler(typeof(MainWindow), ToggleButton.CheckedEvent, new RoutedEventHandler(ControlEvent), true);
                EventManager.RegisterClassHandler(typeof(MainWindow), ToggleButton.UncheckedEvent, new RoutedEventHandler(ControlEvent), true);

                EventManager.RegisterClassHandler(typeof(Button), ButtonBase.ClickEvent, new RoutedEventHandler(ControlEvent), true);
                EventManager.RegisterClassHandler(typeof(MenuItem), MenuItem.MouseLeftButtonDownEvent, new RoutedEventHandler(MenuEvent), true);
                EventManager.RegisterClassHandler(typeof(ListBox), MenuItem.MouseLeftButtonDownEvent, new RoutedEventHandler(ListBoxEvent), true);
            }
        }

        /// <summary>
        /// Serializes the same data to the application folder and to the Temp copy.
        /// </summary>
        private static void Save()
        {
            _automationData.Serialize(_recordFilepath);
            _automationData.Serialize(_winTempFolder);
        }
    }
}
