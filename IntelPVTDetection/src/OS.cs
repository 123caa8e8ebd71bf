/*
 * Reads operating system, disk drive, connectivity service and benchmark result file facts through
 * read-only properties of a lazily created singleton. Each property carries a PvtAttribute path
 * such as /OS/OSName, so callers can look values up by path. Most values pass straight through
 * from DetectionEngine APIs, and disk models and sizes come from WMI Win32_DiskDrive queries. The
 * connectivity checks combine registry lookups, a service lookup and device hardware-ID matching,
 * while the two result file properties load an XML file and query it with XPath from a location
 * chosen by IsOqmt. Nothing is cached, so every read queries the system again.
 */
namespace Intel.PVT.Detection
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Principal;
    using System.Text.RegularExpressions;
    using System.Management;
    using System.Security;
    using System.Security.AccessControl;
    using System.ServiceProcess;
    using System.Xml;
    using System.Xml.XPath;
    using System.IO;

    using Microsoft.Practices.EnterpriseLibrary.Logging;
    using Microsoft.Win32;
    using System.Diagnostics;

    using Intel.PVT.Common;
    using Intel.PVT.Common.Exceptions;
    using Intel.PVT.Detection.Resources;
    using Intel.PVT.Detection.Chuck;
    using Intel.PVT.Detection.Chuck.Platform;
    using Intel.PVT.Detection.Platform.PlatformLib;

    /// <summary>
    /// Handles all information requests related to the operating system
    /// </summary>
    public class OS
    {
        /// <summary>
        /// Set by both constructors: the private one uses the shared PlatformLib.Instance, and the
        /// internal one uses whatever IPlatformLib it is given.
        /// </summary>
        private readonly IPlatformLib _platformLib;

        #region Singleton Implementation
        /// <summary>
        /// Lock object that keeps construction of _instance to one thread at a time.
        /// </summary>
        private static object syncRoot = new object();
        private static OS _instance = null;


        private OS()
        {
            this._platformLib = PlatformLib.Instance;

        }
        #endregion

        /// <summary>
        /// Besides taking the given platform library, this constructor replaces the "en-US" field
        /// initializer with the current culture's IETF tag, for example "fr-FR". Instances from the
        /// private constructor keep "en-US".
        /// </summary>
        internal OS(IPlatformLib platformLib)
        {
            this._platformLib = platformLib;
            this._langFolder = System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag;
        }

        #region Properties

        public static OS Instance
        {
            get
            {
                // Double-checked creation: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from each building an
                // instance.
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                            _instance = new OS();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Returns the computer name.
        /// </summary>
        [PvtAttribute("/OS/ComputerName", "Returns system's computer name")]
        public string ComputerName
        {
            get
            {
                return DetectionEngine.OsInfoApi.GetComputerName();
            }
        }


        /// <summary>
        /// Gets string representing the OS version
        /// </summary>
        [PvtAttribute("/OS/OSVersion", "Returns a BVT defined OS version string")]
        public string OsVersion
        {
            get
            {
                return DetectionEngine.SoftwareVersionApi.GetOsVersion().Version;
            }
        }

        [PvtAttribute("/OS/DrivesModel", "Returns a BVT defined OS version string")]
        public List<string> DrivesModel
        {
            get
            {
                var ret = new List<string>();

                // Win32_DiskDrive yields one object per physical disk drive.
                SelectQuery query = new SelectQuery("Win32_DiskDrive");

                using (ManagementObjectCollection drives = GetWMIMgmtObject(CIMV2_NAMESPACE, query))
                foreach (ManagementObject info in drives)
                using (info)
                {
                    // Drives whose Model is null are skipped, so this list can hold fewer entries
                    // than there are drives.
                    if (info.Properties["Model"].Value != null)
                    {
                        ret.Add(info.Properties["Model"].Value.ToString());
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Bytes in one mebibyte (1024 × 1024).
        /// </summary>
        const ulong MEGABYTES = 1048576;
        private ulong BytesToMegabytes(ulong bytes)
        {
            // Integer division truncates, so 3,145,727 bytes gives 2, not 3.
            return bytes/MEGABYTES;
        }

        [PvtAttribute("/OS/DrivesSize", "Returns a BVT defined OS version string")]
        public List<ulong> DrivesSize
        {
            get
            {
                var ret = new List<ulong>();
                SelectQuery query = new SelectQuery("Win32_DiskDrive");

                using (ManagementObjectCollection drives = GetWMIMgmtObject(CIMV2_NAMESPACE, query))
                foreach (ManagementObject info in drives)
                using (info)
                {
                    ulong size;
                    // A null or non-numeric Size is skipped. DrivesModel filters on its own
                    // property, so the same index in the two lists need not refer to the same
                    // drive.
                    if (info.Properties["Size"].Value != null
                            && ulong.TryParse(info.Properties["Size"].Value.ToString(), out size))
                    {
                        ret.Add(BytesToMegabytes(size));
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Gets the name of the OS installed on this system
        /// </summary>
        [PvtAttribute("/OS/OSName", "Returns a BVT defined OS version string")]
        public string OsName
        {
            get
            {
                try
                {
                    // Names that contain the preview marker get a "Windows 10 " prefix, so
                    // "Microsoft Windows Technical Preview" becomes "Windows 10 Microsoft Windows
                    // Technical Preview". GetOsName is called again in each branch.
                    if (DetectionEngine.OsInfoApi.GetOsName().Contains("Microsoft Windows Technical Preview"))
                    {
                        return "Windows 10 " + DetectionEngine.OsInfoApi.GetOsName();
                    }
                    else
                    {
                        return DetectionEngine.OsInfoApi.GetOsName();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is logged under the THIS_MODULE category with priority 1, and
                    // the property returns null instead of throwing.
                    Logger.Write("An error occurred while getting OS info: " + ex.Message, THIS_MODULE, 1);
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the OS Language
        /// </summary>
        [PvtAttribute("/OS/OSLanguage", "Returns a BVT defined OS version string")]
        public string OsLanguage
        {
            get
            {
                return DetectionEngine.OsInfoApi.GetOsLanguage();
            }
        }

        private readonly String _langFolder = "en-US";
        /// <summary>
        /// Gets the OS bit size
        /// </summary>
        [PvtAttribute("/OS/OSBitSize", "Returns a BVT defined OS version string")]
        public string OsBitSize
        {
            get
            {
                return DetectionEngine.OsInfoApi.GetOsBitSize();
            }
        }

        [PvtAttribute("/OS/OSBuildNumber", "Returns a OS Build number string")]
        public string OsBuildNumber
        {
            get
            {
                return DetectionEngine.SoftwareVersionApi.GetOsBuildVersion().Version;
            }
        }

        /// <summary>
        /// Gets the OS Major Version updated version number
        /// </summary>
        [PvtAttribute("/OS/ServicePack", "Returns the OS Service Pack information defined in the .NET Environemnt class")]
        public ulong ServicePackVersion
        {
            get
            {
                // The reported Version goes through Convert.ToUInt64, so a value that cannot be
                // read as a non-negative integer throws instead of returning.
                return Convert.ToUInt64(DetectionEngine.SoftwareVersionApi.GetOsServicePackVersion().Version);
            }
        }


        [PvtAttribute("/OS/ISCTServiceRunning", "Returns true if the Intel SmartConnect service is running, false otherwise.")]
        public bool IntelSmartConnectServiceRunning
        {
            get
            {
                ServiceController service = PlatformService.FindService(INTEL_SMARTCONNECT_SERVICE_NAME,
                        PlatformService.ServiceType.Win32Service);

                // True only when the service exists and is Running. Stopped, paused or pending
                // states, and a missing service, all give false.
                if ((service != null) && (service.Status == ServiceControllerStatus.Running))
                {
                    return true;
                }

                return false;
            }
        }

        private const String INTEL_SMARTCONNECT_SERVICE_NAME = "ISCTAgent";

        [PvtAttribute("/OS/ISCTDriverPresent", "Returns true if the Intel SmartConnect driver is present, false otherwise.")]
        public bool IntelSmartConnectDriverPresent
        {
            get
            {
                // True when at least one device reports a hardware ID that matches
                // INTEL_SMARTCONNECT_HWID.
                var smartConnectDevices = Platform.PlatformLib.SetupDi.Device.GetDevicesMatchingHwId(INTEL_SMARTCONNECT_HWID);
                if (smartConnectDevices.Count > 0)
                {
                    return true;
                }

                return false;
            }
        }

        private const String INTEL_SMARTCONNECT_HWID = "INT33A0";

        [PvtAttribute("/OS/ISCTRegistryKeyPresent", "Returns true if the Intel SmartConnect registery entry exists, false otherwise.")]
        public bool IntelSmartConnectRegistryKeyPresent
        {
            get
            {
                // This registry key is updated during the 1st time that the Intel SmartConnect service runs after the installation
                // has been completed.
                return RegistryServices.CheckKeyExists(
                    RegistryServices.HKEY_LOCAL_MACHINE,
                    SMART_CONNECT_ALWAYS_UPDATED_REG_PATH);
            }
        }

        [PvtAttribute("/OS/ISCTS3SleepDuration", "Returns the Intel SmartConnect S3SleepDurationSeconds entry value in the registry, throws an exception if it does not exist")]
        public ulong IntelSmartConnectS3SleepDuration
        {
            get
            {
                // The base key has to exist, but the value is first read from the OEM subkey and
                // only then from the Always Updated subkey.
                if (RegistryServices.CheckKeyExists(RegistryServices.HKEY_LOCAL_MACHINE, SMART_CONNECT_REG_PATH))
                {
                    int? value = RegistryServices.GetRegKeyValueInt32(
                        RegistryServices.HKEY_LOCAL_MACHINE,
                        SMART_CONNECT_OEM_PATH,
                        SMART_CONNECT_WAKE_UP_INTERVAL);

                    // The OEM subkey had no readable value, so fall back to the Always Updated
                    // subkey if that key exists.
                    if (!value.HasValue)
                    {
                        // try to check to see if it is in the Always updated registery entry
                        if (RegistryServices.CheckKeyExists(RegistryServices.HKEY_LOCAL_MACHINE, SMART_CONNECT_ALWAYS_UPDATED_REG_PATH))
                        {
                            value = RegistryServices.GetRegKeyValueInt32(
                                                                        RegistryServices.HKEY_LOCAL_MACHINE,
                                                                        SMART_CONNECT_ALWAYS_UPDATED_REG_PATH,
                                                                        SMART_CONNECT_WAKE_UP_INTERVAL);

                            if (!value.HasValue)
                            {
                                // The Always Updated key exists but holds no value, so the fixed
                                // value 900 is returned instead of failing.
                                return 900; //add this as default for the iteration 6
                            }

                            // Convert.ToUInt64 receives the boxed int, so a negative registry
                            // value throws OverflowException.
                            return Convert.ToUInt64(value);
                        }
                        // Reached when the OEM value is missing and the Always Updated key does
                        // not exist either.
                        throw new TestFailureException(TestFailures.SmartConnectAlwaysUpdateDoesNotExists);
                    }

                    return Convert.ToUInt64(value);
                }
                else
                {
                    // A missing base key reports the same failure code as a missing Always Updated
                    // key.
                    throw new TestFailureException(TestFailures.SmartConnectAlwaysUpdateDoesNotExists);
                }
            }
        }

        private const String SMART_CONNECT_REG_PATH = "Software\\Intel\\Intel Smart Connect Technology";
        private const String SMART_CONNECT_ALWAYS_UPDATED_REG_PATH = "Software\\Intel\\Intel Smart Connect Technology\\Always Updated";
        private const String SMART_CONNECT_OEM_PATH = "Software\\Intel\\Intel Smart Connect Technology\\OEM";
        private const String SMART_CONNECT_WAKE_UP_INTERVAL = "S3SleepDurationSeconds";

        [PvtAttribute("/OS/IsCCFPresent", "Checks to see whether CCF is present")]
        public bool IsCcfPresent
        {
            get
            {
                // Both the registry key and the service have to exist. The service's running state
                // is not checked.
                if (RegistryServices.CheckKeyExists(RegistryServices.HKEY_LOCAL_MACHINE, CCFRegistryPath))
                {
                    // Registry key exists - check if the service exists.
                    ServiceController service = PlatformService.FindService(
                        CCF_SERVICE_NAME,
                        PlatformService.ServiceType.Win32Service);

                    if (service != null)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        private const String CCF_SERVICE_NAME = "STCServ";
        private const String CCFRegistryPath = @"SOFTWARE\Classes\Installer\Dependencies\{CC271E78-C6BD-4842-95BB-F5E09BA8A176}";


        #region Private Helper Methods
        #region DRIVE_SSD

        /// <summary>
        /// Runs the query in the given WMI namespace. The searcher is disposed once Get has
        /// returned the collection.
        /// </summary>
        private ManagementObjectCollection GetWMIMgmtObject(string wmiNamespace, SelectQuery query)
        {
            ManagementObjectCollection queryCollection = null;
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(new ManagementScope(wmiNamespace), query))
            {
                queryCollection = searcher.Get();
            }
            return queryCollection;
        }

        #endregion

        /// <summary>
        /// DTDs are ignored and XmlResolver is null, so no external resources are fetched.
        /// XPathDocument reads the whole file before the reader closes, and malformed XML throws
        /// XmlException to the caller.
        /// </summary>
        private static XPathDocument LoadResultDocument(string path)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(path, settings))
            {
                return new XPathDocument(reader);
            }
        }

        #region OTHER GET LOGIC

        const string THIS_MODULE = "OS.CS";
        const string CIMV2_NAMESPACE = @"root\cimv2";


        [PvtAttribute("/OS/MobileMark12_EmulatedOSVersion", "Gets the OS version on the Mobile Mark 12 result file, else returns 'No OS' the the file is not found or the version is not reported")]
        public string MM12_OSVersion
        {
            get
            {

                // Three outcomes: the version text, "No OS" when the file has no usable entry, or
                // noMMFileMessageString when the file does not exist.
                string outString = "No OS";
                string noMMFileMessageString = "No File attached or MM12.xml file empty";

                string MM12FilePath;
                string infoStorePath;
                // Under the OQM tool the attachment location comes from Utilities. Otherwise a
                // fixed relative path is combined with the common application data folder.
                if (IsOqmt())
                {
                    MM12FilePath = Path.Combine(Utilities.GetMobileMarkAttachementLocation(), "Attachments\\MM12.xml");
                    infoStorePath = MM12FilePath;
                }
                else
                {
                    MM12FilePath = @"Intel\Ultrabook(TM) Verification Tool\Attachments\MM12.xml";
                    infoStorePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), MM12FilePath);
                }

                // A missing file goes straight to the final return of noMMFileMessageString.
                if (File.Exists(infoStorePath))
                {
                    XPathDocument doc = LoadResultDocument(infoStorePath);
                    if (doc != null)
                    {
                        XPathNavigator nav = doc.CreateNavigator();

                        XmlNamespaceManager nsmgr = new XmlNamespaceManager(nav.NameTable);

                        nsmgr.AddNamespace("mm12", "http://www.bapco.com");

                        // Takes the first match in document order under a Windows-named item on
                        // the Operating System page. The two Property values have equal standing,
                        // so whichever comes first wins.
                        XPathNodeIterator nodeIterator = nav.Select("/mm12:results/mm12:data/mm12:sysinfo/mm12:report/mm12:software/mm12:page[@Title = 'Operating System']/mm12:item[contains(@Property,'Windows')]/mm12:item[@Property = 'Emulated Operating System' or @Property = 'Name']", nsmgr);

                        if (nodeIterator.MoveNext())
                        {
                            // GetAttribute returns an empty string when the attribute is absent,
                            // so a missing Value and an empty one both give "No OS".
                            string tempStr = nodeIterator.Current.GetAttribute("Value", "");

                            if (!tempStr.Equals(""))
                            {
                                return tempStr;
                            }
                            else
                            {
                                return outString;
                            }
                        }
                        else
                        {
                            return outString;
                        }
                    }
                }
                return noMMFileMessageString;
            }
        }

        [PvtAttribute("/OS/MobileMark14_EmulatedOSVersion", "Gets the OS version on the Mobile Mark 14 result file, else returns 'No OS' the the file is not found or the version is not reported")]
        public string MM14_OSVersion
        {
            get
            {

                string outString = "No OS";
                string noMMFileMessageString = "No File attached or MM14.xml file empty";

                string MM14FilePath;
                string infoStorePath;
                if (IsOqmt())
                {
                    MM14FilePath = Path.Combine(Utilities.GetMobileMarkAttachementLocation(), "Attachments\\MM14.xml");
                    infoStorePath = MM14FilePath;
                }
                else
                {
                    MM14FilePath = @"Intel\Ultrabook(TM) Verification Tool\Attachments\MM14.xml";
                    infoStorePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), MM14FilePath);
                }

                if (File.Exists(infoStorePath))
                {

                    XPathDocument doc = LoadResultDocument(infoStorePath);
                    if (doc != null)
                    {
                        XPathNavigator nav = doc.CreateNavigator();

                        XmlNamespaceManager nsmgr = new XmlNamespaceManager(nav.NameTable);

                        nsmgr.AddNamespace("mm14", "http://www.bapco.com");

                        // Selects the Windows item itself, because here the version is parsed from
                        // its Property text rather than from a child item.
                        XPathNodeIterator nodeIterator = nav.Select("/mm14:results/mm14:data/mm14:sysinfo/mm14:report/mm14:software/mm14:page[@Title = 'Operating System']/mm14:item[contains(@Property,'Windows')]", nsmgr);

                        if (nodeIterator.MoveNext())
                        {

                            string tempStr = nodeIterator.Current.GetAttribute("Property", "");

                            // The decimal form is tried first: "Windows 8.1" gives "Windows 8.1",
                            // "Microsoft Windows 10 Pro" gives "Windows 10", and "Windows XP" does
                            // not match.
                            Regex pattern = new Regex(@"Windows\s+(\d{1,2}\.\d|\d{1,2})", RegexOptions.IgnoreCase);
                            
                            string version = string.Empty;
                            
                            var m = pattern.Match(tempStr);
                            
                            if (m.Success)
                            {
                                // Group 0 is the whole match, so the returned text keeps the
                                // leading "Windows ".
                                version = m.Groups[0].Value;
                            }
                            
                            if (!string.IsNullOrEmpty(version))
                            {
                                return version;
                            }
                            else
                            {
                                return outString;
                            }

                        }
                        else
                        {
                            return outString;
                        }
                    }

                }
                return noMMFileMessageString;
            }
        }

        #endregion

        #endregion
        /// <summary>
        /// A case-sensitive, exact comparison of the host process's main module file name, against
        /// either of two names.
        /// </summary>
        private static bool IsOqmt()
        {
            return Process.GetCurrentProcess().MainModule.ModuleName == "OQMTool.exe" || Process.GetCurrentProcess().MainModule.ModuleName == "OQMTool.vshost.exe";
        }
        #endregion
    }
}
