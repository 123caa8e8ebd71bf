/*
 * Builds one shared object whose constructor reads the firmware DMA-remapping table, parses it
 * into lists of remapping structures, and loads the registry's memory resource maps. Its
 * PvtAttribute-tagged properties then act as named pass/fail tests over that stored state. Almost
 * every test first reads DMART, which returns true or throws and never returns false, so the
 * validator calls after it always see a detected and fully parsed table. The actual rules live in
 * VTdValidator: these properties choose the inputs, and for some tests they choose a validator
 * method by checking CPU flags. Flush drops the instance, so the next Instance read repeats every
 * firmware, PCI and registry read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using Intel.PVT.Detection.Driver.DriverLib;
using Intel.PVT.Detection.Platform.PlatformLib;
using Intel.PVT.Detection.Platform.PlatformLib.PchPcrEntry;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Intel.PVT.Detection.Resources;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public partial class VTd
    {
        /// <summary>
        /// Lock taken only by the Instance getter, and only while _instance is still null.
        /// </summary>
        private static object syncRoot = new Object();
        /// <summary>
        /// Lazily built shared instance. It is null until the first Instance read, and again after
        /// Flush.
        /// </summary>
        private static VTd _instance;
        #region members
        /// <summary>
        /// Value name read under both resource-map sub keys by ParseRegistryKeys. Both resulting
        /// lists feed the RMRR reserved-memory test.
        /// </summary>
        private const string TRANSLATED_REGISTRY_KEY_NAME = ".Translated";
        private const string PHYSICAL_MEMORY_SUB_KEY = "HARDWARE\\RESOURCEMAP\\System Resources\\Physical Memory";
        private const string RESERVED_SUB_KEY = "HARDWARE\\RESOURCEMAP\\System Resources\\Reserved";
        private const string THIS_MODULE = "VTd";
        /// <summary>
        /// Driver access passed to the validator checks that take it: the ATSR device-scope check
        /// and the queued-invalidation check.
        /// </summary>
        private readonly IDriverLibAPI _drvLib;
        private readonly IRegistryServices _regService;
        /// <summary>
        /// Public field, and also returned by the VTdValidator property, so outside callers and
        /// this class share one validator and its initialized data.
        /// </summary>
        public readonly VTdValidator _validator;
        private readonly IPciExpressCfg _pciExCfg;
        private readonly IPciExEnumerator _pciEnumerator;
        /// <summary>
        /// Starts true, so a table that parses without an exception counts as valid. ParseDMAR
        /// clears it when parsing throws, and DMART then fails with the not-valid error.
        /// </summary>
        private bool _dmarValid = true;
        /// <summary>
        /// Replaced, not appended, by DmarEnumerateIfUsbSupported on every read; _legacyXHCIs below
        /// is handled the same way by the xHCI test.
        /// </summary>
        internal List<PciExDevice> _legacyHCIs = new List<PciExDevice>();
        internal List<PciExDevice> _legacyXHCIs = new List<PciExDevice>();
        /// <summary>
        /// Holds the last BDF of every device scope parsed from DRHD, RMRR and ATSR structures, in
        /// parse order. Only ParseDeviceScopes adds to it. It is passed to the IOAPIC and HPET
        /// device-scope checks.
        /// </summary>
        private readonly List<BdfEx> _dmarBDFs = new List<BdfEx>();
        /// <summary>
        /// The parsed table. Init always creates its lists, even when no table is found, so readers
        /// never meet null lists.
        /// </summary>
        public DMAR _dmar;
        /// <summary>
        /// Both lists are set only when a table was found. A resource map that fails to decode is
        /// stored as an empty list with Count 0.
        /// </summary>
        internal RESOURCE_LIST ReservedResourceList { get; set; }
        internal RESOURCE_LIST PhysicalMemoryResourceList { get; set; }
        /// <summary>
        /// True exactly when GetACPITable returned at least one byte for the table.
        /// </summary>
        private bool _dmarDetected;
        /// <summary>
        /// ParseDMAR sets this to true at the start of parsing. It is latched false the first time
        /// a structure's type is lower than the type before it.
        /// </summary>
        private bool _inOrder;
        /// <summary>
        /// Latched false by any structure type other than 0 to 4.
        /// </summary>
        private bool _remappingTypesValid;
        /// <summary>
        /// Replaced on each DmarValidHpet read.
        /// </summary>
        private List<BdfEx> _lpcHPETs = new List<BdfEx>();
        /// <summary>
        /// Result of the constructor's first InitVtdEpData call.
        /// </summary>
        private bool _vtdEp;
        /// <summary>
        /// Replaced on each DmarValidIoapic read, after DMART passes.
        /// </summary>
        private BdfEx _lpcIOAPIC;
        #endregion

        #region constants
        /// <summary>
        /// Offsets into the raw table. The 32-bit total length is at byte 4, and the first
        /// remapping structure starts at 48, right after the 48-byte fixed header.
        /// </summary>
        private const int DMAR_LENGTH_OFFSET = 4;
        private const int DMAR_OFFSET_FIRST_REMAPPING_STRUCT = 48;
        /// <summary>
        /// Each remapping structure starts with a 16-bit type at offset 0 and a 16-bit length at
        /// offset 2. ParseDMAR reads both before choosing how to parse the structure.
        /// </summary>
        private const int REMAPPING_TYPE_OFFSET = 0;
        private const int REMAPPING_LENGTH_OFFSET = 2;
        /// <summary>
        /// Type codes that ParseDMAR switches on. The order check also compares them numerically,
        /// so firmware is expected to list structures in ascending type order.
        /// </summary>
        private const int DRHD_TYPE = 0;
        private const int RMRR_TYPE = 1;
        private const int ATSR_TYPE = 2;
        private const int RHSA_TYPE = 3;
        private const int ANDD_TYPE = 4;
        #endregion

        /// <summary>
        /// The order matters. The driver, registry and PCI helpers must exist before InitVtdEpData
        /// and Init, because Init parses the table, reads DRHD registers through MMIO, walks PCI
        /// bridges and reads the registry. Any exception here, such as a registry failure, escapes
        /// to the Instance getter.
        /// </summary>
        private VTd()
        {
            using (new Tracer(THIS_MODULE))
            {
                _drvLib = DetectionLibFactory.GetPvtDriverLib();
                _regService = new RegistryServices();
                _validator = new VTdValidator();
                _pciExCfg = DetectionEngine.PciExpressCfg;
                _pciEnumerator = DetectionEngine.PciExEnumerator;
                // Prepares the validator data used by the coverage tests. Those tests call it
                // again if the validator still reports that the data is not initialized.
                _vtdEp = _validator.InitVtdEpData(_pciEnumerator, _pciExCfg);
                // Every firmware and registry read happens here, once per instance. The tests
                // below reuse the stored results, except where they read PCI or the MADT
                // themselves.
                Init();
            }
        }

        #region Singleton Implementation
        /// <summary>
        /// Double-checked creation. The outer null test skips the lock once the instance exists,
        /// and the inner test stops two threads that both saw null from building it twice. If the
        /// constructor throws, _instance stays null and the next read tries again.
        /// </summary>
        public static VTd Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                            _instance = new VTd();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Clears the cache without taking the lock. The next Instance read builds a new object,
        /// which rereads the table, PCI state and registry maps.
        /// </summary>
        internal static void Flush()
        {
            _instance = null;
        }
        #endregion

        /// <summary>
        /// The gate for nearly every test. Detection is checked before validity, so a missing table
        /// reports the not-detected failure even though _dmarValid is still true then. A parse
        /// exception reports the not-valid failure.
        /// </summary>
        [PvtAttribute("/VTD/DMART", "Verify the DMAR table was detected at initialization")]
        public bool DMART
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    if (!_dmarDetected)
                    {
                        Logger.Write("DMAR table was not detected.", THIS_MODULE, (int)TraceLevels.error);
                        throw new TestFailureException(TestFailures.VTDDetectionError_DMAR_NotDetected);
                    }
                    if (!_dmarValid)
                    {
                        Logger.Write("DMAR table does not have a valid format.", THIS_MODULE,
                                     (int) TraceLevels.error);
                        throw new TestFailureException(TestFailures.VTDDetectionError_DMAR_NotValid);
                    }
                    // Reached only with a detected table that parsed without an exception. That is
                    // why callers written as DMART && check never run their check on empty or
                    // partial lists.
                    return true;
                }
            }
        }

        [PvtAttribute("/VTD/DMAR/InterruptRemappingEnabled", "Verify the DMAR table has interrupt remapping enabled")]
        public bool InterruptRemappingEnabled
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Bit 0 of the header Flags byte. For example, Flags 0x03 masks to 1 and
                    // passes, while 0x02 masks to 0 and fails. With no table, DMART throws before
                    // the mask is applied.
                    return DMART && (_dmar.Header.Flags & (byte)0x1) == 1;
                }
            }
        }

        [PvtAttribute("/VTD/CheckSumValid", "Verify the DMAR checksum is correct")]
        public bool CheckSum
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // The validator checksums the raw bytes up to the header's Length field and
                    // compares the result with the header's checksum byte.
                    return DMART && _validator.DMARChecksumCheck(_dmar.RawData, _dmar.Header.Length, _dmar.Header.CheckSum);
                }
            }
        }

        [PvtAttribute("/VTD/DMARLengthValid", "Verify the DMAR table length meets the minimum requirements from the VT-d spec")]
        public bool DMARLengthValid
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // The length rule works on the raw bytes alone, not on the parsed structure
                    // lists.
                    return DMART && _validator.DMARLengthCheck(_dmar.RawData);
                }
            }
        }

        [PvtAttribute("/VTD/DMARReservedValid", "Verify all reserved fields are set to zero")]
        public bool DMARReservedValid
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Gets the whole parsed model, so the reserved-field check can look at the
                    // header and every structure.
                    return DMART && _validator.DmarReservedValid(_dmar);
                }
            }
        }

        [PvtAttribute("/VTD/DMAR/RMRREnumerateIfUSBSupported", "Verify all USB controllers that support USB emulation are in the RMRR tables")]
        public bool DmarEnumerateIfUsbSupported
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // The legacy EHCI list is fetched before DMART is evaluated. The CPU query
                    // runs, and this field changes, even when the table turns out to be missing.
                    _legacyHCIs = CPU.Instance.GetLegacyEhciDevices();
                    // Every controller in the list must appear in some RMRR's device scopes. An
                    // empty list is handed to the validator as is.
                    return DMART && _validator.RMRRLegacyEmulationCheck(_dmar.RMRRs, _legacyHCIs);
                }
            }
        }

        [PvtAttribute("/VTD/DMAR/RMRREnumerateXHCIifLegacySupport", "Verify xHCI legacy controllers that support USB emulation are in the RMRR tables")]
        public bool DMAREnumerateXHCIifLegacySupported
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Same order as the EHCI test: the xHCI list is refreshed before the gate,
                    // then checked against the same RMRR list.
                    _legacyXHCIs = CPU.Instance.GetLegacyXHCIDevices();
                    return DMART && _validator.RMRRLegacyEmulationCheck(_dmar.RMRRs, _legacyXHCIs);
                }
            }
        }

        [PvtAttribute("/VTD/DMAR/DeviceScope/ValidATSR", "For servers/multi-CPU systems,  check the ATSR table to verify that Device Scopes are valid")]
        public bool ATSRValidDeviceScope
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Also gets the DRHD list and driver access, so ATSR scopes can be checked
                    // against the remapping units.
                    return DMART && _validator.ATSRValidDeviceScope(_dmar.ATSRs, _dmar.DRHDs, _drvLib);
                }
            }
        }

        [PvtAttribute("/VTD/DMAR/ValidateHpaAndGpa", "Verifies DMAR and DRHD tables are providing address widths compatibile with VT-d")]
        public bool DMARValidateHpaAndGpa
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    var vCpu = CPU.Instance;
                    // Passes the table's width (the stored value plus one, see
                    // DmarHostAddressWidth), the CPU's minimum physical width, and the chipset's
                    // host width. It also passes the DRHDs, whose capability registers were
                    // already read during parsing.
                    return DMART && _validator.DMARValidateHPAndGPA(DmarHostAddressWidth, vCpu.MinPhysicalAddressWidth, Chipset.Instance.HostPhysicalAddressWidth, _dmar.DRHDs);
                }
            }
        }

        [PvtAttribute("/VTD/RemappingOrderValid", "Verify the remapping tables are in the right order")]
        public bool RemappingOrderValid
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // _inOrder was computed once by ParseDMAR; reading this property never
                    // reparses.
                    return DMART && _inOrder;
                }
            }
        }

        [PvtAttribute("/VTD/RemappingTypesValid", "Verify that only type 0, 1, 2 and 3remapping structures are in the DMAR")]
        public bool RemappingTypesValid
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Also set once by ParseDMAR. Structures with unknown types were skipped by
                    // their length rather than parsed.
                    return DMART && _remappingTypesValid;
                }
            }
        }

        [PvtAttribute("/VTD/DRHD/Exists", "Verify the DRHD was detected in the init function")]
        public bool DRHDExists
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // A parse failure also empties this list, but DMART throws first in that case.
                    // So false here means a table that parsed cleanly and holds no DRHD.
                    return DMART && _dmar.DRHDs.Count > 0;
                }
            }
        }

        [PvtAttribute("/VTD/DRHD/IncludeAllPCI", "Verify that include_pci_all is only set for the last DRHD structure")]
        public bool IncludeAllPCI
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // The validator checks the DRHD flag bits across the list in table order, as
                    // listed by ParseDMAR.
                    return DMART && _validator.IncludeAllPciCheck(_dmar.DRHDs);
                }
            }
        }

        [PvtAttribute("/VTD/DRHD/BaseValid", "Verify the DRHD base address is valid")]
        public bool DRHDBaseValid
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // The base address checked is the 64-bit RegisterBaseAddress from each DRHD's
                    // fixed part. The same address was used for the MMIO capability read.
                    return DMART && _validator.DRHDBaseAddressCheck(_dmar.DRHDs);
                }
            }
        }

        [PvtAttribute("/VTD/DRHD/BaseAligned", "Verify the DRHD base address is 4k aligned")]
        public bool DRHDBaseAligned
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // For example, a base of 0x10001000 passes and 0x10001800 fails the 4 KB
                    // alignment check.
                    return DMART && _validator.DRHDBaseAddressAlignedCheck(_dmar.DRHDs);
                }
            }
        }

        [PvtAttribute("/VTD/DRHD/StructsMatchEngines", "Verify the DRHD structures and base addresses are correct based on configuration")]
        public bool DrhdStructsMatchEngines
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // DMART returns true or throws, so this early return is reached only through
                    // an exception path.
                    if (!DMART)
                        return false;

                    // Jaketown/IvyTown/Haswell (pre-Broadwell)/Broadwell-EP/Skylake-QC platform
                    if (CPU.Instance.IsJaketown || CPU.Instance.IsIvyTown || CPU.Instance.IsHaswellEP
                        || CPU.Instance.IsBroadwellEP || CPU.Instance.IsSkylakeSP || CPU.Instance.IsCascadeLakeSp)
                    {
                        // Six CPU flags route to the multi-engine check, which works only from the
                        // PCI enumerator. Every other CPU uses the generic check, which also gets
                        // the CPU object.
                        return _validator.DrhdStructureMatchEP(_dmar.DRHDs, _pciEnumerator);
                    }

                    return _validator.DRHDStructureMatch(_dmar.DRHDs, CPU.Instance, _pciEnumerator);
                }
            }
        }

        [PvtAttribute("/VTD/DRHD/MatchIOxAPIC", "Verify that all IOAPIC devices are correctly reported in the ACPI MADT table and the DMAR table")]
        public bool DRHDMatchIOxAPIC
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // The MADT is read and parsed before DMART. A missing MADT or a duplicate
                    // IOAPIC ID therefore throws its own failure, even when the DMA-remapping
                    // table is also missing.
                    var madt = GetMADT();
                    return DMART && _validator.DRHDMatchIOxAPIC(_dmar, madt);
                }
            }
        }

        /// <summary>
        /// Builds a map from IOAPIC ID to IOAPIC entry from the ACPI interrupt-controller table.
        /// Each call rereads and reparses the table; nothing is cached between calls.
        /// </summary>
        internal MADT GetMADT()
        {
            var madt = new MADT
            {
                rawAPICStructure = GetACPITable("APIC"),
                IOAPICs = new Dictionary<byte, MADT_IOAPIC>(),
            };

            // GetACPITable turns any read error into an empty array. So a missing table becomes
            // this test failure, rather than an exception from the marshalling below.
            if (madt.rawAPICStructure.Length == 0)
                throw new TestFailureException(TestFailures.VTd_ACPMADTNotFound);

            // Copies the first 44 bytes (the Pack = 1 size of MADT_HEADER) into unmanaged memory,
            // marshals them into the header struct, then frees the buffer.
            int MADTHeaderSize = Marshal.SizeOf(madt.Header);
            IntPtr headerPtr = Marshal.AllocHGlobal(MADTHeaderSize);
            Marshal.Copy(madt.rawAPICStructure, 0, headerPtr, MADTHeaderSize);
            madt.Header = (MADT_HEADER)Marshal.PtrToStructure(headerPtr, typeof(MADT_HEADER));
            Marshal.FreeHGlobal(headerPtr);

            // Entries start right after the 44-byte header. Each starts with a type byte and a
            // length byte, and the loop moves on by that length until it reaches Header.Length.
            // For example, entries of length 8 and 12 move the offset from 44 to 52, then to 64.
            int mapStructOffset = 44;
            while (mapStructOffset < madt.Header.Length)
            {
                var type = (APICType) madt.rawAPICStructure[mapStructOffset];
                var length = madt.rawAPICStructure[mapStructOffset + 1];

                // Only IOAPIC entries are kept. The ID is at +2, the 32-bit address at +4 and the
                // 32-bit interrupt base at +8; the byte at +3 is kept as Reserved.
                if (type == APICType.IOAPIC)
                {
                    var ioapic = new MADT_IOAPIC
                    {
                        Type = type,
                        Length = length,
                        IOAPIC_ID = madt.rawAPICStructure[mapStructOffset + 2],
                        Reserved = madt.rawAPICStructure[mapStructOffset + 3],
                        IOAPICAddress = BitConverter.ToUInt32(madt.rawAPICStructure, mapStructOffset + 4),
                        GlobalSystemInterruptBase = BitConverter.ToUInt32(madt.rawAPICStructure, mapStructOffset + 8),
                    };

                    // A repeated ID fails the test with the ID in the message. Dictionary.Add
                    // below would otherwise throw a generic ArgumentException.
                    if ((madt.IOAPICs.ContainsKey(ioapic.IOAPIC_ID)) == true)
                        throw new TestFailureException(string.Format(TestFailures.VTD_DuplicateIOAPICs, ioapic.IOAPIC_ID));

                    madt.IOAPICs.Add(ioapic.IOAPIC_ID, ioapic);

                }

                // Entries of every other type are stepped over using their own length byte.
                if (length == 0)
                {
                    break;
                }
                mapStructOffset += length;
            }
            Logger.Write("MADT IOAPIC count = " + madt.IOAPICs.Count, THIS_MODULE, (int)TraceLevels.trace);

            return madt;
        }

        [PvtAttribute("/VTD/DRHD/DevScopeEntrysMatchRemapEngines", "Verify Device Scopes are correctly assigned to the DRHD tables")]
        public bool DrhdDevScopeEntrysMatchRemapEngines
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Like the structure-match test, this exit is reached only if DMART throws;
                    // the real routing is below.
                    if (!DMART)
                        return false;

                    // Jaketown/Patsburg platform
                    if (CPU.Instance.IsJaketown || CPU.Instance.IsIvyTown || CPU.Instance.IsHaswellEP
                        || CPU.Instance.IsBroadwellEP || CPU.Instance.IsSkylakeSP || CPU.Instance.IsCascadeLakeSp)
                    {
                        // The same six CPU flags pick the multi-engine device-scope check. Other
                        // CPUs use the generic check, which also takes the CPU object.
                        return _validator.DrhdDeviceScopeValidSandyBridgeOrIvyBridgeEP(_dmar.DRHDs, _pciEnumerator);
                    }

                    return _validator.DRHDDeviceScopeValid(_dmar.DRHDs, CPU.Instance, _pciEnumerator);
                }
            }
        }

        [PvtAttribute("/VTD/RMRR/BaseAligned", "Verify each RMRR base region base address starts on a multiple of 4K")]
        public bool RmrrBaseAligned
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // The check uses the 64-bit base address from each RMRR's fixed part. An empty
                    // RMRR list is passed to the validator unchanged.
                    return DMART && _validator.RmrrAddressAlignedCheck(_dmar.RMRRs);
                }
            }
        }

        [PvtAttribute("/VTD/RMRR/SizeAligned", "Verify each RMRR reserves memeory in a multiple of 4K")]
        public bool RmrrSizeAligned
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // The size comes from each RMRR's base and limit addresses, both read from its
                    // 24-byte fixed part.
                    return DMART && _validator.RMRRSizeCheck(_dmar.RMRRs);
                }
            }
        }

        [PvtAttribute("/VTD/RMRR/e820MMAPReserve", "Verify RMRR regions are marked as reserved in the e820 memory map")]
        public bool Rmrr820MMapReserve
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Uses the registry maps decoded in Init, which were loaded because the table
                    // exists. A map that failed to decode arrives as an empty list with Count 0.
                    return DMART && _validator.RMRR820ReservedMemoryCheck(_dmar.RMRRs, ReservedResourceList, PhysicalMemoryResourceList);
                }
            }
        }

        [PvtAttribute("/VTD/RMRR/RegionsReservedForUSBandIGFX", "Defunct path. Verify USB, Thunderbolt and integrated graphics UMA controller regions are valid for all devices")]
        public bool RmrrRegionsReservedForUsbAndIgfx
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Needs the PCI enumerator to find which USB, Thunderbolt and graphics devices
                    // exist before matching them against the RMRR regions.
                    return DMART && _validator.RmrrRegionsReservedForUsbAndIgfxCheck(_dmar.RMRRs, _pciEnumerator);
                }
            }
        }

        [PvtAttribute("/VTD/RMRRDeviceScopeForIntegratedGraphics", "Verify if processor has integrated graphics, there is a matching device scope in the DMAR table RMRR structures")]
        public bool RmrrDeviceScopeForIntegratedGraphics
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Only the RMRR list is passed; the validator works out whether integrated
                    // graphics is present.
                    return DMART && _validator.RMRRDeviceScopeForIntegratedGraphics(_dmar.RMRRs);
                }
            }
        }
        [PvtAttribute("/VTD/MCDevID", "Return the MC Device ID")]
        public ushort MCDevID
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Reads the 16-bit value at config offset 0x02 of bus 0, device 0, function 0,
                    // which is the standard PCI device ID field.
                    return _pciExCfg.GetPciRegVal16(new BdfEx(0, 0, 0, 0), 0x02);
                }
            }
        }

        /// <summary>
        /// The checks run in a fixed order and the first match decides. First come two
        /// capability-register reads, then six CPU flags that count as capable without reading
        /// hardware, then IsPost2010Platform. A platform that matches several tests gets only the
        /// first result. An unmatched platform logs the device ID and returns false.
        /// </summary>
        [PvtAttribute("/VTD/CPUCapable", "Returns true if the CPU/MCH package has VT-d hardware capabilities")]
        public bool CpuIsVtdCapable
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    try
                    {
                        bool vtdCap;
                        var vCpu = CPU.Instance;

                        // Both Crestline (Core 2 Duo) and Iron Lake (Core i3/5/7) have the same CAPID0 register implementation 
                        if (vCpu.IsIronLakeMCH())
                        {
                            // Returns whatever the capability-bit read gives. That reader logs
                            // driver errors and returns false instead of throwing.
                            vtdCap = IsVTdCapable_IronLake();
                            return vtdCap;
                        }
                        // if Tylersburg
                        if (vCpu.IsTylersburgIOH())
                        {
                            // Unlike the other two readers, this one logs and rethrows driver
                            // errors. The catch below then wraps them as a DetectionException.
                            vtdCap = IsVtdCapable_Tylersburg();
                            return vtdCap;
                        }
                        // if either JaketownEP or IvyTownEP (new style 2-socket + server platform)
                        if (vCpu.IsJaketown || vCpu.IsIvyTown || vCpu.IsHaswellEP || vCpu.IsBroadwellEP || vCpu.IsSkylakeSP || vCpu.IsCascadeLakeSp)
                            return true;
                        // 2-Socket platform with Gen 5 Xeon E5 (Sandy Bridge) or Gen 6 Xeon E5 (Ivy Bridge) ANDD processors
                        if (vCpu.IsPost2010Platform())
                        {
                            vtdCap = IsVTdCapable_SandyBridgeOrIvyBridge();
                            return vtdCap;
                        }

                        // MCDevID is itself a config read, so a driver error here also reaches the
                        // catch below.
                        ushort mchDID = MCDevID;
                        string errorMessage = "/VTD/CPUCapable. Unable to identify MCH.";
                        // The ID is added only when nonzero. For example, 0x1234 adds "MCH DID=
                        // 0x1234", while 0 leaves the plain message.
                        if (mchDID > 0)
                            errorMessage = errorMessage + string.Format("  MCH DID= 0x{0:X4}", mchDID);
                        Logger.Write(errorMessage, "VTD_CPU", (int) TraceLevels.error);
                        vtdCap = false;
                        return vtdCap;
                    }
                    catch (DriverLibException ex)
                    {
                        // Only driver-library errors are wrapped; any other exception passes
                        // through unchanged.
                        throw new DetectionException("/VTD/CPUCapable failed to get DID.", ex);
                    }
                }
            }
        }

        #region Servers
        /// <summary>
        /// Verifies PCI Endpoint and Sub-hierarchy devices are correctly listed in device scope entries
        /// </summary>
        [PvtAttribute("/VTD/DMAR/DeviceScope/ValidEndpointAndSubhierarchy", "Verifies PCI Endpoint and Sub-hierarchy devices are correctly listed in device scope entries")]
        public bool DmarValidEndpointAndSubhierarchy
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Gets the whole parsed model, since endpoint and sub-hierarchy scopes can
                    // appear in several structure kinds.
                    return DMART && _validator.DMARValidEndpointAndSubhierarchy(_dmar);
                }
            }
        }

        /// <summary>
        /// Verifies that Queued Invalidation must be supported as indicated by the Extended Intel VT-d Capability register.
        /// </summary>
        [PvtAttribute("/VTD/QueuedInvalidationSupport", "Verifies that Queued Invalidation must be supported as indicated by the Extended Intel VT-d Capability register.")]
        public bool QueuedInvalidationSupport
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    if (!DMART) return false;

                    // Passes driver access together with the DRHD list; the validator decides from
                    // each DRHD's data.
                    return _validator.DRHDQueuedInvalidationSupport(_dmar.DRHDs, _drvLib);
                }
            }
        }

        [PvtAttribute("/VTD/DMAR/DeviceScope/ValidIOAPIC", "Verifies IOAPIC devices are correctly listed in device scope entries")]
        public bool DmarValidIoapic
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // DMART returns true or throws, so the false start value is returned only if
                    // it is never overwritten.
                    var result = false;
                    if (DMART)
                    {
                        // The LPC IOAPIC BDF is read only after DMART passes, unlike the HPET
                        // test. It is decoded from a 16-bit routing value by BuildBDF.
                        _lpcIOAPIC = GetLPCIoapic();
                        // Compares the LPC IOAPIC and the BDFs gathered in _dmarBDFs during
                        // parsing. InterruptRemappingEnabled reads DMART again; the repeat is
                        // harmless here because the gate has already passed.
                        result = _validator.DmarValidIoapic(_dmar, _dmarBDFs, _lpcIOAPIC, InterruptRemappingEnabled);

                        // Jaketown or IvyTown (multi-socket Xeon E5/E7)
                        if (result)
                        {
                            // For the six flagged CPUs, a passing base check is followed by the
                            // multi-engine check, and that second result alone becomes the return
                            // value. A failing base result is returned unchanged.
                            if (CPU.Instance.IsJaketown || CPU.Instance.IsIvyTown || CPU.Instance.IsHaswellEP
                                || CPU.Instance.IsBroadwellEP || CPU.Instance.IsSkylakeSP || CPU.Instance.IsCascadeLakeSp)
                            {
                                return result = _validator.DmarValidIoapicSandyBridgeOrIvyBridgeEP(_dmar, _pciEnumerator);
                            }
                        }
                    }
                    return result;
                }
            }
        }

        [PvtAttribute("/VTD/DMAR/DeviceScope/ValidHPET", "Verifies HPET devices are correctly listed in device scope entries")]
        public bool DmarValidHpet
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // The HPET BDFs are read before DMART. A PCI access error therefore surfaces
                    // as a DetectionException even when the table is missing.
                    _lpcHPETs = GetLPCHpet();
                    return DMART && _validator.DmarValidHpet(_dmar, _dmarBDFs, _lpcHPETs, InterruptRemappingEnabled);
                }
            }
        }

        [PvtAttribute("/VTD/DMAR/DeviceScope/AcpiNamespaceDeviceIsUniqueInDRHD", "Checks that for each ANDD structure, there is exactly one Device Scope (of Type 0x05) with a matching 'ACPI Device Number'.")]
        public bool AcpiNamespaceDeviceIsUniqueInDrhd
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Checks every ANDD against the type-5 device scopes in all DRHDs. An empty
                    // ANDD list is passed as is.
                    return DMART && _validator.AcpiNameSpaceDeviceIsUniqueInDRHD(_dmar.DRHDs, _dmar.ANDDs);
                }
            }
        }

        [PvtAttribute("/VTD/DMAR/DeviceScope/DRHDDeviceScopeIsUniqueInANDD", "Checks each Type 0x05  (ACPI_NAMESPACE_DEVICE) device scope in each DRHD structure has an 'ACPI Device Number' in the Emumeration ID field that matches the 'ACPI Device Number' in exactly one ANDD structure")]
        public bool DrhdDeviceScopeIsUniqueInAndd
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // The reverse direction of the previous test: it starts from each type-5 DRHD
                    // scope and looks for exactly one ANDD with a matching device number.
                    return DMART && _validator.DrhdDeviceScopeIsUniqueInAndds(_dmar.DRHDs, _dmar.ANDDs);
                }
            }
        }

        [PvtAttribute("/VTD/DMAR/ANDD/ValidACPIObjectNameSyntax", "Verifies the ACPI object names in the ANDD tables have a valid syntax/format")]
        public bool ValidAcpiObjectNameSyntax
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Checks the ACPIObjectName bytes that GetAnddStructure cut from each ANDD.
                    return DMART && _validator.IsValidACPIObjectNameSyntax(_dmar.ANDDs);
                }
            }
        }

        [PvtAttribute("/VTD/DMAR/ANDD/CompliantWithVersion2Point2OfVtdSpec", "Verifies the ANDD type remapping structures conform to the Version 2.2 of the VT-d spec ")]
        public bool AnddStructuresCompliantWithVersion2Point2OfVtdSpec
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Relies on the isVersion2Point2Compliant flag that GetAnddStructure set from
                    // the layout it detected.
                    return DMART && _validator.IsCompliantWithVersion2Point2OfVtdSpec(_dmar.ANDDs);
                }
            }
        }

        [PvtAttribute("/VTD/MMIO/BARS_4KAligned", "Verifies that all PCI MMIO BARs are 4K aligned and unique")]
        public bool MmioBars4KAligned
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Not gated by DMART. It only inspects PCI BARs through the enumerator, so it
                    // runs even without a table.
                    return _validator.PciMmioBars4KAligned(_pciEnumerator);
                }
            }
        }

        #endregion

        [PvtAttribute("/VTD/IsVTDEnabledInBIOS", "Verify if VT-d setting is Enabled in the BIOS")]
        public bool CheckVtdInBios
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // VT-d counts as enabled exactly when a DMA-remapping table was read; no
                    // firmware setting is queried.
                    return IsVtdEnabledInBios();
                }
            }
        }
        [PvtAttribute("/VTD/PolicyLockedRemapEngine1", "Verify the DMAR_LCKDN bit in the ARCHDIS register in each VT-d remapping engine is set for iGFX")]
        public bool PolicyLockedRemapEngine1
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // These lock-down checks read only PCI state and need no table, so neither is
                    // gated by DMART.
                    return _validator.CheckPolicyLockedRemapEngine1(_pciEnumerator);
                }
            }
        }

        [PvtAttribute("/VTD/PolicyLockedRemapEngine2", "Verify the DMAR_LCKDN bit in the ARCHDIS register in each VT-d remapping engine is set for DMI/PEG VC0")]
        public bool PolicyLockedRemapEngine2
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    return _validator.CheckPolicyLockedRemapEngine2(_pciEnumerator);
                }
            }
        }

        #region Covered by Valid DRHD
        /// <summary>
        /// For CPU and PCHs its including if CPU has VTD capabilities
        /// </summary>
        [PvtAttribute("/VTD/CoveredByValidDRHD/DMAEngines", "Verifies DMA Engines are covered by a Valid DRHD")]
        public bool DmaEnginesCoveredByValidDrhd
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    // Only four CPU flags are supported in this region. Any other CPU throws a
                    // test failure instead of returning false, so the test reports an unsupported
                    // processor rather than a device that is not covered.
                    if (!DMART) return false;

                    // Haswell-EP/Broadwell-EP/Skylake/Cascade Lake Server 
                    if (CPU.Instance.IsHaswellEP || CPU.Instance.IsBroadwellEP || CPU.Instance.IsSkylakeSP || CPU.Instance.IsCascadeLakeSp)
                    {
                        // The constructor already called InitVtdEpData. It is called again here
                        // only while the validator reports that its data is not initialized, so a
                        // failed first attempt is retried before the check.
                        if (!_validator.IsVtdEpDataInitialized)
                            _validator.InitVtdEpData(_pciEnumerator, _pciExCfg);
                        return _validator.DmaEnginesCoveredByValidDrhd(_dmar.DRHDs, _pciEnumerator);
                    }

                    throw new TestFailureException("Unsupported processor type");
                }
            }
        }

        /// <summary>
        /// During IfThumpersonGrr implementation on Haswell EP it was found that each IOAPIC must have
        /// at least one device scope added to DRHD. Adding a single PCIE device under each DRHD doesn't also solve the issue
        /// and DRHD must have device scope of IOAPIC device.
        ///
        /// For CPU and PCHs its including if CPU has VTD capabilities
        /// </summary>
        [PvtAttribute("/VTD/CoveredByValidDRHD/CpuIOAPICs", "Verify that all CPU IOAPICs must have a Device Scope in a correct DRHD in the DMAR APCI table.")]
        public bool CpuIoapicCoveredByValidDrhd
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    if (!DMART) return false;

                    // For Haswell-EP onwards
                    if (CPU.Instance.IsHaswellEP || CPU.Instance.IsBroadwellEP || CPU.Instance.IsSkylakeSP || CPU.Instance.IsCascadeLakeSp)
                    {
                        if (!_validator.IsVtdEpDataInitialized)
                            _validator.InitVtdEpData(_pciEnumerator, _pciExCfg);
                        // The validator uses the enumerated PCI devices to find the CPU IOAPICs,
                        // and requires each one to appear as a device scope in the right DRHD.
                        return _validator.CheckIoapicInDrhd(_dmar.DRHDs, _pciEnumerator);
                    }

                    throw new TestFailureException("Unsupported processor type");
                }
            }
        }
        /// <summary>
        /// During IfThumpersonGrr implementation on Haswell EP it was found that each IOAPIC must have
        /// at least one device scope added to DRHD. Adding a single PCIE device under each DRHD doesn't also solve the issue
        /// and DRHD must have device scope of IOAPIC device. For Haswell PCH (LPT PCH D0 only) after IfThumpersonGrr 
        /// fix for Bug:2941099 was also put into place to add Azalia/HD-Audio device as "ALWAYS REQUIRED" device scope to the
        /// same DRHD as IOAPIC.
        /// </summary>
        [PvtAttribute("/VTD/CoveredByValidDRHD/HDAudioCovered", "Verify that all CPU IOAPICs must have a Device Scope in a correct DRHD in the DMAR APCI table.")]
        public bool HdAudioCoveredByValidDrhd
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    if (!DMART) return false;

                    if (CPU.Instance.IsHaswellEP || CPU.Instance.IsBroadwellEP || CPU.Instance.IsSkylakeSP || CPU.Instance.IsCascadeLakeSp)
                    {
                        if (!_validator.IsVtdEpDataInitialized)
                            _validator.InitVtdEpData(_pciEnumerator, _pciExCfg);
                        // Same gate, CPU filter and lazy data setup as the other coverage tests;
                        // only the validator rule differs.
                        return _validator.IsHdAudioCoveredByValidDrhd(_dmar.DRHDs, _pciEnumerator);
                    }

                    throw new TestFailureException("Unsupported processor type");
                }
            }
        }
        /// <summary>
        /// Verify that all pch root complex PCIe root ports must have a Device Scope in a correct DRHD.
        /// Check if the PCI device found at DeviceScopePathsEP.PchPcieRootPorts BDFs are listed as "Always Required" in DRHD.
        /// Path must be self-contained BDFs for the root ports defined in Haswell-EP PBG (Platform BIOS Guide), Version: 0.5 Section 3.2 on page 19
        /// For Haswell-EP these PCIE Root Ports have the MAR value 0x10 per the BDF PCIE regs: 1Ch-1Fh, 40h-43h, 50h-53h, 56h-57h, 64h-67h. 
        /// </summary>
        [PvtAttribute("/VTD/CoveredByValidDRHD/PchPCIeRootPorts", "Verify that all pch root complex PCIe root ports must have a Device Scope in a correct DRHD.")]
        public bool PchPcieRootPortsCoveredByValidDrhd
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    if (!DMART) return false;

                    if (CPU.Instance.IsHaswellEP || CPU.Instance.IsBroadwellEP || CPU.Instance.IsSkylakeSP || CPU.Instance.IsCascadeLakeSp)
                    {
                        if (!_validator.IsVtdEpDataInitialized)
                            _validator.InitVtdEpData(_pciEnumerator, _pciExCfg);
                        // The root-port BDFs come from the validator's prepared data. The match is
                        // against DRHD device scopes parsed from the table.
                        return _validator.PchPcieRootPortsCoveredByValidDrhd(_dmar.DRHDs, _pciEnumerator);
                    }

                    throw new TestFailureException("Unsupported processor type");
                }
            }
        }
        /// <summary>
        /// Verify that all PCIe switches and bridges have a Device Scope in a correct DRHD.
        /// For Haswell-EP PBG (Platform BIOS Guide), v0.5 "PCIe Switches and Bridges" are seen on 'Figure 3.2-1: 12-Port Configuration on Page 18
        /// and Figure 3.2-2 2-Port & 8-Port Configuration" on page 19. It doesn't mention what are these actual Device IDs are. 
        /// There will also be other PCIe bridges BDFs which connect the 12/8/2-port configurations to CPU/PCH root complexes as measured through
        /// PCIe bus enumerations.
        /// </summary>
        [PvtAttribute("/VTD/CoveredByValidDRHD/PCIeSwitchesAndBridges", "Verify that all PCIe switches and bridges have a Device Scope in a correct DRHD.")]
        public bool PcieSwitchesAndBridgesCoveredByValidDrhd
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    if (!DMART) return false;
                    if (CPU.Instance.IsHaswellEP || CPU.Instance.IsBroadwellEP || CPU.Instance.IsSkylakeSP || CPU.Instance.IsCascadeLakeSp)
                    {
                        if (!_validator.IsVtdEpDataInitialized)
                            _validator.InitVtdEpData(_pciEnumerator, _pciExCfg);
                        // Bridges found by PCI enumeration are included, so a change in the bus
                        // layout changes the set this test expects.
                        return _validator.PcieSwitchesAndBridgesCoveredByValidDrhd(_dmar.DRHDs, _pciEnumerator);
                    }

                    throw new TestFailureException("Unsupported processor type");
                }
            }
        }
        /// <summary>
        /// Verify that all Endpoint devices have a Device Scope in a correct DRHD.
        /// For Haswell-EP, PCI Bus 0 Device 8 has been dropped in favor of placing Device 9 and 10 on bus 0 which are only enabled under VMM configutation. 
        /// So 'endpoints' PCIe device scope is empty for Haswell-EP.
        /// </summary>
        [PvtAttribute("/VTD/CoveredByValidDRHD/Endpoints", "Verify that all Endpoint devices have a Device Scope in a correct DRHD.")]
        public bool EndPointsCoveredByValidDrhd
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    if (!DMART) return false;

                    if (CPU.Instance.IsHaswellEP || CPU.Instance.IsBroadwellEP || CPU.Instance.IsSkylakeSP || CPU.Instance.IsCascadeLakeSp)
                    {
                        if (!_validator.IsVtdEpDataInitialized)
                            _validator.InitVtdEpData(_pciEnumerator, _pciExCfg);
                        // When the validator's endpoint set is empty, the result depends only on
                        // how the validator treats an empty set.
                        return _validator.EndpointsCoveredByValidDrhd(_dmar.DRHDs, _pciEnumerator);
                    }

                    throw new TestFailureException("Unsupported processor type");
                }
            }
        }
        /// <summary>
        /// Verify that all PCIe root ports have a Device Scope in a correct DRHD.
        /// </summary>
        [PvtAttribute("/VTD/CoveredByValidDRHD/CpuPCIeRootPorts", "Verify PCIe root ports have a valid device scope in an appropriate DRHD")]
        public bool CpuPcIeRootPortsCoveredByValidDrhd
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    if (!DMART) return false;

                    if (CPU.Instance.IsHaswellEP || CPU.Instance.IsBroadwellEP || CPU.Instance.IsSkylakeSP || CPU.Instance.IsCascadeLakeSp)
                    {
                        if (!_validator.IsVtdEpDataInitialized)
                            _validator.InitVtdEpData(_pciEnumerator, _pciExCfg);
                        // The last test in this region; like the others, it throws for any CPU
                        // outside the four flags.
                        return _validator.CheckCpuPcieRootPortsCoveredByValidDrhd(_dmar.DRHDs, _pciEnumerator);
                    }
                    throw new TestFailureException("Unsupported processor type");
                }
            }
        }
        #endregion

        [PvtAttribute("/VTD/DMAR/ANDD/ValidACPINamespaceDevices", "Verify if ACPI object name field exists in extracted ACPI Namespace devices declared in DSDT and SSDT tables.")]
        public bool ValidAcpiNamespaceDevices
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    if (!DMART) return false;
                    // Unlike the coverage tests, this one runs on every CPU; it only makes sure
                    // the validator data exists before checking ANDD names.
                    if (!_validator.IsVtdEpDataInitialized)
                        _validator.InitVtdEpData(_pciEnumerator, _pciExCfg);
                    return _validator.CheckValidAcpiNamespaceDevices(_dmar.ANDDs);
                }
            }
        }

        /// <summary>
        /// The header stores the width minus one, so a stored 38 reports 39 bits. This property is
        /// not gated by DMART: with no table the header is a default struct, and it returns 1.
        /// </summary>
        public uint DmarHostAddressWidth
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                    return _dmar.Header.HostAddressWidth+1u;
            }
        }

        /// <summary>
        /// Utility property for some API consumers within the PVT solutions that want to specifically call validation APIs and seperately know platform capabilities
        /// </summary>
        public VTdValidator VTdValidator
        {
            // Returns the same object as the public _validator field, so state set through either
            // is shared.
            get
            {
                return _validator;
            }
        }
    }
}
