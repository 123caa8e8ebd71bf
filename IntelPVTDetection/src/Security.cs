/*
 * Implements one class in which each public bool property tagged with PvtAttribute is a single
 * check: it returns true when it passes, and most failures throw TestFailureException naming the
 * package, bus or raw value that failed. Every check ends in a few private readers: GetMSR for
 * MSRs pinned to a logical processor, _pciExCfg for configuration space, DetectionEngine.Mmio for
 * registers under MCHBAR, RCBA, TBAR or the PWRM base, and DetectionEngine.IoReadApi for ports
 * under ABASE or TCOBASE. Nearly every check then tests a single bit through IsRegBitLocked.
 * Branches on the chipset flags in _pch and on CPU.Instance family flags choose device numbers,
 * offsets and masks, so a new platform needs entries in those chains. The checks share only
 * _pciExCfg and _pch, both fixed at construction, and can run in any order.
 */
using System;
using System.Collections.Generic;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Platform.PlatformLib.Graphics;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Detects security features
    /// </summary>
    public class Security
    {
        /// <summary>
        /// Lock object for the double-checked creation in Instance; it is static so every caller of
        /// the singleton contends on the same monitor.
        /// </summary>
        private static readonly object _syncRoot = new object();
        /// <summary>
        /// Created lazily by Instance; objects built through the public constructor never read or
        /// set this field.
        /// </summary>
        private static Security _instance;

        /// <summary>
        /// Category and tracer name passed to every Tracer and Logger.Write call in this class, so
        /// log entries from these checks can be filtered as one group.
        /// </summary>
        private const string THIS_MODULE = "Security";

        /// <summary>
        /// Configuration-space accessor behind every GetPciRegVal call here; set once by whichever
        /// constructor runs and never replaced, which is what lets a test inject a fake through the
        /// public constructor.
        /// </summary>
        readonly Platform.PlatformLib.PciExpress.IPciExpressCfg _pciExCfg;

        /// <summary>
        /// Chipset descriptor taken from PchFactory once, by field initializer, whichever
        /// constructor is used; its IsXxxPch flags choose device, function and offset for every
        /// chipset-specific check, and a chipset change after construction is not seen.
        /// </summary>
        GenericPch _pch = PchFactory.GetPch();

        // Masks and Bit positions
        private const int BIT_MASK_SMRR_TYPE = 0x7;
        /// <summary>
        /// With BIT_GOLDRESULT_EMRR_VALID in IsLockedEmrrPhysmaskValid: bits 10:0 of EMRR_PHYSMASK
        /// must equal 0x400 exactly, so bit 10 set and bits 9:0 clear; 0xC00 passes, 0x401 fails.
        /// </summary>
        private const int BIT_MASK_EMRR_VALID = 0x7FF;
        /// <summary>
        /// With BIT_GOLDRESULT_EMRR_TYPE, the low three bits of EMRR_PHYSBASE must read 6 on every
        /// thread, the same rule the SMRR type check applies.
        /// </summary>
        private const int BIT_MASK_EMRR_TYPE = 0x7;
        /// <summary>
        /// Keeps bits 31:18 of the PAVPC dword as the WOPCM base in IsWopcmInsideDsm, so 0x7FF00007
        /// becomes 0x7FF00000.
        /// </summary>
        private const uint BIT_MASK_WOPCM_LOW = 0xFFFC0000;
        /// <summary>
        /// Keeps bits 31:20 of the BDSM and TOLUD dwords, aligning both to 1 MiB before
        /// IsWopcmInsideDsm compares the ranges.
        /// </summary>
        private const uint BIT_MASK_DSM = 0xFFF00000;

        /// <summary>
        /// Applied by GetAbase on every chipset that reaches its last branch without the Wildcat
        /// flag: 0x1801 &amp; 0xFF80 gives 0x1800.
        /// </summary>
        private const uint BIT_MASK_PMBASE_LYNX_POINT = 0xFF80;  //PMBASE (LPT, Device 31, Function 0, Offset 73h:40h)

        /// <summary>
        /// Keeps bits 15:8 only; 0x1801 gives 0x1800 under both masks, but 0x1881 gives 0x1800 here
        /// and 0x1880 under the LPT mask.
        /// </summary>
        private const uint BIT_MASK_PMBASE_WILDCAT_POINT = 0xFF00;  //PMBASE (WPT, Device 31, Function 0, Offset 73h:40h)

        /// <summary>
        /// Keeps bits 31:8 of the D31:F2 dword at offset 0x40 that GetAbase returns for the
        /// Sunrise, Lewisburg and Kaby flags.
        /// </summary>
        private const uint BIT_MASK_ABASE_SUNRISE_POINT_KABY_POINT = 0xFFFFFF00;

        /// <summary>
        /// Keeps bits 31:7 of the D31:F2 dword at offset 0x20 that GetAbase returns for the Cannon
        /// and Comet flags.
        /// </summary>
        private const uint BIT_MASK_PMBASEADDRESS_BAR2_CANNON_POINT = 0xFFFFFF80;

        /// <summary>
        /// Keeps bits 38:12 of an EMRR MSR; GetEMRRAddress applies it to both base and mask before
        /// ANDing them together.
        /// </summary>
        private const ulong BIT_MASK_EMRR_ADDR = 0x7FFFFFF000;

        /// <summary>
        /// Same bits as BIT_MASK_EMRR_ADDR; IsEmrrAndUncoreEmrrMatched applies it to both the core
        /// and the uncore value so they are compared over the same field.
        /// </summary>
        private const ulong BIT_MASK_UNCORE_EMRR_ADDR = 0x7FFFFFF000;
        /// <summary>
        /// Example: an RCBA dword of 0xFED1C001 becomes 0xFED1C000 before the register offset is
        /// added.
        /// </summary>
        private const uint BIT_MASK_RCBA = 0xFFFFFFFE; // RCBA(LPT, Device 31, Function 0, Offset F0h): clears the enable bit 0
        private const uint BIT_MASK_THERMAL_DEVICE_ID = 0xFFFF;
        /// <summary>
        /// Keeps bits 31:12 of SMRR base and mask, dropping the type bits and the valid bit before
        /// addresses are compared.
        /// </summary>
        private const uint BIT_MASK_SMRR_BASE_ADDR = 0xFFFFF000;
        private const ulong BIT_MASK_EMRR_BASE_ADDR = 0x7FFFFFF000; // According to type, so cast may be necessary. Will be converted to ulong anyway.
        /// <summary>
        /// GGMS field for the CPU.Instance.IsHaswell branch of IsBGSMValid; the field value 0x0300
        /// is the reserved encoding held in BIT_FIELD_RESERVED_GGC_GGMS_BITS_9_TO_8_HASWELL.
        /// </summary>
        private const uint BIT_MASK_GGC_GGMS_BITS_9_TO_8_HASWELL = 0x0300;
        /// <summary>
        /// GGMS field for every non-Haswell CPU in IsBGSMValid; shifted right by 6 it holds 0 to 3.
        /// </summary>
        private const uint BIT_MASK_GGC_GGMS_BITS_7_TO_6_BROADWELL = 0x000000C0;
        /// <summary>
        /// GMS field for the Haswell branch of IsBDSMValid; after gmsVal &gt;&gt; 3, a value above
        /// 0x10 is rejected.
        /// </summary>
        private const uint BIT_MASK_GGC_GMS_BITS_7_TO_3_HASWELL = 0x00F8;
        /// <summary>
        /// Used by IsBDSMValid when GGC bits 15:12 are not all ones; paired with a shift of 17,
        /// each step of the field is 32 MiB.
        /// </summary>
        private const uint BIT_MASK_GGC_GMS_BITS_15_TO_8_BROADWELL=0x0000FF00;
        /// <summary>
        /// Value 0x0F00; used by IsBDSMValid only when GGC bits 15:12 all read 1, where (field +
        /// 0x100) &lt;&lt; 14 gives steps of 4 MiB.
        /// </summary>
        private const uint BIT_MASK_GGC_GMS_BITS_15_TO_12_BROADWELL = 0x00000F00;
        /// <summary>
        /// Keeps bits 31:20, the 1 MiB-aligned part of the BGSM, BDSM, TOLUD and TSEG dwords.
        /// </summary>
        private const uint BIT_MASK_31_TO_20 = 0xFFF00000;
        /// <summary>
        /// Selects GGC bits 15:12; IsBDSMValid tests whether all four are set to choose between its
        /// two non-Haswell decodings.
        /// </summary>
        private const uint BIT_MASK_12_TO_15 = 0xF000;

        // Gold results
        private const int BIT_GOLDRESULT_SMRR_TYPE = 0x6;
        private const int BIT_GOLDRESULT_EMRR_VALID = 0x400;
        private const int BIT_GOLDRESULT_EMRR_TYPE = 0x6;
        /// <summary>
        /// Device IDs GetTbarOrTbarb accepts for the thermal function; any other ID read at offset
        /// 2 makes it throw, so a new chipset needs its ID added here and to that method's switch.
        /// </summary>
        private const uint BIT_GOLDRESULT_THERMAL_DEVICE_LYNX_POINT_ID = 0x00024;        
        private const uint BIT_GOLDRESULT_THERMAL_DEVICE_WILDCAT_POINT_ID = 0x9CA4;
        private const uint BIT_GOLDRESULT_THERMAL_DEVICE_SUNRISE_POINT_ID = 0x9D31;
        private const uint BIT_GOLDRESULT_THERMAL_DEVICE_LEWISBURG_POINT_ID = 0xA231;
        private const uint BIT_GOLDRESULT_THERMAL_DEVICE_LEWISBURG_POINT_ID1 = 0xA1B1;
        private const uint BIT_GOLDRESULT_THERMAL_DEVICE_CANNON_POINT_ID = 0xA379;
        private const uint BIT_GOLDRESULT_THERMAL_DEVICE_COMET_POINT_H_ID = 0x06F9;
        private const uint BIT_GOLDRESULT_THERMAL_DEVICE_COMET_POINT_LP_ID = 0x02F9;

        // Bit positions in registers/MSRs
        private const int IA32_DEBUG_INTERFACE_ENABLE = 0;
        /// <summary>
        /// Bit 30 of the debug-interface MSR, checked by IsDebugInterfaceMsrLocked; the same value
        /// 30 is also passed as the PCI device number by IsSMBDISWRTPkg, IsBOISRESETCPLPkg and the
        /// other per-package power-limit helpers, so changing it moves those reads as well.
        /// </summary>
        private const int IA32_DEBUG_INTERFACE_LOCK = 30;
        /// <summary>
        /// Value a 32-bit read at the SMRR or EMRR base must return for IsSMRRReadCorrect and
        /// IsEMRRReadCorrect to pass.
        /// </summary>
        private const uint SMRR_EMRR_CORRECT_READ_OUTPUT = 0xFFFFFFFF;
        /// <summary>
        /// The one GGMS encoding IsBGSMValid treats as reserved on Haswell; that case returns false
        /// instead of throwing.
        /// </summary>
        private const uint BIT_FIELD_RESERVED_GGC_GGMS_BITS_9_TO_8_HASWELL = 0x00000300;
        /// <summary>
        /// Largest Haswell GMS value, after dropping bits 2:0, that IsBDSMValid accepts; 0x11 or
        /// more returns false.
        /// </summary>
        private const uint BIT_FIELD_UPPER_LIMIT_MEMORY_GGC_GMS_HASWELL = 0x10;

        /// <summary>
        /// Left shift turning the Haswell GGMS field (bits 9:8) into bytes: 0x100 becomes 1 MiB and
        /// 0x200 becomes 2 MiB.
        /// </summary>
        private const int ALIGN_GGMS_BITS_TO_REGISTER_HASWELL = 12;
        /// <summary>
        /// Left shift applied to the decoded non-Haswell GGMS size: a decoded 8 becomes 8 &lt;&lt;
        /// 20, i.e. 8 MiB.
        /// </summary>
        private const int ALIGN_GGMS_BITS_TO_REGISTER_BROADWELL = 20;
        /// <summary>
        /// Shift for the Haswell GMS field in bits 7:3: field value 5 is held as 0x28, and 0x28
        /// &lt;&lt; 22 = 160 MiB, i.e. 32 MiB per step.
        /// </summary>
        private const int ALIGN_GMS_BITS_TO_REGISTER_HASWELL = 22;
        /// <summary>
        /// Shift for the 0xFF00 GMS field: GGC 0x0200 gives 0x200 &lt;&lt; 17 = 64 MiB, again 32
        /// MiB per step.
        /// </summary>
        private const int ALIGN_GMS_BITS_TO_REGISTER_32MB_INC = 17;
        /// <summary>
        /// Shift for the 0x0F00 field after adding 0x100: field 1 gives 0x200 &lt;&lt; 14 = 8 MiB,
        /// so the size is (n + 1) × 4 MiB.
        /// </summary>
        private const int ALIGN_GMS_BITS_TO_REGISTER_4MB_INC = 14;

        /// <summary>
        /// Bit 0 lock tested for the memory-map registers read through _bdfDefault and for the GPIO
        /// control byte.
        /// </summary>
        private const int LOCK_BIT_OFFSET = 0;
        /// <summary>
        /// Bit 10, the lock bit at D0:F0 offset 0x78; the same value 10 is also the device number
        /// in IsLockedSEEDUPDATED10 and the byte-to-KiB shift in IsSMRRAndTSEGSizeMatching, so
        /// changing it alters both.
        /// </summary>
        private const int MELCK_BIT_OFFSET = 10;
        /// <summary>
        /// Bit 31 of the 32-bit dword read by IsPPPWRLIMLocked.
        /// </summary>
        private const int BIT_OFFSET_PLANE_POWER_LIMIT_LOCK = 31;
        private const int BIT_OFFSET_PLANE_CONFIG_CONTROL_LOCK = 31;
        /// <summary>
        /// Bit 63, tested both in MSR 0x610 by IsLockedTurboPowerLimit and in the 64-bit
        /// configuration read of IsPKGPWRLIMLocked.
        /// </summary>
        private const int BIT_OFFSET_TURBO_POWER_LIMIT_LOCK = 63;
        /// <summary>
        /// Public copy of the debug-interface MSR number; the debug checks in this class read
        /// CPU.MSR_0xC80_IA32_DEBUG_INTERFACE instead.
        /// </summary>
        public static readonly uint MSR_0xC80_IA32_DEBUG_INTERFACE = 0xC80;
        /// <summary>
        /// Tested by IsLockedTca1 with IsRegBitLocked's default 64-bit size on a 32-bit read.
        /// </summary>
        private const int BIT_OFFSET_TCLOCKDN = 31;  // This is bit 31 at RCRB + 80h (TCA_1)

        private const int BIT_OFFSET_GLE = 0;  // leave at bit 0 for post CPX

        // Device 20 (0x14)
        private const int BIT_OFFSET_IA32_FEATURE_CONTROL = 0;
        /// <summary>
        /// Bit 0 of MSR 0x4E0, required on every package by IsLockedSMMFeatureControl; bit 2 below
        /// is the code-check enable.
        /// </summary>
        private const int BIT_OFFSET_SMM_FEATURE_CONTROL = 0;
        private const int BIT_OFFSET_SMM_CODE_CHK_EN = 2;
        /// <summary>
        /// Bit 31 of the dword at MCHBAR + REG_OFFSET_DMIVCLIM.
        /// </summary>
        private const int BIT_OFFSET_DMIVCLIM = 31;


        // Device 19 (0x13)
        private const int BIT_OFFSET_CTDTLCK = 0;

        // Device 17(0x11)
        private const int BIT_OFFSET_MCARBLCK = 0;
        /// <summary>
        /// Bit 31 of the dword at MCHBAR + REG_OFFSET_REQLIM.
        /// </summary>
        private const int BIT_OFFSET_REQLIM = 31;

        // Device 16(0x10)
        private const int BIT_OFFSET_UMAGFXCTL = 0;
        /// <summary>
        /// Bit 0 of the dword at MCHBAR + REG_OFFSET_VTDTRKLCK.
        /// </summary>
        private const int BIT_OFFSET_VTDTRKLCK = 0;

        // Uncore Device 5, Function 0
        private const int BIT_OFFSET_DPR = 0;

        // Host Bridge Device
        private const int BIT_OFFSET_SMRAMC = 4;
        /// <summary>
        /// Bit 11 of MSR_0x1F5_PRMRR; IsSetEmrrPhysbaseType and IsEMRRReadCorrect probe it on every
        /// thread and pass outright when that probe throws.
        /// </summary>
        private const int BIT_OFFSET_PRMRR_ENABLE = 11;
        /// <summary>
        /// Bits 11 and 12 of IA32_MTRRCAP; every logical processor must report the bit for SMRR or
        /// EMRR to count as supported.
        /// </summary>
        private const int BIT_OFFSET_IA32_MTRRCAP_SMRR = 11;
        private const int BIT_OFFSET_IA32_MTRRCAP_EMRR = 12;
        /// <summary>
        /// Bit 4 of the byte at offset 0x40 of D31:F4 or D31:F3, whichever IsLockedSPDWriteDisable
        /// selects.
        /// </summary>
        private const int BIT_OFFSET_SPD_WRITE_DISABLE = 4;
        /// <summary>
        /// Bit 0 of the 16-bit GGC word at D0:F0 offset 0x50.
        /// </summary>
        private const int BIT_OFFSET_GGC = 0;
        /// <summary>
        /// Bit 2 of the PAVPC dword at D0:F0 offset 0x58.
        /// </summary>
        private const int BIT_OFFSET_PAVPC = 2;
        /// <summary>
        /// Bit 0 of the dword at MCHBAR + 0x5500.
        /// </summary>
        private const int BIT_OFFSET_PAVPMSGOFFSET = 0;

        // Device 31 base addresses
        private const int BIT_OFFSET_ACPI = 1;

        // RCRB
        private const int BIT_OFFSET_RCBA = 0;

        // SMI configure
        private const int BIT_OFFSET_SMILOCK = 4;
        /// <summary>
        /// Bit 35 of the platform-info MSR; IsSupportedPFAT requires it on every package.
        /// </summary>
        private const int BIT_OFFSET_PFAT_SUPPORT = 35;
        /// <summary>
        /// Offset 0xA4 of D31:F2, whose bit 17 IsLockedAcpiBase tests for the Sunrise, Lewisburg
        /// and Kaby flags.
        /// </summary>
        private const int REG_OFFSET_ACPI_BASE_LOCK_SUNRISEPOINT = 0xA4;
        private const int BIT_OFFSET_ACPI_BASE_LOCK_SUNRISEPOINT = 17;

        //PMC Config Registers
        private const int BIT_OFFSET_PMC_CFG_22 = 22;
        /// <summary>
        /// Bits 22, 24 and 27 of the PMC configuration dword, tested by the IsLockedPmcCfgBit
        /// properties through either the PWRM base or RCBA.
        /// </summary>
        private const int BIT_OFFSET_PMC_CFG_24 = 24;
        private const int BIT_OFFSET_PMC_CFG_27 = 27;

        // Processor generic registers
        private const int BIT_OFFSET_FEATURE_CONFIG = 0;
        /// <summary>
        /// SMRR_PHYSMASK bit 11 must be set on every thread; bit 9 below must instead be clear on
        /// every thread (IsMSRClearHt).
        /// </summary>
        private const int BIT_OFFSET_SMRR_PHYSMASK_VALID = 11;
        private const int BIT_OFFSET_SMRR_PHYSMASK_ASSIST = 9;

        // Thermal Management
        private const int BIT_OFFSET_THERMAL_SENSOR_CONTROL = 7;
        /// <summary>
        /// Bit 7 of the thermal registers at TBAR + 0x04, 0x08 and 0x0C; each read fetches a whole
        /// dword but the check bounds the bit by an 8-bit size.
        /// </summary>
        private const int BIT_OFFSET_THERMAL_SENSOR_ENABLE_LOCK = 7;
        private const int BIT_OFFSET_THERMAL_SENSOR_SMI_CONTROL = 7;
        /// <summary>
        /// Bit 31 of the 32-bit throttle-levels dword at TBAR + 0x40.
        /// </summary>
        private const int BIT_OFFSET_THROTTLE_LEVELS = 31;
        /// <summary>
        /// Bit 0 of the dword read at TBAR + 0x62, tested with the default 32-bit size.
        /// </summary>
        private const int BIT_OFFSET_PHL_CONTROL = 0;

        //TCO
        private const int BIT_OFFSET_GLOBAL_SMI_ENABLE = 0;
        /// <summary>
        /// Bit 5 of the byte at ABASE + 0x31, i.e. bit 13 of the 32-bit SMI enable register that
        /// starts at ABASE + 0x30.
        /// </summary>
        private const int BIT_OFFSET_TCOSMI_ENABLE = 5;
        /// <summary>
        /// Bit 4 of the byte at ABASE + 0x69, used only on chipsets outside the
        /// Sunrise-through-Comet flags; those use BIT_OFFSET_TCO_LOCK_BIT instead.
        /// </summary>
        private const int BIT_OFFSET_TCOSMI_LOCK = 4;
        /// <summary>
        /// Bit 1 of MSR_0x110_PLAT_FRMW_PROT_CTRL, required only when IsSupportedPFAT returns true;
        /// bit 0 of the same MSR is the lock.
        /// </summary>
        private const int BIT_OFFSET_PFAT_ENABLED = 1;
        private const int BIT_OFFSET_THERMAL_DEVICE_CMD = 1;

        private const int BIT_OFFSET_PFAT_LOCK = 0;
        /// <summary>
        /// Bit 27 of MSR_0x1FC_MSR_POWER_CTL, required on every package by IsLockedPROCHOT.
        /// </summary>
        private const int BIT_OFFSET_PROCHOT_LOCK = 27;
        /// <summary>
        /// Bit 20 of FLEX_RATIO; IsLockedOC demands it only on a package where one of bits 17 to 19
        /// is set.
        /// </summary>
        private const int BIT_OFFSET_OC_LOCK = 20;
        /// <summary>
        /// Bit 22 of MISC_PWR_MGMT, required on every package by IsLockedTHERMALINT.
        /// </summary>
        private const int BIT_OFFSET_LOCK_THERMAL_INT = 22;
        /// <summary>
        /// The value 13 is also passed as the PCI device number by IsLockedSEEDUPDATED13.
        /// </summary>
        private const int BIT_OFFSET_LOCK_PWR_MGMT = 13; //Skylake E step onwards it is 31 - for all SKU's.

        private const int BIT_OFFSET_PPIN_CTL_LOCK = 0; //Rest of the SKU's in Skylake it's not applicable. (Applicable for Skylake-SP)


        //MSR_PKG_CST_CONFIG_CONTROL_MSR_0xE2: MSR Packege C State Configuration Control 0xE2
        private const int BIT_OFFSET_PKG_CST_CONFIG_CONTROL_LOCK = 15;

        // Boot Guard
        private const int BIT_OFFSET_BOOT_GUARD_ENABLE = 6;

        // Register offsets
        private const uint REGOFFSET_TBAR = 0x10;
        /// <summary>
        /// Offsets read together by GetTbarOrTbarb: TBAR low and high at 0x10 and 0x14, TBARB low
        /// and high at 0x40 and 0x44; GetAbase also reads at REGOFFSET_TBARB, value 0x40, for its
        /// base register.
        /// </summary>
        private const uint REGOFFSET_TBARH = 0x14;
        private const uint REGOFFSET_TBARB = 0x40;
        private const uint REGOFFSET_TBARBH = 0x44;
        /// <summary>
        /// Device ID word; a read of 0xFFFF is taken throughout as a function that does not respond
        /// and is skipped or rejected.
        /// </summary>
        private const uint DEVICE_ID_OFFSET = 0x02;
        /// <summary>
        /// Command word; GetTbarOrTbarb needs bit 1 set, and VerifyConfigEnableBit examines a port
        /// when any of bits 0 to 2 is set.
        /// </summary>
        private const uint CMD_REG = 0x04;

        /// <summary>
        /// Added to the RCRB base from SPI.Instance.GetRcrb to reach TCA1.
        /// </summary>
        private const int REG_OFFSET_TCA1 = 0x50;

        /// <summary>
        /// Offset to the GPIO Control Register (base)
        /// </summary>
        private const int PCICFG_REG_OFFSET_GPIOCTL = 0x4C;

        /// <summary>
        /// Offset to LT_FEATURES_CONTROL msrs bits 0:3
        /// </summary>
        private const int REG_OFFSET_LT_CONTROL_STATUS = 0x0;

        /// <summary>
        /// Offset to ME memory range configuration register. At Device 0, Function 0, Offset 0x78
        /// </summary>
        private const int REG_OFFSET_ME_MEMORY_RANGE_CONFIG = 0x78;

        /// <summary>
        /// Offset to remap base address register - HASHWELL- Device 0, Function 0, Offset 0x90
        /// </summary>
        private const int REG_OFFSET_REMAP_BASE_ADDRESS = 0x90;

        /// <summary>
        /// Offset to remap limit address register - HASWELL- Device 0, Function 0, Offset 0x98
        /// </summary>
        private const int REG_OFFSET_REMAP_LIMITADDRESS = 0x98;

        /// <summary>
        /// Offset to the Top of Memory register - HASWELL- Device 0, Function 0, Offset A0.
        /// </summary>
        private const int REG_OFFSET_TOP_OF_MEMORY = 0xA0;

        /// <summary>
        /// Offset to the top of upper usable dram - HASWELL- Device 0, Function 0, Offset A8
        /// </summary>
        private const int REG_OFFSET_TOP_OF_UPPER_USABLE_DRAM = 0xA8;

        /// <summary>
        /// Device 0: Offset to Base Data of Stolen Memory (BDSM) register - HASWELL- Device 0, Function 0, Offset B0h
        /// </summary>
        private const int REG_OFFSET_BASE_DATA_STOLEN_MEMORY = 0xB0;

        /// <summary>
        /// Device 0 Offset to the Base of Stolen Memory (BGSM) register - HASWELL- Device 0, Function 0, Offset B4h
        /// </summary>
        private const int REG_OFFSET_BASE_GTTS_STOLEN_MEMORY = 0xB4;

        /// <summary>
        /// Device 0 Offset to the TSEG Memory Base (TSEGMB) register. 
        /// - Device 0, Function 0, PCI Config space offset B8h (CPX, HSW, BDW BDW-DE), PCI Config space offset A8h (SKL), PCI Config space offset AC (SKL-SP/CLX-SP)
        /// - TSEG Memory Base Register B8h (CPX, HSW, BDW, BDW-DE), A8h (SKL, SKL-SP) 
        /// </summary>
        private const int REG_OFFSET_TSEG_MEMORY_BASE = 0xB8;
        /// <summary>
        /// TSEG base offset on the IsSkylakeSP and IsCascadeLakeSp paths, read from device 5
        /// function 0 on package 0's first stack-0 bus instead of through _bdfDefault.
        /// </summary>
        private const int REG_OFFSET_TSEG_MEMORY_BASE_SKYLAKEEP = 0xA8;

        /// <summary>
        /// Offset to the Top of Low Usable (TOLUD) register - HASWELL- Device 0, Function 0, Offset BC
        /// </summary>
        private const int REG_OFFSET_TOP_LOW_USABLE = 0xBC;

        /// <summary>
        /// Offset of the MC_LOCK register. At MCHBAR + 0x50FC (BDW) and MCHBAR + 0x51FC (HSW)
        /// </summary>
        private const int REG_OFFSET_MCLOCK = 0x50FC;

        /// <summary>
        /// Offsets added to CPU.Instance.MCHBARAddress by IsMMIoRegisterLocked; each family-gated
        /// property picks one.
        /// </summary>
        private const int REG_OFFSET_DMIVCLIM = 0x7000;
        private const int REG_OFFSET_CTDTLCK = 0x77FC;
        private const int REG_OFFSET_MCARBLCK = 0x7FFC;
        /// <summary>
        /// Used in place of REG_OFFSET_MCARBLCK by IsLockedMCARBlck for the Skylake-and-later
        /// family flags.
        /// </summary>
        private const int REG_OFFSET_MCARBLCK_SKYLAKE = 0x7bFC;
        private const int REG_OFFSET_REQLIM = 0x6800;
        private const int REG_OFFSET_UMAGFXCTL = 0x6020;
        private const int REG_OFFSET_VTDTRKLCK = 0x63FC;

        /// <summary>
        /// Device 0: Offset to the DMA Protected Range (DPR) register
        /// </summary>
        private const int REG_OFFSET_DPR = 0x5C;

        /// <summary>
        /// SMRAMC register
        /// </summary>
        private const int REG_OFFSET_SMRAMC = 0x88;

        /// <summary>
        /// SPD Write Disable register in host bridge
        /// </summary>
        private const int REG_OFFSET_SPD_WRITE_DISABLE = 0x40;

        /// <summary>
        /// GGC register
        /// </summary>
        private const int REG_OFFSET_GGC = 0x50;

        /// <summary>
        /// PAVPC register
        /// </summary>
        private const int REG_OFFSET_PAVPC = 0x58;

        /// <summary>
        /// PAVPMsgOffset register
        /// </summary>
        private const int REG_OFFSET_PAVPMSGOFFSET = 0x5500;

        //TCO
        private const int REG_OFFSET_ACPI = 0xA6;	// Device 31, Function 0
        /// <summary>
        /// Bit 0 of this dword is the enable IsRCBARegisterLocked tests before it uses the value as
        /// a memory base.
        /// </summary>
        private const int REG_OFFSET_RCBA = 0xF0;   // Device 31, Function 0

        // PCH Power Management Control Configuration Register
        private const int REG_OFFSET_PMC_CFG = 0x3318;

        // GEN_PMCON_LOCK Generation PowerManagement Control (PCI CFG space for MISC(LPT) and MISC_PM_1(WPT))
        private const int REG_OFFSET_SMILOCK = 0xA0;


        /// <summary>
        /// Base Data Stolen Memory (BDSM) register in the SB Host Bridge (B0:D0:F0) 0xB0-0xB3.
        /// </summary>
        private const int REG_OFFSET_BDSM = 0xB0;

        /// <summary>
        /// Top of Low Usable Memory (TLUD) register in the SB Host Bridge (B0:D0:F0) 0xBC-0xBF
        /// </summary>
        private const int REG_OFFSET_TOLUD = 0xBC;

        //PTN_INT_THERMAL_SenserControl (TSC)
        private const int REG_OFFSET_THERMAL_SENSOR_CONTROL = 0x04;

        //PTN_INT_THERMAL_SenserEnableAndLock (TSEL)
        private const int REG_OFFSET_THERMAL_SENSOR_ENABLE_LOCK = 0x08;

        //PTN_INT_THERMAL_SenserSMIControl (TSMIC)
        private const int REG_OFFSET_THERMAL_SENSOR_SMI_CONTROL = 0x0C;

        //PTN_INT_THERMAL_BrdControl (TL)- Throttle Levels
        private const int REG_OFFSET_THROTTLE_LEVELS = 0x40;

        //PTN_INT_THERMAL_PHLControl(PHLC)
        private const int REG_OFFSET_PHL_CONTROL = 0x62;

        /// <summary>
        /// ACPI base address register offset
        /// </summary>
        private const int REG_OFFSET_ABASE = 0x40;

        //TCO SMI Register Offset From ABASE
        /// <summary>
        /// Global SMI enable register Offset.
        /// </summary>
        public const int REG_OFFSET_GLOBAL_SMI_ENABLE = 0x30;

        /// <summary>
        /// TCO Timer SMI Enable bit Offset in the SMI_EN_SMI_CONTROL (SMI_EN Exit) register Offset (SMI Enable and Control) register 30h-33h within ABASE (ABASE Offset 64h) (SMI_EN_EXIT)
        /// </summary>
        private const int REG_OFFSET_TCOSMI_ENABLE = 0x31;

        /// <summary>
        /// TCO SMI Lock Bit Offset From ABASE
        /// </summary>
        private const int REG_OFFSET_TCOSMI_LOCK = 0x69;
        /// <summary>
        /// Word read by IsThermalDeviceEnabled; 0xFFFF there means the thermal function did not
        /// respond.
        /// </summary>
        private const int REG_OFFSET_THERMAL_DEVICE_ID = 0x02;

        /// <summary>
        /// Command word read by IsThermalDeviceEnabled; bit 1 must be set for thermal checks to
        /// run.
        /// </summary>
        private const int REG_OFFSET_THERMAL_DEVICE_CMD = 0x4;


        /// <summary>
        /// BGSM offset; IsSMRRAndTSEGSizeMatching also reads this dword as the TSEG upper limit, at
        /// 0xB4 normally and at 0xAC on the IsSkylakeSP and IsCascadeLakeSp paths.
        /// </summary>
        private const int REG_OFFSET_BGSM = 0xB4;
        private const int REG_OFFSET_BGSM_SKYLAKEEP = 0xAC;

        /// <summary>
        /// PWRM base offset within D31:F2 for the Sunrise and Kaby flags; GetPwrmConfigRegister
        /// adds REG_OFFSET_PMC_CFG_SUNRISE_POINT to the raw dword found here.
        /// </summary>
        private const int REG_OFFSET_PWRMBASE = 0x48;

        /// <summary>
        /// Register widths in bits passed as regSize: IsRegBitLocked rejects a bitOffset at or
        /// above the width, and IsPciRegisterBitSet and GetPciRegister choose their read size from
        /// it.
        /// </summary>
        private const int REG_SIZE_LONG = 64;
        private const int REG_SIZE_INT = 32;
        private const int REG_SIZE_BYTE = 8;
        private const int REG_SIZE_SHORT = 16;
        private const byte PMC_CFG_FUNCTION = 0x2;


        /// <summary>
        /// Added to the raw PWRM base by GetPwrmConfigRegister for the Sunrise and Kaby flags.
        /// </summary>
        private const int REG_OFFSET_PMC_CFG_SUNRISE_POINT = 0x18;
        /// <summary>
        /// Bit 8 of the dword at D31:F4 offset 0x54 tells IsTcoBaseEnabled whether the TCO port
        /// base is enabled.
        /// </summary>
        private const int REG_OFFSET_TCO_BASE_ENABLED_SUNRISE_POINT = 0x54;
        private const int BIT_OFFSET_TCO_BASE_ENABLE_SUNRISEPOINT = 8;
        /// <summary>
        /// TCOBASE sits at D31:F4 offset 0x50; the mask keeps bits 15:5, so 0x0461 becomes 0x0460.
        /// </summary>
        private const int REG_OFFSET_TCOBASE = 0x50;
        private const uint BIT_MASK_TCOBASE = 0xFFE0;
        /// <summary>
        /// TCO1_CNT sits 8 ports above TCOBASE; IsLockedTCOSMILock reads the byte one port higher
        /// and tests its bit 4, which is bit 12 of the 16-bit register.
        /// </summary>
        private const int REG_OFFSET_TCO1_CONTROL_REGISTER = 0x8;
        private const int BIT_OFFSET_TCO_LOCK_BIT = 0x4;


        /// <summary>
        /// PWRM base offset within D31:F2 and the configuration offset added to it, used by
        /// GetPwrmConfigRegister on every chipset without the Sunrise or Kaby flag.
        /// </summary>
        private const int REG_OFFSET_PWRMBASE_CANNONPOINT = 0x10;
        private const int REG_OFFSET_PM_CFG_CANNON_POINT = 0x1818;

        /// <summary>
        /// Reached only through Instance; it binds the singleton to the engine-wide PciExpressCfg
        /// so its reads share the accessor used by the rest of detection.
        /// </summary>
        private Security()
        {
            using (var tracer = new Tracer(THIS_MODULE))
            {
                _pciExCfg = DetectionEngine.PciExpressCfg;
            }
        }

        /// <summary>
        /// Instance Property to return the instance of Block Security
        /// </summary>
        public static Security Instance
        {
            // Double-checked creation: the unlocked test skips locking once the object exists, and
            // the second test inside the lock stops two threads that both saw null from each
            // building an object.
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new Security();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Parameterized Constructor
        /// Developer can use this to pass platform driver
        /// and these are particularly useful for Unit Tests
        /// </summary>
        /// <param name="pciAccess">instance of any class that implements IPciExpressCfgAccess</param>
        public Security(Platform.PlatformLib.PciExpress.IPciExpressCfg pciAccess)
        {
            // No null check and no tracer; _pch is still filled by its field initializer, so a
            // test that injects a fake PCI accessor still gets the chipset from PchFactory.
            _pciExCfg = pciAccess;
        }

        /// <summary>
        /// Gets the SMRR base address
        /// </summary>
        /// <returns>the SMRR Base Address</returns>
        public UInt64 GetSmrrBaseAddr()
        {
            using (var tracer = new Tracer(THIS_MODULE))
            {
                // Only the first entry returned by GetThreads is read; GetSMRRAddress throws when
                // SMRR is unsupported or its MSRs are undefined, so any returned value is the
                // masked base.
                var threads = DetectionEngine.ProcessorModel.GetThreads();
                return GetSMRRAddress(threads[0]);
            }
        }

        /// <summary>
        /// Gets the EMRR base address
        /// </summary>
        /// <returns>the EMRR Base Address</returns>
        public UInt64 GetEmrrBaseAddr()
        {
            using (var tracer = new Tracer(THIS_MODULE))
            {
                var threads = DetectionEngine.ProcessorModel.GetThreads();

                // The capability test sits here because GetEMRRAddress does not make it;
                // IsLockedIa32MtrrcapEMRR returns false rather than throwing, which leads to this
                // message.
                if (!IsLockedIa32MtrrcapEMRR)
                {
                    throw new TestFailureException("Processor does not support PRMRR.");
                }

                return GetEMRRAddress(threads[0]);
            }
        }

        #region Internal Test Methods

        /// <summary>
        /// Wrappers over CPU.Instance family flags; they are combined in the OR chains that gate
        /// the memory-map and memory-controller checks.
        /// </summary>
        private bool GetCpuIsHaswell()
        {
            return CPU.Instance.IsHaswell;
        }

        private bool GetCpuIsBroadwell()
        {
            return CPU.Instance.IsBroadwell;
        }

        private bool GetCpuIsSkylake()
        {
            return CPU.Instance.IsSkylake;
        }

        private bool GetCpuIsKabylake()
        {
            return CPU.Instance.IsKabyLake;
        }

        private bool GetCpuIsCoffeeLake()
        {
            return CPU.Instance.IsCoffeeLake;
        }

        private bool GetCpuIsWhiskeyLake()
        {
            return CPU.Instance.IsWhiskeyLake;
        }

        private bool GetCpuIsAmberLake()
        {
            return CPU.Instance.IsAmberLake;
        }

        private bool GetCpuIsCometLake()
        {
            return CPU.Instance.IsCometLake;
        }

        /// <summary>
        /// CpuidEAX bits 19:16 moved down to bits 3:0; an EAX of 0x00020000 gives 2, which
        /// IsSupportedPFAT treats as a CPU without PFAT support.
        /// </summary>
        private UInt64 GetCpuType()
        {
            return (CPU.Instance.CpuidEAX & 0xF0000) >> 16;
        }

        /// <summary>
        /// Keeps the chipset's own segment and bus and substitutes device and function, so (0x1F,
        /// 0x02) addresses D31:F2 on whatever bus the chipset reports.
        /// </summary>
        private BdfEx GetBdfChipsetDevice(byte device, byte func)
        {
            return new BdfEx(Chipset.Instance.GetChipsetBdf().Segment, Chipset.Instance.GetChipsetBdf().Bus, device, func);
        }

        private bool GetCPUIsSandyBridge()
        {
            return CPU.Instance.IsSandyBridge;
        }

        private bool GetCPUIsIvyBridge()
        {
            return CPU.Instance.IsIvyBridge;
        }

        /// <summary>
        /// Static because it reads only CPU.Instance; IsSupportedPFAT compares its value twice per
        /// call.
        /// </summary>
        private static UInt64 GetCpuTmf()
        {
            return CPU.Instance.CpuidTMF;
        }
        /// <summary>
        /// Segment, bus, device and function all zero; target of the memory-map lock bits, DPR,
        /// SMRAMC, GGC, PAVPC and, on non-SP processors, the TSEG reads.
        /// </summary>
        private readonly BdfEx _bdfDefault = new BdfEx(0, 0, 0, 0);

        /// <summary>
        /// Reads the MSR once per package through GetMSR and throws at the first package whose bit
        /// is clear, with the package id and raw value; it therefore returns true when every
        /// package passes and false only when GetCPUs is empty.
        /// </summary>
        private bool IsMSRLockedPkg(UInt32 msrAddress, int bitOffset)
        {
            var packages = DetectionEngine.ProcessorModel.GetCPUs();

            var retVal = false;
            foreach (var package in packages)
            {
                var data = GetMSR(msrAddress, package);
                retVal = IsRegBitLocked(data, bitOffset, 64);
                if (!retVal)
                {
                    throw new TestFailureException(string.Format("Package: {0} MSR {1:X}h is 0x{2:X}.", package.Id, msrAddress, data));
                }
            }
            return retVal;
        }

        /// <summary>
        /// Single-package variant that returns the bit instead of throwing; callers such as
        /// IsLockedOC read the MSR again on every call.
        /// </summary>
        private bool IsMSRLocked(UInt32 msrAddress, int bitOffset, ILogicalProcessor pkg)
        {
            return IsRegBitLocked(GetMSR(msrAddress, pkg), bitOffset, 64);
        }

        /// <summary>
        /// Function to check if the CPU is locked or not and the functions are Multiple or not
        /// </summary>
        /// <param name="multipleFunctions">false for only function 0 / true for multiple functions</param>
        /// <param name="DeviceNo">DeviceNo</param>
        /// <returns>Returns True if the CPU is locked otherwise False</returns>
        private bool IsSeedLockedPkg(bool multipleFunctions, int DeviceNo)
        {
            // Per package, takes the first bus of stack 2 and checks the scrambler dword at offset
            // 0x1E0 for each listed function of DeviceNo.
            var packages = DetectionEngine.ProcessorModel.GetCPUs();
            var retVal = false;
            var functionNumList = new List<byte>();

            if (multipleFunctions)
            {
                functionNumList.Add(0x3); // Function 3
                functionNumList.Add(0x7); // Function 7
            }
            else
            {
                functionNumList.Add(0x3); // Function 3 is default for only one function
            }
            foreach (var package in packages)
            {
                var busNList = CPU.Instance.GetCPUBusNList(package.Id, 2);
                // A package with no stack-2 bus is skipped; if every package is skipped, or every
                // function is absent, the method returns false.
                if (busNList != null && busNList.Count > 0)
                {
                    foreach (var functionNum in functionNumList)
                    {
                        // A function whose device ID reads 0xFFFF is skipped and leaves retVal
                        // unchanged.
                        if (_pciExCfg.GetPciRegVal16(new BdfEx((UInt16)busNList[0].bus, (byte)DeviceNo, functionNum), DEVICE_ID_OFFSET) == 0xFFFF)
                        {
                            continue;
                        }
                        var data = _pciExCfg.GetPciRegVal32(new BdfEx((UInt16)busNList[0].bus, (byte)DeviceNo, functionNum), 0x1E0);
                        // Bit 3 is required only when bit 2 is set; with bit 2 clear the function
                        // passes. So 0x4 throws, while 0xC and 0x0 pass, and retVal holds the
                        // outcome of the last function examined.
                        if (IsRegBitLocked(data, (int)2, REG_SIZE_INT))
                        {
                            retVal = IsRegBitLocked(data, (int)3, REG_SIZE_INT);
                            if (!retVal)
                            {
                                throw new TestFailureException(string.Format("Package: {0}, Bus: {1}, Device: {2}, Function: {3:X}", package.Id, busNList[0].bus, DeviceNo, functionNum));
                            }
                        }
                        else
                        {
                            retVal = true;
                        }
                    }
                }

            }
            return retVal;
        }

        /// <summary>
        /// Per package, reads the given offset on stack 1's first bus, device 30 (the value of
        /// IA32_DEBUG_INTERFACE_LOCK), function 5, and requires bit 28; returns false when no
        /// package has a stack-1 bus.
        /// </summary>
        private bool IsSMBDISWRTPkg(UInt32 RegOffset)
        {
            var packages = DetectionEngine.ProcessorModel.GetCPUs();

            var retVal = false;
            foreach (var package in packages)
            {
                var busNList = CPU.Instance.GetCPUBusNList(package.Id, 1);
                if (busNList != null && busNList.Count > 0)
                {
                    var data = _pciExCfg.GetPciRegVal32(new BdfEx(busNList[0].bus, IA32_DEBUG_INTERFACE_LOCK, 5), RegOffset);

                    retVal = IsRegBitLocked(data, 28, REG_SIZE_INT);
                    if (!retVal)
                    {
                        throw new TestFailureException(string.Format("Package: {0}, Bus: {1}, Device: {2}, Function: {3:X}, Offset: 0x{4:X}", package.Id, busNList[0].bus, IA32_DEBUG_INTERFACE_LOCK, 5, RegOffset));
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Same bus and device as IsSMBDISWRTPkg but function 1, dword 0x94; the caller chooses
        /// which bit must be set.
        /// </summary>
        private bool IsBOISRESETCPLPkg(int bitOffset)
        {
            var packages = DetectionEngine.ProcessorModel.GetCPUs();

            var retVal = false;
            foreach (var package in packages)
            {
                var busNList = CPU.Instance.GetCPUBusNList(package.Id, 1);
                if (busNList != null && busNList.Count > 0)
                {
                    var data = _pciExCfg.GetPciRegVal32(new BdfEx(busNList[0].bus, IA32_DEBUG_INTERFACE_LOCK, 1), 0x94);

                    retVal = IsRegBitLocked(data, bitOffset, REG_SIZE_INT);
                    if (!retVal)
                    {
                        throw new TestFailureException(string.Format("Package: {0}, Bus: {1}, Device: {2}, Function: {3:X}, Offset: 0x{4:X}", package.Id, busNList[0].bus, IA32_DEBUG_INTERFACE_LOCK, 1, 0x94));
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Dword 0xB0 on device 30 function 1; BIT_OFFSET_PKG_CST_CONFIG_CONTROL_LOCK + 16
        /// evaluates to bit 31.
        /// </summary>
        private bool IsSAPMCTLLocked()
        {
            var packages = DetectionEngine.ProcessorModel.GetCPUs();

            var retVal = false;
            foreach (var package in packages)
            {
                var busNList = CPU.Instance.GetCPUBusNList(package.Id, 1);
                if (busNList != null && busNList.Count > 0)
                {
                    var data = _pciExCfg.GetPciRegVal32(new BdfEx(busNList[0].bus, IA32_DEBUG_INTERFACE_LOCK, 1), 0xB0);

                    retVal = IsRegBitLocked(data, BIT_OFFSET_PKG_CST_CONFIG_CONTROL_LOCK + 16, REG_SIZE_INT);
                    if (!retVal)
                    {
                        throw new TestFailureException(string.Format("Package: {0}, Bus: {1}, Device: {2}, Function: {3:X}", package.Id, busNList[0].bus, IA32_DEBUG_INTERFACE_LOCK, 1));
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Dword 0xD8 on device 30 function 0; the 15 + 16 sum again selects bit 31.
        /// </summary>
        private bool IsPSTATELIMTSLocked()
        {
            var packages = DetectionEngine.ProcessorModel.GetCPUs();

            var retVal = false;
            foreach (var package in packages)
            {
                var busNList = CPU.Instance.GetCPUBusNList(package.Id, 1);
                if (busNList != null && busNList.Count > 0)
                {
                    var data = _pciExCfg.GetPciRegVal32(new BdfEx(busNList[0].bus, IA32_DEBUG_INTERFACE_LOCK, 0), 0xD8);

                    retVal = IsRegBitLocked(data, BIT_OFFSET_PKG_CST_CONFIG_CONTROL_LOCK + 16, REG_SIZE_INT);
                    if (!retVal)
                    {
                        throw new TestFailureException(string.Format("Package: {0}, Bus: {1}, Device: {2}, Function: {3:X}", package.Id, busNList[0].bus, IA32_DEBUG_INTERFACE_LOCK, 0));
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// The only 64-bit configuration read among these helpers: offset 0xE8 on device 30
        /// function 0, bit 63.
        /// </summary>
        private bool IsPKGPWRLIMLocked()
        {
            var packages = DetectionEngine.ProcessorModel.GetCPUs();

            var retVal = false;
            foreach (var package in packages)
            {
                var busNList = CPU.Instance.GetCPUBusNList(package.Id, 1);
                if (busNList != null && busNList.Count > 0)
                {
                    var data = _pciExCfg.GetPciRegVal64(new BdfEx(busNList[0].bus, IA32_DEBUG_INTERFACE_LOCK, 0), 0xE8);

                    retVal = IsRegBitLocked(data, BIT_OFFSET_TURBO_POWER_LIMIT_LOCK, REG_SIZE_LONG);
                    if (!retVal)
                    {
                        throw new TestFailureException(string.Format("Package: {0}, Bus: {1}, Device: {2}, Function: {3:X}", package.Id, busNList[0].bus, IA32_DEBUG_INTERFACE_LOCK, 0));
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Dword 0xF0 on device 30 function 2, bit 31; the 32-bit value is bounded by a 64-bit
        /// size, which only loosens IsRegBitLocked's range test.
        /// </summary>
        private bool IsPPPWRLIMLocked()
        {
            var packages = DetectionEngine.ProcessorModel.GetCPUs();

            var retVal = false;
            foreach (var package in packages)
            {
                var busNList = CPU.Instance.GetCPUBusNList(package.Id, 1);
                if (busNList != null && busNList.Count > 0)
                {
                    var data = _pciExCfg.GetPciRegVal32(new BdfEx(busNList[0].bus, IA32_DEBUG_INTERFACE_LOCK, 2), 0xF0);

                    retVal = IsRegBitLocked(data, BIT_OFFSET_PLANE_POWER_LIMIT_LOCK, REG_SIZE_LONG);
                    if (!retVal)
                    {
                        throw new TestFailureException(string.Format("Package: {0}, Bus: {1}, Device: {2}, Function: {3:X}", package.Id, busNList[0].bus, IA32_DEBUG_INTERFACE_LOCK, 2));
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Dword 0xF0 on device 30 function 0, bit 31.
        /// </summary>
        private bool IsPMAXLocked()
        {
            var packages = DetectionEngine.ProcessorModel.GetCPUs();

            var retVal = false;
            foreach (var package in packages)
            {
                var busNList = CPU.Instance.GetCPUBusNList(package.Id, 1);
                if (busNList != null && busNList.Count > 0)
                {
                    var data = _pciExCfg.GetPciRegVal32(new BdfEx(busNList[0].bus, IA32_DEBUG_INTERFACE_LOCK, 0), 0xF0);

                    retVal = IsRegBitLocked(data, 31, REG_SIZE_INT);
                    if (!retVal)
                    {
                        throw new TestFailureException(string.Format("Package: {0}, Bus: {1}, Device: {2}, Function: {3:X}", package.Id, busNList[0].bus, IA32_DEBUG_INTERFACE_LOCK, 0));
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Dword 0x60 on device 30 function 3, bit 31.
        /// </summary>
        private bool IsCONFIGTDPLocked()
        {
            var packages = DetectionEngine.ProcessorModel.GetCPUs();

            var retVal = false;
            foreach (var package in packages)
            {
                var busNList = CPU.Instance.GetCPUBusNList(package.Id, 1);
                if (busNList != null && busNList.Count > 0)
                {
                    var data = _pciExCfg.GetPciRegVal32(new BdfEx(busNList[0].bus, IA32_DEBUG_INTERFACE_LOCK, 3), 0x60);

                    retVal = IsRegBitLocked(data, 31, REG_SIZE_INT);
                    if (!retVal)
                    {
                        throw new TestFailureException(string.Format("Package: {0}, Bus: {1}, Device: {2}, Function: {3:X}", package.Id, busNList[0].bus, IA32_DEBUG_INTERFACE_LOCK, 3));
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Dword 0xA0 on device 30 function 1, bit 31.
        /// </summary>
        private bool IsDESIREDCORESLocked()
        {
            var packages = DetectionEngine.ProcessorModel.GetCPUs();

            var retVal = false;
            foreach (var package in packages)
            {
                var busNList = CPU.Instance.GetCPUBusNList(package.Id, 1);
                if (busNList != null && busNList.Count > 0)
                {
                    var data = _pciExCfg.GetPciRegVal32(new BdfEx(busNList[0].bus, IA32_DEBUG_INTERFACE_LOCK, 1), 0xA0);

                    retVal = IsRegBitLocked(data, 31, REG_SIZE_INT);
                    if (!retVal)
                    {
                        throw new TestFailureException(string.Format("Package: {0}, Bus: {1}, Device: {2}, Function: {3:X}", package.Id, busNList[0].bus, IA32_DEBUG_INTERFACE_LOCK, 1));
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Uses stack 0 and device 8 function 1; bit 2 of dword 0x7C must be set, while
        /// IsSMMFeatureCtlLocked reads bit 0 of the same dword.
        /// </summary>
        private bool IsSMMCODECHECKEN()
        {
            var packages = DetectionEngine.ProcessorModel.GetCPUs();

            var retVal = false;
            foreach (var package in packages)
            {
                var busNList = CPU.Instance.GetCPUBusNList(package.Id, 0);
                if (busNList != null && busNList.Count > 0)
                {
                    var data = _pciExCfg.GetPciRegVal32(new BdfEx(busNList[0].bus, 8, 1), 0x7C);

                    retVal = IsRegBitLocked(data, 2, REG_SIZE_INT);
                    if (!retVal)
                    {
                        throw new TestFailureException(string.Format("Package: {0}, Bus: {1}, Device: {2}, Function: {3:X}", package.Id, busNList[0].bus, 8, 1));
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Same dword as IsSMMCODECHECKEN on every package, testing bit 0.
        /// </summary>
        private bool IsSMMFeatureCtlLocked()
        {
            var packages = DetectionEngine.ProcessorModel.GetCPUs();

            var retVal = false;
            foreach (var package in packages)
            {
                var busNList = CPU.Instance.GetCPUBusNList(package.Id, 0);
                if (busNList != null && busNList.Count > 0)
                {
                    var data = _pciExCfg.GetPciRegVal32(new BdfEx(busNList[0].bus, 8, 1), 0x7C);

                    retVal = IsRegBitLocked(data, 0, REG_SIZE_INT);
                    if (!retVal)
                    {
                        throw new TestFailureException(string.Format("Package: {0}, Bus: {1}, Device: {2}, Function: {3:X}", package.Id, busNList[0].bus, 8, 1));
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Stack 0, device 5 function 0, dword 0x290, bit 0 on every package.
        /// </summary>
        private bool IsLTDPRLocked()
        {
            var packages = DetectionEngine.ProcessorModel.GetCPUs();

            var retVal = false;
            foreach (var package in packages)
            {
                var busNList = CPU.Instance.GetCPUBusNList(package.Id, 0);
                if (busNList != null && busNList.Count > 0)
                {
                    var data = _pciExCfg.GetPciRegVal32(new BdfEx(busNList[0].bus, 5, 0), 0x290);

                    retVal = IsRegBitLocked(data, 0, REG_SIZE_INT);
                    if (!retVal)
                    {
                        throw new TestFailureException(string.Format("Package: {0}, Bus: {1}, Device: {2}, Function: {3:X}", package.Id, busNList[0].bus, 5, 0));
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Walks stacks 0 to 4 of every package; at device 7 function 7 the word at 0x504 must have
        /// bits 0 to 9 all set (low ten bits 0x3FF), and the first clear bit throws with its
        /// position.
        /// </summary>
        private bool IsIIODFXCONTROLLocked()
        {
            var packages = DetectionEngine.ProcessorModel.GetCPUs();

            var retVal = false;
            var stackRangeList = new List<byte> { 0, 1, 2, 3, 4 };
            var bitOffsetRangeList = new List<int> { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };

            foreach (var package in packages)
            {
                foreach (var stackID in stackRangeList)
                {
                    var busNList = CPU.Instance.GetCPUBusNList(package.Id, stackID);
                    if (busNList != null && busNList.Count > 0)
                    {
                        var data = _pciExCfg.GetPciRegVal16(new BdfEx(busNList[0].bus, 7, 7), 0x504);
                        // A word of 0xFFFF is taken as an absent stack and passes; retVal ends as
                        // the outcome of the last stack visited.
                        if (data != 0xFFFF)
                        {
                            foreach (var bitOffset in bitOffsetRangeList)
                            {
                                retVal = IsRegBitLocked(data, bitOffset, REG_SIZE_SHORT);
                                if (!retVal)
                                {
                                    throw new TestFailureException(string.Format("Package: {0}, Bus: {1}, Device: {2}, Function: {3:X}, BitOffset: {4}", package.Id, busNList[0].bus, 7, 7, bitOffset));
                                }
                            }
                        }
                        else
                        {
                            retVal = true;
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Per-thread form of IsMSRLockedPkg; the failure message names package, core and thread
        /// through the Parent chain. It returns false only when GetThreads is empty.
        /// </summary>
        private bool IsMSRLockedHt(UInt32 msrAddress, int bitOffset)
        {
            var threads = DetectionEngine.ProcessorModel.GetThreads();
            var retVal = false;
            foreach (var thread in threads)
            {
                var data = GetMSR(msrAddress, thread);
                retVal = IsRegBitLocked(data, bitOffset, 64);
                if (!retVal)
                {
                    throw new TestFailureException(string.Format("Package: {0}, Core: {1}, Thread: {2} MSR {3:X}h is 0x{4:X}.", thread.Parent.Parent.Id, thread.Parent.Id, thread.Id, msrAddress, data));
                }
            }
            return retVal;
        }

        /// <summary>
        /// Compares a field rather than one bit: (value &amp; bitMask) must equal bitGoldResult on
        /// every thread. With mask 0x7 and gold 6, a value of 0x7F800006 passes and 0x7F800005
        /// throws.
        /// </summary>
        private bool IsMSRFieldLockedHt(UInt32 msrAddress, uint bitMask, uint bitGoldResult)
        {
            var threads = DetectionEngine.ProcessorModel.GetThreads();
            var retVal = false;

            foreach (var thread in threads)
            {
                var data = GetMSR(msrAddress, thread);
                retVal = (data & bitMask) == bitGoldResult;
                if (!retVal)
                {
                    throw new TestFailureException(string.Format("Package: {0}, Core: {1}, Thread: {2} MSR {3:X}h is 0x{4:X}.", thread.Parent.Parent.Id, thread.Parent.Id, thread.Id, msrAddress, data));
                }
            }
            return retVal;
        }

        /// <summary>
        /// Inverse of IsMSRLockedHt: the bit must read 0 on every thread, and the first thread with
        /// it set throws.
        /// </summary>
        private bool IsMSRClearHt(UInt32 msrAddress, int bitOffset)
        {
            var threads = DetectionEngine.ProcessorModel.GetThreads();
            var retVal = false;
            foreach (var thread in threads)
            {
                var data = GetMSR(msrAddress, thread);
                retVal = !IsRegBitLocked(data, bitOffset, 64);
                if (!retVal)
                {
                    throw new TestFailureException(string.Format("Core: {0}, Thread: {1}, MSR {2:X}h is 0x{3:X}.", thread.Parent.Id, thread.Id, msrAddress, data));
                }
            }
            return retVal;
        }

        /// <summary>
        /// The reference value comes from threads[0] through a direct read without GetMSR's
        /// exception conversion; every thread, threads[0] included, is then compared through GetMSR
        /// and the first mismatch throws with both values.
        /// </summary>
        private bool IsMSRConsistentHt(UInt32 msrAddress)
        {
            var threads = DetectionEngine.ProcessorModel.GetThreads();
            var retVal = false;
            //Check to make sure if the MSR is present
            if (!CPU.Instance.IsMsrDefined(msrAddress))
            {
                throw new TestFailureException(string.Format("Platform does not support MSR = 0x{0:X8}", msrAddress));
            }
            var baseValue = DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(msrAddress, threads[0]);
            foreach (var thread in threads)
            {
                var curValue = GetMSR(msrAddress, thread);
                if (curValue != baseValue)
                {
                    throw new TestFailureException(string.Format("Core 0, Thread 0 MSR {0:X}h is 0x{1:X}  but Package {2}, Core {3}, Thread {4} MSR {0:X}h  is 0x{5:X}.",
                        msrAddress, baseValue, thread.Parent.Parent.Id, thread.Parent.Id, thread.Id, curValue));
                }
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// An MSR that CPU.Instance does not define fails as a test failure; a read that throws is
        /// logged and rethrown as DetectionException carrying only the message text.
        /// </summary>
        private ulong GetMSR(UInt32 msrAddress, ILogicalProcessor lp)
        {
            //Check to make sure if the MSR is present
            if (!CPU.Instance.IsMsrDefined(msrAddress))
            {
                throw new TestFailureException(string.Format("Platform does not support MSR = 0x{0:X8}", msrAddress));
            }

            try
            {
                return DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(msrAddress, lp);
            }
            catch (Exception ex)
            {
                var msg = string.Format("Exception in reading MSR, error = {0}", ex.Message);
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(msg, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                throw new DetectionException(msg);
            }
        }

        /// <summary>
        /// Gets and returns the value as bool of a bit in a PCI register
        /// verifies whether the value is valid within the size passed
        /// and where to start looking for the required bit
        /// </summary>
        /// <param name="regOffset">Offset of the PCI register from where to obtain the value</param>
        /// <param name="bitOffset">Bit to compare in that particular PCI register</param>
        /// <param name="bdf">BDF structure to be passed to check the register</param>
        /// <param name="regSize">Size of the PCI CFG register that is being passed. Valid values are 32 or 64</param>
        /// <returns>If the bitOffset is masked returns true else returns false</returns>
        public bool IsPciRegisterBitSet(UInt32 regOffset, int bitOffset, BdfEx bdf, int regSize = REG_SIZE_INT)
        {
            using (var tracer = new Tracer(THIS_MODULE))
            {
                ulong val;

                // Sizes 32 and 64 both read a dword; 64 only widens the bit range IsRegBitLocked
                // accepts, so bits 32 to 63 always test as 0. Any other size throws
                // ArgumentException before hardware is touched.
                if (regSize == REG_SIZE_INT || regSize == REG_SIZE_LONG)
                {
                    val = _pciExCfg.GetPciRegVal32(bdf, regOffset);
                }
                else if (regSize == REG_SIZE_BYTE)
                {
                    val = _pciExCfg.GetPciRegVal08(bdf, regOffset);
                }
                else if (regSize == REG_SIZE_SHORT)
                {
                    val = _pciExCfg.GetPciRegVal16(bdf, regOffset);
                }
                else
                {
                    throw new ArgumentException(string.Format("Cannot read specified PCI CFG register size: {0}.", regSize));
                }

                return IsRegBitLocked(val, bitOffset, regSize);
            }
        }

        /// <summary>
        /// Gets and returns the value as bool of a bit in a PCI register
        /// verifies whether the value is valid within the size passed
        /// and where to start looking for the required bit
        /// </summary>
        /// <param name="bdf">The Bus:Device:Function identifier.</param>
        /// <param name="regSize">PCI register size in bytes. Valid values are 32 or 64</param>
        /// <param name="regOffset">The offset into the PCI register</param>
        /// <returns>Returns true if the bitOffset is masked</returns>
        public UInt64 GetPciRegister(BdfEx bdf, UInt32 regOffset, int regSize = REG_SIZE_INT)
        {
            // Same size dispatch as IsPciRegisterBitSet but returns the raw value zero-extended to
            // 64 bits; an unknown size throws ArgumentException.
            ulong val;

            using (var tracer = new Tracer(THIS_MODULE))
            {
                if (regSize == REG_SIZE_INT || regSize == REG_SIZE_LONG)
                {
                    val = _pciExCfg.GetPciRegVal32(bdf, regOffset);
                }
                else if (regSize == REG_SIZE_BYTE)
                {
                    val = _pciExCfg.GetPciRegVal08(bdf, regOffset);
                }
                else if (regSize == REG_SIZE_SHORT)
                {
                    val = _pciExCfg.GetPciRegVal16(bdf, regOffset);
                }
                else
                {
                    throw new ArgumentException(string.Format("Cannot read specified PCI CFG register size: {0}.", regSize));
                }
            }
            return val;
        }

        private bool IsMMIoRegisterLocked(UInt32 regOffset, int bitOffset)
        {
            using (var tracer = new Tracer(THIS_MODULE))
            {
                // Adds regOffset to the MCHBAR address and tests one bit of the dword there; a
                // base of 0xFED10000 with REG_OFFSET_DMIVCLIM reads 0xFED17000.
                var mmioRegister = CPU.Instance.MCHBARAddress;
                mmioRegister += regOffset;

                return IsRegBitLocked(DetectionEngine.Mmio.MMIoRead_32(mmioRegister), bitOffset, REG_SIZE_INT);
            }
        }

        private bool IsRCBARegisterLocked(UInt32 regOffset, int bitOffset)
        {
            using (var tracer = new Tracer(THIS_MODULE))
            {
                // CPX, (WPT)LPT PCH  have this RCBA in Device 31, Function 0, Offset F0h: bits 31:14. (Bit 0 has to be set)
                // PCH SPECIFIC REGISTER	
                if (IsPciRegisterBitSet(REG_OFFSET_RCBA, BIT_OFFSET_RCBA, GetBdfChipsetDevice(0x1F, 0), REG_SIZE_INT))
                {
                    // GetRCBA reads again the dword just tested; for 0xFED1C001 the masked base is
                    // 0xFED1C000, and with REG_OFFSET_PMC_CFG the dword at 0xFED1F318 is read.
                    var rcbaVal = GetRCBA();

                    // Clear bit 0 (the enable bit) of the RCBA register.
                    rcbaVal = rcbaVal & BIT_MASK_RCBA;

                    // Add the register offset obtained via the product requirements to get the final MMIO address
                    rcbaVal += regOffset;

                    // Read the register at that address
                    return IsRegBitLocked(DetectionEngine.Mmio.MMIoRead_32(rcbaVal), bitOffset, REG_SIZE_INT);
                }

                // Exit with an error message if RCBA is not enabled (usually this bit should be set)
                // Read more about RCBA in the External Design Specification volume of the desired PCH Rev ~1.8
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("RCBA register is not enabled.", THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                throw new DetectionException("RCBA register is not enabled.");
            }
        }

        /// <summary>
        /// Decides whether thermal checks run at all: false when the chosen function's ID is
        /// 0xFFFF, its memory-space bit 1 is clear, or GetTbarOrTbarb throws DetectionException,
        /// and every thermal property treats false as a pass. A chipset matching none of the flags
        /// throws TestFailureException instead.
        /// </summary>
        private bool IsThermalDeviceEnabled()
        {
            ushort devId = 0;
            bool isMseEnabled;

            // Each chipset group maps to its own thermal function: Cannon and Comet use D18:F0,
            // Sunrise, Lewisburg and Kaby D20:F2, Wildcat and Lynx D31:F6.
            if (_pch.IsCannonPointPch || _pch.IsCometPointPch)
            {
                devId = _pciExCfg.GetPciRegVal16(GetBdfChipsetDevice(0x12, 0x0), REG_OFFSET_THERMAL_DEVICE_ID);
                isMseEnabled = IsPciRegisterBitSet(REG_OFFSET_THERMAL_DEVICE_CMD, 1, GetBdfChipsetDevice(0x12, 0x0));
            }
            else if (_pch.IsSunrisePointPch || _pch.IsLewisburgPch || _pch.IsKabyPointPch)
            {
                devId = _pciExCfg.GetPciRegVal16(GetBdfChipsetDevice(0x14, 0x02), REG_OFFSET_THERMAL_DEVICE_ID);
                isMseEnabled = IsPciRegisterBitSet(REG_OFFSET_THERMAL_DEVICE_CMD, 1, GetBdfChipsetDevice(0x14, 0x02));
            }
            else if (_pch.IsWildcatPointPch || _pch.IsLynxPointPch)
            {
                devId = _pciExCfg.GetPciRegVal16(GetBdfChipsetDevice(0x1F, 0x06), REG_OFFSET_THERMAL_DEVICE_ID);
                isMseEnabled = IsPciRegisterBitSet(REG_OFFSET_THERMAL_DEVICE_CMD, 1, GetBdfChipsetDevice(0x1F, 0x06));
            }
            else
            {
                throw new TestFailureException($"Unsupported PCH type");
            }

            if (devId == 0xffff || !isMseEnabled)
            {
                return false;
            }

            try
            {
                // Called only for its exceptions; IsTBARorTBARBRegisterLocked fetches the BAR
                // again when the check reads the register.
                GetTbarOrTbarb();
            }
            catch (DetectionException)
            {
                return false;
            }

            return true;
        }

        private bool IsTBARorTBARBRegisterLocked(UInt32 regOffset, int bitOffset, int regSize = REG_SIZE_INT)
        {
            using (var tracer = new Tracer(THIS_MODULE))
            {
                // TBAR is a memory base: a whole dword is read at base + offset even for byte-wide
                // registers, and regSize only bounds bitOffset.
                var tbarVal = GetTbarOrTbarb();

                // Add the register offset obtained via the product requirements to get the final MMIO address
                tbarVal += regOffset;

                // Read the register at that address
                return IsRegBitLocked(DetectionEngine.Mmio.MMIoRead_32(tbarVal), bitOffset, regSize);
            }
        }

        private bool IsAbaseRegisterLocked(UInt32 regOffset, int bitOffset, int regSize = REG_SIZE_INT)
        {
            using (var tracer = new Tracer(THIS_MODULE))
            {
                // ABASE is an I/O port base and a single byte is read at base + regOffset, so only
                // bits 0 to 7 can test set even when regSize is 16 or 32.
                var abaseVal = GetAbase();

                // Add the register offset obtained via the product requirements to get the final port number
                abaseVal += regOffset;

                // Read the register at that address
                return IsRegBitLocked(DetectionEngine.IoReadApi.ReadIoPort_8(abaseVal), bitOffset, regSize);
            }
        }

        private bool IsTcoBaseRegisterLocked(UInt32 regOffset, int bitOffset, int regSize = REG_SIZE_INT)
        {
            using (var tracer = new Tracer(THIS_MODULE))
            {
                // Same single-byte port read as IsAbaseRegisterLocked, relative to GetTcoBase;
                // TCOBASE is not checked for enablement here.
                var tcoBaseVal = GetTcoBase();

                // Add the register offset obtained via the product requirements to get the final port number
                tcoBaseVal += regOffset;

                // Read the register at that address
                return IsRegBitLocked(DetectionEngine.IoReadApi.ReadIoPort_8(tcoBaseVal), bitOffset, regSize);
            }
        }

        /// <summary>
        /// Reads the value of the Power Management I/O Base Address register (PMBASE)
        /// from the chipset
        /// </summary>
        /// <returns>I/O address of the Power Management I/O base register</returns>
        public UInt32 GetAbase()
        {
            if (_pch.IsCannonPointPch || _pch.IsCometPointPch)
            {
                // The hidden-controller TestFailureException passes through the first catch
                // unchanged; any other failure becomes DetectionException with this class's tag.
                try
                {
                    //Check for the hidden condition if it is hidden we should fail
                    if (PowerManagementController.Instance.IsPowerManagementControllerHidden)
                    {
                        throw new TestFailureException("Power Management Controller PCIe Device 31, Function 2 is missing or hidden");
                    }
                    //The Cannon PCH Power Management Control Base address is in Device 31, Function 2, Offset 20h

                    return _pciExCfg.GetPciRegVal32(GetBdfChipsetDevice(0x1F, 0x02), 0x20) & BIT_MASK_PMBASEADDRESS_BAR2_CANNON_POINT;
                }
                catch (TestFailureException)
                {
                    // We should raise hidden error and return back.
                    throw;
                }
                catch (Exception ex)
                {
                    throw new DetectionException(
                        $"[{THIS_MODULE}] Error getting PM Config Register Value: [{ex.Message}]");
                }
            }



            // To obtain the Power Management Base IO address:
            // SKU - SKL-PCH-H, CML-PCH-LP/H
            if (_pch.IsSunrisePointPch || _pch.IsLewisburgPch || _pch.IsKabyPointPch)
            {
                //The SKL PCH power management base address is Device 31, Function 2 (MEM_base) - Bits 31-8   
                return _pciExCfg.GetPciRegVal32(GetBdfChipsetDevice(0x1F, 0x02), REGOFFSET_TBARB) & BIT_MASK_ABASE_SUNRISE_POINT_KABY_POINT;
            }

            // The PCH power management base address is in device 31 function 0 offset 40h through 43h.
            // PCH SPECIFIC REGISTER
            var pmbase = _pciExCfg.GetPciRegVal32(GetBdfChipsetDevice(0x1F, 0x00), REGOFFSET_TBARB);

            // Bit 0 of the register is reserved so apply a mask to clear bit 0 and 7:1.
            // PCH SPECIFIC - on LPT just clear the first 8 bits, but on WPT mask off the first 16 bits.
            // The WPT PCIe Device 31, Function 0 is at 0:00:1f:0: BAR: 0x40 is typically 0x1801.
            if (_pch.IsWildcatPointPch)
            {
                // For a raw value of 0x1881 this mask gives 0x1800, while the Lynx Point mask
                // below gives 0x1880.
                pmbase &= BIT_MASK_PMBASE_WILDCAT_POINT;
            }
            else
            {
                pmbase &= BIT_MASK_PMBASE_LYNX_POINT;
            }

            return pmbase;
        }

        public ulong GetPwrmConfigRegisterValue()
        {
            // Feeds the newer-chipset branches of the IsLockedPmcCfgBit checks with one 32-bit
            // MMIO read.
            try
            {
                //Check for the hidden condition if it is hidden we should fail
                if (PowerManagementController.Instance.IsPowerManagementControllerHidden)
                {
                    throw new TestFailureException("Power Management Controller PCIe Device 31, Function 2 is missing or hidden");
                }
                // A hidden controller fails the check; the catch below rethrows it untouched so it
                // is not turned into DetectionException.
                return DetectionEngine.Mmio.MMIoRead_32(GetPwrmConfigRegister());
            }
            catch (TestFailureException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new DetectionException(
                    $"[{THIS_MODULE}] Error getting PM Config Register Value: [{ex.Message}]");
            }
        }

        public ulong GetPwrmConfigRegister()
        {
            // Adds the configuration offset to the raw BAR dword with no masking of its low bits:
            // a BAR of 0xFE000000 yields 0xFE000018 for the Sunrise and Kaby flags and 0xFE001818
            // for every other chipset.
            if (_pch.IsSunrisePointPch || _pch.IsKabyPointPch)
            {
                return GetPciRegister(GetBdfChipsetDevice(0x1F, 0x02), REG_OFFSET_PWRMBASE, REG_SIZE_INT) + REG_OFFSET_PMC_CFG_SUNRISE_POINT;
            }
            return GetPciRegister(GetBdfChipsetDevice(0x1F, 0x02), REG_OFFSET_PWRMBASE_CANNONPOINT, REG_SIZE_INT) + REG_OFFSET_PM_CFG_CANNON_POINT;
        }

        public UInt32 GetTcoBase()
        {
            // Does not look at the enable bit; IsTcoBaseEnabled does, and IsLockedTCOSMILock calls
            // it first.
            return _pciExCfg.GetPciRegVal32(GetBdfChipsetDevice(0x1F, 0x04), REG_OFFSET_TCOBASE) & BIT_MASK_TCOBASE;
        }

        public bool IsTcoBaseEnabled()
        {
            // The 32-bit size only bounds bit 8 in IsRegBitLocked.
            return IsPciRegisterBitSet(REG_OFFSET_TCO_BASE_ENABLED_SUNRISE_POINT,
                BIT_OFFSET_TCO_BASE_ENABLE_SUNRISEPOINT, GetBdfChipsetDevice(0x1F, 0x04), REG_SIZE_INT);
        }

        /// <summary>
        /// In the Intel (r) Core(tm) i5 MSR and MTRR programming reference
        /// s.351, Bits in the MSR are typically referred as Bit 0 to Bit 63 of the MSR.
        /// In OS world, it is shown as Bit 63-32 in edx, Bit 31-0 in eax. 
        /// Converting from Intel-MSR method, the bit might not directly map to EAX or EDX registers;
        /// For eg, E2 is used in s 411 of Vol. 3B, which was originally labelled as OS bit-numbering.
        /// This does not map to the 3C definition (which is Intel-MSR method).
        /// </summary>
        /// <param name="regVal">This is an MSR value that needs to be compared (which will be 32 or more bits long).</param>
        /// <param name="bitOffset">The bit offset withing the register.</param>
        /// <param name="regSize">Default is 64-bits</param>
        /// <returns>Returns true if the bit at bitOffset is 1, else false.</returns>
        internal static bool IsRegBitLocked(ulong regVal, int bitOffset, int regSize = 64)
        {
            // Shifts the value right by bitOffset and keeps bit 0: 0x80000001 with bitOffset 31
            // gives true, with bitOffset 30 false, and bitOffset 32 against regSize 32 throws
            // ArgumentException before any shift. Every call also writes a diagnostics log entry.
            using (var tracer = new Tracer(THIS_MODULE))
            {
                // If the bit position is outside the size of the required MSR, raise an exception
                if ((bitOffset < 0) || (bitOffset >= regSize))
                {
                    var msg = string.Format("Bit position outside of MSR size({0}).", regSize);
                    Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(msg, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                    throw new ArgumentException(msg);
                }

                // Mask off the register value with the bit position if the bit at bitOffset is 1
                regVal >>= bitOffset;

                var retVal = ((regVal & 0x1) == 0x1);
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(string.Format("IsRegBitLocked returns: {0}", retVal), THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Diagnostics);
                return retVal;
            }
        }

        private bool IsEmrrAndUncoreEmrrMatched(UInt32 emrrMsrAddr, UInt32 uncoreEmrrMsrAddr, bool isCheckingMask = false)
        {
            using (var tracer = new Tracer(THIS_MODULE))
            {
                // PRMRR support is checked first, so a CPU without it fails before the MSR
                // definitions are examined.
                if (!IsLockedIa32MtrrcapEMRR)
                {
                    throw new TestFailureException("Processor does not support PRMRR.");
                }

                if (!CPU.Instance.IsMsrDefined(emrrMsrAddr) || !CPU.Instance.IsMsrDefined(uncoreEmrrMsrAddr))
                {
                    throw new TestFailureException(string.Format("Platform does not support MSR = 0x{0:X8}", emrrMsrAddr));
                }

                var packages = DetectionEngine.ProcessorModel.GetCPUs();

                ulong emrrVal;
                ulong emrrUncoreVal;
                try
                {
                    // Both MSRs are read once, with the first entry of GetCPUs as affinity, not on
                    // every package.
                    emrrVal = DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(emrrMsrAddr, packages[0]);
                    emrrUncoreVal = DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(uncoreEmrrMsrAddr, packages[0]);
                }
                catch (Exception ex)
                {
                    var msg = string.Format("Exception in reading MSR, error = {0}", ex.Message);
                    Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(msg, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                    throw new DetectionException(msg);
                }

                // Only bits 38:12 are compared, so differing type or valid bits do not fail the
                // check; isCheckingMask changes nothing but the failure wording.
                var emrrValue = emrrVal & BIT_MASK_UNCORE_EMRR_ADDR;
                var emrrUncoreValue = emrrUncoreVal & BIT_MASK_UNCORE_EMRR_ADDR;

                if (emrrValue != emrrUncoreValue)
                {
                    if (isCheckingMask)
                    {
                        throw new TestFailureException(string.Format("The PRMRR mask is 0x{0:X} but the UNCORE PRMRR mask is 0x{1:X}", emrrValue, emrrUncoreValue));
                    }
                    throw new TestFailureException(string.Format("The PRMRR base address is 0x{0:X} but the UNCORE PRMRR base address is 0x{1:X}", emrrValue, emrrUncoreValue));

                }

                return true;
            }
        }

        private ulong GetSMRRAddress(ILogicalProcessor lp)
        {
            using (var tracer = new Tracer(THIS_MODULE))
            {
                // The SMRR capability test reads MTRRCAP on every thread before the two MSRs are
                // read on lp.
                if (!IsLockedIa32MtrrcapSMRR)
                {
                    throw new TestFailureException("Processor does not support SMRR.");
                }

                //Check to make sure if the MSR is present
                if (!CPU.Instance.IsMsrDefined(CPU.MSR_0x1F2_SMRR_PHYSBASE) || !CPU.Instance.IsMsrDefined(CPU.MSR_0x1F3_SMRR_PHYSMASK))
                {
                    throw new TestFailureException(string.Format("Platform does not support MSR."));
                }

                ulong valPhysbase;
                ulong valPhysmask;

                try
                {
                    valPhysbase = DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(CPU.MSR_0x1F2_SMRR_PHYSBASE, lp);
                    valPhysmask = DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(CPU.MSR_0x1F3_SMRR_PHYSMASK, lp);
                }
                catch (Exception ex)
                {
                    var msg = string.Format("Exception in reading MSR, error = {0}.", ex.Message);
                    Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(msg, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                    throw new DetectionException(msg);
                }
                // Base AND mask over bits 31:12: base 0x7F800006 with mask 0xFF800800 gives
                // 0x7F800000, and a mask of 0 gives 0.
                return valPhysbase & BIT_MASK_SMRR_BASE_ADDR & (valPhysmask & BIT_MASK_SMRR_BASE_ADDR);
            }
        }

        private ulong GetEMRRAddress(ILogicalProcessor lp)
        {
            using (var tracer = new Tracer(THIS_MODULE))
            {
                //Check to make sure if the MSR is present
                if (!CPU.Instance.IsMsrDefined(CPU.MSR_0x1F4_EMRR_PHYSBASE) || !CPU.Instance.IsMsrDefined(CPU.MSR_0x1F5_EMRR_PHYSMASK))
                {
                    throw new TestFailureException(string.Format("Platform does not support MSR = 0x{0:X8}", CPU.MSR_0x1F5_EMRR_PHYSMASK));
                }

                ulong valPhysbase;
                ulong valPhysmask;

                try
                {
                    // Unlike GetSMRRAddress there is no capability test here; callers test
                    // IsLockedIa32MtrrcapEMRR first.
                    valPhysbase = DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(CPU.MSR_0x1F4_EMRR_PHYSBASE, lp);
                    valPhysmask = DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(CPU.MSR_0x1F5_EMRR_PHYSMASK, lp);
                }
                catch (Exception ex)
                {
                    var msg = string.Format("Exception in reading MSR, error = {0}", ex.Message);
                    Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(msg, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                    throw new DetectionException(msg);
                }

                // Same derivation over bits 38:12: base 0x7C000006 with mask 0x7FFC000800 gives
                // 0x7C000000.
                return valPhysbase & BIT_MASK_EMRR_ADDR & (valPhysmask & BIT_MASK_EMRR_ADDR);
            }
        }

        private Boolean VerifyConfigEnableBit(List<ICpuPackage> packages, Int32 busId, UInt16[] deviceNumberList, String type)
        {
            // Per package, takes the first bus of stack busId and walks deviceNumberList at
            // function 0, skipping devices whose ID reads 0xFFFF. It always returns true unless a
            // port fails, and a type other than the two known strings checks nothing.
            foreach (var package in packages)
            {
                var BusN = CPU.Instance.GetCPUBusNList(package.Id, (byte)busId);
                if (BusN != null && BusN.Count > 0)
                {
                    foreach (var deviceNumber in deviceNumberList)
                    {
                        var pciBDF = new BdfEx((UInt16)BusN[0].bus, deviceNumber, 0);
                        if (_pciExCfg.GetPciRegVal16(pciBDF, DEVICE_ID_OFFSET) != 0xFFFF)
                        {
                            // A present device is examined when any of command bits 0 to 2 is set,
                            // or, regardless of command bits, when busId is 0 on the package with
                            // Id 0, or busId is above 3. So on stack 0 package 0 is always
                            // checked, and elsewhere only devices with decoding enabled.
                            if (((package.Id.Equals((UInt32)0) || busId != 0)
                                && (busId != 1 && busId != 2 && busId != 3)) ||
                              (_pciExCfg.GetPciRegVal16(pciBDF, CMD_REG) & 0x7) != 0)
                            {
                                // INBOUND_CONFIGURATION_ENABLE fails a port whose dword 0x188 has
                                // bit 1 set; ERRINJDIS below fails a port whose dword 0x1D8 has
                                // bit 0 clear.
                                if (type.Equals("INBOUND_CONFIGURATION_ENABLE"))
                                {
                                    var data = _pciExCfg.GetPciRegVal32(new BdfEx((UInt16)BusN[0].bus, deviceNumber, 0), 0x188);
                                    if (IsRegBitLocked(data, 1, REG_SIZE_INT))
                                    {
                                        throw new TestFailureException(string.Format("Failed on Package: {0} Bus: {1} Device: {2} Function {3}.", package.Id, BusN[0].bus, deviceNumber, 0));
                                    }
                                }
                                else if (type.Equals("ERRINJDIS"))
                                {
                                    var data = _pciExCfg.GetPciRegVal32(new BdfEx((UInt16)BusN[0].bus, deviceNumber, 0), 0x1D8);
                                    Int32 BitOffset = 0;
                                    if (!IsRegBitLocked(data, BitOffset, REG_SIZE_INT))
                                    {
                                        throw new TestFailureException(string.Format("Failed on Package: {0} Bus: {1} Device: {2} Function {3}.", package.Id, BusN[0].bus, deviceNumber, 0));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        #endregion

        #region PCI Native Test Methods


        /// <summary>
        /// Method to extract the value of RCBA BAR from PCI Cfg register
        /// </summary>
        /// <returns>32-bit value of the BAR</returns>
        public uint GetRCBA()
        {
            // Raw dword including the enable flag in bit 0; IsRCBARegisterLocked masks it with
            // BIT_MASK_RCBA before use.
            return _pciExCfg.GetPciRegVal32(GetBdfChipsetDevice(0x1F, 0x00), REG_OFFSET_RCBA);
        }

        /// <summary>
        /// Method to extract the value from either TBAR or TBARB based on conditions
        /// </summary>
        /// <returns>64-bit value of the TBAR or TBARB</returns>
        public ulong GetTbarOrTbarb()
        {
            ulong tbarVal;
            string exceptionString;
            string exceptionStringDevId;
            string notEnabledStr;

            try
            {
                BdfEx bdf;
                var chipsetBdf = Chipset.Instance.GetChipsetBdf();
                // The three failure strings are picked with the device so every error names the
                // function that was probed; any chipset outside the first two groups uses D31:F6.
                if (_pch.IsCannonPointPch || _pch.IsCometPointPch)
                {
                    bdf = new BdfEx(chipsetBdf.Segment, chipsetBdf.Bus, 0x12, 0x00);
                    exceptionString = "TBAR & TBARB not found because SBDF(0,0,18,0) is not present or enabled";
                    exceptionStringDevId = "TBAR & TBARB not found because SBDF(0,0,18,0) does not have expected device ID";
                    notEnabledStr = "TBAR & TBARB not found because SBDF(0,0,18,0) Memory Space enabled bit is not set";
                }
                // SKU - SKL-PCH-H, CML-PCH-LP/H
                else if (_pch.IsSunrisePointPch || _pch.IsLewisburgPch || _pch.IsKabyPointPch)
                {
                    //Device 14, Function 2 is the thermal device in SKL
                    bdf = new BdfEx(chipsetBdf.Segment, chipsetBdf.Bus, 0x14, 0x2);
                    exceptionString = "TBAR & TBARB not found because SBDF(0,0,20,2) is not present or enabled";
                    exceptionStringDevId = "TBAR & TBARB not found because SBDF(0,0,20,2) does not have expected device ID";
                    notEnabledStr = "TBAR & TBARB not found because SBDF(0,0,20,2) Memory Space enabled bit is not set";
                }
                else
                {
                    bdf = new BdfEx(chipsetBdf.Segment, chipsetBdf.Bus, 0x1F, 0x06);
                    exceptionString = "TBAR & TBARB not found because SBDF(0,0,31,6) is not present or enabled";
                    exceptionStringDevId = "TBAR & TBARB not found because SBDF(0,0,31,6) does not have expected device ID";
                    notEnabledStr = "TBAR & TBARB not found because SBDF(0,0,31,6) Memory Space enabled bit is not set";
                }

                uint devId = _pciExCfg.GetPciRegVal16(bdf, DEVICE_ID_OFFSET);

                var tbar = _pciExCfg.GetPciRegVal32(bdf, REGOFFSET_TBAR);
                var tbarh = _pciExCfg.GetPciRegVal32(bdf, REGOFFSET_TBARH);

                var tbarb = _pciExCfg.GetPciRegVal32(bdf, REGOFFSET_TBARB);
                var tbarbh = _pciExCfg.GetPciRegVal32(bdf, REGOFFSET_TBARBH);

                var cmdReg = _pciExCfg.GetPciRegVal16(bdf, CMD_REG);

                // Both BARs reading all ones means the function did not respond; this test runs
                // before the device ID and command checks.
                if ((tbar == 0xFFFFFFFF) && (tbarb == 0xFFFFFFFF))
                {
                    throw new DetectionException(exceptionString);
                }

                // The ID must be one of the listed thermal IDs whichever chipset branch chose the
                // device.
                switch (devId)
                {
                    case BIT_GOLDRESULT_THERMAL_DEVICE_LYNX_POINT_ID:
                    case BIT_GOLDRESULT_THERMAL_DEVICE_WILDCAT_POINT_ID:
                    case BIT_GOLDRESULT_THERMAL_DEVICE_SUNRISE_POINT_ID:
                    case BIT_GOLDRESULT_THERMAL_DEVICE_LEWISBURG_POINT_ID:
                    case BIT_GOLDRESULT_THERMAL_DEVICE_LEWISBURG_POINT_ID1:
                    case BIT_GOLDRESULT_THERMAL_DEVICE_CANNON_POINT_ID:
                    case BIT_GOLDRESULT_THERMAL_DEVICE_COMET_POINT_H_ID:
                    case BIT_GOLDRESULT_THERMAL_DEVICE_COMET_POINT_LP_ID:
                        break;

                    default:
                        throw new DetectionException(exceptionStringDevId);
                }

                // The thermal device "must" enable command register bit 1 = Memory Space Enabled Bit.
                // The device we are checking is the Thermal Management Units; PRD: LP: Volume 4: Section 6.4 TBAR/TBARB r~3.5; WP: Volume 5: Section 3.2 TBAR/TBARB r~3.1.
                // HASWELL/BROADWELL: EDS: Volume 4: Section 7.4 TBAR/TBARB r~1.1
                if ((cmdReg & 0x02) != 0x02)
                {
                    throw new DetectionException(notEnabledStr);
                }

                // TBAR or TBARB field is a 64-bit long field of bit 31 to 12. Lower 12 must be 0. So clear the low 12-bits.
                // Thermal Management regs start at bit 1 in TBAR/TBARB. Everything else is zero, so we will, check for a TBARB valid bit.

                var tbarbVvalid = tbarb & 0x1;
                // TBARB's bit 0 is saved before both low dwords lose bits 11:0; TBAR itself needs
                // no valid bit.
                tbar &= 0xFFFFF000;
                tbarb &= 0xFFFFF000;

                // TBARH is not masked and fills bits 63:32 whole; TBAR 0xFED08000 with TBARH 0
                // gives 0xFED08000, returned first whenever nonzero.
                var tbarCheck = (((ulong)tbarh) << 32) | tbar;

                if (tbarCheck != 0)
                {
                    Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(string.Format("TBAR is valid: returning TBAR = 0x{0:X}", tbar), THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Verbose1);
                    return tbarCheck;
                }

                var tbarbCheck = (((ulong)tbarbh) << 32) | tbarb;

                // TBARB is used only when TBAR is zero, its own value is nonzero and its saved bit
                // 0 was set.
                if ((tbarbCheck != 0) && (tbarbVvalid == 1))
                {
                    Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(string.Format("TBARB is valid: returning TBARB = 0x{0:X}", tbarb), THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Verbose1);
                    return tbarbCheck;
                }

                throw new DetectionException("TBAR & TBARB are both zero");
            }
            catch (Exception ex)
            {
                // Every failure above, including the DetectionExceptions thrown inside the try, is
                // rewrapped with this prefix and the caught exception as inner, so callers only
                // ever receive DetectionException from here.
                var err = "TBAR or TBARB is not enabled, Error: " + ex.Message;
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(err, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Verbose1);
                throw new DetectionException(err, ex);
            }
        }
        #endregion

        #region MSRs

        /// <summary> Detects whether the lock bit in the MSR 601h, PRIMARY_PLANE_CURRENT_CONFIG_CONTROL is set </summary>
        [PvtAttribute("/Security/Lock/PripCurrentConfigControl", "Checks the lock bit of the PRIMARY_PLANE_CURRENT_CONFIG_CONTROL MSR.")]
        public bool IsLockedPrimaryPlaneCurrentConfig
        {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    // Bit 31 of the primary-plane current-config MSR must be set on every package;
                    // an undefined MSR fails through GetMSR.
                    return IsMSRLockedPkg(CPU.MSR_0x601_PP0_CURRENT_CONFIG, 31);
                }
            }
        }

        /// <summary> Detects whether the lock bit in the MSR 602H, SECONDARY_PLANE_CURRENT_CONFIG_CONTROL is set </summary>
        [PvtAttribute("/Security/Lock/SecpCurrentConfigControl", "Checks the lock bit of the SECONDARY_PLANE_CURRENT_CONFIG_CONTROL MSR.")]
        public bool IsLockedSecondaryPlaneCurrentConfig
        {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    // Bit 31 of the secondary-plane current-config MSR on every package.
                    return IsMSRLockedPkg(CPU.MSR_0x602_PP1_CURRENT_CONFIG, 31);
                }
            }
        }

        /// <summary> Detects whether the lock bit in the MSR 638h, PRIMARY_PLANE_TURBO_POWER_LIMIT is set </summary>
        [PvtAttribute("/Security/Lock/PripTurboPowerLimit", "Checks the lock bit of the PP0_POWER_LIMIT MSR.")]
        public bool IsLockedPrimaryPlaneTurboPowerLimit
        {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    // Bit 31 of the primary-plane power-limit MSR on every package.
                    return IsMSRLockedPkg(CPU.MSR_0x638_PP0_POWER_LIMIT, 31);
                }
            }
        }

        /// <summary> Detects whether the lock bit in the MSR 640H, SECONDARY_PLANE_POWER_LIMIT is set </summary>
        [PvtAttribute("/Security/Lock/SecPTurboPowerLimit", "Checks the lock bit of the PP1_POWER_LIMIT MSR.")]
        public bool IsLockedSecondaryPlaneTurboPowerLimit
        {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    // Bit 31 of the secondary-plane power-limit MSR on every package.
                    return IsMSRLockedPkg(CPU.MSR_0x640_PP1_POWER_LIMIT, 31);
                }
            }
        }

        /// <summary> Detects whether the lock bit in the MSR 610H, TURBO_POWER_LIMIT is set </summary>
        [PvtAttribute("/Security/Lock/TurboPowerLimit", "Checks the lock bit of the TURBO_POWER_LIMIT MSR.")]
        public bool IsLockedTurboPowerLimit
        {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    // Bit 63 of the package power-limit MSR on every package.
                    return IsMSRLockedPkg(CPU.MSR_0x610_PACKAGE_POWER_LIMIT, BIT_OFFSET_TURBO_POWER_LIMIT_LOCK);
                }
            }
        }

        /// <summary> Detects whether the lock bit in the MSR 2E7H, LT_CONTROL_STATUS is set </summary>
        [PvtAttribute("/Security/Lock/LTControlStatus", "Checks the lock bit of LT Control and Status MSR.")]
        public bool IsLockedLTControlStatus
        {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    // Bit 0 of the LT control and status MSR on every package.
                    return IsMSRLockedPkg(CPU.MSR_0x2E7_LT_CONTROL_STATUS, 0);
                }
            }
        }

        #endregion

        #region Memory MM Test Methods

        /// <summary> Detects whether the lock bit in the ME(Management Engine) Memory Range Configuration Register is set </summary>
		[PvtAttribute("/Security/Lock/MEMemoryRangeConfig", "Checks the lock bit of ME memory range configuration register.")]
        public bool IsLockedMeMemoryRangeConfig
		 {
             // On families outside the OR chain the && short-circuits and the check returns false
             // without reading hardware; otherwise bit 10 of D0:F0 offset 0x78 is tested, with the
             // 64-bit size still performing a 32-bit read.
             get { return (GetCPUIsSandyBridge() || GetCPUIsIvyBridge() || GetCpuIsHaswell() || GetCpuIsBroadwell() || GetCpuIsSkylake() || GetCpuIsKabylake() || GetCpuIsCoffeeLake() || GetCpuIsWhiskeyLake() || GetCpuIsAmberLake() || GetCpuIsCometLake()) && IsPciRegisterBitSet(REG_OFFSET_ME_MEMORY_RANGE_CONFIG, MELCK_BIT_OFFSET, _bdfDefault, REG_SIZE_LONG); }
        }

        /// <summary> Detects whether the lock bit in the REMAPBASSE is set</summary>
		[PvtAttribute("/Security/Lock/RemapBaseAddress", "Checks the lock bit of remap base register.")]
        public bool IsLockedRemapBaseAddress
		 {
            // Bit 0 of D0:F0 offset 0x90 under the same family gate.
            get { return (GetCPUIsSandyBridge() || GetCPUIsIvyBridge() || GetCpuIsHaswell() || GetCpuIsBroadwell() || GetCpuIsSkylake() || GetCpuIsKabylake() || GetCpuIsCoffeeLake() || GetCpuIsWhiskeyLake() || GetCpuIsAmberLake() || GetCpuIsCometLake()) && IsPciRegisterBitSet(REG_OFFSET_REMAP_BASE_ADDRESS, LOCK_BIT_OFFSET, _bdfDefault, REG_SIZE_LONG); } 
        }

        /// <summary> Detects whether the lock bit in the REMAPLIMT is set</summary>
		[PvtAttribute("/Security/Lock/RemapLimitAddress", "Checks the lock bit of remap limit register.")]
        public bool IsLockedRemapLimitAddress
		 {
            // Bit 0 of D0:F0 offset 0x98 under the same family gate.
            get { return (GetCPUIsSandyBridge() || GetCPUIsIvyBridge() || GetCpuIsHaswell() || GetCpuIsBroadwell() || GetCpuIsSkylake() || GetCpuIsKabylake() || GetCpuIsCoffeeLake() || GetCpuIsWhiskeyLake() || GetCpuIsAmberLake() || GetCpuIsCometLake()) && IsPciRegisterBitSet(REG_OFFSET_REMAP_LIMITADDRESS, LOCK_BIT_OFFSET, _bdfDefault, REG_SIZE_LONG); }
        }

        /// <summary> Detects whether the lock bit in the TOM is set</summary>
		[PvtAttribute("/Security/Lock/TopOfMemory", "Checks the lock bit of Top of Memory register.")]
        public bool IsLockedTopOfMemory
		 {
            // Bit 0 of D0:F0 offset 0xA0 under the same family gate.
            get { return (GetCPUIsSandyBridge() || GetCPUIsIvyBridge() || GetCpuIsHaswell() || GetCpuIsBroadwell() || GetCpuIsSkylake() || GetCpuIsKabylake() || GetCpuIsCoffeeLake() || GetCpuIsWhiskeyLake() || GetCpuIsAmberLake() || GetCpuIsCometLake()) && IsPciRegisterBitSet(REG_OFFSET_TOP_OF_MEMORY, LOCK_BIT_OFFSET, _bdfDefault, REG_SIZE_LONG); }
        }

        /// <summary> Detects whether the lock bit in the TOLUD is set</summary>
        [PvtAttribute("/Security/Lock/TopOfUpperUsableDRAM", "Checks the lock bit of Top of Upper Usable DRAM register.")]
        public bool IsLockedTopOfUpperUsableDRAM
       {
            // Bit 0 of D0:F0 offset 0xA8 under the same family gate.
            get { return (GetCPUIsSandyBridge() || GetCPUIsIvyBridge() || GetCpuIsHaswell() || GetCpuIsBroadwell() || GetCpuIsSkylake() || GetCpuIsKabylake() || GetCpuIsCoffeeLake() || GetCpuIsWhiskeyLake() || GetCpuIsAmberLake() || GetCpuIsCometLake()) && IsPciRegisterBitSet(REG_OFFSET_TOP_OF_UPPER_USABLE_DRAM, LOCK_BIT_OFFSET, _bdfDefault, REG_SIZE_LONG); }
        }

        /// <summary> Detects whether the lock bit in the BDSM is set</summary>
		[PvtAttribute("/Security/Lock/BaseDataOfStolenMemory", "Checks the lock bit of Base Data of Stolen Memory register.")]
        public bool IsLockedBaseDataOfStolenMemory
		 {
            // Bit 0 of D0:F0 offset 0xB0 under the same family gate.
            get { return (GetCPUIsSandyBridge() || GetCPUIsIvyBridge() || GetCpuIsHaswell() || GetCpuIsBroadwell() || GetCpuIsSkylake() || GetCpuIsKabylake() || GetCpuIsCoffeeLake() || GetCpuIsWhiskeyLake() || GetCpuIsAmberLake() || GetCpuIsCometLake()) && IsPciRegisterBitSet(REG_OFFSET_BASE_DATA_STOLEN_MEMORY, LOCK_BIT_OFFSET, _bdfDefault, REG_SIZE_LONG); }
        }

        /// <summary> Detects whether the lock bit in the BGSM is set</summary>
		[PvtAttribute("/Security/Lock/BaseOfGTTStolenMemory", "Checks the lock bit of Base of GTT stolen Memory register.")]
        public bool IsLockedBaseOfGTTStolenMemory
		 {
            // Bit 0 of D0:F0 offset 0xB4 under the same family gate.
            get { return (GetCPUIsSandyBridge() || GetCPUIsIvyBridge() || GetCpuIsHaswell() || GetCpuIsBroadwell() || GetCpuIsSkylake() || GetCpuIsKabylake() || GetCpuIsCoffeeLake() || GetCpuIsWhiskeyLake() || GetCpuIsAmberLake() || GetCpuIsCometLake()) && IsPciRegisterBitSet(REG_OFFSET_BASE_GTTS_STOLEN_MEMORY, LOCK_BIT_OFFSET, _bdfDefault, REG_SIZE_LONG); }
        }

        /// <summary> Detects whether the lock bit in the TSEGMB is set</summary>
		[PvtAttribute("/Security/Lock/TSEGMemoryBase", "Checks the lock bit of TSEG Memory Base register.")]
        public bool IsLockedTSEGMemoryBase
		 {
            // Bit 0 of D0:F0 offset 0xB8 under the same family gate; this path does not switch to
            // the SP offset used by the TSEG checks.
            get { return (GetCPUIsSandyBridge() || GetCPUIsIvyBridge() || GetCpuIsHaswell() || GetCpuIsBroadwell() || GetCpuIsSkylake() || GetCpuIsKabylake() || GetCpuIsCoffeeLake() || GetCpuIsWhiskeyLake() || GetCpuIsAmberLake() || GetCpuIsCometLake()) && IsPciRegisterBitSet(REG_OFFSET_TSEG_MEMORY_BASE, LOCK_BIT_OFFSET, _bdfDefault, REG_SIZE_LONG); }
        }

        /// <summary> Detects whether the lock bit in the TOLM is set</summary>
		[PvtAttribute("/Security/Lock/TopOfLowUsableDRAM", "Checks the lock bit of Top of Low Usable register.")]
        public bool IsLockedTopOfLowUsableDRAM
		 {
            // Bit 0 of D0:F0 offset 0xBC under the same family gate.
            get { return (GetCPUIsSandyBridge() || GetCPUIsIvyBridge() || GetCpuIsHaswell() || GetCpuIsBroadwell() || GetCpuIsSkylake() || GetCpuIsKabylake() || GetCpuIsCoffeeLake() || GetCpuIsWhiskeyLake() || GetCpuIsAmberLake() || GetCpuIsCometLake()) && IsPciRegisterBitSet(REG_OFFSET_TOP_LOW_USABLE, LOCK_BIT_OFFSET, _bdfDefault, REG_SIZE_LONG); }
        }

        #endregion

        #region TCA1

        /// <summary>
        /// Get the value of the TCA1 register in the RCRB MMIO
        /// </summary>
        public UInt32 TCA1Reg
        {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // Any failure, whether locating RCRB or reading TCA1, becomes
                        // DetectionException with the message and stack trace appended.
                        var rcrb = SPI.Instance.GetRcrb();

                        var val = DetectionEngine.Mmio.MMIoRead_32((ulong)(rcrb + REG_OFFSET_TCA1));

                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("Security.TCA1Reg: 0x" + val.ToString("X"), THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Verbose1);
                        return val;
                    }
                    catch (Exception ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("Error reading TCA1Reg", THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new DetectionException("Error reading TCA1Reg: " + ex.Message + " Stacktrace=" + ex.StackTrace);
                    }
                }
            }
        }

        /// <summary> Detects whether the lock bit in the TCA1: bit-31 is set </summary>
        [PvtAttribute("/Security/Lock/TCA1_TCLOCKDN", "Checks the lock bit of the TCA1 register in RCRB MMIO")]
        public bool IsLockedTca1
        {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // Bit 31 is bounded by the default 64-bit size; a DetectionException from
                        // TCA1Reg is caught here and replaced by a new one with fixed text.
                        return IsRegBitLocked(TCA1Reg, BIT_OFFSET_TCLOCKDN);
                    }
                    catch (Exception ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(string.Format("IsLockedTca1 RCRB = 0x{3:X}, offset {0}, bit {1}, error {2}", REG_OFFSET_TCA1, BIT_OFFSET_TCLOCKDN, ex.Message, 0x0), THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new DetectionException(string.Format("Error reading TCA1Reg at RCRB = 0x{2:X}, offset {0}, bit {1}", REG_OFFSET_TCA1, BIT_OFFSET_TCLOCKDN, 0x0));
                    }
                }
            }
        }

        #endregion

        #region GPIO

        /// <summary> Detects whether the GPIO Lockdown Enable bit is set </summary>
		[PvtAttribute("/Security/Lock/GPIOControl", "Checks whether the GPIO Lockdown Enable bit of the GPIO Control register is set.")]
        public bool IsLockedGpiOcontrol
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // Reads one byte at 0x4C from the current chipset device; only bit 0
                        // matters, and REG_SIZE_LONG merely satisfies the range test.
                        return IsRegBitLocked(Chipset.Instance.GetCurrentChipset().GetRegVal08(PCICFG_REG_OFFSET_GPIOCTL), LOCK_BIT_OFFSET, REG_SIZE_LONG);
                    }
                    catch (Exception ex)
                    {
                        var msg = string.Format("IsLockedGpiOcontrol BDF(0,31,0) offset {0}, bit {1}, error {2}", PCICFG_REG_OFFSET_GPIOCTL, LOCK_BIT_OFFSET, ex.Message);
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(msg, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new DetectionException(msg);
                    }
                }
            }
        }

        #endregion

        #region IA32_FEATURE_CONTROL Processor MSR

        /// <summary>Returns whether the platform supports S3 suspend </summary>
        [PvtAttribute("/Security/S3Supported", "Checks if the platform supports S3 suspend")]
        public bool IsSystemS3Supported
        {
            get
            {
                // Reports the power API's answer directly; no register is read.
                return DetectionEngine.PowerInfoApi.HasS3State;
            }
        }

        /// <summary> Detects whether the lock bit in the IA32_FEATURE_CONTROL processor MSR is set. </summary>
		[PvtAttribute("/Security/Lock/IA32FeatureControl", "Checks the lock bit of the IA32_FEATURE_CONTROL MSR.")]
        public bool IsLockedIA32FeatureControl
		 {
             // Bit 0 of IA32_FEATURE_CONTROL must be set on every logical processor.
             get { using (var tracer = new Tracer(THIS_MODULE)) { return IsMSRLockedHt(CPU.MSR_0x3A_IA32_FEATURE_CONTROL, BIT_OFFSET_IA32_FEATURE_CONTROL); } }
        }

        // SMM MSR

        /// <summary> Detects whether the lock bit in the SMM_FEATURE_CONTROL processor MSR is set. </summary>
		[PvtAttribute("/Security/Lock/SMMFeatureControl", "Checks the config lock bit of the SMM_FEATURE_CONTROL MSR.")]
        public bool IsLockedSMMFeatureControl {
            // Bit 0 of MSR 0x4E0 on every package.
            get { using (var tracer = new Tracer(THIS_MODULE)) { return IsMSRLockedPkg(CPU.MSR_0x4E0_SMM_FEATURE_CONTROL, BIT_OFFSET_SMM_FEATURE_CONTROL); } }
        }

        /// <summary> Detects whether The SMM Code Chk CHK EN bit is set in the SMM_FEATURE_CONTROL processor MSR. </summary>
		[PvtAttribute("/Security/Lock/SMMCodeChkEn", "Checks the Code check enable bit of the SMM_FEATURE_CONTROL MSR.")]
        public bool IsLockedSMMCodeChkEn {
            // Bit 2 of MSR 0x4E0 on every package.
            get { using (var tracer = new Tracer(THIS_MODULE)) { return IsMSRLockedPkg(CPU.MSR_0x4E0_SMM_FEATURE_CONTROL, BIT_OFFSET_SMM_CODE_CHK_EN); } }
        }

        #endregion

        #region MC (Memory Controller) - Device 0

        // MCLOCK Register in MMCFG
        /// <summary> Detects whether the lock bit in the MC_LOCK register is set </summary>
		[PvtAttribute("/Security/Lock/MCLOCK", "Checks the lock bits of the MC_LOCK register.")]
        public bool IsLockedMCLock {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    // Families outside this chain return false without reading, so the check fails
                    // on them rather than being skipped.
                    if (GetCpuIsHaswell() || GetCpuIsBroadwell() || GetCpuIsSkylake() || GetCpuIsKabylake() || GetCpuIsCoffeeLake() || GetCpuIsWhiskeyLake() || GetCpuIsAmberLake() || GetCpuIsCometLake())
                    {
                        var msr = CPU.Instance.MCHBARAddress;
                        msr += REG_OFFSET_MCLOCK;
                        // (value & 0x87) == 0x87 needs bits 0, 1, 2 and 7 all set: 0x87 and 0xFF
                        // pass, 0x83 fails.
                        return (DetectionEngine.Mmio.MMIoRead_32(msr) & 0x87) == 0x87;
                    }
                    return false;
                }
            }
        }

        /// <summary> Detects whether the lock bit in the DMIVCLIM register is set </summary>
		[PvtAttribute("/Security/Lock/DMIVCLIM", "Checks the lock bit of the DMIVCLIM register.")]
        public bool IsLockedDMIVcLim
        {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    if (GetCpuIsHaswell() || GetCpuIsBroadwell() || GetCpuIsSkylake() || GetCpuIsKabylake() || GetCpuIsCoffeeLake() || GetCpuIsWhiskeyLake() || GetCpuIsAmberLake() || GetCpuIsCometLake())
                    {
                        // Bit 31 of the dword at MCHBAR + 0x7000.
                        return IsMMIoRegisterLocked(REG_OFFSET_DMIVCLIM, BIT_OFFSET_DMIVCLIM);
                    }
                    return false;
                }
            }
        }

        /// <summary> Detects whether the lock bit in the CTDTLCK register is set </summary>
		[PvtAttribute("/Security/Lock/CTDTLCK", "Checks the lock bit of the CTDTLCK register.")]
        public bool IsLockedCTDTLck {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    if (GetCpuIsHaswell() || GetCpuIsBroadwell() || GetCpuIsSkylake() || GetCpuIsKabylake() || GetCpuIsCoffeeLake() || GetCpuIsWhiskeyLake() || GetCpuIsAmberLake() || GetCpuIsCometLake())
                    {
                        // Bit 0 of the dword at MCHBAR + 0x77FC, under the same family gate.
                        return IsMMIoRegisterLocked(REG_OFFSET_CTDTLCK, BIT_OFFSET_CTDTLCK);
                    }
                    return false;
                }
            }
        }
        
        /// <summary> Detects whether the lock bit in the MCARBLCK register is set </summary>
		[PvtAttribute("/Security/Lock/MCARBLCK", "Checks the lock bit of the MCARBLCK register.")]
        public bool IsLockedMCARBlck
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {   
                    // BDW has a different offset for MCARBLCK register
                    if (GetCpuIsHaswell() || GetCpuIsBroadwell())
                    {
                        // Haswell and Broadwell read MCHBAR + 0x7FFC; the later families below
                        // read MCHBAR + 0x7BFC, and any other family returns false.
                        return IsMMIoRegisterLocked(REG_OFFSET_MCARBLCK, BIT_OFFSET_MCARBLCK);
                    }
                    //SKL, KBL, ICL has a different offset for MCARBLCK register
                    else if (GetCpuIsSkylake() || GetCpuIsKabylake() || GetCpuIsCoffeeLake() || GetCpuIsWhiskeyLake() || GetCpuIsAmberLake() || GetCpuIsCometLake())
                    {
                        return IsMMIoRegisterLocked(REG_OFFSET_MCARBLCK_SKYLAKE, BIT_OFFSET_MCARBLCK);
                    }
                    return false;
                }
            }
        }

        /// <summary> Detects whether the lock bit in the REQLIM register is set </summary>
		[PvtAttribute("/Security/Lock/REQLIM", "Checks the lock bit of the REQLIM register.")]
        public bool IsLockedREQLim {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    if (GetCpuIsHaswell() || GetCpuIsBroadwell() || GetCpuIsSkylake() || GetCpuIsKabylake() || GetCpuIsCoffeeLake() || GetCpuIsWhiskeyLake() || GetCpuIsAmberLake() || GetCpuIsCometLake())
                    {
                        // Bit 31 of the dword at MCHBAR + 0x6800.
                        return IsMMIoRegisterLocked(REG_OFFSET_REQLIM, BIT_OFFSET_REQLIM);
                    }
                    return false;
                }
            }
        }

        /// <summary> Detects whether the lock bit in the UMAGFXCTL register is set </summary>
		[PvtAttribute("/Security/Lock/UMAGFXCTL", "Checks the lock bit of the UMAGFXCTL register.")]
        public bool IsLockedUMAGfxCtl {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    if (GetCpuIsHaswell() || GetCpuIsBroadwell() || GetCpuIsSkylake() || GetCpuIsKabylake() || GetCpuIsCoffeeLake() || GetCpuIsWhiskeyLake() || GetCpuIsAmberLake() || GetCpuIsCometLake())
                    {
                        // Bit 0 of the dword at MCHBAR + 0x6020.
                        return IsMMIoRegisterLocked(REG_OFFSET_UMAGFXCTL, BIT_OFFSET_UMAGFXCTL);
                    }
                    return false;
                }
            }
        }

        /// <summary> Detects whether the lock bit in the VTDTRKLCK register is set </summary>
		[PvtAttribute("/Security/Lock/VTDTRKLCK", "Checks the lock bit of the VTDTRKLCK register.")]
        public bool IsLockedVTDTrkLck {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    if (GetCpuIsHaswell() || GetCpuIsBroadwell() || GetCpuIsSkylake() || GetCpuIsKabylake() || GetCpuIsCoffeeLake() || GetCpuIsWhiskeyLake() || GetCpuIsAmberLake() || GetCpuIsCometLake())
                    {
                        // Bit 0 of the dword at MCHBAR + 0x63FC.
                        return IsMMIoRegisterLocked(REG_OFFSET_VTDTRKLCK, BIT_OFFSET_VTDTRKLCK);
                    }
                    return false;
                }
            }
        }

        #endregion

        #region Misc Features - Device 5

        /// <summary> Detects whether the lock bit in the DPR (DMA Protected Range) register is set </summary>
		[PvtAttribute("/Security/Lock/DPR", "Checks the lock bit of the DPR (DMA Protected Range) register.")]
        public bool IsLockedDPR
		 {
            // Bit 0 of the dword at D0:F0 offset 0x5C; no family gate.
            get { using (var tracer = new Tracer(THIS_MODULE)) { return IsPciRegisterBitSet(REG_OFFSET_DPR, BIT_OFFSET_DPR, _bdfDefault, REG_SIZE_INT); } }
        }

        #endregion

        #region PAM, GGC, DEV 0 & 2

        /// <summary> Detects whether the lock bit in the SMRAMC register is set </summary>
		[PvtAttribute("/Security/Lock/SMRAMCDLCK", "Checks the lock bit of the SMRAMC register.")]
        public bool IsLockedSMRAMC
        {
            // Bit 4 of the dword at D0:F0 offset 0x88; no family gate.
            get { using (var tracer = new Tracer(THIS_MODULE)) { return IsPciRegisterBitSet(REG_OFFSET_SMRAMC, BIT_OFFSET_SMRAMC, _bdfDefault, REG_SIZE_INT); } }
        }

        #endregion

        #region TSEG

        /// <summary> Detects whether the TSEG Memory Base register is 4MB or 8MB aligned </summary>
		[PvtAttribute("/Security/TSEGAligned", "Checks the alignment of the TSEGMB (TSEG Memory Base) register.")]
        public bool IsAlignedTSEG
        {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    // Passes only when bits 22 and 23 of the TSEG value are both clear: 0x7F000000
                    // passes, while 0x7F800000 throws because bit 23 is set.
                    const uint bitMask4MB = 0x400000;
                    const uint bitMask8MB = 0x800000;

                    ulong tsegmb = 0;

                    // Skylake SP
                    if (CPU.Instance.IsSkylakeSP || CPU.Instance.IsCascadeLakeSp)
                    {
                        var threads = DetectionEngine.ProcessorModel.GetThreads();

                        foreach (var thread in threads)
                        {
                            // The SP read happens only when the loop meets thread 0 of core 0 of
                            // package 0; with no such thread or no bus list, tsegmb stays 0 and
                            // the check passes.
                            if (thread.Id == 0x0 && thread.Parent.Id == 0x0 && thread.Parent.Parent.Id == 0x0)
                            {
                                var busNList = CPU.Instance.GetCPUBusNList(0x0, 0);
                                if (busNList != null && busNList.Count > 0)
                                {
                                    //BDF : 0x00500
                                    var bdfDevBus0 = new BdfEx(0, busNList[0].bus, 5, 0);

                                    tsegmb = _pciExCfg.GetPciRegVal32(bdfDevBus0, REG_OFFSET_TSEG_MEMORY_BASE_SKYLAKEEP);
                                }
                            }
                        }
                    }
                    // Other CPUs
                    else
                    {
                        tsegmb = _pciExCfg.GetPciRegVal32(_bdfDefault, REG_OFFSET_TSEG_MEMORY_BASE);
                    }

                    if (((tsegmb & bitMask4MB) == 0) && ((tsegmb & bitMask8MB) == 0))
                    {
                        return true;
                    }
                    throw new TestFailureException(string.Format("TSEGMB not 4MB or 8MB aligned. TSEG Memory Base is 0x{0:X}", tsegmb));
                }
            }
        }

        #endregion

        #region SMRR & PRMRR (EMRR)

        /// <summary> Detects whether the SMRR support bit in the MTRRCAP register is set </summary>
		[PvtAttribute("/Security/SMRR1supported", "Checks the SMRR support bit of the IA32_MTRRCAP MSR.")]
        public bool IsLockedIa32MtrrcapSMRR
        {
            get { 
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // IsMSRLockedHt throws at the first thread without bit 11, so this
                        // property returns true or throws; callers' "does not support SMRR"
                        // branches are reached only with no threads.
                        return IsMSRLockedHt(CPU.MSR_0xFE_IA32_MTRRCAP, BIT_OFFSET_IA32_MTRRCAP_SMRR);
                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/SMRR1supported exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                } 
            }
        }

        /// <summary> Detects whether the lock bit in the SPD Write Disable register is set </summary>
		[PvtAttribute("/Security/SPDWriteDisable", "Checks the SPD Write Disable bit of the HOSTC (Host Configuration) register.")]
        public bool IsLockedSPDWriteDisable
        {
            get {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    // The Sunrise-through-Comet flags read D31:F4, all other chipsets D31:F3; in
                    // both, bit 4 of the byte at 0x40 must be set.
                    if (_pch.IsSunrisePointPch || _pch.IsLewisburgPch || _pch.IsKabyPointPch || _pch.IsCannonPointPch || _pch.IsCometPointPch)
                    {
                        return IsPciRegisterBitSet(REG_OFFSET_SPD_WRITE_DISABLE, BIT_OFFSET_SPD_WRITE_DISABLE, GetBdfChipsetDevice(0x1F, 0x04), REG_SIZE_BYTE);
                    }
                    else
                    {
                        return IsPciRegisterBitSet(REG_OFFSET_SPD_WRITE_DISABLE, BIT_OFFSET_SPD_WRITE_DISABLE, GetBdfChipsetDevice(0x1F, 0x03), REG_SIZE_BYTE);
                    }
                }
            }
        }

        /// <summary> Detects whether the EMRR support bit in the MTRRCAP register is set </summary>
		[PvtAttribute("/Security/EMRRSupported", "Checks the EMRR support bit of the IA32_MTRRCAP MSR.")]
        public bool IsLockedIa32MtrrcapEMRR
        {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // Unlike the SMRR variant, a thread without bit 12, or an undefined
                        // MTRRCAP, yields false; its callers then throw their own "does not
                        // support PRMRR" message.
                        return (IsMSRLockedHt(CPU.MSR_0xFE_IA32_MTRRCAP, BIT_OFFSET_IA32_MTRRCAP_EMRR));
                    }
                    catch(TestFailureException)
                    {
                        return false;
                    }
                }
            }
        }

        #endregion

        #region GGC (Device 0, Offset 0x50)

        /// <summary> Detects whether the GGC register is set </summary>
		[PvtAttribute("/Security/Lock/GGC", "Checks the GCCLCK bit of the CGC (GMCH Graphics Control) register.")]
        public bool IsLockedGGC
		 {
            // Bit 0 of the 16-bit GGC word at D0:F0 offset 0x50.
            get { using (var tracer = new Tracer(THIS_MODULE)) { return IsPciRegisterBitSet(REG_OFFSET_GGC, BIT_OFFSET_GGC, _bdfDefault, REG_SIZE_SHORT); } }
        }

        #endregion

        #region Power Control MSRs

        /// <summary> Detects whether the PROCHOT_LOCK bit of POWER_CTRL MSR(1FCh) is set </summary>
		[PvtAttribute("/Security/Lock/PROCHOT", "Checks the PROCHOT_LOCK bit of POWER_CTRL MSR(1FCh).")]
        public bool IsLockedPROCHOT
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // TestFailureException from the helper is logged and rewrapped;
                        // DetectionException from a failed MSR read passes through unchanged, a
                        // pattern shared by the power-MSR and per-package properties below.
                        return IsMSRLockedPkg(CPU.MSR_0x1FC_MSR_POWER_CTL, BIT_OFFSET_PROCHOT_LOCK);
                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/Lock/PROCHOT exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                }
            }
        }

        /// <summary> Detects whether the OC_LOCK bit of FLEX_RATIO MSR(194h) is set </summary>
		[PvtAttribute("/Security/Lock/OC", "Checks the OC_LOCK bit of FLEX_RATIO MSR(194h).")]
        public bool IsLockedOC
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // A package passes when none of FLEX_RATIO bits 17 to 19 is set; otherwise
                        // bit 20 must be set. The true returned after the loop also covers an
                        // empty package list.
                        var packages = DetectionEngine.ProcessorModel.GetCPUs();
                        foreach (var package in packages)
                        {
                            if (IsMSRLocked(CPU.MSR_0x194_FLEX_RATIO, 17, package) || IsMSRLocked(CPU.MSR_0x194_FLEX_RATIO, 18, package) || IsMSRLocked(CPU.MSR_0x194_FLEX_RATIO, 19, package))
                            {
                                if (!IsMSRLocked(CPU.MSR_0x194_FLEX_RATIO, BIT_OFFSET_OC_LOCK, package))
                                {
                                    throw new TestFailureException(string.Format("Package = {0}", package.Id));
                                }
                            }
                        }
                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/Lock/OC exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                }
                return true;
            }
        }

        /// <summary> Detects whether the LOCK_THERMAL_INT bit of MISC_PWR_MGMT MSR(1AAh) is set </summary>
		[PvtAttribute("/Security/LOCK_THERMAL_INT", "Checks the LOCK_THERMAL_INT bit of MISC_PWR_MGMT MSR(1AAh).")]
        public bool IsLockedTHERMALINT
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // Bit 22 of MISC_PWR_MGMT on every package.
                        return IsMSRLockedPkg(CPU.MSR_0x1AA_MISC_PWR_MGMT, BIT_OFFSET_LOCK_THERMAL_INT);
                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/LOCK_THERMAL_INT exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                }
            }
        }
        /// <summary> Detects whether the MISC_PWR_MGMT_LOCK bit of MISC_PWR_MGMT MSR(1AAh) is set </summary>
		[PvtAttribute("/Security/MISC_PWR_MGMT_LOCK", "Checks the LOCK bit of MISC_PWR_MGMT MSR(1AAh).")]
        public bool IsLockedMISCPWRMGMT
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // Bit 13 of MISC_PWR_MGMT on every package.
                        return IsMSRLockedPkg(CPU.MSR_0x1AA_MISC_PWR_MGMT, BIT_OFFSET_LOCK_PWR_MGMT);
                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/MISC_PWR_MGMT_LOCK  exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                }
            }
        }

        /// <summary> Detects whether the LOCK bit of PPIN_CTL MSR(4Eh) is set </summary>
		[PvtAttribute("/Security/PPIN_CTL_LOCK", "Checks the LOCK bit of PPIN_CTL MSR(4Eh).")]
        public bool IsLockedPPINCTL
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // Bit 0 of PPIN_CTL on every package; an undefined MSR fails through
                        // GetMSR.
                        return IsMSRLockedPkg(CPU.MSR_0x4E_PPIN_CTL, BIT_OFFSET_PPIN_CTL_LOCK);
                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/PPIN_CTL_LOCK  exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                }
            }
        }

        /// <summary> Detects whether the LOCK bit of PKG_CST_CONFIG_CONTROL MSR(E2h) is set </summary>
		[PvtAttribute("/Security/PKG_CST_CONFIG_CONTROL_LOCK", "Checks the LOCK bit of PKG_CST_CONFIG_CONTROL MSR(E2h).")]
        public bool IsLockedPKGCSTCONFIGCONTROL
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // Per thread, unlike the other power MSRs here, which are checked per
                        // package.
                        return IsMSRLockedHt(CPU.MSR_0xE2h_PKG_CST_CONFIG_CONTROL, BIT_OFFSET_PKG_CST_CONFIG_CONTROL_LOCK);
                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/PKG_CST_CONFIG_CONTROL_LOCK  exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                }
            }
        }
        #endregion 

        #region Dedicated Bus details

        /// <summary> Detects whether the SEED_LOCK bit of MCSCRAMBLECONFIG is set by BIOS which locks Seed Update </summary>
		[PvtAttribute("/Security/SEED_LOCK_BUS2_D10", "Checks the SEED_LOCK bit of MCSCRAMBLECONFIG is set by BIOS which locks Seed Update.(Device 10)")]
        public bool IsLockedSEEDUPDATED10
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        //Device 10 //Function 3 / 7
                        int DeviceNo = MELCK_BIT_OFFSET;
                        // DeviceNo is 10, taken from MELCK_BIT_OFFSET; functions 3 and 7 are
                        // probed.
                        return IsSeedLockedPkg(true, DeviceNo);
                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/SEED_LOCK_BUS2_D10  exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                }
            }
        }

        /// <summary> Detects whether the SEED_LOCK bit of MCSCRAMBLECONFIG is set by BIOS which locks Seed Update </summary>
		[PvtAttribute("/Security/SEED_LOCK_BUS2_D11", "Checks the SEED_LOCK bit of MCSCRAMBLECONFIG is set by BIOS which locks Seed Update.(Device 11")]
        public bool IsLockedSEEDUPDATED11
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        //Device 11
                        //Function 3
                        var DeviceNo = 0xB;
                        // Device 11, function 3 only.
                        return IsSeedLockedPkg(false, DeviceNo);
                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/SEED_LOCK_BUS2_D11  exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                }
            }
        }

        /// <summary> Detects whether the SEED_LOCK bit of MCSCRAMBLECONFIG is set by BIOS which locks Seed Update </summary>
		[PvtAttribute("/Security/SEED_LOCK_BUS2_D12", "Checks the SEED_LOCK bit of MCSCRAMBLECONFIG is set by BIOS which locks Seed Update.(Device 12)")]
        public bool IsLockedSEEDUPDATED12
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        //Device 12
                        //Function 3 / 7
                        var DeviceNo = 0x0C;
                        // Device 12, functions 3 and 7.
                        return IsSeedLockedPkg(true, DeviceNo);
                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/SEED_LOCK_BUS2_D12  exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                }
            }
        }

        /// <summary> Detects whether the SEED_LOCK bit of MCSCRAMBLECONFIG is set by BIOS which locks Seed Update</summary>
		[PvtAttribute("/Security/SEED_LOCK_BUS2_D13", "Checks the SEED_LOCK bit of MCSCRAMBLECONFIG is set by BIOS which locks Seed Update.(Device 13)")]
        public bool IsLockedSEEDUPDATED13
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        //Device 13
                        //Function 3
                        var DeviceNo = BIT_OFFSET_LOCK_PWR_MGMT;
                        // DeviceNo is 13, taken from BIT_OFFSET_LOCK_PWR_MGMT; function 3 only.
                        return IsSeedLockedPkg(false, DeviceNo);
                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/SEED_LOCK_BUS2_D13  exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                }
            }
        }

        /// <summary> Detects whether the SMBDISWRT bit of SMB_CMD_CFG_0 register is set by BIOS which disables the SMBus Write Capability </summary>
		[PvtAttribute("/Security/SMBDISWRT_0", "Checks the smb_dis_wrt bit of SMB_CMD_CFG_0 register is set by BIOS which disables the SMBus Write Capability")]
        public bool IsSMBDISWRT_0
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {  
                        uint RegOffset = 0x9C;
                        // Dword 0x9C on device 30 function 5; bit 28 must be set on every
                        // package's stack-1 bus.
                        return IsSMBDISWRTPkg(RegOffset);

                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/SMBDISWRT_0  exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                }
            }
        }

        /// <summary> Detects whether the SMBDISWRT bit of SMB_CMD_CFG_1 register is set by BIOS which disables the SMBus Write Capability </summary>
		[PvtAttribute("/Security/SMBDISWRT_1", "Checks the smb_dis_wrt bit of SMB_CMD_CFG_1 register is set by BIOS which disables the SMBus Write Capability")]
        public bool IsSMBDISWRT_1
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        uint RegOffset = 0xA0;
                        // Dword 0xA0, same device, function and bit.
                        return IsSMBDISWRTPkg(RegOffset);
                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/SMBDISWRT_1  exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                }
            }
        }

        /// <summary> Detects whether the SMBDISWRT bit of SMB_CMD_CFG_2 register is set by BIOS which disables the SMBus Write Capability </summary>
		[PvtAttribute("/Security/SMBDISWRT_2", "Checks the smb_dis_wrt bit of SMB_CMD_CFG_2 register is set by BIOS which disables the SMBus Write Capability")]
        public bool IsSMBDISWRT_2
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        uint RegOffset = 0xA4;
                        // Dword 0xA4, same device, function and bit.
                        return IsSMBDISWRTPkg(RegOffset);
                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/SMBDISWRT_2  exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                }
            }
        }

        /// <summary> Detects whether the RST_CPL1 bit of BIOS_RESET_CPL register is set by BIOS </summary>
		[PvtAttribute("/Security/RST_CPL1", "Checks the RST_CPL1 bit of BIOS_RESET_CPL register is set by BIOS")]
        public bool IsSetRST_CPL1
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        var RegOffset = 1;
                        // The value 1, named RegOffset, is passed as the bit offset, so bit 1 of
                        // dword 0x94 is tested.
                        return IsBOISRESETCPLPkg(RegOffset);

                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/RST_CPL1  exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                }
            }
        }

        /// <summary> Detects whether the RST_CPL2 bit of BIOS_RESET_CPL register is set by BIOS </summary>
		[PvtAttribute("/Security/RST_CPL2", "Checks the RST_CPL2 bit of BIOS_RESET_CPL register is set by BIOS")]
        public bool IsSetRST_CPL2
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        var bitOffset = 2;
                        // Bit 2 of the same dword.
                        return IsBOISRESETCPLPkg(bitOffset);
                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/RST_CPL2  exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                }
            }
        }

        /// <summary> Detects whether the RST_CPL3 bit of BIOS_RESET_CPL register is set by BIOS </summary>
        [PvtAttribute("/Security/RST_CPL3", "Checks the RST_CPL3 bit of BIOS_RESET_CPL register is set by BIOS")]
        public bool IsSetRST_CPL3
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        var bitOffset = 3;
                        // Bit 3 of the same dword.
                        return IsBOISRESETCPLPkg(bitOffset);
                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/RST_CPL3  exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                }
            }
        }

        /// <summary> Detects whether the RST_CPL4 bit of BIOS_RESET_CPL register is set by BIOS </summary>
		[PvtAttribute("/Security/RST_CPL4", "Checks the RST_CPL4 bit of BIOS_RESET_CPL register is set by BIOS")]
        public bool IsSetRST_CPL4
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        var bitOffset = 4;
                        // Bit 4 of the same dword.
                        return IsBOISRESETCPLPkg(bitOffset);
                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/RST_CPL4  exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                }
            }
        }

        /// <summary> Detects whether the LOCK bit of SAPMCTL register is set by BIOS </summary>
		[PvtAttribute("/Security/SAPMCTL_Lock", "Checks the LOCK bit of SAPMCTL register is set by BIOS")]
        public bool IsSAPMCTL_Lock
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // Bit 31 of dword 0xB0 on device 30 function 1 for every package.
                        return IsSAPMCTLLocked();
                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/SAPMCTL_Lock  exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                }
            }
        }

        /// <summary> Detects whether the LOCK bit of P_STATE_LIMITS register is set by BIOS </summary>
		[PvtAttribute("/Security/PSTATELIMTS_LOCK", "Checks the LOCK bit of P_STATE_LIMITS register is set by BIOS")]
        public bool IsPSTATELIMTS_LOCK
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // Bit 31 of dword 0xD8 on device 30 function 0 for every package.
                        return IsPSTATELIMTSLocked();
                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/PSTATELIMTS_LOCK  exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                }
            }
        }

        /// <summary> Detects whether the PKG_PWR_LIM_LOCK bit of PACKAGE_RAPL_LIMIT register is set by BIOS </summary>
		[PvtAttribute("/Security/PKGPWRLIM_Lock", "Checks the PKG_PWR_LIM_LOCK bit of PACKAGE_RAPL_LIMIT register is set by BIOS")]
        public bool IsPKGPWRLIM_Lock
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // Bit 63 of the 64-bit value at 0xE8 on device 30 function 0.
                        return IsPKGPWRLIMLocked();
                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/PKGPWRLIM_Lock  exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                }
            }
        }

        /// <summary> Detects whether the PP_PWR_LIM_LOCK bit of DRAM_PLANE_POWER_LIMIT register is set by BIOS </summary>
		[PvtAttribute("/Security/PPPWRLIM_Lock", "Checks the PP_PWR_LIM_LOCK bit of DRAM_PLANE_POWER_LIMIT register is set by BIOS")]
        public bool IsPPPWRLIM_Lock
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // Bit 31 of dword 0xF0 on device 30 function 2.
                        return IsPPPWRLIMLocked();
                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/PPPWRLIM_Lock  exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                }
            }
        }

        /// <summary> Detects whether the LOCK bit of PMAX register is set by BIOS </summary>
		[PvtAttribute("/Security/PMAX_Lock", "Checks the LOCK bit of PMAX register is set by BIOS")]
        public bool IsPMAX_Lock
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // Bit 31 of dword 0xF0 on device 30 function 0.
                        return IsPMAXLocked();
                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/PMAX_Lock  exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                }
            }
        }

        /// <summary> Detects whether the CONFIG_TDP_LOCK bit of CONFIG_TDP_CONTROL register is set by BIOS </summary>
		[PvtAttribute("/Security/CONFIG_TDP_LOCK", "Checks the CONFIG_TDP_LOCK bit of CONFIG_TDP_CONTROL register is set by BIOS")]
        public bool IsCONFIGTDP_Lock
        {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // Bit 31 of dword 0x60 on device 30 function 3.
                        return IsCONFIGTDPLocked();
                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/CONFIG_TDP_LOCK  exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                }
            }
        }

        /// <summary> Detects whether the LOCK bit of CSR_DESIRED_CORES_CFG2 register is set by BIOS </summary>
		[PvtAttribute("/Security/DESIRED_CORES_LOCK", "Checks the LOCK bit of CSR_DESIRED_CORES_CFG2 register is set by BIOS")]
        public bool IsDESIREDCORES_Lock
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // Bit 31 of dword 0xA0 on device 30 function 1.
                        return IsDESIREDCORESLocked();
                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/DESIRED_CORES_LOCK  exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                }
            }
        }

        /// <summary> Detects whether the SMM_CODE_CHK_EN bit of SMM_FEATURE_CONTROL register is set by BIOS </summary>
		[PvtAttribute("/Security/SMM_CODE_CHK_EN", "Checks the SMM_CODE_CHK_EN bit of SMM_FEATURE_CONTROL register is set by BIOS")]
        public bool IsSMMCODECHK_EN
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // Bit 2 of dword 0x7C on device 8 function 1 of stack 0; this reads
                        // configuration space, unlike IsLockedSMMCodeChkEn, which reads the MSR.
                        return IsSMMCODECHECKEN();
                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/SMM_CODE_CHK_EN  exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                }
            }
        }

        /// <summary> Detects whether the LOCK bit of SMM_FEATURE_CONTROL register is set by BIOS </summary>
		[PvtAttribute("/Security/SMM_FEATURE_CONTROL_LOCK", "Checks the LOCK bit of SMM_FEATURE_CONTROL register is set by BIOS")]
        public bool IsSMMFeatureCtl_Lock
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // Bit 0 of the same dword.
                        return IsSMMFeatureCtlLocked();
                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/SMM_FEATURE_CONTROL_LOCK  exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                }
            }
        }

        /// <summary> Detects whether the LOCK bit of LTDPR register is set by BIOS </summary>
		[PvtAttribute("/Security/LTDPR_LOCK", "Checks the LOCK bit of LTDPR register is set by BIOS")]
        public bool IsLTDPR_Lock
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // Bit 0 of dword 0x290 on device 5 function 0 of stack 0.
                        return IsLTDPRLocked();
                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/LTDPR_LOCK  exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                }
            }
        }

        /// <summary> Detects whether the bits 9:0 of IIO_DFX_LOCK_CONTROL register are set by BIOS </summary>
		[PvtAttribute("/Security/IIO_DFX_LOCK_CONTROL", "Checks bits 9:0 of IIO_DFX_LOCK_CONTROL register are set by BIOS")]
        public bool IsIIODFXCONTROL_Lock
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    try
                    {
                        // Bits 0 to 9 of the word at 0x504, device 7 function 7, on stacks 0 to 4.
                        return IsIIODFXCONTROLLocked();
                    }
                    catch (TestFailureException ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("/Security/IIO_DFX_LOCK_CONTROL  exception: " + ex.Message, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                        throw new TestFailureException(string.Format("Failed with error [{0}]", ex.Message));
                    }
                }
            }
        }
        #endregion  

        #region Graphics

        /// <summary> Detects whether the PAVPLCK bit in the PAVPC register is set </summary>
		[PvtAttribute("/Security/Lock/PAVPC", "Checks the PAVPLCK bit of the PAVPC (Protected Audio Video Path Control) register.")]
        public bool IsLockedPAVPC
		 {
            // Bit 2 of the PAVPC dword at D0:F0 offset 0x58.
            get { using (var tracer = new Tracer(THIS_MODULE)) { return IsPciRegisterBitSet(REG_OFFSET_PAVPC, BIT_OFFSET_PAVPC, _bdfDefault, REG_SIZE_INT); } }
		}

		/// <summary> Detects whether the PAVPMSGOFFSETLK bit in the PAVPMSGOFFSET register is set </summary>
		[PvtAttribute("/Security/Lock/PAVPMSGOFFSET", "Checks the lock bit of the PAVPMSGOFFSET (Portected Audio Video Path Message Offset) register.")]
        public bool IsLockedPAVPMsgOffset
		 {
            // Bit 0 of the dword at MCHBAR + 0x5500; no family gate.
            get { using (var tracer = new Tracer(THIS_MODULE)) { return IsMMIoRegisterLocked(REG_OFFSET_PAVPMSGOFFSET, BIT_OFFSET_PAVPMSGOFFSET); } }
        }

        #endregion

        #region LPT pch specific MSRs

        // RCBA memory mapped registers

        /// <summary> Detects whether the ACPI base lock bit is set </summary>
		[PvtAttribute("/Security/Lock/ACPIbase", "Checks the ACPI_BASE_LOCK bit in the GEN_PMCON_B (previously GEN_PMCON_LOCK) register.")]
        public bool IsLockedAcpiBase
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    // SKU - SKL-PCH-H, CML-PCH-LP/H
                    if (_pch.IsSunrisePointPch || _pch.IsLewisburgPch || _pch.IsKabyPointPch)
                    {
                        // Sunrise, Lewisburg and Kaby: bit 17 of the D31:F2 dword at 0xA4.
                        return IsPciRegisterBitSet(REG_OFFSET_ACPI_BASE_LOCK_SUNRISEPOINT, BIT_OFFSET_ACPI_BASE_LOCK_SUNRISEPOINT, GetBdfChipsetDevice(0x1F, 0x02), REG_SIZE_INT);
                    }
                    else if (_pch.IsLynxPointPch || _pch.IsWildcatPointPch || _pch.IsWellsburgPch)
                    {
                        // Lynx, Wildcat and Wellsburg: bit 1 of the D31:F0 byte at 0xA6.
                        return IsPciRegisterBitSet(REG_OFFSET_ACPI, BIT_OFFSET_ACPI, GetBdfChipsetDevice(0x1F, 0x00), REG_SIZE_BYTE);
                    }
                    else
                    {
                        // Every other chipset reads GEN_PMCON_B through the power-management
                        // controller, failing first if that controller is hidden.
                        var pwrM = PowerManagementController.Instance;

                        if (pwrM.IsPowerManagementControllerHidden)
                        {
                            throw new TestFailureException("Power Management Controller PCIe Device 31, Function 2 is missing or hidden");
                        }

                        var genPMCon_B = pwrM.GEN_PMCON_B_Address;
                        // (value & 0x11) == 0x11 needs bits 0 and 4 both set: 0x11 passes, 0x10
                        // fails.
                        return (DetectionEngine.Mmio.MMIoRead_32(genPMCon_B) & 0x11) == 0x11;
                    }
                }
            }
        }

        /// <summary> Detects whether the PMC_CFG[22] bit of the PMC_CFG register is set. </summary>
        [PvtAttribute("/Security/PMC_CFGbit22", "Checks the PMC_CFG[22] bit of the PMC_CFG register.")]
        public bool IsLockedPmcCfgBit22
		 {
             get
             {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    // SKU - SKL-PCH-H, CML-PCH-LP/H
                    if (_pch.IsSunrisePointPch || _pch.IsLewisburgPch || _pch.IsKabyPointPch || _pch.IsCannonPointPch || _pch.IsCometPointPch)
                    {
                        // Newer chipsets read the PWRM configuration dword; the rest read RCBA +
                        // 0x3318, which throws DetectionException when RCBA is not enabled.
                        return IsRegBitLocked(GetPwrmConfigRegisterValue(), BIT_OFFSET_PMC_CFG_22, REG_SIZE_INT);
                    }
                    //PCH SPECIFIC REGISTER
                    return IsRCBARegisterLocked(REG_OFFSET_PMC_CFG, BIT_OFFSET_PMC_CFG_22);
                }
             }
        }

        /// <summary> Detects whether the PMC_CFG[24] bit of the PMC_CFG register is set. </summary>
        [PvtAttribute("/Security/PMC_CFGbit24", "Checks the PMC_CFG[24] bit of the PMC_CFG register.")]
        public bool IsLockedPmcCfgBit24
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    // SKU - SKL-PCH-H, CML-PCH-LP/H
                    if (_pch.IsSunrisePointPch || _pch.IsLewisburgPch || _pch.IsKabyPointPch || _pch.IsCannonPointPch || _pch.IsCometPointPch)
                    {
                        // Same routing as IsLockedPmcCfgBit22, testing bit 24.
                        return IsRegBitLocked(GetPwrmConfigRegisterValue(), BIT_OFFSET_PMC_CFG_24, REG_SIZE_INT);
                    }

                    //PCH SPECIFIC REGISTER
                    return IsRCBARegisterLocked(REG_OFFSET_PMC_CFG, BIT_OFFSET_PMC_CFG_24);

                }
            }
        }

        /// <summary> Detects whether the PMC_CFG[27] bit of the PMC_CFG register is set. </summary>
        [PvtAttribute("/Security/PMC_CFGbit27", "Checks the PMC_CFG[27] of the PMC_CFG register.")]
        public bool IsLockedPmcCfgBit27
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    // SKU - SKL-PCH-H, CML-PCH-LP/H
                    if (_pch.IsSunrisePointPch || _pch.IsLewisburgPch || _pch.IsKabyPointPch || _pch.IsCannonPointPch || _pch.IsCometPointPch)
                    {
                        // Same routing, testing bit 27.
                        return IsRegBitLocked(GetPwrmConfigRegisterValue(), BIT_OFFSET_PMC_CFG_27, REG_SIZE_INT);
                    }

                    //PCH SPECIFIC REGISTER
                    return IsRCBARegisterLocked(REG_OFFSET_PMC_CFG, BIT_OFFSET_PMC_CFG_27);
                }
            }
        }

        #endregion

        #region Misc and Power Registers

        /// <summary> Detects whether the lock bit in the GEN_PMCON_2 (MISC_PM_1) register is set </summary>
		[PvtAttribute("/Security/Lock/SMI", "Checks the SMI_LOCK bit of the GEN_PMCON_B_Address (previously GEN_PMCON_1) register.")]
        public bool IsLockedPchSmiLock
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    var pwrM = PowerManagementController.Instance;

                    // The hidden-controller test runs for every chipset, including the branches
                    // below that read configuration space rather than the controller.
                    if (pwrM.IsPowerManagementControllerHidden)
                    {
                        throw new TestFailureException("Power Management Controller PCIe Device 31, Function 2 is missing or hidden");
                    }

                    // PCH SPECIFIC REGISTERS - Different BDF: PCH specific
                    if (_pch.IsLynxPointPch || _pch.IsWildcatPointPch || _pch.IsWellsburgPch)
                    {
                        // Lynx, Wildcat and Wellsburg: bit 4 of the D31:F0 word at 0xA0.
                        return IsPciRegisterBitSet(REG_OFFSET_SMILOCK, BIT_OFFSET_SMILOCK, GetBdfChipsetDevice(0x1F, 0x00), REG_SIZE_SHORT);
                    }

                    // SKU - CNL-PCH-LP/H, SKL-PCH-H, CML-PCH-LP/H
                    if (_pch.IsSunrisePointPch || _pch.IsLewisburgPch || _pch.IsKabyPointPch)
                    {
                        // Sunrise, Lewisburg and Kaby: bit 4 of the same word on D31:F2.
                        return IsPciRegisterBitSet(REG_OFFSET_SMILOCK, BIT_OFFSET_SMILOCK, GetBdfChipsetDevice(0x1F, 0x02), REG_SIZE_SHORT);
                    }

                    var genPMConB = pwrM.GEN_PMCON_B_Address;
                    // Every other chipset: bit 2 of GEN_PMCON_B, so 0x4 passes and 0x3 fails.
                    return (DetectionEngine.Mmio.MMIoRead_32(genPMConB) & 0x4) == 0x4;
                }
            }
        }

        /// <summary> Detects whether the Lock Enable bit of the BIOSBAR MSR(543h) is set </summary>
		[PvtAttribute("/Security/CpuSupportsPFAT", "Checks if the processor supports (is fused for) PFAT.")]
        public bool IsSupportedPFAT
		{
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    // GetCpuTmf values 0x306A and 0x306E (0x306A + 4) and CPU types 1 and 2 return
                    // false with no MSR read.
                    if (GetCpuTmf() == 0x306A ||  GetCpuTmf() == 0x306A + 4 || GetCpuType() == 0x02 || GetCpuType() == 0x01)
                    {
                        return false;
                    }

                    // IsMSRLockedPkg throws when bit 35 is clear on any package, so past the early
                    // exit this property returns true or throws; IsPFATLockBitSet and
                    // IsLockedPFATEnabled both catch that exception as "not supported".
                    return IsMSRLockedPkg(CPU.MSR_0xCE_PLATFORM_INFO, BIT_OFFSET_PFAT_SUPPORT);
                }
            }
        }

        /// <summary> Detects whether the FEATURE_CONFIG MSR(13Ch) is locked </summary>
		[PvtAttribute("/Security/Lock/FeatureConfig", "Checks the lock bit of the FEATURE_CONFIG MSR.")]
        public bool IsLockedFeatureConfig
		 {
            // Passes immediately when AES-NI is reported disabled; otherwise bit 0 of
            // FEATURE_CONFIG must be set on every thread.
            get { using (var tracer = new Tracer(THIS_MODULE)) { return (!CPU.Instance.IsAESNIEnabled) || IsMSRLockedHt(CPU.MSR_0x13C_FEATURE_CONFIG, BIT_OFFSET_FEATURE_CONFIG); } }
        }

        #endregion

        #region Consistency checking routines

        /// <summary> Detects whether the SMRR address is consistent across all cores in the system </summary>
		[PvtAttribute("/Security/SMRR_PHYSBASEconsistent", "Checks that the SMRR_PHYSBASE register is consistent across all cores of the system.")]
        public bool IsConsistentSmrrPhysbase
		{
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    // This gate's false branch is reached only with no threads, since
                    // IsLockedIa32MtrrcapSMRR otherwise throws on a thread without the bit.
                    if (!IsLockedIa32MtrrcapSMRR)
                    {
                        throw new TestFailureException("Processor does not support SMRR.");
                    }

                    // Every thread's SMRR_PHYSBASE must equal the value read on threads[0].
                    return IsMSRConsistentHt(CPU.MSR_0x1F2_SMRR_PHYSBASE);
                }
            }
        }

        /// <summary> Detects whether the SMRR mask is consistent across all cores in the system </summary>
		[PvtAttribute("/Security/SMRR_PHYSMASKconsistent", "Checks that the SMRR_PHYSMASK register is consistent across all cores of the system.")]
        public bool IsConsistentSmrrPhysmask
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    if (!IsLockedIa32MtrrcapSMRR)
                    {
                        throw new TestFailureException("Processor does not support SMRR.");
                    }

                    // Every thread's SMRR_PHYSMASK must equal the value read on threads[0].
                    return IsMSRConsistentHt(CPU.MSR_0x1F3_SMRR_PHYSMASK);
                }
            }
        }

        /// <summary> Detects whether The Valid bit in the SMRR_PHYSMASK register is set </summary>
        [PvtAttribute("/Security/SMRR_PHYSMASKValid", "Checks the Valid bit of the SMRR_PHYSMASK MSR.")]
        public bool IsLockedSmrrPhysmaskValid
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    if (!IsLockedIa32MtrrcapSMRR)
                    {
                        throw new TestFailureException("Processor does not support SMRR.");
                    }

                    // Bit 11 of SMRR_PHYSMASK on every thread.
                    return IsMSRLockedHt(CPU.MSR_0x1F3_SMRR_PHYSMASK, BIT_OFFSET_SMRR_PHYSMASK_VALID);
                }
            }
        }

        /// <summary> Detects whether The Assist bit in the SMRR_PHYSMASK register is set </summary>
		[PvtAttribute("/Security/SMRR_PHYSMASKAssist", "Checks the Assist bit of the SMRR_PHYSMASK MSR.")]
        public bool IsLockedSmrrPhysmaskAssist
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    if (!IsLockedIa32MtrrcapSMRR)
                    {
                        throw new TestFailureException("Processor does not support SMRR.");
                    }

                    // Bit 9 of SMRR_PHYSMASK must be clear on every thread.
                    return IsMSRClearHt(CPU.MSR_0x1F3_SMRR_PHYSMASK, BIT_OFFSET_SMRR_PHYSMASK_ASSIST);
                }
            }
        }

        /// <summary> Detects whether The SMRR Physical Base is set in the SMRR_PHYSBASE register </summary>
		[PvtAttribute("/Security/SMRR_PHYSBASEType", "Checks the Type field of the SMRR_PHYSBASE MSR.")]
        public bool IsSetSmrrPhysbaseType
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    if (!IsLockedIa32MtrrcapSMRR)
                    {
                        throw new TestFailureException("Processor does not support SMRR.");
                    }

                    // Bits 2:0 of SMRR_PHYSBASE must equal 6 on every thread.
                    return IsMSRFieldLockedHt(CPU.MSR_0x1F2_SMRR_PHYSBASE, BIT_MASK_SMRR_TYPE, BIT_GOLDRESULT_SMRR_TYPE);
                }
            }
        }

        /// <summary> Detects whether The SMRR Physical Base is exquivalent to the base address value in the TSEGMB register</summary>
		[PvtAttribute("/Security/SMRRandTSEGbasematch", "Checks that the SMRR1 and TSEGMB addresses match.")]
        public bool IsSameAddrSmrrAndTsegmb
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    if (!IsLockedIa32MtrrcapSMRR)
                    {
                        throw new TestFailureException("Processor does not support SMRR.");
                    }
                    //Check to make sure if the MSR Address is present
                    if (!CPU.Instance.IsMsrDefined(CPU.MSR_0x1F2_SMRR_PHYSBASE) || !CPU.Instance.IsMsrDefined(CPU.MSR_0x1F3_SMRR_PHYSMASK))
                    {
                        throw new TestFailureException(string.Format("Platform does not support MSR."));
                    }

                    // Only the first package's first thread is used; the loop exists to find it by
                    // its ids.
                    var threads = DetectionEngine.ProcessorModel.GetThreads();

                    ulong valPhysbase = 0;
                    ulong valPhysmask = 0;
                    ulong valtsegBase = 0;
                    var bdfDevBus0 = new BdfEx();

                    foreach (var thread in threads)
                    {
                        if (thread.Id == 0x0 && thread.Parent.Id == 0x0 && thread.Parent.Parent.Id == 0x0)
                        {
                            try
                            {
                                // When that thread is found, both MSRs are read with threads[0] as
                                // affinity.
                                valPhysbase = DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(CPU.MSR_0x1F2_SMRR_PHYSBASE, threads[0]);
                                valPhysmask = DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(CPU.MSR_0x1F3_SMRR_PHYSMASK, threads[0]);

                                // SP processors read TSEG at offset 0xA8 of device 5 function 0 on
                                // stack 0's first bus; with no bus list, bdfDevBus0 stays as new
                                // BdfEx() and the read goes there.
                                if (CPU.Instance.IsSkylakeSP || CPU.Instance.IsCascadeLakeSp)
                                {
                                    var busNList = CPU.Instance.GetCPUBusNList(0x0, 0);
                                    if (busNList != null && busNList.Count > 0)
                                    {
                                        //BDF : 0x00500
                                        bdfDevBus0 = new BdfEx(0, busNList[0].bus, 5, 0);
                                    }
                                    valtsegBase = _pciExCfg.GetPciRegVal32(bdfDevBus0, REG_OFFSET_TSEG_MEMORY_BASE_SKYLAKEEP);
                                }
                                else
                                {
                                    valtsegBase = _pciExCfg.GetPciRegVal32(_bdfDefault, REG_OFFSET_TSEG_MEMORY_BASE);
                                }
                            }
                            catch (Exception ex)
                            {
                                var msg = string.Format("Exception in reading MSR, error = {0}.", ex.Message);
                                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(msg, THIS_MODULE, (Int32)Platform.PlatformLib.PlatformLibTraceCategories.Errors);
                                throw new DetectionException(msg);
                            }
                        }
                    }

                    // Base 0x7F800006 with mask 0xFF800800 gives 0x7F800000, and a TSEG dword of
                    // 0x7F800001 masked to bits 31:20 gives 0x7F800000, so the check passes. If no
                    // thread matched the loop test, both sides stay 0 and it also passes.
                    var physbase = valPhysbase & BIT_MASK_SMRR_BASE_ADDR & (valPhysmask & BIT_MASK_SMRR_BASE_ADDR);
                    var tsegBase = valtsegBase & BIT_MASK_31_TO_20;

                    if (physbase == tsegBase)
                    {
                        return true;
                    }
                    throw new TestFailureException(string.Format("The SMRR1 base address is 0x{0:X} but the TSEGMB base address is 0x{1:X}.", physbase, tsegBase));
                }
            }
        }

        /// <summary> Detects whether the EMRR address is consistent across all cores in the system </summary>
		[PvtAttribute("/Security/EMRR_PHYSBASEconsistent", "Checks that the EMRR_PHYSBASE register is consistent across all cores of the system.")]
        public bool IsConsistentEmrrPhysbase
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    if (!IsLockedIa32MtrrcapEMRR)
                    {
                        throw new TestFailureException("Processor does not support PRMRR.");
                    }

                    // Every thread's EMRR_PHYSBASE must equal the value read on threads[0].
                    return IsMSRConsistentHt(CPU.MSR_0x1F4_EMRR_PHYSBASE);
                }
            }
        }

        /// <summary> Detects whether the EMRR mask is consistent across all cores in the system </summary>
		[PvtAttribute("/Security/EMRR_PHYSMASKconsistent", "Checks that the EMRR_PHYSMASK register is consistent across all cores of the system.")]
        public bool IsConsistentEmrrPhysmask
     {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    if (!IsLockedIa32MtrrcapEMRR)
                    {
                        throw new TestFailureException("Processor does not support PRMRR.");
                    }

                    // Every thread's EMRR_PHYSMASK must equal the value read on threads[0].
                    return IsMSRConsistentHt(CPU.MSR_0x1F5_EMRR_PHYSMASK);
                }
            }
        }

        /// <summary> Detects whether the Valid bit in the EMRR_PHYSMASK register is set </summary>
        [PvtAttribute("/Security/EMRR_PHYSMASKValid", "Checks the Valid bit of the EMRR_PHYSMASK MSR.")]
        public bool IsLockedEmrrPhysmaskValid
        {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    if (!IsLockedIa32MtrrcapEMRR)
                    {
                        throw new TestFailureException("Processor does not support PRMRR.");
                    }

                    // Bits 10:0 of EMRR_PHYSMASK must be exactly 0x400: 0x7FFC000C00 passes,
                    // 0x7FFC000401 throws.
                    return IsMSRFieldLockedHt(CPU.MSR_0x1F5_EMRR_PHYSMASK, BIT_MASK_EMRR_VALID, BIT_GOLDRESULT_EMRR_VALID);
                }
            }
        }

        /// <summary> Detects whether The SMRR Physical Base is set in the EMRR_PHYSBASE register </summary>
		[PvtAttribute("/Security/EMRR_PHYSBASEType", "Checks the Type field of the EMRR_PHYSBASE MSR.")]
        public bool IsSetEmrrPhysbaseType
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    if (!IsLockedIa32MtrrcapEMRR)
                    {
                        throw new TestFailureException("Processor does not support PRMRR.");
                    }

                    try
                    {
                        // If the PRMRR enable probe throws on any thread, because bit 11 is clear
                        // or the MSR is undefined, the check passes without reading the type
                        // field.
                        IsMSRLockedHt(CPU.MSR_0x1F5_PRMRR, BIT_OFFSET_PRMRR_ENABLE);
                    }
                    catch (Exception)
                    {
                        //CPU supports PRMRR
                        return true ;
                    }

                    // Reached only when every thread has the PRMRR enable bit; bits 2:0 of
                    // EMRR_PHYSBASE must then equal 6.
                    return IsMSRFieldLockedHt(CPU.MSR_0x1F4_EMRR_PHYSBASE, BIT_MASK_EMRR_TYPE, BIT_GOLDRESULT_EMRR_TYPE);
                }
            }
        }

        /// <summary> Detects whether the EMRR Phnysical Base is equivalent to the base address in the UNCORE_EMRR_BASE register</summary>
		[PvtAttribute("/Security/EMRRandUncoreEMRRBaseMatch", "Checks that the EMRR_PHYSBASE MSR and UNICORE_EMRR_BASE MSR Bases match.")]
        public bool IsSameBaseEmrrPhysbaseAndUnicoreEmrrBase
		 {
            // Base form: MSR 0x1F4 against the uncore base MSR.
            get { using (var tracer = new Tracer(THIS_MODULE)) { return IsEmrrAndUncoreEmrrMatched(CPU.MSR_0x1F4_EMRR_PHYSBASE, CPU.MSR_0x2F4_UNCORE_EMRR_BASE); } }
        }

        /// <summary> Detects whether the EMRR Phnysical Base is equivalent to the base address in the UNCORE_EMRR_MASK register</summary>
		[PvtAttribute("/Security/EMRRandUncoreEMRRMaskMatch", "Checks that the EMRR_PHYSMASK MSR and UNICORE_EMRR_MASK MSR Masks match.")]
        public bool IsSameBaseEmrrPhysmaskAndUnicoreEmrrMask
		 {
             // Mask form: MSR 0x1F5 against the uncore mask MSR; true selects the mask wording.
             get { using (var tracer = new Tracer(THIS_MODULE)) { return IsEmrrAndUncoreEmrrMatched(CPU.MSR_0x1F5_EMRR_PHYSMASK, CPU.MSR_0x2F5_UNCORE_EMRR_MASK, true); } }
        }

        #endregion

        #region WOPCM unit test logic

        /// <summary> Detects whether the WOPCM region is fully inside the DSM region. </summary>
        [PvtAttribute("/Security/WOPCMinsideDSM", "Checks that the WOPCM region is fully inside the DSM region.")]
        public bool IsWopcmInsideDsm
        {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    // If the integrated graphics engine is either not supported or not usable or the IGD is disabled, returns true
                    // Else, goes back to performing the checks below
                    using (var graphics = new GraphicsAdapters(_pciExCfg))
                    {
                        // Graphics that is unsupported, unusable or disabled counts as a pass; the
                        // adapter object is disposed before any register is read.
                        if (!graphics.IsIGfxSupported || !graphics.IsUsable || !graphics.IsIGfxEnabled)
                        {
                            return true;
                        }
                    }

                    // Get and clear WOPCM base 
                    var wopcmBase = _pciExCfg.GetPciRegVal32(new BdfEx(0, 0, 0, 0), REG_OFFSET_PAVPC) & BIT_MASK_WOPCM_LOW;
                    // Get and compute WOPCM limit (WOPCM_SIZE equals one mebibyte)
                    var wopcmLimit = wopcmBase + 0xFFFFF; // WOPCM_SIZE - 1;

                    // Get and clear DSM base
                    var dsmBase = _pciExCfg.GetPciRegVal32(new BdfEx(0, 0, 0, 0), REG_OFFSET_BDSM) & BIT_MASK_DSM;

                    // Get and clear TOLUD and compute DSM limit 
                    var dsmLimit = (_pciExCfg.GetPciRegVal32(new BdfEx(0, 0, 0, 0), REG_OFFSET_TOLUD) & BIT_MASK_DSM) - 1;

                    // The WOPCM size is always 1 mebibyte. Therefore, only the base address is queried and validated against both TOLUD and DSM.

                    if ((wopcmBase >= dsmBase) && (wopcmLimit <= dsmLimit))
                    {
                        // PAVPC 0x7FF00007 gives a WOPCM range of 0x7FF00000 to 0x7FFFFFFF; BDSM
                        // 0x7C000001 gives 0x7C000000 and TOLUD 0x80000001 a DSM limit of
                        // 0x7FFFFFFF, so the check passes. All arithmetic is uint, so a masked
                        // TOLUD of 0 makes the limit 0xFFFFFFFF.
                        return true;
                    }
                    throw new TestFailureException(string.Format("WOPCM region [range: {0:X} to {1:X}] is not within DSM region [range: {2:X} to {3:X}].", wopcmBase, wopcmLimit, dsmBase, dsmLimit));
                }
            }
        }

        /// <summary> Property to detect presence of an enabled integrated graphics processor </summary>
        [PvtAttribute("/Security/iGfxPresentAndEnabled", "Checks for present and enabled integrated graphics")]
        public bool IsIntegratedGraphicsPresentAndEnabled
        {
            get
            {
                using (var graphics = new GraphicsAdapters(_pciExCfg))
                {
                    // True only when all three graphics conditions hold; no lock register is read.
                    return graphics.IsIGfxSupported && graphics.IsUsable && graphics.IsIGfxEnabled;
                }
            }
        }

        #endregion

        #region Thermal

        /// <summary> Detects whether the lock bit of Thermal Sensor Control register is set </summary>
		[PvtAttribute("/Security/Lock/ThermalSensorControl", "Checks the Policy Lock-Down bit of the TSC (Thermal Sensor Control) register.")]
        public bool IsLockedThermalSensorControl
        {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    // An absent thermal device, one with memory decoding off, or one with no
                    // usable BAR makes this check pass.
                    if (!IsThermalDeviceEnabled())
                    {
                        return true;
                    }

                    // Bit 7 of the dword at TBAR + 0x04, bounded by the byte size.
                    return IsTBARorTBARBRegisterLocked(REG_OFFSET_THERMAL_SENSOR_CONTROL, BIT_OFFSET_THERMAL_SENSOR_CONTROL, REG_SIZE_BYTE);
                }
            }
        }

        /// <summary> Detects whether the lock bit of Thermal Sensor Enable and Lock register is set </summary>
		[PvtAttribute("/Security/Lock/ThermalEnableLock", "Checks the Policy Lock-Down bit of the TSEL (Thermal Sensor Enable and Lock) register.")]
        public bool IsLockedThermalSensorEnableLock
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    if (!IsThermalDeviceEnabled())
                    {
                        return true;
                    }
                    // Bit 7 of the dword at TBAR + 0x08 under the same thermal gate.
                    return IsTBARorTBARBRegisterLocked(REG_OFFSET_THERMAL_SENSOR_ENABLE_LOCK, BIT_OFFSET_THERMAL_SENSOR_ENABLE_LOCK, REG_SIZE_BYTE);
                }
            }
        }

        /// <summary> Detects whether the lock bit of Thermal Sensor SMI Control register is set </summary>
		[PvtAttribute("/Security/Lock/ThermalSensorSMIcontrol", "Checks the Policy Lock-Down bit of the TSMIC (Thermal Sensor SMI Control) register.")]
        public bool IsLockedThermalSensorSMIControl
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    if (!IsThermalDeviceEnabled())
                    {
                        return true;
                    }
                    // Bit 7 of the dword at TBAR + 0x0C under the same thermal gate.
                    return IsTBARorTBARBRegisterLocked(REG_OFFSET_THERMAL_SENSOR_SMI_CONTROL, BIT_OFFSET_THERMAL_SENSOR_SMI_CONTROL, REG_SIZE_BYTE);
                }
            }
        }

        /// <summary> Detects whether the lock bit of Throttle Levels register is set </summary>
		[PvtAttribute("/Security/Lock/ThrottleLevels", "Checks the TT.Lock bit of the TL (Throttle Levels) register.")]
        public bool IsLockedThrottleLevels
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    if (!IsThermalDeviceEnabled())
                    {
                        return true;
                    }
                    // Bit 31 of the dword at TBAR + 0x40 under the same thermal gate.
                    return IsTBARorTBARBRegisterLocked(REG_OFFSET_THROTTLE_LEVELS, BIT_OFFSET_THROTTLE_LEVELS, REG_SIZE_INT);
                }
            }
        }

        /// <summary> Detects whether the lock bit of PHL Control is set </summary>
		[PvtAttribute("/Security/Lock/PHLcontrol", "Checks the PHL Lock bit of the PHLC (PHL Control) register.")]
        public bool IsLockedPHLControl
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    if (!IsThermalDeviceEnabled())
                    {
                        return true;
                    }

                    // Bit 0 of the dword at TBAR + 0x62 under the same thermal gate.
                    return IsTBARorTBARBRegisterLocked(REG_OFFSET_PHL_CONTROL, BIT_OFFSET_PHL_CONTROL);
                }
            }
        }

        #endregion

        #region TCO

        /// <summary> Detects whether the Global SMI enable bit is set </summary>
		[PvtAttribute("/Security/GlobalSMIenable", "Checks the GBL_SMI_EN bit of the SMI_EN (SMI Enable and Control) register.")]
        public bool IsLockedGlobalSMIEnable
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    var pwrM = PowerManagementController.Instance;

                    // A hidden controller fails the check before ABASE is read.
                    if (pwrM.IsPowerManagementControllerHidden)
                    {
                        throw new TestFailureException("Power Management Controller PCIe Device 31, Function 2 is missing or hidden");
                    }

                    // Bit 0 of the byte read from port ABASE + 0x30.
                    return IsAbaseRegisterLocked(REG_OFFSET_GLOBAL_SMI_ENABLE, BIT_OFFSET_GLOBAL_SMI_ENABLE, REG_SIZE_INT);
                }
            }
        }

        /// <summary> Detects whether the TCO SMI enable bit is set </summary>
		[PvtAttribute("/Security/TCOSMIenable", "Checks the TCO_EN bit of the SMI_EN (SMI Enable and Control) register.")]
        public bool IsLockedTCOSMIEnable
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    // No hidden-controller test here; GetAbase still throws on the Cannon and
                    // Comet flags when the controller is hidden.
                    return IsAbaseRegisterLocked(REG_OFFSET_TCOSMI_ENABLE, BIT_OFFSET_TCOSMI_ENABLE);
                }
            }
        }

        /// <summary> Detects whether the lock bit of the TCO SMI control register is set </summary>
		[PvtAttribute("/Security/Lock/TCOSMI", "Checks the TCO_LOCK bit of the TCO1_CNT (TCO1 Control) register.")]
        public bool IsLockedTCOSMILock
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    if (_pch.IsSunrisePointPch || _pch.IsLewisburgPch || _pch.IsKabyPointPch || _pch.IsCannonPointPch || _pch.IsCometPointPch)
                    {
                        // On newer chipsets a disabled TCOBASE passes; when enabled, bit 4 of the
                        // byte at TCOBASE + 9 is tested.
                        return IsTcoBaseEnabled() ? IsTcoBaseRegisterLocked(REG_OFFSET_TCO1_CONTROL_REGISTER + 1, BIT_OFFSET_TCO_LOCK_BIT, REG_SIZE_BYTE) : true;
                    }

                    //LPT and WPT PCH SPECIFIC REGISTERS - use different BDF: PCH specific
                    return IsAbaseRegisterLocked(REG_OFFSET_TCOSMI_LOCK, BIT_OFFSET_TCOSMI_LOCK, REG_SIZE_SHORT);
                }
            }
        }

        #endregion

        #region PFAT

        /// <summary> Detects whether the PFAT Enable Bit is set by BIOS </summary>
        [PvtAttribute("/Security/PFATenabled", "Checks that PFAT os enabled by BIOS.")]
        public bool IsLockedPFATEnabled
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    // Any TestFailureException from IsSupportedPFAT, including the one thrown when
                    // the support bit is clear, is treated as "not supported".
                    bool isSupportedPFAT;
                    try
                    {
                        isSupportedPFAT = IsSupportedPFAT;
                    }
                    catch (TestFailureException)
                    {
                        isSupportedPFAT = false;
                    }

                    if (!isSupportedPFAT)
                    {
                        return true;
                    }
                    //The Enable bit is bit 1 in the MSR 110h
                    return IsMSRLockedPkg(CPU.MSR_0x110_PLAT_FRMW_PROT_CTRL, BIT_OFFSET_PFAT_ENABLED);
                }
            }
        }

        /// <summary> Detects whether the PFAT Lock Bit is set by BIOS </summary>
        [PvtAttribute("/Security/Lock/PFAT", "Checks that the lock bit must be set in the processor 110h MSR, if PFAT is supported.")]
        public bool IsPFATLockBitSet
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {

                    bool isSupportedPFAT;
                    try
                    {
                        // The exception IsSupportedPFAT throws when any package lacks the support
                        // bit is treated as "not supported", so the lock check passes.
                        isSupportedPFAT = IsSupportedPFAT;
                    }
                    catch (TestFailureException)
                    {
                        // CPU is likely Atom
                        isSupportedPFAT = false;
                    }

                    if (!isSupportedPFAT)
                    {
                        return true;
                    }

                    //The Lock bit is bit 0 of the PLAT_FRMW_PROT_CTRL MSR
                    return IsMSRLockedPkg(CPU.MSR_0x110_PLAT_FRMW_PROT_CTRL, BIT_OFFSET_PFAT_LOCK);
                }
            }
        }

        #endregion

        #region SMRR & EMRR Correct Read
        /// <summary> Detects whether processor supports SMRR and whether SMRR read returns all F's</summary>
		[PvtAttribute("/Security/SMRRread", "Checks that if the processor supports SMRR1, a read in the SMRR range will return all F's.")]
        public bool IsSMRRReadCorrect
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    var threads = DetectionEngine.ProcessorModel.GetThreads();
                    // GetSMRRAddress applies the SMRR capability gate and throws when it fails, so
                    // there is no explicit gate here.
                    var baseAddress = GetSMRRAddress(threads[0]);
                    // A 32-bit MMIO read at the masked base must return 0xFFFFFFFF; a base of 0
                    // reads address 0.
                    var memVal = DetectionEngine.Mmio.MMIoRead_32(baseAddress);
                    if (memVal != SMRR_EMRR_CORRECT_READ_OUTPUT)
                    {
                        throw new TestFailureException(string.Format("SMRR base address is 0x{0:X} and value is 0x{1:X}.", baseAddress, memVal));
                    }
                    return true;
                }
            }
        }

        /// <summary> Detects whether processor supports EMRR and whether EMRR read returns all F's</summary>
		[PvtAttribute("/Security/EMRRread", "Checks that if the processor supports EMRR, a read in the EMRR range will return all F's.")]
        public bool IsEMRRReadCorrect
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    var threads = DetectionEngine.ProcessorModel.GetThreads();

                    if (!IsLockedIa32MtrrcapEMRR)
                    {
                        throw new TestFailureException("Processor does not support PRMRR.");
                    }

                    // On these families an exception from the PRMRR enable probe returns true
                    // before any memory read; other families always go on to the read.
                    if (GetCpuIsSkylake() || GetCpuIsKabylake() || GetCpuIsCoffeeLake() || GetCpuIsWhiskeyLake()|| GetCpuIsAmberLake() || GetCpuIsCometLake())
                    {
                        try
                        {
                            IsMSRLockedHt(CPU.MSR_0x1F5_PRMRR, BIT_OFFSET_PRMRR_ENABLE);
                        }
                        catch (Exception)
                        {
                            //CPU supports PRMRR
                            return true;
                        }
                    }

                    // The EMRR base comes from threads[0]; the 32-bit read there must return
                    // 0xFFFFFFFF.
                    var baseAddress = GetEMRRAddress(threads[0]);
                    var memVal = DetectionEngine.Mmio.MMIoRead_32(baseAddress);
                    if (memVal != SMRR_EMRR_CORRECT_READ_OUTPUT)
                    {
                        throw new TestFailureException(string.Format("PRMRR base address is 0x{0:X} and value is 0x{1:X}.", baseAddress, memVal));
                    }
                    return true;
                }
            }
        }

        #endregion

        #region BGSM & BDSM check

        /// <summary> Detects whether the Base of Graphics Stolen Memory (BGSM) is valid</summary>
		[PvtAttribute("/Security/BGSMvalid", "Checks that the BGSM is valid.")]
        public bool IsBGSMValid
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    uint mask;
                    int BIT_POSITION;

                    // CPU.Instance.IsHaswell chooses the bits 9:8 decoding; every other CPU uses
                    // bits 7:6, including families IsBDSMValid treats differently.
                    if (CPU.Instance.IsHaswell)
                    {
                        mask = BIT_MASK_GGC_GGMS_BITS_9_TO_8_HASWELL;
                        BIT_POSITION = ALIGN_GGMS_BITS_TO_REGISTER_HASWELL;
                    }
                    else
                    {
                        mask = BIT_MASK_GGC_GGMS_BITS_7_TO_6_BROADWELL;
                        BIT_POSITION = ALIGN_GGMS_BITS_TO_REGISTER_BROADWELL;
                    }

                    // The 16 bit GGC register
                    var ggc = _pciExCfg.GetPciRegVal16(new BdfEx(0, 0, 0, 0), REG_OFFSET_GGC);
                    var ggms = ggc & mask;

                    if (CPU.Instance.IsHaswell)
                    {
                        // The reserved Haswell encoding returns false rather than throwing.
                        if (ggms == BIT_FIELD_RESERVED_GGC_GGMS_BITS_9_TO_8_HASWELL)
                        {
                            // Reserved value
                            return false;
                        }
                    }
                    else
                    {
                        // Field values 1, 2 and 3 become 2, 4 and 8 (MiB) through 2 << (n - 1); 0
                        // stays 0.
                        ggms = ggms >> 6;
                        if (ggms > 0)
                        {
                            ggms = (uint)(2 << (int)(ggms - 1));
                        }
                    }                    
                    // Haswell: GGC 0x0200 gives ggms 0x200 and 0x200 << 12 = 2 MiB; others:
                    // decoded 8 gives 8 << 20 = 8 MiB.
                    var ggmsBase = ggms << BIT_POSITION;

                    // The BGSM register
                    var bgsmVal = _pciExCfg.GetPciRegVal32(new BdfEx(0, 0, 0, 0), REG_OFFSET_BGSM);
                    var bgsm = bgsmVal & BIT_MASK_31_TO_20;

                    var bdsmVal = _pciExCfg.GetPciRegVal32(new BdfEx(0, 0, 0, 0), REG_OFFSET_BDSM);
                    var bdsm = bdsmVal & BIT_MASK_31_TO_20;

                    // BDSM 0x7B000000 with an 8 MiB GGMS requires BGSM 0x7A800000; the subtraction
                    // is uint and wraps if ggmsBase exceeds bdsm.
                    if (bgsm == bdsm - ggmsBase)
                    {
                        return true;
                    }
                    throw new TestFailureException(string.Format("BGSM value is 0x{0:X}, BDSM value is 0x{1:X}, GGC value is 0x{2:X}.", bgsmVal, bdsmVal, ggc));
                }
            }
        }

        /// <summary> Detects whether the Base of Graphics Stolen Memory (BGSM) is valid</summary>
		[PvtAttribute("/Security/BDSMvalid", "Checks that the BDSM is valid.")]
        public bool IsBDSMValid
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    uint mask;
                    int BIT_POSITION;
                    var haswellVersion = true;

                    // The 16 bit GGC register
                    var ggc = _pciExCfg.GetPciRegVal16(new BdfEx(0, 0, 0, 0), REG_OFFSET_GGC);
                    // Haswell reads GMS from bits 7:3; other CPUs pick between two decodings
                    // according to GGC bits 15:12.
                    if (CPU.Instance.IsHaswell)
                    {
                        mask = BIT_MASK_GGC_GMS_BITS_7_TO_3_HASWELL;
                        BIT_POSITION = ALIGN_GMS_BITS_TO_REGISTER_HASWELL;
                    }
                    else
                    {
                        //Only for Broadwell the Bits are [15:12] for GMS, for other CPUS Bits are [15:8].
                        // Check if the bit [15:12] is set then the 15:12 pattern is valid 

                        haswellVersion = !((ggc & BIT_MASK_12_TO_15) >> 12 == 0xFu);
                        // haswellVersion stays true when bits 15:12 are not all ones, so GGC
                        // 0x0200 takes the 0xFF00 decoding and 0xF100 the 0x0F00 one.
                        if (haswellVersion)
                        {
                            mask = BIT_MASK_GGC_GMS_BITS_15_TO_8_BROADWELL;
                            BIT_POSITION = ALIGN_GMS_BITS_TO_REGISTER_32MB_INC;
                        }
                        else
                        {
                            mask = BIT_MASK_GGC_GMS_BITS_15_TO_12_BROADWELL;
                            BIT_POSITION = ALIGN_GMS_BITS_TO_REGISTER_4MB_INC;
                        }
                    }

                    var gmsVal = ggc & mask;

                    //Reserved Value for Haswell
                    if (CPU.Instance.IsHaswell)
                    {
                        // Haswell only: a field value above 16 returns false rather than throwing.
                        if (gmsVal >> 3 > BIT_FIELD_UPPER_LIMIT_MEMORY_GGC_GMS_HASWELL)
                        {
                            return false;
                        }
                    }
                    // GGC 0x0200 on the 0xFF00 path gives 0x200 << 17 = 64 MiB; GGC 0xF100 on the
                    // 0x0F00 path gives (0x100 + 0x100) << 14 = 8 MiB.
                    var gms = haswellVersion
                        ? gmsVal << BIT_POSITION
                        : (gmsVal + 0x100) << ALIGN_GMS_BITS_TO_REGISTER_4MB_INC;
                    
                    var bdsmVal = _pciExCfg.GetPciRegVal32(new BdfEx(0, 0, 0, 0), REG_OFFSET_BDSM);
                    var bdsm = bdsmVal & BIT_MASK_31_TO_20;
                    var toludVal = _pciExCfg.GetPciRegVal32(new BdfEx(0, 0, 0, 0), REG_OFFSET_TOLUD);
                    var tolud = toludVal & BIT_MASK_31_TO_20;

                    // A stolen size above TOLUD throws here, before the subtraction below could
                    // wrap.
                    if (gms > tolud)
                    {
                        throw new TestFailureException(string.Format("GGC value, 0x{0:X}, is larger than TOLUD value, 0x{1:X}", ggc, toludVal));
                    }

                    // TOLUD 0x80000000 with 64 MiB stolen requires BDSM 0x7C000000.
                    if (bdsm == tolud - gms)
                    {
                        return true;
                    }
                    throw new TestFailureException(string.Format("BDSM value is 0x{0:X}, TOLUD value is 0x{1:X}, GGC value is 0x{2:X}", bdsmVal, toludVal, ggc));
                }
            }
        }

        /// <summary> Detects whether the SMRR and TSEGMB have the same size</summary>
		[PvtAttribute("/Security/SMRRandTSEGsizematch", "Checks that the size of the SMRR MSR and TSEG Memory Base match in KB.")]
        public bool IsSMRRAndTSEGSizeMatching
		 {
            get
            {
                using (var tracer = new Tracer(THIS_MODULE))
                {
                    // SMRR support is gated first, then only SMRR_PHYSMASK needs to be defined,
                    // since the size comes from the mask alone.
                    if (!IsLockedIa32MtrrcapSMRR)
                    {
                        throw new TestFailureException("Processor does not support SMRR.");
                    }

                    // Check to make sure if the MSR is present
                    if (!CPU.Instance.IsMsrDefined(CPU.MSR_0x1F3_SMRR_PHYSMASK))
                    {
                        throw new TestFailureException(string.Format("Platform does not support MSR."));
                    }

                    var threads = DetectionEngine.ProcessorModel.GetThreads();

                    ulong valPhysmask = 0;
                    ulong valTsegBase = 0;
                    ulong valTsegLim = 0;
                    var bdfDevBus0 = new BdfEx();


                    foreach (var thread in threads)
                    {
                        // Values are read once, when the loop meets thread 0 of core 0 of package
                        // 0, with threads[0] as MSR affinity; BGSM is read as the TSEG upper
                        // limit.
                        if (thread.Id == 0x0 && thread.Parent.Id == 0x0 && thread.Parent.Parent.Id == 0x0)
                        {
                            valPhysmask = DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(CPU.MSR_0x1F3_SMRR_PHYSMASK, threads[0]);

                            // SP processors read TSEG base and limit from device 5 function 0 on
                            // stack 0's first bus, at 0xA8 and 0xAC.
                            if (CPU.Instance.IsSkylakeSP || CPU.Instance.IsCascadeLakeSp)
                            {
                                //Skylake-SP
                                var busNList = CPU.Instance.GetCPUBusNList(0x0, 0);
                                if (busNList != null && busNList.Count > 0)
                                {
                                    //BDF : 0x00500
                                    bdfDevBus0 = new BdfEx(0, busNList[0].bus, 5, 0);
                                }
                                valTsegBase = _pciExCfg.GetPciRegVal32(bdfDevBus0, REG_OFFSET_TSEG_MEMORY_BASE_SKYLAKEEP);
                                valTsegLim = _pciExCfg.GetPciRegVal32(bdfDevBus0, REG_OFFSET_BGSM_SKYLAKEEP);
                            }
                            else
                            {
                                valTsegBase = _pciExCfg.GetPciRegVal32(_bdfDefault, REG_OFFSET_TSEG_MEMORY_BASE);
                                valTsegLim = _pciExCfg.GetPciRegVal32(_bdfDefault, REG_OFFSET_BGSM);
                            }
                        }
                    }

                    ulong physmaskSize = 0;
                    // tsegBase holds the SMRR size in KiB: mask 0xFF800800 keeps 0xFF800000, >> 10
                    // gives 0x3FE000, XOR 0x3FFFFC gives 0x1FFC, and + 4 gives 0x2000 = 8192 KiB.
                    // The shift binds tighter than ^, so the XOR applies to the shifted value.
                    var tsegBase = ((valPhysmask & BIT_MASK_SMRR_BASE_ADDR) >> MELCK_BIT_OFFSET ^ 0x3FFFFC) + 0x4;
                    if (CPU.Instance.IsSkylakeSP || CPU.Instance.IsCascadeLakeSp)
                    {
                        // The SP limit is inclusive and is rounded up to the next MiB: 0x7F7FFFFF
                        // | 0xFFFFF + 1 = 0x7F800000; minus TSEG 0x7F000000, each shifted right by
                        // 10, gives 8192 KiB.
                        physmaskSize = (((valTsegLim | 0xFFFFF) + 0x1) >> MELCK_BIT_OFFSET) - ((valTsegBase & BIT_MASK_31_TO_20) >> MELCK_BIT_OFFSET);
                    }
                    else
                    {
                        // Other processors subtract the 1 MiB-aligned TSEG base from BGSM:
                        // 0x7F800000 and 0x7F000000 give 0x1FE000 − 0x1FC000 = 8192 KiB.
                        physmaskSize = ((valTsegLim & BIT_MASK_31_TO_20) >> MELCK_BIT_OFFSET) - ((valTsegBase & BIT_MASK_31_TO_20) >> MELCK_BIT_OFFSET);
                    }

                    if (tsegBase != physmaskSize)
                    {
                        throw new TestFailureException(string.Format("SMRR size in KB is {0}, but TSEG size in KB is {1}.", tsegBase, physmaskSize));
                    }

                    return true;
                }
            }
        }
        #endregion

        #region PchPCR

        /// <summary> Detects whether all Private Config Registers for DMI target port are locked </summary>
		[PvtAttribute("/Security/PchPcr/DMI/BILD", "Checks the BIOS Interface Lock-Down bit of PCR for DMI target port.")]
        public bool IsPchPcrForDMIPortLocked
        {
            get
            {
                try
                {
                    // A false result from the validator is returned unchanged; any exception,
                    // DetectionException included, becomes TestFailureException with only its
                    // message kept.
                    var pchPcrValidator = new PchPcrValidator();
                    return pchPcrValidator.CheckPchPrivateConfigRegisterBit(Common.PCRDeviceType.DMI);
                }
                catch (Exception ex)
                {
                    throw new TestFailureException(ex.Message);
                }
            }
        }

        /// <summary> Detects whether all Private Config Registers for RTC target port are locked </summary>
		[PvtAttribute("/Security/PchPcr/RTC/BILD", "Checks the BIOS Interface Lock-Down bit of PCR for RTC target port.")]
        public bool IsPchPcrForRTCPortLocked
		{
            get
            {
                try
                {
                    // Same delegation for the RTC port.
                    var pchPcrValidator = new PchPcrValidator();
                    return pchPcrValidator.CheckPchPrivateConfigRegisterBit(Common.PCRDeviceType.RTC);
                }
                catch (Exception ex)
                {
                    throw new TestFailureException(ex.Message);
                }
            }
        }

        /// <summary> Detects whether all Private Config Registers for SPI target port are locked </summary>
        [PvtAttribute("/Security/PchPcr/SPI/SoftwareSequencingEnable", "Checks the SPI flash Software Sequencing is disabled by verifying that the enable bit is clear (0)")]
        public bool IsSoftwareSequencingEnable
		 {
            get
            {
                try
                {
                    // Same delegation for the SPI port.
                    var pchPcrValidator = new PchPcrValidator();
                    return pchPcrValidator.CheckPchPrivateConfigRegisterBit(Common.PCRDeviceType.SPI);
                }
                catch (Exception ex)
                {
                    throw new TestFailureException(ex.Message);
                }
            }
        }
        #endregion

        #region Debug Features Disabled

        /// <summary> Detects if bit 0 (Enable bit) in the IA32_DEBUG_INTERFACE MSR (C80h) is enabled </summary>
        [PvtAttribute("/Security/DebugFeaturesDisabled", "Checks if bit 0 (Enable bit) in the IA32_DEBUG_INTERFACE MSR (C80h) is enabled")]
        public bool IsDebugFeaturesEnabled
		{
            get // (Not enabled, FALSE)
            {
                try
                {
                    // Passes when the MSR is undefined or bit 0 is clear on every package; a set
                    // bit throws with the raw value, and every exception, read errors included,
                    // ends as TestFailureException.
                    if (CPU.Instance.IsMsrDefined(CPU.MSR_0xC80_IA32_DEBUG_INTERFACE))
                    {
                        var packages = DetectionEngine.ProcessorModel.GetCPUs();
                        var msr = CPU.MSR_0xC80_IA32_DEBUG_INTERFACE;
                    foreach (var package in packages)
                    {
                            if (IsMSRLocked(msr, IA32_DEBUG_INTERFACE_ENABLE, package))
                        {
                                var data = GetMSR(msr, package);
                                throw new TestFailureException(string.Format("Package: {0} MSR {1:X}h is 0x{2:X}.", package.Id, msr, data));
                            }
                        }
                    }
                    return true; // Fuse is not defined, default value is not enabled
                }
                catch (Exception ex)
                {
                    throw new TestFailureException(ex.Message);
                }

            }
        }

        #endregion

        #region Debug Interface MSR Locked

        /// <summary> Detects if bit 30 (Lock bit) in the IA32_DEBUG_INTERFACE MSR (C80h) is locked </summary>
        [PvtAttribute("/Security/DebugInterfaceMsrLocked", "Checks if bit 30 (Lock bit) in the IA32_DEBUG_INTERFACE MSR (C80h) is locked")]
        public bool IsDebugInterfaceMsrLocked
		{
            get // (Enable Bit Locked, TRUE)
            {
                try
                {
                    // When the MSR is defined, bit 30 must be set on every package; an undefined
                    // MSR passes.
                    if (CPU.Instance.IsMsrDefined(CPU.MSR_0xC80_IA32_DEBUG_INTERFACE))
                    {
                        return IsMSRLockedPkg(CPU.MSR_0xC80_IA32_DEBUG_INTERFACE, IA32_DEBUG_INTERFACE_LOCK);
                    }
                    return true;  // Fuse is not defined, default is not locked
                }
                catch (Exception ex)
                {
                    throw new TestFailureException(ex.Message);
                }

            }
        }

        #endregion

        #region Boot Guard Enablement

        /// <summary> Detects if bit 6 (Boot Guard Enabled bit) in the BOOT_GUARD_SACM_INFO MSR (13Ah) is enabled</summary>
        [PvtAttribute("/Security/BootGuardEnabled", "Checks if bit 6 (Verified Boot bit) in the BOOT_GUARD_SACM_INFO MSR (13Ah) is enabled")]
        public bool IsBootGuardEnabled
		 {
            get // (Enabled, TRUE)
            {
                try
                {
                    // When the MSR is defined, bit 6 must be set on every package; an undefined
                    // MSR passes.
                    if (CPU.Instance.IsMsrDefined(CPU.MSR_0x13A_BOOT_GUARD_SACM_INFO))
                    {
                        var packages = DetectionEngine.ProcessorModel.GetCPUs();
                        var msr = CPU.MSR_0x13A_BOOT_GUARD_SACM_INFO;
                    foreach (var package in packages)
                    {
                            if (!IsMSRLocked(msr, BIT_OFFSET_BOOT_GUARD_ENABLE, package))
                        {
                                var data = GetMSR(msr, package);
                                throw new TestFailureException(string.Format("Package: {0} MSR {1:X}h is 0x{2:X}.", package.Id, msr, data));
                            }
                        }
                    }
                    return true; // Fuse is not defined, default value is enabled
                }
                catch (Exception ex)
                {
                    throw new TestFailureException(ex.Message);
                }

            }
        }

        #endregion

        #region Hardware Debug Features BIOS Lock

        #region Inbound Configuration - Dis Enable

        /// <summary> Property verifies that INBOUND_CONFIGURATION_ENABLE bit is set to 0 for all PCie ports </summary>
        [PvtAttribute("/Security/INBOUND_CONFIG_ENABLE_BUS0", "Verify that INBOUND_CONFIGURATION_ENABLE bit is set to 0 for all PCIe ports")]
        public bool IsInboundConfigEnableBus0Set
		{
            get
            {
                try
                {
                    var packages = DetectionEngine.ProcessorModel.GetCPUs();
                    // new ushort[1] holds a single zero, so only device 0 is examined on each
                    // package's stack-0 bus.
                    return VerifyConfigEnableBit(packages, 0, new ushort[1], "INBOUND_CONFIGURATION_ENABLE");
                }
                catch (Exception ex)
                {
                    throw new TestFailureException(ex.Message);
                }
            }
        }

        /// <summary> Property verifies that INBOUND_CONFIGURATION_ENABLE bit is set to 0 for all PCie ports </summary>
        [PvtAttribute("/Security/INBOUND_CONFIG_ENABLE_BUS1", "Verify that INBOUND_CONFIGURATION_ENABLE bit is set to 0 for all PCIe ports")]
        public bool IsInboundConfigEnableBus1Set
		 {
            get
            {
                try
                {
                    var packages = DetectionEngine.ProcessorModel.GetCPUs();
                    // Devices 0 to 3 on each package's stack-1 bus, examined only when their
                    // command bits 0 to 2 are not all clear.
                    return VerifyConfigEnableBit(packages, 1, new ushort[] { 0, 1, 2, 3 }, "INBOUND_CONFIGURATION_ENABLE");
                }
                catch (Exception ex)
                {
                    throw new TestFailureException(ex.Message);
                }
            }
        }

        /// <summary> Property verifies that INBOUND_CONFIGURATION_ENABLE bit is set to 0 for all PCie ports </summary>
        [PvtAttribute("/Security/INBOUND_CONFIG_ENABLE_BUS2", "Verify that INBOUND_CONFIGURATION_ENABLE bit is set to 0 for all PCIe ports")]
        public bool IsInboundConfigEnableBus2Set
		{
            get
            {
                try
                {
                    var packages = DetectionEngine.ProcessorModel.GetCPUs();
                    // Devices 0 to 3 on stack 2, under the same command-register condition.
                    return VerifyConfigEnableBit(packages, 2, new ushort[] { 0, 1, 2, 3 }, "INBOUND_CONFIGURATION_ENABLE");
                }
                catch (Exception ex)
                {
                    throw new TestFailureException(ex.Message);
                }
            }
        }

        /// <summary> Property verifies that INBOUND_CONFIGURATION_ENABLE bit is set to 0 for all PCie ports </summary>
        [PvtAttribute("/Security/INBOUND_CONFIG_ENABLE_BUS3", "Verify that INBOUND_CONFIGURATION_ENABLE bit is set to 0 for all PCIe ports")]
        public bool IsInboundConfigEnableBus3Set
		 {
            get
            {
                try
                {
                    var packages = DetectionEngine.ProcessorModel.GetCPUs();
                    // Devices 0 to 3 on stack 3, under the same command-register condition.
                    return VerifyConfigEnableBit(packages, 3, new ushort[] { 0, 1, 2, 3 }, "INBOUND_CONFIGURATION_ENABLE");
                }
                catch (Exception ex)
                {
                    throw new TestFailureException(ex.Message);
                }
            }
        }
        #endregion

        #region Error Injection - Dis Enable
        /// <summary> Property verifies that ERRINJDIS bit is set to 1 </summary>
        [PvtAttribute("/Security/ERRINJDIS_BUS0", "Verify that ERRINJDIS bit is set to 1 ")]
        public bool IsErrorInjectionBitDisabled0Set
		{
            get
            {
                try
                {
                    var packages = DetectionEngine.ProcessorModel.GetCPUs();
                    // Device 0 on stack 0; bit 0 of dword 0x1D8 must be set.
                    return VerifyConfigEnableBit(packages, 0, new ushort[1], "ERRINJDIS");
                }
                catch (Exception ex)
                {
                    throw new TestFailureException(ex.Message);
                }
            }
        }

        /// <summary> Property verifies that ERRINJDIS bit is set to 1 </summary>
        [PvtAttribute("/Security/ERRINJDIS_BUS1", "Verify that ERRINJDIS bit is set to 1 ")]
        public bool IsErrorInjectionBitDisabled1Set
		{
            get
            {
                try
                {
                    var packages = DetectionEngine.ProcessorModel.GetCPUs();
                    // Devices 0 to 3 on stack 1, bit 0 of dword 0x1D8.
                    return VerifyConfigEnableBit(packages, 1, new ushort[] { 0, 1, 2, 3 }, "ERRINJDIS");
                }
                catch (Exception ex)
                {
                    throw new TestFailureException(ex.Message);
                }
            }
        }

        /// <summary> Property verifies that ERRINJDIS bit is set to 1 </summary>
        [PvtAttribute("/Security/ERRINJDIS_BUS2", "Verify that ERRINJDIS bit is set to 1 ")]
        public bool IsErrorInjectionBitDisabled2Set
		 {
            get
            {
                try
                {
                    var packages = DetectionEngine.ProcessorModel.GetCPUs();
                    // Devices 0 to 3 on stack 2, bit 0 of dword 0x1D8.
                    return VerifyConfigEnableBit(packages, 2, new ushort[] { 0, 1, 2, 3 }, "ERRINJDIS");
                }
                catch (Exception ex)
                {
                    throw new TestFailureException(ex.Message);
                }
            }
        }

        /// <summary> Property verifies that ERRINJDIS bit is set to 1 </summary>
        [PvtAttribute("/Security/ERRINJDIS_BUS3", "Verify that ERRINJDIS bit is set to 1 ")]
        public bool IsErrorInjectionBitDisabled3Set
		{
            get
            {
                try
                {
                    var packages = DetectionEngine.ProcessorModel.GetCPUs();
                    // Devices 0 to 3 on stack 3, bit 0 of dword 0x1D8.
                    return VerifyConfigEnableBit(packages, 3, new ushort[] { 0, 1, 2, 3 }, "ERRINJDIS");
                }
                catch (Exception ex)
                {
                    throw new TestFailureException(ex.Message);
                }
            }
        }
        #endregion

        #region VT-d control register locks
        /// <summary> Property verifies that Lockvtd bit is set by BIOS to 1 </summary>
        [PvtAttribute("/Security/VTdLock", "Verifies that Lockvtd bit is set by BIOS to 1")]
        public bool IsVtdControlRegisterSet
		{
            get
            {
                try
                {
                    var packages = DetectionEngine.ProcessorModel.GetCPUs();
                    foreach (var package in packages)
                    {
                        // Each package's stack-0 bus, device 5 function 0: bit 15 of dword 0x184
                        // must be set. Packages with no bus list are skipped, and with none
                        // checked the property still returns true.
                        var busN = CPU.Instance.GetCPUBusNList(package.Id, 0);
                        if (busN != null && busN.Count > 0)
                        {
                            //BDF: Segment / Package Id, Bus / Inst Id, Device / Bus, Function / 0 
                            var pciBDF = new BdfEx(busN[0].bus, 5, 0);
                            var data = _pciExCfg.GetPciRegVal32(pciBDF, 0x184);
                            var BitOffset = 15;

                            if (!IsRegBitLocked(data, BitOffset, REG_SIZE_INT))
                            {
                                throw new TestFailureException(string.Format("Failed on Package: {0} Bus: {1} Device: {2} Function {3}", package.Id, busN[0].bus, 5, 0));
                            }
                        }
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    throw new TestFailureException(ex.Message);
                }
            }
        }
        #endregion

        #region DMI RC Bar register
        /// <summary> Property verifies that DMIRCBAREN register bit is set by BIOS to 0 </summary>
        [PvtAttribute("/Security/DMIRCBARenabled", "Verifies that DMIRCBAREN bit is set by BIOS to 0")]
        public bool IsDmiRcbaRegisterSet
		{
            get
            {
                try
                {
                    var packages = DetectionEngine.ProcessorModel.GetCPUs();
                    foreach (var package in packages)
                    {
                        // Only the package whose Id equals 0x0 is examined; bit 0 of the 64-bit
                        // read at 0x50 on device 0 function 0 must be clear, and otherwise the
                        // property returns true.
                        if (package.Id.Equals(0x0))
                        {
                            var busN = CPU.Instance.GetCPUBusNList(package.Id, 0);
                            if (busN != null && busN.Count > 0)
                            {
                                //BDF: Segment / Package Id, Bus / Inst Id, Device / Bus, Function / 0 

                                var pciBDF = new BdfEx(busN[0].bus, 0, 0);
                                var data = _pciExCfg.GetPciRegVal64(pciBDF, 0x50);
                                var BitOffset = 0;
                                if (IsRegBitLocked(data, BitOffset, REG_SIZE_INT))
                                {
                                    throw new TestFailureException(string.Format("Failed on Package: {0} Bus: {1} Device: {2} Function {3}", package.Id, busN[0].bus, 0, 0));
                                }
                            }
                        }
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    throw new TestFailureException(ex.Message);
                }
            }
        }

        #endregion

        #endregion
    }
}
