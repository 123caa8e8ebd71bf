/*
 * Prepares the wizard's environment at startup and keeps launch settings for relaunching it. The
 * startup handler creates the shared program-data folder and reads, then clears, the after-reboot
 * flag and other leftover values in HKCU\Software\Intel\BVT. It then parses the command-line
 * switches into static state and writes the launcher path, and sometimes launcher parameters, back
 * to that key. The path properties build locations from BasePath, which the constructor sets to
 * the current directory, so they are only meaningful after construction. The initialization
 * delegate waits, runs the CPU-vendor and administrator checks on the UI thread, and opens the
 * main window only if both pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Data;
using System.Reflection;
using Intel.PVT.Common;
using Microsoft.Win32;
using Intel.PVT.ApplicationModel;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System.Security.Principal;
using Intel.ConformanceApps.EventsApi;
using System.Text;
using Intel.ConformanceApps.UX;
using System.Threading;
using System.Windows.Threading;
using Intel.PVT.Detection.Platform;
using Intel.PVT.Conformance;
using Intel.PVT.Forms;

namespace Intel.ConformanceApps.PVT
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Signature of the initialization step; it is given the splash window and bound to
        /// _appInitialize in the constructor.
        /// </summary>
        internal delegate void ApplicationInitialize(SplashWindow splashWindow);
        internal ApplicationInitialize AppInitialize;

        /// <summary>
        /// Module name passed as the category to every Logger.Write call in this class.
        /// </summary>
        private const string THIS_MODULE = "App.xaml.cs";
        /// <summary>
        /// Root for every path property below; it is the process's current directory at
        /// construction, without a trailing backslash.
        /// </summary>
        public static string BasePath;

        public string WindowTitle { get; set; }
        public static bool UseSimulator { get; set; }
        public static string Parameters { get; set; }

        /// <summary>
        /// Set only when the /simulator switch is followed by a file argument; SimulatorDataFile
        /// and the launcher text read it.
        /// </summary>
        public static FileInfo SimulatedDataFile;

        /// <summary>
        /// Returns the ResourcePath under the current BasePath.
        /// </summary>
        public static string FullResourcePath
        {
            get { return BasePath + ResourcePath; }
        }

        /// <summary>
        /// Returns the ImagePath under the current BasePath.
        /// </summary>
        public static string FullImagePath
        {
            get { return BasePath + ImagePath; }
        }
        
        static bool _isAfterReboot = false;
        /// <summary>
        /// Starts empty rather than null so the Length check at the end of startup can tell whether
        /// a launcher file argument was given.
        /// </summary>
        static string _launcherPath = "";
        /// <summary>
        /// Path to batch file that will launch the application from UVT
        /// </summary>
        public static string LauncherPath
        {
            get { return _launcherPath; }
            set { _launcherPath = value; }
        }
        /// <summary>
        /// Path to BEL file, JPG image, etc.
        /// </summary>
        public static string ResourcePath
        {
            get
            {
                // With BasePath "C:\App" this yields "C:\App\Resources\" when that folder exists,
                // or "C:\App\" when it does not.
                string temp = "\\Resources\\";
                if (!Directory.Exists(BasePath + temp))
                {
                    temp = "\\";
                }
                return temp;
            }
        }

        /// <summary>
        /// Path to XML configuration files
        /// </summary>
        public static string ConfigPath
        {
            get
            {
                string temp = "\\XmlConfigs\\";
                if (!Directory.Exists(BasePath + temp))
                {
                    temp = "\\";
                }
                return temp;
            }
        }

        /// <summary>
        /// Path to images
        /// </summary>
        public static string ImagePath
        {
            get
            {
                string temp = "\\Images\\";
                if (!Directory.Exists(BasePath + temp))
                {
                    temp = "\\";
                }
                return temp;
            }
        }

        /// <summary>
        /// The returned path ends in a backslash, so callers append file or folder names directly
        /// to it.
        /// </summary>
        private static string GetProgramDataPathString()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Intel\Intel(R) Brand Verification Tool\";
        }

        public static string ProgramDataPath
        {
            // Each read creates the folder if it is missing, so any use of this property can touch
            // the file system.
            get
            {
                var programDataPath = GetProgramDataPathString();
                CreateProgramDataFolder(programDataPath);
                return programDataPath;
            }
        }

        public static void CreateProgramDataFolder(string programDataPath)
        {
            if (!Directory.Exists(programDataPath))
            {
                Directory.CreateDirectory(programDataPath);
                // The access change is applied only when the folder is first created here; startup
                // also calls it directly on every run.
                RemovePermissionRestrictions(programDataPath);
            }
        }

        /// <summary>
        /// Adds an allow rule giving the built-in Administrators group full control, inherited by
        /// subfolders and files. NoPropagateInherit limits that inheritance to the folder's direct
        /// children.
        /// </summary>
        public static void RemovePermissionRestrictions(string directoryPath)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(directoryPath);
            var dirAcl = directoryInfo.GetAccessControl();
            var fileSystemAccessRule = new System.Security.AccessControl.FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null), System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit, System.Security.AccessControl.PropagationFlags.NoPropagateInherit, System.Security.AccessControl.AccessControlType.Allow);
            dirAcl.AddAccessRule(fileSystemAccessRule);
            directoryInfo.SetAccessControl(dirAcl);
        }

        const string VT_ATTACHMENTS_DIR = "Attachments";
        /// <summary>
        /// Path to store VT files
        /// </summary>
        public static string ProgramAttachmentsPath
        {
            get
            {
                // ProgramDataPath already ends in a backslash, so this gives "...\Intel(R) Brand
                // Verification Tool\Attachments", created if missing.
                string programData = ProgramDataPath + VT_ATTACHMENTS_DIR;
                if (!Directory.Exists(programData))
                {
                    Directory.CreateDirectory(programData);
                }
                return programData;
            }
        }

        private const string TEST_INFO_FILE = "TestInfo.xml";
        /// <summary>
        /// Switches are compared after lower-casing, so "/Simulator" and "/NOPD" also match.
        /// </summary>
        private const string SIMULATOR_ARG = "/simulator";
        private const string NOPD_ARG = "/nopd";
        private const string NO_THUNDERBOLT_ARG = "/notb";
        public const string AFTER_REBOOT_KEY = "AfterReboot";
        private bool _performPd = true;

        public App()
        {
            using (Tracer TR = new Tracer("App"))
            {
                // The initialization delegate is only bound here; running it is left to whoever
                // holds the App instance.
                AppInitialize = new ApplicationInitialize(_appInitialize);
                BasePath = Environment.CurrentDirectory;
            }
        }

        public static App Current
        {
            get
            {
                return Application.Current as App;
            }
        }

        /// <summary>
        /// Precondition: the /simulator switch with a file argument was parsed, otherwise
        /// SimulatedDataFile is null and this throws.
        /// </summary>
        public string SimulatorDataFile()
        {
            return SimulatedDataFile.FullName;
        }

        public bool PerformPD
        {
            get
            {
                return _performPd;
            }
            set
            {
                _performPd = value;
            }
        }

        public bool IsNoThunderboltArgumentSet { get; set; }

        public static bool IsAfterReboot
        {
            get
            {
                return _isAfterReboot;
            }
            set
            {
                _isAfterReboot = value;
            }
        }

        private void ApplicationStartup(object sender, StartupEventArgs e)
        {
            // Reading ProgramDataPath first creates the folder if needed; the admin access rule is
            // then added on every start.
            RemovePermissionRestrictions(ProgramDataPath);
            UVTFormsDBFactory.ProgramDataDirectory = ProgramDataPath;
            Logger.Write("-------------------------------------------------------------------------------", THIS_MODULE, 3);
            Logger.Write("Application entry point reached", THIS_MODULE, 3);

            // Log the args list
            Logger.Write("Args List:", THIS_MODULE, 3);
            int i = 0;
            foreach (string arg in e.Args)
            {
                Logger.Write("Arg" + i + " " + arg, THIS_MODULE, 3);
                i++;
            }

            // Check if we just restarted after a reboot, and not normal startup
            RegistryKey reg = Registry.CurrentUser.OpenSubKey("Software\\Intel\\BVT", true);
            if (reg == null)
            {
                Logger.Write(string.Format("After reboot flag [{0}] is not set, normal startup", AFTER_REBOOT_KEY), THIS_MODULE, 3);
                IsAfterReboot = false;
            }
            else if (reg.GetValue(AFTER_REBOOT_KEY) == null || (string)reg.GetValue(AFTER_REBOOT_KEY) != "true")
            {
                Logger.Write(string.Format("After reboot flag [{0}] is not set, normal startup", AFTER_REBOOT_KEY), THIS_MODULE, 3);
                reg.DeleteSubKey(AFTER_REBOOT_KEY, false);
                reg.Close();
                IsAfterReboot = false;
            }
            else
            {
                Logger.Write("Must be after a reboot, remove AfterReboot registry entry", THIS_MODULE, 3);
                IsAfterReboot = true;
                reg.DeleteValue(AFTER_REBOOT_KEY);
                reg.Close();
            }

            Cleanup();
            Logger.Write("Temp folder clean up complete", THIS_MODULE, 3);

            StringBuilder passThroughParams = new StringBuilder("");

            // Arguments are scanned in order and unknown arguments that do not name an existing
            // file are ignored.
            for (int i2 = 0; i2 < e.Args.Length; ++i2)
            {
                if (e.Args[i2].ToLower().Equals(SIMULATOR_ARG))
                {
                    Logger.Write("Simulator arg found", THIS_MODULE, 3);
                    // /simulator consumes the next argument as its data file; if there is none,
                    // the loop ends without enabling the simulator.
                    i2++;
                    if (i2 >= e.Args.Length || e.Args[i2] == null)
                    {
                        continue;
                    }
                    else
                    {
                        FileInfo fileInfo = new FileInfo(e.Args[i2]);
                        Logger.Write("Sim File Detected: " + fileInfo.FullName, THIS_MODULE, 3);
                        SimulatedDataFile = fileInfo;
                        UseSimulator = true;
                    }
                }
                else if (e.Args[i2].ToLower().Equals(NOPD_ARG))
                {
                    Logger.Write(string.Format("Found the no-platform-dump argument [{0}]", NOPD_ARG), THIS_MODULE, 3);
                    // Pass-through switches are appended with no separator, so "/nopd /notb" gives
                    // Parameters "/nopd/notb".
                    passThroughParams.Append(e.Args[i2]);
                    PerformPD = false;
                }
                else if (e.Args[i2].ToLower().Equals(NO_THUNDERBOLT_ARG))
                {
                    Logger.Write(string.Format("Found the skip-Thunderbolt-force_power argument [{0}]", NO_THUNDERBOLT_ARG), THIS_MODULE, 3);
                    passThroughParams.Append(e.Args[i2]);
                    IsNoThunderboltArgumentSet = true;
                }
                else if (File.Exists(e.Args[i2]))
                {
                    // Any argument naming an existing file becomes the launcher path, so a later
                    // such argument replaces an earlier one.
                    LauncherPath = e.Args[i2];
                    Logger.Write("LauncherPath provided as arg: " + LauncherPath, THIS_MODULE, 3);
                }
            }
            Parameters = passThroughParams.ToString();

            // Without a launcher argument, a fresh StartApp.bat is written and used; with one,
            // only the simulator setting is stored alongside it.
            if (LauncherPath.Length == 0)
            {
                Logger.Write("Creating launcher batch file", THIS_MODULE, 3);
                CreateLauncherBatchFile();
                LauncherPath = FullResourcePath + "StartApp.bat";
            }
            else if (UseSimulator)
            {
                SaveLauncherParameters(" /simulator " + SimulatedDataFile);
                Logger.Write("Added simulator parameter in LauncherParam registry key", THIS_MODULE, 3);
            }

            // Stored on every run because Cleanup removed the previous LauncherPath value earlier
            // in startup.
            SaveLauncherPath(LauncherPath);
            Logger.Write("Saved launcher path to registry", THIS_MODULE, 3);
        }

        /// <summary>
        /// Writes a two-line batch file that changes to BasePath and starts BVTWizard.exe, adding
        /// the quoted simulator file when the simulator is on.
        /// </summary>
        public static void CreateLauncherBatchFile()
        {
            FileInfo file = new FileInfo(FullResourcePath + "StartApp.bat");
            String fullPath = file.FullName;
            String cdString = "CD \"" + BasePath + "\"" + System.Environment.NewLine;
            String startString = "Start BVTWizard.exe";
            if (UseSimulator)
            {
                startString += " /simulator \"" + SimulatedDataFile + "\"";
            }
            string batchFileContents = cdString + startString;
            Logger.Write("Full batch file path: " + fullPath, THIS_MODULE, 3);
            // With 10, the write is tried up to 11 times, with 10 pauses of 2 seconds, so it gives
            // up after about 20 seconds of failures.
            int howManyAttempts = 10;
            while (true)
            {
                try
                {
                    if (File.Exists(fullPath))
                    {
                        // The old file is deleted before writing, so a locked file makes the
                        // attempt throw and go to the retry path.
                        File.Delete(fullPath);
                        Logger.Write("Previous launcher batch file deleted", THIS_MODULE, 3);
                    }
                    File.WriteAllText(fullPath, batchFileContents);
                    Logger.Write("Launcher batch file created", THIS_MODULE, 3);
                    break;
                }
                catch (Exception exception)
                {
                    if (howManyAttempts > 0)
                    {
                        Logger.Write("Creating launcher batch file failed. Error: " + exception.Message + ". Reattempts remaining: " + howManyAttempts + ". Retrying...", App.THIS_MODULE, 3);
                        howManyAttempts--;
                        System.Threading.Thread.Sleep(2000);
                    }
                    else
                    {
                        // After the last failure the method returns normally, and startup still
                        // points the launcher path at StartApp.bat.
                        Logger.Write("Unable to obtain write access to launcher batch file. Attempting to continue with existing batch file... ", App.THIS_MODULE, 3);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// CreateSubKey opens or creates the key, so the value is written even on a first run.
        /// </summary>
        private void SaveLauncherPath(string path)
        {
            RegistryKey reg = Registry.CurrentUser.CreateSubKey("Software\\Intel\\BVT");
            if (reg == null)
            {
                return;
            }
            reg.SetValue("LauncherPath", path);
            reg.Close();
        }

        private void SaveLauncherParameters(string param)
        {
            RegistryKey reg = Registry.CurrentUser.CreateSubKey("Software\\Intel\\BVT");
            if (reg == null)
            {
                return;
            }
            reg.SetValue("LauncherParam", param);
            reg.Close();
        }

        public string VersionInfo()
        {
            var ver = Assembly.GetExecutingAssembly().GetName().Version;
            return "Version " + ver.Major.ToString(PvtConstants.AppCulture) + "." + ver.Minor.ToString(PvtConstants.AppCulture) + "." + ver.Build.ToString(PvtConstants.AppCulture) + "." + ver.Revision.ToString(PvtConstants.AppCulture);
        }

        public static string Version
        {
            get
            {
                var ver = Assembly.GetExecutingAssembly().GetName().Version;
                return string.Format("{0}.{1}.{2}.{3}", 
                    ver.Major.ToString(System.Globalization.CultureInfo.InvariantCulture), ver.Minor.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    ver.Build.ToString(System.Globalization.CultureInfo.InvariantCulture), ver.Revision.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Runs off the UI thread, since it blocks with Sleep and marshals its UI work through the
        /// Dispatcher.
        /// </summary>
        private void _appInitialize(SplashWindow splashWindow)
        {
            System.Threading.Thread.Sleep(3000);

            // The checks show their message boxes, so they run on the UI thread.
            bool isGenuineIntel = (bool)this.Dispatcher.Invoke(new Func<bool>(IsGenuineIntel));
            bool isUserAdmin = (bool)this.Dispatcher.Invoke(new Func<bool>(IsUserAdmin));

            // The string argument is the "StartDelegate" tag passed to BeginInvoke; the body does
            // not read it.
            Action<string> doWork = b =>
            {
                if (isGenuineIntel && isUserAdmin)
                {
                    new MainWindow();
                }
            };
            Logger.Write("Beginning Invocation of MainWindow", THIS_MODULE, 3);
            Logger.Write(string.Format("IsGenuineIntel: {0} IsUserAdmin: {1}", isGenuineIntel, isUserAdmin), THIS_MODULE, 3);

            // BeginInvoke queues window creation on the UI thread and returns at once; if either
            // check failed, nothing opens.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, doWork, "StartDelegate");
        }

        /// <summary>
        /// Returns false after the user has dismissed the non-Intel CPU message, true otherwise.
        /// </summary>
        bool IsGenuineIntel()
        {
            
            if (!PlatformInfo.IsGenuineIntel)
            {
                MsgBox mess = new MsgBox(null, 1, Intel.ConformanceApps.PVT.Properties.Resources.ErrorNonIntelCPU, Intel.ConformanceApps.PVT.Properties.Resources.OK);
                mess.ShowDialog();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shows the access-rights message and returns false when the user is not in the
        /// Administrators role; a null identity also returns false but shows no message.
        /// </summary>
        public bool IsUserAdmin()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            if (identity != null)
            {
                var princ = new WindowsPrincipal(identity);
                if (!princ.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    MsgBox mess = new MsgBox(null, 1, Intel.ConformanceApps.PVT.Properties.Resources.ErrorAdminAccessRights, Intel.ConformanceApps.PVT.Properties.Resources.OK);
                    mess.ShowDialog();
                }
                else
                {
                    return true;
                }

            }

            return false;
        }

        /// <summary>
        /// Removes the launcher, reboot and remote-mode values from the BVT registry key and
        /// deletes TestInfo.xml from program data. Each value is checked first because DeleteValue
        /// without a flag throws for a missing value.
        /// </summary>
        public static void Cleanup()
        {
            var reg = Registry.CurrentUser.OpenSubKey("Software\\Intel\\BVT", true);
            if (reg != null)
            {
                if (reg.GetValue("LauncherPath") != null)
                {
                    reg.DeleteValue("LauncherPath");
                }
                if (reg.GetValue("LauncherParam") != null)
                {
                    reg.DeleteValue("LauncherParam");
                }
                if (reg.GetValue(AFTER_REBOOT_KEY) != null)
                {
                    reg.DeleteValue(AFTER_REBOOT_KEY);
                }
                if (reg.GetValue("RemoteWizardMode") != null)
                {
                    reg.DeleteValue("RemoteWizardMode");
                }
                reg.Close();
            }
            
            // Reading ProgramDataPath here creates the folder if it does not exist yet.
            if (File.Exists(ProgramDataPath + TEST_INFO_FILE))
            {
                File.Delete(ProgramDataPath + TEST_INFO_FILE);
            }
        }
    }
}
