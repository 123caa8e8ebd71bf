/*
 * Exposes a single shared object that answers platform queries by passing each call to lower-level
 * helpers. Processor identification goes to CpuId, firmware-table reads to BiosTables, suspend and
 * hibernate to ACPI, and OS data to Environment. Nearly every method runs inside an Enterprise
 * Library Tracer scope named by THIS_MODULE, so the call is traced from entry to exit. The one
 * method with real logic of its own builds the network adapter list from SetupDi device data, the
 * driver's registry key and the matching NetworkInterface. The instance keeps no state, so calls
 * may come in any order.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Intel.PVT.Common.Exceptions;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Detection.Platform.PlatformLib;
using SetupDi = Intel.PVT.Detection.Platform.PlatformLib.SetupDi;
using Microsoft.Win32;

namespace Intel.PVT.Detection.Chuck.Platform
{
    /// <summary>
    /// Implements IPlatformLib as a singleton. The private constructor and the static constructor
    /// make _instance the only object ever created, and it is built before the type is first used.
    /// </summary>
    public class PlatformLib : IPlatformLib
    {
        private static PlatformLib _instance;
        private const string THIS_MODULE = "PlatformLib";
        private const ushort PROCESSOR_ARCHITECTURE_IA64 = 6;
        private const ushort PROCESSOR_ARCHITECTURE_AMD64 = 9;

        /// <summary>
        /// Mirrors the native SYSTEM_INFO layout that GetNativeSystemInfo fills in. Field order and
        /// sizes must stay as they are, because the struct is passed by reference and written in
        /// memory order. Only wProcessorArchitecture is read here.
        /// </summary>
        internal struct SystemInfo
        {
            public ushort wProcessorArchitecture;
            public ushort wReserved;
            public uint dwPageSize;
            public IntPtr lpMinimumApplicationAddress;
            public IntPtr lpMaximumApplicationAddress;
            public UIntPtr dwActiveProcessorMask;
            public uint dwNumberOfProcessors;
            public uint dwProcessorType;
            public uint dwAllocationGranularity;
            public ushort wProcessorLevel;
            public ushort wProcessorRevision;
        }

        /// <summary>
        /// Reports the machine's own architecture even when the process runs as 32-bit under WOW64,
        /// which IsPlatform64 relies on.
        /// </summary>
        [DllImport("kernel32.dll")]
        static internal extern void GetNativeSystemInfo(ref SystemInfo lpSystemInfo);

        static PlatformLib()
        {
            _instance = new PlatformLib();
        }

        private PlatformLib() { }

        /// <summary>
        /// Retuns the singleton instance of PlatformLib
        /// </summary>
        public static PlatformLib Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Passes the query type and the ECX input straight to CpuId; the four outputs come back in
        /// the order that call fills them.
        /// </summary>
        public void GetCpuId(CpuQueryType cpuQueryType, uint ecxValue,
            out uint value1, out uint value2, out uint value3, out uint value4)
        {
            using (new Microsoft.Practices.EnterpriseLibrary.Logging.Tracer(THIS_MODULE))
            {
                value1 = 0;
                value2 = 0;
                value3 = 0;
                value4 = 0;
                CpuId.GetCpuId(cpuQueryType, ecxValue, out value1, out value2, out value3, out value4);
            }
        }

        /// <summary>
        /// Lists PCI and USB network adapters of the NDIS LAN class. Each kept device yields a
        /// NicDevice with hardware ID, description, enabled flag, driver version and a
        /// dash-separated hardware address. Registry lookups fill in what SetupDi does not give. An
        /// empty list is returned when no device passes the filters.
        /// </summary>
        public IList<NicDevice> GetNicDevices()
        {
            using (new Microsoft.Practices.EnterpriseLibrary.Logging.Tracer(THIS_MODULE))
            {
                var nicDevices = new List<NicDevice>();
                string deviceId, description;

                var devices = SetupDi.Device.GetDevices(WinConstants.NDIS_LAN_CLASS, SetupDi.DIGCF.DIGCF_DEVICEINTERFACE);

                foreach (var device in devices)
                {
                    Guid busGuid;

                    // Devices whose bus type can't be read are dropped, and only the two bus GUIDs
                    // on the next line are kept.
                    if (!device.GetRegistryProperty<Guid>(SetupDi.SPDRP.SPDRP_BUSTYPEGUID, out busGuid)) continue;
                    if (busGuid != WinConstants.GUID_BUS_TYPE_PCI2 && busGuid != WinConstants.GUID_BUS_TYPE_USB) continue;

                    if (!device.GetRegistryProperty<string>(SetupDi.SPDRP.SPDRP_HARDWAREID, out deviceId))
                    {
                        // A missing hardware ID is tolerated only when the last error is
                        // ERROR_INVALID_DATA; any other failure drops the device.
                        // GetLastWin32Error must be read straight after the failing call, before
                        // another call can change it.
                        if (Marshal.GetLastWin32Error() != WinConstants.ERROR_INVALID_DATA) continue;

                        // If the Hardware ID was not available we should still add the device to the list
                        deviceId = string.Empty;
                    }

                    description = device.GetDescription();
                    // A null description drops the device even when the hardware ID was found.
                    if (deviceId != null && description != null)
                    {
                        var enabled = device.GetDriverEnabled();
                        var driverVersion = device.GetDriverVersion();
                        var driverLocation = device.GetDriverLocation();
                        var mac = string.Empty;
                        // With no driver location no registry key can be built, so the adapter is
                        // still added, but with the SetupDi driver version as it is and an empty
                        // address.
                        if (!string.IsNullOrEmpty(driverLocation))
                        {

                            var registryKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Class\" + driverLocation;

                            // For some devices querying driver model version fails. 
                            // Querying from registry in hope to obtain version number
                            if (string.IsNullOrEmpty(driverVersion))
                            {
                                // Registry.GetValue returns the empty-string default when the
                                // value is absent and null when the key itself is absent, so
                                // driverVersion may still be empty or null here.
                                driverVersion = Registry.GetValue(registryKey, "DriverVersion", string.Empty) as string;
                                Logger.Write(string.Format(@"Found driver version {0} in registry at ""{1}"".", driverVersion, registryKey), "SetupDi.Device");
                            }

                            // The interface list is fetched afresh for each adapter.
                            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                            if (networkInterfaces != null && networkInterfaces.Length > 0)
                            {
                                // Try to match registry entry with network interface object
                                // This will enable to correctly query mac for devices with multiple ports
                                var registryGuid = Registry.GetValue(registryKey, "NetCfgInstanceId", string.Empty) as string;

                                // An adapter matches when its driver key's NetCfgInstanceId equals
                                // NetworkInterface.Id exactly. The first match ends the search,
                                // and with no match the address stays empty.
                                foreach (var networkInterface in networkInterfaces)
                                {
                                    if (registryGuid != networkInterface.Id) continue;
                                    // PhysicalAddress.ToString gives hex digits with no
                                    // separators, for example 001122334455 for six bytes. The loop
                                    // then inserts a dash at every third position as the string
                                    // grows. Inserting at 2 gives 00-1122334455, then insertions
                                    // at 5, 8, 11 and 14 end with 00-11-22-33-44-55. An empty
                                    // address skips the loop.
                                    mac = networkInterface.GetPhysicalAddress().ToString();

                                    // Separating bie pairs with '-'
                                    for (int i=2; i < mac.Length; i += 3)
                                    {
                                        mac = mac.Insert(i, "-");    
                                    }

                                    break;
                                }
                            }
                        }
                        // driverVersion and mac may be empty here; deviceId is empty only in the
                        // ERROR_INVALID_DATA case.
                        nicDevices.Add(new NicDevice(deviceId, description, enabled, driverVersion, mac));
                    }
                }

                return nicDevices;
            }
        }

        /// <summary>
        /// This and the table methods below only add tracing; table numbering, offsets and string
        /// lookup are handled wholly by BiosTables.
        /// </summary>
        public List<byte[]> GetBiosTables(uint number)
        {
            using (new Microsoft.Practices.EnterpriseLibrary.Logging.Tracer(THIS_MODULE))
            {
                return BiosTables.GetBiosTables(number);
            }
        }

        public byte GetTableByte(uint tableType, int tableNumber, int offset)
        {
            using (new Microsoft.Practices.EnterpriseLibrary.Logging.Tracer(THIS_MODULE))
            {
                return BiosTables.GetTableByte(tableType, tableNumber, offset);
            }
        }

        public byte GetTableSize(uint tableType, int offset)
        {
            using (new Microsoft.Practices.EnterpriseLibrary.Logging.Tracer(THIS_MODULE))
            {
                return BiosTables.GetTableSize(tableType, offset);
            }
        }

        public ushort GetTableWord(uint tableType, int tableNumber, int offset)
        {
            using (new Microsoft.Practices.EnterpriseLibrary.Logging.Tracer(THIS_MODULE))
            {
                return BiosTables.GetTableWord(tableType, tableNumber, offset);
            }
        }

        public uint GetTableDWord(uint tableType, int tableNumber, int offset)
        {
            using (new Microsoft.Practices.EnterpriseLibrary.Logging.Tracer(THIS_MODULE))
            {
                return BiosTables.GetTableDWord(tableType, tableNumber, offset);
            }
        }

        public ulong GetTableQWord(uint tableType, int tableNumber, int offset)
        {
            using (new Microsoft.Practices.EnterpriseLibrary.Logging.Tracer(THIS_MODULE))
            {
                return BiosTables.GetTableQWord(tableType, tableNumber, offset);
            }
        }

        public string GetTableString(uint tableType, int tableNumber, int stringStart, int stringNumber)
        {
            using (new Microsoft.Practices.EnterpriseLibrary.Logging.Tracer(THIS_MODULE))
            {
                return BiosTables.GetTableString(tableType, tableNumber, stringStart, stringNumber);
            }
        }

        public string GetOSServicePack()
        {
            using (new Microsoft.Practices.EnterpriseLibrary.Logging.Tracer(THIS_MODULE))
            {
                return Environment.OSVersion.ServicePack;
            }
        }

        public OperatingSystem GetOSVersion()
        {
            using (new Microsoft.Practices.EnterpriseLibrary.Logging.Tracer(THIS_MODULE))
            {
                return Environment.OSVersion;
            }
        }

        /// <summary>
        /// The ACPI call widens nSecs to long, and connectedStandby picks the connected-standby
        /// support check instead of the S3 check. Failures come back as DetectionException, never
        /// as false.
        /// </summary>
        public bool AcpiSuspendTemporary(int nSecs, bool connectedStandby)
        {
            using (new Microsoft.Practices.EnterpriseLibrary.Logging.Tracer(THIS_MODULE))
            {
                return Intel.PVT.Detection.Platform.PlatformLib.ACPI.SuspendTemporary(nSecs, connectedStandby);
            }
        }

        /// <summary>
        /// Returns true once the machine has woken from hibernate, or throws DetectionException.
        /// </summary>
        public bool AcpiHibernateTemporary(int nSecs)
        {
            using (new Microsoft.Practices.EnterpriseLibrary.Logging.Tracer(THIS_MODULE))
            {
                return Intel.PVT.Detection.Platform.PlatformLib.ACPI.HibernateTemporary(nSecs);
            }
        }

        /// <summary>
        /// The SMBIOS version reads and IsPlatform64 run without a Tracer scope.
        /// </summary>
        public byte GetSMBIOSMajorVersion()
        {
            return BiosTables.GetSMBIOSMajorVersion();
        }

        public byte GetSMBIOSMinorVersion()
        {
            return BiosTables.GetSMBIOSMinorVersion();
        }

        public bool IsPlatform64()
        {
            var systemInfo = new SystemInfo();
            GetNativeSystemInfo(ref systemInfo);

            // Only IA64 and AMD64 count as 64-bit; any other value, including x86, gives false.
            if (systemInfo.wProcessorArchitecture == PROCESSOR_ARCHITECTURE_IA64 || systemInfo.wProcessorArchitecture == PROCESSOR_ARCHITECTURE_AMD64)
            {
                return true;
            }

            return false;
        }
    }
}
