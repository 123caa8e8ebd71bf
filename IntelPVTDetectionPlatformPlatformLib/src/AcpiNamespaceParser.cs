/*
 * Runs the table dump tool over the SSDT and DSDT files in the working directory and captures its
 * namespace listing in a text file. It then parses that listing into a static catalog of devices
 * with their HID, CID and UID values. GetNamespaceAcpiDataFile must run before
 * CreateNamespaceFile, which replaces the shared _acpiDevicelist. GetAcpiDeviceCount searches that
 * catalog, and GetAcpiNamespaceData and SetAcpiNamespaceData expose or replace it. The copy and
 * delete helpers match files by name prefix, in the current directory and in a per-tool folder
 * under the common application data directory; both the folder and whether it is used are chosen
 * from substrings of the executing assembly's path. The nested classes give the catalog an
 * XML-serializable shape.
 */
using Intel.PVT.Common;

using Microsoft.Practices.EnterpriseLibrary.Logging;

using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Management.Automation;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace Intel.PVT.Detection.Platform.PlatformLib
{
    /// <summary>
    /// PARSER FOR ACPI NAMESPACE
    /// </summary>
    public class AcpiNamespaceParser
    {
        #region Variables, Patterns, and Initialize Methods

        /// <summary>
        /// Built once, when the class is first used, from the working directory at that moment.
        /// GetNamespaceAcpiDataFile writes the same file name relative to the current directory, so
        /// both steps only meet if the working directory does not change in between.
        /// </summary>
        private static readonly string NamespaceInputFile = string.Concat(Directory.GetCurrentDirectory(), "\\AcpiNamespaceTablesData.txt");

        private const string THIS_MODULE = "ACPINamespaceParser";
        /// <summary>
        /// Applied after all whitespace is stripped from a line. Group 1 is a single digit taken as
        /// the nesting depth, group 2 a two-to-four character name, group 3 the node kind. For
        /// example, "2ABCDScopeX" gives depth 2 and name "ABCD"; only depths 0 to 9 fit the single
        /// digit.
        /// </summary>
        private const string DEVICE_PATTERN = "^(\\d)(\\w{2,4})(Device|Scope)(\\w+)";
        /// <summary>
        /// Whitespace is already removed when this runs, so the optional spaces match nothing.
        /// Group 1 takes the version token, either two word runs joined by a hyphen or a single
        /// run; "...version1-2" yields "1-2".
        /// </summary>
        private const string ACPIEXECVERSION_PATTERN = "AML ?Execution ?/ ?Debug ?Utility ?version ?((\\w+-\\w+)|(\\w+))";
        private const string UBVT_APP_NAME = "Ultrabook(TM) Verification Tool";
        private const string BVT_APP_NAME = "Intel(R) Brand Verification Tool";
        private const string TVT_APP_NAME = "Intel(R) Technology Verification Tool";
        private const string EVT_APP_NAME = "Intel(R) Embedded Verification Tool";
        /// <summary>
        /// Shared catalog, filled by CreateNamespaceFile or SetAcpiNamespaceData and read by
        /// GetAcpiDeviceCount and GetAcpiNamespaceData. It stays null until one of those setters
        /// runs, and access is not locked.
        /// </summary>
        private static AcpiNamespaceInfo _acpiDevicelist;

        #endregion Variables, Patterns, and Initialize Methods

        #region Helper Methods

        /// <summary>
        /// Get ACPIExec Namespace arguments
        /// </summary>
        private static string GetNamespaceArguments()
        {
            // Produces text such as " -b namespace ssdt1.dat ssdt2.dat dsdt.dat ", with every SSDT
            // file listed before the DSDT file. Only bare file names are passed, so the tool must
            // start in this same directory; GetNamespaceAcpiDataFile gets that by leaving
            // WorkingDirectory unset.
            var args = new StringBuilder(string.Empty);
            args.Append(" -b namespace ");

            var ssdts = Directory.GetFileSystemEntries(Directory.GetCurrentDirectory(), "ssdt*.dat", SearchOption.TopDirectoryOnly);
            // A pattern without wildcards matches that one name, so at most one DSDT file is
            // added.
            var dsdts = Directory.GetFileSystemEntries(Directory.GetCurrentDirectory(), "dsdt.dat", SearchOption.TopDirectoryOnly);

            foreach (var ssdt in ssdts)
            {
                args.Append(Path.GetFileName(ssdt) + " ");
            }

            foreach (var dsdt in dsdts)
            {
                args.Append(Path.GetFileName(dsdt) + " ");
            }

            return args.ToString();
        }

        /// <summary>
        /// Kill process if running
        /// </summary>
        private static void KillProcess(string processName)
        {
            // ProcessName carries no extension and is compared exactly, case included. Only the
            // first matching process is killed, and a null name kills nothing.
            var processes = Process.GetProcesses();

            foreach (var process in processes)
            {
                if (processName != null && process.ProcessName.Equals(processName))
                {
                    process.Kill();
                    break;
                }
            }
        }

        /// <summary>
        /// Remove trailing underscores from Strings
        /// </summary>
        private static string StripNamespace(string nameSpace)
        {
            var sb = new StringBuilder(string.Empty);
            var dot = new char[] { '.' };
            var underscore = new char[] { '_' };

            // Trims trailing underscores from every dot-separated segment, so "\AB__.CD_" becomes
            // "\AB.CD"; padded names from the table then equal a caller's unpadded names.
            foreach (var splitString in nameSpace.Split(dot))
            {
                sb.Append(splitString.TrimEnd(underscore));
                sb.Append(".");
            }

            // Remove trailing "."
            var result = sb.ToString();
            // The loop leaves one extra dot after the last segment. Even input without dots yields
            // one segment plus that dot, so this removal always has a character to drop.
            return result.Remove(result.Length - 1);
        }

        #endregion Helper Methods

        #region ACPI Namespace Parsing Methods

        /// <summary>
        /// Parse acpi exec output and save to xml file
        /// </summary>
        public static void CreateNamespaceFile(ArrayList tableInfoList)
        {
            // Opened outside the try, so a missing namespace file throws to the caller instead of
            // being logged, and the existing catalog is left in place.
            var nameSpaceFile = File.OpenText(NamespaceInputFile);
            try
            {
                var devices = new Device();
                var systemInfo = new SystemInfo();
                var tableInfo = new TableInfo(tableInfoList);

                // The catalog is replaced before parsing starts. If parsing fails midway, the
                // catch only logs, so callers see the devices gathered up to the failing line.
                _acpiDevicelist = new AcpiNamespaceInfo
                {
                    Devices = new Devices(),
                    SystemInfo = systemInfo,
                    TableInfoList = tableInfo
                };

                // tabIndex holds the depth of the previous Device or Scope line, and wasDevice
                // tells whether the pending record belongs to a Device. nameSpaceBuilder holds the
                // dotted path of the previous node, always starting with a dot, e.g. ".AAA.BBB".
                var tabIndex = 0;
                var wasDevice = false;
                var nameSpaceBuilder = new StringBuilder(string.Empty);

                string line;

                var ns = new XmlSerializerNamespaces();
                ns.Add("", "");

                while ((line = nameSpaceFile.ReadLine()) != null)
                {
                    // Removing all whitespace lets the anchored device pattern see the depth digit
                    // first, and lets keyword checks such as "HIDString" match without spaces.
                    line = Regex.Replace(line, @"\s+", "");

                    var versionMatch = Regex.Match(line, ACPIEXECVERSION_PATTERN);
                    if (versionMatch.Success)
                    {
                        // Every matching line overwrites the value, so the last version line in
                        // the file wins.
                        _acpiDevicelist.SystemInfo.AcpiExecVersion = versionMatch.Groups[1].Value;
                    }

                    // look for all devices or scopes with a fixed number of tabs before it
                    var match = Regex.Match(line, DEVICE_PATTERN);
                    if (match.Success)
                    {
                        // A record is committed only when the next Device or Scope line arrives,
                        // because its identifier lines follow its header. The leading dot becomes
                        // a backslash, so ".AAA.BBB" is stored as "\AAA.BBB".
                        if (wasDevice)
                        {
                            devices.NamespaceString = StringReplaceAt(devices.NamespaceString, 0, Convert.ToChar("\\"));
                            _acpiDevicelist.Devices.DeviceList.Add(devices);
                            devices = new Device();
                        }

                        // Name is set for Scope lines too, but a Scope record is never committed;
                        // the next header overwrites it on the same object.
                        var index = int.Parse(match.Groups[1].Value);
                        devices.Name = match.Groups[2].Value;

                        // Traced from an empty builder at depth 0: depth 1 "AAA" gives ".AAA", and
                        // depth 2 "BBB" gives ".AAA.BBB". Depth 2 "CCC" replaces the last segment,
                        // giving ".AAA.CCC". Depth 1 "DDD" makes temp 1, so two segments are
                        // removed before appending, giving ".DDD". Any deeper depth appends just
                        // one segment.
                        if (index >= tabIndex + 1)
                        {
                            nameSpaceBuilder.Append("." + match.Groups[2].Value);

                            // text list has deeper scope append to current list
                        }
                        else if (index <= tabIndex - 1)
                        {
                            // text list has shallow scope, truncate list by 'n' number of tabs (since the previous line)
                            var temp = tabIndex - index;

                            // Runs temp + 1 times: once for each level climbed plus once for the
                            // sibling being replaced. If the builder runs out of dots, LastIndexOf
                            // returns -1, Remove throws and parsing ends through the catch.
                            for (var i = 0; i <= temp; i++)
                            {
                                var text = nameSpaceBuilder.ToString();
                                nameSpaceBuilder = new StringBuilder(text.Remove(text.LastIndexOf(".", StringComparison.Ordinal)));
                            }

                            nameSpaceBuilder.Append("." + match.Groups[2].Value);
                        }
                        else
                        {
                            // text list is on the same scope, reset current list.
                            if (!string.IsNullOrEmpty(nameSpaceBuilder.ToString()))
                            {
                                var text = nameSpaceBuilder.ToString();
                                nameSpaceBuilder = new StringBuilder(text.Remove(text.LastIndexOf(".", StringComparison.Ordinal)));
                            }
                            // When the first node sits at depth 0 the builder is still empty, so
                            // the guard above skips the removal and the name is simply appended.
                            nameSpaceBuilder.Append("." + match.Groups[2].Value);
                        }

                        tabIndex = index;
                        // The path is stored only for Device lines. HID, CID and UID lines read
                        // afterwards attach to this same object until the next header commits it.
                        if (line.Contains("Device"))
                        {
                            devices.NamespaceString = nameSpaceBuilder.ToString();
                            wasDevice = true;
                        }
                        else
                        {
                            wasDevice = false;
                        }
                    }

                    // These checks run on every line, header or not, and each later match
                    // overwrites the earlier value on the pending record.
                    if (line.Contains("HIDString"))
                    {
                        // Splitting on quotes puts the first quoted text in arr[1], so
                        // HIDString"XY01" gives "XY01". A line without quotes stays one piece and
                        // yields an empty value.
                        var arr = line.Split(new[] { '\"' }, StringSplitOptions.RemoveEmptyEntries);
                        devices.HidString = arr.Length > 1 ? arr[1] : string.Empty;
                    }

                    if (line.Contains("HIDInteger"))
                    {
                        // The text after the first '=' is kept as the raw integer text, and
                        // GetAscii decodes the same text into the letter-and-hex form.
                        var arr = line.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                        devices.HidInteger = arr.Length > 1 ? arr[1] : string.Empty;
                        devices.HidEisaid = arr.Length > 1 ? GetAscii(arr[1]) : string.Empty;
                    }

                    if (line.Contains("UIDInteger"))
                    {
                        // Same '=' split as the HID integer line, but without the letter-and-hex
                        // decoding.
                        var arr = line.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                        devices.UidInteger = arr.Length > 1 ? arr[1] : string.Empty;
                    }

                    if (line.Contains("CIDInteger"))
                    {
                        var arr = line.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                        devices.CidInteger = arr.Length > 1 ? arr[1] : string.Empty;
                        devices.CidEisaid = arr.Length > 1 ? GetAscii(arr[1]) : string.Empty;
                    }

                    if (line.Contains("CIDString"))
                    {
                        var arr = line.Split(new[] { '\"' }, StringSplitOptions.RemoveEmptyEntries);
                        devices.CidString = arr.Length > 1 ? arr[1] : string.Empty;
                    }
                }

                // Grab the last device.
                if ((nameSpaceFile.ReadLine() == null) & wasDevice && new FileInfo(NamespaceInputFile).Length > 0)
                {
                    // The final device has no following header to commit it, so it is added here
                    // when the last node read was a Device and the file is not empty. The extra
                    // ReadLine at end of stream just returns null again.
                    devices.NamespaceString = StringReplaceAt(devices.NamespaceString, 0, Convert.ToChar("\\"));
                    _acpiDevicelist.Devices.DeviceList.Add(devices);
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, with priority 1 under this module's category. The
                // method returns normally, so callers cannot tell a partial catalog from a full
                // one.
                Logger.Write(string.Format("ACPI Namespace parsing failed" + ex.Message), THIS_MODULE, 1);
            }
            finally
            {
                // Runs on both success and failure, so no open handle blocks later rewrites or
                // deletes of the file.
                nameSpaceFile.Close();
            }
        }

        #endregion ACPI Namespace Parsing Methods

        #region File Copy and Delete Methods

        /// <summary>
        /// Copy and ACPI files to the Program Data folder to a given file type found in the current directory
        /// </summary>
        /// BugId - 142670: Intel® UVT: uvt_wizard error after last update related to "Program Data/Intel/Ultrabook(TM) Verification Tool/ACPI Tables" path - Reopened
        public static void CopyAcpiFilestoProgramData(string fileNameToMove)
        {

            // Tools without a per-tool data folder skip copying entirely.
            if (!HasProgramDataFolder)
            {
                return;
            }

            // Only the top level of the current working directory is scanned.
            var files = Directory.GetFiles(@".\");

            foreach (var file in files)
            {
                var fileName = Path.GetFileName(file);
                // Case-insensitive prefix match: "ssdt" copies ssdt1.dat, SSDT2.DAT or any other
                // name starting that way. An empty prefix matches every file, and a null prefix
                // throws. Existing targets are overwritten, and the folder must already exist
                // because File.Copy does not create it.
                if ((fileName != null) && fileName.ToLower().StartsWith(fileNameToMove.ToLower()))
                {
                    File.Copy(file, Path.Combine(GetProgramDataPathString(), fileName), true);
                }
            }
        }

        /// <summary>
        /// Delete ACPI tables from Temp
        /// </summary>
        public static void DeleteAcpiFilesFromTemp(string fileNameToRemove)
        {

            // Gated on the same data-folder check as the copy, although the files removed live in
            // the current working directory, not in the data folder.
            if (!HasProgramDataFolder)
            {
                return;
            }

            var files = Directory.GetFiles(@".\");

            foreach (var file in files)
            {
                var fileName = Path.GetFileName(file);
                // Same prefix rule as the copy, so calling this after CopyAcpiFilestoProgramData
                // with the same prefix leaves the files only in the data folder.
                if ((fileName != null) && fileName.ToLower().StartsWith(fileNameToRemove.ToLower()))
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Delete existing ACPI files before each run
        /// </summary>
        public static void DeleteExistingAcpiFiles()
        {
            // Clears the previous run's tables and text output, so GetNamespaceArguments does not
            // pick up stale table files.
            var currentDirFiles = Directory.GetFiles(".");

            foreach (var currentDirFile in currentDirFiles)
            {
                var currentDirFileName = Path.GetFileName(currentDirFile);
                // The ssdt and dsdt prefixes match in any case and with any extension, but the
                // text file name must match exactly, case included.
                if (currentDirFileName != null && (currentDirFileName.ToLower().StartsWith("ssdt") || currentDirFileName.ToLower().StartsWith("dsdt") || currentDirFileName.Equals("AcpiNamespaceTablesData.txt")))
                {
                    File.Delete(currentDirFile);
                }
            }

            // Directory.GetFiles throws if the data folder does not exist, and nothing here
            // catches that.
            if (HasProgramDataFolder)
            {
                var programDataDirFiles = Directory.GetFiles(GetProgramDataPathString());

                foreach (var programDataDirFile in programDataDirFiles)
                {
                    var programDataDirFileName = Path.GetFileName(programDataDirFile);
                    if (programDataDirFileName != null && (programDataDirFileName.ToLower().StartsWith("ssdt") || programDataDirFileName.ToLower().StartsWith("dsdt") || programDataDirFileName.Equals("AcpiNamespaceTablesData.txt")))
                    {
                        File.Delete(programDataDirFile);
                    }
                }
            }
        }

        #endregion File Copy and Delete Methods

        #region Create ACPINamespace.txt File

        /// <summary>
        /// Get Namespace ACPI Data
        /// </summary>
        /// BugId - 142670: Intel® UVT: uvt_wizard error after last update related to "Program Data/Intel/Ultrabook(TM) Verification Tool/ACPI Tables" path
        public static void GetNamespaceAcpiDataFile()
        {
            // Shell execute must be off for standard output to be redirected and captured.
            var process = new Process
            {
                StartInfo = { FileName = @".\acpiexec.exe", UseShellExecute = false, CreateNoWindow = true, RedirectStandardInput = true, RedirectStandardOutput = true }
            };

            // The arguments are built at call time, so the table files must already be in the
            // current directory.
            process.StartInfo.Arguments = GetNamespaceArguments();

            // Creates or truncates the output file in the current directory, the same file that
            // CreateNamespaceFile later parses.
            using (var outputFile = new StreamWriter(@".\AcpiNamespaceTablesData.txt"))
            {
                using (process = Process.Start(process.StartInfo))
                {
                    if (process != null)
                    {
                        using (var streamReader = process.StandardOutput)
                        {
                            // The output is read while waiting, which keeps the child from blocking
                            // on a full pipe; the read ends when the tool's output stream closes.
                            var output = streamReader.ReadToEndAsync();

                            // The tool gets five seconds. If it is still running, for example held
                            // open by error reporting, it is killed together with the first process
                            // named WerFault, and the output captured so far goes to the file.
                            process.WaitForExit(5000);
                            if (!process.HasExited)
                            {
                                Logger.Write("ACPI Namespace creation failed", THIS_MODULE, 1);

                                // change the process state to failure and kill the task
                                process.Kill();
                                KillProcess("WerFault");
                            }
                            outputFile.WriteLine(output.Result);
                            outputFile.Close();
                        }
                    }
                }
            }
        }

        #endregion Create ACPINamespace.txt File

        #region PVT Version Methods/Property

        /// <summary>
        /// Get Name of Wizard
        /// </summary>
        public static string WizardName()
        {
            // Returns the full path of this assembly's file, so the tool checks below match
            // substrings anywhere in that path, folder names included, case-sensitively.
            return Assembly.GetExecutingAssembly().Location;
        }

        /// <summary>
        /// Boolean Property for ACPI data needed
        /// </summary>
        public static bool IsSupportedWizard
        {
            get
            {
                // OQMT counts as supported here but not in HasProgramDataFolder, so for it the
                // copy and delete helpers return early.
                return WizardName().Contains("UVT") || WizardName().Contains("BVT") || WizardName().Contains("EVT") || WizardName().Contains("TVT") || WizardName().Contains("OQMT");
            }
        }

        /// <summary>
        /// Boolean Property for Technology supporting Program Data folder location
        /// </summary>
        public static bool HasProgramDataFolder
        {
            get
            {
                return WizardName().Contains("UVT") || WizardName().Contains("EVT") || WizardName().Contains("BVT") || WizardName().Contains("TVT");
            }
        }

        /// <summary>
        /// Program Data folder location
        /// </summary>
        /// BugId - 142670: Intel® UVT: uvt_wizard error after last update related to "Program Data/Intel/Ultrabook(TM) Verification Tool/ACPI Tables" path - Reopened
        public static string GetProgramDataPathString()
        {
            // The checks run in order, and "UBVT" must come before "BVT" because any path
            // containing UBVT also contains BVT. Matches end with a separator; a path matching
            // none returns the bare common data folder with no trailing separator.
            var path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var wizard = WizardName();

            if (wizard.Contains("UBVT") || wizard.Contains("UVT"))
            {
                path += "\\Intel\\Ultrabook(TM) Verification Tool\\";
            }
            else if (wizard.Contains("BVT"))
            {
                path += "\\Intel\\Intel(R) Brand Verification Tool\\";
            }
            else if (wizard.Contains("TVT"))
            {
                path += "\\Intel\\Intel(R) Technology Verification Tool\\";
            }
            else if (wizard.Contains("EVT"))
            {
                path += "\\Intel\\Intel(R) Embedded Verification Tool\\";
            }

            return path;
        }

        #endregion PVT Version Methods/Property

        #region String Helper Methods

        /// <summary>
        /// Returns one string that is a substring of the given string with another character inserted in the place of the character at the given index.
        /// <param name="input">The input string</param>
        /// <param name="index">The index for the char to be replaced.</param>
        /// <param name="newChar">The new char that will be inserted.</param>
        /// </summary>
        public static string StringReplaceAt(string input, int index, char newChar)
        {
            // Only null is checked. An index outside the string throws IndexOutOfRangeException
            // from the array write, including index 0 on an empty string.
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            var chars = input.ToCharArray();
            chars[index] = newChar;
            return new string(chars);
        }

        /// <summary>
        /// Convert EISAID ID to ASCII value
        /// </summary>
        private static string GetAscii(string value)
        {
            if (!BitConverter.IsLittleEndian)
            {
                var carr = value.ToCharArray();
                Array.Reverse(carr);
                value = new string(carr);
            }

            // Keeps the last eight characters, dropping any prefix such as "0x". Input shorter
            // than eight characters makes Substring throw, and CreateNamespaceFile's catch logs
            // that.
            value = value.Substring(value.Length - 8, 8);

            // Eight hex digits are read as a 32-bit two's complement value, so values above
            // 7FFFFFFF become negative without overflow. On little-endian hardware GetBytes puts
            // the lowest byte first.
            var bytes = BitConverter.GetBytes(Convert.ToInt32(value, 16));

            var byte0 = bytes[0];
            var byte1 = bytes[1];
            var byte2 = bytes[2];
            var byte3 = bytes[3];
            // The first two bytes hold three 5-bit letters, each offset by 0x40 so that 1 maps to
            // 'A'; the last two bytes are printed as hex. Example: "12342104" gives bytes 04 21 34
            // 12. char1 = (0x04 & 0x7C) >> 2 = 1, giving 'A'; char2 = 0 + ((0x21 & 0xE0) >> 5) =
            // 1, giving 'A'; char3 = 0x21 & 0x1F = 1, giving 'A'. The result is "AAA3412".
            var char1 = (char)(((byte0 & 0x7C) >> 2) + 0x40);
            var char2 = (char)(((byte0 & 0x03) << 3) + ((byte1 & 0xE0) >> 5) + 0x40);
            var char3 = (char)((byte1 & 0x1F) + 0x40);
            var hex4 = byte2.ToString("X2");
            var hex5 = byte3.ToString("X2");

            return char1.ToString(CultureInfo.InvariantCulture) + char2.ToString(CultureInfo.InvariantCulture) + char3.ToString(CultureInfo.InvariantCulture) + hex4 + hex5;
        }

        #endregion String Helper Methods

        #region Get and Set Acpi Namespace Data

        /// <summary>
        /// Get the occurance count for a given device or scope in the ACPI namespace table
        /// </summary>
        public static int GetAcpiDeviceCount(string name, string nameSpace, string hIdString, string cIdString, string hIdInt, string hIdEisaId, string cIdInt, string cIdEisaId, string uniqueId)
        {
            try
            {
                // Every parameter is an optional filter, where empty means any value. At least one
                // must be set, and a device counts only if all set filters match.
                if (string.IsNullOrEmpty(name)
                 && string.IsNullOrEmpty(nameSpace)
                 && string.IsNullOrEmpty(hIdString)
                 && string.IsNullOrEmpty(cIdString)
                 && string.IsNullOrEmpty(hIdInt)
                 && string.IsNullOrEmpty(hIdEisaId)
                 && string.IsNullOrEmpty(cIdInt)
                 && string.IsNullOrEmpty(cIdEisaId)
                 && string.IsNullOrEmpty(uniqueId))
                {
                    throw new Exception("All empty parameters were passed in for table lookup.");
                }

                // Only an empty list throws here. A catalog that was never loaded fails on this
                // line with NullReferenceException, and a null Devices or DeviceList fails in the
                // loop; in each case the catch below rethrows a generic exception.
                if (_acpiDevicelist.Devices != null && _acpiDevicelist.Devices.DeviceList != null && (_acpiDevicelist.Devices.DeviceList.Count == 0))
                {
                    throw new Exception("The ACPI namespace table was null or empty.");
                }

                // Integer filters and table integers both lose their leading '0' characters, so
                // "000A" and "0A" compare equal. An HID or CID filter made only of zeros trims to
                // empty and then matches every device; a zero unique id is kept as "0".
                var numberChar = new[] { '0' };

                string regName = string.Empty, regNamespace = string.Empty, regHId = string.Empty, regCid = string.Empty, regUId = string.Empty;
                var count = 0;

                if (!string.IsNullOrEmpty(nameSpace))
                {
                    // Names and namespaces pass through StripNamespace on both sides, so
                    // "\AB__.CD" finds a device stored as "\AB.CD". Stored namespaces begin with a
                    // backslash, so a namespace filter needs one too.
                    regNamespace = StripNamespace(nameSpace);
                }

                if (!string.IsNullOrEmpty(name))
                {
                    regName = StripNamespace(name);
                }

                if (!string.IsNullOrEmpty(hIdInt))
                {
                    regHId = hIdInt.TrimStart(numberChar);
                }

                if (!string.IsNullOrEmpty(cIdInt))
                {
                    regCid = cIdInt.TrimStart(numberChar);
                }

                if (!string.IsNullOrEmpty(uniqueId))
                {
                    regUId = uniqueId.TrimStart(numberChar).Length > 0 ? uniqueId.TrimStart(numberChar) : "0";
                }

                // Each device's fields are normalized on every pass, and null fields stay empty
                // strings, so the Equals calls below never see null.
                foreach (Device device in _acpiDevicelist.Devices.DeviceList)
                {
                    string tableName = string.Empty, tableNamespace = string.Empty;
                    string hidString = string.Empty, cidString = string.Empty;
                    string hidInteger = string.Empty, hidEisaid = string.Empty;
                    string cidInteger = string.Empty, cidEisaid = string.Empty;
                    string uniqueInteger = string.Empty;

                    if (!string.IsNullOrEmpty(device.Name))
                    {
                        tableName = StripNamespace(device.Name);
                    }

                    if (!string.IsNullOrEmpty(device.NamespaceString))
                    {
                        tableNamespace = StripNamespace(device.NamespaceString);
                    }

                    if (!string.IsNullOrEmpty(device.HidString))
                    {
                        // Table strings are trimmed but the caller's string filters are compared
                        // as given, so surrounding spaces in a filter make it fail.
                        hidString = device.HidString.Trim();
                    }

                    if (!string.IsNullOrEmpty(device.CidString))
                    {
                        cidString = device.CidString.Trim();
                    }

                    if (!string.IsNullOrEmpty(device.HidInteger))
                    {
                        hidInteger = device.HidInteger.TrimStart(numberChar);
                    }

                    if (!string.IsNullOrEmpty(device.HidEisaid))
                    {
                        hidEisaid = device.HidEisaid.Trim();
                    }

                    if (!string.IsNullOrEmpty(device.CidInteger))
                    {
                        cidInteger = device.CidInteger.TrimStart(numberChar);
                    }

                    if (!string.IsNullOrEmpty(device.CidEisaid))
                    {
                        cidEisaid = device.CidEisaid.Trim();
                    }

                    if (!string.IsNullOrEmpty(device.UidInteger))
                    {
                        uniqueInteger = device.UidInteger.TrimStart(numberChar).Length > 0 ? device.UidInteger.TrimStart(numberChar) : "0";
                    }

                    // Every comparison ignores case, and each nested test passes when its filter
                    // is empty.
                    if (string.IsNullOrEmpty(regName) || tableName.Equals(regName, StringComparison.OrdinalIgnoreCase))
                    {
                        if (string.IsNullOrEmpty(regNamespace) || tableNamespace.Equals(regNamespace, StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.IsNullOrEmpty(hIdString) || hidString.Equals(hIdString, StringComparison.OrdinalIgnoreCase))
                            {
                                if (string.IsNullOrEmpty(cIdString) || cidString.Equals(cIdString, StringComparison.OrdinalIgnoreCase))
                                {
                                    if (string.IsNullOrEmpty(regHId) || hidInteger.Equals(regHId, StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (string.IsNullOrEmpty(hIdEisaId) || hidEisaid.Equals(hIdEisaId, StringComparison.OrdinalIgnoreCase))
                                        {
                                            if (string.IsNullOrEmpty(regCid) || cidInteger.Equals(regCid, StringComparison.OrdinalIgnoreCase))
                                            {
                                                if (string.IsNullOrEmpty(cIdEisaId) || cidEisaid.Equals(cIdEisaId, StringComparison.OrdinalIgnoreCase))
                                                {
                                                    if (string.IsNullOrEmpty(regUId) || uniqueInteger.Equals(regUId, StringComparison.OrdinalIgnoreCase))
                                                    {
                                                        count++;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return count;
            }
            catch (Exception ex)
            {
                Logger.Write(string.Format("Unable to search through ACPI namespace table. Exception:" + ex.Message), THIS_MODULE, 1);
                // The original exception is logged but not attached, so callers get only this
                // generic message.
                throw new Exception("Unable to search through ACPI namespace table.");
            }
        }

        /// <summary>
        /// Advisor method for retrieving ACPI namespace table
        /// </summary>
        public static AcpiNamespaceInfo GetAcpiNamespaceData()
        {
            // Returns the shared instance itself, which is null until a catalog is parsed or set.
            // Changes a caller makes to it affect later counts.
            return _acpiDevicelist;
        }

        /// <summary>
        /// PVT Advisor helper method to load table for simulation
        /// </summary>
        public static void SetAcpiNamespaceData(AcpiNamespaceInfo acpiDevicelist)
        {
            try
            {
                // Replaces the shared catalog wholesale, so later counts search the given object
                // instead of the parsed table.
                _acpiDevicelist = acpiDevicelist;
            }
            catch (Exception ex)
            {
                Logger.Write(string.Format("Unable assign ACPI namespace table for simulation. Exception:" + ex.Message), THIS_MODULE, 1);
            }
        }

        /// <summary>
        /// ADVISOR method for setting ACPI namespace simulation state
        /// </summary>
        public static void SetAcpiNamespaceSimulationState(bool value)
        {
            try
            {
                // With no catalog loaded this throws NullReferenceException, which is logged and
                // swallowed, so the flag is not set.
                _acpiDevicelist.SystemInfo.Simulated = value;
            }
            catch (Exception ex)
            {
                Logger.Write(string.Format("Unable assign ACPI namespace simulation state. Exception:" + ex.Message), THIS_MODULE, 1);
            }
        }

        #endregion Get and Set Acpi Namespace Data
        #region Serializable Classes
        /// <summary>
        /// AcpiDevice class to store details of a Device and its properties in the namespace
        /// </summary>
        [XmlRoot("AcpiNamespaceInfo", IsNullable = false)]
        public class AcpiNamespaceInfo
    {
        /// <summary>
        /// System Information
        /// </summary>
        [XmlElement("SystemInfo", typeof(SystemInfo))]
        public SystemInfo SystemInfo;

        /// <summary>
        /// Table Information
        /// </summary>
        [XmlElement("TableInfo", typeof(TableInfo))]
        public TableInfo TableInfoList;

        /// <summary>
        /// List of devices
        /// </summary>
        [XmlElement("Devices", typeof(Devices))]
        public Devices Devices;
    }

    /// <summary>
    /// Class to contain list of devices
    /// </summary>
    public class Devices
    {
        /// <summary>
        /// For an ArrayList, XmlSerializer writes each item as its own Device element directly
        /// under Devices, with no extra wrapper element.
        /// </summary>
        [XmlElement("Device", typeof(Device))]
        public ArrayList DeviceList;

        /// <summary>
        /// The parameterless constructor is the one XmlSerializer uses, and CreateNamespaceFile
        /// relies on it for an empty, non-null list.
        /// </summary>
        public Devices()
        {
            DeviceList = new ArrayList();
        }

        /// <summary>
        /// Keeps the caller's list object rather than a copy.
        /// </summary>
        public Devices(ArrayList devices)
        {
            DeviceList = devices;
        }
    }

    /// <summary>
    /// AcpiDevice class to store details of a Device and its properties in the namespace
    /// </summary>
    public class Device
    {
        /// <summary>
        /// Device Name in namespace
        /// </summary>
        [XmlAttribute("Name")]
        public string Name;

        /// <summary>
        /// Device namespace
        /// </summary>
        [XmlAttribute("Namespace")]
        public string NamespaceString;

        /// <summary>
        /// Device HID String
        /// </summary>
        [XmlAttribute("HID_String")]
        public string HidString;

        /// <summary>
        /// Device CID String
        /// </summary>
        [XmlAttribute("CID_String")]
        public string CidString;

        /// <summary>
        /// Device HID Integer
        /// </summary>
        [XmlAttribute("HID_Integer")]
        public string HidInteger;

        /// <summary>
        /// Device HID Integer EISAID
        /// </summary>
        [XmlAttribute("HID_EISAID")]
        public string HidEisaid;

        /// <summary>
        /// Device CID Integer
        /// </summary>
        [XmlAttribute("CID_Integer")]
        public string CidInteger;

        /// <summary>
        /// Device CID Integer EISAID
        /// </summary>
        [XmlAttribute("CID_EISAID")]
        public string CidEisaid;

        /// <summary>
        /// Device UID Integer
        /// </summary>
        [XmlAttribute("UID_Integer")]
        public string UidInteger;
    }

    /// <summary>
    /// System class to store PVT version and acpi exec version information
    /// </summary>
    public class SystemInfo
    {
        /// <summary>
        /// PVT Version
        /// </summary>
        [XmlAttribute("PVTVersion")]
        public string PvtVersion;

        /// <summary>
        /// ACPI Exec version
        /// </summary>
        [XmlAttribute("ACPIExecVersion")]
        public string AcpiExecVersion;

        /// <summary>
        /// Execution Date
        /// </summary>
        [XmlAttribute("Date")]
        public string Date;

        /// <summary>
        /// System Name
        /// </summary>
        [XmlAttribute("System")]
        public string System;

        /// <summary>
        /// ADVISOR namespace table simulation state variable
        /// </summary>
        [XmlAttribute("Simulated")]
        public bool Simulated;

        public SystemInfo()
        {
            // GetEntryAssembly can return null, for example when called from unmanaged code; the
            // null-conditional then leaves PvtVersion null.
            PvtVersion = Assembly.GetEntryAssembly()?.GetName().Version.ToString();
            AcpiExecVersion = "";
            // Local time is formatted with en-US rules, so the text does not vary with the
            // machine's culture.
            Date = DateTime.Now.ToString(new CultureInfo("en-US"));
            System = Environment.MachineName;
            Simulated = false;
        }
    }

    /// <summary>
    /// One table entry: its name and whether its binary file was produced. The empty constructor
    /// exists for XmlSerializer.
    /// </summary>
    public class Table
    {
        [XmlAttribute("TableName")]
        public string TableName;
        [XmlAttribute("BinaryFileCreated")]
        public bool BinaryFileCreated;

        public Table()
        {
        }

        public Table(string tableName, bool binaryFileCreated)
        {
            TableName = tableName;
            BinaryFileCreated = binaryFileCreated;
        }
    }
    /// <summary>
    /// Holds the caller's table list, which CreateNamespaceFile passes through unchanged. The
    /// parameterless constructor leaves TableList null.
    /// </summary>
    public class TableInfo
    {
        /// <summary>
        /// Each list item is written as its own Table element.
        /// </summary>
        [XmlElement("Table", typeof(Table))]
        public ArrayList TableList;

        public TableInfo()
        {
        }

        public TableInfo(ArrayList tableList)
        {
            TableList = tableList;
        }
    }
    #endregion Serializable Classes
    }
}
