/*
 * Helpers the wizard's pages and windows share: the keyboard shortcut that starts and stops the
 * recording of user actions, the Adobe Reader protected-mode switch (turned off while the wizard
 * runs, so the guides open from AcroRd32.exe, and put back on exit), window centring, saving the
 * result report, file-name time stamps, copies into the program data folder, XSLT rendering of
 * result files, the system fingerprint taken with a result and the check of the result files'
 * signatures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Intel.PVT.ApplicationModel.SystemFingerprint;
using Intel.PVT.Common;
using Intel.PVT.Common.Entities;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Win32;

namespace Intel.ConformanceApps.PVT
{
    public static class Utility
    {
        private const string THIS_MODULE = "Utility";

        /// <summary>
        /// Adobe Reader keeps one key per installed version under this key (DC, 11.0, ...); the
        /// Privileged subkey of each holds the protected-mode switch.
        /// </summary>
        private const string ACROBAT_READER_KEY = @"Software\Adobe\Acrobat Reader";
        private const string PROTECTED_MODE_VALUE = "bProtectedMode";

        /// <summary>
        /// The protected-mode values found by DisableAcrobatProtectedMode, by Privileged key path;
        /// null where the value did not exist.
        /// </summary>
        private static readonly Dictionary<string, object> _savedProtectedModes = new Dictionary<string, object>();

        /// <summary>
        /// Ctrl+Shift+R in the window starts recording the user's actions, and pressing it again
        /// stops the recording.
        /// </summary>
        public static void SetKeyboardListener(Window window)
        {
            AutomationEventRecorder.SetWindow(window);
            window.PreviewKeyDown += delegate(object sender, KeyEventArgs e)
            {
                if (e.Key == Key.R && Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
                {
                    if (AutomationEventRecorder.IsRecording)
                    {
                        AutomationEventRecorder.StopRecording();
                    }
                    else
                    {
                        AutomationEventRecorder.StartRecording();
                    }
                    e.Handled = true;
                }
            };
        }

        /// <summary>
        /// Turns Adobe Reader's protected mode off for every installed Reader version of the
        /// current user, remembering the values for RestoreAcrobatProtectedMode. Failures are
        /// logged; the guides then open as Reader's settings allow.
        /// </summary>
        public static void DisableAcrobatProtectedMode()
        {
            try
            {
                using (RegistryKey reader = Registry.CurrentUser.OpenSubKey(ACROBAT_READER_KEY))
                {
                    if (reader == null)
                    {
                        return;
                    }
                    foreach (string version in reader.GetSubKeyNames())
                    {
                        string privileged = ACROBAT_READER_KEY + "\\" + version + "\\Privileged";
                        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(privileged))
                        {
                            _savedProtectedModes[privileged] = key.GetValue(PROTECTED_MODE_VALUE);
                            key.SetValue(PROTECTED_MODE_VALUE, 0, RegistryValueKind.DWord);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Write("Unable to turn off Adobe Reader protected mode: " + e.Message, THIS_MODULE, 2);
            }
        }

        /// <summary>
        /// Puts back the protected-mode values DisableAcrobatProtectedMode changed, deleting those
        /// that did not exist before.
        /// </summary>
        public static void RestoreAcrobatProtectedMode()
        {
            try
            {
                foreach (KeyValuePair<string, object> saved in _savedProtectedModes)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(saved.Key, true))
                    {
                        if (key == null)
                        {
                            continue;
                        }
                        if (saved.Value == null)
                        {
                            key.DeleteValue(PROTECTED_MODE_VALUE, false);
                        }
                        else
                        {
                            key.SetValue(PROTECTED_MODE_VALUE, saved.Value, RegistryValueKind.DWord);
                        }
                    }
                }
                _savedProtectedModes.Clear();
            }
            catch (Exception e)
            {
                Logger.Write("Unable to restore Adobe Reader protected mode: " + e.Message, THIS_MODULE, 2);
            }
        }

        /// <summary>
        /// True when the primary screen is taller than it is wide.
        /// </summary>
        public static bool IsPortraitOrientation()
        {
            return SystemParameters.PrimaryScreenHeight > SystemParameters.PrimaryScreenWidth;
        }

        /// <summary>
        /// Left edge that centres a window of this width in the work area of the primary screen.
        /// </summary>
        public static double GetCenterLeftCoordinate(double width)
        {
            Rect workArea = SystemParameters.WorkArea;
            return workArea.Left + (workArea.Width - width) / 2;
        }

        /// <summary>
        /// Top edge that centres a window of this height in the work area of the primary screen.
        /// </summary>
        public static double GetCenterTopCoordinate(double height)
        {
            Rect workArea = SystemParameters.WorkArea;
            return workArea.Top + (workArea.Height - height) / 2;
        }

        /// <summary>
        /// Save Results: asks for a file name and copies the last run's report from the program
        /// data folder there, the printable report (BVTPrintedResult.html) or the one the results
        /// window shows (BVTResult.html). The dialog suggests appName_Results_timestamp.html.
        /// </summary>
        /// <param name="printedReport">true for the printable report</param>
        /// <param name="appName">short name of the tool, used in the suggested file name</param>
        public static void saveButton_Click(object sender, RoutedEventArgs e, bool printedReport, string appName = "BVT")
        {
            string report = Path.Combine(App.ProgramDataPath, printedReport ? "BVTPrintedResult.html" : "BVTResult.html");
            if (!File.Exists(report))
            {
                new MsgBox(null, "\nThe result file does not exist.", "Error").ShowDialog();
                return;
            }

            // The dialog may change the current directory, which the wizard's relative file
            // names depend on, so it is put back afterwards.
            string currentDir = Directory.GetCurrentDirectory();
            var dialog = new SaveFileDialog
                {
                    AddExtension = true,
                    Filter = "HTML File|*.html",
                    DefaultExt = "html",
                    FileName = appName + "_Results_" + GenerateTimeStampForFilename()
                };
            bool? result = dialog.ShowDialog();
            Directory.SetCurrentDirectory(currentDir);

            if (result == true)
            {
                File.Copy(report, dialog.FileName, true);
                Logger.Write("Results saved to " + dialog.FileName, THIS_MODULE, 3);
            }
        }

        /// <summary>
        /// The time stamp the wizard puts in file names: yyyy_MM_dd.HH_mm, HH on the 24-hour
        /// clock.
        /// </summary>
        public static string GenerateTimeStampForFilename()
        {
            return DateTime.Now.ToString("yyyy_MM_dd.HH_mm");
        }

        /// <summary>
        /// Copies a file of the working directory into the program data folder under destName,
        /// replacing it; a missing source is only logged.
        /// </summary>
        public static void CopyFileToProgramData(string sourceFile, string destName)
        {
            if (!File.Exists(sourceFile))
            {
                Logger.Write("Not copied to program data, file not found: " + sourceFile, THIS_MODULE, 2);
                return;
            }
            File.Copy(sourceFile, Path.Combine(App.ProgramDataPath, destName), true);
        }

        /// <summary>
        /// Keeps the platform dump the engine wrote in the working directory: a time-stamped copy
        /// there, a copy in the program data folder and a zip in the attachments folder.
        /// </summary>
        public static void CopyPlatformDumpFile()
        {
            ExportWindow.CopyPlatformDumpFile(GenerateTimeStampForFilename());
        }

        /// <summary>
        /// Renders an XML file with an XSLT stylesheet into the same path with the extension .html
        /// (x.xml gives x.html, x.fp.xml gives x.fp.html), passing the wizard's folder as CurPath.
        /// Failures are logged; callers look for the HTML file.
        /// </summary>
        public static void TransformXmlFile(string xmlFile, string xslFile)
        {
            using (new Tracer(THIS_MODULE))
            {
                try
                {
                    var parameters = new List<XslParam> { new XslParam("CurPath", App.BasePath) };
                    XslUtils.ApplyXslTransform(new FileInfo(xmlFile), Path.ChangeExtension(xmlFile, ".html"), xslFile, parameters);
                }
                catch (Exception e)
                {
                    Logger.Write(string.Format("Transform of {0} with {1} failed: {2}", xmlFile, xslFile, e.Message), THIS_MODULE, 1);
                }
            }
        }

        /// <summary>
        /// Takes the system fingerprint for a test's result and writes it beside the result as
        /// path with the extension .fp.xml (BVTResult.xml gives BVTResult.fp.xml), stamped with
        /// the tool's name and version. False when the fingerprint cannot be taken or written.
        /// </summary>
        public static bool TakeFingerprint(string path, string testName, UVTVersion version, string appName)
        {
            using (new Tracer(THIS_MODULE))
            {
                try
                {
                    SystemFingerprintInfo fingerprint = new SystemFingerprintFactory().Create(testName);
                    if (fingerprint == null)
                    {
                        return false;
                    }
                    fingerprint.AppName = appName;
                    fingerprint.AppVersion = version.VersionString;
                    File.WriteAllText(Path.ChangeExtension(path, ".fp.xml"), Serializeable.Serialize(fingerprint),
                        Serializeable.GetDefaultEncoding());
                    return true;
                }
                catch (Exception e)
                {
                    Logger.Write("Unable to take the fingerprint: " + e.Message, THIS_MODULE, 1);
                    return false;
                }
            }
        }

        /// <summary>
        /// True when every result and fingerprint file of the test list that is present in the
        /// program data folder carries a valid signature, i.e. none was changed after its test
        /// signed it.
        /// </summary>
        public static bool AreAllSignaturesValid()
        {
            foreach (var testInfo in UBVTTestInfoMgr.GetTestInfoList())
            {
                foreach (string name in new[] { testInfo.XMLResultFile, testInfo.FingerprintFile })
                {
                    if (string.IsNullOrEmpty(name))
                    {
                        continue;
                    }
                    var file = new FileInfo(Path.Combine(App.ProgramDataPath, name));
                    if (file.Exists && !AuthenticateResultFile.IsSignatureValid(file))
                    {
                        Logger.Write("Signature not valid: " + file.FullName, THIS_MODULE, 2);
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
