/*
 * Compares the parsed DMAR structures (DRHD, RMRR, ATSR, RHSA and ANDD) against live hardware
 * state read through CPU.Instance, the chipset, PCI configuration space, MMIO and the MCFG and
 * MADT tables. Each check method either returns a bool or throws TestFailureException at the first
 * mismatch. Most checks go through a few helpers: GetLastBDF picks the device a scope names,
 * FindDRHD and IsVtbarEnabledAndInDrhd tie a DRHD to a VT-d unit by comparing its page-aligned
 * base with a VTBAR, and IncludeAllPciCheck reads the include-all flag. InitVtdEpData must run
 * before the coverage checks that use the root-port or CPU bus lists, because it fills the static
 * _cpuinfoList and the instance lists _vtdinfoList and _rootinfoList. The BDFvalue field carries a
 * target BDF into a FindDevices predicate, so one instance should not serve concurrent callers.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Linq;
using System.Text;
using System.Management;
using System.Security.Principal;
using System.Resources;
using System.Data;
using System.Runtime.InteropServices;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Intel.PVT.Detection.Platform.PlatformLib.Acpi;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Driver.DriverLib;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Validates the VTd configuration by checking the DMAR and ACPI tables. 
    /// </summary>    
    public class VTdValidator
    {
        #region const
        /// <summary>
        /// Partial resource descriptors whose Type equals this value are the only ones
        /// GetMemoryDescriptors turns into address ranges. Every other resource type is ignored
        /// when the reserved and physical memory lists are built.
        /// </summary>
        const byte RESOURCE_TYPE_MEMORY = 3;        
        /// <summary>
        /// Byte offset of the 32-bit table length that DMARLengthCheck reads with
        /// BitConverter.ToUInt32 from the raw table bytes.
        /// </summary>
        const int DMAR_LENGTH_OFFSET = 4;
        /// <summary>
        /// Byte index that CalculateDmarCheckSum leaves out of its sum, so the stored checksum byte
        /// does not feed into its own recomputation.
        /// </summary>
        const int DMAR_CHECKSUM_OFFSET = 9;
        const int DMAR_OFFSET_FIRST_REMAPPING_STRUCT = 48;
        /// <summary>
        /// Smallest table length DMARLengthCheck accepts. It equals
        /// DMAR_OFFSET_FIRST_REMAPPING_STRUCT, so a table that holds only its header and no
        /// remapping structures still passes.
        /// </summary>
        const int DMAR_MIN_LENGTH = 48;
        /// <summary>
        /// Bit 0 of a DRHD or ATSR header Flags byte. IncludeAllPciCheck and CheckDMI2BusSupport
        /// treat a set bit as the include-all flag, and other bits in the byte do not affect the
        /// test.
        /// </summary>
        const int ALL_PCI_MASK = 0x1;        
        const int DEFAULT_IGFX_SEGMENT = 0;        
        /// <summary>
        /// Offset added to a DRHD register base address before the 64-bit MMIO reads in
        /// ATSRValidDeviceScope and DRHDQueuedInvalidationSupport.
        /// </summary>
        const int CAPABILITY_REGISTER_OFFSET = 0x10;
        const int PCI_STATUS_REG = 0x6;
        const int CAPABILITY_LIST_POINTER_OFFSET = 0x34;
        /// <summary>
        /// Bit 31 of an ARCHDIS value. CheckPolicyLockedRemapEngine1 and
        /// CheckPolicyLockedRemapEngine2 report an engine as locked only when this bit is set. For
        /// example, 0x80000000 counts as locked and 0x7FFFFFFF does not.
        /// </summary>
        const uint DMAR_ARCHDIS_LOCKDOWN_MASK = 0x80000000;

        /// <summary>
        /// Mask of Header Type Field
        /// </summary>
        const byte PCI_HEADER_TYPE_MASK = 0x03;
        /// <summary>
        /// Category name passed to every Tracer and to most Logger.Write calls, so the trace and
        /// log output of this class can be filtered under one name.
        /// </summary>
        const string THIS_MODULE = "VTdValidator";
        /// <summary>
        /// Scratch BDF shared between RmrrRegionsReservedForUsbAndIgfxCheck and the
        /// GetBdfExPredicate callback. It must be assigned immediately before each FindDevices
        /// call, because the predicate reads its target from this field rather than from a
        /// parameter. Interleaved calls on one instance would overwrite each other's target.
        /// </summary>
        BdfEx BDFvalue;

        /// <summary>
        /// Bit 0 of the DMAR header Flags. When it is clear, DRHDMatchIOxAPIC skips its IOAPIC
        /// cross-check and returns true.
        /// </summary>
        const byte DMAR_FLAGS_INTERRUPT_REMAP_MASK = 0x1;
        /// <summary>
        /// ACPI signature used to fetch the MCFG table. Its allocation structures give the
        /// inclusive bus range of each PCI segment, which the ATSR and device-scope bus checks
        /// compare against.
        /// </summary>
        const string ACPI_MCFG_SIGNATURE = "MCFG";
        /// <summary>
        /// Clears the low 12 bits so that addresses are compared on 4 KB page boundaries. For
        /// example, 0xFED91234 masked gives 0xFED91000, so any VTBAR inside that page matches a
        /// DRHD based at the page start.
        /// </summary>
        const ulong DRHD_REGISTER_BASE_ADDR_MASK = 0xFFFFFFFFFFFFF000;

        /// <summary>
        /// HD audio device IDs that GetHdAudioDeviceList selects according to the PCH family flags.
        /// The pair ending _1/_2 used with GetDevicesInRange bounds an inclusive ID range, while
        /// the other values are looked up one ID at a time.
        /// </summary>
        const ushort PATSBURG_HD_AUDIO_DEVICEID = 0x1D20;
        const ushort WELLSBURG_HD_AUDIO_DEVICEID_1 = 0x8D20;
        const ushort WELLSBURG_HD_AUDIO_DEVICEID_2 = 0x8D21;
        const ushort LEWISBURG_HD_AUDIO_DEVICEID_1 = 0xA1F0;
        const ushort LEWISBURG_HD_AUDIO_DEVICEID_2 = 0xA270;
        const uint KB = 1024;
        /// <summary>
        /// GetEndPointDeviceList treats a header type 0 device on a VT-d unit's own bus as a
        /// non-endpoint when its device number is below this value, that is, devices 0 through 7.
        /// </summary>
        const byte MIN_ENDPOINT_DEVICE_VALUE = 8;

        const byte IS_PCI_EXPRESS_CAPABILITY_STRUCTURE = 0x10;
        const byte CAPABILITY_LIST_OFFSET_RELATIVE_TO_ID = 2;
        const byte ROOT_PORT_MASK = 0xF0;
        const byte ROOT_PORT_TYPE_FIELD_VALUE = 0x40;
        const byte PCH_PCIEX_ROOTPORT_DEVICENUM = 28;
        /// <summary>
        /// Bit 1 of the 64-bit capability register read at base + CAPABILITY_REGISTER_OFFSET.
        /// DRHDQueuedInvalidationSupport fails every DRHD with a non-zero base where this bit is
        /// clear.
        /// </summary>
        const ulong QUEUED_INVALIDATION_SUPPORT_MASK = 0x2;

        /// <summary>
        /// Inclusive device-ID bounds for CPU PCIe root ports, one pair per processor family.
        /// DrhdDeviceScopeValidSandyBridgeOrIvyBridgeEP and GetComplexPcIeRootPortDeviceList pass
        /// one pair to GetDevicesInRange, chosen by the CPU.Instance family flags.
        /// </summary>
        const ushort CPU_EXPRESS_ROOTPORT_MIN_ID = 0x3C01;
        const ushort CPU_EXPRESS_ROOTPORT_MAX_ID = 0x3C0B;
        const ushort CPU_EXPRESS_ROOTPORT_MIN_ID_IVYTOWN = 0xE01;
        const ushort CPU_EXPRESS_ROOTPORT_MAX_ID_IVYTOWN = 0xE0B;
        const ushort CPU_EXPRESS_ROOTPORT_MIN_ID_HASWELLEP = 0x2F01;
        const ushort CPU_EXPRESS_ROOTPORT_MAX_ID_HASWELLEP = 0x2F0B;
        const ushort CPU_EXPRESS_ROOTPORT_MIN_ID_BROADWELLEP = 0x6F01;
        const ushort CPU_EXPRESS_ROOTPORT_MAX_ID_BROADWELLEP = 0x6F0B;
        const ushort CPU_EXPRESS_ROOTPORT_MIN_ID_SKYLAKEEP = 0x2030;
        const ushort CPU_EXPRESS_ROOTPORT_MAX_ID_SKYLAKEEP = 0x2033;

        /// <summary>
        /// Inclusive device-ID bounds for DMA engines, paired per family in the same way. The
        /// _HASWELLEP and _BROADWELLEP pairs hold the same values as the DMA_ENGINE_* pairs below,
        /// which GetDmaEngineDeviceList uses.
        /// </summary>
        const ushort CRYSTAL_BEACH_DMA_ENGINE_MIN_ID = 0x3C20;
        const ushort CRYSTAL_BEACH_DMA_ENGINE_MAX_ID = 0x3C27;
        const ushort CRYSTAL_BEACH_DMA_ENGINE_MIN_ID_IVYTOWN = 0xE20;
        const ushort CRYSTAL_BEACH_DMA_ENGINE_MAX_ID_IVYTOWN = 0xE27;
        const ushort CRYSTAL_BEACH_DMA_ENGINE_MIN_ID_HASWELLEP = 0x2F20;
        const ushort CRYSTAL_BEACH_DMA_ENGINE_MAX_ID_HASWELLEP = 0x2F27;
        const ushort CRYSTAL_BEACH_DMA_ENGINE_MIN_ID_BROADWELLEP = 0x6F20;
        const ushort CRYSTAL_BEACH_DMA_ENGINE_MAX_ID_BROADWELLEP = 0x6F27;

        const ushort DMA_ENGINE_MIN_ID_HASWELLEP = 0x2F20;
        const ushort DMA_ENGINE_MAX_ID_HASWELLEP = 0x2F27;
        const ushort DMA_ENGINE_MIN_ID_BROADWELLEP = 0x6F20;
        const ushort DMA_ENGINE_MAX_ID_BROADWELLEP = 0x6F27;
        /// <summary>
        /// A single device ID rather than a range. GetDmaEngineDeviceList looks it up for both the
        /// IsSkylakeSP and IsCascadeLakeSp families.
        /// </summary>
        const ushort DMA_ENGINE_ID_SKYLAKE_SP = 0x2021;

        /// <summary>
        /// RmrrRegionsReservedForUsbAndIgfxCheck reads a 16-bit register at this offset and treats
        /// bit 1, given by GGC_REGISTER_IVD_MASK, as the IVD bit. The bit is enabled when clear.
        /// </summary>
        const uint HOST_BRIDGE_GGC_REG_OFFSET = 0x50;
        const uint GGC_REGISTER_IVD_MASK = 0x2;
        /// <summary>
        /// Highest device number, inclusive, that IsHaswellEpExcludeDevice and
        /// IsBroadwellEpExcludeDevice drop from a position-0 CPU bus. Devices 8 and up on that bus
        /// stay in the endpoint list.
        /// </summary>
        const int MAX_ENDPOINT_DEVICE_VALUE = 7;
        const int MAX_SKYLAKE_ENDPOINT_DEVICE_VALUE = 8;
        const int MAX_CASCADELAKE_ENDPOINT_DEVICE_VALUE = 8;
        #endregion

        #region member_data
        /// <summary>
        /// One entry per VT-d configuration device, recording its BDF, VTBAR enable state and VTBAR
        /// address. Only InitVtdEpData fills it and isMatchingIoapic reads it, so that method
        /// returns false for every DRHD until initialisation has run on this same instance.
        /// </summary>
        private List<VTDInfo> _vtdinfoList = new List<VTDInfo>();
        /// <summary>
        /// Enabled root ports that sit directly on a bus recorded in _cpuinfoList, together with
        /// their secondary and subordinate buses. InitVtdEpData fills it and GetRootportDeviceList
        /// turns it back into devices, so that list is empty before initialisation.
        /// </summary>
        private List<RootPortInfo> _rootinfoList = new List<RootPortInfo>();
        #endregion

        #region public_methods
        /// <summary>
        /// Public constructor
        /// </summary> 
        public VTdValidator()
        {
        }

        /// <summary>
        /// Static, so it is shared by every VTdValidator and keeps its entries between instances.
        /// InitVtdEpData only ever appends to it, and IsVtdEpDataInitialized becomes true as soon
        /// as it holds any entry.
        /// </summary>
        private static List<CPUInfo> _cpuinfoList = new List<CPUInfo>();
        /// <summary>
        /// Returns the live list rather than a copy, so callers see later appends and can change
        /// the contents.
        /// </summary>
        public static List<CPUInfo> GetCpuInfo
        {
            get { return _cpuinfoList; }
        }
        #endregion

        #region DMAR_VALIDATION_METHODS
        /// <summary>
        /// Verify that the checksum is accurate.
        /// </summary>
        /// <param name="DMAR">Instance of the DMAR to validate.</param>
        /// <param name="length">Length of the DMAR message.</param>
        /// <param name="expectedChecksum">Expected value of the Checksum</param>
        /// <returns>returns whether or not the DMAR checksum check passed.</returns>
        internal bool DMARChecksumCheck(byte[] DMAR, uint length, byte expectedChecksum)
        {
            using (Tracer t = new Tracer(THIS_MODULE))
            {
                // Guards the index range used by CalculateDmarCheckSum. A declared length larger
                // than the array, or an empty array, returns false instead of throwing
                // IndexOutOfRangeException.
                if (DMAR.Length < length || DMAR.Length == 0)
                {
                    return false;
                }
                // The recomputed byte is the value that makes all table bytes sum to zero modulo
                // 256. It is therefore compared directly with the stored checksum byte, instead of
                // re-summing the table with that byte included.
                byte chkSum = CalculateDmarCheckSum(length, DMAR);
                Logger.Write(string.Format("DMAR CheckSum should be 0x{0:X}, Checksum read from the DMAR Table = 0x{1:X}",
                    chkSum, expectedChecksum), THIS_MODULE, 3);
                return chkSum == expectedChecksum;
            }
        }
        /// <summary>
        /// Verify that the value of the DMAR Length is accurate.
        /// </summary>
        /// <param name="DMAR">Instance of the DMAR to validate.</param>
        /// <returns>returns whether or not the DMAR length check passed.</returns>
        internal bool DMARLengthCheck(byte[] DMAR)
        {
            using (Tracer t = new Tracer(THIS_MODULE))
            {
                // BitConverter.ToUInt32 throws when the array holds fewer than eight bytes, so a
                // truncated buffer raises an exception instead of returning false.
                uint length = BitConverter.ToUInt32(DMAR, DMAR_LENGTH_OFFSET);
                Logger.Write("DMAR table length: 0x" + length.ToString("X"), THIS_MODULE, 3);
                // For example, a length field of 0x30 (48) passes and 0x2C (44) fails. Only a
                // lower bound is enforced; the value is not compared with the actual array size
                // here.
                return length >= DMAR_MIN_LENGTH;
            }
        }
        /// <summary>
        /// Checks the DRHD INCLUDE_ALL_pci flag for last pci segment
        /// Checks if a segmentGroup has more than one DRHDs with include_all_pci flag set
        /// </summary>
        /// <param name="DRHDs"></param>
        /// <returns></returns>
        internal bool IncludeAllPciCheck(IList<VTd.DRHD> DRHDs)
        {
            // Rules enforced for each segment: only the DRHD that comes last in table order may
            // carry the include-all flag, and in the chipset's own segment that last DRHD must
            // carry it. Breaking either rule throws TestFailureException. An empty list, and any
            // compliant list, returns true.
            using (Tracer t = new Tracer(THIS_MODULE))
            {
                if (DRHDs.Count > 0)
                {
                    // Groups the DRHDs by segment number and keeps their table order inside each
                    // group, because the checks below depend on which DRHD comes last.
                    Dictionary<ushort, List<VTd.DRHD>> groupByNumber = new Dictionary<ushort, List<VTd.DRHD>>();

                    for (int i = 0; i < DRHDs.Count; i++)
                    {
                        if (groupByNumber.ContainsKey(DRHDs[i].Header.SegmentNumber) == false)
                        {
                            List<VTd.DRHD> groupList = new List<VTd.DRHD>();
                            groupList.Add(DRHDs[i]);
                            groupByNumber.Add(DRHDs[i].Header.SegmentNumber, groupList);
                        }
                        else
                        {
                            groupByNumber[DRHDs[i].Header.SegmentNumber].Add(DRHDs[i]);
                        }
                    }
                    foreach (KeyValuePair<ushort, List<VTd.DRHD>> drhdList in groupByNumber)
                    {
                        bool firstDrhdInThisSegment = true;
                        // Scans every DRHD in the group except the last; finding the flag here
                        // means include-all is not on the final entry. Example: segment 0 listed
                        // as [A flags=0, B flags=1] passes, while [B flags=1, A flags=0] fails at
                        // B. A group with one DRHD skips the scan entirely.
                        for (int dr = 0; dr < drhdList.Value.Count - 1; dr++)
                        {
                            if ((drhdList.Value[dr].Header.Flags & ALL_PCI_MASK) == ALL_PCI_MASK)
                            {                                
                                firstDrhdInThisSegment = false;                                
                                break;
                            }                            
                        }
                        if (firstDrhdInThisSegment == false)
                        {
                            throw new TestFailureException(string.Format(Resources.TestFailures.VTdValidator_IncludeALLPCIExistsError,
                                drhdList.Key));
                        }
                        // Only the segment that holds the current chipset device must end with an
                        // include-all DRHD. Other segments may end with a DRHD that lacks the
                        // flag.
                        if (Chipset.Instance.GetCurrentChipset().Bdf.Segment == drhdList.Key)
                        {
                            if ((drhdList.Value[drhdList.Value.Count - 1].Header.Flags & ALL_PCI_MASK) != 0x1)
                            {
                                throw new TestFailureException(string.Format(Resources.TestFailures.VTdValidator_IncludeALLPCIFlagNotSet,
                                  drhdList.Key));
                            }
                        }
                    }
                }
                return true;
            }
        }
        /// <summary>
        /// Checks if the drhd has INCLUDE_ALL set.
        /// </summary>
        /// <param name="DRHD"></param>
        /// <returns></returns>
        private bool IncludeAllPciCheck(VTd.DRHD DRHD)
        {
            using (Tracer t = new Tracer(THIS_MODULE))
            {
                // Overload used by the device-scope checks. It returns true when bit 0 of the
                // header Flags is set, whatever the other flag bits hold.
                return ((DRHD.Header.Flags & ALL_PCI_MASK) == ALL_PCI_MASK);
            }
        }
        /// <summary>
        /// Verifies that the DRHD Register Base Address is not 0
        /// </summary>
        /// <param name="DRHDs">List of DRHDs</param>
        /// <returns>Returns whether or not the DRHD Register Base Address is valid.</returns>
        internal bool DRHDBaseAddressCheck(IList<VTd.DRHD> DRHDs)
        {
            using (Tracer t = new Tracer(THIS_MODULE))
            {
                // Starts false so that an empty DRHD list fails. A non-empty list passes only when
                // no register base address is 0 or 0xFFFFFFFFFFFFFFFF, and the loop stops at the
                // first such address.
                bool bSuccess = false;
                if (DRHDs.Count > 0)
                {
                    bSuccess = true;
                    for (int i = 0; i < DRHDs.Count; i++)
                    {
                        if (DRHDs[i].Header.RegisterBaseAddress == 0 || DRHDs[i].Header.RegisterBaseAddress == 0xFFFFFFFFFFFFFFFF)
                        {
                            bSuccess = false;
                            break;
                        }
                    }
                }
                return bSuccess;
            }
        }

        /// <summary>
        /// Passes only when the list is non-empty and every register base address has its low 12
        /// bits clear, meaning it lies on a 4 KB boundary. For example, 0xFED90000 passes and
        /// 0xFED90800 fails.
        /// </summary>
        internal bool DRHDBaseAddressAlignedCheck(IList<VTd.DRHD> DRHDs)
        {
            using (Tracer t = new Tracer(THIS_MODULE))
            {
                bool bSuccess = false;
                if (DRHDs.Count > 0)
                {
                    Logger.Write("DRHD count > 0", "TXT", 3);
                    bSuccess = true;
                    for (int i = 0; i < DRHDs.Count; i++)
                    {
                        if ((DRHDs[i].Header.RegisterBaseAddress & 0xFFF) != 0)
                        {
                            bSuccess = false;
                            break;
                        }
                    }
                }
                return bSuccess;
            }
        }

        /// <summary>
        /// Each RMRR's inclusive size, limit − base + 1, must be a whole multiple of 4096. Base
        /// 0x1000 with limit 0x2FFF gives 0x2000 and passes; limit 0x2FFE gives 0x1FFF and fails.
        /// An empty list returns false.
        /// </summary>
        internal bool RMRRSizeCheck(IList<VTd.RMRR> RMRRs)
        {
            using (Tracer t = new Tracer(THIS_MODULE))
            {
                if (RMRRs.Count > 0)
                {
                    for (int j = 0; j < RMRRs.Count; j++)
                    {
                        var orginalRmrrHeader = RMRRs[j].Header;
                        if ((orginalRmrrHeader.ReservedMemRegionLimitAddress - orginalRmrrHeader.ReservedMemRegionBaseAddress + 1u) % 4096 != 0)
                        {
                            return false;
                        }
                    }
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Every RMRR base must be 4 KB aligned. Together with RMRRSizeCheck this makes each region
        /// start and end on page boundaries. An empty list also returns false here.
        /// </summary>
        internal bool RmrrAddressAlignedCheck(IList<VTd.RMRR> RMRRs)
        {
            using (Tracer t = new Tracer(THIS_MODULE))
            {
                if (RMRRs.Count > 0)
                {
                    for (int j = 0; j < RMRRs.Count; j++)
                    {
                        if ((RMRRs[j].Header.ReservedMemRegionBaseAddress & 0xFFF) != 0)
                        {
                            return false;
                        }
                    }
                    return true;
                }
                return false;
            }
        }
                    
        /// <summary>
        /// Checks ATSR device scopes against the hardware. At least one DRHD must report the
        /// capability bit tested below, and every scope in a segment listed in MCFG must be a
        /// sub-hierarchy that starts on a bus inside that segment's range and resolves to a root
        /// port.
        /// </summary>
        internal bool ATSRValidDeviceScope(IList<VTd.ATSR> ATSRs, IList<VTd.DRHD> drhds, IDriverLibAPI drivLib)
        {
            // With no ATSRs there is nothing to validate, so the method returns before any MMIO
            // read or ACPI table lookup.
            if (ATSRs.Count == 0)
            {
                return true;
            }

            // Reads each DRHD's 64-bit register at base + 0x10 over MMIO and stops at the first
            // one with bit 2 (mask 0x4) set. One such unit is enough; if none has the bit,
            // DeviceIOTLBNotSupportedError is raised.
            bool isDeviceIOTlbSupported = false;
            foreach (var drhd in drhds)
            {
                if (((DetectionEngine.Mmio.MMIoRead_64(drhd.Header.RegisterBaseAddress + CAPABILITY_REGISTER_OFFSET)) & 0x4) == 0x4)
                {
                    isDeviceIOTlbSupported = true;
                    break;
                }
            }
            if (!isDeviceIOTlbSupported)
            {
                throw new TestFailureException(Resources.TestFailures.DeviceIOTLBNotSupportedError);
            }

            #region Read the MCFG Table

            // Only the first MCFG table returned is parsed; its allocation structures map each
            // segment group to a start and end bus. An ATSR whose segment has no allocation
            // structure is never visited by the loop below.
            IList<AddressAllocationStruct> allocStructs = new McfgTable(DetectionEngine.AcpiRegistryApi.GetTable(ACPI_MCFG_SIGNATURE)[0].RawBytes).GetAllocStructs();
            #endregion
            foreach (var atsr in ATSRs)
            {                
                ushort atsrSegmentNumber = atsr.Header.SegmentNumber;

                foreach (var allocStruct in allocStructs)
                {
                    if (allocStruct.SegGrpNum == atsrSegmentNumber)
                    {
                        byte startBusNumber = allocStruct.StartBus;
                        byte endBusNumber = allocStruct.EndBus;

                        foreach (VTd.DEVICE_SCOPE deviceScope in atsr.DeviceScopes)
                        {
                            // A scope whose BDF path did not resolve to an enumerated PCI device
                            // is reported using the first BDF of its path and its type, before any
                            // of the checks that follow.
                            if (deviceScope.PciDevice == null)
                            {
                                throw new TestFailureException(string.Format(Resources.TestFailures.VTdValidator_ATSRDeviceNull, deviceScope.PathBDFs[0].Segment, deviceScope.PathBDFs[0].Bus,
                                        deviceScope.PathBDFs[0].Device, deviceScope.PathBDFs[0].Function, deviceScope.Type));
                            }

                            if (deviceScope.Type != VTd.DeviceType.PCISubHierachy)
                            {
                                throw new TestFailureException(Resources.TestFailures.DeviceScopeTypeNotSubhierarchy);
                            }

                            // The start bus must lie within the inclusive MCFG range for the
                            // segment. With StartBus 0 and EndBus 0x7F, a scope that starts at bus
                            // 0x80 fails.
                            if (deviceScope.StartBusNumber < startBusNumber || deviceScope.StartBusNumber > endBusNumber)
                            {
                                throw new TestFailureException(string.Format(Resources.TestFailures.BusNumberIsInvalidForSegmentError,
                                    deviceScope.StartBusNumber, startBusNumber, endBusNumber, atsrSegmentNumber));
                            }

                            // The device the scope resolves to must itself report IsRootPort; a
                            // sub-hierarchy that resolves to any other device is rejected.
                            if (deviceScope.PciDevice.IsRootPort() == false)
                            {
                                throw new TestFailureException(string.Format(Resources.TestFailures.DeviceTypeNotRootPort, deviceScope.PciDevice.Bdf.AsString()));
                            }
                        }

                    }
                }
            }
            // CheckDMI2BusSupport runs for every family except when CPU.Instance.IsSkylakeSP is
            // set, and only after every scope has passed.
            if (CPU.Instance.IsSkylakeSP == false)
            {
                CheckDMI2BusSupport(ATSRs);
            }
            return true;
        }

        private void CheckIsRootPort(IList<VTd.ATSR> ATSRs)
        {
            byte capList_pointer;
            byte capList_sub_pointer;
            PciExDevice root;
            foreach (var atsr in ATSRs)
            {
                foreach (VTd.DEVICE_SCOPE deviceScope in atsr.DeviceScopes)
                {
                    root = deviceScope.PciDevice;
                    ushort rootStatus = root.GetRegVal16(PCI_STATUS_REG);
                    
                    if ((rootStatus & CAPABILITY_REGISTER_OFFSET) != CAPABILITY_REGISTER_OFFSET)
                    {
                        throw new TestFailureException(string.Format(Resources.TestFailures.CapabilityListDoesNotExist,
                        root.Bdf.AsString()));
                    }
                    capList_pointer = root.GetRegVal08(CAPABILITY_LIST_POINTER_OFFSET);

                    if (root.GetRegVal08(capList_pointer) == CAPABILITY_REGISTER_OFFSET)
                    {
                        if ((root.GetRegVal16(capList_pointer + 2u) & 0xF0) != 0x40)
                        {
                            throw new TestFailureException(string.Format(Resources.TestFailures.DeviceTypeNotRootPort,
                            root.Bdf.AsString()));
                        }
                        return;
                    }
                    else
                    {
                        capList_sub_pointer = root.GetRegVal08(capList_pointer + 1u);
                        while (0x0000 != capList_sub_pointer)
                        {
                            capList_pointer = capList_sub_pointer;
                            if (root.GetRegVal08(capList_pointer) == CAPABILITY_REGISTER_OFFSET)
                            {
                                if ((root.GetRegVal16(capList_pointer + 2u) & 0xF0) != 0x40)
                                {
                                    throw new TestFailureException(string.Format(Resources.TestFailures.DeviceTypeNotRootPort,
                                    root.Bdf.AsString()));
                                }
                                return;
                            }
                            capList_sub_pointer = root.GetRegVal08(capList_pointer + 1u);
                        }
                        throw new TestFailureException(string.Format(Resources.TestFailures.DeviceTypeNotRootPort,
                            root.Bdf.AsString()));
                    }
                }
            }
        }
        /// <summary>
        /// Rejects two ATSR shapes in the chipset's segment. A scope on the chipset's bus whose
        /// final BDF is device 28 fails, and so does any ATSR there that has the include-all flag
        /// set.
        /// </summary>
        private void CheckDMI2BusSupport(IList<VTd.ATSR> ATSRs)
        {
            PciExDevice chipsets = Chipset.Instance.GetCurrentChipset();

            foreach (var atsr in ATSRs)
            {
                VTd.ATSR atsrTemp = atsr;
                foreach (var deviceScope in atsrTemp.DeviceScopes)
                {
                    if (atsrTemp.Header.SegmentNumber == chipsets.Bdf.Segment)
                    {
                        if (deviceScope.StartBusNumber == chipsets.Bdf.Bus)
                        {
                            // Compares the device number of the scope's last path BDF. The check
                            // therefore looks at the device the scope ends on, while the bus it
                            // tests is the scope's start bus.
                            if (GetLastBDF(deviceScope).Device == 28)
                            {
                                throw new TestFailureException(string.Format(Resources.TestFailures.ATSR_SBDF_MatchPCH,
                                    GetLastBDF(deviceScope).AsString()));
                            }
                        }
                    }
                }
                // The include-all test runs once per ATSR after its scopes are examined. An
                // include-all ATSR in the chipset segment therefore fails even when it lists no
                // scopes.
                if ((atsrTemp.Header.Flags & ALL_PCI_MASK) == ALL_PCI_MASK)
                {
                    if (atsrTemp.Header.SegmentNumber == chipsets.Bdf.Segment)
                    {
                        throw new TestFailureException(Resources.TestFailures.SegmentNumberMatchPCHSegment);
                    }
                }
            }
        }
        /// <summary>
        /// Verifies those xHCIs with Legacy USB3 support in their Extended Capabilities are covered by an RMRR ACPI Sub-structure 
        /// </summary>
        /// <param name="RMRRs"></param>
        /// <returns></returns>
        internal bool RMRRLegacyEmulationCheck(IList<VTd.RMRR> RMRRs, IList<PciExDevice> legacyHCIs)
        {
            // Every controller in legacyHCIs must appear as the last BDF of some RMRR device
            // scope; the first controller without one is logged and raised as a failure. An empty
            // controller list returns true even when there are no RMRRs.
            using (Tracer t = new Tracer(THIS_MODULE))
            {
                if (legacyHCIs.Count == 0)
                {
                    return true;
                }
                bool bFoundLegacyControllerInScope = false;
                for (int i = 0; i < legacyHCIs.Count; i++)
                {
                    // The flag is reset for each controller and also ends both inner loops as soon
                    // as a match is found, so each controller is matched at most once.
                    bFoundLegacyControllerInScope = false;
                    for (int j = 0; j < RMRRs.Count && bFoundLegacyControllerInScope==false; j++)
                    {
                        for (int k = 0; k < RMRRs[j].DeviceScopes.Count && bFoundLegacyControllerInScope==false; k++)
                        {
                            // Only the final element of the scope path is compared, field by
                            // field, with the controller's segment, bus, device and function.
                            BdfEx lastDeviceScope_BDF = GetLastBDF(RMRRs[j].DeviceScopes[k]);
                            if (lastDeviceScope_BDF.Segment == legacyHCIs[i].Bdf.Segment)
                            {
                                if (lastDeviceScope_BDF.Bus == legacyHCIs[i].Bdf.Bus)
                                {
                                    if (lastDeviceScope_BDF.Device == legacyHCIs[i].Bdf.Device)
                                    {
                                        if (lastDeviceScope_BDF.Function == legacyHCIs[i].Bdf.Function)
                                        {                                            
                                            bFoundLegacyControllerInScope = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (bFoundLegacyControllerInScope == false)
                    {
                        Logger.Write(string.Format("The Extended Capabilities list for xHCI USB controller at SBDF={0} " +
                            "indicates legacy emulation support, but there is no associated RMRR device scope.",
                            legacyHCIs[i].Bdf.AsString()), THIS_MODULE, 1);
                        throw new TestFailureException(string.Format(Resources.TestFailures.VTdValidator_USBContollerNotFound,
                            legacyHCIs[i].Bdf.AsString()));
                    }

                }
                // Reaching this line means every controller matched, because a miss throws above.
                // The value returned here is therefore always true.
                return bFoundLegacyControllerInScope;

            }
        }
        /// <summary>
        /// Verify that every RMRR lies in reserved memory and does not overlap physical memory.
        /// </summary>
        /// <param name="RMRRs">List of RMRRs.</param>
        /// <param name="reservedResourceList">Reserved memory resources</param>
        /// <param name="physMemResouceList">Physical memory resources</param>
        /// <returns>returns whether or not all RMRRs are valid.</returns>
        internal bool RMRR820ReservedMemoryCheck(IList<VTd.RMRR> RMRRs, VTd.RESOURCE_LIST reservedResourceList, VTd.RESOURCE_LIST physMemResouceList)
        {
            using (Tracer t = new Tracer(THIS_MODULE))
            {
                // Missing RMRRs return false rather than throwing, and so does an empty
                // reserved-memory list. An empty physical-memory list only skips the overlap step.
                if (RMRRs == null || RMRRs.Count == 0)
                {
                    Logger.Write("RMRR list null or 0 count", THIS_MODULE, 1);
                    return false;
                }
                // Both resource lists are reduced to memory-type descriptors. Parse errors inside
                // GetMemoryDescriptors become a DetectionException, which propagates out of this
                // check.
                List<MEMORY_DESCRIPTOR> reservedMemList = GetMemoryDescriptors(reservedResourceList);
                List<MEMORY_DESCRIPTOR> physMemList = GetMemoryDescriptors(physMemResouceList);

                if (reservedMemList == null || reservedMemList.Count == 0)
                {
                    Logger.Write("Reserved resource list null or 0 count", THIS_MODULE, 1);
                    return false;
                }

                bool bSuccess = true;
                // The loop stops at the first RMRR that fails, and only that RMRR's addresses are
                // logged; RMRRs that passed earlier are not logged.
                for (int i = 0; i < RMRRs.Count && bSuccess; i++)
                {
                    // first verify the RMRR is in the Reserved memory range
                    bSuccess = AddressRangeValidation(RMRRs[i], reservedMemList, AddressInRange);

                    // then verify that the RMRR isn't overlapping any physical memory (that would be very bad)
                    if (bSuccess && physMemList.Count > 0)
                    {
                        bSuccess = !AddressRangeValidation(RMRRs[i], physMemList,
                            (s, e, rs, re) => !AddressOutOfRange(s, e, rs, re));
                    }

                    if (!bSuccess)
                    {
                        Logger.Write(string.Format("RMRR failed, BaseAddress = 0x{0:X}, LimitAddress = 0x{1:X}",
                          RMRRs[i].Header.ReservedMemRegionBaseAddress, RMRRs[i].Header.ReservedMemRegionLimitAddress),
                          THIS_MODULE, 1);
                    }
                }

                return bSuccess;
            }
        }

        /// <summary>
        /// Checks that if the IGD is enabled and supported then there should be an RMRR in segment 0 with 
        /// device scope of pci bus 0, device 2, function 0x00
        /// </summary>
        /// <param name="RMRRs"></param>
        /// <returns>true / false</returns>
        internal bool RMRRDeviceScopeForIntegratedGraphics(IList<VTd.RMRR> RMRRs)
        {
            // Without enabled integrated graphics there is nothing to cover, so the check passes
            // without looking at the RMRRs.
            if (!Security.Instance.IsIntegratedGraphicsPresentAndEnabled)
            {
                return true;
            }

            foreach (var rmrr in RMRRs)
            {
                VTd.RMRR tempRmrr = rmrr;
                if (tempRmrr.Header.SegmentNumber == 0)
                {
                    foreach (var deviceScope in tempRmrr.DeviceScopes)
                    {
                        BdfEx deviceBdf = GetLastBDF(deviceScope);
                        // Looks for a segment-0 RMRR scope that starts at bus 0 and ends at device
                        // 2, function 0. The first such scope in any RMRR returns true; finding
                        // none throws instead of returning false.
                        if ((deviceScope.StartBusNumber == 0) && (deviceBdf.Device == 2) && (deviceBdf.Function == 0))
                        {
                            return true;
                        }
                    }
                }
            }

            throw new TestFailureException(Resources.TestFailures.VTdValidator_NoMachingDeviceInRMMR);
        }

        /// <summary>
        /// This test validates the following:
        /// Every RMRR defined for a. xHCI USB controller should have a device scope that specifies the BDF of the xHCI controller. 
        /// Other wise it is detection error.
        /// b. Integrated graphics device's RMRR should have device scope that specifies the BDF as 00:02:0 and 00:02.1
        /// </summary>
        /// <param name="RMRRs"> List of different RMRRs from the DMAR table</param>
        /// <param name="pciEnumerator">List of devices we are enumerating</param>
        /// <returns> true or false</returns>
        internal bool RmrrRegionsReservedForUsbAndIgfxCheck(IList<VTd.RMRR> RMRRs, IPciExEnumerator pciEnumerator)
        {
            // Each RMRR device scope must resolve to exactly one enumerated device, and that
            // device must be a USB controller, a UMA graphics controller or a device that
            // IsThunderboltController accepts; any other class throws. A graphics controller whose
            // subclass disagrees with its IVD bit only produces a logged warning.
            using (Tracer t = new Tracer(THIS_MODULE))
            {
                //For each RMRR, see if any of the device scope BFDs match with any of the USB controllers BFDs.
                foreach (var rmrr in RMRRs)
                {
                    foreach (var deviceScope in rmrr.DeviceScopes)
                    {
                        // BDFvalue must be set before FindDevices is called, because
                        // GetBdfExPredicate reads the target BDF from that field for every device
                        // it tests.
                        BDFvalue = GetLastBDF(deviceScope);
                        IList<PciExDevice> subHierarchyPCIsFound = pciEnumerator.FindDevices(GetBdfExPredicate);

                        //The FindDevices can either return 0 or 1 PciExDevice
                        if (subHierarchyPCIsFound.Count != 1)
                        {
                            throw new TestFailureException(string.Format(Resources.TestFailures.InvalidPciInfoCount,
                                BDFvalue.AsString()));
                        }

                        PciExDevice controller = subHierarchyPCIsFound.ElementAt(0);
                        if (IsUmaGraphicsController(controller))
                        {

                            #region Validate the Integrated Graphics Device Subclass Code
                            // IVD counts as enabled when bit 1 of the 16-bit register at 0x50 is
                            // clear. Enabled should pair with subclass 0x00 and disabled with
                            // 0x80. A mismatch only writes a warning, and the scope still passes.
                            bool ivdEnabled = (controller.GetRegVal16(HOST_BRIDGE_GGC_REG_OFFSET) & GGC_REGISTER_IVD_MASK) != GGC_REGISTER_IVD_MASK;
                            if (!((ivdEnabled && controller.SubclassCode == 0x00) ||
                               (!ivdEnabled && controller.SubclassCode == 0x80)))
                            {
                                Logger.Write(string.Format("WARNING - Integrated (UMA) graphics device sub-class code [0x{0:X}] mismatch with IVD Enable value [{1}]!",
                                controller.SubclassCode, ivdEnabled));
                            }
                            #endregion
                        }
                        else
                        {
                            if (!IsUsbController(controller) && !IsUmaGraphicsController(controller) && !IsThunderboltController(controller))
                            {
                                throw new TestFailureException(string.Format(Resources.TestFailures.InvalidControllerType,
                                    controller.ClassCode, controller.SubclassCode, controller.ProgIf, BDFvalue.AsString()));
                            }
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// The decision rests on the vendor ID alone: any device that reads 0xFFFF is accepted,
        /// whatever its class codes.
        /// </summary>
        internal bool IsThunderboltController(PciExDevice tbDev)
        {
            /*
                "There are currently 4 type of Thunderbolt PCIe devices
                - include 
                USB3
                - CIO
                - NHI - local to the xhci controller
                - Bridge - parent to the xhci controller.

                (ICLID) USB3 is the only device that has a vendor ID and the remaining 3 appears as xff."
             */
            if (tbDev.VendorID == 0xFFFF)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Validates that the host address width accurately reflects the hardware 
        /// configuration. A number of checks are performed to verify that the HAW 
        /// value is internally and externally consistent. Checks include -
        /// - HAW must not exceed the CPU's physical address width per processor specifications.
        /// - The CPU/PCH reporting of the HPA is greater than the HAW value determined 
        ///   through the DMAR test to ensure address translation configurations establishe
        ///   by the BIOS are consistent between the chipset VT-d unit and the CPU..
        ///     - DRHDs are for the CPU VT-d unit for CPU attached devices(PEGx, DMIx)
        ///     - DRHDs are for the PCH VT-d unit for PCH attached devices (GFX, USB)
        /// - Maximum Guest Address Width (MGAW) must not be less than the HAW value
        /// </summary>
        /// <param name="dmarHAW">Host address width from the DMAR table.</param>
        /// <param name="minCpuPAW">Minimum of the Physical Address Width (determined for all processors)</param>
        /// <param name="chipsetHpa">Host physical address reported by the PCH.</param>
        /// <param name="drhds">List of the DRHD tables.</param>
        /// <returns>Returns whether or how the DMAR passes the HAW/HPA check.</returns>
        internal bool DMARValidateHPAndGPA(uint dmarHAW, ushort minCpuPAW, ulong chipsetHpa, IList<VTd.DRHD> drhds)
        {
            using (Tracer t = new Tracer(THIS_MODULE))
            {
                Logger.Write("Minimum CPU PAW found = " + minCpuPAW, THIS_MODULE, 3);

                // Check that the DMAR table value does not exceed the minimum of the CPUs' PAW
                // The HAW represents the minimum physical addressing limit for DMA devices.  The system as a whole must support
                // this physical HAW value to maintain the VT-d architectural defined isolation.
                if (dmarHAW > minCpuPAW)
                {
                    throw new TestFailureException(string.Format(Resources.TestFailures.HAWExceedsPAW, (uint)dmarHAW, (uint)minCpuPAW));
                }
                // Fails when the chipset-reported value is smaller than the DMAR host address
                // width. For example, chipsetHpa 39 with dmarHAW 46 throws. Both width checks
                // throw rather than return false.
                if (chipsetHpa < dmarHAW)
                {
                    throw new TestFailureException(string.Format(Resources.TestFailures.HPAExceedsHAW, (ulong)chipsetHpa, (uint)dmarHAW));
                }

                //Maximum Guest Address Width is derived by adding 1 to the value of the
                //MGAW field (bits 21:16) of the CAPABILITY register
                for (int i = 0; i < drhds.Count; i++)
                {
                    // Example: a capability value of 0x002F0000 masks to 0x2F0000 and shifts down
                    // to 47, giving an MGAW of 48. That passes for any dmarHAW up to 48 and fails
                    // for 49 or more.
                    ulong capReg = drhds[i].Registers[VTd.DRHD_REGISTER_OFFSET.CapabilitiesRegister];
                    ulong mgawField = capReg & 0x3F0000;
                    ulong MGAW = (mgawField >> 16) + 1;

                    if (MGAW < dmarHAW)
                    {
                        // The failure message identifies the DRHD by its index in table order, not
                        // by its base address.
                        throw new TestFailureException(string.Format(Resources.TestFailures.HAWExceedsMGAW,
                            i, MGAW, (uint)dmarHAW));
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// This method validates DRHD based on the devices in the PCI config files.
        /// Given a list of DRHD structs, validate that-
        /// 1. The list of PCI and PCI-E devices only has Graphics Devices that are intended to be defined
        ///    by the INCLUDE ALL FLAG. This assumes that the CV test environment will not have Graphics
        ///    devices other than those Intel integrated Graphics.
        /// 2. Each segment must have a default drhd entry.
        /// 3. Each segment can have only one default drhd entry.
        /// 4. The IGFX device in PCI is covered in an appropriate DRHD header of type InClude_ALL flag set
        ///    and that the VTBAR is enabled.
        /// 5. No PCI Config devices in the DRHD header are of type include ALL flag set and VTD bar is enabled.
        /// </summary>
        /// <param name="drhds">List of DRHD tables.</param>
        /// <param name="cpu">The CPU instance.</param>
        /// <param name="pciEnumerator">PCI location Class.</param>
        /// <returns>Returns whether or not the DRHDs are validate.</returns>
        internal bool DRHDDeviceScopeValid(IList<VTd.DRHD> drhds, CPU cpu, IPciExEnumerator pciEnumerator)
        {
            using (Tracer t = new Tracer(THIS_MODULE))
            {
                IList<PciExDevice> pcis = pciEnumerator.GetDevices();

                #region Verify that the MCHBAR is Enabled
                // The MCHBAR must be enabled for this hardware to operate.
                if (CPU.Instance.MCHBAR == 0 || CPU.Instance.MCHBAR == ulong.MaxValue)
                {
                    throw new TestFailureException(string.Format(Resources.TestFailures.InvalidMCHBAR, CPU.Instance.MCHBAR));
                }
                if (!CPU.Instance.IsMCHBarEnabled)
                {
                    throw new TestFailureException(Resources.TestFailures.DisabledMCHBAR);
                }
                
                #endregion
                
                #region IGD is Enabled check
                VTd.DRHD? gfxDrhd = null;

                // A graphics DRHD is looked up only when exactly one device sits at 0:0:2.0 or
                // 0:0:2.1 and the IGD, VTDD and graphics VTBAR flags are all set. Otherwise
                // gfxDrhd stays null through the coverage loop below.
                bool isDRHDRequiredForIGFX = IsDRHDRequiredForIGFX(cpu, pcis);
                if (isDRHDRequiredForIGFX)
                {
                    try
                    {
                        // Any exception raised while reading the graphics VTBAR address, of any
                        // type, is reported as the graphics VTBAR not being enabled.
                        gfxDrhd = FindDRHD(drhds, cpu.GFXVTBARAddress);
                    }
                    catch (Exception)
                    {
                        throw new TestFailureException(Resources.TestFailures.GFXVTBARNotEnabled);
                    }

                    if (!gfxDrhd.HasValue)
                    {
                        throw new TestFailureException(string.Format(Resources.TestFailures.EnabledGFXVTDBARNoDRHD,
                            cpu.GFXVTBARAddress));
                    }
                    // The graphics DRHD must list its devices explicitly, so the include-all flag
                    // on it fails.
                    if (IncludeAllPciCheck(gfxDrhd.Value))
                    {
                        throw new TestFailureException(string.Format(Resources.TestFailures.InvalidPciAllSetting));
                    }
                }
                #endregion
                
                #region Include_ALL_Flag_Defaults
                VTd.DRHD? drhdDefault = null;
                // Find the Default included drhd.
                try
                {
                    // Unlike the graphics lookup, only DetectionException is translated here.
                    // Other exceptions raised while reading VTDPVC0BARAddress propagate unchanged.
                    drhdDefault = FindDRHD(drhds, cpu.VTDPVC0BARAddress);
                }
                catch (DetectionException)
                {
                    throw new TestFailureException(Resources.TestFailures.VTDPVC0BARNotEnabled);
                }
                if (!drhdDefault.HasValue)
                {
                    throw new TestFailureException(string.Format(Resources.TestFailures.DefaultDRHDMissing,
                    cpu.VTDPVC0BARAddress));
                }
                // An include-all default DRHD may still carry IOAPIC or other non-PCI scopes; only
                // endpoint and sub-hierarchy scopes on it are rejected.
                if (IncludeAllPciCheck(drhdDefault.Value))
                {
                    //Ensure that the DRHD with include ALL flag doesn't have any device scope.
                    if (DeviceScopeTypeFound(drhdDefault.Value, VTd.DeviceType.PCIEndPoint) ||
                        DeviceScopeTypeFound(drhdDefault.Value, VTd.DeviceType.PCISubHierachy))
                    {
                        throw new TestFailureException(string.Format(Resources.TestFailures.InvalidDeviceScopeInDRHD,
                            drhdDefault.Value.Header.RegisterBaseAddress,
                            DeviceScopeTypeFound(drhdDefault.Value, VTd.DeviceType.PCIEndPoint) ? "PCI Endpoint Device" : "PCI Sub-hierarchy"));
                    }
                }

                // Verify that each device in the PCI config space is covered by the appropriate DRHD entry
                // The Integrated Graphics need to be defined by the default DRHD with the INCLUDE_ALL flag set.  All others should
                // not be defined by the default.
                foreach (PciExDevice pci in pcis)
                {
                    // Graphics identity comes from bus, device and function only, with the segment
                    // ignored. Such a device must appear in the graphics DRHD and must not appear
                    // in the default one.
                    if (iGFXPCI(pci))
                    {
                        // Integrated Graphics is not contained by the default drhd
                        if (PCIInDRHD(pci, gfxDrhd) == false || PCIInDRHD(pci, drhdDefault))
                        {
                            throw new TestFailureException(string.Format(Resources.TestFailures.IGFXInWrongDRHD, pci.Bdf.AsString()));
                        }
                    }
                    else
                    {
                        // Non-Integrated Graphics is contained by the default drhd
                        if (((gfxDrhd.HasValue) && (PCIInDRHD(pci, gfxDrhd))) || (!IncludeAllPciCheck(drhdDefault.Value) && !PCIInDRHD(pci, drhdDefault)))
                        {
                            throw new TestFailureException(string.Format(Resources.TestFailures.PciInWrongDRHD, pci.Bdf.AsString()));
                        }
                    }
                }
                #endregion
                return true;
            }
        }

        #endregion
        #region dmar_with_known_processors

        /// <summary>
        /// For every ANDD-type scope in any DRHD, exactly one ANDD must have a device number equal
        /// to the scope's enumeration ID. Zero or several matches are logged and return false
        /// instead of throwing.
        /// </summary>
        internal bool DrhdDeviceScopeIsUniqueInAndds(IList<VTd.DRHD> drhds, IList<VTd.ANDD> andds)
        {
            foreach (VTd.DRHD drhd in drhds)
            {
                foreach (VTd.DEVICE_SCOPE devScope in drhd.DeviceScopes)
                {
                    if (devScope.Type == VTd.DeviceType.ANDD)
                    {
                        int count = 0;
                        foreach (VTd.ANDD andd in andds)
                        {
                            if (devScope.EnumerationID == andd.Header.DeviceNumber)
                            {
                                count++;
                            }
                        }

                        if (count > 1)
                        {
                            Logger.Write(
                                string.Format("ACPI namespace device with enumeration ID {0}, is not unique in ANDD structures.", 
                                    devScope.EnumerationID));
                            return false;
                        }

                        if (count == 0)
                        {
                            Logger.Write(
                                string.Format("ACPI namespace device with enumeration ID {0}, does not exist in any ANDD structure.",
                                    devScope.EnumerationID));
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The reverse direction of DrhdDeviceScopeIsUniqueInAndds: each ANDD's device number must
        /// be referenced by exactly one ANDD-type scope across all DRHDs. The object name is
        /// decoded as UTF-8 only for the log message.
        /// </summary>
        internal bool AcpiNameSpaceDeviceIsUniqueInDRHD(IList<VTd.DRHD> drhds, IList<VTd.ANDD> andds)
        {
            foreach (VTd.ANDD andd in andds)
            {
                int count = 0;
                foreach (VTd.DRHD drhd in drhds)
                {
                    foreach (VTd.DEVICE_SCOPE devScope in drhd.DeviceScopes)
                    {
                        if (devScope.Type == VTd.DeviceType.ANDD && devScope.EnumerationID == andd.Header.DeviceNumber)
                        {
                            count++;
                        }
                    }
                }

                if (count > 1)
                {
                    Logger.Write(
                        string.Format("ACPI namespace device: {0}, ID: 0x{1:X}, is not unique in DRHD.",
                            Encoding.UTF8.GetString(andd.ACPIObjectName, 0, andd.ACPIObjectName.Length), andd.Header.DeviceNumber));
                    return false;
                }

                if (count == 0)
                {
                    Logger.Write(
                        string.Format("ACPI namespace device: {0}, ID: 0x{1:X}, is not found in DRHD.",
                            Encoding.UTF8.GetString(andd.ACPIObjectName, 0, andd.ACPIObjectName.Length), andd.Header.DeviceNumber));
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Decodes each ANDD object name as UTF-8. The name must start with a backslash and end
        /// with a NUL, and the dot-separated segments between them must match the regular
        /// expression below. The first bad name is logged and returns false; an empty name array
        /// makes the first index throw IndexOutOfRangeException.
        /// </summary>
        internal bool IsValidACPIObjectNameSyntax(IList<VTd.ANDD> andds)
        {
            foreach (VTd.ANDD andd in andds)
            {
                string acpiObjectName = Encoding.UTF8.GetString(andd.ACPIObjectName, 0, andd.ACPIObjectName.Length);
                // start with a single backslash character.
                if (acpiObjectName[0] != '\\')
                {
                    Logger.Write(
                        string.Format("ACPI object name does not start with a single backslash. Name: {0}, ID: 0x{1:X}.",
                            acpiObjectName, andd.Header.DeviceNumber));
                    return false;
                }

                // Ensure that the field ends with a null character (0x00).
                if (acpiObjectName[acpiObjectName.Length - 1] != 0)
                {
                    Logger.Write(
                        string.Format("ACPI object name does not have a null terminator. Name: {0}, ID: 0x{1:X}.",
                            acpiObjectName, andd.Header.DeviceNumber));
                    return false;
                }

                // Each name segment is an uppercase letter or underscore followed by zero to three name characters
                foreach (string s in acpiObjectName.Substring(1, acpiObjectName.IndexOf('\0') - 1).Split('.'))
                {
                    // A segment is one character from A–Z or underscore, followed by at most three
                    // from A–Z, 0–9 or underscore. Lower-case letters, and segments longer than
                    // four characters, fail.
                    if (!Regex.IsMatch(s, "^([A-Z_]){1}([A-Z0-9_]){0,3}$"))                        
                    {
                        Logger.Write(
                            string.Format("ACPI object name format is not valid. Name: {0}, ID: 0x{1:X}.",
                                acpiObjectName, andd.Header.DeviceNumber));
                        return false;
                    }

                }
            }
            return true;
        }

        /// <summary>
        /// Device IDs of each family's VT-d configuration device. GetEpProcessorMmapVtdCoreDeviceId
        /// picks one of them, and several methods enumerate the 0x2024 and 0x2034 values together.
        /// </summary>
        public const ushort SANDYBRIDGE_EP_MMAP_VTD_CONFIG_REGS_DEVICEID = 0x3c28;
        public const ushort IVYBRIDGE_EP_MMAP_VTD_CONFIG_REGS_DEVICEID = 0xe28;
        public const ushort HASWELL_EP_MMAP_VTD_CONFIG_REGS_DEVICEID = 0x2f28;
        public const ushort BROADWELL_EP_MMAP_VTD_CONFIG_REGS_DEVICEID = 0x6F28;
        public const ushort SKYLAKE_SP_MMAP_VTD_CONFIG_REGS_DEVICEID = 0x2024;
        public const ushort CASCADE_LAKE_SP_MMAP_VTD_CONFIG_REGS_DEVICEID = 0x2034;
        public const ushort  INTEL_VENDORID = 0x8086;          
        /// <summary>
        /// The first family flag that is set wins, in the order written. When no flag is set,
        /// SANDYBRIDGE_EP_MMAP_VTD_CONFIG_REGS_DEVICEID is returned, so every CPU yields some ID.
        /// </summary>
        public static ushort GetEpProcessorMmapVtdCoreDeviceId()
        {
            if (CPU.Instance.IsCascadeLakeSp)
            {
                return CASCADE_LAKE_SP_MMAP_VTD_CONFIG_REGS_DEVICEID;
            }

            if (CPU.Instance.IsSkylakeSP)
            {
                return SKYLAKE_SP_MMAP_VTD_CONFIG_REGS_DEVICEID;
            }

            if (CPU.Instance.IsHaswellEP)
            {
                return HASWELL_EP_MMAP_VTD_CONFIG_REGS_DEVICEID;
            }

            if (CPU.Instance.IsBroadwellEP)
            {
                return BROADWELL_EP_MMAP_VTD_CONFIG_REGS_DEVICEID;
            }

            if (CPU.Instance.IsIvyTown)
            {
                return IVYBRIDGE_EP_MMAP_VTD_CONFIG_REGS_DEVICEID;
            }

            return SANDYBRIDGE_EP_MMAP_VTD_CONFIG_REGS_DEVICEID;
        }

        /// <summary>
        /// Uses the same family order and fallback as GetEpProcessorMmapVtdCoreDeviceId, but
        /// returns the IOAPIC device ID.
        /// </summary>
        internal ushort GetEpProcessorIoapicDeviceId()
        {
            if (CPU.Instance.IsCascadeLakeSp)
            {
                return CASCADE_LAKE_SP_IOAPIC_DEVICEID;
            }

            if (CPU.Instance.IsSkylakeSP)
            {
                return SKYLAKE_SP_IOAPIC_DEVICEID;
            }

            if (CPU.Instance.IsHaswellEP)
            {
                return HASWELL_EP_IOAPIC_DEVICEID;
            }

            if (CPU.Instance.IsBroadwellEP)
            {
                return BROADWELL_EP_IOAPIC_DEVICEID;
            }

            if (CPU.Instance.IsIvyTown)
            {
                return IVYBRIDGE_EP_IOAPIC_DEVICEID;
            }

            return SANDYBRIDGE_EP_IOAPIC_DEVICEID;
        }

       
        /// <summary>
        /// IOAPIC device IDs that GetEpProcessorIoapicDeviceId returns. GetIoapicDeviceList and
        /// DmarValidIoapicSandyBridgeOrIvyBridgeEP use the last two families' values together.
        /// </summary>
        const ushort SANDYBRIDGE_EP_IOAPIC_DEVICEID = 0x3c2c;
        const ushort IVYBRIDGE_EP_IOAPIC_DEVICEID = 0xe2c;
        const ushort HASWELL_EP_IOAPIC_DEVICEID = 0x2f2c;
        const ushort BROADWELL_EP_IOAPIC_DEVICEID = 0x6f2c;
        const ushort SKYLAKE_SP_IOAPIC_DEVICEID = 0x2026;
        const ushort SKYLAKE_SP_IOAPIC_DEVICEID_2 = 0x2036;
        const ushort CASCADE_LAKE_SP_IOAPIC_DEVICEID = 0x2036;

        /// <summary>
        /// Full coverage check built from the helpers below. It finds the legacy CPU and gathers
        /// root ports on every VT-d unit's bus and uncore bus, plus device-30 bridges. It then
        /// requires DRHD coverage for IOAPICs, HD audio, DMA engines, root ports, bridges and
        /// endpoints, in that order. A missing legacy CPU or an empty root-port list returns false;
        /// coverage failures throw.
        /// </summary>
        internal bool DrhdDeviceScopeValidSandyBridgeOrIvyBridgeEP(IList<VTd.DRHD> drhds, IPciExEnumerator pciEnumerator)
        {
            IList<PciExDevice> mmapVtdDeviceList = pciEnumerator.GetDevices(INTEL_VENDORID, GetEpProcessorMmapVtdCoreDeviceId(), null);
            IList<PciExDevice> enabledDeviceList = pciEnumerator.GetEnabledDevices();
            IList<PciExDevice> rootPortList = new List<PciExDevice>();

            PciExDevice legacyCPU;

            // The legacy CPU is the VT-d device on the chipset's segment and bus. Its VTBAR is the
            // one the audio checks compare against, so the method returns false early when it is
            // not found.
            if ((legacyCPU = GetLegacyProcessor(mmapVtdDeviceList)) != null)
            {
                Logger.Write(string.Format("Found legacy CPU, {0} deviceID= 0x{1:X}", 
                    legacyCPU.Bdf.AsString(), legacyCPU.DeviceID));
            }
            else
            {
                Logger.Write(string.Format("Did not find legacy CPU."));
                return false;
            }

            foreach (PciExDevice dev in mmapVtdDeviceList)
            {
                // IsVTBarEnabledAndInOneOfDRHDs throws rather than returning false. Any VT-d
                // device with a disabled VTBAR, or with no matching DRHD, therefore ends the whole
                // check here.
                if (IsVTBarEnabledAndInOneOfDRHDs(drhds, dev, 0))
                {
                    // get uncore bus for the CPU
                    byte uncoreBus = CPU.Instance.GetCpuUncoreBus(dev.Bdf.Segment, dev.Bdf.Bus);
                    // enumerate all devices for the same segment and bus
                    foreach (PciExDevice p in enabledDeviceList)
                    {
                        if (p.Bdf.Segment == dev.Bdf.Segment)
                        {
                            // Root ports are collected from both the VT-d device's own bus and the
                            // uncore bus that GetCpuUncoreBus reports for it. Only header type 1
                            // devices that report IsRootPort are kept.
                            if (p.Bdf.Bus == dev.Bdf.Bus || p.Bdf.Bus == uncoreBus)
                            {
                                // Check to see if device is a PCI bridge
                                if (p.HeaderType == 1 && p.IsRootPort())
                                {
                                    Logger.Write(string.Format("Device is root port {0}, deviceID = 0x{1:X}",
                                        p.Bdf.AsString(), p.DeviceID));
                                    rootPortList.Add(p);
                                }
                            }
                        }
                    }
                }
            }

            // Add the bridges found at device 30 of each VT-d bus
            foreach (PciExDevice rootPort in mmapVtdDeviceList)
            {
                // Probes device 30 on each VT-d bus, using the VT-d device's function, and reads
                // the 16-bit device ID at offset 2. Only the listed IDs add a new PciExDevice to
                // the root-port list, so each VT-d device adds at most one entry here.
                BdfEx cpu3Root = new BdfEx(rootPort.Bdf.Segment, rootPort.Bdf.Bus, 30, rootPort.Bdf.Function);
                ushort deviceId = DetectionEngine.PciExpressCfg.GetPciRegVal16(cpu3Root, 2);
                if ((deviceId == 0x1D25) ||
                   (deviceId == 0x1E25) ||
                   (deviceId == 0x244E) ||
                   (deviceId == 0x2448) ||
                   (deviceId == 0x1C25))
                {
                    PciExDevice dev = new PciExDevice(cpu3Root, DetectionEngine.PciExpressCfg);
                    rootPortList.Add(dev);
                }
            }
            
            // An empty list returns false before any coverage check. The bridge and endpoint
            // checks below resolve upstream ports from this list.
            if (rootPortList.Count == 0)
            {
                Logger.Write("Root Port Device List is Empty");
                return false;
            }
            // The IOAPIC check's return value is ignored because it throws on failure. Reaching
            // the next line means every enabled IOAPIC was covered.
            CheckIoapicInDrhd(drhds, pciEnumerator);
            // The legacy CPU bus's isochronous setting selects the audio rule. Isochronous audio
            // must be listed in the DRHD at VTBAR + 0x1000; otherwise it must be in the DRHD at
            // the VTBAR itself, either listed or covered by include-all.
            if (CPU.Instance.VTISOCHCTRIsIsoch(legacyCPU.Bdf.Segment, legacyCPU.Bdf.Bus))
            {                
                CheckHighDefAudioForISOCH(drhds, pciEnumerator, legacyCPU);
            }
            else
            {             
                CheckHighDefAudioForNonIsoch(drhds, pciEnumerator, legacyCPU);
            }

            // Devices on any VT-d unit's uncore bus are removed before endpoints are chosen, so
            // those devices never need endpoint coverage.
            IList<PciExDevice> cpuUncoreExcludedList = GetCpuUncoreExcludedList(enabledDeviceList, mmapVtdDeviceList);
            IList<PciExDevice> rootPorts = new List<PciExDevice>();
            IList<PciExDevice> cb = new List<PciExDevice>();

            // The root-port and DMA-engine ID ranges follow the family flags. The fourth pair is
            // used when none of the listed flags is set.
            if (CPU.Instance.IsIvyTown)
            {
                rootPorts = pciEnumerator.GetDevicesInRange(INTEL_VENDORID, (ushort)CPU_EXPRESS_ROOTPORT_MIN_ID_IVYTOWN, (ushort)CPU_EXPRESS_ROOTPORT_MAX_ID_IVYTOWN, true);
                cb = pciEnumerator.GetDevicesInRange(INTEL_VENDORID, (ushort)CRYSTAL_BEACH_DMA_ENGINE_MIN_ID_IVYTOWN, (ushort)CRYSTAL_BEACH_DMA_ENGINE_MAX_ID_IVYTOWN, true);
            } 
            else if (CPU.Instance.IsHaswellEP)
            {
                rootPorts = pciEnumerator.GetDevicesInRange(INTEL_VENDORID, (ushort)CPU_EXPRESS_ROOTPORT_MIN_ID_HASWELLEP, (ushort)CPU_EXPRESS_ROOTPORT_MAX_ID_HASWELLEP, true);
                cb = pciEnumerator.GetDevicesInRange(INTEL_VENDORID, (ushort)CRYSTAL_BEACH_DMA_ENGINE_MIN_ID_HASWELLEP, (ushort)CRYSTAL_BEACH_DMA_ENGINE_MAX_ID_HASWELLEP, true);
            }
            else if (CPU.Instance.IsBroadwellEP)
            {
                rootPorts = pciEnumerator.GetDevicesInRange(INTEL_VENDORID, (ushort)CPU_EXPRESS_ROOTPORT_MIN_ID_BROADWELLEP, (ushort)CPU_EXPRESS_ROOTPORT_MAX_ID_BROADWELLEP, true);
                cb = pciEnumerator.GetDevicesInRange(INTEL_VENDORID, (ushort)CRYSTAL_BEACH_DMA_ENGINE_MIN_ID_BROADWELLEP, (ushort)CRYSTAL_BEACH_DMA_ENGINE_MAX_ID_BROADWELLEP, true);
            }
            else
            {
                rootPorts = pciEnumerator.GetDevicesInRange(INTEL_VENDORID, (ushort)CPU_EXPRESS_ROOTPORT_MIN_ID, (ushort)CPU_EXPRESS_ROOTPORT_MAX_ID, true);
                cb = pciEnumerator.GetDevicesInRange(INTEL_VENDORID, (ushort)CRYSTAL_BEACH_DMA_ENGINE_MIN_ID, (ushort)CRYSTAL_BEACH_DMA_ENGINE_MAX_ID, true);
            }

            CheckDMAEngineDeviceScopeHasAppropriateDRHD(drhds, cb);
            CheckRootPortDeviceScopeHasAppropriateDRHD(drhds, rootPorts);
            // Root ports are checked twice, once from the device-ID range list and once from the
            // bus scan above, because the two lists can hold different devices.
            CheckRootPortDeviceScopeHasAppropriateDRHD(drhds, rootPortList);
            PCISwitchOrBridgeDeviceScopeTests(drhds, enabledDeviceList, rootPortList);            

            // Endpoints are the header type 0 devices left after uncore removal, minus those below
            // device 8 on a VT-d unit's own bus.
            IList<PciExDevice> cpuEndPointList = GetEndPointDeviceList(cpuUncoreExcludedList, mmapVtdDeviceList);
            CheckEndPointDeviceHasAppropriateDRHD(drhds, cpuEndPointList, rootPortList);

            return true;
        }

        /// <summary>
        /// Validates that every enabled DMA engine is covered by an appropriate DRHD.
        /// </summary>
        /// <param name="drhds"></param>
        /// <param name="pciEnumerator"></param>
        /// <returns></returns>
        internal bool DmaEnginesCoveredByValidDrhd(IList<VTd.DRHD> drhds, IPciExEnumerator pciEnumerator)
        {
            // Every exception, including TestFailureException from the coverage helper, is
            // rethrown as a new TestFailureException that carries only the message, so the
            // original type and stack trace are lost.
            try
            {
                // For a family without a DMA-engine entry the list is empty, and the check passes.
                IList<PciExDevice> dmaDevices = GetDmaEngineDeviceList(pciEnumerator);
                CheckDMAEngineDeviceScopeHasAppropriateDRHD(drhds, dmaDevices);
                return true;
            }
            catch (Exception ex)
            {
                throw new TestFailureException(ex.Message);
            }
        }

        /// <summary>
        /// Selects root ports on the PCH's segment and bus at devices 27, 28 or 29 from the list
        /// that InitVtdEpData built. Each must be covered by an include-all DRHD at its VTBAR or
        /// named in a sub-hierarchy scope of that DRHD. Without prior initialisation the list is
        /// empty and the method returns true.
        /// </summary>
        internal bool PchPcieRootPortsCoveredByValidDrhd(IList<VTd.DRHD> drhds, IPciExEnumerator pciEnumerator)
        {
            try
            {
                IList<PciExDevice> pchRootsDevList = new List<PciExDevice>();
                IList<PciExDevice> rootPortDevList = GetRootportDeviceList(pciEnumerator);
                BdfEx pchbdf = PchFactory.GetPch().Bdf;
                foreach (PciExDevice device in rootPortDevList)
                {
                    if (pchbdf.Segment == device.Bdf.Segment)
                    {
                        if (pchbdf.Bus == device.Bdf.Bus)
                        {
                            if (device.Bdf.Device == 27 || device.Bdf.Device == 28 || device.Bdf.Device == 29)
                            {
                                pchRootsDevList.Add(device);
                            }
                        }
                    }
                }

                CheckRootPortDeviceScopeHasAppropriateDRHD(drhds, pchRootsDevList);

                return true;
            }
            catch (Exception ex)
            {
                throw new TestFailureException(ex.Message);
            }

        }

        /// <summary>
        /// Treats every enabled header type 1 device that is not in the initialised root-port list
        /// as a switch or bridge. Failures are rewrapped in the same way as in
        /// DmaEnginesCoveredByValidDrhd.
        /// </summary>
        internal bool PcieSwitchesAndBridgesCoveredByValidDrhd(IList<VTd.DRHD> drhds, IPciExEnumerator pciEnumerator)
        {
            try
            {
                IList<PciExDevice> enabledDeviceList = pciEnumerator.GetEnabledDevices();
                IList<PciExDevice> rootPortDevList = GetRootportDeviceList(pciEnumerator);

                PCISwitchOrBridgeDeviceScopeTests(drhds, enabledDeviceList, rootPortDevList);

                return true;
            }
            catch (Exception ex)
            {
                throw new TestFailureException(ex.Message);
            }
        }

        /// <summary>
        /// For the two newest families, devices with both configuration-device IDs are gathered, so
        /// the legacy CPU is found whichever ID it carries. Without a legacy CPU the method returns
        /// false.
        /// </summary>
        internal bool IsHdAudioCoveredByValidDrhd(List<VTd.DRHD> drhds, IPciExEnumerator pciEnumerator)
        {
            try
            {
                List<PciExDevice> mmapVtdDeviceList;
                if (CPU.Instance.IsSkylakeSP || CPU.Instance.IsCascadeLakeSp)
                {
                    mmapVtdDeviceList = pciEnumerator.GetDevices(INTEL_VENDORID, SKYLAKE_SP_MMAP_VTD_CONFIG_REGS_DEVICEID, null).ToList();
                    mmapVtdDeviceList.AddRange(pciEnumerator.GetDevices(INTEL_VENDORID, CASCADE_LAKE_SP_MMAP_VTD_CONFIG_REGS_DEVICEID, null));
                }
                else
                {                    
                    mmapVtdDeviceList = pciEnumerator.GetDevices(INTEL_VENDORID, GetEpProcessorMmapVtdCoreDeviceId(), null).ToList();
                }
                
                PciExDevice legacyCPU;

                if ((legacyCPU = GetLegacyProcessor(mmapVtdDeviceList)) != null)
                {
                    Logger.Write(string.Format("Found legacy CPU, {0} deviceID= 0x{1:X}",
                        legacyCPU.Bdf.AsString(), legacyCPU.DeviceID));
                }
                else
                {
                    return false;
                }
                // Uses the same isochronous split as the full EP check, but returns the selected
                // audio check's result directly.
                if (CPU.Instance.VTISOCHCTRIsIsoch(legacyCPU.Bdf.Segment, legacyCPU.Bdf.Bus))
                {
                    return CheckHighDefAudioForISOCH(drhds, pciEnumerator, legacyCPU);
                }
                else
                {
                    return CheckHighDefAudioForNonIsoch(drhds, pciEnumerator, legacyCPU);
                }
            }
            catch (Exception ex)
            {
                throw new TestFailureException(ex.Message);
            }

        }

        /// <summary>
        /// Trailing NULs are trimmed from each object name before it is passed to GetDeviceCount,
        /// and a count of zero fails. An empty ANDD list passes.
        /// </summary>
        internal bool CheckValidAcpiNamespaceDevices(IList<VTd.ANDD> andds)
        {
            try
            {
                if (andds.Count > 0)
                {
                    foreach (VTd.ANDD andd in andds)
                    {
                        string acpiObjName = Encoding.UTF8.GetString(andd.ACPIObjectName).TrimEnd('\0');
                        if (DetectionEngine.AcpiRegistryApi.GetDeviceCount(string.Empty, acpiObjName,
                            string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty) == 0)
                        {
                            throw new TestFailureException(
                                "The ACPI device " + acpiObjName + " does not exist in the SSDT or DSDT ACPI Tables.");
                        }
                    }
                }
                return true;
            }
            catch(Exception ex)
            {
                throw new TestFailureException(ex.Message);
            }            
        }

        /// <summary>
        /// Coverage check limited to CPU root ports found by device-ID range. A family without a
        /// range gives an empty list, which passes.
        /// </summary>
        internal bool CheckCpuPcieRootPortsCoveredByValidDrhd(IList<VTd.DRHD> drhds, IPciExEnumerator pciEnumerator)
        {
            try
            {
                IList<PciExDevice> cpuRootPortDevList = GetComplexPcIeRootPortDeviceList(pciEnumerator);
                CheckRootPortDeviceScopeHasAppropriateDRHD(drhds, cpuRootPortDevList);
                return true;
            }
            catch (Exception ex)
            {
                throw new TestFailureException(ex.Message);
            }
        }

        /// <summary>
        /// Endpoints come from GetEndPointDeviceListEp and root ports from the initialised list.
        /// GetUpstreamRootPort and the family exclusion helpers therefore depend on InitVtdEpData
        /// having run: on this instance for the root ports, and on any instance for the static CPU
        /// list.
        /// </summary>
        internal bool EndpointsCoveredByValidDrhd(IList<VTd.DRHD> drhds, IPciExEnumerator pciEnumerator)
        {
            try
            {
                IList<PciExDevice> endPointDevices = GetEndPointDeviceListEp(pciEnumerator);
                IList<PciExDevice> rootPortList = GetRootportDeviceList(pciEnumerator);
                CheckEndPointDeviceHasAppropriateDRHD(drhds, endPointDevices, rootPortList);
                return true;
            }
            catch (Exception ex)
            {
                throw new TestFailureException(ex.Message);
            }
        }

        /// <summary>
        /// True when the DRHD's base equals a recorded VTBAR whose VT-d device shares the IOAPIC's
        /// segment and bus. The raw VTBAR is compared without page masking. The method returns
        /// false for every input until InitVtdEpData has filled _vtdinfoList.
        /// </summary>
        internal bool isMatchingIoapic(VTd.DRHD drhd, PciExDevice ioApicDevice)
        {
            foreach (VTDInfo vtd in _vtdinfoList)
            {
                if (drhd.Header.RegisterBaseAddress == vtd.VTBARAddress)
                {
                    if (ioApicDevice.Bdf.Segment == vtd.segment)
                    {
                        if (ioApicDevice.Bdf.Bus == vtd.bus)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reflects only the static CPU list. It can be true for an instance whose own _vtdinfoList
        /// and _rootinfoList are still empty.
        /// </summary>
        internal bool IsVtdEpDataInitialized { get { return _cpuinfoList.Count > 0; } }
        /// <summary>
        /// Fills the three lists only for the four newer families and returns false for any other,
        /// leaving the lists unchanged. Each call appends, so calling it again adds another copy of
        /// every entry.
        /// </summary>
        internal bool InitVtdEpData(IPciExEnumerator pciEnumerator, IPciExpressCfg pciExCfg)
        {
            byte downstreamStartBus = 0;
            byte downstreamEndBus = 0;
            using (Tracer t = new Tracer(THIS_MODULE))
            {
                if (CPU.Instance.IsHaswellEP || CPU.Instance.IsBroadwellEP || CPU.Instance.IsSkylakeSP || CPU.Instance.IsCascadeLakeSp)
                {
                    // The IDs of both newest families are combined, so VT-d devices carrying
                    // either configuration-device ID are recorded.
                    List<PciExDevice> mmapVtdDeviceList = pciEnumerator.GetDevices(INTEL_VENDORID, GetEpProcessorMmapVtdCoreDeviceId(), null).ToList();
                    if (CPU.Instance.IsSkylakeSP)
                    {
                        mmapVtdDeviceList.AddRange(pciEnumerator.GetDevices(INTEL_VENDORID, CASCADE_LAKE_SP_MMAP_VTD_CONFIG_REGS_DEVICEID, null));
                    }
                    else if (CPU.Instance.IsCascadeLakeSp)
                    {
                        mmapVtdDeviceList.AddRange(pciEnumerator.GetDevices(INTEL_VENDORID, SKYLAKE_SP_MMAP_VTD_CONFIG_REGS_DEVICEID, null));
                    }

                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine(string.Format("{0}VT-D DEVICE INITIAILIZATION: ", Environment.NewLine));
                    sb.AppendLine("CPU Information: ");
                    if (CPU.Instance.IsSkylakeSP || CPU.Instance.IsCascadeLakeSp)
                    {
                        // For the two newest families, package entries are built only from devices
                        // that carry the 0x2024 ID. Each such device contributes four or five bus
                        // entries, numbered B(0) to B(4).
                        foreach (PciExDevice e in pciEnumerator.GetDevices(INTEL_VENDORID, SKYLAKE_SP_MMAP_VTD_CONFIG_REGS_DEVICEID, null).ToList())
                        {
                            bool islegacy = e.IsLegacy(Chipset.Instance.GetChipsetBdf());
                            BdfEx pcuDev_F2 = new BdfEx(e.Bdf.Segment, e.Bdf.Bus, 0x8, 0x2);
                            // Register 0xCC of device 8, function 2 on the VT-d device's bus holds
                            // four bus numbers, one per byte. For example, 0x17120300 gives
                            // B(0)=0x00, B(1)=0x03, B(2)=0x12 and B(3)=0x17.
                            uint regVal_CPUBUSNO = pciExCfg.GetPciRegVal32(pcuDev_F2, 0xCC);
                            byte cpubusno0 = (byte)(regVal_CPUBUSNO & 0xFF);
                            byte cpubusno1 = (byte)((regVal_CPUBUSNO & 0xFF00) >> 8);
                            byte cpubusno2 = (byte)((regVal_CPUBUSNO & 0xFF0000) >> 16);
                            byte cpubusno3 = (byte)((regVal_CPUBUSNO & 0xFF000000) >> 24);
                            // A fifth bus comes from the low byte of register 0xD0. It is kept
                            // only when non-zero.
                            byte cpubusno4 = (byte)(pciExCfg.GetPciRegVal32(pcuDev_F2, 0xD0) & 0xFF);
                            BdfEx a_29_1 = new BdfEx(cpubusno1, 0x1d, 0x1);
                            // The package number is the low three bits of register 0xF4, read on
                            // device 0x1D function 1 of bus B(1).
                            UInt32 ueCap = pciExCfg.GetPciRegVal32(a_29_1, 0xF4) & 0x07;
                            uint cpupackage = ueCap;

                            sb.AppendLine(Environment.NewLine + "CPU Package:" + cpupackage);
                            sb.AppendLine("Bus number for B(0):" + cpubusno0 + "\tB(1):" + cpubusno1 + "\tB(2):" +
                                cpubusno2 + "\tB(3):" + cpubusno3 + "\tB(4):" + cpubusno4);

                            List<byte> busnumbers = new List<byte>();
                            busnumbers.Add(cpubusno0);
                            busnumbers.Add(cpubusno1);
                            busnumbers.Add(cpubusno2);
                            busnumbers.Add(cpubusno3);
                            if (cpubusno4 != 0)
                            {
                                busnumbers.Add(cpubusno4);
                            }

                            // cpubusnoN records each bus's position, from 0 to 4.
                            // IsHaswellEpExcludeDevice and the similar helpers treat the
                            // position-0 bus differently from the others.
                            int cpubusnoN = 0;
                            foreach(byte busnumber in busnumbers)
                            {
                                _cpuinfoList.Add(new CPUInfo(islegacy, cpupackage, cpubusnoN, e.Bdf.Segment, busnumber));
                                sb.AppendLine("Legacy CPU:" + islegacy + "\tCPU Package:" + cpupackage + "\tCpu B(N):" + cpubusnoN + "\tSegment:" + e.Bdf.Segment + "\tBus number:" + busnumber);
                                cpubusnoN++;
                            }
                        }
                    }
                    else if (CPU.Instance.IsBroadwellEP || CPU.Instance.IsHaswellEP)
                    {
                        foreach (PciExDevice e in mmapVtdDeviceList)
                        {
                            bool islegacy = e.IsLegacy(Chipset.Instance.GetChipsetBdf());
                            // For these two families, register 0x108 of device 5 function 0 holds
                            // two bus numbers in its low bytes, which become entries 0 and 1. The
                            // package number is the low four bits of register 0xF4 on device 15
                            // function 5 of bus B(1).
                            BdfEx pcuDev = new BdfEx(e.Bdf.Segment, e.Bdf.Bus, 5, 0);
                            UInt32 regVal_CPUBUSNO = 0x108;
                            UInt32 busNumbers = pciExCfg.GetPciRegVal32(pcuDev, regVal_CPUBUSNO);
                            byte cpubusno0 = (byte)(busNumbers & 0xFF);
                            byte cpubusno1 = (byte)((busNumbers & 0xFF00) >> 8);
                            BdfEx a_3_0 = new BdfEx(cpubusno1, 15, 5);
                            UInt32 ueCap = pciExCfg.GetPciRegVal32(a_3_0, 0xF4) & 0x0F;
                            uint cpupackage = ueCap;
                            _cpuinfoList.Add(new CPUInfo(islegacy, cpupackage, 0, e.Bdf.Segment, cpubusno0));
                            _cpuinfoList.Add(new CPUInfo(islegacy, cpupackage, 1, e.Bdf.Segment, cpubusno1));

                            sb.AppendLine("Legacy CPU:" + islegacy + "\tCPU Package:" + cpupackage + "\tCpu B(N):" + 0 + "\tSegment:" + e.Bdf.Segment + "\tBus number:" + cpubusno0);
                            sb.AppendLine("Legacy CPU:" + islegacy + "\tCPU Package:" + cpupackage + "\tCpu B(N):" + 1 + "\tSegment:" + e.Bdf.Segment + "\tBus number:" + cpubusno1);
                        }
                    }
                    sb.AppendLine("END CPU Information");
                    Logger.Write(sb, THIS_MODULE, 3);

                    StringBuilder eSb = new StringBuilder();
                   
                    
                    eSb.AppendLine(string.Format("{0}VT-d Engine Information: ", Environment.NewLine));
                    foreach (PciExDevice dev in mmapVtdDeviceList)
                    {
                        // A VT-d device whose VTBAR state or address cannot be read is still
                        // recorded, with enabled set to false and address 0, rather than aborting
                        // initialisation.
                        bool vtbarEnabled;
                        try
                        {
                            vtbarEnabled = CPU.Instance.IsVTBarEnabled(dev.Bdf.Segment, dev.Bdf.Bus);
                        }
                        catch (DetectionException)
                        {
                            vtbarEnabled = false;
                        }

                        ulong vtbar;
                        try
                        {
                            vtbar = CPU.Instance.GetVtbarAddress(dev.Bdf.Segment, dev.Bdf.Bus);
                        }
                        catch (DetectionException)
                        {
                            vtbar = 0;
                        }

                        _vtdinfoList.Add(new VTDInfo(dev.Bdf.Segment, dev.Bdf.Bus, dev.Bdf.Device,
                                dev.Bdf.Function, vtbarEnabled, vtbar));
                        eSb.AppendLine("VT-d Engine SBDF(" + dev.Bdf.Segment + "," + dev.Bdf.Bus + "," + dev.Bdf.Device + "," + dev.Bdf.Function + ")" +
                                "\tIsVTBAR Enabled:" + vtbarEnabled + "\tVTBAR base address:" + vtbar.ToString("X"));                                
                    }                    
                    eSb.AppendLine("END VT-d Engine Information");
                    Logger.Write(eSb, THIS_MODULE, 3);

                    StringBuilder rpSb = new StringBuilder();
                    rpSb.AppendLine(string.Format("{0}Root Port List Information: ", Environment.NewLine));
                    foreach (PciExDevice dev in pciEnumerator.GetDevices().ToList())
                    {
                        if (dev.IsEnabled && dev.HeaderType == 1 && dev.IsRootPort())
                        {
                            // The secondary and subordinate buses are read before the CPU bus
                            // match, so a root port that is not on any recorded CPU bus is read
                            // but not stored.
                            dev.FindSecondaryBus(out downstreamStartBus);
                            dev.FindSubordinateBus(out downstreamEndBus);

                            foreach (CPUInfo cpu in _cpuinfoList)
                            {
                                if (cpu.segment == dev.Bdf.Segment)
                                {
                                    // Only root ports sitting directly on a recorded CPU bus are
                                    // stored. The break keeps a port from being added once for
                                    // every CPU entry that shares its bus.
                                    if ((cpu.bus == dev.Bdf.Bus))
                                    {
                                        _rootinfoList.Add(new RootPortInfo(dev.Bdf.Segment, dev.Bdf.Bus,
                                            dev.Bdf.Device, dev.Bdf.Function, downstreamStartBus, downstreamEndBus));
                                        rpSb.AppendLine("Root Port SBDF(" + dev.Bdf.Segment + "," + dev.Bdf.Bus + "," + dev.Bdf.Device + "," + dev.Bdf.Function + ")" +
                                            "\tDownstream Start Bus:" + downstreamStartBus + "\tDownstream End Bus:" + downstreamEndBus);
                                        break;
                                    }
                                }                                
                            }
                        }
                    }
                    rpSb.AppendLine("END Root Port Information");
                    Logger.Write(rpSb, THIS_MODULE, 3);
                    
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns devList without any device on the uncore bus of a CPU in cpuList within the same
        /// segment. GetCpuUncoreBus is queried for every device and CPU pair, so the cost grows
        /// with devices times CPUs.
        /// </summary>
        internal IList<PciExDevice> GetCpuUncoreExcludedList(IList<PciExDevice> devList, IList<PciExDevice> cpuList)
        {
            IList<PciExDevice> cpuUncoreExcluedList = new List<PciExDevice>();
            
            foreach (PciExDevice dev in devList)
            {
                bool matched = false;
                foreach (PciExDevice p in cpuList)
                {
                    byte uncoreBus = CPU.Instance.GetCpuUncoreBus(p.Bdf.Segment, p.Bdf.Bus);
                    if (p.Bdf.Segment == dev.Bdf.Segment && dev.Bdf.Bus == uncoreBus)
                    {
                        Logger.Write(string.Format("Device is uncore {0}, deviceID = 0x{1:X}",
                            dev.Bdf.AsString(), dev.DeviceID));
                        matched = true;
                        break;
                    }                    
                }

                if (!matched)
                {
                    Logger.Write(string.Format("Device is Not uncore {0}, deviceID = 0x{1:X}",
                        dev.Bdf.AsString(), dev.DeviceID));
                    cpuUncoreExcluedList.Add(dev);
                }
            }
            return cpuUncoreExcluedList;
        }

        /// <summary>
        /// Single-CPU overload: the uncore bus is read once. Devices on that segment and bus are
        /// dropped, and every other device is kept in its original order.
        /// </summary>
        internal IList<PciExDevice> GetCpuUncoreExcludedList(IList<PciExDevice> devList, PciExDevice cpuDev)
        {
            IList<PciExDevice> cpuUncoreExcluedList = new List<PciExDevice>();            

            byte uncoreBus = CPU.Instance.GetCpuUncoreBus(cpuDev.Bdf.Segment, cpuDev.Bdf.Bus);
            foreach (PciExDevice dev in devList)
            {
                if (cpuDev.Bdf.Segment == dev.Bdf.Segment && dev.Bdf.Bus == uncoreBus)
                {
                    Logger.Write(string.Format("Device is uncore {0}, deviceID = 0x{1:X}",
                        dev.Bdf.AsString(), dev.DeviceID));
                    continue;
                }
                
                Logger.Write(string.Format("Device is Not uncore {0}, deviceID = 0x{1:X}",
                    dev.Bdf.AsString(), dev.DeviceID));
                cpuUncoreExcluedList.Add(dev);
            }
            return cpuUncoreExcluedList;
        }

        /// <summary>
        /// Bridges are header type 1 devices that IsDeviceInList does not find among the root
        /// ports. A device with the same BDF that differs in any compared field is still treated as
        /// a bridge.
        /// </summary>
        internal IList<PciExDevice> GetPciBridgeDeviceList(IList<PciExDevice> devList, IList<PciExDevice> rootPortList)
        {
            IList<PciExDevice> pciBridgeDeviceList = new List<PciExDevice>();
            foreach (PciExDevice dev in devList)
            {
                if (dev.HeaderType == 1)
                {
                    if (!IsDeviceInList(rootPortList, dev))
                    {
                        pciBridgeDeviceList.Add(dev);
                    }
                }
            }
            return pciBridgeDeviceList;
        }

        /// <summary>
        /// Two devices count as the same only when their BDF matches and their device ID, vendor
        /// ID, header type, class, subclass, class info, programming interface and revision all
        /// agree. Any mismatch skips to the next candidate.
        /// </summary>
        internal bool IsDeviceInList(IList<PciExDevice> devList, PciExDevice device)
        {
            foreach (PciExDevice dev in devList)
            {
                if (!dev.Bdf.Equals(device.Bdf))
                {
                    continue;
                }

                if (dev.DeviceID != device.DeviceID)
                {
                    continue;
                }

                if (dev.VendorID != device.VendorID)
                {
                    continue;
                }

                if (dev.HeaderType != device.HeaderType)
                {
                    continue;
                }

                if (dev.SubclassCode != device.SubclassCode)
                {
                    continue;
                }

                if (dev.ClassCode != device.ClassCode)
                {
                    continue;
                }

                if (dev.ClassInfo != device.ClassInfo)
                {
                    continue;
                }

                if (dev.ProgIf != device.ProgIf)
                {
                    continue;
                }

                if (dev.RevId != device.RevId)
                {
                    continue;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps a header type 0 device unless it shares segment and bus with a device in cpuList
        /// and has a device number below 8. On a VT-d bus 0x7F, device 5 is dropped and device 8
        /// kept; on any other bus every header type 0 device is kept. Other header types never
        /// enter the list.
        /// </summary>
        internal IList<PciExDevice> GetEndPointDeviceList(IList<PciExDevice> devList, IList<PciExDevice> cpuList)
        {
            IList<PciExDevice> epList = new List<PciExDevice>();
            foreach (PciExDevice dev in devList)
            {
                bool matched;                
                matched = false;
                if (dev.HeaderType == 0)
                {
                    foreach (PciExDevice p in cpuList)
                    {
                        if (p.Bdf.Segment == dev.Bdf.Segment)
                        {
                            if (p.Bdf.Bus == dev.Bdf.Bus)
                            {
                                if (dev.Bdf.Device < MIN_ENDPOINT_DEVICE_VALUE)
                                {
                                    Logger.Write(string.Format("Device is NOT EndPoint {0}, deviceID = 0x{1:X}",
                                        dev.Bdf.AsString(), dev.DeviceID));
                                    matched = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (!matched)
                    {
                        epList.Add(dev);
                        Logger.Write(string.Format("Device is EndPoint {0}, deviceID = 0x{1:X}",
                            dev.Bdf.AsString(), dev.DeviceID));
                    }
                    else
                    {
                        continue;
                    }
                }
                
            }

            return epList;
        }

        /// <summary>
        /// On the matching family only, excludes devices numbered 0 to 7 on a position-0 CPU bus,
        /// and every device on a bus recorded at any other position. With bus 0x00 at position 0
        /// and bus 0x7F at position 1, 00:05.0 and 7F:10.0 are excluded and 00:1C.0 is kept.
        /// </summary>
        internal bool IsHaswellEpExcludeDevice(PciExDevice device)
        {
            if (!CPU.Instance.IsHaswellEP)
            {
                return false;
            }
            
            foreach (CPUInfo cpu in _cpuinfoList)
            {
                if (cpu.cpubusnoN == 0)
                {
                    if (cpu.segment != device.Bdf.Segment)
                    {
                        continue;
                    }

                    if (cpu.bus != device.Bdf.Bus)
                    {
                        continue;
                    }

                    if (device.Bdf.Device > MAX_ENDPOINT_DEVICE_VALUE)
                    {
                        continue;
                    }              
                    return true;
                    
                }
                else
                {
                    if (cpu.segment == device.Bdf.Segment)
                    {
                        if (cpu.bus == device.Bdf.Bus)
                        {
                            return true;
                        }
                    }                    
                }
            }                
            return false;          
        }

        /// <summary>
        /// Applies the same rule as IsHaswellEpExcludeDevice, gated on the other family flag.
        /// </summary>
        internal bool IsBroadwellEpExcludeDevice(PciExDevice device)
        {
            if (!CPU.Instance.IsBroadwellEP)
            {
                return false;
            }

            foreach (CPUInfo cpu in _cpuinfoList)
            {
                if (cpu.cpubusnoN == 0)
                {
                    if (cpu.segment != device.Bdf.Segment)
                    {
                        continue;
                    }

                    if (cpu.bus != device.Bdf.Bus)
                    {
                        continue;
                    }

                    if (device.Bdf.Device > MAX_ENDPOINT_DEVICE_VALUE)
                    {
                        continue;
                    }
                    return true;

                }
                else
                {
                    if (cpu.segment == device.Bdf.Segment)
                    {
                        if (cpu.bus == device.Bdf.Bus)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        internal bool IsSkylakeSpExcludedDevice(PciExDevice device)
        {
            // Returns false at once for any other family, so GetEndPointDeviceListEp can call all
            // four exclusion helpers without checking the family first.
            if (!CPU.Instance.IsSkylakeSP)
            {
                return false;
            }

            foreach (CPUInfo cpu in _cpuinfoList)
            {
                if (cpu.package.Equals("A"))
                {
                    if (cpu.cpubusnoN == 0)
                    {
                        if (cpu.segment != device.Bdf.Segment)
                        {
                            continue;
                        }

                        if (cpu.bus != device.Bdf.Bus)
                        {
                            continue;
                        }

                        if (device.Bdf.Device > MAX_SKYLAKE_ENDPOINT_DEVICE_VALUE)
                        {
                            continue;
                        }
                        return true;

                    }
                    else
                    {
                        if (cpu.segment != device.Bdf.Segment)
                        {
                            continue;
                        }

                        if (cpu.bus != device.Bdf.Bus)
                        {
                            continue;
                        }

                        return true;
                    }
                }
                else
                {
                    if (cpu.segment == device.Bdf.Segment)
                    {
                        if (cpu.bus == device.Bdf.Bus)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        internal bool IsCascadeLakeSpExcludedDevice(PciExDevice device)
        {
            // Returns false immediately unless this family flag is set, like the other exclusion
            // helpers.
            if (!CPU.Instance.IsCascadeLakeSp)
            {
                return false;
            }

            foreach (CPUInfo cpu in _cpuinfoList)
            {
                if (cpu.package.Equals("A"))
                {
                    if (cpu.cpubusnoN == 0)
                    {
                        if (cpu.segment != device.Bdf.Segment)
                        {
                            continue;
                        }

                        if (cpu.bus != device.Bdf.Bus)
                        {
                            continue;
                        }

                        if (device.Bdf.Device > MAX_CASCADELAKE_ENDPOINT_DEVICE_VALUE)
                        {
                            continue;
                        }
                        return true;

                    }
                    else
                    {
                        if (cpu.segment == device.Bdf.Segment)
                        {
                            if (cpu.bus == device.Bdf.Bus)
                            {
                                return true;
                            }
                        }
                    }
                }                
            }
            return false;
        }

        /// <summary>
        /// Starts from every enabled header type 0 device and uses IsDeviceInList to remove enabled
        /// IOAPICs, HD audio controllers and DMA engines, which other methods check separately. The
        /// four family helpers then drop devices on recorded CPU buses.
        /// </summary>
        internal IList<PciExDevice> GetEndPointDeviceListEp(IPciExEnumerator pciEnumerator)
        {
            IList<PciExDevice> devList = pciEnumerator.GetDevices();
            IList<PciExDevice> ioapicList = GetIoapicDeviceList(pciEnumerator);
            IList<PciExDevice> hdAudioList= GetHdAudioDeviceList(pciEnumerator);
            IList<PciExDevice> dmaEngineList = GetDmaEngineDeviceList(pciEnumerator);
            List<PciExDevice> epList = new List<PciExDevice>();
            foreach (PciExDevice dev in devList)
            {
                if (dev.HeaderType == 0)
                {
                    if (dev.IsEnabled)
                    {
                        epList.Add(dev);
                    }

                }
            }
            epList.RemoveAll(device => IsDeviceInList(ioapicList, device) || IsDeviceInList(hdAudioList, device) || IsDeviceInList(dmaEngineList, device));
            epList.RemoveAll(device => IsCascadeLakeSpExcludedDevice(device) || IsSkylakeSpExcludedDevice(device)
                || IsBroadwellEpExcludeDevice(device) || IsHaswellEpExcludeDevice(device));
            return epList;
        }
        /// <summary>
        /// Returns the first root port in the given segment whose inclusive
        /// secondary-to-subordinate range contains bus. A port with secondary 0x03 and subordinate
        /// 0x05 claims buses 3, 4 and 5. Null means no root port lies above the bus, and the
        /// callers then use their no-root-port rules.
        /// </summary>
        internal PciExDevice GetUpstreamRootPort(IList<PciExDevice> rootPortList, ushort seg, ushort bus)
        {
            byte secBus = 0, subBus = 0;
            foreach (PciExDevice dev in rootPortList)
            {
                if (dev.Bdf.Segment == seg)
                {
                    dev.FindSecondaryBus(out secBus);
                    dev.FindSubordinateBus(out subBus);
                    if (bus >= secBus && bus <= subBus)
                    {
                        Logger.Write(string.Format("GetupstreamRootPort: Root Port is upstream {0}, deviceID = 0x{1:X}",
                            dev.Bdf.AsString(), dev.DeviceID));
                        return dev;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a new PciExDevice built from the first VT-d device on the chipset's segment and
        /// bus, or null when none matches.
        /// </summary>
        internal PciExDevice GetLegacyProcessor(IList<PciExDevice> cpuList)
        {
            BdfEx chipsetBdf = Chipset.Instance.GetChipsetBdf();
            foreach (PciExDevice dev in cpuList)
            {
                if ((dev.Bdf.Segment == chipsetBdf.Segment) && (dev.Bdf.Bus == chipsetBdf.Bus))
                {
                    return new PciExDevice(dev);
                }
            }
            return null;
        }

        /// <summary>
        /// Each enabled audio controller must be covered by the DRHD at the legacy CPU's VTBAR with
        /// offset 0. That DRHD either has include-all set or has an endpoint scope ending at the
        /// controller's BDF. The first uncovered controller throws.
        /// </summary>
        internal bool CheckHighDefAudioForNonIsoch(IList<VTd.DRHD> drhds, IPciExEnumerator pciEnumerator, PciExDevice legacyCPU)
        {
            IList<PciExDevice> hostAudioList = GetHdAudioDeviceList(pciEnumerator);
            foreach (PciExDevice dev in hostAudioList)
            {
                if (dev.IsEnabled)
                {
                    bool bMatch = false;
                    foreach (VTd.DRHD drhd in drhds)
                    {
                        if (IsVtbarEnabledAndInDrhd(drhd, legacyCPU, 0))
                        {
                            if (IncludeAllPciCheck(drhd))
                            {
                                bMatch = true;
                                break;
                            }
                            foreach (VTd.DEVICE_SCOPE deviceScope in drhd.DeviceScopes)
                            {
                                if (deviceScope.Type == VTd.DeviceType.PCIEndPoint)
                                {
                                    if (GetLastBDF(deviceScope).Equals(dev.Bdf))
                                    {
                                        Logger.Write(string.Format("Non ISOCH HD Audio Device found in DRHD. {0}, Device ID = 0x{1:X}", dev.Bdf.AsString(), dev.DeviceID));
                                        bMatch = true;
                                        break;
                                    }
                                }
                            }
                            if (bMatch)
                            {
                                break;
                            }
                        }
                    }
                    if (!bMatch)
                    {
                        throw new TestFailureException(string.Format(Resources.TestFailures.
                            VTdValidator_HDAudioDeviceNonISOCHNotInDRHD, dev.Bdf.AsString(), dev.DeviceID));
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Chooses the ID lookup from the PCH family flags and falls back to the last ID when
        /// neither flag is set. Disabled devices are then removed.
        /// </summary>
        internal IList<PciExDevice> GetHdAudioDeviceList(IPciExEnumerator pciEnumerator)
        {
            List<PciExDevice> hostAudioDevContList;
            if (PchFactory.IsLewisburgPCH())
            {
                hostAudioDevContList = pciEnumerator.GetDevices(INTEL_VENDORID, LEWISBURG_HD_AUDIO_DEVICEID_1, null).ToList();
                hostAudioDevContList.AddRange(pciEnumerator.GetDevices(INTEL_VENDORID, LEWISBURG_HD_AUDIO_DEVICEID_2, null));
            }
            else if (PchFactory.IsWellsburgPCH())
            {
                hostAudioDevContList = pciEnumerator.GetDevicesInRange(INTEL_VENDORID, WELLSBURG_HD_AUDIO_DEVICEID_1, WELLSBURG_HD_AUDIO_DEVICEID_2, true).ToList();              
            }
            else
            {
                hostAudioDevContList = pciEnumerator.GetDevices(INTEL_VENDORID, PATSBURG_HD_AUDIO_DEVICEID, null).ToList();
            }
            
            hostAudioDevContList.RemoveAll(device => device.IsEnabled == false);
            return hostAudioDevContList;
        }

        /// <summary>
        /// The two newest families combine both IOAPIC IDs; other families use the single ID from
        /// GetEpProcessorIoapicDeviceId. Disabled devices are removed.
        /// </summary>
        internal IList<PciExDevice> GetIoapicDeviceList(IPciExEnumerator pciEnumerator)
        {
            List<PciExDevice> ioapicList;
            if (CPU.Instance.IsSkylakeSP || CPU.Instance.IsCascadeLakeSp)
            {
                ioapicList = pciEnumerator.GetDevices(INTEL_VENDORID, SKYLAKE_SP_IOAPIC_DEVICEID, null).ToList();
                ioapicList.AddRange(pciEnumerator.GetDevices(INTEL_VENDORID, CASCADE_LAKE_SP_IOAPIC_DEVICEID, null));
            }
            else
            {
                ioapicList = pciEnumerator.GetDevices(INTEL_VENDORID, GetEpProcessorIoapicDeviceId(), null).ToList();
            }
            
            ioapicList.RemoveAll(device => device.IsEnabled == false);
            return ioapicList;
        }

        /// <summary>
        /// The family tests are separate ifs rather than else-ifs, so a later matching flag
        /// replaces an earlier result. With no flag set the list stays empty.
        /// </summary>
        internal IList<PciExDevice> GetDmaEngineDeviceList(IPciExEnumerator pciEnumerator)
        {
            List<PciExDevice> dmaEngineList = new List<PciExDevice>();
            if (CPU.Instance.IsSkylakeSP || CPU.Instance.IsCascadeLakeSp)
            {
                dmaEngineList = pciEnumerator.GetDevices(INTEL_VENDORID, DMA_ENGINE_ID_SKYLAKE_SP, null).ToList();
            }
            if (CPU.Instance.IsHaswellEP)
            {
                dmaEngineList = pciEnumerator.GetDevicesInRange(INTEL_VENDORID, DMA_ENGINE_MIN_ID_HASWELLEP, DMA_ENGINE_MAX_ID_HASWELLEP, true).ToList();
            }
            if (CPU.Instance.IsBroadwellEP)
            {
                dmaEngineList = pciEnumerator.GetDevicesInRange(INTEL_VENDORID, DMA_ENGINE_MIN_ID_BROADWELLEP, DMA_ENGINE_MAX_ID_BROADWELLEP, true).ToList();
            }
            
            dmaEngineList.RemoveAll(device => device.IsEnabled == false);
            return dmaEngineList;
        }
        /// <summary>
        /// Follows the same pattern as GetDmaEngineDeviceList with the root-port ID ranges; the two
        /// newest families share one range.
        /// </summary>
        internal IList<PciExDevice> GetComplexPcIeRootPortDeviceList(IPciExEnumerator pciEnumerator)
        {
            List<PciExDevice> cpuRootPortDevList = new List<PciExDevice>();
            if (CPU.Instance.IsSkylakeSP || CPU.Instance.IsCascadeLakeSp)
            {
                cpuRootPortDevList = pciEnumerator.GetDevicesInRange(INTEL_VENDORID, CPU_EXPRESS_ROOTPORT_MIN_ID_SKYLAKEEP, CPU_EXPRESS_ROOTPORT_MAX_ID_SKYLAKEEP, true).ToList();
            }
            if (CPU.Instance.IsHaswellEP)
            {
                cpuRootPortDevList = pciEnumerator.GetDevicesInRange(INTEL_VENDORID, CPU_EXPRESS_ROOTPORT_MIN_ID_HASWELLEP, CPU_EXPRESS_ROOTPORT_MAX_ID_HASWELLEP, true).ToList();
            }
            if (CPU.Instance.IsBroadwellEP)
            {
                cpuRootPortDevList = pciEnumerator.GetDevicesInRange(INTEL_VENDORID, CPU_EXPRESS_ROOTPORT_MIN_ID_BROADWELLEP, CPU_EXPRESS_ROOTPORT_MAX_ID_BROADWELLEP, true).ToList();
            }
            
            cpuRootPortDevList.RemoveAll(device => device.IsEnabled == false);
            return cpuRootPortDevList;
        }

        /// <summary>
        /// Rebuilds devices from the BDFs that InitVtdEpData stored, and drops without error any
        /// BDF the enumerator no longer finds.
        /// </summary>
        internal IList<PciExDevice> GetRootportDeviceList(IPciExEnumerator pciEnumerator)
        {
            IList<PciExDevice> rootPortDevList = new List<PciExDevice>();

            foreach (RootPortInfo rp in _rootinfoList)
            {
                BdfEx rootport = new BdfEx(rp.segment, rp.bus, rp.device, rp.function);
                PciExDevice device;
                if ((device = pciEnumerator.FindDevice(rootport)) != null)
                {
                    rootPortDevList.Add(device);
                }
            }
            return rootPortDevList;
        }

        /// <summary>
        /// Isochronous variant: the DRHD must sit at the legacy CPU's VTBAR plus 0x1000 and must
        /// list the controller in an endpoint scope; include-all is not accepted. With a VTBAR of
        /// 0xFED90000, only a DRHD based at 0xFED91000 qualifies.
        /// </summary>
        internal bool CheckHighDefAudioForISOCH(IList<VTd.DRHD> drhds, IPciExEnumerator pciEnumerator, PciExDevice legacyCPU)
        {
            IList<PciExDevice> hostAudioList = GetHdAudioDeviceList(pciEnumerator);
            foreach (PciExDevice dev in hostAudioList)
            {
                if (dev.IsEnabled)
                {
                    bool bMatch = false;
                    foreach (VTd.DRHD drhd in drhds)
                    {
                        if (IsVtbarEnabledAndInDrhd(drhd, legacyCPU, 0x1000))
                        {                            
                            foreach (VTd.DEVICE_SCOPE deviceScope in drhd.DeviceScopes)
                            {
                                if (deviceScope.Type == VTd.DeviceType.PCIEndPoint)
                                {
                                    if (GetLastBDF(deviceScope).Equals(dev.Bdf))
                                    {
                                        Logger.Write(string.Format("ISOCH HD Audio Device found in DRHD. {0}, Device ID = 0x{1:X}", dev.Bdf.AsString(), dev.DeviceID));
                                        bMatch = true;
                                        break;
                                    }
                                }
                            }
                            if (bMatch)
                            {
                                break;
                            }
                        }
                    }
                    if (!bMatch)
                    {
                        throw new TestFailureException(string.Format(Resources.TestFailures.
                            VTdValidator_HDAudioDeviceNotInDRHD, dev.Bdf.AsString(), dev.DeviceID));
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Each enabled IOAPIC must appear in an IOAPIC-type scope of the DRHD at the VTBAR of its
        /// own segment and bus; include-all does not count. If that bus's VTBAR is disabled, no
        /// DRHD qualifies and the IOAPIC fails.
        /// </summary>
        internal bool CheckIoapicInDrhd(IList<VTd.DRHD> drhds, IPciExEnumerator pciEnumerator)
        {
            IList<PciExDevice> ioapicList = GetIoapicDeviceList(pciEnumerator);
            foreach (PciExDevice dev in ioapicList)
            {
                if (dev.IsEnabled)
                {
                    bool bMatch = false;
                    foreach (VTd.DRHD drhd in drhds)
                    {
                        if (IsVtbarEnabledAndInDrhd(drhd, dev, 0))
                        {
                            foreach (VTd.DEVICE_SCOPE deviceScope in drhd.DeviceScopes)
                            {
                                if (deviceScope.Type == VTd.DeviceType.IOAPIC)
                                {
                                    if (GetLastBDF(deviceScope).Equals(dev.Bdf))
                                    {
                                        Logger.Write(string.Format("IOAPIC Device found in DRHD. {0}, Device ID = 0x{1:X}", dev.Bdf.AsString(), dev.DeviceID));
                                        bMatch = true;
                                        break;
                                    }
                                }
                            }
                            if (bMatch)
                            {
                                break;
                            }
                        }
                    }
                    if (!bMatch)
                    {
                        Logger.Write("There is no device scope within DRHD that meets the criteria.");
                        throw new TestFailureException(string.Format(Resources.TestFailures.
                            VTdValidator_IOAPICDeviceNotInDRHD, dev.Bdf.AsString(), dev.DeviceID));
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Dma devices that were enumerated on the platform should have a DRHD. In order to be contained by that DRHD, the drhd should not
        /// be marked INCLUDE_ALL. The device should be a DMA Engine type, and the VTBAR should be enabled.
        /// </summary>
        /// <param name="drhds"></param>
        /// <param name="dmaList"></param>
        private void CheckDMAEngineDeviceScopeHasAppropriateDRHD(IList<VTd.DRHD> drhds,
            IList<PciExDevice> dmaList)
        {
            foreach (PciExDevice dev in dmaList)
            {
                bool bMatch = false;
                foreach (VTd.DRHD drhd in drhds)
                {
                    // Only the DRHD at the engine's own VTBAR and segment is considered. It
                    // matches when it has include-all set; otherwise one of its endpoint scopes
                    // must end at the engine's BDF.
                    if (IsVtbarEnabledAndInDrhd(drhd, dev, 0))
                    {
                        if (IncludeAllPciCheck(drhd))
                        {
                            bMatch = true;
                            break;
                        }
                        foreach (VTd.DEVICE_SCOPE devScope in drhd.DeviceScopes)
                        {
                            if (devScope.Type == VTd.DeviceType.PCIEndPoint)
                            {
                                BdfEx bdf = GetLastBDF(devScope);
                                if (bdf.Equals(dev.Bdf))
                                {
                                    bMatch = true;
                                    break;
                                }
                            }
                        }
                        if (bMatch)
                        {
                            break;
                        }
                    }
                }
                if (!bMatch)
                {
                    throw new TestFailureException(string.Format(Resources.TestFailures.
                        DMA_Engine_Inappropriate_DRHD, dev.Bdf.AsString()));
                }
            }
        }

        /// <summary>
        /// Root-port counterpart of the DMA-engine check. It accepts an include-all DRHD at the
        /// port's VTBAR; otherwise that DRHD needs a sub-hierarchy scope ending at the port's BDF.
        /// </summary>
        private void CheckRootPortDeviceScopeHasAppropriateDRHD(IList<VTd.DRHD> drhds,
            IList<PciExDevice> rootPortDevList)
        {
            foreach (PciExDevice dev in rootPortDevList)
            {
                bool bMatch = false;
                foreach (VTd.DRHD drhd in drhds)
                {
                    if (IsVtbarEnabledAndInDrhd(drhd, dev, 0))
                    {
                        if (IncludeAllPciCheck(drhd))
                        {
                            bMatch = true;
                            break;
                        }
                        foreach (VTd.DEVICE_SCOPE devScope in drhd.DeviceScopes)
                        {
                            if (devScope.Type == VTd.DeviceType.PCISubHierachy)
                            {
                                BdfEx bdf = GetLastBDF(devScope);
                                if (bdf.Equals(dev.Bdf))
                                {
                                    bMatch = true;
                                    break;
                                }
                            }
                        }
                        if (bMatch)
                        {
                            break;
                        }
                    }
                }
                if (!bMatch)
                {
                    throw new TestFailureException(string.Format(Resources.TestFailures.
                        RootPortDevice_Inappropriate_DRHD, dev.Bdf.AsString()));
                }
            }
        }

        /// <summary>
        /// For each device that is a pci pci bridge, match it to the DRHD as follows:
        /// If the device is found to have a Root port, then it must match one of these:
        ///    1. DeviceType is endpoint and endpoint BDF matches and upstreamRPDevice matches device in list and BDF and PCI upstreamDevice matches.
        ///    2. DeviceType is endpoint and endpoint BDF matches drhd RP. 
        ///    3. Defaulted to drhd device(first DRHD).
        /// If no roots ports thent the endpoint BDF is matched to the upstreamRPDevice(below). 
        /// Or else Defaulted to drhd device(first DRHD).
        /// </summary>
        /// <param name="drhds"></param>
        /// <param name="pciDevices"></param>
        /// <param name="rootPortList"></param>
        private void PCISwitchOrBridgeDeviceScopeTests(IList<VTd.DRHD> drhds,
            IList<PciExDevice> pciDevices, IList<PciExDevice> rootPortList)
        {
            // Candidates are header type 1 devices not found in rootPortList. A bridge with an
            // upstream root port needs one DRHD scope that satisfies
            // PCISwitchHasAppropriateDRHDIfItHasRootPort. A bridge without one needs an
            // include-all DRHD at its own VTBAR in its own segment.
            foreach (PciExDevice dev in GetPciBridgeDeviceList(pciDevices, rootPortList))
            {
                bool bMatch = false;
                foreach (VTd.DRHD drhd in drhds)
                {
                    foreach (VTd.DEVICE_SCOPE devScope in drhd.DeviceScopes)
                    {
                        BdfEx bdf = GetLastBDF(devScope);
                        // The upstream port depends only on the bridge, not on the scope, so the
                        // same lookup is repeated for every scope visited.
                        PciExDevice upstreamRPDevice = GetUpstreamRootPort(rootPortList, dev.Bdf.Segment, dev.Bdf.Bus);

                        if (upstreamRPDevice != null)
                        {
                            if (PCISwitchHasAppropriateDRHDIfItHasRootPort(upstreamRPDevice, dev, bdf, devScope, drhd))
                            {
                                bMatch = true;
                                break;
                            }
                        }
                        else // this is not a switch, it is a bridge
                        {
                            if ((drhd.Header.SegmentNumber == dev.Bdf.Segment) &&
                                IncludeAllPciCheck(drhd) && IsVtbarEnabledAndInDrhd(drhd, dev, 0))
                            {
                                bMatch = true;
                                break;
                            }
                        }
                    }
                    if (bMatch)
                    {
                        break;
                    }
                }
                if (!bMatch)
                {
                    throw new TestFailureException(string.Format(Resources.TestFailures.
                        VTdValidator_PCISwitchOrBridgeDeviceNoAppropriateDRHD, dev.Bdf.AsString()));
                }
            }            
        }
        /// <summary>
        /// Three accepting cases, tried in order. First, a sub-hierarchy scope ending at the bridge
        /// whose resolved device equals the root port, in the port's segment. Second, a
        /// sub-hierarchy scope ending at the root port itself. Third, an include-all DRHD in the
        /// bridge's segment at the root port's VTBAR.
        /// </summary>
        private bool PCISwitchHasAppropriateDRHDIfItHasRootPort(PciExDevice pciRootPortDevice, PciExDevice device, 
            BdfEx lastBDF, VTd.DEVICE_SCOPE devScope, VTd.DRHD drhd)
        {
            if (lastBDF.Equals(device.Bdf) && devScope.Type == VTd.DeviceType.PCISubHierachy)
            {
                if (pciRootPortDevice.Bdf.Segment == drhd.Header.SegmentNumber &&
                    devScope.PciDevice.Equals(pciRootPortDevice))
                {
                   return true;
                }
            }
            if (lastBDF.Equals(pciRootPortDevice.Bdf) && devScope.Type == VTd.DeviceType.PCISubHierachy)
            {
                if (drhd.Header.SegmentNumber == pciRootPortDevice.Bdf.Segment)
                {                    
                    return true;
                }
            }
            if ((drhd.Header.SegmentNumber == device.Bdf.Segment) && IncludeAllPciCheck(drhd)
                && IsVtbarEnabledAndInDrhd(drhd, pciRootPortDevice, 0))
            {                
                return true;
            }
            return false;
        }
        /// <summary>
        /// For each endpoint, one scope in any DRHD that satisfies any rule below is enough. Which
        /// rules apply depends on whether a root port is upstream and on the isochronous setting of
        /// the endpoint's bus. The first endpoint with no match throws.
        /// </summary>
        private void CheckEndPointDeviceHasAppropriateDRHD(IList<VTd.DRHD> drhds, IList<PciExDevice> pciEndPointDevices, IList<PciExDevice> rootPortList)
        {
            foreach (PciExDevice dev in pciEndPointDevices)
            {
                bool bMatch = false;
                foreach (VTd.DRHD drhd in drhds)
                {  
                    foreach (VTd.DEVICE_SCOPE devScope in drhd.DeviceScopes)
                    {
                        BdfEx bdf = GetLastBDF(devScope);
                        PciExDevice upstreamRPDevice = GetUpstreamRootPort(rootPortList, dev.Bdf.Segment, dev.Bdf.Bus);
                        if (upstreamRPDevice != null)
                        {
                            /* A legacy endpoint (as specified in the PCIe Specification) may be reported with a Device type Endpoint
                               device scope structure, provided its upstream bridges are reported in the same device scope structure*/
                            if (bdf.Equals(dev.Bdf) && devScope.Type == VTd.DeviceType.PCIEndPoint)
                            {
                                // An endpoint scope naming the device is accepted when its DRHD
                                // belongs to the upstream root port's VTBAR.
                                if (IsVtbarEnabledAndInDrhd(drhd, upstreamRPDevice, 0))
                                {
                                    bMatch = true;
                                    break;
                                }
                            }
                            // An include-all DRHD in the device's segment is accepted, again only
                            // when it belongs to the root port's VTBAR.
                            if ((drhd.Header.SegmentNumber == dev.Bdf.Segment) && IncludeAllPciCheck(drhd))
                            {
                                if (IsVtbarEnabledAndInDrhd(drhd, upstreamRPDevice, 0))
                                {
                                    bMatch = true;
                                    break;
                                }
                            }
                            // A sub-hierarchy scope naming the upstream root port covers every
                            // device below that port.
                            if (drhd.Header.SegmentNumber == dev.Bdf.Segment && bdf.Equals(upstreamRPDevice.Bdf) && devScope.Type == VTd.DeviceType.PCISubHierachy)
                            {
                                if (IsVtbarEnabledAndInDrhd(drhd, upstreamRPDevice, 0))
                                {
                                    bMatch = true;
                                    break;
                                }
                            }
                            // On a non-isochronous bus, an endpoint scope naming the device also
                            // counts when its DRHD belongs to the device's own VTBAR.
                            if (!CPU.Instance.VTISOCHCTRIsIsoch(dev.Bdf.Segment, dev.Bdf.Bus) &&
                                (drhd.Header.SegmentNumber == dev.Bdf.Segment) && bdf.Equals(dev.Bdf) && devScope.Type == VTd.DeviceType.PCIEndPoint)
                            {
                                if (IsVtbarEnabledAndInDrhd(drhd, dev, 0))
                                {
                                    bMatch = true;
                                    break;
                                }
                            }
                            // On an isochronous bus the last rule, include-all at the device's own
                            // VTBAR, is skipped for this scope; the earlier rules still apply.
                            if (CPU.Instance.VTISOCHCTRIsIsoch(dev.Bdf.Segment, dev.Bdf.Bus))
                            {
                                continue; // causes DRHD matching to be relaxed
                            }
                            if ((drhd.Header.SegmentNumber == dev.Bdf.Segment) && (IncludeAllPciCheck(drhd)) && IsVtbarEnabledAndInDrhd(drhd, dev, 0))
                            {
                                bMatch = true;
                                break;
                            }
                        }
                        else
                        {
                            // Without an upstream root port, the device is matched against the
                            // DRHD of its own VTBAR, either through an endpoint scope or through
                            // include-all.
                            if (bdf.Equals(dev.Bdf) && devScope.Type == VTd.DeviceType.PCIEndPoint)
                            {
                                if (IsVtbarEnabledAndInDrhd(drhd, dev, 0))
                                {
                                    bMatch = true;
                                    break;
                                }
                            }
                            if (IncludeAllPciCheck(drhd) && IsVtbarEnabledAndInDrhd(drhd, dev, 0))
                            {
                                bMatch = true;
                                break;
                            }                           
                        }
                    }
                    if (bMatch)
                    {
                        break;
                    }
                }
                if (!bMatch)
                {
                    throw new TestFailureException(string.Format(Resources.TestFailures.
                        VTdValidator_EndPointDeviceNoAppropriateDRHD, dev.Bdf.AsString()));
                }
            }
        }

        /// <summary>
        /// Check if the vtbar is enabled, then verify if drhd base address matches the vtbar and segment matches the dev's segment
        /// </summary>
        /// <param name="drhd"></param>
        /// <param name="dev"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        internal bool IsVtbarEnabledAndInDrhd(VTd.DRHD drhd, PciExDevice dev, ulong offset)
        {
            // Returns false and writes a log line, instead of throwing, when the VTBAR of the
            // device's bus is disabled. The DRHD base must equal the VTBAR plus offset with the
            // low 12 bits cleared. For example, VTBAR 0xFED90004 with offset 0x1000 gives
            // 0xFED91000.
            if (!CPU.Instance.IsVTBarEnabled(dev.Bdf.Segment, dev.Bdf.Bus))
            {
                Logger.Write(string.Format("VTBar is not enabled. segment ={0}, bus={1}, deviceID = {2}, vendorID={3}",
                    dev.Bdf.Segment, dev.Bdf.Bus, dev.DeviceID, dev.VendorID));
                return false;
            }
            ulong vtbarAddress = CPU.Instance.GetVtbarAddress(dev.Bdf.Segment, dev.Bdf.Bus);
            if (drhd.Header.RegisterBaseAddress == ((vtbarAddress + offset) & DRHD_REGISTER_BASE_ADDR_MASK))
            {
                // A base address that matches in the wrong segment is logged and rejected, so the
                // same address used in two segments cannot satisfy a device in the other one.
                if (drhd.Header.SegmentNumber != dev.Bdf.Segment)
                {
                    Logger.Write(string.Format("VTBar {0} did not match drhd segment = {1}.", 
                        dev.Bdf.AsString(), drhd.Header.SegmentNumber));
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Throwing variant used while root ports are collected. A disabled VTBAR, no DRHD at VTBAR
        /// plus offset, or a segment mismatch each raises its own TestFailureException.
        /// </summary>
        internal bool IsVTBarEnabledAndInOneOfDRHDs(IList<VTd.DRHD> drhds, PciExDevice dev, ulong offset)
        {
            if (!CPU.Instance.IsVTBarEnabled(dev.Bdf.Segment, dev.Bdf.Bus))
            {
                throw new TestFailureException(string.Format(Resources.TestFailures.VTdValidator_VTBARnotEnalbed,
                    dev.Bdf.AsString(), dev.DeviceID, dev.VendorID));
            }
            ulong vtbarAddress = CPU.Instance.GetVtbarAddress(dev.Bdf.Segment, dev.Bdf.Bus);
            VTd.DRHD? drhdVTBAR = FindDRHD(drhds, vtbarAddress + offset);
            if (!drhdVTBAR.HasValue)
            {
                throw new TestFailureException(string.Format(Resources.TestFailures.EnabledVTBARNoDRHD, vtbarAddress, dev.Bdf.AsString()));
            }

            if (drhdVTBAR.Value.Header.SegmentNumber != dev.Bdf.Segment)
            {
                
                throw new TestFailureException(string.Format(Resources.TestFailures.CPUSegmentNotMatchingPCIConfig,
                    dev.Bdf.AsString(), drhdVTBAR.Value.Header.SegmentNumber));
            }
            
            return true;
        }

        /// <summary>
        /// Given a list of DRHD structs, validate that-
        /// 1. Each DRHD entry has a Base address that is the VT-d Bar base address.
        /// 2. There is one and only one DRHD per Config BAR Base address
        /// 3. Every Bar Base address is found in a DRHD that is not flagged INCLUDE_ALL.
        /// </summary>
        /// <param name="drhds">List of DRHD tables.</param>
        /// <param name="cpu">Instance of the CPU being used.</param>        
        /// <param name="pciEnumerator">PCI location class.</param>
        /// <returns>Returns whether or not the DRHD structs are confirmed.</returns>
        internal bool DRHDStructureMatch(IList<VTd.DRHD> drhds, CPU cpu, IPciExEnumerator pciEnumerator)
        {
            // Lighter structural check than DRHDDeviceScopeValid. MCHBAR must be neither 0 nor all
            // ones and must be enabled. A graphics DRHD must exist when IsDRHDRequiredForIGFX says
            // so, and the VTDPVC0 BAR must be enabled and match a DRHD. pciEnumerator only feeds
            // the graphics decision.
            using (Tracer t = new Tracer(THIS_MODULE))
            {
                IList<PciExDevice> pcis = pciEnumerator.GetDevices();
                #region Verify that the MCHBAR is Enabled
                // The MCHBAR must be enabled for this hardware to operate.
                if (CPU.Instance.MCHBAR == 0 || CPU.Instance.MCHBAR == ulong.MaxValue)
                {
                    throw new TestFailureException(string.Format(Resources.TestFailures.InvalidMCHBAR, CPU.Instance.MCHBAR));
                }
                if (!CPU.Instance.IsMCHBarEnabled)
                {
                    throw new TestFailureException(Resources.TestFailures.DisabledMCHBAR);
                }
                

                #endregion                



                #region IGD is Enabled check
                if (IsDRHDRequiredForIGFX(cpu, pcis))
                {
                    VTd.DRHD? drhd = FindDRHD(drhds, cpu.GFXVTBARAddress);
                    if (!drhd.HasValue)
                    {
                        throw new TestFailureException(string.Format(Resources.TestFailures.EnabledGFXVTDBARNoDRHD,
                            cpu.GFXVTBARAddress));
                    }
                }
                #endregion

                #region VT-d PCI Config Space - Validation
                if (!cpu.IsVTDPVC0BarEnabled)
                {
                    throw new TestFailureException(string.Format(Resources.TestFailures.
                        VTdValidator_DRHDStructureMatch_DRHDNotEnabled, cpu.VTDPVC0BAR));
                }
                VTd.DRHD? drhdPci = FindDRHD(drhds, cpu.VTDPVC0BARAddress);
                if (!drhdPci.HasValue)
                {
                    throw new TestFailureException(string.Format(Resources.TestFailures.
                        VTdValidator_DRHDStructureMatch_NoPCIDRHDFound, cpu.VTDPVC0BAR));
                }
                #endregion

                return true; 
            }
        }

        /// <summary>
        /// Two-way match between hardware and table. Every VT-d configuration device must have an
        /// enabled VTBAR with a DRHD in the same segment, and every DRHD must sit at one of those
        /// VTBARs or on the page after it. Any disabled VTBAR fails the whole check.
        /// </summary>
        internal bool DrhdStructureMatchEP(IList<VTd.DRHD> drhds, IPciExEnumerator pciEnumerator)
        {
            List<PciExDevice> mmapVtdDeviceList = pciEnumerator.GetDevices(INTEL_VENDORID, GetEpProcessorMmapVtdCoreDeviceId(), null).ToList();
            // For the two newest families, GetEpProcessorMmapVtdCoreDeviceId supplies one
            // configuration-device ID and this step adds devices with the other.
            if (CPU.Instance.IsSkylakeSP)
            {
                mmapVtdDeviceList.AddRange(pciEnumerator.GetDevices(INTEL_VENDORID, CASCADE_LAKE_SP_MMAP_VTD_CONFIG_REGS_DEVICEID, null));
            }
            else if (CPU.Instance.IsCascadeLakeSp)
            {
                mmapVtdDeviceList.AddRange(pciEnumerator.GetDevices(INTEL_VENDORID, SKYLAKE_SP_MMAP_VTD_CONFIG_REGS_DEVICEID, null));
            }
            List<ulong> vtbarListEP = new List<ulong>();
            
            foreach (PciExDevice dev in mmapVtdDeviceList)
            {
                if (CPU.Instance.IsVTBarEnabled(dev.Bdf.Segment, dev.Bdf.Bus))
                {
                    ulong vtbarAddr = CPU.Instance.GetVtbarAddress(dev.Bdf.Segment, dev.Bdf.Bus);
                    VTd.DRHD? drhdVtbarEP = FindDRHD(drhds, vtbarAddr);
                    if (!drhdVtbarEP.HasValue)
                    {
                        throw new TestFailureException(string.Format(Resources.TestFailures.EnabledVTBARNoDRHD, vtbarAddr, dev.Bdf.AsString()));
                    }
                    if (drhdVtbarEP.Value.Header.SegmentNumber != dev.Bdf.Segment)
                    {
                        throw new TestFailureException(string.Format(Resources.TestFailures.CPUSegmentNotMatchingPCIConfig, dev.Bdf.Segment, drhdVtbarEP.Value.Header.SegmentNumber));
                    }
                    vtbarListEP.Add(vtbarAddr);
                }
                else
                {
                    throw new TestFailureException(string.Format(Resources.TestFailures.VTdValidator_VTBARnotEnalbed,
                     dev.Bdf.AsString(), dev.DeviceID, dev.VendorID));
                }
            }
            // Reverse direction: a DRHD with no backing VTBAR fails here, including one whose VT-d
            // device was never enumerated.
            foreach (VTd.DRHD drhd in drhds)
            {
                VTd.DRHD drhdTemp = drhd;
                if (!FindMatchingBaseRegister(drhdTemp.Header.RegisterBaseAddress, vtbarListEP))
                {
                    throw new TestFailureException(string.Format(Resources.TestFailures.VTdValidator_NoMachingDRHDBaseRegister,
                        drhdTemp.Header.RegisterBaseAddress));
                }
            }

            return true;
        }

        /// <summary>
        /// Checks whether the DRHD base address matches one of the VTBARs, or the page that follows it.
        /// </summary>
        /// <param name="drhdBaseAddress">Register base address of the DRHD.</param>
        /// <param name="vtbarList">List of enabled VTBAR addresses.</param>
        /// <returns>true if a matching VTBAR is found.</returns>
        public bool FindMatchingBaseRegister(ulong drhdBaseAddress, List<ulong> vtbarList)
        {
            // With a VTBAR of 0xFED90000, DRHD bases 0xFED90000 and 0xFED91000 are both accepted;
            // the second matches the 0x1000 offset used for the isochronous DRHD. An empty VTBAR
            // list returns false.
            foreach (ulong vtbar in vtbarList)
            {
                if (drhdBaseAddress == (vtbar & DRHD_REGISTER_BASE_ADDR_MASK) ||
                    drhdBaseAddress == ((vtbar + 0x1000) & DRHD_REGISTER_BASE_ADDR_MASK))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Validate that the DMAR table does not have any non-zero Reserved fields.
        /// </summary>
        /// <param name="dmar">Instance of the DMAR table.</param>
        /// <returns>Return whether or not there are any non-zero Reserved fields.</returns>
        internal bool DmarReservedValid(VTd.DMAR dmar)
        {
            // The DMAR header's reserved bytes and the reserved fields of every DRHD, RMRR, ATSR,
            // RHSA and ANDD header must be zero. So must the reserved field of each DRHD, RMRR and
            // ATSR device scope. The first non-zero value throws.
            for (int i = 0; i < dmar.Header.Reserved.Length; i++)
            {
                if (dmar.Header.Reserved[i] != 0)
                {
                    throw new TestFailureException(string.Format(Resources.TestFailures.InvalidDmarReservedField,
                        BitConverter.ToString(dmar.Header.Reserved)));
                }
            }

            foreach (VTd.DRHD drhd in dmar.DRHDs)
            {
                VTd.DRHD drhdTemp = drhd;
                if (drhdTemp.Header.Reserved != 0)
                {
                    throw new TestFailureException(string.Format(Resources.TestFailures.InvalidDrhdReservedField,
                        drhdTemp.Header.Reserved));
                }
                CheckDeviceScopes(drhdTemp.DeviceScopes, "DRHD");
            }

            foreach (VTd.RMRR rmrr in dmar.RMRRs)
            {
                VTd.RMRR rmrrTemp = rmrr;
                if (rmrrTemp.Header.Reserved != 0)
                {
                    throw new TestFailureException(string.Format(Resources.TestFailures.InvalidRmrrReservedField,
                        rmrrTemp.Header.Reserved));
                }
                CheckDeviceScopes(rmrrTemp.DeviceScopes, "RMRR");
            }

            foreach (VTd.ATSR atsr in dmar.ATSRs)
            {
                VTd.ATSR atsrTemp = atsr;
                if (atsrTemp.Header.Reserved != 0)
                {
                    throw new TestFailureException(string.Format(Resources.TestFailures.InvalidAtsrReservedField,
                        atsrTemp.Header.Reserved));
                }
                CheckDeviceScopes(atsrTemp.DeviceScopes, "ATSR");                
            }

            foreach (VTd.RHSA rhsa in dmar.RHSAs)
            {
                VTd.RHSA rhsaTemp = rhsa;
                if (rhsaTemp.Header.Reserved != 0)
                {
                    throw new TestFailureException(string.Format(Resources.TestFailures.InvalidRhsaReservedField,
                        rhsaTemp.Header.Reserved));
                }
            }

            foreach (var andd in dmar.ANDDs)
            {
                if (andd.Header.Reserved1 != 0 || andd.Header.Reserved2 != 0 || andd.Header.Reserved3 != 0)
                {
                    throw new TestFailureException(string.Format(Resources.TestFailures.InvalidAnddReservedField,
                        andd.Header.Reserved1, andd.Header.Reserved2, andd.Header.Reserved3));
                }
            }
            return true;
        }
            /// <summary>
            /// baseTable only labels the failure message with the type of the structure that owns
            /// the scopes.
            /// </summary>
            private static void CheckDeviceScopes(System.Collections.Generic.IEnumerable<VTd.DEVICE_SCOPE> deviceScopes, string baseTable)
            {
                foreach (VTd.DEVICE_SCOPE deviceScope in deviceScopes)
                {
                    if (deviceScope.Reserved != 0)
                    {
                        throw new TestFailureException(string.Format(Resources.TestFailures.VTdValidator_CheckDeviceScopes_ReservedFieldInvalid,
                            deviceScope.Reserved, baseTable));
                    }
                }
            }
        #endregion

        #region ANDD Edits
        /// <summary>
        /// Check to see if the given PCI device is a USB controller.
        /// </summary>
        /// <param name="pciDev">PCI device to check</param>
        /// <returns>true if it is a USB controller</returns>
        private static bool IsUsbController(PciExDevice pciDev)
        {
            /* Class 0x0C and Bus Dev Subclass 0x03:
             * The value 36h indicates a USB Host Controller and Bus Dev combination with support for Legacy USB emulation.
             * The value 00h, 10h, 20h and 30h indicates a USB Host Controller and Bus Dev combination that does not support Legacy USB emulation, and that the programming interface will be UHCI, OHCI, EHCI, and XHCI respectively.
             * The value FEh indicates a generic (XHCI) Host Controller and Bus Dev combination.
             * All other values are reserved.
             */
            uint USB_CLASS_CODE = 0x0c;
            uint USB_SUBCLASS_CODE = 0x03;

            // Accepts class 0x0C and subclass 0x03 with a programming interface of 0x00, 0x10,
            // 0x20, 0x30 or 0xFE; every other programming interface fails.
            return pciDev.ClassCode == USB_CLASS_CODE &&
                    pciDev.SubclassCode == USB_SUBCLASS_CODE &&
                    ((pciDev.ProgIf == 0)
                    || (pciDev.ProgIf == 0x10)
                    || (pciDev.ProgIf == 0x20)
                    || (pciDev.ProgIf == 0x30)
                    || (pciDev.ProgIf == 0xfe));
        }
        /// <summary>
        /// Checks to see if the given device is a UMA display controller.
        /// </summary>
        /// <param name="pciDev">PCI device to check</param>
        /// <returns>true if it is a UMA display controller</returns>
        private static bool IsUmaGraphicsController(PciExDevice pciDev)
        {
            /* Class 0x03 and Subclass 0x00 or 0x80 Progif 00 indicates UMA device */
            uint UMA_CLASS_CODE = 0x03;
            uint UMA_SUBCLASS_CODE1 = 0x00;
            uint UMA_SUBCLASS_CODE2 = 0x80;
            uint UMA_PROGIF = 0x00;

            // Accepts class 0x03 with subclass 0x00 or 0x80 and programming interface 0x00; any
            // other programming interface fails.
            return pciDev.ClassCode == UMA_CLASS_CODE &&
                    ((pciDev.SubclassCode == UMA_SUBCLASS_CODE1) || (pciDev.SubclassCode == UMA_SUBCLASS_CODE2)) &&
                    pciDev.ProgIf == UMA_PROGIF;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Get the last segment of the path that is defined in the device scope.
        /// </summary>
        /// <param name="deviceScope"></param>
        /// <returns></returns>

        private static BdfEx GetLastBDF(VTd.DEVICE_SCOPE deviceScope)
        {
            // Every scope comparison in this class uses this final path entry. An empty path gives
            // an index of −1, which throws ArgumentOutOfRangeException.
            int pathLen = deviceScope.PathBDFs.Count - 1;
            return deviceScope.PathBDFs[pathLen];
        }
        /// <summary>
        /// Set the local value of BDF Value segment, check the input predicate with each members of list to
        /// find the correct device in the list that matches the provided predicate
        /// </summary>
        /// <param name="pciDev"></param>
        /// <returns></returns>
        private bool GetBdfExPredicate(PciExDevice pciDev)
        {
            // Compares all four BDF fields with the BDFvalue field, which the caller sets before
            // FindDevices. A stale BDFvalue makes this match a different device than intended.
            if ((pciDev.Bdf.Segment == BDFvalue.Segment) && (pciDev.Bdf.Bus == BDFvalue.Bus)
                && (pciDev.Bdf.Device == BDFvalue.Device) && (pciDev.Bdf.Function == BDFvalue.Function))
            {
                return true;
            }
            return false;
        }

        private bool GetTbPredicate(PciExDevice pciDev, byte subBus, byte secBus)
        {
            if ((pciDev.Bdf.Segment == BDFvalue.Segment) && (pciDev.Bdf.Bus == BDFvalue.Bus)
                && (pciDev.Bdf.Device == BDFvalue.Device) && (pciDev.Bdf.Function == BDFvalue.Function))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Calculate the checksum for the DMAR ACPI table. 
        /// </summary>
        /// <param name="tableLength">The length of the DMAR Table.</param>
        /// <param name="dmar">The byte array of the DMAR ACPI table.</param>
        /// <returns>The calculated checksum, should equal 0.</returns>
        private static byte CalculateDmarCheckSum(uint tableLength, byte[] dmar)
        {
            // Sums every byte except the checksum byte, letting the byte wrap, then returns 0xFF −
            // sum + 1, the two's complement of the sum. Bytes summing to 0x37 give 0xFF − 0x37 =
            // 0xC8, plus 1 = 0xC9, and 0x37 + 0xC9 wraps to 0x00. tableLength must not exceed the
            // array length, which DMARChecksumCheck ensures.
            using (Tracer t = new Tracer(THIS_MODULE))
            {
                byte sum = 0;
                byte chkSum = (byte)0xff;

                for (int i = 0; i < tableLength; i++)
                {
                    if (i != DMAR_CHECKSUM_OFFSET)
                        sum += dmar[i];
                }
                chkSum -= sum;
                chkSum += 0x01;
                Logger.Write("sum: 0x" + sum.ToString("X") + " chkSum: 0x" + chkSum.ToString("X"), THIS_MODULE, 3);
                return chkSum;
            }
        }


        /// <summary>
        /// Compares an RMRR (startAddress to endAddress) with one descriptor range
        /// (rangeStartAddress to rangeEndAddress).
        /// </summary>
        /// <param name="startAddress"></param>
        /// <param name="endAddress"></param>
        /// <param name="rangeStartAddress"></param>
        /// <param name="rangeEndAddress"></param>
        /// <returns></returns>
        private delegate bool AddressComparer(ulong startAddress, ulong endAddress, ulong rangeStartAddress, ulong rangeEndAddress);

        /// <summary>
        /// True when the RMRR shares no address with the descriptor. RMRR 0x1000–0x1FFF
        /// against descriptor 0x3000–0x3FFF gives true. RMRR 0x2800–0x37FF gives false because its
        /// limit falls inside the descriptor.
        /// </summary>
        private static bool AddressOutOfRange(ulong startAddress, ulong endAddress, ulong rangeStartAddress,
            ulong rangeEndAddress)
        {
            bool bResult = (endAddress < rangeStartAddress || startAddress > rangeEndAddress);

            Logger.Write(string.Format("Out of range, RMMR start=:0x{0:X}, end=0x{1:X}, descriptor start=0x{2:X}, end=0x{3:X}, result={4}",
                    startAddress, endAddress, rangeStartAddress, rangeEndAddress, bResult),
                    THIS_MODULE, 3);

            return bResult;
        }

        private static bool AddressInRange(ulong startAddress, ulong endAddress, ulong rangeStartAddress,
            ulong rangeEndAddress)
        {
            // True when the RMRR lies wholly inside the descriptor: its base is at or above the
            // descriptor start and its limit at or below the descriptor end. RMRR 0x1000–0x1FFF
            // inside 0x0000–0x3FFF is true; a limit of 0x4000 makes it false.
            bool bResult = (startAddress >= rangeStartAddress && !(endAddress > rangeEndAddress));
            Logger.Write(string.Format("In range, RMMR start=:0x{0:X}, end=0x{1:X}, descriptor start=0x{2:X}, end=0x{3:X}, result={4}",
                    startAddress, endAddress, rangeStartAddress, rangeEndAddress, bResult),
                   THIS_MODULE, 3);
            return bResult;
        }

        /// <summary>
        /// Applies the comparer to each descriptor in turn and returns true as soon as one
        /// succeeds, or false for an empty list. A descriptor ends at start + length − 1, so a
        /// 0x1000-byte descriptor at 0x2000 ends at 0x2FFF.
        /// </summary>
        private static bool AddressRangeValidation(VTd.RMRR rmrr, List<MEMORY_DESCRIPTOR> reservedMemDescriptors,
            AddressComparer comparer)
        {
            using (Tracer t = new Tracer(THIS_MODULE))
            {
                ulong rmrrBaseAddress = rmrr.Header.ReservedMemRegionBaseAddress;
                ulong rmrrLimitAddress = rmrr.Header.ReservedMemRegionLimitAddress;

                // for each reserved memory descriptor, verify if greater than or equal to rmrr base address
                // and if the end address is in that region.
                bool bSuccess = false;
                for (int i = 0; i < reservedMemDescriptors.Count && !bSuccess; i++)
                {
                    ulong rangeStartAddress = (ulong)reservedMemDescriptors[i].PhysicalAddress;
                    ulong rangeEndAddress = rangeStartAddress + reservedMemDescriptors[i].Length - 1;
                    bSuccess = comparer(rmrrBaseAddress, rmrrLimitAddress, rangeStartAddress, rangeEndAddress);
                }
                return bSuccess;
            }
        }

        // This structure contains the address/length for memory descriptors.
        private struct MEMORY_DESCRIPTOR
        {
            /// <summary>
            /// Length is 32 bits, so a single descriptor spans at most 4 GB minus one byte.
            /// </summary>
            public UInt32 Length;
            public Int64 PhysicalAddress;
        }

        /// <summary>
        /// A null Resources array gives an empty list rather than an error. In each memory-type
        /// partial descriptor, the raw bytes hold a 64-bit start address at offset 0 and a 32-bit
        /// length at offset 8. Fewer than 12 bytes makes BitConverter throw, which is reported as a
        /// DetectionException.
        /// </summary>
        private static List<MEMORY_DESCRIPTOR> GetMemoryDescriptors(VTd.RESOURCE_LIST resourceList)
        {
            using (Tracer t = new Tracer(THIS_MODULE))
            {
                try
                {
                    List<MEMORY_DESCRIPTOR> memoryDescList = new List<MEMORY_DESCRIPTOR>();
                    if (resourceList.Resources == null)
                    {
                        
                        Logger.Write("Resources list is not allocated", THIS_MODULE, 2);
                        return memoryDescList; // empty list
                    }

                    // get the memory resource descriptors for each full resource descriptor in the resource list
                    foreach (VTd.FULL_RESOURCE_DESCRIPTOR fullResourceDescriptor in resourceList.Resources)
                    {
                        VTd.FULL_RESOURCE_DESCRIPTOR resourceDesc = fullResourceDescriptor;

                        //  add the memory descriptor into the list if it is of type RESOURCE_TYPE_MEMORY
                        if (resourceDesc.PartialResources.PartialDescriptors != null)
                        {
                            foreach (VTd.PARTIAL_RESOURCE_DESCRIPTOR partialResource in resourceDesc.PartialResources.PartialDescriptors)
                            {
                                if (partialResource.Type == RESOURCE_TYPE_MEMORY)
                                {

                                    MEMORY_DESCRIPTOR memDesc = new MEMORY_DESCRIPTOR
                                    {
                                        PhysicalAddress = BitConverter.ToInt64(partialResource.Descriptor, 0),
                                        Length = BitConverter.ToUInt32(partialResource.Descriptor, 8)
                                    };

                                    memoryDescList.Add(memDesc);
                                }
                            }
                        }
                    }
                    return memoryDescList;
                }
                catch (Exception ex)
                {
                    Logger.Write("Error finding memory descriptors = " + ex.Message, THIS_MODULE, 1);
                    throw new DetectionException("Validating e820 memory map failure");
                }
            }
        }
       
        #endregion

        #region DRHD_CHECKS
        /// <summary>
        /// No DRHD means the device is not covered. Otherwise the result is true when any scope's
        /// last BDF equals the device's BDF, whatever the scope type.
        /// </summary>
        private static bool PCIInDRHD(PciExDevice pci, VTd.DRHD? drhd)
        {
            if (!drhd.HasValue)
            {
                return false;
            }

            foreach (var deviceScope in drhd.Value.DeviceScopes)
            {
                if (GetLastBDF(deviceScope).Equals(pci.Bdf))
                {
                    return true;
                }
            }

            return false;
        }

        // Integrated Graphics device
        private static bool iGFXPCI(PciExDevice dev)
        {
            // Matches bus 0, device 2, function 0 or 1 in any segment.
            return ((dev.Bdf.Bus == 0) && (dev.Bdf.Device == 2) && (((dev.Bdf.Function == 0) || (dev.Bdf.Function == 1))));
        }

        private static bool DeviceScopeTypeFound(VTd.DRHD drhd, VTd.DeviceType devScopeType)
        {
            return drhd.DeviceScopes.FindAll(ds => ds.Type == devScopeType).Count > 0;
        }

        /// <summary>
        /// Looks for devices at segment 0, bus 0, device 2, function 0 or 1. None means no graphics
        /// DRHD is required, and two or more throw. Exactly one requires a DRHD only when the IGD,
        /// VTDD and graphics VTBAR flags are all enabled.
        /// </summary>
        private static bool IsDRHDRequiredForIGFX(CPU cpu, IList<PciExDevice> pcis)
        {
            List<PciExDevice> pciList = new List<PciExDevice>(pcis);
            IList<PciExDevice> gfxDevices = pciList.FindAll(pci => (pci.Bdf.Segment == 0)
                && (pci.Bdf.Bus == 0) && (pci.Bdf.Device == 2) && (pci.Bdf.Function == 0 || pci.Bdf.Function == 1));
            if (gfxDevices.Count == 0)
            {
                //Nothing to do
                Logger.Write("No device found at BDF 0:0:2:0", THIS_MODULE, 3);
                return false;
            }

            if (gfxDevices.Count > 1)
            {
                throw new TestFailureException(string.Format(Resources.TestFailures.MutipleGraphicsDevicesFound, pcis.Count));
            }

            bool isIgdEnabled = cpu.IsIGDEnabled;
            bool isVtdDeviceEnabled = cpu.IsVTDDEnabled;
            bool isGfxVtBarAddressEnabled = cpu.IsGFXVTBarEnabled;
            Logger.Write(string.Format("GFXVTDBAR Enabled = {0}, VTDD Enabled = {1}, IGD enabled = {2}",
                isGfxVtBarAddressEnabled, isVtdDeviceEnabled, isIgdEnabled), THIS_MODULE, 3);
            return isIgdEnabled && isVtdDeviceEnabled && isGfxVtBarAddressEnabled;
        }

        private static VTd.DRHD? FindDRHD(IList<VTd.DRHD> drhds, ulong barAddress)
        {
            for (int i = 0; i < drhds.Count; i++)
            {
                // Returns the first DRHD whose base equals the BAR address with its low 12 bits
                // cleared, or null when none does. DRHD is a value type, so the caller receives a
                // copy and changes to it do not reach the list.
                if (drhds[i].Header.RegisterBaseAddress == (barAddress & DRHD_REGISTER_BASE_ADDR_MASK))
                {
                    return drhds[i];
                }
            }
            return null;
        }

        #endregion

        /// <summary>
        /// When the interrupt-remapping flag is set, IOAPIC scopes across all DRHDs must match the
        /// MADT IOAPICs one to one by ID. With MADT IDs 1 and 2, scopes 1, 1 and 2 fail at the
        /// second 1 as a duplicate listing. A scope with ID 3 fails as not in MADT, and scopes
        /// naming only 1 leave 2 behind and fail as missing.
        /// </summary>
        internal bool DRHDMatchIOxAPIC(VTd.DMAR dmar, VTd.MADT madt)
        {
            if ((dmar.Header.Flags & DMAR_FLAGS_INTERRUPT_REMAP_MASK) != DMAR_FLAGS_INTERRUPT_REMAP_MASK)
            {
                Logger.Write(string.Format("DMAR IntrRemp flag not set, flag = 0x{0:X}",
                    dmar.Header.Flags), THIS_MODULE, 3);
                return true;
            }

            // Works on a copy so that removals leave the MADT untouched. A scope whose ID is no
            // longer in the copy can then be classed as a duplicate by finding it in the original.
            IDictionary<byte, VTd.MADT_IOAPIC> remainingIoapics = new Dictionary<byte, VTd.MADT_IOAPIC>(madt.IOAPICs);
            foreach (VTd.DRHD drhd in dmar.DRHDs)
            {
                foreach (VTd.DEVICE_SCOPE devScope in drhd.DeviceScopes)
                {
                    if (devScope.Type == VTd.DeviceType.IOAPIC)
                    {
                        Logger.Write(string.Format("Device Scope IOAPIC, Enumeration ID = 0x{0:X}", devScope.EnumerationID));
                        if (!remainingIoapics.Remove(devScope.EnumerationID))
                        {
                            if (madt.IOAPICs.Keys.Contains(devScope.EnumerationID))
                            {
                                throw new TestFailureException(string.Format(Resources.TestFailures.MultipleIOAPICListingsFound, devScope.EnumerationID));
                            }
                            throw new TestFailureException(string.Format(Resources.TestFailures.IOAPICNotFoundInMADT, devScope.EnumerationID));
                        }
                    }
                }
            }

            if (remainingIoapics.Count != 0)
            {
                StringBuilder missingIds = new StringBuilder();
                foreach (byte id in remainingIoapics.Keys)
                {
                    missingIds.AppendFormat("0x{0:X}, ", id);
                }
                throw new TestFailureException(string.Format(Resources.TestFailures.IOAPICFromMADTNotFound, missingIds));
            }
            return true;
        }

        /// <summary>
        /// Reads each DRHD's capability register over MMIO at base + 0x10 and fails the first DRHD
        /// with bit 1 clear. DRHDs whose base is 0 are skipped without a read.
        /// </summary>
        internal bool DRHDQueuedInvalidationSupport(IList<VTd.DRHD> drhds, IDriverLibAPI drivLib)
        {
            using (Tracer t = new Tracer(THIS_MODULE))
            {
                foreach (var drhd in drhds)
                {
                    VTd.DRHD temp = drhd;
                    if (temp.Header.RegisterBaseAddress != 0 && 
                        ((DetectionEngine.Mmio.MMIoRead_64(temp.Header.RegisterBaseAddress + CAPABILITY_REGISTER_OFFSET)) & QUEUED_INVALIDATION_SUPPORT_MASK) != QUEUED_INVALIDATION_SUPPORT_MASK)
                    {
                        throw new TestFailureException(
                            string.Format(Resources.TestFailures.VTdValidator_QueuedINvalidationSupportError,
                            temp.Header.RegisterBaseAddress));
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// First checks that scope types match header types for RMRRs and then DRHDs. It then
        /// requires an MCFG allocation for each DRHD and RMRR segment, with PCI-type scopes
        /// starting on a bus inside it. The MCFG step runs only when DRHDs is non-null.
        /// </summary>
        internal bool DMARValidEndpointAndSubhierarchy(VTd.DMAR dmar)
        {
            if (dmar.RMRRs != null)
            {
                foreach (var rmrr in dmar.RMRRs)
                {
                    if (!ValidateDevScopes(rmrr.DeviceScopes, "RMRR"))
                    {
                        return false;
                    }
                }
            }


            if (dmar.DRHDs != null)
            {
                foreach (var drhd in dmar.DRHDs)
                {
                    if (!ValidateDevScopes(drhd.DeviceScopes, "DRHD"))
                    {
                        return false;
                    }
                }


                #region Read the MCFG Table

                IList<AddressAllocationStruct> allocStructs = new McfgTable(DetectionEngine.AcpiRegistryApi.GetTable(ACPI_MCFG_SIGNATURE)[0].RawBytes).GetAllocStructs();
                #endregion                
                foreach (var drhd in dmar.DRHDs)
                {
                    VTd.DRHD drhdTemp = drhd;
                    if (!CheckForValidEndpointAndSubhierarchy(drhdTemp.DeviceScopes, drhdTemp.Header.SegmentNumber,  allocStructs))
                    {
                        throw new TestFailureException(string.Format(Resources.TestFailures.
                            VTdValidator_NoDRHDSegmentMatch, drhdTemp.Header.SegmentNumber, allocStructs));
                    }
                }

                foreach (var rmrr in dmar.RMRRs)
                {
                    VTd.RMRR rmrrTemp = rmrr;
                    if (!CheckForValidEndpointAndSubhierarchy(rmrrTemp.DeviceScopes, rmrrTemp.Header.SegmentNumber, allocStructs))
                    {
                        throw new TestFailureException(string.Format(Resources.TestFailures.
                            VTdValidator_NoRMRRSegmentMatch, rmrrTemp.Header.SegmentNumber));
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true when at least one MCFG allocation names the segment; false lets the caller
        /// raise a segment-mismatch failure. IOAPIC, HPET and ANDD scopes are exempt from the
        /// bus-range check, while other scope types outside the range throw at once.
        /// </summary>
        internal bool CheckForValidEndpointAndSubhierarchy(List<VTd.DEVICE_SCOPE> devScopeList,  ushort segmentNumber, IList<AddressAllocationStruct> allocStructs)
        {
            bool flag = false;
            foreach (AddressAllocationStruct structTemp in allocStructs)
            {
                if (structTemp.SegGrpNum == segmentNumber)
                {
                    byte startBus = structTemp.StartBus;
                    byte endBus = structTemp.EndBus;

                    foreach (VTd.DEVICE_SCOPE devScope in devScopeList)
                    {
                        if (devScope.Type != VTd.DeviceType.IOAPIC && devScope.Type != VTd.DeviceType.MSIcapableHPET &&
                            devScope.Type != VTd.DeviceType.ANDD)
                        {
                            if (devScope.StartBusNumber < startBus || devScope.StartBusNumber > endBus)
                            {
                                throw new TestFailureException(string.Format(Resources.TestFailures.BusNumberIsInvalidForSegmentError,
                                    devScope.StartBusNumber, startBus, endBus, segmentNumber));
                            }
                        }
                    }
                    flag = true;
                }
            }
            return flag;
        }

        /// <summary>
        /// This test is run ONLY for SNB/IVB EP platforms.
        /// Check Ioapic in Drhd - if the ioapic bdf matches between a drhd and on one of the Ioapic devices found in the PCI, should be assoiciated with an IGD device for SNB/IVB EP platforms.
        /// </summary>
        /// <param name="dmar"></param>
        /// <param name="pciEnumerator"></param>
        /// <returns></returns>
        public bool DmarValidIoapicSandyBridgeOrIvyBridgeEP(VTd.DMAR dmar, IPciExEnumerator pciEnumerator)
        {
            // For IOAPIC scopes that resolve to an enumerated device with an expected IOAPIC ID,
            // the owning DRHD's base must equal the VTBAR of that device's bus in the DRHD's
            // segment, compared without masking. With IsSkylakeSP set, apicDeviceID stays 0 and
            // only the two listed IDs match.
            List<ushort> isoAPICs = new List<ushort>();
            ushort apicDeviceID = 0;
            if (CPU.Instance.IsSkylakeSP)
            {
                isoAPICs.Add(SKYLAKE_SP_IOAPIC_DEVICEID);
                isoAPICs.Add(CASCADE_LAKE_SP_IOAPIC_DEVICEID);
            }
            else
            {
                apicDeviceID = GetEpProcessorIoapicDeviceId();
            }
                
            if (dmar.DRHDs != null)
            {
                foreach (VTd.DRHD drhd in dmar.DRHDs)
                {
                    VTd.DRHD drhdTemp = drhd;
                    foreach (VTd.DEVICE_SCOPE devScope in drhdTemp.DeviceScopes)
                    {
                        if (devScope.Type == VTd.DeviceType.IOAPIC)
                        {
                            BdfEx bdf = GetLastBDF(devScope);
                            PciExDevice bdfDevice = pciEnumerator.FindDevice(bdf);
                            if (bdfDevice != null)
                            {
                                if (bdfDevice.DeviceID == apicDeviceID || isoAPICs.Contains(bdfDevice.DeviceID))
                                {
                                    Logger.Write(string.Format("DmarValidIoapic device ID match.  DeviceID = {0:X}", bdfDevice.DeviceID), THIS_MODULE, 1);
                                    ulong vtbarAddress = CPU.Instance.GetVtbarAddress(drhdTemp.Header.SegmentNumber, bdfDevice.Bdf.Bus);
                                    if (drhdTemp.Header.RegisterBaseAddress != vtbarAddress)
                                    {
                                        Logger.Write(string.Format("DmarValidIoapic device scope is not in the right DRHD, vtbarAddress = 0x{0:X16}, ", 
                                            vtbarAddress) + string.Format("DRHD register address = 0x{0:X16}", 
                                            drhdTemp.Header.RegisterBaseAddress), THIS_MODULE, 1);
                                        throw new TestFailureException(string.Format(Resources.TestFailures.DeviceScopeNotInRightDRHD,
                                                vtbarAddress, drhdTemp.Header.RegisterBaseAddress));
                                    }
                                }
                            }
                        }
                    }
                }
                return true;
            }
            // A table with no DRHD list returns false rather than true.
            return false;
        }

        /// <summary>
        /// Every IOAPIC scope's last BDF must appear exactly once in dmarBDFs. A scope that
        /// resolved to a PCI device needs header type 0 and class 0x08 subclass 0x00, and must not
        /// be the LPC IOAPIC. An unresolved scope must be the LPC IOAPIC. With interrupt remapping
        /// on, the LPC IOAPIC must appear in some scope.
        /// </summary>
        public bool DmarValidIoapic(VTd.DMAR dmar, List<BdfEx> dmarBDFs, BdfEx lpcIoapic, bool interruptRemapEnabled)
        {
            Logger.Write("DmarValidIoapic dmarBDFs count = " + dmarBDFs.Count, THIS_MODULE, 3);
            bool lpcIoapicFound = false;
            
            if (dmar.DRHDs != null)
            {
                foreach (var drhd in dmar.DRHDs)
                {
                    VTd.DRHD drhdTemp = drhd;
                    foreach (var deviceScope in drhdTemp.DeviceScopes)
                    {
                        if (deviceScope.Type == VTd.DeviceType.IOAPIC)
                        {
                            BdfEx deviceBdf = GetLastBDF(deviceScope);
                            bool bLpcIoapic = (deviceBdf.Segment == lpcIoapic.Segment) && (deviceBdf.Bus == lpcIoapic.Bus) &&
                                (deviceBdf.Device == lpcIoapic.Device) && (deviceBdf.Function == lpcIoapic.Function);
                            if (bLpcIoapic)
                            {
                                lpcIoapicFound = true;
                            }
                            List<BdfEx> matchingBdfs = dmarBDFs.FindAll(bdf =>
                                bdf.Segment == deviceBdf.Segment && bdf.Bus == deviceBdf.Bus &&
                                bdf.Device == deviceBdf.Device && bdf.Function == deviceBdf.Function);

                            if (matchingBdfs.Count != 1)
                            {
                                Logger.Write(string.Format("DmarValidIoapic IOAPIC not unique, {0}, DMAR entires found = {1}",
                                    deviceBdf.AsString(), matchingBdfs.Count), THIS_MODULE, 1);
                                throw new TestFailureException(string.Format(Resources.TestFailures.VTdValidator_InvalidIOAPIC));
                            }

                            if (deviceScope.PciDevice != null)
                            {
                                if ((deviceScope.PciDevice.HeaderType & PCI_HEADER_TYPE_MASK) != 0)
                                {
                                    Logger.Write(string.Format("DmarValidIoapic IOAPIC header type mismatch: DeviceType = {0}, PCI Header Type = {1}",
                                        deviceScope.Type, deviceScope.PciDevice.HeaderType), THIS_MODULE, 1);
                                    throw new TestFailureException(string.Format(Resources.TestFailures.VTdValidator_BadHeaderType,
                                    deviceScope.PciDevice.Bdf.AsString(), deviceScope.PciDevice.HeaderType));
                                }
                                if (bLpcIoapic)
                                {
                                    Logger.Write(string.Format("DmarValidIoapic LPC IOAPIC in PCI config space, BDF = {0}",
                                        deviceBdf.AsString()), THIS_MODULE, 1);
                                    throw new TestFailureException(string.Format(Resources.TestFailures.VTdValidator_LPCIOAPICinConfigSpace));
                                }

                                if (deviceScope.PciDevice.ClassCode != 0x08 ||
                                    deviceScope.PciDevice.SubclassCode != 0x00)
                                {
                                    Logger.Write(string.Format("DmarValidIoapic PCI space not IOAPIC, class = 0x{0:X}, subclass = 0x{1:X}",
                                        deviceScope.PciDevice.ClassCode, deviceScope.PciDevice.SubclassCode), THIS_MODULE, 1);
                                    throw new TestFailureException(string.Format(Resources.TestFailures.VTdValidator_PCISpaceNotIOAPIC,
                                        deviceScope.PciDevice.Bdf.AsString()));
                                }
                            }
                            else if (!bLpcIoapic)
                            {
                                Logger.Write(string.Format("DmarValidIoapic unknown hidden APIC, {0}",
                                    deviceBdf.AsString()), THIS_MODULE, 1);
                                throw new TestFailureException(string.Format(Resources.TestFailures.VTdValidator_UnknownApic,
                                    deviceBdf.AsString()));
                            }
                        }
                    }
                }
            }

            if (interruptRemapEnabled && !lpcIoapicFound)
            {
                Logger.Write(string.Format("DmarValidIoapic Interrupt Remap enabled, LPC APIC not found,  LPC {0}",
                    lpcIoapic.AsString()), THIS_MODULE, 1);
                throw new TestFailureException(string.Format(Resources.TestFailures.VTdValidator_IntRemapEnabled));
            }

            return true;
        }

        /// <summary>
        /// Consumes a copy of lpcHPETs as HPET scopes are matched across RMRRs, DRHDs and ATSRs,
        /// leaving lpcHPETs itself untouched. With interrupt remapping enabled, any HPET still
        /// unmatched at the end fails, and the first one is reported.
        /// </summary>
        internal bool DmarValidHpet(VTd.DMAR dmar, List<BdfEx> dmarBDFs, List<BdfEx> lpcHPETs, 
            bool interruptRemappingEnabled)
        {
            List<BdfEx> tempList = new List<BdfEx>(lpcHPETs);
            BdfEx chipset = Chipset.Instance.GetCurrentChipset().Bdf;

            //For RMRR
            foreach (var rmrr in dmar.RMRRs)
            {
                if (!ValidateHPETDeviceScope(dmarBDFs, tempList, rmrr.DeviceScopes, "RMRR"))
                {
                    return false;
                } 
            }

            //For DRHD
            foreach (var drhd in dmar.DRHDs)
            {
                if (!ValidateHPETDeviceScope(dmarBDFs, tempList, drhd.DeviceScopes, "DRHD"))
                {
                    return false;
                }
            }

            //For ATSR
            foreach (var atsr in dmar.ATSRs)
            {
                if (!ValidateHPETDeviceScope(dmarBDFs, tempList, atsr.DeviceScopes, "ATSR"))
                {
                    return false;
                }
            }

            //Interrupt remap and HPET set should be the same, otherwise fail
            if (interruptRemappingEnabled && tempList.Count > 0)
            {
                throw new TestFailureException(string.Format(Resources.TestFailures.LPCHPETNotFound, tempList[0].AsString()));
            }

            return true;
        }

        /// <summary>
        /// tempList is shared by all calls for one table, so each HPET BDF can be claimed only
        /// once. A second scope naming the same HPET finds it already removed and fails as not in
        /// LPC. Each HPET scope's BDF must also occur exactly once in dmarBDFs.
        /// </summary>
        private static bool ValidateHPETDeviceScope(List<BdfEx> dmarBDFs, List<BdfEx> tempList, 
            IEnumerable<VTd.DEVICE_SCOPE> devScopes, string srcTbl)
        {
            // For each device, check whether it is a match in the temp LPC HPET List and remove it if yes
            foreach (VTd.DEVICE_SCOPE devScope in devScopes)
            {

                if (devScope.Type == VTd.DeviceType.MSIcapableHPET)
                {
                    BdfEx deviceBdf = GetLastBDF(devScope);

                    List<BdfEx> matchingBdfs = dmarBDFs.FindAll(bdf =>
                        bdf.Segment == deviceBdf.Segment && bdf.Bus == deviceBdf.Bus &&
                        bdf.Device == deviceBdf.Device && bdf.Function == deviceBdf.Function);

                    if (matchingBdfs.Count == 0)
                    {
                        throw new TestFailureException(string.Format(Resources.TestFailures.HPETNotFound, deviceBdf.AsString(), srcTbl));
                    }
                    if (matchingBdfs.Count > 1)
                    {
                        throw new TestFailureException(string.Format(Resources.TestFailures.MultipleHPETFound,
                            deviceBdf.AsString(), matchingBdfs.Count, srcTbl));
                    }

                    int index =
                        tempList.FindIndex(
                            bdf =>
                                bdf.Segment == deviceBdf.Segment && bdf.Bus == deviceBdf.Bus && bdf.Device == deviceBdf.Device && bdf.Function == deviceBdf.Function);
                    if (index == -1)
                    {
                        throw new TestFailureException(string.Format(Resources.TestFailures.HPETNotInLPC, deviceBdf.AsString(), srcTbl));
                    }

                    tempList.RemoveAll(
                        bdf =>
                            bdf.Segment == deviceBdf.Segment && bdf.Bus == deviceBdf.Bus && bdf.Device == deviceBdf.Device && bdf.Function == deviceBdf.Function);




                }
            }

            return true;
        }

        /// <summary>
        /// Verify the device scope against the device scope check as follows:
        /// The device scope mention in the table, RMRR or a DRHD, should be of the type
        /// PCI EndPoint if that device is a PCI EndPoint, and of the type PCI Sub-hierarchy
        /// if that device is a PCI bridge.
        /// </summary>
        /// <param name="deviceScopes"></param>
        /// <param name="tableType"></param>
        /// <returns></returns>
        private static bool ValidateDevScopes(IEnumerable<VTd.DEVICE_SCOPE> deviceScopes, string tableType)
        {
            // Endpoint scopes must resolve to header type 0 and sub-hierarchy scopes to header
            // type 1, comparing only the low two bits. Scopes that did not resolve to a device,
            // and scopes of other types, are not checked. The first mismatch is logged and thrown.
            foreach (VTd.DEVICE_SCOPE devScope in deviceScopes)
            {
                BdfEx bdf = GetLastBDF(devScope);
                string headerType = (devScope.PciDevice != null) ? devScope.PciDevice.HeaderType.ToString(CultureInfo.InvariantCulture) : "NULL";

                if (devScope.Type == VTd.DeviceType.PCIEndPoint && devScope.PciDevice != null &&
                    (devScope.PciDevice.HeaderType & PCI_HEADER_TYPE_MASK) != 0) 
                {
                    string error = string.Format(Resources.TestFailures.
                        VTdDetectionError_ValidateDevScope_PCIEndPoint, devScope.Type, headerType, bdf.AsString(), tableType);
                    Logger.Write(error);
                    throw new TestFailureException(error);
                }

                if (devScope.Type == VTd.DeviceType.PCISubHierachy &&
                    devScope.PciDevice != null && (devScope.PciDevice.HeaderType & PCI_HEADER_TYPE_MASK) != 1)
                {
                    string error = string.Format(Resources.TestFailures.
                        VTdDetectionError_ValidateDevScope_PCIHierarchy, devScope.Type, headerType, bdf.AsString(), tableType);
                    Logger.Write(error);
                    throw new TestFailureException(error);
                }
            }
            return true;
        }

 
        /// <summary>
        /// Walks each device's BAR registers. Every non-zero memory BAR, with its low four bits
        /// cleared, must be 4 KB aligned and unique across all devices. DetectionException passes
        /// through unchanged; any other exception is rewrapped as a DetectionException.
        /// </summary>
        public bool PciMmioBars4KAligned(IPciExEnumerator pciEnumerator)
        {
            Dictionary<ulong /*bar address*/, PciExDevice /*PCI device*/> map = new Dictionary<ulong, PciExDevice>();
            IList<PciExDevice> pcis = pciEnumerator.Enumerate();
            try
            {
                foreach (PciExDevice pci in pcis)
                {
                    uint configOffset, endingOffset;
                    if (!processPCIBARs(pci, out configOffset, out endingOffset))
                    {
                        continue;
                    }
                    // A 64-bit BAR uses two registers, so the offset advances by 8 to skip its
                    // upper half. 32-bit, I/O and empty BARs advance by 4.
                    while (configOffset <= endingOffset)
                    {
                        bool is64Bit;
                        ulong barAddress = GetMemBaseAddressReg(pci, configOffset, out is64Bit);
                        if (barAddress != 0)
                        {
                            // Example: a BAR value of 0xF7D0000C becomes 0xF7D00000 and passes,
                            // while 0xF7D00800 fails alignment. A second device reporting the same
                            // masked address fails as a duplicate.
                            barAddress = barAddress & ~(ulong)(0xF);
                            if ((barAddress & (4096 - 1)) != 0)
                            {
                                throw new TestFailureException(string.Format("PCI BAR not 4K aligned, {0}, PCI Config offset = 0x{1:X2}, BAR = 0x{2:X16}",
                                    pci.Bdf.AsString(), configOffset, barAddress));
                            }
                            if (map.ContainsKey(barAddress))
                            {
                                throw new TestFailureException(string.Format("Duplicate BAR found, BAR = 0x{0:X16}, PCI 1: {1}, PCI 2: {2}",
                                   barAddress, map[barAddress].Bdf.AsString(), pci.Bdf.AsString()));
                            }
                            map.Add(barAddress, pci);
                        }
                        configOffset += (uint)(is64Bit ? 8 : 4);
                    }
                }
                return true;
            }
            catch (DetectionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new DetectionException("PciMmioBars4KAligned exception, error = " + ex.Message);
            }
        }

        /// <summary>
        /// Returns 0 for an unsupported header type, an all-zero register or an I/O BAR. An offset
        /// outside the device's BAR window throws ArgumentException.
        /// </summary>
        private ulong GetMemBaseAddressReg(PciExDevice dev, uint barOffset, out bool is64Bit)
        {
            is64Bit = false;
            uint startingBarOffset, endingBarOffset;
            if (!processPCIBARs(dev, out startingBarOffset, out endingBarOffset))
            {
                Logger.Write(string.Format("PCI device not an endpoint or bridge {0}", dev.Bdf.AsString()), THIS_MODULE, 2);
                return 0;
            }

            if (barOffset < startingBarOffset || barOffset > endingBarOffset)
            {
                string msg = string.Format("GetBaseAddressReg error for {0}, start =  0x{1:X}, end = 0x{2:X}, requested offset = 0x{3:X}",
                    dev.Bdf.AsString(), startingBarOffset, endingBarOffset, barOffset);
                Logger.Write(msg, THIS_MODULE, 1);
                throw new ArgumentException(msg);
            }

            uint readValue = dev.GetRegVal32(barOffset);
            if (readValue == 0)
            {
                Logger.Write(string.Format("GetBaseAddressReg {0}, BAR at offset: 0x{1:X} is ZERO.",
                    dev.Bdf.AsString(), barOffset), THIS_MODULE, 2);
                return 0;
            }

            // Bit 0 set marks an I/O BAR, which returns 0. Bits 2:1 give the memory type: 00 is
            // 32-bit and 10 is 64-bit, and any other type returns 0.
            const uint isMemoryBar = 0x00000001;
            const uint memBarType = 0x00000006;
            const uint memBarSpace32 = 0x00000000;
            const uint memBarSpace64 = 0x00000002;

            // is this a memory regions?
            if ((readValue & isMemoryBar) != 0)
            {
                Logger.Write(string.Format("GetBaseAddressReg {0}, BAR at offset: 0x{1:X} is an I/O BAR, bit 0 is 1, 0x{2:X}.",
                    dev.Bdf.AsString(), barOffset, readValue), THIS_MODULE, 2);
                return 0;
            }

            ulong rtnValue = 0;
            uint memoryBarType = (readValue & memBarType) >> 1;
            // Clears the low three bits before the value is used as an address. Bit 3 survives
            // here and is removed by the caller's 0xF mask.
            readValue &= BITMASK_PCIBAR;
            if (memoryBarType == memBarSpace32) // is this a 32-bit memory region?
            {
                rtnValue = Convert.ToUInt64(readValue);
            }
            else if (memoryBarType == memBarSpace64) // is this a 64-bit memory region
            {
                // A 64-bit BAR needs its upper half at offset + 4 inside the BAR window. On a
                // bridge, a 64-bit BAR at 0x14 would need 0x18, so it throws.
                if (barOffset + 4 > endingBarOffset)
                {
                    string msg = string.Format("64 bit BAR extends past BAR range offset + 4 = 0x{0:X}, last BAR offset = 0x{1:X}",
                        barOffset + 4, endingBarOffset);
                    Logger.Write(msg, THIS_MODULE, 2);
                    throw new ArgumentException(msg);
                }
                // The upper dword is shifted into bits 63:32 and ORed with the masked lower dword.
                // An upper value of 0x00000001 with a lower value of 0xF000000C gives 0x1F0000008,
                // which the caller masks to 0x1F0000000.
                rtnValue = Convert.ToUInt64(dev.GetRegVal32(barOffset + 4));
                rtnValue = rtnValue << 32;
                rtnValue |= Convert.ToUInt64(readValue);
                is64Bit = true;
            }
            return rtnValue;
        }

        /// <summary>
        /// Reports the BAR register window for a header type: 0x10 to 0x24 for type 0, which has
        /// six BARs, and 0x10 to 0x14 for type 1, which has two. Other header types and a null
        /// device return false with both offsets set to 0.
        /// </summary>
        private static bool processPCIBARs(PciExDevice pciDev, out uint startingOffset, out uint endingOffset)
        {
            startingOffset = 0;
            endingOffset = 0;

            if (pciDev != null)
            {
                int i;
                PCI_CONFIG_HEADER_TYPE_MASK = 0x03;
                switch (pciDev.HeaderType & PCI_CONFIG_HEADER_TYPE_MASK)
                {
                    case 0: // PCI device 0
                        for (i = 0; i < 6; i++)
                        {
                            if (i == 0)
                            {
                                startingOffset = PCI_CONFIG_FIRST_BAR_OFFSET + (uint)(i * BAR_SIZE);
                            }
                            else if (i == 5)
                            {
                                endingOffset = PCI_CONFIG_ENDPOINT_LAST_BAR_OFFSET;
                            }
                        }
                        return true;
                    case 1: // PCI to PCI bridge; PCI device 1
                        for (i = 0; i < 2; i++)
                        {
                            if (i == 0)
                            {
                                startingOffset = PCI_CONFIG_FIRST_BAR_OFFSET;
                            }
                            else if (i == 1)
                            {
                                endingOffset = PCI_CONFIG_BRIDGE_LAST_BAR_OFFSET;
                            }
                        }
                        return true;
                    default: // Other header types are not processed
                        return false;
                }
            }
            return false;
        }

        const uint PCI_CONFIG_FIRST_BAR_OFFSET = 0x10;
        const uint PCI_CONFIG_ENDPOINT_LAST_BAR_OFFSET = 0x24;
        const uint PCI_CONFIG_BRIDGE_LAST_BAR_OFFSET = 0x14;
        const uint BAR_SIZE = 0x04;
        const uint BITMASK_PCIBAR = 0xFFFFFFF8;
        const uint BITMASK_PCIBAR_TYPE = 0x00000001;
        const uint BITMASK_PCIBAR_SIZE = 0x00000006;
        private static int PCI_CONFIG_HEADER_TYPE_MASK = 0x03;

        /// <summary>
        /// Returns true for an empty list; otherwise every ANDD must report
        /// isVersion2Point2Compliant.
        /// </summary>
        public bool IsCompliantWithVersion2Point2OfVtdSpec(List<VTd.ANDD> andDs)
        {
            foreach (VTd.ANDD andd in andDs)
            {
                if (!andd.isVersion2Point2Compliant)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Supported only for the listed families; any other family throws. Without an integrated
        /// graphics device the check passes. Otherwise the result is bit 31 of Engine1ARCHDISValue,
        /// and a failed read becomes TestFailureException.
        /// </summary>
        public bool CheckPolicyLockedRemapEngine1(IPciExEnumerator pciEnumerator)
        {
            bool isPolicyLocked;
            if (CPU.Instance.IsSkylake || CPU.Instance.IsKabyLake
                || CPU.Instance.IsCoffeeLake || CPU.Instance.IsWhiskeyLake || CPU.Instance.IsAmberLake || CPU.Instance.IsCometLake)
            {
                if (CPU.Instance.HasiGFXDevice)
                {
                    try
                    {
                        uint archdis = CPU.Instance.Engine1ARCHDISValue;
                        Logger.Write(string.Format("GFXVTBARAddress: 0x{0:X}, ARCHDIS value at offset 0xFF0: 0x{1:X}",
                            CPU.Instance.GFXVTBARAddress, archdis), THIS_MODULE, 2);
                       
                        isPolicyLocked = (archdis & DMAR_ARCHDIS_LOCKDOWN_MASK) == DMAR_ARCHDIS_LOCKDOWN_MASK;
                    }
                    catch (Exception e)
                    {
                        throw new TestFailureException(e.Message);
                    }
                }
                else
                {
                    Logger.Write("The integrated graphics device does not exist on this system.", THIS_MODULE, 2);
                    return true;
                }
            }
            else
            {
                throw new TestFailureException("The test is not supported on this processor type.");
            }
            return isPolicyLocked;
        }

        /// <summary>
        /// Applies the same lock test to Engine2ARCHDISValue, with no graphics-presence shortcut.
        /// </summary>
        public bool CheckPolicyLockedRemapEngine2(IPciExEnumerator pciEnumerator)
        {
            bool isPolicyLocked;
            if (CPU.Instance.IsSkylake || CPU.Instance.IsKabyLake || CPU.Instance.IsCoffeeLake
                || CPU.Instance.IsWhiskeyLake || CPU.Instance.IsAmberLake || CPU.Instance.IsCometLake)
            {
                try
                {
                    uint archdis = CPU.Instance.Engine2ARCHDISValue;
                    Logger.Write(string.Format("VTDPVC0BARAddress: 0x{0:X}, ARCHDIS value at offset 0xFF0: 0x{1:X}",
                        CPU.Instance.VTDPVC0BARAddress, archdis), THIS_MODULE, 2);
                    
                    isPolicyLocked = (archdis & DMAR_ARCHDIS_LOCKDOWN_MASK) == DMAR_ARCHDIS_LOCKDOWN_MASK;
                }
                catch (Exception e)
                {
                    throw new TestFailureException(e.Message);
                }
            }
            else
            {
                throw new TestFailureException("The test is not supported on this processor type.");
            }
            return isPolicyLocked;
        }

        #region VTD Helpers
        /// <summary>
        /// One bus owned by a CPU package. cpubusnoN is the bus's position in the package's bus
        /// list, which the exclusion helpers use to treat position 0 differently.
        /// </summary>
        public class CPUInfo
        {
            public bool legacyCPU;
            public uint package;
            public int cpubusnoN;
            public ushort segment;
            public byte bus;

            public CPUInfo(bool legacyCPU, uint package, int cpubusnoN, ushort segment, byte bus)
            {
                this.legacyCPU = legacyCPU;
                this.package = package;
                this.cpubusnoN = cpubusnoN;
                this.segment = segment;
                this.bus = bus;
            }
        }

        /// <summary>
        /// Snapshot of a VT-d configuration device's BDF and its VTBAR state. VTBARAddress is 0 and
        /// isVTBAREnabled is false when they could not be read.
        /// </summary>
        internal class VTDInfo
        {
            public ushort segment;
            public byte bus;
            public byte device;
            public byte function;
            public bool isVTBAREnabled;
            public ulong VTBARAddress;

            public VTDInfo(ushort segment, byte bus, byte device, byte function, bool isVTBAREnabled, ulong VTBARAddress)
            {
                this.segment = segment;
                this.bus = bus;
                this.device = device;
                this.function = function;
                this.isVTBAREnabled = isVTBAREnabled;
                this.VTBARAddress = VTBARAddress;
            }
        }

        /// <summary>
        /// A root port's BDF together with the inclusive secondary-to-subordinate bus range read
        /// during initialisation.
        /// </summary>
        internal class RootPortInfo
        {
            public ushort segment;
            public byte bus;
            public byte device;
            public byte function;
            public byte startBus;
            public byte endBus;

            public RootPortInfo(ushort segment, byte bus, byte device, byte function, byte startBus, byte endBus)
            {
                this.segment = segment;
                this.bus = bus;
                this.device = device;
                this.function = function;
                this.startBus = startBus;
                this.endBus = endBus;
            }
        }
        #endregion
    }
}
