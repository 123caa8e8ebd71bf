/*
 * Finds the first known controller on the PCI bus by trying vendor, device and class values in
 * table order. It then pairs that controller's IDs with the description and driver version of the
 * first OS device whose description contains a fixed word, and packs them into a TbControllerInfo.
 * ExecutePowerCommand switches power through a WMI method and keeps its outcome in _powerUpStatus.
 * Each later GetThunderboltInfo call copies that field into its result, so the power command has
 * to run first for a status to appear. The two static helpers place the DLL and check or set the
 * WmiAcpi service's MofImagePath value that names it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using ManagedDriverLib = Intel.PVT.Detection.Driver.DriverLib.ManagedDriverLib;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Win32;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Intel.PVT.Detection.Platform.PlatformLib.SetupDi;

namespace Intel.PVT.Detection.Platform.PlatformLib.ThunderboltData
{
    public class TbHw : ITbApi
    {
        #region Constants

        private const string THIS_MODULE = "TbHw";
        private const string WMI_SCOPE = @"Root\WMI";
        private const string ACPIMOF_REG_PATH = @"SYSTEM\CurrentControlSet\Services\WmiAcpi";
        private const string ACPIMOF_REG_KEY = "MofImagePath";
        private const string ACPIMOF_REG_VALUE_OLD = @"C:\WINDOWS\System32\acpimof.dll";
        private const string ACPIMOF_REG_VALUE = @"C:\WINDOWS\SysWOW64\wmibios.dll";

        #endregion

        #region Class Members

        // Note: The PCI Device Class types are described in the PCI Code and ID Assignment Specification, Revision 1.11

        private readonly TbPlatformData TitanRidgeDual = new TbPlatformData(0x8086, 0x15EB, 0x88000u, 0);
        /// <summary>
        /// When true, ExecutePowerCommand returns a fixed message without touching WMI, and the
        /// flag is also copied into every TbControllerInfo this class builds.
        /// </summary>
        public bool IsThunderboltForcePowerSetToSkip { get; set; }
        private readonly TbPlatformData TitanRidgeSingle = new TbPlatformData(0x8086, 0x15E8, 0x88000u, 0);
        private readonly TbPlatformData AlpineRidgeCSingle = new TbPlatformData(0x8086, 0x15D9, 0x88000u, 0);
        private readonly TbPlatformData AlpineRidgeCDual = new TbPlatformData(0x8086, 0x15D2, 0x88000u, 0);
        private readonly TbPlatformData AlpineRidgeSingle = new TbPlatformData(0x8086, 0x1575, 0x88000u, 0);
        private readonly TbPlatformData AlpineRidgeDual = new TbPlatformData(0x8086, 0x1577, 0x88000u, 0);
        private readonly TbPlatformData AlpineRidgeLP = new TbPlatformData(0x8086, 0x15BF, 0x88000u, 0);
        private readonly TbPlatformData FalconRidgeSingle = new TbPlatformData(0x8086, 0x156A, 0x88000u, 0);
        private readonly TbPlatformData FalconRidgeDual = new TbPlatformData(0x8086, 0x156C, 0x88000u, 0);
        private readonly TbPlatformData RedwoodRidgeSingle = new TbPlatformData(0x8086, 0x1566, 0x88000u, 0);
        private readonly TbPlatformData RedwoodRidgeDual = new TbPlatformData(0x8086, 0x1568, 0x88000u, 0);
        private readonly TbPlatformData CactusRidgeSingle = new TbPlatformData(0x8086, 0x1548, 0x88000u, 0);
        private readonly TbPlatformData CactusRidgeDual = new TbPlatformData(0x8086, 0x1547, 0x88000u, 0);
        private readonly TbPlatformData Broadwell = new TbPlatformData(0x8086, 0x157D, 0x88000u, 0);
        /// <summary>
        /// Search order for GetThunderboltInfo. InitializeTbHw fills it once per instance, and the
        /// first entry found on the bus is the one reported.
        /// </summary>
        public readonly List<TbPlatformData> TbPlatformsTable = new List<TbPlatformData>();
        private IPciExEnumerator _pciExEnumerator;
        /// <summary>
        /// Outcome of the last power command. It stays null until ExecutePowerCommand sets it and
        /// is passed as it stands into GetThunderboltInfo results.
        /// </summary>
        private string _powerUpStatus;

        #endregion

        #region C-tors

        public TbHw()
        {
            InitializeTbHw();
        }

        public TbHw(bool isThunderboltForcePowerSetToSkip)
        {
            IsThunderboltForcePowerSetToSkip = isThunderboltForcePowerSetToSkip;
            InitializeTbHw();
        }

        private void InitializeTbHw()
        {
            TbPlatformsTable.Add(TitanRidgeSingle);
            TbPlatformsTable.Add(TitanRidgeDual);
            TbPlatformsTable.Add(AlpineRidgeCSingle);
            TbPlatformsTable.Add(AlpineRidgeCDual);
            TbPlatformsTable.Add(AlpineRidgeSingle);
            TbPlatformsTable.Add(AlpineRidgeDual);
            TbPlatformsTable.Add(AlpineRidgeLP);
            TbPlatformsTable.Add(FalconRidgeSingle);
            TbPlatformsTable.Add(FalconRidgeDual);
            TbPlatformsTable.Add(RedwoodRidgeSingle);
            TbPlatformsTable.Add(RedwoodRidgeDual);
            TbPlatformsTable.Add(CactusRidgeSingle);
            TbPlatformsTable.Add(CactusRidgeDual);
            TbPlatformsTable.Add(Broadwell);
        }

        #endregion

        #region Methods

        public TbControllerInfo GetThunderboltInfo()
        {
            ushort deviceID = 0;
            ushort subSystemID = 0;
            string desc = string.Empty;
            string driverVersion = string.Empty;
            // A new enumerator is built and re-enumerated on every call, so each call scans the
            // bus as it is at that moment, for example after ExecutePowerCommand has run.
            _pciExEnumerator = new PciExEnumeratorHw(new PciExpressCfgHw(ManagedDriverLib.Instance));
            _pciExEnumerator.ReEnumerate();
            
            // Order matters: if two listed controllers are present, the one added earlier in
            // InitializeTbHw is reported.
            foreach (TbPlatformData platformMatchData in TbPlatformsTable)
            {
                
                PciExDevice device32 = _pciExEnumerator.FindDevice(platformMatchData.VendorID, platformMatchData.DeviceID, platformMatchData.ClassInfo);
                
                if (device32 != null)
                {
                    deviceID = device32.DeviceID;
                    subSystemID = device32.SubsystemId;
                    // The OS device is chosen by its description text, not by the PCI IDs just
                    // matched, so desc and driverVersion can stay empty while deviceID is set.
                    Device device = GetTbDevice();
                    if (device != null)
                    {
                        desc = device.GetDescription();
                        driverVersion = device.GetDriverVersion();
                        Logger.Write(string.Format("Thunderbolt device [{0}] [{1}]", device.GetHwId(), desc), THIS_MODULE, 3);
                    }
                }
                // The loop stops at the first table entry found. When no entry is present, both
                // IDs stay 0 and both strings stay empty, which makes the result's IsEmpty return
                // true.
                if (deviceID != 0)
                    break;
            }
            TbControllerInfo info = new TbControllerInfo(_powerUpStatus, IsThunderboltForcePowerSetToSkip, deviceID, subSystemID, desc, driverVersion);
            return info;
        }

        /// <summary>
        /// Calls SetForcePower with powerOption and tries at most twice. An exception on the first
        /// try leads to one retry, and a second exception ends the loop with the failure text kept.
        /// On success it waits three seconds and then returns "Success".
        /// </summary>
        public string ExecutePowerCommand(string powerOption)
        {
            if (IsThunderboltForcePowerSetToSkip)
            {
                return "Run Thunderbolt force_power disabled";
            }

            int attempt = 0;
            while (attempt < 2)
            {
                try
                {
                    Logger.Write("Attempting Thunderbolt Force_Power", THIS_MODULE, 3);

                    //  wmic /namespace:\\ROOT\WMI path MTBT_ForcePower Where InstanceName="ACPI\\PNP0C14\\TBFP_0" call SetForcePower "NORMALPWRSTATE"  
                    ManagementScope mS = new ManagementScope(WMI_SCOPE);
                    mS.Options.Impersonation = ImpersonationLevel.Impersonate;
                    // In C# the four backslashes become two, and WQL reads an escaped pair as one
                    // backslash, so the query matches an instance name that uses single
                    // backslashes.
                    const string wqlQuery = "SELECT * FROM MTBT_ForcePower Where InstanceName=\"ACPI\\\\PNP0C14\\\\TBFP_0\"";
                    var mQ = new ObjectQuery(wqlQuery);
                    ManagementObjectCollection objectCollection;

                    using (var searcher = new ManagementObjectSearcher(mS, mQ))
                        objectCollection = searcher.Get();

                    // Only the first returned instance is used. If none matches, nothing is
                    // invoked and no exception occurs, so the earlier _powerUpStatus is returned,
                    // which is null on a fresh object.
                    ManagementObject objTbPowerSet = objectCollection.OfType<ManagementObject>().FirstOrDefault();

                    if (objTbPowerSet != null)
                    {
                        var methodParams = new object[] { powerOption };
                        objTbPowerSet.InvokeMethod("SetForcePower", methodParams);
                        _powerUpStatus = "Success";
                        System.Threading.Thread.Sleep(3000);    // Wait 3 seconds until the Power command takes effect
                    }
                }
                catch (Exception ex)
                {
                    // Example: attempt 0 throws, this message is stored, attempt becomes 1 and the
                    // loop repeats. If attempt 1 also throws, the loop breaks and this message is
                    // returned.
                    _powerUpStatus = "Failed. Could not execute the power command. " + ex.Message;
                    if (attempt == 1)
                    {
                        break;
                    }

                    attempt++;
                    continue;
                }

                // Reached after any try that threw no exception, whether or not an instance was
                // found, so a missing instance is never retried.
                break;
            }

            return _powerUpStatus;
        }

        /// <summary>
        /// Returns true only when the WmiAcpi key exists and MofImagePath exactly equals
        /// ACPIMOF_REG_VALUE. The string comparison is ordinal and case-sensitive, so a missing
        /// value, the old path or a path that differs only in case gives false.
        /// </summary>
        public static bool AcpiWmiRegistryKeyPresent()
        {
            RegistryKey wmiAcpiKey = Registry.LocalMachine.OpenSubKey(ACPIMOF_REG_PATH, false);
            if (wmiAcpiKey == null)
            {
                //key not found, not good!
                return false;
            }

            //key exists
            object mofImageValue = wmiAcpiKey.GetValue(ACPIMOF_REG_KEY);
            wmiAcpiKey.Close();
            if (mofImageValue == null || (string)mofImageValue != ACPIMOF_REG_VALUE)
            {
                //value is not set correctly, not good!
                return false;
            }

            //no errors found
            return true;
        }

        /// <summary>
        /// Copies the DLL into the SysWOW64 folder under windir only when it is missing there, then
        /// points MofImagePath at the fixed path.
        /// </summary>
        public static void SetupAcpiWmiEnvironment()
        {
            //copy wmibios.dll to the correct location, if it exists
            string sysDrive = Environment.GetEnvironmentVariable("windir");
            if (sysDrive != null)
            {
                string wmibiosDllPath = Path.Combine(sysDrive, @"SysWOW64\wmibios.dll");

                // The source name is relative, so it resolves against the process's current
                // directory. A target file that already exists is never overwritten.
                if (!File.Exists(wmibiosDllPath) && File.Exists("wmibios.dll"))
                {
                    Logger.Write("Copying wmibios.dll", THIS_MODULE, 3);
                    File.Copy("wmibios.dll", wmibiosDllPath, true);
                }
            }
            RegistryKey wmiAcpiKey = Registry.LocalMachine.OpenSubKey(ACPIMOF_REG_PATH, true);

            if (wmiAcpiKey == null)
            {
                //key not found, nothing to set
                return;
            }

            //key exists
            object mofImageValue = wmiAcpiKey.GetValue(ACPIMOF_REG_KEY);

            // Only a missing value or the exact old path is replaced. Any other existing path is
            // left alone, so AcpiWmiRegistryKeyPresent keeps returning false in that case.
            if (mofImageValue == null || (string)mofImageValue == ACPIMOF_REG_VALUE_OLD)
            {
                //value is not set correctly, set it
                 wmiAcpiKey.SetValue(ACPIMOF_REG_KEY, ACPIMOF_REG_VALUE);
            }
            wmiAcpiKey.Close();
        }

        /// <summary>
        /// Returns the first device in Device.GetAllDevices order whose description contains the
        /// fixed word, matched case-sensitively, or null when no device matches.
        /// </summary>
        private Device GetTbDevice()
        {
            var allDevices = Device.GetAllDevices();
            foreach (Device d in allDevices)
            {
                string name = d.GetDescription();
                if (name.Contains("Thunderbolt"))
                {
                    return d;
                }
            }

            return null;
        }

        #endregion
    }
}
