/*
 * Probes the security parts of the platform, and each check returns true or else throws an
 * exception whose message gives the reason, so callers treat any exception as "not available".
 * IsDalEnabled tries registry values in turn, uses GetPathFromRegistry and
 * GetFolderFromRegistryValue to reduce each to a folder, and loads JHI.dll or JHI64.dll from the
 * first folder that holds a loadable copy; it falls back to the system folder and finally checks
 * that three exports exist. IsPtdEnabled checks the IPT dll the same way from a single registry
 * value. IsJhiRunning asks the service controller, and IsTlsEnabledInMe tests one bit of the
 * capability register that GetMeCapabilities reads from WMI. No state is kept between calls.
 */
using System.IO;
using System.Management;
using System.ServiceProcess;
using Intel.PVT.Detection.Driver.DriverLib;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System.Linq;
using System.Collections.Generic;
using System;
using System.Text;

namespace Intel.PVT.Detection.Platform.PlatformLib.Authenticate
{
    public class AuthenticateHw : IAuthenticateApi
    {
        /// <summary>
        /// Key path under HKEY_LOCAL_MACHINE whose FILELOCALE value names the folder holding the
        /// IPT WYS dll.
        /// </summary>
        private const string INTEL_IPT_REGISTRY = @"Software\Intel\Services\IPT";
        /// <summary>
        /// Expanded with environment variables and used only when the registry search leaves no dll
        /// path.
        /// </summary>
        private const string DAL_SERVICE_FALLBACK_LOCATION = @"%SystemRoot%\system32";
        private const string INTEL_JHI_SERVICE = "jhi_service";
        /// <summary>
        /// A single bit, 1 &lt;&lt; 18, of the ME EnabledCapabilities register.
        /// </summary>
        private const uint TLS_ENABLED_CAPABILITIES_MASK = 0x40000;
        private const string THIS_MODULE = "AuthenticateHw";

        // Check all these locations and find the first directory that has a jhi(64).dll file
        private readonly Dictionary<string, string> _dalRegistryLocations = new Dictionary<string, string>
        {
            { @"SYSTEM\CurrentControlSet\Services\jhi_service\Parameters", "FILELOCALE" },
            { @"SOFTWARE\Intel\Services\DAL", "FILELOCALE" },
            { @"SYSTEM\CurrentControlSet\Services\jhi_service", "ImagePath" },
            { @"SOFTWARE\WOW6432Node\Intel\Services\DAL", "FILELOCALE" }
        };


        /// <summary>
        /// Checks if DAL is enabled. The mxm v2 file tends to lie here, so we search
        /// all DAL reg locations until we find a directory that contains a DAL dll file,
        /// and return true if that dll can be loaded.
        /// </summary>
        /// <returns>True if DAL is available, otherwise an exception. Reasons are put in the log file</returns>
        public bool IsDalEnabled()
        {
            // After the loop, a non-empty dalPath means the last location examined got as far as
            // building a dll path; only an empty dalPath triggers the fallback below.
            string dalPath = null;
            IntPtr hLib = IntPtr.Zero;

            foreach (KeyValuePair<string, string> locationKvp in _dalRegistryLocations)
            {
                // Reset for each location, so a path built for an earlier location that failed
                // does not suppress the fallback.
                dalPath = null;
                string path = GetPathFromRegistry(locationKvp.Key, locationKvp.Value);
                Logger.Write(string.Format("Registry location [{0}] returns [{1}]", locationKvp, path), THIS_MODULE, (int)LogSeverity.VerboseDebug);
                // A missing registry value leaves path null, which makes
                // ExpandEnvironmentVariables throw; the catch logs it, and the null path is
                // skipped just below.
                try
                {
                    // Expand environment variables because some registry locations "like in jhi_service\ImagePath" aren't expanded when reading the registry
                    string expanded = Environment.ExpandEnvironmentVariables(path);
                    // Yields the folder itself, the folder of a file path, or null; the bitness
                    // argument is passed through.
                    path = GetFolderFromRegistryValue(expanded, Environment.Is64BitProcess);
                }
                catch (Exception ex)
                {
                    Logger.Write(string.Format("Exception getting Folder From Reg Val [{0}]", ex.InnerException), THIS_MODULE, (int)LogSeverity.Error);
                }

                if (string.IsNullOrEmpty(path))
                {
                    Logger.Write(string.Format("Registry location [{0}] returns [{1}]", locationKvp, path), THIS_MODULE, (int)LogSeverity.VerboseDebug);
                    continue;
                }

                // Retrieving the FILELOCALE directly from the registry doesn't give a list of directories, rather it pulls the JHI file path from the registry
                string dirName = "";
                // A path that does not exist, or that exists as a file rather than a folder, moves
                // on to the next registry location.
                if (!Directory.Exists(path))
                {
                    Logger.Write(string.Format("Directory [{0}] does NOT exist.", path), THIS_MODULE, (int)LogSeverity.Error);
                    continue;
                }
                FileAttributes attr = File.GetAttributes(path);
                if (attr.HasFlag(FileAttributes.Directory))
                {
                    Logger.Write(string.Format("File attributes say [{0}] is directory", path), THIS_MODULE, (int)LogSeverity.Error);
                    dirName = path;
                }
                else
                {
                    Logger.Write(string.Format("File attributes say [{0}] is NOT directory", path), THIS_MODULE, (int)LogSeverity.Error);
                    continue;
                }

                if (String.IsNullOrEmpty(dirName))
                {
                    Logger.Write(string.Format("[{0}] null or empty", dirName), THIS_MODULE, (int)LogSeverity.Error);
                    // we will still assume it's a directory path
                    dirName = path;
                } 
                try
                {
                    // The file name follows the bitness of this process, because a process can
                    // load only a dll of its own bitness.
                    dalPath = Path.Combine(Environment.ExpandEnvironmentVariables(dirName), Environment.Is64BitProcess ? "JHI64.dll" : "JHI.dll");
                }
                catch (Exception ex)
                {
                    Logger.Write(string.Format("Error combining dir [{0}] with JHI.dll or JHI64.dll [{1}]", dirName, ex.InnerException), THIS_MODULE, (int)LogSeverity.Error);
                }              
                // Validate the DAL installation
                if (File.Exists(dalPath))
                {
                    Logger.Write(string.Format("File [{0}] exists. Attempting to load", dalPath), THIS_MODULE, (int)LogSeverity.VerboseDebug);
                    //In this location, the JHI dll file exists and it can be loaded, so this is the dal location we'll use, for now.
                    hLib = Pinvoke.LoadLibrary(dalPath);
                    if (hLib != IntPtr.Zero)
                    {
                        Logger.Write(string.Format("Loading file [{0}] successful", dalPath), THIS_MODULE, (int)LogSeverity.VerboseDebug);
                        // Leaving the loop here keeps hLib loaded for the export check below.
                        break;
                    }
                    else
                    {
                        Logger.Write(string.Format("Loading file [{0}] UNSUCCESSFUL", dalPath), THIS_MODULE, (int)LogSeverity.Error);
                    }
                }
                else
                {
                    Logger.Write(string.Format("File [{0}] does NOT exist.", dalPath), THIS_MODULE, (int)LogSeverity.Error);
                }
                Logger.Write(string.Format("Registry location [{0}] returns [{1}]", locationKvp, path), THIS_MODULE, (int)LogSeverity.VerboseDebug);
            }

            //If nothing is returned from the registry then DAL is not installed, but we have a fallback location to try
            if (string.IsNullOrEmpty(dalPath))
            {
                Logger.Write(string.Format("No DAL registry locations found. Falling back on [{0}]", DAL_SERVICE_FALLBACK_LOCATION), THIS_MODULE, (int)LogSeverity.VerboseDebug);
                try
                {
                    // The fallback folder gets the same bitness-based file name as the registry
                    // folders.
                    dalPath = Path.Combine(Environment.ExpandEnvironmentVariables(DAL_SERVICE_FALLBACK_LOCATION), Environment.Is64BitProcess ? "JHI64.dll" : "JHI.dll");
                }
                catch (Exception ex)
                {
                    Logger.Write(string.Format("Error using fallback location: [{0}]", ex.InnerException), THIS_MODULE, (int)LogSeverity.VerboseDebug);
                    throw new Exception("DAL location not found");
                }
                if (!File.Exists(dalPath))
                {
                    Logger.Write(string.Format("File [{0}] does NOT exist.", dalPath), THIS_MODULE, (int)LogSeverity.Error);
                    throw new Exception("DAL location not found");
                }
                // A zero handle from this load is caught by the shared check that follows.
                hLib = Pinvoke.LoadLibrary(dalPath);
            }

            // Reached with a zero handle when no location loaded and the fallback also failed, or
            // when the last location's load failed.
            if (hLib == IntPtr.Zero)
            {
                throw new Exception("Could not load JHI.dll for DAL");
            }

            // The three exports are only looked up to prove this is a usable JHI library; none of
            // them is called.
            var fpInitFunction = Pinvoke.GetProcAddress(hLib, "JHI_Initialize");
            var fpDeinitFunction = Pinvoke.GetProcAddress(hLib, "JHI_Deinit");
            var fpGetVerFunction = Pinvoke.GetProcAddress(hLib, "JHI_GetVersionInfo");

            // The library is freed before the check so that the throw below does not leave it
            // loaded; the function pointers are compared to zero only and never called.
            Pinvoke.FreeLibrary(hLib);

            if ((fpInitFunction == IntPtr.Zero)
                || (fpDeinitFunction == IntPtr.Zero)
                || (fpGetVerFunction == IntPtr.Zero))
            {
                throw new Exception("Unable to find one of the necessary functions in DAL.");
            }

            return true;
        }

        /// <summary>
        /// Check if JHI service is running
        /// </summary>
        /// <returns>True if JHI is running, otherwise an exception</returns>
        public bool IsJhiRunning()
        {
            // Any failure, including an unknown service name, ends in an exception instead of a
            // false return.
            try
            {
                // ServiceController is bound by service name; reading Status throws
                // InvalidOperationException when no service of that name exists.
                using (var jhiService = new ServiceController(INTEL_JHI_SERVICE))
                {
                    ServiceControllerStatus status = jhiService.Status;
                    if (status == ServiceControllerStatus.Running)
                    {
                        return true;
                    }

                    throw new Exception(string.Format("JHI is not running. Status = [{0}]", jhiService.Status));
                }
            }
            catch
            {
                throw new Exception("JHI is not installed.");
            }

        }

        /// <summary>
        /// Check if Intel Platform Trust Technology service is enabled
        /// </summary>
        /// <returns>True/False</returns>
        public bool IsPtdEnabled()
        {
            //First: Read IPT WYS EXT dll NAME and LOCATION from the registry
            string iptLib = GetIptLocation();

            // GetIptLocation returns null when the FILELOCALE value is missing or empty.
            if (null == iptLib)
            {
                throw new Exception("IPT location was not found in the registry.");
            }

            //Second: try to load IPT dll from path specified
            IntPtr hLib = Pinvoke.LoadLibrary(iptLib);
            // Same pattern as the DAL check: load, look up the exports, free, then judge.
            if (hLib == IntPtr.Zero)
            {
                throw new Exception("Could not load IPT dll.");
            }

            //Third: get the function pointers of the initialize and deinitialize
            IntPtr fpInitFunction = Pinvoke.GetProcAddress(hLib, "WYSInit");
            IntPtr fpDeinitFunction = Pinvoke.GetProcAddress(hLib, "WYSDeInit");

            //Fourth: Free dll Library
            Pinvoke.FreeLibrary(hLib);

            //Fifth: Check if the function pointers are not null
            if ((IntPtr.Zero == fpInitFunction)
                || (IntPtr.Zero == fpDeinitFunction))
            {
                throw new Exception("Unable to find one of the necessary functions in IPT dll.");
            }

            //Sixth: Return True, IPT is available
            return true;
        }

        /// <summary>
        /// Masks the register with bit 18, e.g. 0x00041234 &amp; 0x40000 = 0x40000 gives true, and
        /// 0x0003FFFF gives false; any WMI failure is rethrown as a new exception.
        /// </summary>
        public bool IsTlsEnabledInMe()
        {
            try
            {
                uint reg = GetMeCapabilities();
                Logger.Write(string.Format("Management Engine Enabled Capabilities Register: 0x{0:X}", reg), THIS_MODULE + "_TLS", (int)LogSeverity.VerboseDebug);
                return (reg & TLS_ENABLED_CAPABILITIES_MASK) == TLS_ENABLED_CAPABILITIES_MASK;
            }
            catch
            {
                throw new Exception("An error occurred while querying WMI Manageability Engine (ME) Enabled Capabilities for TLS enabled");
            }
        }

        /// <summary>
        /// Query WMI for InBandAccess of Management Engine local host - Enabled Capabilities Register
        /// </summary>
        /// <returns>32-bit register containing capabilities</returns>
        public uint GetMeCapabilities()
        {
            try
            {
                // Queries the root\Intel_ME WMI namespace, and only the first ME_System instance
                // returned is used.
                using (var managementObjectSearcher = new ManagementObjectSearcher(@"root\Intel_ME", "SELECT * FROM ME_System"))
                {
                    using (var managementObject = managementObjectSearcher.Get().OfType<ManagementObject>().FirstOrDefault())
                    {
                        if (null == managementObject)
                        {
                            throw new Exception("ME_System query returned null.");
                        }

                        // The unboxing cast needs the property to arrive as a uint; a null or
                        // other type throws, and the catch below reports it.
                        return (uint)managementObject["EnabledCapabilities"];
                    }
                }
            }
            catch
            {
                // Every failure, including the "returned null" case above, is replaced by this
                // single message.
                throw new Exception("An error occurred while querying WMI Manageability Engine (ME) Enabled Capabilities Register");
            }
        }


        /// <summary>
        /// Gets the IPT WYS DLL name for the bitness of this process.
        /// </summary>
        private string GetIptWysDllName()
        {
            // Determine if we are in a 32 or 64 bit OS
            return Environment.Is64BitProcess ? "iptWys64.dll" : "IptWys.dll";
        }

        /// <summary>
        /// Reads the IPT WYS EXT dll LOCATION from the registry.
        /// </summary>
        /// <returns>The path</returns>
        private string GetIptLocation()
        {
            String iptPath = GetPathFromRegistry(INTEL_IPT_REGISTRY, "FILELOCALE");
            // Appends the dll name to the registry folder, or passes on null when the registry had
            // no value.
            return iptPath != null ? System.IO.Path.Combine(iptPath, GetIptWysDllName()) : null;
        }

        /// <summary>
        /// Returns either a non-empty string or null, never an empty string; empty arguments are
        /// logged and give null.
        /// </summary>
        public string GetPathFromRegistry(string regPath, string keyName)
        {
            if (string.IsNullOrEmpty(regPath) || string.IsNullOrEmpty(keyName))
            {
                Logger.Write("GetPathFromRegistry received null/empty path or key name", THIS_MODULE, (int)LogSeverity.Error);
                return null;
            }
            // The value is read through RegistryServices under the HKEY_LOCAL_MACHINE root.
            string regValue = RegistryServices.GetRegKeyValueString(RegistryServices.HKEY_LOCAL_MACHINE, regPath, keyName);
            if (string.IsNullOrEmpty(regValue))
            {
                return null;
            }
            else
            {
                return regValue;
            }
        }

        /// <summary>
        /// Turns a registry value into a folder: quotes are stripped, variables expanded, an
        /// existing folder is returned as is, and a file path becomes its folder. For example
        /// "%SystemRoot%\system32\jhi_service.exe" in quotes is unquoted and expanded; it is not a
        /// folder, and its extension ".exe" is four characters long, so its directory is returned.
        /// </summary>
        public string GetFolderFromRegistryValue(string registryValue, bool is64BitProcess)
        {           
            // Error checking - make sure there is content
            if (string.IsNullOrEmpty(registryValue))
            {
                return null;
            }
            // Then continue
            if (registryValue.IndexOfAny(System.IO.Path.GetInvalidPathChars()) > 0)
            {
                return null;
            }
            // Removes quotes such as those around a service ImagePath, so that the later existence
            // checks see a plain path.
            String cleanPath = new StringBuilder(registryValue).Replace("\"", "").ToString();
            try
            {
                cleanPath = Environment.ExpandEnvironmentVariables(cleanPath);
            }
            catch (Exception ex)
            {
                Logger.Write(string.Format("Error expanding environment variables: [{0}]", ex.InnerException), THIS_MODULE, (int)LogSeverity.VerboseDebug);
                return null;
            }
            if(Directory.Exists(cleanPath))
            {
                return cleanPath;
            }
            else if (File.Exists(cleanPath) || (System.IO.Path.HasExtension(cleanPath) && System.IO.Path.GetExtension(cleanPath).Length <= 5))
            {
                // If there was no file there, we have to assume that it's not a user error and the file extension is the last 5 letters
                try
                {
                    // Applies to existing files and to paths whose extension, including the dot,
                    // is at most five characters, even when the file is missing.
                    cleanPath = System.IO.Path.GetDirectoryName(cleanPath);
                }
                catch (Exception ex)
                {
                    Logger.Write(string.Format("Error getting directory name [{0}]", ex.InnerException), THIS_MODULE, (int)LogSeverity.VerboseDebug);
                    return null;
                }
            }
            // A path that is neither a folder nor looks like a file comes back unchanged; the
            // caller's Directory.Exists check then rejects it.
            if (!string.IsNullOrEmpty(cleanPath))
            {
                return cleanPath;
            }
            else
            {
                return null;
            }
        }
    }
}
