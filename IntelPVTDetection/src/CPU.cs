/*
 * Reports processor and host-bridge characteristics by reading CPUID through
 * DetectionEngine.CpuIdApi, model-specific registers through DetectionEngine.Msr, PCI
 * configuration space through the injected IPciExpressCfg and memory-mapped registers through
 * DetectionEngine.Mmio. A single lazily created CPU instance exposes PvtAttribute-tagged
 * properties. Most queries exist twice: once without processor affinity, and once taking an
 * ILogicalProcessor, which the nested package, core and thread detectors call for their own
 * processor. Family predicates such as IsSkylake re-read the CPUID signature on every access and
 * gate which MSRs may be read (IsMsrDefined), which register layout is used for MCHBAR, ECC and
 * memory type, and which server bus lists are consulted. Model tokens come from running every
 * brand-string regex and allowing at most one to match. Cache sizes come from CPUID leaf 4, with
 * leaf 2 as a fallback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Common.Interfaces;
using Intel.PVT.Detection.Chuck;
using Intel.PVT.Detection.Driver.DriverLib;
using Intel.PVT.Detection.Platform.PlatformLib;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Detection.Resources;

namespace Intel.PVT.Detection
{
	/// <summary>
	/// This class contains all of the logic for determining CPU characteristics.
	/// </summary>
	public class CPU : ICpu
	{
		/// <summary>
		/// Category string that every Tracer and Logger.Write call in this class passes, so all log
		/// entries written here are grouped under one module name.
		/// </summary>
		private const string THIS_MODULE = "CPU";

		private const string HYPER_V_REGISTRY_PATH = @"SOFTWARE\Microsoft\ServerManager\BestPractices\20";

		private const string HYPER_V_SERVICE = "vmms";
		private const string GENUINE_INTEL = "GenuineIntel";

		private const string SGX_PNP = "INT0E0C";

		/// <summary>
		/// Field masks for the signature in the A register of the Type query: stepping is bits 3:0,
		/// model 7:4, family 11:8 and type 13:12, and EXTENDEDMASK takes the whole upper half
		/// 31:16. Example: A = 0x000906EA gives stepping 0xA, model 0xE, family 6, type 0 and
		/// extended 0x0009.
		/// </summary>
		private const uint FAMILY_MASK = 0xF00;
		private const int FAMILY_SHIFT = 8;
		private const uint TYPE_MASK = 0x3000;
		private const int TYPE_SHIFT = 12;
		private const uint MODEL_MASK = 0xF0;
		private const int MODEL_SHIFT = 4;
		private const uint STEPPING_MASK = 0xF;
		private const uint EXTENDEDMASK = 0xFFFF0000;
		private const int EXTENDED_SHIFT = 16;
		/// <summary>
		/// VTX_MASK and LT_MASK test bits 5 and 6 of the C register of the same query, the VMX and
		/// SMX feature flags.
		/// </summary>
		private const uint VTX_MASK = 0x20;
		private const uint LT_MASK = 0x40;

		private const ushort MIN_PAW = 0xFFFF;

		/// <summary>
		/// Address masks applied to raw BAR values. MCHBAR keeps bits 38:15 (32 KB alignment),
		/// GFXVTBAR and VTDPVC0BAR keep bits 38:12 (4 KB), and VTBAR keeps bits 31:13 (8 KB). Every
		/// mask clears the enable flag in bit 0.
		/// </summary>
		private const ulong BITMASK_MCHBAR_ADDR = 0x7FFFFF8000;
		private const ulong BITMASK_GFXVTBAR_ADDR = 0x7FFFFFF000;
		private const ulong BITMASK_VTDPVC0BAR_ADDR = 0x7FFFFFF000;
		private const ulong BITMASK_VTBAR_ADDR = 0xFFFFE000;

		/// <summary>
		/// Device numbers and register offsets used by GetVTBAR, GetVTISOCHCTR and GetCpuUncoreBus
		/// on a caller-supplied segment and bus; all three read function 0, and the uncore bus byte
		/// itself is read at offset 0x109.
		/// </summary>
		private const byte VTBAR_DEVICE = 5;
		private const uint VTBAR_OFFSET = 0x180;
		private const uint VTISOCHCTR_OFFSET = 0x188;
		private const byte VTISOCHCTR_DEVICE = 5;
		private const byte CPUBUSNO_DEVICE = 5;

		/// <summary>
		/// Signatures compared by the family predicates. Four-hex-digit values are the A register
		/// shifted right by 4 (stepping dropped) and are compared with CpuidTMF. Five-digit values
		/// such as 0x50654 keep the stepping and are compared with CpuidEAX. Some names share a
		/// value, so more than one predicate can be true for the same processor.
		/// </summary>
		internal const uint CPUID_EAX_ClarksField_LynnField = 0x2065;
		internal const uint CPUID_EAX_ClarkdaleArrandale = 0x106E;
		internal const uint CPUID_EAX_JAKETOWN = 0x206D;
		internal const uint CPUID_EAX_SANDYBRIDGE = 0x206A;
		internal const uint CPUID_EAX_IVYBRIDGE = 0x306A;
		internal const uint CPUID_EAX_HASWELL = 0x306C;
		internal const uint CPUID_EAX_BROADWELL = 0x306D;
		internal const uint CPUID_TMF_SKYLAKE_U_Y = 0x406E;
		internal const uint CPUID_TMF_SKYLAKE_H_S = 0x506E;
		internal const uint CPUID_TMF_KABYLAKE_U_Y = 0x806E;
		internal const uint CPUID_EAX_KABYLAKE_H_S = 0x906E9;
		internal const uint CPUID_EAX_KABYLAKE_G = 0x906E9;
		internal const uint CPUID_EAX_BAYTRAILT = 0x3067;
		internal const uint CPUID_EAX_IVYTOWN = 0x306E;
		internal const uint CPUID_EAX_HASWELL_ULT = 0x4065;
		internal const uint CPUID_EAX_HASWELL_CRW = 0x4066;
		internal const uint CPUID_EAX_BROADWELL_HALO = 0x4067;
		internal const uint CPUID_EAX_HASWELL_EP = 0x306F;
		internal const uint CPUID_EAX_BROADWELL_EP = 0x406F;
		internal const uint CPUID_TMF_COFFEELAKE_DT = 0x906E;
		internal const uint CPUID_EAX_COFFEELAKE_U = 0x806EA;
		internal const uint CPUID_EAX_SKYLAKE_EP = 0x50654;
		internal const uint CPUID_TMF_CASCADELAKE_SP = 0x5065;
		internal const uint CPUID_EAX_BASINFALLS = 0x50652;
		internal const uint CPUID_TMF_WHISKEYLAKE_U = 0x806E;
		internal const uint CPUID_TMF_AMBERLAKE_Y = 0x806E;
		internal const uint CPUID_TMF_COMETLAKE_DT = 0xA065;
		internal const uint CPUID_TMF_COMETLAKE_U = 0xA066;
		internal const uint CPUID_EAX_COMETLAKE_U = 0x806EC;
		internal const uint CPUID_EAX_COMETLAKE_H = 0x906ED;

		/// <summary>
		/// MCHBAR is a 64-bit register at offset 0x48 of host bridge 0:0.0; GFXVTBAR and VTDPVC0BAR
		/// sit at these offsets inside the MCHBAR window. ARRANDALE_DEVICE_ID is compared with the
		/// host bridge device ID by GetECCEnabledArrandale and IsIronLakeMCH.
		/// </summary>
		private const uint PCI_OFFSET_MCHBAR = 0x48;
		private const uint MCHBAR_OFFSET_GFXVTBAR = 0x5400;
		private const uint MCHBAR_OFFSET_VTDPVC0BAR = 0x5410;
		private const int ARRANDALE_DEVICE_ID = 0x44;

		/// <summary>
		/// USB controller constants. They hold the class, subclass and programming interfaces
		/// passed to the PCI enumerator, and the capability pointer fields of HCCPARAMS (bits 31:16
		/// for xHCI, bits 15:8 for EHCI). They also hold the next-pointer byte mask of an xHCI
		/// extended capability and the BAR and register offsets handed to getHccParams.
		/// </summary>
		private const uint XHCI_HCCPARAMS_OFFSET = 0x10;
		private const uint OFFSET_XHCI_XECP = 0xFFFF0000;
		private const int LEGACY_EMULATION_DEVICE_CLASS = 0x0c;
		private const int LEGACY_EMULATION_SUBCLASS = 0x03;
		private const int LEGACY_EMULATION_PROGIF = 0x20;
		private const int LEGACY_XHCI_EMULATION_PROGIF = 0x30;
		private const uint CAPID_NEXT_PTR_MASK = 0xFF00;
		private const uint OFFSET_EHCI_EECP = 0xFF00;
		private const uint USBBASE_BAR_OFFSET = 0x10;
		private const uint HCCPARAMS_OFFSET = 0x08;

		/// <summary>
		/// Selects bits 52:50 of IA32_PLATFORM_ID; MatchEighthGen shifts the masked value down by
		/// 50 before comparing it.
		/// </summary>
		private const ulong BITMASK_PLATFORM_ID_BITS = 0x001C000000000000;

		/// <summary>
		/// Searched for in the first dot-separated part of BIOS.Instance.Type0BIOSVersion by
		/// IsKabyLakeX.
		/// </summary>
		private const string KABYLAKE_X_BIOS_STRING = "BSFSXDR1";

		public const ushort INTEL_VENDORID = 0x8086;

		private const byte PCIDEVICE_IGFX = 2;

		/// <summary>
		/// MSR addresses. IsMsrDefined decides for each address whether the current family is
		/// expected to implement it before any read is attempted. MSR_0x1F5_PRMRR and
		/// MSR_0x1F5_EMRR_PHYSMASK are the same address, so both take the EMRR branch there.
		/// </summary>
		public static readonly uint MSR_0x601_PP0_CURRENT_CONFIG = 0x601;
		public static readonly uint MSR_0x602_PP1_CURRENT_CONFIG = 0x602;
		public static readonly uint MSR_0x638_PP0_POWER_LIMIT = 0x638;
		public static readonly uint MSR_0x640_PP1_POWER_LIMIT = 0x640;
		public static readonly uint MSR_0x610_PACKAGE_POWER_LIMIT = 0x610;
		public static readonly uint MSR_0x4E_PPIN_CTL = 0x4E;
		public static readonly uint MSR_0xE2h_PKG_CST_CONFIG_CONTROL = 0xE2;
		public static readonly uint MSR_0x194_FLEX_RATIO = 0x194;
		public static readonly uint MSR_0x1AA_MISC_PWR_MGMT = 0x1AA;
		public static readonly uint MSR_0x1FC_MSR_POWER_CTL = 0x1FC;
		public static readonly uint MSR_0x2E7_LT_CONTROL_STATUS = 0x2E7;
		public static readonly uint MSR_0x8B_IA32_BIOS_SIGN_ID = 0x8B;
		public static readonly uint MSR_0x17_IA32_PLATFORM_ID = 0x17;
		public static readonly uint MSR_0x3A_IA32_FEATURE_CONTROL = 0x3A;
		public static readonly uint MSR_0xCE_PLATFORM_INFO = 0xCE;
		public static readonly uint MSR_0x2C = 0x2C;
		public static readonly uint MSR_0xCD_FSB_CLOCK_STS = 0xCD;
		public static readonly uint MSR_0xFE_IA32_MTRRCAP = 0xFE;
		public static readonly uint MSR_0x110_PLAT_FRMW_PROT_CTRL = 0x110;
		public static readonly uint MSR_0x13C_FEATURE_CONFIG = 0x13C;
		public static readonly uint MSR_0x1F2_SMRR_PHYSBASE = 0x1F2;
		public static readonly uint MSR_0x1F3_SMRR_PHYSMASK = 0x1F3;
		public static readonly uint MSR_0x1F4_EMRR_PHYSBASE = 0x1F4;
		public static readonly uint MSR_0x1F5_PRMRR = 0x1F5;
		public static readonly uint MSR_0x1F5_EMRR_PHYSMASK = 0x1F5;
		public static readonly uint MSR_0x2F4_UNCORE_EMRR_BASE = 0x2F4;
		public static readonly uint MSR_0x2F5_UNCORE_EMRR_MASK = 0x2F5;
		public static readonly uint MSR_0x4E0_SMM_FEATURE_CONTROL = 0x4E0;
		public static readonly uint MSR_0x1B_IA32_APIC_BASE = 0x1B;
		public static readonly uint MSR_0xC80_IA32_DEBUG_INTERFACE = 0xC80;
		public static readonly uint MSR_0x13A_BOOT_GUARD_SACM_INFO = 0x13A;

		/// <summary>
		/// Lock for the double-checked creation in Instance. _instance is volatile, so a thread
		/// that sees it non-null also sees the finished constructor's writes.
		/// </summary>
		private static object syncRoot = new Object();
		private static volatile CPU _instance = null;

		/// <summary>
		/// The highest microcode version seen across the threads
		/// </summary>
		private ulong _maxUcodeVersion = 0;

		/// <summary>
		/// Starts at UInt64.MaxValue so that the first SetUcodeInfo call always lowers it. Like
		/// _maxUcodeVersion it is never reset, so both hold the extremes over every microcode read
		/// this instance has made, not just the latest pass.
		/// </summary>
		private ulong _minUcodeVersion = UInt64.MaxValue;

		/// <summary>
		/// The PCI-Express configuration object.  We get this from DetectionEngine.
		/// </summary>
		private readonly IPciExpressCfg _pciExCfg;
		/// <summary>
		/// The PCI-Express enumerator object. We get this from DetectionEngine.
		/// </summary>
		private readonly IPciExEnumerator _pciEnumerator;

		/// <summary>
		/// The Processor Model
		/// </summary>
		private readonly IProcessorModel _procModel = DetectionEngine.ProcessorModel;

		#region Constructors & Static Props

		/// <summary>
		/// Hide constructor and return an instance (the Singleton pattern)
		/// </summary>
		private CPU()
		{
			// All three dependencies are taken from DetectionEngine, so DetectionEngine must be
			// set up before the first Instance access.
			_pciExCfg = DetectionEngine.PciExpressCfg;
			_pciEnumerator = DetectionEngine.PciExEnumerator;
			_procModel = DetectionEngine.ProcessorModel;

			// Builds the core and package detector arrays immediately, because PackageCount and
			// CoreCount read those fields directly rather than through their lazy getters.
			InitializeCpuObjectModel(_procModel, this);
		}

		/// <summary>
		/// Constructor needed by the MockServer
		/// </summary>
		internal CPU(IProcessorModel mockProcModel, IPciExpressCfg mockCfg)
		{
			// This constructor leaves _pciEnumerator unset. On such an instance, members that
			// enumerate PCI devices (LvmmPresent, GetCpuUncoreBusList, GetCPUBusNList, the USB
			// scans) have no enumerator to use.
			_pciExCfg = mockCfg;
			_procModel = mockProcModel;

			InitializeCpuObjectModel(mockProcModel, this);
		}

		/// <summary>
		/// Initializes the cpu object model.
		/// </summary>
		/// <param name="procModel">The proc model.</param>
		/// <param name="self">The self.</param>
		private static void InitializeCpuObjectModel(IProcessorModel procModel, CPU self)
		{
			// Initialize object model
			self._cpuCores = CpuCoreDetector.MakeCoreDetectors(procModel.GetCores(), self);
			CpuThreadDetector.MakeThreadDetectors(procModel.GetThreads(), self);
			self._cpuPackages = CpuPackageDetector.MakePackageDetectors(procModel.GetCPUs(), self);
		}

		/// <summary>
		/// Gets the CPU Instance
		/// </summary>
		public static CPU Instance
		{
			get
			{
				// Double-checked locking. The unlocked test skips the lock once the instance
				// exists. The second test inside the lock stops two threads that both saw null
				// from each constructing an instance.
				if (_instance == null)
				{
					lock (syncRoot)
					{
						if (_instance == null)
						{
							_instance = new CPU();
						}
					}
				}

				return _instance;
			}
		}
		#endregion

		#region Publicly Exposed Properties (defines the CPU object model)
		// ReSharper disable UnusedMember.Global
		// ReSharper disable ReturnTypeCanBeEnumerable.Global

		private CpuPackageDetector[] _cpuPackages;

		/// <summary>
		/// Array of cpuPackageDetectors
		/// </summary>
		[PvtAttribute("/CPU/Packages", "Returns a list of Packages", Countable = true)]
		public CpuPackageDetector[] CpuPackages
		{
			// Rebuilds the array only when the field is null, which happens when
			// MakePackageDetectors got a null list. A non-null array is reused even if the
			// processor model changes afterwards.
			get { return _cpuPackages ?? (_cpuPackages = CpuPackageDetector.MakePackageDetectors(_procModel.GetCPUs(), this)); }
		}

		/// <summary>
		/// Count of Sockets
		/// </summary>
		[PvtAttribute("/CPU/Packages/Count", "Returns number of Packages on platform")]
		public ulong PackageCount
		{
			// Reads the field directly instead of going through CpuPackages, so it depends on the
			// constructor having produced a non-null array.
			get { return (ulong)_cpuPackages.Length; }
		}

		private CpuCoreDetector[] _cpuCores;

		/// <summary>
		/// Array of CpuCoreDetectors
		/// </summary>
		[PvtAttribute("/CPU/Cores", "Returns a list of Cores", Countable = true)]
		public CpuCoreDetector[] CpuCores
		{
			get { return _cpuCores ?? (_cpuCores = CpuCoreDetector.MakeCoreDetectors(_procModel.GetCores(), this)); }
		}

		/// <summary>
		/// Count of Cores
		/// </summary>
		[PvtAttribute("/CPU/Cores/Count", "Returns number of Cores on platform")]
		public ulong CoreCount
		{
			// Same direct field read as PackageCount, with the same dependence on construction.
			get { return (ulong)_cpuCores.Length; }
		}

		/// <summary> 
		/// The CPU Brand String 
		/// </summary> 
		[PvtAttribute("/CPU/BrandString", "Returns the CPU brand string")]
		public string BrandString
		{
			get
			{
				using (new Tracer(THIS_MODULE))
				{
					return GetBrandStr();
				}
			}
		}

		/// <summary>
		/// Gets the brand string for a specified logical CPU.
		/// </summary>
		/// <param name="lp">Specified logical CPU to get the brandstring of</param>
		/// <returns></returns>
		public string GetBrandString(ILogicalProcessor lp)
		{
			// Same three brand-string leaves as BrandString, but each query is run with affinity
			// to lp.
			return GetBrandStr(lp);
		}

		/// <summary>
		/// Whether or not the reported CPU is a Genuine Intel CPU.
		/// </summary>
		[PvtAttribute("/CPU/GenuineIntel", "Determines whether the CPU is a genuine Intel product")]
		public bool GenuineIntel
		{
			get
			{
				using (new Tracer(THIS_MODULE))
				{
					StringBuilder vendorStringBuilder = new StringBuilder();
					// Leaf 0 spells the vendor across B, D and C in that order. The substrings
					// take the four-character blocks at offsets 4, 12 and 8 of the query's string
					// form in that order. Substring throws if that form is shorter than 16
					// characters.
					var cpuIdStr = DetectionEngine.CpuIdApi.GetCpuId(CpuQueryType.ZeroCall).ToString();

					vendorStringBuilder.Append(cpuIdStr.Substring(4, 4));
					vendorStringBuilder.Append(cpuIdStr.Substring(12, 4));
					vendorStringBuilder.Append(cpuIdStr.Substring(8, 4));

					// Ordinal, case-sensitive comparison of the 12 assembled characters with
					// GENUINE_INTEL; any other vendor text gives false.
					return (String.CompareOrdinal(vendorStringBuilder.ToString(), CPU.GENUINE_INTEL) == 0);
				}
			}
		}

		/// <summary> 
		/// Checks if the CPU is Vtx Capable 
		/// </summary>
		/// <returns><b>true</b> if the CPU is Vtx Capable</returns>
		[PvtAttribute("/CPU/VTXCapable", "Determines whether the CPU is VTx capable")]
		public bool VtxCapable
		{
			get
			{
				using (new Tracer(THIS_MODULE))
				{
					return GetVTxCapable();
				}
			}
		}

		/// <summary> 
		/// Checks if the CPU is LT Capable 
		/// </summary>
		/// <returns><b>true</b> if the CPU is LT Capable</returns>
		[PvtAttribute("/CPU/LT", "Determines if CPU is LT capable")]
		public bool LT
		{
			get
			{
				using (new Tracer(THIS_MODULE))
				{
					return GetLtCapable();
				}
			}
		}

		/// <summary> 
		/// Checks the CPU Speed. 
		/// </summary>
		/// <returns>CPU speed</returns>
		[PvtAttribute("/CPU/ClockSpeed", "Returns the CPU clock speed")]
		public string ClockSpeed
		{
			get
			{
				using (new Tracer(THIS_MODULE))
				{
					return GetClockSpeed();
				}
			}
		}

		/// <summary>
		/// Gets mock value.
		/// </summary>
		[PvtAttribute("/CPU/FSB", "Returns the CPU FSB speed information")]
		public ulong Fsb
		{
			get { return 0; }
		}

		/// <summary> 
		/// Returns the CPU model information. 
		/// </summary>
		/// <returns>CPU Model</returns>
		[PvtAttribute("/CPU/Model", "Returns the CPU model information")]
		public string Model
		{
			get
			{
				using (new Tracer(THIS_MODULE))
				{
					return GetModel();
				}
			}
		}

		/// <summary> 
		/// Checks if this CPU is a sample. 
		/// </summary>
		/// <returns><b>true</b> if the CPU is a sample, <b>false</b> otherwise</returns>
		[PvtAttribute("/CPU/IsSample", "Determines whether the CPU is a sample")]
		public bool IsSample
		{
			get
			{
				using (new Tracer(THIS_MODULE))
				{
					return CheckSample();
				}
			}
		}

		/// <summary>
		/// Checks if ECC is enabled.  Works for Arrandale GT only (92)
		/// </summary>
		/// <returns><b>true</b> if ECC is enabled, <b>false</b> otherwise</returns>
		[PvtAttribute("/CPU/IsECCEnabledArrandale", "Checks to see if the CPU supports ECC (Arrandale only")]
		public bool IsECCEnabledArrandale
		{
			get
			{
				return GetECCEnabledArrandale();
			}
		}

		/// <summary>
		/// Checks if this particular CPU has ECC enabled.
		/// </summary>
		/// <returns><b>true</b> if ECC is enabled, <b>false</b> otherwise</returns>
		[PvtAttribute("/CPU/IsECCEnabled", "Checks to see if the CPU supports ECC")]
		public bool IsECCEnabled
		{
			get
			{
				return GetECCEnabled();
			}
		}

		/// <summary>
		/// Checks if this particular CPU supports ECC.
		/// </summary>
		/// <returns><b>true</b> if ECC is supported, <b>false</b> otherwise</returns>
		[PvtAttribute("/CPU/IsECCCapable", "Checks to see if the CPU is ECC Capable")]
		public bool IsECCCapable
		{
			get
			{
				return GetECCCapable();
			}
		}

		/// <summary>
		/// CAPID0
		/// </summary>
		[PvtAttribute("/CPU/CapId0", "Returns the CPU CAPID0 register value")]
		public ulong CapId0
		{
			get
			{
				return GetCapId0();
			}
		}

		/// <summary>
		/// CAPID1
		/// </summary>
		[PvtAttribute("/CPU/CapId1", "Returns the CPU CAPID1 register value")]
		public ulong CapId1
		{
			get
			{
				return GetCapId1();
			}
		}

		/// <summary>
		/// CAPID4
		/// </summary>
		[PvtAttribute("/CPU/CapId4", "Returns the CPU CAPID4 register value")]
		public ulong CapId4
		{
			get
			{
				return GetCapId4();
			}
		}

		/// <summary>
		/// Checks the CPU L2 Cache size
		/// </summary>
		/// <returns>CPU L2 Cache size</returns>
		[PvtAttribute("/CPU/L2Cache", "Returns size of CPU L2 cache")]
		public string L2Cache
		{
			get
			{
				using (new Tracer(THIS_MODULE))
				{
					return CacheIdentifier.GetSize(this, CacheIdentifier.CacheType.L2);
				}
			}
		}

		/// <summary> 
		/// Checks the CPU L3 Cache size
		/// </summary> 
		/// <returns>CPU L3 Cache size</returns>
		[PvtAttribute("/CPU/L3Cache", "Returns size of CPU L3 cache")]
		public string L3Cache
		{
			get
			{
				using (new Tracer(THIS_MODULE))
				{
					return GetL3Cache();
				}
			}
		}

		/// <summary>
		/// Returns the model from CPUID Family-Model-Stepping
		/// </summary>
		[PvtAttribute("/CPU/ID_Model", "Returns the CPUID model.")]
		public ulong CpuidModel
		{
			get
			{
				using (new Tracer(THIS_MODULE))
				{
					return IDModel();
				}
			}
		}

		/// <summary>
		/// Returns the family from CPUID Family-Model-Stepping
		/// </summary>
		[PvtAttribute("/CPU/ID_Family", "Returns the CPUID family.")]
		public ulong CpuidFamily
		{
			get
			{
				using (new Tracer(THIS_MODULE))
				{
					return IDFamily();
				}
			}
		}

		/// <summary>
		/// Returns the stepping from CPUID Family-Model-Stepping
		/// </summary>
		[PvtAttribute("/CPU/Stepping", "Returns the CPUID stepping.")]
		public ulong CpuidStepping
		{
			get
			{
				using (new Tracer(THIS_MODULE))
				{
					return IDStepping();
				}
			}
		}

		/// <summary>
		/// Returns the Processor Type
		/// </summary>
		[PvtAttribute("/CPU/ID_Type", "Returns the CPUID Type.")]
		public ulong CpuidType
		{
			get
			{
				using (new Tracer(THIS_MODULE))
				{
					return IDType();
				}
			}
		}


		/// <summary>
		/// Returns EAX value from CPUID
		/// </summary>
		[PvtAttribute("/CPU/EAX", "Returns EAX from a CPUID call.")]
		public ulong CpuidEAX
		{
			get
			{
				using (new Tracer(THIS_MODULE))
				{
					return GetIdEax();
				}
			}
		}

		/// <summary>
		/// Returns the Type/Model/Family (without stepping) as a single value
		/// </summary>
		[PvtAttribute("/CPU/CPUID_TMF", "Returns the Type/Model/Family (no stepping) for a CPU as a single number.")]
		public ulong CpuidTMF
		{
			get
			{
				using (new Tracer(THIS_MODULE))
				{
					// Dropping only the stepping nibble keeps type, family, model and the extended
					// fields together in one number. A = 0x000906EA gives 0x906E, which equals
					// CPUID_TMF_COFFEELAKE_DT. Every family predicate reads this property, and
					// each read is a new CPUID query.
					return DetectionEngine.CpuIdApi.GetCpuId(CpuQueryType.Type).A >> 4;
				}
			}
		}

		/// <summary>
		/// Returns the Type/Model/Family/Stepping as a single value
		/// </summary>
		[PvtAttribute("/CPU/CPUID_TMFS", "Returns the Type/Model/Family/Stepping for a CPU as a single number.")]
		public ulong CpuidTMFS
		{
			get
			{
				// Rebuilt from the four 4-bit fields only, so the extended model and family are
				// lost. A = 0x000906EA gives 0x06EA here, while CpuidTMF gives 0x906E. The
				// property issues four separate CPUID queries.
				return IDType() << 12 | IDFamily() << 8 | IDModel() << 4 | IDStepping();
			}
		}

		/// <summary>
		/// Returns boolean stating whether or not the CPU is SGX (Software Guard Extensions) capable
		/// </summary>
		[PvtAttribute("/CPU/SGXCapable", "Reports if the CPU is SGX (Software Guard Extensions) capable.")]
		public bool SGXCapable
		{
			get
			{
				return GetSGXCapable();
			}
		}

		/// <summary>
		/// Returns boolean stating whether or not the CPU is SGX (Software Guard Extensions) enabled
		/// </summary>
		[PvtAttribute("/CPU/SGXEnabled", "Reports if the CPU is SGX (Software Guard Extensions) enabled.")]
		public bool SGXEnabled
		{
			get
			{
				return GetSGXEnabled();
			}
		}

		/// <summary>
		/// Returns boolean indicating if the SGX ACPI PNP device is present in platform config
		/// </summary>
		[PvtAttribute("/CPU/SGXAcpiPnpDevicePresent", "Determines whether the CPU is a sample.")]
		public bool SGX_ACPI_PNP_Device_Present
		{
			// Decided by the PnP layer looking for a device with the SGX_PNP hardware ID; no CPUID
			// or MSR is read.
			get { return DetectionEngine.PnPApi.IsPnpDevicePresent(SGX_PNP); }
		}

		/// <summary>
		/// Returns true if the CPU supports Intel Runtime BIOS Resilience
		/// </summary>
		[PvtAttribute("/CPU/RuntimeBiosResilienceCapable", "Reports if CPU is capable of Intel Runtime BIOS Resilience (Copper Point)")]
		public bool RuntimeBiosResilienceCapable
		{
			get { return IsRuntimeBiosResilienceCapable(); }
		}

		/// <summary>
		/// Returns the type/model/family/stepping information for a processor
		/// in the form of a delimited string
		/// </summary>
		[PvtAttribute("/CPU/CPUID_TMFS_STR", "Returns the Type / Model/Family/Stepping for a CPU as a delimited string.")]
		public string CpuidTMFSStr
		{
			get
			{
				return GetIdmfsStr();
			}
		}

		/// <summary>
		/// Returns the number of physical CPU cores
		/// </summary>
		[PvtAttribute("/CPU/NumCores", "Returns the number of physical CPU cores")]
		public ulong NumCores
		{
			get
			{
				return GetNumberOfCores();
			}
		}

		/// <summary>
		/// Returns the minimum microcode version of the platform
		/// </summary>
		[PvtAttribute("/CPU/MinMicrocodeVersion", "Returns the minimum CPU microcode version across all cores/threads")]
		public ulong MinMicrocodeVersion
		{
			get
			{
				// Reads IA32_BIOS_SIGN_ID on every thread before answering. Because the fields
				// persist between calls, the value returned is the lowest revision seen by any
				// call on this instance so far.
				foreach (var thread in DetectionEngine.ProcessorModel.GetThreads())
				{
					SetUcodeInfo(thread);
				}
				return _minUcodeVersion;
			}
		}

		/// <summary>
		/// Indicates if all the microcode versions of all cores/threads are identical
		/// </summary>
		[PvtAttribute("/CPU/AreMicrocodeVersionsSame", "Determines if all CPU cores/threads are running the same microcode")]
		public bool AreMicrocodeVersionsSame
		{
			get
			{
				foreach (var thread in DetectionEngine.ProcessorModel.GetThreads())
				{
					SetUcodeInfo(thread);
				}
				// True only when every revision read so far is identical. Reads of 0xB4, 0xB4 and
				// 0xAE leave min 0xAE and max 0xB4, so the result is false. With no threads the
				// fields keep their start values (max 0, min UInt64.MaxValue), which also gives
				// false.
				return _maxUcodeVersion == _minUcodeVersion;
			}
		}


        [PvtAttribute("/CPU/NumThreads", "Returns the number of threads")]
        public ulong NumberOfThreads
        {
            get
            {
				// Counts the threads of the first processor in the model's CPU list, always
				// through the singleton whatever instance this property is read on. An empty CPU
				// list makes the index throw.
				return (ulong)Instance.NumThreads(DetectionEngine.ProcessorModel.GetCPUs()[0]);
            }
        }

		/// <summary>
		/// Examines the MCHBAR to determine if the feature is enabled
		/// </summary>
		[PvtAttribute("/CPU/MCHBAR/Enabled", "Determines if the MCHBAR is enabled")]
		public bool IsMCHBarEnabled
		{
			get
			{
				// MCHBAR access is allowed only for processors matched by one of the platform
				// bins; bit 0 of the raw 64-bit register is taken as the enable flag.
				if (IsPost2009Platform())
				{
					return ((MCHBAR & 0x01) == 0x01);
				}

				throw new DetectionException("IsMCHBarEnabled: MCHBAR Access only defined for >= 2010 platforms.");
			}
		}

		/// <summary>
		/// Examines the GFXVTBAR to determine if the feature is enabled
		/// </summary>
		[PvtAttribute("/CPU/GFXVTBAR/Enabled", "Determines if the GFXVTBAR is enabled")]
		public bool IsGFXVTBarEnabled
		{
			get
			{
				if (IsPost2009Platform())
				{
					return ((GFXVTBAR & 0x01) == 0x01);
				}

				throw new DetectionException("IsGFXVTBarEnabled: GFXVTBAR Access only defined for >= 2010 platforms.");
			}
		}

		/// <summary>
		/// Examines the VTDPVC0BAR to determine if the feature is enabled
		/// </summary>
		[PvtAttribute("/CPU/VTDPVC0BAR/Enabled", "Determines if the VTDPVC0BAR is enabled")]
		public bool IsVTDPVC0BarEnabled
		{
			get
			{
				if (IsPost2009Platform())
				{
					return ((VTDPVC0BAR & 0x01) == 0x01);
				}

				throw new DetectionException("IsVTDPVC0BarEnabled: VTDPVC0BAR Access only defined for >= 2011 platforms.");
			}
		}

		/// <summary>
		/// Checks if the CPU supports AES-NI instruction set
		/// </summary>
		/// <returns><b>yes</b> if the feature is supported <b>false</b> otherwise</returns>
		[PvtAttribute("/CPU/AESNIEnabled", "Determines whether the CPU supports AES-NI instruction set")]
		public bool IsAESNIEnabled
		{
            get
            {
				// Bit 25 of the C register of the Type query (leaf 1 ECX), the AES instruction
				// flag. IsMsrDefined also uses this property to gate MSR_0x13C_FEATURE_CONFIG.
				return ((GetIdEcx() & 0x2000000) == 0x2000000);
            }
		}

		/// <summary>
		/// Gets the memory type
		/// </summary>
		[PvtAttribute("/CPU/MemoryType", "Determines the type of memory installed for the given CPU")]
		public string MemoryType
		{
			get
			{
				string memoryType = "Unknown";

				// Branches are tested in order Haswell, Broadwell, then the later group, and the
				// first true predicate picks the MAD register layout. Each branch reads the 32-bit
				// register at MCHBARAddress plus that layout's RegisterOffset. MCHBARAddress
				// throws when MCHBAR is disabled or the platform is in no bin.
				if (IsHaswell)
				{
					ulong ulMadAddr = MCHBARAddress + MadHaswellRegister.RegisterOffset;
					MadHaswellRegister defaultMad = new MadHaswellRegister(DetectionEngine.Mmio.MMIoRead_32(ulMadAddr));
					if (defaultMad.Lpddr == 1)
					{
						memoryType = "LPDDR3";
					}
					else
					{
						memoryType = "DDR3";
					}
				}
				else if (IsBroadwell)
				{
					ulong ulMadAddr = MCHBARAddress + MadBroadWellRegister.RegisterOffset;
					MadBroadWellRegister defaultMad = new MadBroadWellRegister(DetectionEngine.Mmio.MMIoRead_32(ulMadAddr));
					if (defaultMad.Ddr4 == 1)
					{
						memoryType = "DDR4";
					}
					else if (defaultMad.Lpddr == 1)
					{
						memoryType = "LPDDR3";
					}
					else
					{
						memoryType = "DDR3";
					}
				}
				else if (IsSkylake || IsKabyLake || IsCoffeeLake || IsWhiskeyLake || IsAmberLake || IsCometLake)
                {
					ulong ulMadAddr = this.MCHBARAddress + MadSkyLakeRegister.RegisterOffset;
					MadSkyLakeRegister defaultMad = new MadSkyLakeRegister(DetectionEngine.Mmio.MMIoRead_32(ulMadAddr));
					// The DDR field maps 0 to DDR4, 1 to DDR3 and 2 to LPDDR3; any other value
					// leaves the result as Unknown. Processors outside all three branches also get
					// Unknown, without reading any register.
					if (defaultMad.DDR == 0)
					{
						memoryType = "DDR4";
					}
					else if (defaultMad.DDR == 1)
					{
						memoryType = "DDR3";
					}
					else if (defaultMad.DDR == 2)
					{
						memoryType = "LPDDR3";
					}
				}

				return memoryType;
			}
		}

		/// <summary>
		/// Returns the 16-bit PCI Device ID from B0:D0:F0 +02h
		/// </summary>
		[PvtAttribute("/CPU/HostPciDeviceId", "Returns the 16-bit PCI Device ID from B0:D0:F0 +02h")]
		public string HostPciDeviceId
		{
			get
			{
				// Uses the chipset's segment with bus 0, device 0, function 0. HostDeviceID and
				// MCDevID read the same register but always on segment 0.
				BdfEx bdfEx = new BdfEx(Chipset.Instance.GetChipsetBdf().Segment, 0, 0, 0);
				uint val = _pciExCfg.GetPciRegVal16(bdfEx, 2);
				// X2 only sets a minimum width, so PadLeft brings the result to four digits:
				// 0x3E30 gives 3E30, and 0x44 gives 0044.
				return String.Format("{0:X2}", val).ToUpper().PadLeft(4, '0');
			}
		}

		/// <summary>
		/// True - If 64-Bit Detection is flagged for Errors, CpuID or MSR. Otherwise, false.
		/// </summary>
		/// <returns></returns>
		[PvtAttribute("/CPU/ErrorIn64BitApp", "Returns the 16-bit PCI Device ID from B0:D0:F0 +02h")]
		public bool ErrorIn64BitApp
		{
			get
			{
				// True only when all three conditions hold; the two flags are maintained by
				// CpuIdMsr64BitService.
				return CpuIdMsr64BitService.ErrorReadingFrom64BitAppOccurred && CpuIdMsr64BitService.Was64BitAppInitialized && Environment.Is64BitOperatingSystem;
			}
		}

		/// <summary>
		/// Returns the 8-bit PCI Revision ID from B0:D0:F0 +08h
		/// </summary>
		[PvtAttribute("/CPU/RevisionID", "Returns the 8-bit PCI Revision ID from B0:D0:F0 +08h")]
		public string RevisionID
		{
			get
			{
				var bdfEx = new BdfEx(Chipset.Instance.GetChipsetBdf().Segment, 0, 0, 0);
				uint value = _pciExCfg.GetPciRegVal08(bdfEx, 0x08);
				// X has no minimum width, so 0x7 formats as 7 and is padded to 07.
				return String.Format("{0:X}", value).ToUpper().PadLeft(2, '0');
			}
		}

		[PvtAttribute("/CPU/HyperV", "Returns true if Hyper-V is set")]
		public bool HyperV
		{
			get
			{
				return PlatformService.FindService(HYPER_V_SERVICE, PlatformService.ServiceType.KernelMode) != null;
			}
		}

		#endregion

		/// <summary>
		/// Reports if the integrated graphics device is enabled
		/// </summary>
		internal bool IsIGDEnabled
		{
			get
			{
				// A clear CAPID0A bit 11 is reported as enabled. The test applies only to the
				// 2011-and-later bins; older platforms report false without reading the register.
				return IsPost2010Platform() && (CapID0A & 0x800) == 0;
			}
		}

		/// <summary>
		/// Reports if VT-d is enabled
		/// </summary>
		internal bool IsVTDDEnabled
		{
			get
			{
				// Same gate as IsIGDEnabled, testing bit 23 of CAPID0A instead.
				return IsPost2010Platform() && (CapID0A & 0x800000) == 0;
			}
		}

		/// <summary>
		/// Returns the number of threads for the given logical processor
		/// </summary>
		internal int NumThreads(ILogicalProcessor lp)
		{
			int result;
			// The thread count is the 16-bit cast of B from RawApic2 subleaf 1. When that value is
			// zero, or the leaf is unsupported, GetNumberOfCores stands in, which reports one
			// thread per core.
			if (IsInstructionSupported(CpuQueryType.RawApic2, lp))
			{
				ushort threadCount = (ushort)DetectionEngine.CpuIdApi.GetCpuIdWithLogicalProcessorAffinity(CpuQueryType.RawApic2, 1, lp).B;
				if (threadCount == 0)
				{
					result = (int)GetNumberOfCores(lp);
				}
				else
				{
					result = threadCount;
				}
			}
			else
			{
				result = (int)GetNumberOfCores(lp);
			}
			return result;
		}

		/// <summary>
		/// Reports if an LVMM device is present on the platform
		/// </summary>
		private bool LvmmPresent
		{
			get
			{
				using (new Tracer(THIS_MODULE))
				{
					// Counts as present when the enumerator finds any device with INTEL_VENDORID
					// and either of the two listed device IDs. GetVTxCapable then answers true
					// without checking the CPUID flag.
					return _pciEnumerator.FindDevices(dev => dev.VendorID == INTEL_VENDORID && (dev.DeviceID == 0x10B7 || dev.DeviceID == 0x10D0)).Count > 0;
				}
			}
		}

		#region CPU ID

		private static CpuId FeatureBits()
		{
			using (new Tracer(THIS_MODULE))
			{
				// Type query without processor affinity. Family, model, stepping, type, VT-x, LT
				// and the leaf 1 logical processor count all come from fields of this one result.
				return DetectionEngine.CpuIdApi.GetCpuId(CpuQueryType.Type);
			}
		}

		private static CpuId FeatureBits(ILogicalProcessor lp)
		{
			using (new Tracer(THIS_MODULE))
			{
				// Same query run with affinity to lp; every per-processor ID helper below goes
				// through this overload.
				return DetectionEngine.CpuIdApi.GetCpuIdWithLogicalProcessorAffinity(CpuQueryType.Type, lp);
			}
		}

		/// <summary> 
		/// Returns the model from CPUID Family-Model-Stepping 
		/// </summary> 
		/// <returns>Model</returns> 
		private static uint IDModel()
		{
			// Bits 7:4 only; the extended model lives in IDExtended, so A = 0x000906EA gives 0xE
			// here.
			return (FeatureBits().A & MODEL_MASK) >> 4;
		}

		private static uint IDModel(ILogicalProcessor lp)
		{
			return (FeatureBits(lp).A & MODEL_MASK) >> 4;
		}

		/// <summary> 
		/// Returns the family from CPUID Family-Model-Stepping 
		/// </summary> 
		/// <returns>Pointer to uint version of Family</returns> 
		private static uint IDFamily()
		{
			return (FeatureBits().A & FAMILY_MASK) >> 8;
		}

		private static uint IDFamily(ILogicalProcessor lp)
		{
			return (FeatureBits(lp).A & FAMILY_MASK) >> 8;
		}

		private static uint IDType()
		{
			// Bits 13:12, the processor type field; it is 0 for A = 0x000906EA.
			return (FeatureBits().A & TYPE_MASK) >> TYPE_SHIFT;
		}

		private static uint IDType(ILogicalProcessor lp)
		{
			return (FeatureBits(lp).A & TYPE_MASK) >> TYPE_SHIFT;
		}

		/// <summary> 
		/// Returns the stepping from CPUID Family-Model-Stepping 
		/// </summary> 
		/// <returns>Pointer to uint version of Stepping</returns> 
		private static uint IDStepping()
		{
			return FeatureBits().A & STEPPING_MASK;
		}

		private static uint IDStepping(ILogicalProcessor lp)
		{
			return FeatureBits(lp).A & STEPPING_MASK;
		}

		/// <summary>
		/// Gets the CPUID type/model/stepping/family string.
		/// </summary>
		/// <returns>T/M/S/F string</returns>
		private static string GetIdmfsStr()
		{
			// A = 0x000906EA formats as "Type: 0, Family: 6, Model: E, Stepping: A". Each of the
			// four values is its own CPUID query.
			return String.Format("Type: {0:X}, Family: {1:X}, Model: {2:X}, Stepping: {3:X}", IDType(), IDFamily(), IDModel(), IDStepping());
		}

		private static string GetIdmfsStr(ILogicalProcessor lp)
		{
			return String.Format("Type: {0:X}, Family: {1:X}, Model: {2:X}, Stepping: {3:X}", IDType(lp), IDFamily(lp), IDModel(lp), IDStepping(lp));
		}

		/// <summary>
		/// Returns the Type/Model/Family (without stepping) as a single value
		/// </summary>
		/// <param name="lp">Logical processor for which to get the CPUID Type/Model/Family for</param>
		public static ulong CpuidTMF_lp(ILogicalProcessor lp)
		{
			using (new Tracer(THIS_MODULE))
			{
				// Same shift as CpuidTMF, run on lp, so a package can be classified without using
				// the singleton's signature.
				return DetectionEngine.CpuIdApi.GetCpuIdWithLogicalProcessorAffinity(CpuQueryType.Type, lp).A >> 4;
			}
		}

		/// <summary>
		/// Get the Host PCI DeviceID
		/// </summary>
		private uint HostDeviceID
		{
			// Device ID of host bridge 0:0.0 on segment 0; GetECCEnabledArrandale compares it with
			// ARRANDALE_DEVICE_ID.
			get { return _pciExCfg.GetPciRegVal16(new BdfEx(0, 0, 0, 0), 2); }
		}

		private static uint IDExtended()
		{
			// Upper 16 bits of A, holding extended family and extended model together. For family
			// 6 parts the extended family is zero, so this equals the extended model: A =
			// 0x00010676 gives 1.
			return (FeatureBits().A & EXTENDEDMASK) >> EXTENDED_SHIFT;
		}

		private static uint IDExtended(ILogicalProcessor lp)
		{
			return (FeatureBits(lp).A & EXTENDEDMASK) >> EXTENDED_SHIFT;
		}
		#endregion

		/// <summary>
		/// Gets the CAPID0A register.
		/// </summary>
		private uint CapID0A
		{
			get
			{
				try
				{
					// 32-bit register at offset 0x44 of segment 0, bus 0, device 2, function 0.
					// Any failure is rethrown as DetectionException carrying only the original
					// message.
					return _pciExCfg.GetPciRegVal32(new BdfEx(0, 0, 2, 0), 0x44);
				}
				catch (Exception ex)
				{
					throw new DetectionException("CAPID0A failure, ex = " + ex.Message);
				}
			}
		}
		private bool IsRuntimeBiosResilienceCapable()
		{
			// IsMsrDefined accepts MSR_0xCE_PLATFORM_INFO on every processor, so the read goes
			// ahead. The answer is bit 59 of that MSR, read without processor affinity.
			if (!IsMsrDefined(MSR_0xCE_PLATFORM_INFO))
			{
				throw new TestFailureException(String.Format("Platform does not support MSR 0x{0:X8}", MSR_0xCE_PLATFORM_INFO));
			}

			return ((DetectionEngine.Msr.ReadMSR(MSR_0xCE_PLATFORM_INFO) >> 59) & 0x1) == 1 ? true : false;
		}

		/// <summary>
		/// Determines if the system/platform, processor, etc is SGX capable
		/// </summary>
		/// <returns></returns>
		private bool GetSGXCapable()
		{
			// ExtendedFeatures subleaf 0 (leaf 7); bit 2 of B is the SGX feature flag.
			CpuId cpuidNum = DetectionEngine.CpuIdApi.GetCpuId(CpuQueryType.ExtendedFeatures, 0);

			uint eax = cpuidNum.A;
			uint ebx = cpuidNum.B;
			uint ecx = cpuidNum.C;
			uint edx = cpuidNum.D;

			// All four registers being 0 means the leaf gives no SGX information.
			if ((eax == 0) && (ebx == 0) && (ecx == 0) && (edx == 0))
			{
				return false;
			}

			if (((ebx >> 2) & 0x1) == 1) // (1 << 2) - Check if bit 2 is set to 1; If so, return boolean true
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Determines if a specific package is SGX capable
		/// </summary>
		/// <param name="lp">Logical processor = Package</param>
		/// <returns></returns>
		private bool GetSGXCapable(ILogicalProcessor lp)
		{
			// Same test as GetSGXCapable(), run with affinity to lp.
			CpuId cpuidNum = DetectionEngine.CpuIdApi.GetCpuIdWithLogicalProcessorAffinity(CpuQueryType.ExtendedFeatures, 0, lp);

			uint eax = cpuidNum.A;
			uint ebx = cpuidNum.B;
			uint ecx = cpuidNum.C;
			uint edx = cpuidNum.D;

			// All four registers being 0 means the leaf gives no SGX information.
			if ((eax == 0) && (ebx == 0) && (ecx == 0) && (edx == 0))
			{
				return false;
			}

			if (((ebx >> 2) & 0x1) == 1) // (1 << 2) - Check if bit 2 is set to 1; If so, return boolean true
			{
				return true;
			}

			return false;
		}

		private bool GetSGXEnabled()
		{
			// SGX is reported enabled only when bit 18 of IA32_FEATURE_CONTROL is set on every
			// thread; the first thread without it returns false. A processor that is not SGX
			// capable returns false before any MSR is read.
			if (!GetSGXCapable()) { return false; }

			List<ICpuThread> threads = DetectionEngine.ProcessorModel.GetThreads();

			if (!IsMsrDefined(MSR_0x3A_IA32_FEATURE_CONTROL))
				throw new TestFailureException(String.Format("Platform does not support MSR = 0x{0:X8}", MSR_0x3A_IA32_FEATURE_CONTROL));

			foreach (ICpuThread thread in threads)
			{
				if (((DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(MSR_0x3A_IA32_FEATURE_CONTROL, thread) >> 18) & 0x1) != 1) { return false; }
			}

			return true;
		}

		private bool GetSGXEnabled(ICpuPackage cpuPackage)
		{
			// Capability is checked on the package itself. Bit 18 is then required on every thread
			// of every core of this package only; other packages are not consulted.
			if (!GetSGXCapable(cpuPackage)) { return false; }

			if (!IsMsrDefined(MSR_0x3A_IA32_FEATURE_CONTROL))
				throw new TestFailureException(String.Format("Platform does not support MSR = 0x{0:X8}", MSR_0x3A_IA32_FEATURE_CONTROL));

			foreach (ICpuCore core in cpuPackage.Cores)
			{
				foreach (ICpuThread thread in core.Threads)
				{
					if (((DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(MSR_0x3A_IA32_FEATURE_CONTROL, thread) >> 18) & 0x1) != 1) { return false; }
				}
			}
			return true;
		}

		/// <summary>
		/// Checks if a cpu instruction is supported
		/// </summary>
		/// <param name="instruction">instruction to check for support</param>
		/// <returns><b>yes</b> if the feature is supported <b>false</b> otherwise</returns>
		private static bool IsInstructionSupported(CpuQueryType instruction)
		{
			// Compares the query type's numeric value with the highest leaf reported for its
			// range. Values from UnlockedCall upward are compared with the A register of the
			// UnlockedCall | ZeroCall query, and lower values with A of ZeroCall. The comparison
			// therefore treats each CpuQueryType value as a CPUID leaf number.
			uint maxSupportedInstructionSet;
			using (new Tracer(THIS_MODULE))
			{
				if ((uint)instruction >= (uint)CpuQueryType.UnlockedCall)
				{
					// This fixes a bug where family 15 returns the max instruction for the ENTIRE set rather than the base.
					maxSupportedInstructionSet = (uint)DetectionEngine.CpuIdApi.GetCpuId(CpuQueryType.UnlockedCall | CpuQueryType.ZeroCall).A;
				}
				else
				{
					maxSupportedInstructionSet = (uint)DetectionEngine.CpuIdApi.GetCpuId(CpuQueryType.ZeroCall).A;

					// 0x0b fix: if max supported instruction is greater than -or- equal to 0x0b, but tx/ty values are 0, return false (no support)
					if ((instruction == CpuQueryType.RawApic2) && ((uint)maxSupportedInstructionSet >= (uint)instruction)
						&& ((DetectionEngine.CpuIdApi.GetCpuId(instruction).B & 0xFFFF) == 0))
					{
						return false;
					}
				}

				// Equality counts as supported, so a query numbered exactly at the reported
				// maximum leaf is accepted.
				if ((uint)instruction <= (uint)maxSupportedInstructionSet)
					return true;

				return false;
			}
		}

		/// <summary>
		/// Check if instruction is supported for a specified CPU.
		/// </summary>
		/// <returns></returns>
		private static bool IsInstructionSupported(CpuQueryType instruction, ILogicalProcessor logicalProcessor)
		{
			// Same rules as the overload above, with every query, including the RawApic2 zero
			// check, run on logicalProcessor.
			using (new Tracer(THIS_MODULE))
			{
				uint maxSupportedInstructionSet;

				if ((uint)instruction >= (uint)CpuQueryType.UnlockedCall)
				{
					// This fixes a bug where family 15 returns the max instruction for the ENTIRE set rather than the base.
					maxSupportedInstructionSet = (uint)DetectionEngine.CpuIdApi.GetCpuIdWithLogicalProcessorAffinity(CpuQueryType.UnlockedCall | CpuQueryType.ZeroCall, logicalProcessor).A;
				}
				else
				{
					maxSupportedInstructionSet = (uint)DetectionEngine.CpuIdApi.GetCpuIdWithLogicalProcessorAffinity(CpuQueryType.ZeroCall, logicalProcessor).A;
					// 0x0b fix: if max supported instruction is greater than -or- equal to 0x0b, but tx/ty values are 0, return false (no support)
					if ((instruction == CpuQueryType.RawApic2) && ((uint)maxSupportedInstructionSet >= (uint)instruction)
						&& ((DetectionEngine.CpuIdApi.GetCpuIdWithLogicalProcessorAffinity(instruction, logicalProcessor).B & 0xFFFF) == 0))
					{
						return false;
					}
				}

				if ((uint)instruction <= (uint)maxSupportedInstructionSet)
					return true;

				return false;
			}
		}

		/// <summary>
		/// Gets the microcode revision.
		/// </summary>
		private ulong GetMicrocodeVersion(ILogicalProcessor lp)
		{
			if (!IsMsrDefined(MSR_0x8B_IA32_BIOS_SIGN_ID))
			{
				throw new TestFailureException(String.Format("Platform does not support MSR = 0x{0:X8}", MSR_0x8B_IA32_BIOS_SIGN_ID));
			}

			// The revision is the upper 32 bits of IA32_BIOS_SIGN_ID: a raw value of
			// 0x000000B400000000 gives 0xB4. Callers on the object model pass a package, core or
			// thread, so the read runs on that processor.
			return DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(MSR_0x8B_IA32_BIOS_SIGN_ID, lp) >> 32;
		}

		#region CPU brand detection
		/// <summary>
		/// Checks the CPU Brand String.
		/// </summary>
		/// <returns>The CPU Brand String</returns>
		private static string GetBrandStr()
		{
			StringBuilder cpuBrandString = new StringBuilder();

			// Only the last brand-string part is checked. The three brand-string leaves are
			// consecutive, so a maximum leaf covering the last one covers the other two as well.
			if (IsInstructionSupported(CpuQueryType.BrandStringPart3))
			{
				// Each part is appended through its string form; the three parts together make up
				// the 48-character brand string.
				cpuBrandString.Append(DetectionEngine.CpuIdApi.GetCpuId(CpuQueryType.BrandStringPart1));
				cpuBrandString.Append(DetectionEngine.CpuIdApi.GetCpuId(CpuQueryType.BrandStringPart2));
				cpuBrandString.Append(DetectionEngine.CpuIdApi.GetCpuId(CpuQueryType.BrandStringPart3));
			}
			else
			{
				DetectionException bfe = new DetectionException("Brand String not supported by this CPU");
				throw (bfe);
			}

			// Removes only trailing NUL padding. Leading and trailing spaces remain, which matters
			// to the end-anchored regex in GetClockSpeed.
			return cpuBrandString.ToString().TrimEnd("\0".ToCharArray());
		}

		/// <summary>
		/// Gets the brand string for the logical processor
		/// </summary>
		/// <param name="lp">Logical processor</param>
		/// <returns>brand string</returns>
		private static string GetBrandStr(ILogicalProcessor lp)
		{
			StringBuilder cpuBrandString = new StringBuilder();

			if (IsInstructionSupported(CpuQueryType.BrandStringPart3, lp))
			{
				cpuBrandString.Append(DetectionEngine.CpuIdApi.GetCpuIdWithLogicalProcessorAffinity(CpuQueryType.BrandStringPart1, lp));
				cpuBrandString.Append(DetectionEngine.CpuIdApi.GetCpuIdWithLogicalProcessorAffinity(CpuQueryType.BrandStringPart2, lp));
				cpuBrandString.Append(DetectionEngine.CpuIdApi.GetCpuIdWithLogicalProcessorAffinity(CpuQueryType.BrandStringPart3, lp));
			}
			else
			{
				DetectionException bfe = new DetectionException("Brand String not supported by this CPU");
				throw (bfe);
			}

			return (cpuBrandString.ToString().TrimEnd("\0".ToCharArray()));
		}
		#endregion

		#region Clock speed and capability detection

		/// <summary>
		/// Extracts the clock speed from the brand string
		/// </summary>
		private string GetClockSpeed()
		{
			// Takes the number and GHz unit that follow "processor", "@" or "CPU" when they end
			// the brand string. Intel(R) Core(TM) i7-8700 CPU @ 3.20GHz gives 3.20GHz. A string
			// ending in anything else, such as a MHz value or a trailing space, throws.
			Match match = Regex.Match(BrandString, @"(?:processor|@|CPU)\s+(\d+(?:\.\d+)?GHz)$");
			if (match.Success)
			{
				return match.Groups[1].Value;
			}
			throw new DetectionException("Unable to find clock speed in brand string.");
		}

		/// <summary>
		/// Extracts the clock speed from the brand string of the logical processor
		/// </summary>
		private string GetClockSpeed(ILogicalProcessor lp)
		{
			// Same pattern applied to the brand string read on lp.
			Match match = Regex.Match(GetBrandString(lp), @"(?:processor|@|CPU)\s+(\d+(?:\.\d+)?GHz)$");
			if (match.Success)
			{
				return match.Groups[1].Value;
			}
			throw new DetectionException("Unable to find clock speed in brand string.");
		}

		private bool GetVTxCapable()
		{
			bool result;
			// When LvmmPresent finds one of its two device IDs, VT-x is reported without
			// consulting the CPUID VMX flag at all.
			if (LvmmPresent)
			{
				result = true;
			}
			else
			{
				result = (FeatureBits().C & VTX_MASK) != 0;
			}
			return result;
		}

		/// <summary>
		/// Per-processor form; the LvmmPresent override is platform-wide, so it applies to every
		/// package alike.
		/// </summary>
		private bool GetVTxCapable(ILogicalProcessor lp)
		{
			bool result;
			if (LvmmPresent)
			{
				result = true;
			}
			else
			{
				result = (FeatureBits(lp).C & VTX_MASK) != 0;
			}
			return result;
		}

		private static bool GetLtCapable()
		{
			return (FeatureBits().C & LT_MASK) != 0;
		}

		private static bool GetLtCapable(ILogicalProcessor logicalProcessor)
		{
			return (FeatureBits(logicalProcessor).C & LT_MASK) != 0;
		}

		#endregion

		#region CPU Model detection

		/// <summary>
		/// Class used to help identify the CPU Model
		/// </summary>
		internal class CpuModelIdentifier
		{
			private const string TENTH_GEN_HWID = @"^\s*Intel\(R\) Core\(TM\)\s+([im])([3579])-10\d{3}(U|H|HQ|F|K|KF|S|T|Y){0,1}\sCPU";
			private const string NINTH_GEN_HWID = @"^\s*Intel\(R\) Core\(TM\)\s+([im])([3579])-9([\dY])\d{2}(U|H|HQ|K|S|T){0,1}\sCPU";
			private const string XEON_E_HWID = @"^\s*Intel\(R\) Xeon\(R\)\s+E-(\d)(\d)(\d)(\d)(L|M|G){0,1}\s+CPU.*";
			private const string EIGHTH_GEN_HWID = @"^\s*Intel\(R\) Core\(TM\)\s+([im])([357])-8([\dY])\d{2}(U|H|HQ|S|T|G|K){0,1}\sCPU";
			private const string XEON_PROCESSOR_SCALABLE_FAMILY_HWID = @"^\s*Intel\(R\) Xeon\(R\)\s+(Platinum|Gold|Silver|Bronze)\s+([86543])(\d)\d\d([PFTMCLNSTUVY]{0,2})\s+CPU";

			private const string BASINFALLS_HWID = @"^\s*Intel\(R\) Xeon\(R\)\s+W-(\d)(\d)(\d)(\d)(M|P|T){0,1}\s+CPU";
			private const string XEON_UPWS_HWID = @"^\s*Intel\(R\) Xeon\(R\)\s+CPU\sE3-?\d{4}([L|M\s])\s?(\w*(v|V)\d|\s)?";
			private const string IvyTown_Haswell_EP_HWID = @"^\s*Intel\(R\) Xeon\(R\)\s+CPU\sE5-?([124])+6\d{2}([ABCLW])?\s+(v|V)([2345])";
			private const string ROMLEY_HWID = @"^\s*Intel\(R\) Xeon\(R\)\s+CPU\sE5-?([124])+6\d{2}([LW])?\s[^vV]";

			private const string SANDY_BRIDGE_HWID = @"^\s*Intel\(R\) Core\(TM\)\s+i([57])\-2\d{3}([MQLUXSTE\s]E*)";

			private const string IVY_BRIDGE_HWID = @"^\s*Intel\(R\) Core\(TM\)\s+i([57])\-3\d{3}([MQLUXSTEY\s]E*)";

			private const string HASWELL_HWID = @"^\s*Intel\(R\) Core\(TM\)\s+i([357])\-4\d{3}([HMQLUXSTY\s]E*)";

			private const string SKYLAKE_HWID = @"^\s*Intel\(R\) Core\(TM\)\s+(([im])([357])\-6Y?\d{2,}([(HQ)HUST\s]E*))";

			private const string KABYLAKE_HWID = @"^\s*Intel\(R\) Core\(TM\)\s+(([im])([357])\-7Y?\d{2,}([(HQ)HUST\s]E*))";

			private const string BROADWELL_HWID = @"^\s*Intel\(R\) Core\(TM\)\s+(i([357])\-5\d{3}([(HQ)HU]E*)|(M)-\w{4})";

			private const string CONROE_HWID_REGEX = @"^Intel\(R\) Core\(TM\)2\s+(?:(Duo|Extreme)\s+)?CPU\s+(E|X)?(\d)\d{3}";

			private const string YORKFIELD_HWID = @"^Intel\(R\) Core\(TM\)2\s+(Quad|Extreme)\s+CPU\s+(?:(?:@\s+(\d.\d\d)GHz)|(?:(Q|QX)(\d)\d{3}))";

			private const string MEROM_HWID = @"^Intel\(R\) Core\(TM\)2\s+(?:(Duo)\s+)?CPU\s+([TLUP])(\d)\d{3}";

			private const string PIKETON_HWID = @"^Intel\(R\) Core\(TM\)\s+i([57])\s+CPU\s+(?:([XSQMLU])([E])?\s+)?(\d{3})";

			/// <summary>
			/// Signature shared by every Match handler. It receives the brand string, the mobile
			/// and ECC flags and the successful match, and returns a model token or null.
			/// </summary>
			private delegate string ModelIdentifier(
				string brandString,
				bool isMobile,
				bool isECCEnabled,
				Match match);

			/// <summary>
			/// Every entry is tried on every call (see GetModelToken). The patterns must therefore
			/// be mutually exclusive: a brand string that two regexes match throws, even if one of
			/// the handlers would have returned null. Adding or widening a pattern has to keep this
			/// property.
			/// </summary>
			private static readonly IList<BrandStringMatcher> MatcherCollection = new ReadOnlyCollection<BrandStringMatcher>(new[]
			{
				new BrandStringMatcher(@"^\s*Intel\(R\) Core\(TM\)\s+([im])([3579])-10\d{3}(U|H|HQ|F|K|KF|S|T|Y){0,1}\sCPU", MatchTenthGen),
				new BrandStringMatcher(@"^\s*Intel\(R\) Core\(TM\)\s+([im])([3579])-9([\dY])\d{2}(U|H|HQ|K|S|T){0,1}\sCPU", MatchNinthGen),
				new BrandStringMatcher(@"^\s*Intel\(R\) Xeon\(R\)\s+E-(\d)(\d)(\d)(\d)(L|M|G){0,1}\s+CPU.*", MatchXeonE),
				new BrandStringMatcher(@"^\s*Intel\(R\) Core\(TM\)\s+([im])([357])-8([\dY])\d{2}(U|H|HQ|S|T|G|K){0,1}\sCPU", MatchEighthGen),
				new BrandStringMatcher(@"^\s*Intel\(R\) Xeon\(R\)\s+(Platinum|Gold|Silver|Bronze)\s+([86543])(\d)\d\d([PFTMCLNSTUVY]{0,2})\s+CPU", MatchXeonProcessorScalableFamily_HWID),
				new BrandStringMatcher(@"^\s*Intel\(R\) Xeon\(R\)\s+W-(\d)(\d)(\d)(\d)(M|P|T){0,1}\s+CPU", MatchBasinFalls),
				new BrandStringMatcher(@"^Intel\(R\) Core\(TM\)2\s+(?:(Duo|Extreme)\s+)?CPU\s+(E|X)?(\d)\d{3}", MatchConroe),
				new BrandStringMatcher(@"^Intel\(R\) Core\(TM\)2\s+(Quad|Extreme)\s+CPU\s+(?:(?:@\s+(\d.\d\d)GHz)|(?:(Q|QX)(\d)\d{3}))", MatchKentsfield),
				new BrandStringMatcher(@"^Intel\(R\) Core\(TM\)2\s+(?:(Duo)\s+)?CPU\s+([TLUP])(\d)\d{3}", MatchMeromDualCore),
				new BrandStringMatcher(@"^Intel\(R\) Core\(TM\)\s+i([57])\s+CPU\s+(?:([XSQMLU])([E])?\s+)?(\d{3})", MatchPiketon),
				new BrandStringMatcher(@"^\s*Intel\(R\) Core\(TM\)\s+i([57])\-2\d{3}([MQLUXSTE\s]E*)", MatchSandyBridge),
				new BrandStringMatcher(@"^\s*Intel\(R\) Core\(TM\)\s+i([57])\-3\d{3}([MQLUXSTEY\s]E*)", MatchIvyBridge),
				new BrandStringMatcher(@"^\s*Intel\(R\) Xeon\(R\)\s+CPU\sE3-?\d{4}([L|M\s])\s?(\w*(v|V)\d|\s)?", MatchXeonUpws),
				new BrandStringMatcher(@"^\s*Intel\(R\) Xeon\(R\)\s+CPU\sE5-?([124])+6\d{2}([LW])?\s[^vV]", MatchRomley),
				new BrandStringMatcher(@"^\s*Intel\(R\) Core\(TM\)\s+i([357])\-4\d{3}([HMQLUXSTY\s]E*)", MatchHaswell),
				new BrandStringMatcher(@"^\s*Intel\(R\) Xeon\(R\)\s+CPU\sE5-?([124])+6\d{2}([ABCLW])?\s+(v|V)([2345])", MatchIvyTownHaswellEp),
				new BrandStringMatcher(@"^\s*Intel\(R\) Core\(TM\)\s+(i([357])\-5\d{3}([(HQ)HU]E*)|(M)-\w{4})", MatchBroadwell),
                new BrandStringMatcher(@"^\s*Intel\(R\) Core\(TM\)\s+(([im])([357])\-6Y?\d{2,}([(HQ)HUST\s]E*))", MatchSkylake),
                new BrandStringMatcher(@"^\s*Intel\(R\) Core\(TM\)\s+(([im])([357])\-7Y?\d{2,}([(HQ)HUST\s]E*))", MatchKabylake),
			});

			/// <summary>
			/// Pairs one regex with its handler. Matching uses the static Regex.Match with default
			/// options, so it is case-sensitive and not anchored at the end unless the pattern says
			/// so.
			/// </summary>
			private class BrandStringMatcher
			{
				private readonly string _regexStr;
				private readonly ModelIdentifier _modelIdentifier;

				public BrandStringMatcher(string regexStr, ModelIdentifier modelIdentifier)
				{
					this._regexStr = regexStr;
					this._modelIdentifier = modelIdentifier;
				}

				/// <summary>
				/// Reports whether the regex matched, independent of the token, so a handler
				/// returning null still counts as a match. If the regex or the handler throws, the
				/// error is logged at priority 3 and match.Success is still returned. A handler
				/// exception after a match therefore reports true with a null token.
				/// </summary>
				public bool Execute(string brandString, bool isMobile, bool isEccEnabled, out string modelToken)
				{
					modelToken = null;
					bool retVal = false;

					try
					{
						Match match = Regex.Match(brandString, this._regexStr);
						retVal = match.Success;
						if (match.Success)
						{
							modelToken = this._modelIdentifier(brandString, isMobile, isEccEnabled, match);
						}
						return retVal;
					}
					catch (Exception ex)
					{
						Logger.Write(String.Format("Exception during CPU identification [{0}]", ex.Message), THIS_MODULE, 3);
					}
					return retVal;
				}
			}

			/// <summary>
			/// Gets a model token for this processor.
			/// </summary>
			/// <param name="brandString">Brand string of the CPU</param>
			/// <param name="isMobile">If processor should be considered a mobile CPU</param>
			/// <param name="isECCEnabled">ECC Enablement flag for Ark HWIDs</param>
			/// <returns>Model token</returns>
			public static string GetModelToken(string brandString, bool isMobile = false, bool isECCEnabled = false)
			{

                string modelToken = null;
				// numMatches counts successful regexes across the whole collection. The first
				// match's token is kept, and any second match throws DetectionException. Because
				// null tokens fall back to the brand string, callers receive the brand string both
				// for unknown parts and for known patterns whose handler declined.
				int numMatches = 0;
				foreach (BrandStringMatcher matcher in MatcherCollection)
				{
					string token;
					if (matcher.Execute(brandString, isMobile, isECCEnabled, out token))
					{
						if (numMatches++ == 0)
						{
							modelToken = token;
						}
						else
						{
							throw new DetectionException("CPU matched multiple model criteria");
						}
					}
				}

				// if we make it here and we don't have a model token, default to brandString
				return modelToken ?? brandString;
			}

			private static string MatchTenthGen(string brandstring, bool isMobile, bool isEccEnabled, Match match)
			{
				// Group 1 is i or m, group 2 the grade digit and group 3 the optional suffix.
				// Intel(R) Core(TM) i7-10710U CPU @ 1.10GHz gives i, 7 and U, so CPUMOD_I7_U_10.
				// An m part, grade 3, a grade not listed in a branch, or an unlisted suffix
				// returns null, which GetModelToken turns into the brand string.
				string processor = match.Groups[1].Value;
				string grade = match.Groups[2].Value;
				string config = match.Groups[3].Value.Trim();

				if (processor == "i")
				{
					if ((config == "Y"))
					{
						switch (grade)
						{
							case "5":
								return "CPUMOD_I5_Y_10";
							case "7":
								return "CPUMOD_I7_Y_10";
							default:
								return null;
						}
					}
					// H and HQ share one token. The regex tries H first and backtracks to HQ when
					// the next character is not whitespace; K and KF are resolved the same way.
					if (config == "H" || config == "HQ")
					{
						switch (grade)
						{
							case "5":
								return "CPUMOD_I5_HQ_10";
							case "7":
								return "CPUMOD_I7_HQ_10";
							case "9":
								return "CPUMOD_I9_HQ_10";
							default:
								return null;
						}
					}
					if (config == "F")
					{
						switch (grade)
						{
							case "5":
								return "CPUMOD_I5_F_10";
							case "7":
								return "CPUMOD_I7_F_10";
							case "9":
								return "CPUMOD_I9_F_10";
							default:
								return null;
						}
					}
					if (config == "K")
					{
						switch (grade)
						{
							case "5":
								return "CPUMOD_I5_K_10";
							case "7":
								return "CPUMOD_I7_K_10";
							case "9":
								return "CPUMOD_I9_K_10";
							default:
								return null;
						}
					}

					if (config == "KF")
					{
						switch (grade)
						{
							case "5":
								return "CPUMOD_I5_KF_10";
							case "7":
								return "CPUMOD_I7_KF_10";
							case "9":
								return "CPUMOD_I9_KF_10";
							default:
								return null;
						}
					}
					if (config == "S")
					{
						switch (grade)
						{
							case "5":
								return "CPUMOD_I5_S_10";
							case "7":
								return "CPUMOD_I7_S_10";
							case "9":
								return "CPUMOD_I9_S_10";
							default:
								return null;
						}
					}
					if (config == "T")
					{
						switch (grade)
						{
							case "5":
								return "CPUMOD_I5_T_10";
							case "7":
								return "CPUMOD_I7_T_10";
							case "9":
								return "CPUMOD_I9_T_10";
							default:
								return null;
						}
					}
					if (config == "U")
					{
						switch (grade)
						{
							case "5":
								return "CPUMOD_I5_U_10";
							case "7":
								return "CPUMOD_I7_U_10";
							case "9":
								return "CPUMOD_I9_U_10";
							default:
								return null;
						}
					}
					if (config == String.Empty)
					{
						switch (grade)
						{
							case "5":
								return "CPUMOD_I5_10";
							case "7":
								return "CPUMOD_I7_10";
							case "9":
								return "CPUMOD_I9_10";
							default:
								return null;
						}
					}
				}
				return null;
			}

			private static string MatchNinthGen(string brandstring, bool isMobile, bool isEccEnabled, Match match)
			{
				
				// Group 3 is the first digit after "-9", which is Y for Y-series parts, and group
				// 4 is the suffix. Intel(R) Core(TM) i9-9900K CPU @ 3.60GHz gives grade 9, pa 9
				// and config K, so CPUMOD_I9_K_9.
				string processor = match.Groups[1].Value;
				string grade = match.Groups[2].Value;
				string pa = match.Groups[3].Value;
				string config = match.Groups[4].Value.Trim();

				if (processor == "i")
				{
					if (pa.ToUpper() == "Y")
                    {
						return "null";
                    }

					if (config == "U")
					{
						switch (grade)
						{
							case "5":
								return "CPUMOD_I5_U_9";
							case "7":
								return "CPUMOD_I7_U_9";
							default:
								return null;
						}
					}
					if (config == "H" || config == "HQ")
					{
						switch (grade)
						{
							case "5":
								return "CPUMOD_I5_HQ_9";
							case "7":
								return "CPUMOD_I7_HQ_9";
							case "9":
								return "CPUMOD_I9_HQ_9";
							default:
								return null;
						}
					}
					if (config == "K")
					{
						switch (grade)
						{
							case "5":
								return "CPUMOD_I5_K_9";
							case "7":
								return "CPUMOD_I7_K_9";
							case "9":
								return "CPUMOD_I9_K_9";
							default:
								return null;
						}
					}
					if (config == "S")
					{
						switch (grade)
						{
							case "5":
								return "CPUMOD_I5_S_9";
							case "7":
								return "CPUMOD_I7_S_9";
							case "9":
								return "CPUMOD_I9_S_9";
							default:
								return null;
						}
					}
					if (config == "T")
					{
						switch (grade)
						{
							case "5":
								return "CPUMOD_I5_T_9";
							case "7":
								return "CPUMOD_I7_T_9";
							case "9":
								return "CPUMOD_I9_T_9";
							default:
								return null;
						}
					}
					if (config == String.Empty)
					{
						switch (grade)
						{
							case "5":
								return "CPUMOD_I5_9";
							case "7":
								return "CPUMOD_I7_9";
							case "9":
								return "CPUMOD_I9_9";
							default:
								return null;
						}
					}
				}
				return null;
			}

			private static string MatchEighthGen(string brandstring, bool isMobile, bool isEccEnabled, Match match)
            {
				
				// Same group layout as MatchNinthGen, but a Y in group 3 selects the Y tokens for
				// grades 5 and 7 before the suffix is considered. Intel(R) Core(TM) i5-8250U CPU @
				// 1.60GHz gives CPUMOD_I5_U_8.
				string processor = match.Groups[1].Value;
				string grade = match.Groups[2].Value;
				string pa = match.Groups[3].Value;
				string config = match.Groups[4].Value.Trim();

				if (processor == "i")
				{
					if (pa.ToUpper() == "Y")
                    {
						switch (grade)
						{
							case "5":
								return "CPUMOD_I5_Y_8";
							case "7":
								return "CPUMOD_I7_Y_8";
							default:
								return null;
						}
					}

					if (config == "U")
					{
						switch (grade)
						{
							case "5":
								return "CPUMOD_I5_U_8";
							case "7":
								return "CPUMOD_I7_U_8";
							default:
								return null;
						}
					}
					if (config == "H" || config == "HQ")
					{
						switch (grade)
						{
							case "5":
								return "CPUMOD_I5_HQ_8";
							case "7":
								return "CPUMOD_I7_HQ_8";
							default:
								return null;
						}
					}
					if (config == "K")
					{
						switch (grade)
						{
							case "5":
								return "CPUMOD_I5_K_8";
							case "7":
								return "CPUMOD_I7_K_8";
							default:
								return null;
						}
					}
					if (config == "S")
					{
						switch (grade)
						{
							case "5":
								return "CPUMOD_I5_S_8";
							case "7":
								return "CPUMOD_I7_S_CFL_8";  // 8400 supporting Desktop Coffee-Lake
							default:
								return null;
						}
					}

					if (config == "T")
					{
						switch (grade)
						{
							case "5":
								return "CPUMOD_I5_T_8";
							case "7":
								return "CPUMOD_I7_T_8";
							default:
								return null;
						}
					}

					if (config == "G")
					{
						switch (grade)
						{
							case "5":
								return "CPUMOD_I5_G_8";
							case "7":
								return "CPUMOD_I7_G_8";
							default:
								return null;
						}
					}

					if (config == String.Empty)
					{
						// A part without a suffix creates a new CPU through the private
						// constructor instead of using Instance, rebuilding the detector arrays on
						// every such call. It then compares that CPU's full signature with
						// CPUID_EAX_KABYLAKE_G.
						CPU cpu = new CPU();
						if (cpu.CpuidEAX == CPUID_EAX_KABYLAKE_G) 
						{
							// Any failure inside this block, including the TestFailureException
							// from the MSR check, is logged at priority 3, and the grade switch
							// below decides instead.
							try
							{
								// Try to access platform identification msr.
								if (!cpu.IsMsrDefined(CPU.MSR_0x17_IA32_PLATFORM_ID))
								{
									throw new TestFailureException(String.Format("Platform does not support MSR = 0x{0:X8} to test for KBL-G", CPU.MSR_0x17_IA32_PLATFORM_ID));
								}

								// And now that we have it, so we need to check if this processor is a KBL-G part before continuing.
								if (((DetectionEngine.Msr.ReadMSR(CPU.MSR_0x17_IA32_PLATFORM_ID) & BITMASK_PLATFORM_ID_BITS) >> 50) == 0x03)
								{
									// Reached when bits 52:50 equal 3, for example a raw value of
									// 0x000C000000000000. The G token is returned for any grade in
									// that case.
									return "CPUMOD_I7_G_8";
								}
							}
							catch(Exception ex)
							{
								Logger.Write(ex.Message, THIS_MODULE, 3);
							}
						}

						switch (grade)
						{
							case "5":
								return "CPUMOD_I5_8";
							case "7":
								return "CPUMOD_I7_CFL_8";  //response to 7700 desktop cpu
							default:
								return null;
						}
					}
				}
				return null;
			}

			private static string MatchXeonE(string brandString, bool isMobile, bool isECCEnabled, Match match)
            {
				// Groups 1 and 2 are the first two digits of the model number, and group 5 is the
				// optional L, M or G suffix. Intel(R) Xeon(R) E-2176G CPU @ 3.70GHz gives family
				// 2, sku 1 and G, so CPUMOD_XEON_E_21_G. A first digit other than 2 returns null.
				string family = match.Groups[1].Value.Trim();
				string sku = match.Groups[2].Value.Trim();
				string ecc = match.Groups[5].Value.Trim();  // "", L, M or G

				if (family != "2") { return null; }

				switch (sku)
				{
					case "1":
						switch (ecc)
						{
							case "":
								return "CPUMOD_XEON_E_21";
							case "L":
								return "CPUMOD_XEON_E_21_L";
							case "M":
								return "CPUMOD_XEON_E_21_M";
							case "G":
								return "CPUMOD_XEON_E_21_G";
						}
						return null;
					case "2":
						switch (ecc)
						{
							case "":
								return "CPUMOD_XEON_E_22";
							case "L":
								return "CPUMOD_XEON_E_22_L";
							case "M":
								return "CPUMOD_XEON_E_22_M";
							case "G":
								return "CPUMOD_XEON_E_22_G";
						}
						return null;
					case "3":
						switch (ecc)
						{
							case "":
								return "CPUMOD_XEON_E_23";
							case "L":
								return "CPUMOD_XEON_E_23_L";
							case "M":
								return "CPUMOD_XEON_E_23_M";
							case "G":
								return "CPUMOD_XEON_E_23_G";
						}
						return null;
					default:
						return null;
				}
			}

			private static string MatchBasinFalls(string brandstring, bool isMobile, bool isEccEnabled, Match match)
			{
				// Family is the first digit after "W-" and sku the second. W-2145 gives
				// CPUMOD_XEON_W21XX with any suffix ignored, and W-1270P gives
				// CPUMOD_XEON_W12XX_P. An M suffix on a W-12 part returns null.
				string family = match.Groups[1].Value.Trim();
				string sku = match.Groups[2].Value.Trim();
				string sk = match.Groups[5].Value.Trim();  // "", "M", "P" or "T"


				switch (family)
				{
					case "1":
						if(sku == "2")
						{
							switch (sk)
							{
								case "":
									return "CPUMOD_XEON_W12XX";
								case "P":
									return "CPUMOD_XEON_W12XX_P";
								case "T":
									return "CPUMOD_XEON_W12XX_T";
							}
							return null;
						}
						return null;
					case "2":
						switch (sku)
						{
							case "1":
								return "CPUMOD_XEON_W21XX";
							case "2":
								return "CPUMOD_XEON_W22XX";
						}
						return null;
					case "3":
						if (sku == "2")
						{
							return "CPUMOD_XEON_W32XX";
						}
						return null;

				}
				return null;

			}

			private static string MatchXeonProcessorScalableFamily_HWID(string brandstring, bool ismobile, bool isECCEnabled, Match match)
			{
				// Intel(R) Xeon(R) Gold 6148 CPU @ 2.40GHz gives tier Gold, family 6, sku 1 and an
				// empty suffix, so CPUMOD_XEON_GOLD_6_1. Tier and first digit must pair as in the
				// branches below (Platinum 8, Gold 6 or 5, Silver 4, Bronze 3). Any other pairing,
				// or a second digit other than 1 or 2, returns null.
				string tier = match.Groups[1].Value.Trim();
				string family = match.Groups[2].Value.Trim();
				string sku = match.Groups[3].Value.Trim();
				string k = match.Groups[4].Value.Trim();

				// isK stays true only when the suffix holds none of the listed letters. An empty
				// suffix, or one made only of P or F, keeps it true; any listed letter such as M,
				// L or T makes every branch return null.
				bool isK = true;

				foreach (char c in "VTMCLNSTUVY".ToCharArray())
				{
					if (k.Contains(c))
					{
						isK = false;
					}
				}

				if (tier.Equals("Platinum"))
				{
					if (family == "8")
					{
						if (sku == "1")
						{
							if (isK) { return "CPUMOD_XEON_PLATINUM_8_1"; }
						}
						else if (sku == "2")
						{
							if (isK) { return "CPUMOD_XEON_PLATINUM_8_2"; }
						}
					}
				}
				else if (tier.Equals("Gold"))
				{
					if (family == "6")
					{
						if (sku == "1")
						{
							if (isK) { return "CPUMOD_XEON_GOLD_6_1"; }
						}
						else if (sku == "2")
						{
							if (isK) { return "CPUMOD_XEON_GOLD_6_2"; }
						}
					}
					else if (family == "5")
					{
						if (sku == "1")
						{
							if (isK) { return "CPUMOD_XEON_GOLD_5_1"; }
						}
						else if (sku == "2")
						{
							if (isK) { return "CPUMOD_XEON_GOLD_5_2"; }
						}
					}
				}
				else if (tier.Equals("Silver"))
				{
					if (family == "4")
					{
						if (sku == "1")
						{
							if (isK) { return "CPUMOD_XEON_SILVER_4_1"; }
						}
						else if (sku == "2")
						{
							if (isK) { return "CPUMOD_XEON_SILVER_4_2"; }
						}
					}
				}
				else if (tier.Equals("Bronze"))
				{
					if (family == "3")
					{
						if (sku == "1")
						{
							if (isK) { return "CPUMOD_XEON_BRONZE_3_1"; }
						}
						else if (sku == "2")
						{
							if (isK) { return "CPUMOD_XEON_BRONZE_3_2"; }
						}
					}
				}


				return null;
			}



			private static string MatchXeonUpws(string brandstring, bool ismobile, bool isECCEnabled, Match match)
			{
				string sk = match.Groups[1].Value.Trim();  // "" or "M"
				string gen = match.Groups[2].Value.Trim().ToUpper();  // "V5", "V6", "v5" , "v6" or ""


				// gen has already been upper-cased, and Contains means the generation can appear
				// anywhere in the captured word. Intel(R) Xeon(R) CPU E3-1245 v5 @ 3.50GHz
				// captures a space in group 1 (trimmed to empty) and v5 in group 2, giving
				// CPUMOD_XEON_E3_V5. E3-1270L v3 gives CPUMOD_XEON_E3_L_V3.
				if (gen.Contains("V3") || gen.Contains("v3"))
				{
					switch (sk)
					{
						case "":
							{
								return "CPUMOD_XEON_E3_V3";
							}
						case "L":
							{
								return "CPUMOD_XEON_E3_L_V3";
							}
					}
					return null;
				}
				else if (gen.Contains("V2") || gen.Contains("v2"))
				{
					switch (sk)
					{
						case "":
							{
								return "CPUMOD_XEON_E3_V2";
							}
						case "L":
							{
								return "CPUMOD_XEON_E3_L_V2";
							}
					}
					return null;
				}
				else if (gen.Contains("V5") || gen.Contains("v5"))
				{
					switch (sk)
					{
						case "":
							{
								return "CPUMOD_XEON_E3_V5";
							}
						case "L":
							{
								return "CPUMOD_XEON_E3_L_V5";
							}
						case "M":
							{
								return "CPUMOD_XEON_E3_M_V5";
							}
					}
					return null;
				}
				else if (gen.Contains("V6") || gen.Contains("v6"))
				{
					switch (sk)
					{
						case "":
							{
								return "CPUMOD_XEON_E3_V6";
							}
						case "L":
							{
								return "CPUMOD_XEON_E3_L_V6";
							}

						case "M":
							{
								return "CPUMOD_XEON_E3_M_V6";
							}
					}
					return null;
				}
				else
				{
					// No recognised generation in the suffix: plain and L parts get the base
					// tokens, and an M part returns null.
					switch (sk)
					{
						case "":
							{
								return "CPUMOD_XEON_E3";
							}
						case "L":
							{
								return "CPUMOD_XEON_E3_L";
							}
					}
					return null;
				}
			}

			private static string MatchIvyTownHaswellEp(string brandstring, bool isMobile, bool isECCEnabled, Match match)
			{
				// Group 1 is the digit after "E5-" (1, 2 or 4), group 2 the optional letter and
				// group 4 the generation digit. Intel(R) Xeon(R) CPU E5-2680 v4 @ 2.40GHz gives 2,
				// an empty letter and 4, so CPUMOD_XEON_E526XX_V4. Version 5 strings and the
				// 4-socket v3 number reach no branch and return null.
				int model = Convert.ToInt32(match.Groups[1].Value);
				string sk = match.Groups[2].Value;		// "" or "A" or "B" or "C" or "L" or "W"
				string gen = match.Groups[4].Value;		// "2" or "3" or "4" or "5"

				if (gen.Equals("2"))
				{
					switch (model)
					{
						case 1:
							if (sk.Equals(""))
							{
								return "CPUMOD_XEON_E516XX_V2";
							}
							else if (sk.Equals("L"))
							{
								return "CPUMOD_XEON_E516XXL_V2";
							}
							else if (sk.Equals("W"))
							{
								return "CPUMOD_XEON_E516XXW_V2";
							}

							return null;
						case 2:
							if (sk.Equals(""))
							{
								return "CPUMOD_XEON_E526XX_V2";
							}
							else if (sk.Equals("L"))
							{
								return "CPUMOD_XEON_E526XXL_V2";
							}
							else if (sk.Equals("W"))
							{
								return "CPUMOD_XEON_E526XXW_V2";
							}

							return null;
						case 4:
							return "CPUMOD_XEON_E546XX_V2";
						default:
							return null;
					}
				}
				else if (gen.Equals("3"))
				{
					switch (model)
					{
						case 1:
							if (sk.Equals(""))
							{
								return "CPUMOD_XEON_E516XX_V3";
							}
							else if (sk.Equals("L"))
							{
								return "CPUMOD_XEON_E516XXL_V3";
							}
							else if (sk.Equals("W"))
							{
								return "CPUMOD_XEON_E516XXW_V3";
							}

							return null;
						case 2:
							if (sk.Equals(""))
							{
								return "CPUMOD_XEON_E526XX_V3";
							}

							else if (sk.Equals("A"))
							{
								return "CPUMOD_XEON_E526XXA_V3";
							}
							else if (sk.Equals("B"))
							{
								return "CPUMOD_XEON_E526XXB_V3";
							}
							else if (sk.Equals("C"))
							{
								return "CPUMOD_XEON_E526XXC_V3";
							}

							else if (sk.Equals("L"))
							{
								return "CPUMOD_XEON_E526XXL_V3";
							}
							else if (sk.Equals("W"))
							{
								return "CPUMOD_XEON_E526XXW_V3";
							}

							return null;
						default:
							return null;
					}
				}
				else if (gen.Equals("4"))
				{
					switch (model)
					{
						case 1:
							if (sk.Equals(""))
							{
								return "CPUMOD_XEON_E516XX_V4";
							}
							else if (sk.Equals("L"))
							{
								return "CPUMOD_XEON_E516XXL_V4";
							}
							else if (sk.Equals("W"))
							{
								return "CPUMOD_XEON_E516XXW_V4";
							}

							return null;
						case 2:
							if (sk.Equals(""))
							{
								return "CPUMOD_XEON_E526XX_V4";
							}
							else if (sk.Equals("A"))
							{
								return "CPUMOD_XEON_E526XXA_V4";
							}
							else if (sk.Equals("B"))
							{
								return "CPUMOD_XEON_E526XXB_V4";
							}
							else if (sk.Equals("C"))
							{
								return "CPUMOD_XEON_E526XXC_V4";
							}

							else if (sk.Equals("L"))
							{
								return "CPUMOD_XEON_E526XXL_V4";
							}
							else if (sk.Equals("W"))
							{
								return "CPUMOD_XEON_E526XXW_V4";
							}

							return null;
						case 4:
							if (sk.Equals(""))
							{
								return "CPUMOD_XEON_E546XX_V4";
							}

							return null;
						default:
							return null;
					}
				}

				return null;
			}

			private static string MatchRomley(string brandstring, bool isMobile, bool isECCEnabled, Match match)
			{
				// Only strings without a version suffix reach this handler, because the regex
				// needs a character other than v or V right after the space that follows the
				// number. That keeps it apart from the versioned strings handled above. E5-2670 0
				// gives model 2 and CPUMOD_XEON_E526XX.
				int model = Convert.ToInt32(match.Groups[1].Value);
				string sk = match.Groups[2].Value;  // "" or "L" or "W"

				switch (model)
				{
					case 1:
						if (sk.Equals(""))
						{
							return "CPUMOD_XEON_E516XX";
						}
						else if (sk.Equals("L"))
						{
							return "CPUMOD_XEON_E516XXL";
						}
						else if (sk.Equals("W"))
						{
							return "CPUMOD_XEON_E516XXW";
						}

						return null;
					case 2:
						if (sk.Equals(""))
						{
							return "CPUMOD_XEON_E526XX";
						}
						else if (sk.Equals("L"))
						{
							return "CPUMOD_XEON_E526XXL";
						}
						else if (sk.Equals("W"))
						{
							return "CPUMOD_XEON_E526XXW";
						}

						return null;
					case 4:
						return "CPUMOD_XEON_E546XX";
					default:
						return null;
				}
			}

			private static string MatchSandyBridge(string brandstring, bool ismobile, bool isECCEnabled, Match match)
			{
				// Group 1 is the grade (5 or 7), and group 2 is one letter or space followed by
				// any E's. Intel(R) Core(TM) i5-2520M CPU gives 5 and M, so CPUMOD_I5_M_2. i7-2600
				// CPU captures a space that trims to empty, giving CPUMOD_I7_2. A suffix outside
				// the class, such as K, means no match, and the brand string is returned.
				int model = Convert.ToInt32(match.Groups[1].Value);
				string sk = match.Groups[2].Value.Trim();  // "" or "M"

				if (model == 7)
				{
					if (sk == String.Empty)
						return "CPUMOD_I7_2";
					switch (sk.Substring(0, 1))
					{
						case "E":
							return "CPUMOD_I7_E_2";
						case "M":
							return "CPUMOD_I7_M_2";
						case "Q":
							// For the Q, L and U forms, a second character E selects the E token;
							// otherwise the plain letter token is returned.
							if (sk.Length == 2 && sk.Substring(1, 1) == "E")
								return "CPUMOD_I7_QE_2";
							return "CPUMOD_I7_Q_2";
						case "L":
							if (sk.Length == 2 && sk.Substring(1, 1) == "E")
								return "CPUMOD_I7_LE_2";
							return "CPUMOD_I7_L_2";
						case "U":
							if (sk.Length == 2 && sk.Substring(1, 1) == "E")
								return "CPUMOD_I7_UE_2";
							return "CPUMOD_I7_U_2";
						case "X":
							return "CPUMOD_I7_X_2";
						case "S":
							return "CPUMOD_I7_S_2";
						case "T":
							return "CPUMOD_I7_T_2";
					}
					return null;
				}
				else
				{
					if (sk == String.Empty)
						return "CPUMOD_I5_2";
					switch (sk.Substring(0, 1))
					{
						case "E":
							return "CPUMOD_I5_E_2";
						case "M":
							return "CPUMOD_I5_M_2";
						case "Q":
							if (sk.Length == 2 && sk.Substring(1, 1) == "E")
								return "CPUMOD_I5_QE_2";
							return "CPUMOD_I5_Q_2";
						case "L":
							if (sk.Length == 2 && sk.Substring(1, 1) == "E")
								return "CPUMOD_I5_LE_2";
							return "CPUMOD_I5_L_2";
						case "U":
							if (sk.Length == 2 && sk.Substring(1, 1) == "E")
								return "CPUMOD_I5_UE_2";
							return "CPUMOD_I5_U_2";
						case "S":
							return "CPUMOD_I5_S_2";
						case "T":
							return "CPUMOD_I5_T_2";
					}
					return null;
				}
			}

			private static string MatchIvyBridge(string brandstring, bool ismobile, bool isECCEnabled, Match match)
			{
				// Same layout as MatchSandyBridge, with Y added to the class. A lone E maps to the
				// ME token, and i5-3317U gives CPUMOD_I5_U_3.
				int model = Convert.ToInt32(match.Groups[1].Value);
				string sk = match.Groups[2].Value.Trim();  // "" or "M"

				if (model == 7)
				{
					if (sk == String.Empty)
						return "CPUMOD_I7_3";
					switch (sk.Substring(0, 1))
					{
						case "M":
							if (sk.Length == 2 && sk.Substring(1, 1) == "E")
								return "CPUMOD_I7_ME_3";
							return "CPUMOD_I7_M_3";
						case "Q":
							if (sk.Length == 2 && sk.Substring(1, 1) == "E")
								return "CPUMOD_I7_QE_3";
							return "CPUMOD_I7_Q_3";
						case "L":
							if (sk.Length == 2 && sk.Substring(1, 1) == "E")
								return "CPUMOD_I7_LE_3";
							return "CPUMOD_I7_L_3";
						case "U":
							if (sk.Length == 2 && sk.Substring(1, 1) == "E")
								return "CPUMOD_I7_UE_3";
							return "CPUMOD_I7_U_3";
						case "X":
							return "CPUMOD_I7_X_3";
						case "S":
							return "CPUMOD_I7_S_3";
						case "T":
							return "CPUMOD_I7_T_3";
						case "E":
							return "CPUMOD_I7_ME_3";
						case "Y":
							return "CPUMOD_I7_Y_3";
					}
					return null;
				}
				else
				{
					if (sk == String.Empty)
						return "CPUMOD_I5_3";
					switch (sk.Substring(0, 1))
					{
						case "M":
							if (sk.Length == 2 && sk.Substring(1, 1) == "E")
								return "CPUMOD_I5_ME_3";
							return "CPUMOD_I5_M_3";
						case "L":
							if (sk.Length == 2 && sk.Substring(1, 1) == "E")
								return "CPUMOD_I5_LE_3";
							return "CPUMOD_I5_L_3";
						case "U":
							if (sk.Length == 2 && sk.Substring(1, 1) == "E")
								return "CPUMOD_I5_UE_3";
							return "CPUMOD_I5_U_3";
						case "Q":
							if (sk.Length == 2 && sk.Substring(1, 1) == "E")
								return "CPUMOD_I5_QE_3";
							return "CPUMOD_I5_Q_3";
						case "S":
							return "CPUMOD_I5_S_3";
						case "T":
							return "CPUMOD_I5_T_3";
						case "E":
							return "CPUMOD_I5_ME_3";
						case "Y":
							return "CPUMOD_I5_Y_3";
					}
					return null;
				}
			}

			private static string MatchHaswell(string brandstring, bool ismobile, bool isECCEnabled, Match match)
			{
				// The capture is one letter from the class followed only by E's. For the letter
				// branches, a bare letter returns a token and a letter followed by E returns null.
				// Intel(R) Core(TM) i7-4700HQ CPU captures just H, because the Q is not in E*,
				// giving CPUMOD_I7_HQ_4. i7-4770 CPU gives CPUMOD_I7_4.
				int model = Convert.ToInt32(match.Groups[1].Value);
				string sk = match.Groups[2].Value.Trim();  // "" or "M"

				if (model == 7)
				{
					if (sk == String.Empty)
						return "CPUMOD_I7_4";
					switch (sk.Substring(0, 1))
					{
						case "M":	// m or mq
							if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) != "E"))
								return "CPUMOD_I7_M_4";
							return null;
						case "Q":	// q or qm
							if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) != "E"))
								return "CPUMOD_I7_Q_4";
							return null;
						case "L":	// l or ql
							if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) != "E"))
								return "CPUMOD_I7_L_4";
							return null;
						case "U":	// u or uq
							if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) != "E"))
								return "CPUMOD_I7_U_4";
							return null;
						case "H":	// only hq
							if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) == "Q"))
								return "CPUMOD_I7_HQ_4";
							return null;
						case "X":
							return "CPUMOD_I7_X_4";
						case "S":
							return "CPUMOD_I7_S_4";
						case "T":
							return "CPUMOD_I7_T_4";
						case "Y":
							return "CPUMOD_I7_Y_4";
					}
					return null;
				}
				else if (model == 5)
				{
					if (sk == String.Empty)
						return "CPUMOD_I5_4";
					switch (sk.Substring(0, 1))
					{
						case "M":	// m or mq
							if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) != "E"))
								return "CPUMOD_I5_M_4";
							return null;
						case "L":	// l or ql
							if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) != "E"))
								return "CPUMOD_I5_L_4";
							return null;
						case "U":	// u or uq
							if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) != "E"))
								return "CPUMOD_I5_U_4";
							return null;
						case "Q":	// q or qm
							if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) != "E"))
								return "CPUMOD_I5_Q_4";
							return null;
						case "H":	// only hq
							if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) == "Q"))
								return "CPUMOD_I5_HQ_4";
							return null;
						case "S":
							return "CPUMOD_I5_S_4";
						case "T":
							return "CPUMOD_I5_T_4";
						case "Y":
							return "CPUMOD_I5_Y_4";
					}
					return null;
				}
				else
				{
					if (sk == String.Empty)
						return null; // 4-gen Haswells do not support ix 4-series processor
					switch (sk.Substring(0, 1))
					{
						case "M":	// m
							if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) != "E"))
								return "CPUMOD_I3_M_4";
							return null;
						case "L":	// l
							if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) != "E"))
								return "CPUMOD_I3_L_4";
							return null;
						case "U":	// u
							if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) != "E"))
								return "CPUMOD_I3_U_4";
							return null;
						case "Q":	// q
							if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) != "E"))
								return "CPUMOD_I3_Q_4";
							return null;
						case "Y":
							return "CPUMOD_I3_Y_4";
					}
					return null;
				}
			}

			private static string MatchSkylake(string brandstring, bool ismobile, bool isECCEnabled, Match match)
            {
				// Group 2 is i or m, group 3 the grade and group 4 one class character followed by
				// E's. The greedy \d{2,} gives back digits as needed, so i7-6700HQ leaves H in
				// group 4 and yields CPUMOD_I7_HQ_6. m3-6Y30 takes the m branch and yields
				// CPUMOD_M3_Y_6 without looking at the suffix.
				string proc = match.Groups[2].Value;
				int model = Convert.ToInt32(match.Groups[3].Value);
				string sk = match.Groups[4].Value.Trim();  // "" or "M"

				if (proc.Equals("i"))
				{
					if (model == 7)
					{
						if (sk == String.Empty)
							return "CPUMOD_I7_6";
						switch (sk.Substring(0, 1))
						{
							case "U":	// u or uq
								if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) != "E"))
									return "CPUMOD_I7_U_6";
								return null;
							case "H":	// only hq
								if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) == "Q"))
									return "CPUMOD_I7_HQ_6";
								return null;
							case "S":
								return "CPUMOD_I7_S_6";
							case "T":
								return "CPUMOD_I7_T_6";
							default:
								return null;
						}
					}
					else if (model == 5)
					{
						if (sk == String.Empty)
							return "CPUMOD_I5_6";
						switch (sk.Substring(0, 1))
						{
							case "U":	// u or uq          
								if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) != "E"))
									return "CPUMOD_I5_U_6";
								return null;
							case "H":	// only hq
								if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) == "Q"))
									return "CPUMOD_I5_HQ_6";
								return null;
							case "S":
								return "CPUMOD_I5_S_6";
							case "T":
								return "CPUMOD_I5_T_6";
							default:
								return null;
						}
					}
					else if (model == 3)
					{
						if (sk == String.Empty)
							return null; // 6-gen Skylake do not support i3 6-series processor
						string sk_model = sk.Substring(0, 1);
						if (sk_model == "U")
						{
							if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) != "E"))
								return "CPUMOD_I3_U_6";
							return null;
						}
						return null;
					}
				}
				else
				{
					switch (model)
					{
						case 3:
							return "CPUMOD_M3_Y_6";
						case 5:
							return "CPUMOD_M5_Y_6";
						case 7:
							return "CPUMOD_M7_Y_6";
					}
					return null;
				}
				return null;

			}

			private static string MatchKabylake(string brandstring, bool ismobile, bool isECCEnabled, Match match)
			{
				// Y parts are recognised from the literal text "i7-7Y" or "i5-7Y" before the
				// suffix is examined, because that Y sits before the digits and is not captured.
				// In the m branch only grade 3 produces a token.
				string proc = match.Groups[2].Value;
				int model = Convert.ToInt32(match.Groups[3].Value);
				string sk = match.Groups[4].Value.Trim();  // "" or "M"

				if (proc.Equals("i"))
				{
					if (model == 7)
					{
						if (brandstring.Contains("i7-7Y"))
						{
							return "CPUMOD_I7_Y_7";
						}
						if (sk == String.Empty)
							return "CPUMOD_I7_7";
						switch (sk.Substring(0, 1))
						{
							case "U":	// u or uq
								if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) != "E"))
									return "CPUMOD_I7_U_7";
								return null;
							case "H":	// only hq
								if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) == "Q"))
									return "CPUMOD_I7_HQ_7";
								return null;
							case "S":
								return "CPUMOD_I7_S_7";
							case "T":
								return "CPUMOD_I7_T_7";
							default:
								return null;
						}
					}
					else if (model == 5)
					{
						if (brandstring.Contains("i5-7Y"))
						{
							return "CPUMOD_I5_Y_7";
						}
						if (sk == String.Empty)
							return "CPUMOD_I5_7";
						switch (sk.Substring(0, 1))
						{
							case "U":	// u or uq          
								if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) != "E"))
									return "CPUMOD_I5_U_7";
								return null;
							case "H":	// only hq
								if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) == "Q"))
									return "CPUMOD_I5_HQ_7";
								return null;
							case "S":
								return "CPUMOD_I5_S_7";
							case "T":
								return "CPUMOD_I5_T_7";
							default:
								return null;
						}
					}
					else if (model == 3)
					{
						if (sk == String.Empty)
							return null; // 7-gen Kabylake do not support i3 7-series processor
						string sk_model = sk.Substring(0, 1);
						if (sk_model == "U")
						{
							if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) != "E"))
								return "CPUMOD_I3_U_7";
							return null;
						}
						return null;
					}
				}
				else
				{
					if (model == 3)
						return "CPUMOD_M3_Y_7";
				}
				return null;

			}

			private static string MatchBroadwell(string brandstring, bool ismobile, bool isECCEnabled, Match match)
			{
				// The second regex alternative sets group 4 to M. For Intel(R) Core(TM) M-5Y70
				// CPU, group 1 is M-5Y70, whose characters 2 to 4 are 5Y7, giving CPUMOD_M_5Y7.
				// Otherwise group 2 is the grade and group 3 a letter from the class followed by
				// E's, so i7-5500U gives CPUMOD_I7_U_5.
				if (match.Groups[4].Value == "M")
				{
					switch (match.Groups[1].Value.Substring(2, 3))
					{
						case "5Y7":
							return "CPUMOD_M_5Y7";
						case "5Y5":
							return "CPUMOD_M_5Y5";
						case @"5Y3":
							return "CPUMOD_M_5Y3";
						case @"5Y1":
							return "CPUMOD_M_5Y1";
						default:
							return null;
					}
				}

				int model = Convert.ToInt32(match.Groups[2].Value);
				string sk = match.Groups[3].Value.Trim();  // "" or "M"

				if (model == 7)
				{
					if (sk == String.Empty)
						return null;
					switch (sk.Substring(0, 1))
					{
						case "U":
							if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) != "E"))
								return "CPUMOD_I7_U_5";
							return null;
						case "H":
							if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) == "Q"))
								return "CPUMOD_I7_HQ_5";
							return null;
						default:
							return null;
					}
				}
				else if (model == 5)
				{
					if (sk == String.Empty)
						return null;
					switch (sk.Substring(0, 1))
					{
						case "U":
							if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) != "E"))
								return "CPUMOD_I5_U_5";
							return null;
						case "H":
							if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) == "Q"))
								return "CPUMOD_I5_H_5";
							return null;
						default:
							return null;
					}
				}
				else
				{
					if (sk == String.Empty)
						return null;
					switch (sk.Substring(0, 1))
					{
						case "U":
							if (sk.Length == 1 || (sk.Length == 2 && sk.Substring(1, 1) != "E"))
								return "CPUMOD_I3_U_5";
							return null;
						default:
							return null;
					}
				}
			}
			private static string MatchConroe(string brandString, bool isMoble, bool isECCEnabled, Match match)
			{
				// Group 1 is Duo or Extreme, group 2 the optional E or X and group 3 the first
				// model digit; last_three joins groups 2 and 3. Intel(R) Core(TM)2 Duo CPU E8400 @
				// 3.00GHz gives Duo and E8, hence CPUMOD_WLF. The tests run top to bottom, so E4
				// and E6 Duo parts are caught before the general E rule. Several non-Duo forms
				// return the brand string itself as the token.
				string retStr;

				bool is_duo = (match.Groups[1].Value == "Duo");
				bool is_extreme = (match.Groups[1].Value == "Extreme");

				char output_char = '\0';
				if (match.Groups[2].Length > 0)
				{
					output_char = match.Groups[2].Value[0];
				}

				int output_digit = Convert.ToInt32(match.Groups[3].Value);
				string last_three = match.Groups[2].Value + match.Groups[3].Value;

				if (last_three == "E8" && is_duo)
				{
					retStr = "CPUMOD_WLF";
				}
				else if (last_three == "E4" && is_duo)
				{
					retStr = "CPUMOD_CONROE_E4";
				}
				else if (last_three == "4" && !is_duo && !is_extreme)
				{
					retStr = brandString;
				}
				else if (last_three == "E6" && is_duo)
				{
					retStr = "CPUMOD_CONROE_E6";
				}
				else if (last_three == "E6" && !is_duo && !is_extreme)
				{
					retStr = brandString;
				}
				else if (output_char == 'E' && output_digit != 6 && is_duo)
				{
					retStr = "CPUMOD_CONROE";
				}
				else if (last_three == "6" && !is_duo && !is_extreme)
				{
					retStr = brandString;
				}
				else if (output_char == 'X')
				{
					retStr = "CPUMOD_CONROEEE";
				}
				else
				{
					retStr = null;
				}

				return retStr;
			}

			private static string MatchKentsfield(string brandString, bool isMobile, bool isECCEnabled, Match match)
			{
				// The @ x.xxGHz form leaves output_string empty, and the result is null. Intel(R)
				// Core(TM)2 Quad CPU Q9550 @ 2.83GHz gives Q9, so CPUMOD_YFD, or CPUMOD_PQC_9 when
				// isMobile is set. Any other series returns null.
				string retStr = null;
				bool is_quad = (match.Groups[1].Value == "Quad");
				string output_string = String.Empty;
				if (!match.Groups[2].Success)  //GroupCollection[2] represents: "(?:@\s+(\d.\d\d)GHz)" @ 2.33 GHz; Found in Mobile SKUs
				{
					output_string = match.Groups[3].Value + match.Groups[4].Value;   //Concat "(Q|QX)(\d)\d{3}" under Desktop SKUs
				}

				if (output_string == "Q9" && is_quad && !isMobile)
				{
					retStr = "CPUMOD_YFD";
				}
				else if (output_string == "Q9" && is_quad && isMobile)
				{
					retStr = "CPUMOD_PQC_9";
				}

				return retStr;
			}

			private static string MatchMeromDualCore(string brandString, bool isMobile, bool isECCEnabled, Match match)
			{
				// Joins the letter and the first model digit, so T7500 gives T7. Only the T7 case
				// consults the running processor's signature rather than the brand string.
				switch (match.Groups[2].Value + match.Groups[3].Value)
				{
					case "T5":
						return "CPUMOD_MDC_5";
					case "T6":
						return "CPUMOD_PRN_6";
					case "T7":
						// IDExtended 1 with family 6 and model 7, as from A = 0x00010676, gives
						// CPUMOD_PRN_7; every other signature gives CPUMOD_MDC_7.
						if (CPU.IDExtended() == 1 && CPU.IDFamily() == 6 && CPU.IDModel() == 7)
						{
							return "CPUMOD_PRN_7";
						}
						return "CPUMOD_MDC_7";
					case "T8":
						return "CPUMOD_PRN_8";
					case "T9":
						return "CPUMOD_PRN_9";
					case "L7":
						return "CPUMOD_MDC_LV7";
					case "U7":
						return "CPUMOD_MDC_ULV7";
					case "P7":
						return "CPUMOD_PRN_P7";
					case "P8":
						return "CPUMOD_PRN_P8";
					case "P9":
						return "CPUMOD_PRN_P9";
					case "L9":
						return "CPUMOD_PRN_LV9";
					case "U9":
						return "CPUMOD_PRN_ULV9";
					default:
						return null;
				}
			}

			private static string MatchPiketon(string stringBuilder, bool isMobile, bool isECCEnabled, Match match)
			{
				string retStr = null;

				// Group 1 is the grade, group 2 the optional letter and group 4 the three-digit
				// number; plusone is its hundreds digit. Intel(R) Core(TM) i7 CPU Q 720 @ 1.60GHz
				// gives 7, Q and 7, so CPUMOD_I7_Q. i7 CPU 870 has no letter, so with isECCEnabled
				// false and hundreds digit 8 it gives CPUMOD_I7_8. isECCEnabled comes from
				// IsECCEnabledArrandale in GetModel.
				int predecessor = Convert.ToInt32(match.Groups[1].Value);
				string optionalLetter = match.Groups[2].Value;
				int plusone = Convert.ToInt32(match.Groups[4].Value) / 100;

				if (predecessor == 7)
				{
					switch (optionalLetter)
					{
						case "X":
							if (plusone == 8)
							{
								retStr = "CPUMOD_I7_X_8";
							}
							break;
						case "S":
							if (plusone == 8)
							{
								retStr = "CPUMOD_I7_S_8";
							}
							break;
						case "Q":
							retStr = "CPUMOD_I7_Q";
							break;
						case "M":
							retStr = "CPUMOD_I7_M";
							break;
						case "L":
							retStr = isECCEnabled ? "CPUMOD_I7_LE" : "CPUMOD_I7_L";
							break;
						case "U":
							retStr = isECCEnabled ? "CPUMOD_I7_UE" : "CPUMOD_I7_U";
							break;
						default:
							if (isECCEnabled)
							{
								retStr = "CPUMOD_I7_E";
							}
							else if (plusone == 8)
							{
								retStr = "CPUMOD_I7_8";
							}
							break;
					}
				}
				else if (predecessor == 5)
				{
					if (optionalLetter == "X")
					{
						retStr = "CPUMOD_I5_X";
					}
					else
					{
							retStr = isECCEnabled ? "CPUMOD_I5_E" : "CPUMOD_I5";
					}
				}
				return retStr;
			}
		}
		#endregion
		#region Cache detection

		/// <summary>
		/// Base class for the two CPUID cache probes. The static GetSize methods choose a probe,
		/// and the private GetSize checks support again before calling the subclass's DoGetSize.
		/// </summary>
		private abstract class CacheIdentifier
		{
			public enum CacheType
			{
				/// <summary>
				/// The enum values equal the cache level numbers, so the leaf 4 probe compares them
				/// directly with the level field.
				/// </summary>
				L2 = 0x2,
				L3 = 0x3,
			}

			private readonly CPU _cpu;

			/// <summary>
			/// Returns the cache size.
			/// </summary>
			/// <param name="cpu"></param>
			/// <param name="type">The cache type to lookup.</param>
			/// <returns>The Cache size.</returns>
			public static string GetSize(CPU cpu, CacheType type)
			{
				// Leaf 4 is preferred, and leaf 2 is tried only when leaf 4 is unsupported. It is
				// not tried when leaf 4 lacks the requested level, because DoGetSize throws in
				// that case instead of returning null. The null check below is therefore reached
				// only when neither leaf is supported.
				string result = null;

				CacheIdentifier cacheIdentifier = new CacheIdentifierViaCpuid4(cpu);
				if (cacheIdentifier.IsSupported())
				{
					result = cacheIdentifier.GetSize(type);
				}
				else
				{
					cacheIdentifier = new CacheIdentifierViaCpuid2(cpu);
					if (cacheIdentifier.IsSupported())
					{
						result = cacheIdentifier.GetSize(type);
					}
				}

				if (result == null)
				{
					throw new DetectionException("Cache size not detectable using CPUID 2 or 4");
				}

				return result;
			}

			/// <summary>
			/// Returns the cache size.
			/// </summary>
			/// <param name="cpu"></param>
			/// <param name="type">The cache type to lookup.</param>
			/// <param name="lp">Logical Processor for which the Cache size is requested</param>
			/// <returns>The Cache size.</returns>
			public static string GetSize(CPU cpu, CacheType type, ILogicalProcessor lp)
			{
				// Same selection as the overload above, with every support check and query run on
				// lp.
				string result = null;

				CacheIdentifier cacheIdentifier = new CacheIdentifierViaCpuid4(cpu);
				if (cacheIdentifier.IsSupported(lp))
				{
					result = cacheIdentifier.GetSize(type, lp);
				}
				else
				{
					cacheIdentifier = new CacheIdentifierViaCpuid2(cpu);
					if (cacheIdentifier.IsSupported(lp))
					{
						result = cacheIdentifier.GetSize(type, lp);
					}
				}

				if (result == null)
				{
					throw new DetectionException("Cache size not detectable using CPUID 2 or 4");
				}

				return result;
			}

			private string GetSize(CacheType cType)
			{
				// The support check is repeated here, so the chosen leaf's availability is queried
				// a second time before DoGetSize runs.
				if (!IsSupported())
				{
					throw new DetectionException("Attempted CacheIdentifier.GetSize() using an unsupported method.");
				}
				return DoGetSize(cType);
			}

			private string GetSize(CacheType cType, ILogicalProcessor lp)
			{
				if (!IsSupported(lp))
				{
					throw new DetectionException("Attempted CacheIdentifier.GetSize() using an unsupported method.");
				}
				return DoGetSize(cType, lp);
			}

			/// <summary>
			/// Must be implemented in child classes to determine if the technique is supported
			/// </summary>
			/// <returns></returns>
			protected abstract bool IsSupported();

			/// <summary>
			/// Must be implemented in child classes to determine if the technique is supported for a specific CPU
			/// </summary>
			/// <returns></returns>
			protected abstract bool IsSupported(ILogicalProcessor lp);

			/// <summary>
			/// Cache identification child classes must implement this method
			/// </summary>
			/// <param name="cType"></param>
			/// <returns></returns>
			protected abstract string DoGetSize(CacheType cType);

			/// <summary>
			/// Cache identification child classes must implement this method
			/// </summary>
			/// <param name="cType"></param>
			/// <param name="lp">Logical Processor for which to get the cache size.</param>
			/// <returns></returns>
			protected abstract string DoGetSize(CacheType cType, ILogicalProcessor lp);

			/// <summary>
			/// Creates a new <c>CacheIdentifier</c> instance.
			/// </summary>
			protected CacheIdentifier(CPU cpu)
			{
				_cpu = cpu;
			}
		}

		private class CacheIdentifierViaCpuid4 : CacheIdentifier
		{
			/// <summary>
			/// Unit suffixes indexed by how many times the byte count was divided by 1024: bytes,
			/// k, M, G, T.
			/// </summary>
			private static readonly string[] Units = {"b", "k", "M", "G", "T"};

			public CacheIdentifierViaCpuid4(CPU cpu)
				: base(cpu)
			{
			}

			protected override bool IsSupported()
			{
				return IsInstructionSupported(CpuQueryType.CacheParameters);
			}

			/// <summary>
			/// Check if support for CPUID 4
			/// </summary>
			/// <returns></returns>
			protected override bool IsSupported(ILogicalProcessor lp)
			{
				return IsInstructionSupported(CpuQueryType.CacheParameters, lp);
			}

			/// <summary>
			/// Walks leaf 4 subleaves from 0 until one reports cache type 0 in A bits 4:0. It stops
			/// at the first unified cache (type 3) whose level, in A bits 7:5, equals the requested
			/// level.
			/// </summary>
			protected override string DoGetSize(CacheType cType)
			{
				string result = null;
				uint ecx = 0;
				CpuId fbC4 = DetectionEngine.CpuIdApi.GetCpuId(CpuQueryType.CacheParameters, ecx++);
				while ((fbC4.A & 0x1F) != 0)
				{
					uint levelType = fbC4.A & 0x0F;
					uint levelValue = (fbC4.A >> 5) & 0x07;
					if (levelType == 3 && levelValue == (uint)cType)
					{
						// Bytes in one cache instance, computed as four fields, each stored minus
						// one, multiplied together: B bits 31:22, 21:12 and 11:0, and C as the set
						// count. For B = 0x03C0003F and C = 0x1FFF that is 16 × 1 × 64 × 8192 =
						// 8388608.
						uint waySize = ((fbC4.B >> 22) & 0x3FF) + 1;
						uint lineSize = ((fbC4.B >> 12) & 0x3FF) + 1;
						uint lineCount = (fbC4.B & 0xFFF) + 1;
						uint sets = fbC4.C + 1;
						uint totalCache = waySize*lineSize*lineCount*sets;

						// Logical processors per package
						uint logicalProcessorCount = (FeatureBits().B >> EXTENDED_SHIFT) & 0xFF;

						// Logical processors sharing this cache
						uint threadsSharingCache = ((fbC4.A >> 14) & 0xFFF) + 1;

						// Scales the per-instance size to the package: it is multiplied by the
						// leaf 1 logical processor count and divided by the thread count from A
						// bits 25:14 plus one. With 8388608 bytes, 12 logical processors and 16
						// sharing threads the result is 6291456, reported as 6M. Integer division
						// drops any remainder.
						result = GetCacheSizeString(totalCache * logicalProcessorCount / threadsSharingCache);
						break;
					}

					fbC4 = DetectionEngine.CpuIdApi.GetCpuId(CpuQueryType.CacheParameters, ecx++);
				}

				if (result == null)
				{
					throw new DetectionException(cType + " cache size not found.");
				}

				return result;
			}

			/// <summary>
			/// Same walk as the overload above, with every query, including the leaf 1 logical
			/// processor count, run on lp.
			/// </summary>
			protected override string DoGetSize(CacheType cType, ILogicalProcessor lp)
			{
				string result = null;
				uint ecx = 0;

				CpuId fbC4 = DetectionEngine.CpuIdApi.GetCpuIdWithLogicalProcessorAffinity(CpuQueryType.CacheParameters, ecx++, lp);
				while ((fbC4.A & 0x1F) != 0)
				{
					uint levelType = fbC4.A & 0x0F;
					uint levelValue = (fbC4.A >> 5) & 0x07;
					if (levelType == 3 && levelValue == (uint)cType)
					{
						uint waySize = ((fbC4.B >> 22) & 0x3FF) + 1;
						uint lineSize = ((fbC4.B >> 12) & 0x3FF) + 1;
						uint lineCount = (fbC4.B & 0xFFF) + 1;
						uint sets = fbC4.C + 1;
						uint totalCache = waySize*lineSize*lineCount*sets;

						// Logical processors per package
						uint logicalProcessorCount = (FeatureBits(lp).B >> EXTENDED_SHIFT) & 0xFF;

						// Logical processors sharing this cache
						uint threadsSharingCache = ((fbC4.A >> 14) & 0xFFF) + 1;

						result = GetCacheSizeString(totalCache * logicalProcessorCount / threadsSharingCache);
						break;
					}

					fbC4 = DetectionEngine.CpuIdApi.GetCpuIdWithLogicalProcessorAffinity(CpuQueryType.CacheParameters, ecx++, lp);
				}

				if (result == null)
				{
					throw new DetectionException(cType + " cache size not found.");
				}

				return result;
			}

			/// <summary>
			/// Divides by 1024 while the value is above 1024, truncating each time. 1048576 stops
			/// at 1024 and gives 1024k, while 1572864 goes to 1536 and then 1, giving 1M. Zero
			/// gives 0b.
			/// </summary>
			private static string GetCacheSizeString(uint totalCache)
			{
				uint value = totalCache;
				uint unitIndex = 0;
				while (value > 1024)
				{
					value /= 1024;
					unitIndex++;
				}

				return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) + Units[unitIndex];
			}
		}

		/// <summary>
		/// Cache type identification
		/// </summary>
		private class CacheIdentifierViaCpuid2 : CacheIdentifier
		{
			private class CacheTableEntry
			{
				private readonly CacheType _type;
				private readonly string _size;

				public CacheTableEntry(CacheType type, string size)
				{
					this._type = type;
					this._size = size;
				}

				public CacheType Type
				{
					get { return this._type; }
				}

				public string Size
				{
					get { return this._size; }
				}
			}

			// Cache Cell Value to Cache Content table
			private static readonly Dictionary<uint, CacheTableEntry> Table;

			/// <summary>
			/// Maps a leaf 2 descriptor byte to a cache level and size string; bytes not in the
			/// table are ignored by DoGetSize. Dictionary.Add throws on a duplicate key, which
			/// would make the type initializer fail, so every key may appear only once.
			/// </summary>
			static CacheIdentifierViaCpuid2()
			{
				Table = new Dictionary<uint, CacheTableEntry>();
				Table.Add(0x22, new CacheTableEntry(CacheType.L3, "512k"));
				Table.Add(0x23, new CacheTableEntry(CacheType.L3, "1024k"));
				Table.Add(0x25, new CacheTableEntry(CacheType.L3, "2M"));
				Table.Add(0x29, new CacheTableEntry(CacheType.L3, "4M"));
				Table.Add(0x39, new CacheTableEntry(CacheType.L2, "128k"));
				Table.Add(0x3B, new CacheTableEntry(CacheType.L2, "128k"));
				Table.Add(0x3C, new CacheTableEntry(CacheType.L2, "256k"));
				Table.Add(0x3E, new CacheTableEntry(CacheType.L2, "512k"));
				Table.Add(0x41, new CacheTableEntry(CacheType.L2, "128k"));
				Table.Add(0x42, new CacheTableEntry(CacheType.L2, "256k"));
				Table.Add(0x43, new CacheTableEntry(CacheType.L2, "512k"));
				Table.Add(0x44, new CacheTableEntry(CacheType.L2, "1024k"));
				Table.Add(0x45, new CacheTableEntry(CacheType.L2, "2M"));
				Table.Add(0x46, new CacheTableEntry(CacheType.L3, "4M"));
				Table.Add(0x47, new CacheTableEntry(CacheType.L3, "8M"));
				Table.Add(0x48, new CacheTableEntry(CacheType.L2, "3M"));
				Table.Add(0x49, new CacheTableEntry(CacheType.L2, "4M"));
				Table.Add(0x4B, new CacheTableEntry(CacheType.L3, "8M"));
				Table.Add(0x4C, new CacheTableEntry(CacheType.L3, "12M"));
				Table.Add(0x4D, new CacheTableEntry(CacheType.L3, "16M"));
				Table.Add(0x4E, new CacheTableEntry(CacheType.L2, "6M"));
				Table.Add(0x78, new CacheTableEntry(CacheType.L2, "1024k"));
				Table.Add(0x79, new CacheTableEntry(CacheType.L2, "128k"));
				Table.Add(0x7A, new CacheTableEntry(CacheType.L2, "256k"));
				Table.Add(0x7B, new CacheTableEntry(CacheType.L2, "512k"));
				Table.Add(0x7C, new CacheTableEntry(CacheType.L2, "1024k"));
				Table.Add(0x7D, new CacheTableEntry(CacheType.L2, "2M"));
				Table.Add(0x7F, new CacheTableEntry(CacheType.L2, "512k"));
				Table.Add(0x82, new CacheTableEntry(CacheType.L2, "256k"));
				Table.Add(0x83, new CacheTableEntry(CacheType.L2, "512k"));
				Table.Add(0x84, new CacheTableEntry(CacheType.L2, "1024k"));
				Table.Add(0x85, new CacheTableEntry(CacheType.L2, "2M"));
				Table.Add(0x86, new CacheTableEntry(CacheType.L2, "512k"));
				Table.Add(0x87, new CacheTableEntry(CacheType.L2, "1024k"));
			}

			public CacheIdentifierViaCpuid2(CPU cpu)
				: base(cpu)
			{
			}

			/// <summary>
			/// Each of A, B, C and D is used only when its top two bits are both zero. Its four
			/// bytes are looked up in Table, and the first byte that matches the requested level
			/// wins within that register. The break leaves only the byte loop, so a later
			/// qualifying register with a matching byte replaces the result. For a register value
			/// of 0x0000007D, byte 0x7D maps to L2 2M.
			/// </summary>
			protected override string DoGetSize(CacheType cType)
			{
				string result = null;
				bool foundBit31 = false;
				CpuId fbC2 = DetectionEngine.CpuIdApi.GetCpuId(CpuQueryType.Caches1);
				uint[] eax_bits = {fbC2.A, fbC2.B, fbC2.C, fbC2.D};

				foreach (uint uVal in eax_bits)
				{
					if ((uVal >> 30) == 0)
					{
						foundBit31 = true;
						for (int i = 0; i < 4; i++)
						{
							uint key = (uVal >> (8*i)) & 0xFF;
							CacheTableEntry value;
							if (Table.TryGetValue(key, out value) && value.Type == cType)
							{
								result = value.Size;
								break;
							}
						}										
					}
				}

				// Throws when no register qualified, and separately when registers qualified but
				// none held a byte for the requested level.
				if (!foundBit31)
				{
					throw new DetectionException("No CPUID(2) register had a 1 in bit 31.");
				}
				if (result == null)
				{
					throw new DetectionException(cType + " cache size not found.");
				}

				return result;
			}

			/// <summary>
			/// Same decoding as the overload above, with the leaf 2 query run on lp.
			/// </summary>
			protected override string DoGetSize(CacheType cType, ILogicalProcessor lp)
			{
				string result = null;
				bool foundBit31 = false;
				CpuId fbC2 = DetectionEngine.CpuIdApi.GetCpuIdWithLogicalProcessorAffinity(CpuQueryType.Caches1, lp);
				uint[] eax_bits = {fbC2.A, fbC2.B, fbC2.C, fbC2.D};

				foreach (uint uVal in eax_bits)
				{
					if ((uVal >> 30) == 0)
					{
						foundBit31 = true;
						for (int i = 0; i < 4; i++)
						{
							uint key = (uVal >> (8*i)) & 0xFF;
							CacheTableEntry value;
							if (Table.TryGetValue(key, out value) && value.Type == cType)
							{
								result = value.Size;
								break;
							}
						}
					}
				}

				if (!foundBit31)
				{
					throw new DetectionException("No CPUID(2) register had a 1 in bit 31.");
				}
				if (result == null)
				{
					throw new DetectionException(cType + " cache size not found.");
				}

				return result;
			}

			protected override bool IsSupported()
			{
				return IsInstructionSupported(CpuQueryType.Caches1);
			}

			protected override bool IsSupported(ILogicalProcessor lp)
			{
				return IsInstructionSupported(CpuQueryType.Caches1, lp);
			}
		}
		#endregion



		#region CPU Object Model sub-Classes

		/// <summary>
		/// The CpuPackageDetector encapsulates a collection of properties specific
		/// to a CPU package.
		/// </summary>
		public class CpuPackageDetector
		{
			/// <summary>
			/// All properties (other than MyPackage) gets passed up and away to the CPU object model.
			/// Store the reference to the owning CPU for this purpose.
			/// </summary>
			private readonly CPU _cpuRef;

			/// <summary>
			/// Gets the CPU package
			/// </summary>
			public ICpuPackage MyPackage { private set; get; }

			/// <summary>
			/// Makes a CpuPackageDetectors {i} for all CPU Packages {ii}
			/// </summary>
			internal static CpuPackageDetector[] MakePackageDetectors(List<ICpuPackage> cpuPackages, CPU cpuRef)
			{
				// Creates one detector per package in list order, each pointing back to cpuRef. A
				// null list gives null rather than an empty array, which is why CpuPackages
				// rebuilds when the field is null.
				if (cpuPackages != null)
				{
					int count = cpuPackages.Count;
					CpuPackageDetector[] returnArray = new CpuPackageDetector[count];
					for (int i = 0; i < count; ++i)
					{
						returnArray[i] = new CpuPackageDetector(cpuPackages[i], cpuRef);
					}
					return returnArray;
				}

				return null;
			}

			/// <summary>
			/// Leaves _cpuRef and MyPackage unset, so properties that forward to the owning CPU or
			/// read MyPackage have nothing to use. The factory above goes through the private
			/// constructor instead.
			/// </summary>
			public CpuPackageDetector()
			{
			}

			private CpuPackageDetector(ICpuPackage package, CPU cpuRef)
			{
				_cpuRef = cpuRef;
				MyPackage = package;
			}

			// Wrap all calls to CPU API
			[PvtAttribute("/CPUID_TMFS_STR", "Returns the Type / Model/Family/Stepping for a CPU as a delimited string.")]
			public string CpuidTMFSStr
			{
				get
				{
					// The package is passed wherever an ILogicalProcessor is expected, so each
					// query below runs with affinity to that package.
					return GetIdmfsStr(MyPackage);
				}
			}

			/// <summary>
			/// Checks if the package is LT capable
			/// </summary>
			/// <returns><b>true</b> if the package is LT capable</returns>
			[PvtAttribute("/LT", "Determines if CPU is LT capable")]
			public bool IsLtCapable
			{
				get
				{
					return CPU.GetLtCapable(MyPackage);
				}
			}

			/// <summary>
			/// Checks the Cpu's Microcode version
			/// </summary>
			/// <returns><c>String</c>Microcode version</returns>
			[PvtAttribute("/MICROCODE_VERSION", "Returns the Microcode version of the CPU core.")]
			public ulong MicrocodeVersion
			{
				get
				{
					// Reads IA32_BIOS_SIGN_ID once on this package. Unlike MinMicrocodeVersion, it
					// does not update the min and max fields.
					return _cpuRef.GetMicrocodeVersion(MyPackage);
				}
			}

			/// <summary>
			/// Gets the brand string.
			/// </summary>
			[PvtAttribute("/BrandString", "Returns the CPU Brand String.")]
			public string BrandString
			{
				get
				{
					return GetBrandStr(MyPackage);
				}
			}

			/// <summary>
			/// Gets the clock speed.
			/// </summary>
			[PvtAttribute("/ClockSpeed", "Returns the CPU Clockspeed.")]
			public string ClockSpeed
			{
				get
				{
					return _cpuRef.GetClockSpeed(MyPackage);
				}
			}

			/// <summary>
			/// Gets ID_EAX.
			/// </summary> 
			[PvtAttribute("/EAX", "Returns EAX from a CPUID call.")]
			public ulong ID_EAX
			{
				get
				{
					return GetIdEax(MyPackage);
				}
			}

			/// <summary>
			/// Gets Stepping.
			/// </summary> 
			[PvtAttribute("/Stepping", "Returns Stepping.")]
			public ulong Stepping
			{
				get
				{
					return IDStepping(MyPackage);
				}
			}

			/// <summary>
			/// Accessor for L3 Cache size
			/// </summary>
			[PvtAttribute("/L3Cache", "Returns the size of CPU L3 cache.")]
			public string L3Cahce
			{
				get
				{
					// L3 size from leaf 4, or leaf 2 as fallback, queried on this package.
					return _cpuRef.GetL3Cache(MyPackage);
				}
			}

			/// <summary> 
			/// Checks if the CPU is Vtx Capable 
			/// </summary>
			/// <returns><b>true</b> if the CPU is Vtx Capable</returns>
			[PvtAttribute("/VTXCapable", "Determines whether the CPU is VTx capable")]
			public bool VTxCapable
			{
				get
				{
					return _cpuRef.GetVTxCapable(MyPackage);
				}
			}

			/// <summary> 
			/// Checks the number of CPU cores. 
			/// </summary> 
			/// <returns>Number of CPU cores</returns> 
			[PvtAttribute("/NumCores", "Returns the number of physical CPU cores.")]
			public ulong NumCores
			{
				get
				{
					// Core count from RawApic2 or CacheParameters queried on this package; see
					// GetNumberOfCores.
					return GetNumberOfCores(MyPackage);
				}
			}

			/// <summary> 
			/// Returns the CPU model information. 
			/// </summary> 
			/// <returns>CPU Model</returns> 
			[PvtAttribute("/Model", "Returns the CPU model information.")]
			public string Model
			{
				get
				{
					// Uses this package's brand string and mobile flag, but IsECCEnabledArrandale
					// is read from host bridge 0:0.0 and is the same for every package.
					return _cpuRef.GetModel(MyPackage);
				}
			}

			/// <summary> 
			/// Checks if this CPU is a sample. 
			/// </summary> 
			/// <returns><b>true</b> if the CPU is a sample, <b>false</b> otherwise</returns> 
			[PvtAttribute("/IsSample", "Determines whether the CPU is a sample.")]
			public bool IsSample
			{
				get
				{
					return _cpuRef.CheckSample(MyPackage);
				}
			}

			/// <summary> 
			/// Checks if this particular CPU has ECC enabled. 
			/// </summary> 
			/// <returns><b>true</b> if ECC is enabled, <b>false</b> otherwise</returns> 
			[PvtAttribute("/IsECCEnabled", "Checks to see if this particular CPU has ECC enabled")]
			public bool IsECCEnabled
			{
				get
				{
					// The client branches read platform-wide registers. The server branches select
					// bus-number entries by this package's Id, so only those give a per-package
					// answer.
					return _cpuRef.GetECCEnabled(MyPackage);
				}
			}

			/// <summary>
			/// Checks if this particular CPU supports ECC
			/// </summary>
			/// <returns><b>true</b> if ECC is supported, <b>false</b> otherwise</returns>
			[PvtAttribute("/IsECCCapable", "Checks to see if this particular CPU supports ECC")]
			public bool IsECCCapable
			{
				get
				{
					return _cpuRef.GetECCCapable(MyPackage);
				}
			}

			/// <summary>
			/// CAPID0 register of the package
			/// </summary>
			/// <returns></returns>
			[PvtAttribute("/CAPID0", "Returns the CAPID0 register value.")]
			public ulong CAPID0
			{
				get
				{
					return _cpuRef.GetCAPID0(MyPackage);
				}
			}

			/// <summary>
			/// CAPID1 register of the package
			/// </summary>
			/// <returns></returns>
			[PvtAttribute("/CAPID1", "Returns the CAPID1 register value.")]
			public ulong CAPID1
			{
				get
				{
					return _cpuRef.GetCAPID1(MyPackage);
				}
			}

			/// <summary>
			/// CAPID4 register of the package
			/// </summary>
			/// <returns></returns>
			[PvtAttribute("/CAPID4", "Returns the CAPID4 register value.")]
			public ulong CAPID4
			{
				get
				{
					return _cpuRef.GetCAPID4(MyPackage);
				}
			}

			/// <summary>
			/// Reports if the CPU is SGX (Software Guard Extensions) capable. 
			/// </summary>
			/// <returns>True if SGX capable; otherwise false.</returns>
			[PvtAttribute("/SGXCapable", "Determines whether the CPU is a sample.")]
			public bool SGXCapable
			{
				get
				{
					return _cpuRef.GetSGXCapable(MyPackage);
				}
			}

			/// <summary>
			/// Reports if the CPU is SGX (Software Guard Extensions) enabled.
			/// </summary>
			/// <returns>True if SGX Enabled; otherwise false.</returns>
			[PvtAttribute("/SGXEnabled", "Determines whether the CPU is a sample.")]
			public bool SGXEnabled
			{
				get
				{
					// Requires SGX capability on the package and bit 18 of IA32_FEATURE_CONTROL on
					// every thread of its cores.
					return _cpuRef.GetSGXEnabled(MyPackage);
				}
			}		
		}

		/// <summary>
		/// The CpuCoreDetector encapsulates a collection of properties specific
		/// to a CPU core.
		/// </summary>
		public class CpuCoreDetector
		{
			/// <summary>
			/// All properties (other than MyCore) gets passed up and away to the CPU object model.
			/// Store the reference to the owning CPU for this purpose.
			/// </summary>
			private readonly CPU _cpuRef;

			/// <summary>
			/// Gets the CPU core
			/// </summary>
			public ICpuCore MyCore { private set; get; }

			/// <summary>
			/// Makes a CpuCoreDetectors {i} for all CPU Cores {ii}
			/// </summary>
			internal static CpuCoreDetector[] MakeCoreDetectors(List<ICpuCore> cpuCores, CPU cpuRef)
			{
				// Creates one core detector per core, in list order; a null list gives null.
				if (cpuCores != null)
				{
					int count = cpuCores.Count;
					CpuCoreDetector[] returnArray = new CpuCoreDetector[count];
					for (int i = 0; i < count; ++i)
					{
						returnArray[i] = new CpuCoreDetector(cpuCores[i], cpuRef);
					}
					return returnArray;
				}

				return null;
			}

			public CpuCoreDetector()
			{
			}

			private CpuCoreDetector(ICpuCore core, CPU cpuRef)
			{
				_cpuRef = cpuRef;
				MyCore = core;
			}

			[PvtAttribute("/CPUID_TMFS_STR", "Returns the Type / Model/Family/Stepping for a CPU as a delimited string.")]
			public string CpuidTMFSStr
			{
				get
				{
					return GetIdmfsStr(MyCore);
				}
			}

			/// <summary>
			/// Checks the Cpu's Microcode version
			/// </summary>
			/// <returns><c>String</c>Microcode version</returns>
			[PvtAttribute("/MICROCODE_VERSION", "Returns the Microcode version of the CPU core.")]
			public ulong MicrocodeVersion
			{
				get
				{
					return _cpuRef.GetMicrocodeVersion(MyCore);
				}
			}

		}

		/// <summary>
		/// The CpuThreadDetector encapsulates a collection of properties specific
		/// to a CPU thread.
		/// </summary>
		public class CpuThreadDetector
		{
			/// <summary>
			/// All properties (other than MyThread) gets passed up and away to the CPU object model.
			/// Store the reference to the owning CPU for this purpose.
			/// </summary>
			private readonly CPU _cpuRef;

			/// <summary>
			/// Gets the CPU thread
			/// </summary>
			public ICpuThread MyThread { private set; get; }

			/// <summary>
			/// Makes a CpuThreadDetectors {i} for all CPU Threads {ii}
			/// </summary>
			internal static CpuThreadDetector[] MakeThreadDetectors(List<ICpuThread> cpuThreads, CPU cpuRef)
			{
				// Creates one thread detector per thread, in list order; a null list gives null.
				if (cpuThreads != null)
				{
					int count = cpuThreads.Count;
					CpuThreadDetector[] returnArray = new CpuThreadDetector[count];
					for (int i = 0; i < count; ++i)
					{
						returnArray[i] = new CpuThreadDetector(cpuThreads[i], cpuRef);
					}
					return returnArray;
				}

				return null;
			}

			public CpuThreadDetector()
			{
			}

			private CpuThreadDetector(ICpuThread hThread, CPU cpuRef)
			{
				_cpuRef = cpuRef;
				MyThread = hThread;
			}

			[PvtAttribute("/CPUID_TMFS_STR", "Returns the Type / Model/Family/Stepping for a CPU as a delimited string.")]
			public string CpuidTMFSStr
			{
				get
				{
					return GetIdmfsStr(MyThread);
				}
			}

			/// <summary>
			/// Checks the Cpu's Microcode version
			/// </summary>
			/// <returns><c>String</c>Microcode version</returns>
			[PvtAttribute("/MICROCODE_VERSION", "Returns the Microcode version of the CPU core.")]
			public ulong MicrocodeVersion
			{
				get
				{
					return _cpuRef.GetMicrocodeVersion(MyThread);
				}
			}

		}

		/// <summary>
		/// Bus numbers of a CPU uncore
		/// </summary>
		public class CpuBusNo
		{
			/// <summary>
			/// Position of the source device in GetCpuUncoreBusList's enumeration order; the Ivy
			/// Town ECC code uses this position as the package number.
			/// </summary>
			public int index { get; set; }

			/// <summary>
			/// Bus of the enumerated device that the uncore bus number was read from.
			/// </summary>
			public byte iio { get; set; }

			/// <summary>
			/// Byte read at offset 0x109 of device CPUBUSNO_DEVICE, function 0, on that bus.
			/// </summary>
			public byte UncoreBus { get; set; }

			/// <summary>
			/// Segment of the enumerated device, the same segment that was used for the uncore bus
			/// read.
			/// </summary>
			public ushort Segment { get; set; }
		}

		#endregion

		#region MSR methods

		/// <summary>
		/// Gets the microcode version for the specified <c>ILogicalProcessor</c>,
		/// and updates the internal <c>_minUcodeVersion</c>
		/// and <c>_maxUcodeVersion</c> accordingly
		/// </summary>
		/// <param name="lp">specified <c>ILogicalProcessor</c></param>
		private void SetUcodeInfo(ILogicalProcessor lp)
		{
			// Compares one revision with both extremes. On a fresh instance the first call sets
			// both fields, since min starts at the largest ulong and max at zero.
			ulong uCodeVersion = GetMicrocodeVersion(lp);
			if (uCodeVersion < _minUcodeVersion)
			{
				_minUcodeVersion = uCodeVersion;
			}
			if (uCodeVersion > _maxUcodeVersion)
			{
				_maxUcodeVersion = uCodeVersion;
			}
		}

		/// <summary>
		/// Returns the minimum physical address
		/// </summary>
		internal ushort MinPhysicalAddressWidth
		{
			get
			{
				using (new Tracer(THIS_MODULE))
				{
					// Reads microcode on every thread, updating the min and max fields, and then
					// returns the constant MIN_PAW; no address-width register is read.
					foreach (ICpuThread thread in (DetectionEngine.ProcessorModel.GetThreads()))
					{
						SetUcodeInfo(thread);
					}

					return MIN_PAW;
				}
			}
		}

		#endregion MSR methods

		private static ulong GetIdEax()
		{
			// Full A register including stepping, compared with the five-digit signatures by
			// IsSkylakeSP, IsKabyLake, IsCoffeeLake and IsCometLake.
			return DetectionEngine.CpuIdApi.GetCpuId(CpuQueryType.Type).A;
		}

		private static ulong GetIdEax(ILogicalProcessor lp)
		{
			return DetectionEngine.CpuIdApi.GetCpuIdWithLogicalProcessorAffinity(CpuQueryType.Type, lp).A;
		}

		private static ulong GetIdEcx()
		{
			// C register of the Type query (leaf 1 ECX), used for the AES flag and for bit 11 in
			// the debug-interface branch of IsMsrDefined.
			return DetectionEngine.CpuIdApi.GetCpuId(CpuQueryType.Type).C;
		}

		private static ulong GetIdEcx(ILogicalProcessor lp)
		{
			return DetectionEngine.CpuIdApi.GetCpuIdWithLogicalProcessorAffinity(CpuQueryType.Type, lp).C;
		}

		private string GetL3Cache()
		{
			return CacheIdentifier.GetSize(this, CacheIdentifier.CacheType.L3);
		}

		private string GetL3Cache(ILogicalProcessor lp)
		{
			return CacheIdentifier.GetSize(this, CacheIdentifier.CacheType.L3, lp);
		}

		/// <summary>
		/// Returns a value representing the number of cores on the platform
		/// </summary>
		/// <returns></returns>
		private static ulong GetNumberOfCores()
		{
			ulong result;
			// The core count is the logical processor count from B of RawApic2 subleaf 1 divided
			// by that of subleaf 0, both cast to 16 bits: 8 / 2 gives 4. The fallback takes A bits
			// 31:26 of CacheParameters plus one, so A = 0x1C004121 gives 8. With neither leaf
			// available the result is 1.
			if (IsInstructionSupported(CpuQueryType.RawApic2))
			{
				ushort tValue = (ushort)DetectionEngine.CpuIdApi.GetCpuId(CpuQueryType.RawApic2, 0).B;
				ushort xValue = (ushort)DetectionEngine.CpuIdApi.GetCpuId(CpuQueryType.RawApic2, 1).B;
				result = (ushort)(xValue/tValue);
			}
			else if (IsInstructionSupported(CpuQueryType.CacheParameters))
			{
				result = ((DetectionEngine.CpuIdApi.GetCpuId(CpuQueryType.CacheParameters).A & 0xFC000000) >> 26) + 1;
			}
			else
			{
				result = 1;
			}			
			return result;
		}

		/// <summary>
		/// Returns a value representing the number of cores on the platform
		/// </summary>
		/// <returns></returns>
		private static ulong GetNumberOfCores(ILogicalProcessor lp)
		{
			ulong result;
			// Same three-way choice as the overload above, with every query run on lp.
			if (IsInstructionSupported(CpuQueryType.RawApic2, lp))
			{
				ushort tValue = (ushort)DetectionEngine.CpuIdApi.GetCpuIdWithLogicalProcessorAffinity(CpuQueryType.RawApic2, 0, lp).B;
				ushort xValue = (ushort)DetectionEngine.CpuIdApi.GetCpuIdWithLogicalProcessorAffinity(CpuQueryType.RawApic2, 1, lp).B;
				result = (ushort)(xValue/tValue);
			}
			else if (IsInstructionSupported(CpuQueryType.CacheParameters, lp))
			{
				result = ((DetectionEngine.CpuIdApi.GetCpuIdWithLogicalProcessorAffinity(CpuQueryType.CacheParameters, lp).A & 0xFC000000) >> 26) + 1;
			}
			else
			{
				result = 1;
			}
			return result;
		}

		/// <summary> 
		/// Returns the model token of the CPU. 
		/// </summary> 
		/// <returns>CPU Model</returns> 
		private string GetModel()
		{
			// The brand string, the mobile flag of the first processor and the Arrandale ECC flag
			// feed GetModelToken. Only MatchKentsfield uses the mobile flag, and only MatchPiketon
			// uses the ECC flag.
			return CpuModelIdentifier.GetModelToken(BrandString, IsMobile(), IsECCEnabledArrandale);
		}

		private string GetModel(ILogicalProcessor lp)
		{
			return CpuModelIdentifier.GetModelToken(GetBrandString(lp), IsMobile(lp), IsECCEnabledArrandale);
		}

		/// <summary> 
		/// Checks if the CPU is a mobile based CPU 
		/// </summary> 
		/// <returns>True - If the CPU was reported as a mobile CPU</returns> 
		private bool IsMobile()
		{
			// Uses the first processor in the model's CPU list; an empty list makes the index
			// throw.
			return IsMobile(DetectionEngine.ProcessorModel.GetCPUs()[0]);
		}

		/// <summary> 
		/// Checks if the CPU is a mobile based CPU 
		/// </summary> 
		/// <returns>True - If the CPU was reported as a mobile CPU</returns> 
		private bool IsMobile(ILogicalProcessor lp)
		{
			// Only family 0xF and four family 6 signatures have a mobile bit: bit 21 of MSR_0x2C
			// or bit 28 of IA32_PLATFORM_ID respectively. Every other processor returns false
			// without reading an MSR.
			uint idFamily;
			uint idModel;
			uint idExtended;
			uint msr;
			ulong value;
			ulong mask;

			// Acquire unchanging CPU values.
			idFamily = IDFamily(lp);
			idModel = IDModel(lp);
			idExtended = IDExtended(lp);

			// Initialize correct MSR property, and MSR flag mask.
			if (idFamily == 0xF)
			{
				msr = MSR_0x2C;
				mask = 1UL << 21;
			}
			else if (idFamily == 0x6 && (idModel == 0xF || (idModel == 0x6 && idExtended == 0x1) || (idModel == 0x7 && idExtended == 0x1)))
			{
				msr = MSR_0x17_IA32_PLATFORM_ID;
				mask = 1UL << 28;
			}
			else
			{
				// Any other processor is not-mobile
				return false;
			}

			// Attempt CPU MSR operation.
			try
			{
				if (!IsMsrDefined(msr))
					throw new TestFailureException(String.Format("Platform does not support MSR = 0x{0:X8}", msr));

				// Only DriverLibException is converted to DetectionException; the
				// TestFailureException from the check above propagates unchanged. The value is
				// later cast to 32 bits before masking, which keeps both mask bits, 21 and 28.
				value = DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(msr, lp);
			}
			catch (DriverLibException ex)
			{
				throw new DetectionException("ReadMSR call failed", ex);
			}

			// Process/Return CPU MSR data.
			return (((uint)value & mask) != 0) ? true : false;
		}

		/// <summary> 
		/// Checks if the CPU is a sample. 
		/// </summary> 
		/// <returns><b>true</b> if the CPU is a sample, <b>false</b> otherwise</returns> 
		private bool CheckSample()
		{
			// Uses the first processor in the model's CPU list.
			return CheckSample(DetectionEngine.ProcessorModel.GetCPUs()[0]);
		}

		/// <summary> 
		/// Checks if the CPU is a sample. 
		/// </summary> 
		/// <returns><b>true</b> if the CPU is a sample, <b>false</b> otherwise</returns> 
		private bool CheckSample(ILogicalProcessor lp)
		{
			// Initialize CPU MSR + Property.
			const uint MSR_IA32_PLATFORM_ID = 0x17;
			// Local copies of the two MSR addresses. They equal MSR_0x17_IA32_PLATFORM_ID and
			// MSR_0xCE_PLATFORM_INFO, which IsMsrDefined accepts on every processor.
			const uint MSR_PLATFORM_INFO = 0xCE;
			ulong buffer;

			// Initialize CPU ID properties.
			uint idFamily = IDFamily(lp);
			uint idModel = IDModel(lp);
			uint idExtended = IDExtended(lp);

			// Acquire / Process CPU MSR(0x17) information.
			try
			{
				if (!IsMsrDefined(MSR_IA32_PLATFORM_ID))
					throw new TestFailureException(String.Format("Platform does not support MSR = 0x{0:X8}", MSR_IA32_PLATFORM_ID));

				buffer = DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(MSR_IA32_PLATFORM_ID, lp);
			}
			catch (DriverLibException ex)
			{
				throw new DetectionException("ReadMSR call failed for MSR==0x17", ex);
			}

			// Initial Check(s) for when family == 0xF
			if (idFamily == 0xF)
				return ((buffer >> 49) & 0x1) == 0 ? true : false;

			// Main Check for when family == 0x06
			if (idFamily == 0x6)
			{
				// Family 6 is decided in this order. Model 9, or models 0xC and 0xD with extended
				// 1, report a sample when PLATFORM_ID bit 27 is set. The four listed signatures
				// report a sample when that bit is clear. Every other family 6 part uses bit 27 of
				// PLATFORM_INFO.
				if ((idModel == 0x09) ||
					((idModel == 0x0D || idModel == 0x0C) && idExtended == 0x1))
					return ((buffer >> 27) & 0x1) == 1 ? true : false;

				if (((idModel == 0x0E) && (idExtended == 0x0)) ||
					((idModel == 0x0F) && (idExtended == 0x0)) ||
					((idModel == 0x06) && (idExtended == 0x1)) ||
					((idModel == 0x07) && (idExtended == 0x1))) //idModel == 0x06 and 0x07 is idExtended 1  adding case for SkylakeSP
					return ((buffer >> 27) & 0x1) == 0 ? true : false;

				// Acquire / Process CPU MSR(0xCE) information.
				try
				{
					if (!IsMsrDefined(MSR_PLATFORM_INFO))
						throw new TestFailureException(String.Format("Platform does not support MSR = 0x{0:X8}", MSR_PLATFORM_INFO));

					buffer = DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(MSR_PLATFORM_INFO, lp);
				}
				catch (DriverLibException ex)
				{
					throw new DetectionException("ReadMSR call failed for MSR==0xCE", ex);
				}
				// A = 0x000906EA has extended 9, so none of the listed cases apply and this bit
				// decides the result.
				return ((buffer >> 27) & 0x1) == 1 ? true : false;
			}
			else
			{
				// Families other than 6 and 0xF throw, after the PLATFORM_ID read has already been
				// made.
				throw new DetectionException("Unknown Processor Family");
			}
		}

		/// <summary>
		/// Returns true if ECC is enabled.  Uncore.GT only
		/// </summary>
		/// <returns><b>true</b> if ECC is enabled</returns>
		private bool GetECCEnabledArrandale()
		{
			// A host bridge device ID other than ARRANDALE_DEVICE_ID returns false without reading
			// the register. Otherwise register 0xE4 of 0:0.0 decides: bit 24 set returns true, and
			// otherwise the result is true exactly when bit 13 is clear.
			if (HostDeviceID != ARRANDALE_DEVICE_ID)
			{
				return false;
			}

			uint value = _pciExCfg.GetPciRegVal32(new BdfEx(0, 0, 0, 0), 0xE4);
			if (((value >> 24) & 0x1) == 0x1)
			{   // ECC enabled
				return true;
			}

			return (((value >> 13) & 0x1) == 0x0);
		}

		/// <summary>
		/// Detects whether ECC is enabled for the first CPU Package
		/// </summary>
		private bool GetECCEnabled()
		{
			return GetECCEnabled(DetectionEngine.ProcessorModel.GetCPUs()[0]);
		}

		/// <summary>
		/// Detects whether ECC is enabled for a particular CPU package
		/// </summary>
		/// <param name="lp">ILogicalProcessor (e.g., CPU Package) whose ECC enablement you wish to query</param>
		/// <returns>True if the CPU has ECC enabled</returns>
		private bool GetECCEnabled(ILogicalProcessor lp)
		{
			// The first matching family group chooses the register layout. Client parts use host
			// bridge register 0xE4 and MCHBAR memory registers. Server parts read per-package
			// uncore PCI functions found through GetCPUBusNList or GetCpuUncoreBusList. Any other
			// processor throws at the end.
			if (IsIvyBridge || IsBroadwell || IsHaswell)
			{
				uint fbPciE4 = _pciExCfg.GetPciRegVal32(new BdfEx(0, 0, 0, 0), 0xE4);
				ulong memAddrC00 = DetectionEngine.Mmio.MMIoRead_32(this.MCHBARAddress + 0x5004);
					ulong memAddrC08 = DetectionEngine.Mmio.MMIoRead_32(this.MCHBARAddress + 0x5008);

					// Bit 25 of register 0xE4 set returns false before the channel registers are
					// examined.
					if (((fbPciE4 & 0x2000000) >> 25) == 1)
					{
						// Independent Channel Mode
						return false;
					}

					// A register that reads zero is skipped, so such a channel never causes false.
					// A non-zero register needs bits 25:24 equal to 3, as in 0x03000000.
					if (memAddrC00 != 0)
					{
						if (((memAddrC00 & 0x3000000) >> 24) != 0x3)
						{
							return false;
						}
					}

					if (memAddrC08 != 0)
					{
						if (((memAddrC08 & 0x3000000) >> 24) != 0x3)
						{
							return false;
						}
					}
				return true;
			}
			
			if (IsSkylake || IsKabyLake || IsCoffeeLake || IsWhiskeyLake || IsAmberLake || IsCometLake)
			{
				uint fbPciE4 = _pciExCfg.GetPciRegVal32(new BdfEx(0x00, 0x00, 0x00), 0xE4);
				ulong memAddrC00 = DetectionEngine.Mmio.MMIoRead_32(this.MCHBARAddress + 0x5004); //read register at offset 0x5004
				ulong memAddrC08 = DetectionEngine.Mmio.MMIoRead_32(this.MCHBARAddress + 0x5008); //read register at offset 0x5008
				ulong memAddrC0C = DetectionEngine.Mmio.MMIoRead_32(this.MCHBARAddress + 0x500C);
				ulong memAddrC10 = DetectionEngine.Mmio.MMIoRead_32(this.MCHBARAddress + 0x5010);

				if (((fbPciE4 & 0x2000000) >> 25) == 1)
				{
					// Independent Channel Mode
					return false;
				}

				// If bits 21:16 or 5:0 of the 0x500C register are non-zero, the paired 0x5004
				// register must have bits 13:12 equal to 3. 0x500C = 0x10 with 0x5004 = 0x3000
				// passes, while 0x5004 = 0x1000 returns false.
				if ((memAddrC0C & 0x3F0000) >> 16 != 0x00 || (memAddrC0C & 0x3F) != 0x00) //reg C0C checking for non-ECC
				{
					if ((memAddrC00 & 0x3000) >> 12 != 0x3)
					{
						return false;
					}
				}

				// Same test for the second pair, 0x5010 against 0x5008. When both pairs pass or
				// are empty, the result is true.
				if ((memAddrC10 & 0x3F0000) >> 16 != 0x00 || (memAddrC10 & 0x3F) != 0x00) //reg C10 checking for non-ECC
				{
					if ((memAddrC08 & 0x3000) >> 12 != 0x3)
					{
						return false;
					}
				}
				return true;
			}
			if (IsHaswellEP || IsBroadwellEP || IsSkylakeSP || IsCascadeLakeSp)
			{
				// lp.Id is the package number used to filter the bus list. SP parts take
				// bus-number-2 entries and the earlier EP parts bus-number-1 entries, and in both
				// cases only the first entry for the package is read. Two empty lists end in the
				// DetectionException below.
				uint packageNumber = lp.Id;
				List<VTdValidator.CPUInfo> CpuBus1ListInfo = new List<VTdValidator.CPUInfo>();
				List<VTdValidator.CPUInfo> CpuBus2ListInfo = new List<VTdValidator.CPUInfo>();
				if (IsSkylakeSP || IsCascadeLakeSp)
				{
					CpuBus2ListInfo = GetCPUBusNList(packageNumber, 2);
					Logger.Write("Getting CpuBus2ListInfo in EccEnabled method for IsSkylakeSP and later");
					for (int i = 0; i < CpuBus2ListInfo.Count; i++)
					{
						Logger.Write(String.Format(@"CpuBusList[{0}] -->IsLegacyCPU={1} BusNo={2}, Segment={3}, Package id={4}", i, CpuBus2ListInfo[i].legacyCPU, CpuBus2ListInfo[i].bus, CpuBus2ListInfo[i].segment, CpuBus2ListInfo[i].package));
					}
				}
				else
				{
					CpuBus1ListInfo = GetCPUBusNList(packageNumber, 1);
					Logger.Write("Getting CpuBus1ListInfo in EccEnabled method for HaswellEP, BroadwellEP");
					for (int i = 0; i < CpuBus1ListInfo.Count; i++)
					{
						Logger.Write(String.Format(@"CpuBusList[{0}] -->IsLegacyCPU={1} BusNo={2}, Segment={3}, Package id={4}", i, CpuBus1ListInfo[i].legacyCPU, CpuBus1ListInfo[i].bus, CpuBus1ListInfo[i].segment, CpuBus1ListInfo[i].package));
					}

				}

				if (CpuBus1ListInfo.Count != 0 || CpuBus2ListInfo.Count != 0)
				{
					VTdValidator.CPUInfo cp1PciSpec = null;
					VTdValidator.CPUInfo cp2PciSpec = null;
					try
					{
						if (IsSkylakeSP || IsCascadeLakeSp)
						{
							cp2PciSpec = CpuBus2ListInfo.ElementAt(0);
							Logger.Write(String.Format(@"Selected bus number {0} for packageNumber={1}: logical processor id={2}, lp type= {3}", cp2PciSpec.bus, packageNumber, lp.Id, lp.GetType()));

						}
						else
						{
							cp1PciSpec = CpuBus1ListInfo.ElementAt(0);
							Logger.Write(String.Format(@"Selected bus number {0} for packageNumber={1}: logical processor id={2}, lp type= {3}", cp1PciSpec.bus, packageNumber, lp.Id, lp.GetType()));
						}

					}
					catch (Exception exe)
					{
						throw new DetectionException("Failed to match a Cpu Uncore bus number to a Cpu Package: msg=" + exe.Message);
					}

					uint pciReg_c00_c08 = 0x00;
					uint pciReg_c0c_c10 = 0x00;

					if (IsSkylakeSP || IsCascadeLakeSp)
					{
						if (cp2PciSpec != null)
						{
							pciReg_c0c_c10 = _pciExCfg.GetPciRegVal32(new BdfEx(cp2PciSpec.bus, 0x0A, 0x00), 0x87C); //c2pcsp access to MC0C and MC10 regs
							pciReg_c00_c08 = _pciExCfg.GetPciRegVal32(new BdfEx(cp2PciSpec.bus, 0x0C, 0x00), 0x87C); //c2pcsp access to MC00 and MC08 regs
						}
						// Bit 8 of each register gates its channel's ECC-disabled flag. A channel
						// counts as ECC-disabled only when bit 8 is set and bits 20:18 are not all
						// ones, and its isLocalCh flag is true when bit 2 is clear.
						bool isCnfgStatus1Valid = (((pciReg_c0c_c10 & 0x100) >> 8) == 0x1) ? true : false;
						bool isCnfgStatus2Valid = (((pciReg_c00_c08 & 0x100) >> 8) == 0x1) ? true : false;

						bool isCh1EccDisabledRegC0C = ((((pciReg_c0c_c10 & 0x1C0000) >> 18) != 0x07) & isCnfgStatus1Valid) ? true : false;
						bool isLocalCh1Disabled = (((pciReg_c0c_c10 & 0x4) >> 2) != 0x1) ? true : false;

						bool isCh2EccDisabledRegC00 = ((((pciReg_c00_c08 & 0x1C0000) >> 18) != 0x07) & isCnfgStatus2Valid) ? true : false;
						bool isLocalCh2Disabled = (((pciReg_c00_c08 & 0x4) >> 2) != 0x1) ? true : false;

						// A package that is not ECC capable returns false first. Then either
						// channel that is flagged ECC-disabled with bit 2 clear returns false.
						if (GetECCCapable(lp) == false)
						{
							//No ECC Capable, FALSE
							return false;
						}
						else
						{
							if (isCh1EccDisabledRegC0C && isLocalCh1Disabled)
							{
								return false; //Ecc not enable.
							}
							else if (isCh2EccDisabledRegC00 && isLocalCh2Disabled)
							{
								return false; //Ecc not enable.
							}
						}


						if (!isCh1EccDisabledRegC0C && !isCh2EccDisabledRegC00)
						{
							return false; // Not Ecc Enabled
						}

						return true;
					}
					else
					{
						if (cp1PciSpec != null)
						{
							pciReg_c0c_c10 = _pciExCfg.GetPciRegVal32(new BdfEx(cp1PciSpec.bus, 0x13, 0x00), 0x7C); //ha0 agent for MC0C and MC10
							pciReg_c00_c08 = _pciExCfg.GetPciRegVal32(new BdfEx(cp1PciSpec.bus, 0x16, 0x00), 0x7C); //ha1 agent for MC00 and MC08

							// isDev1Func3Null is true when function 1 of device 0x16 answers with
							// a device ID other than 0xFFFF, that is, when the function exists.
							bool isDev1Func3Null = (_pciExCfg.GetPciRegVal16(new BdfEx(cp1PciSpec.bus, 0x16, 0x01), 0x2) != 0xFFFF) ? true : false;
							bool isCnfgStatus1Valid = (((pciReg_c0c_c10 & 0x100) >> 8) == 0x1) ? true : false;
							bool isCnfgStatus2Valid = (((pciReg_c00_c08 & 0x100) >> 8) == 0x1) ? true : false;

							// The first register's ECC field is two bits (19:18, all ones is 3)
							// when that function exists and four bits (21:18, all ones is 0xF)
							// when it does not.
							bool isCh1EccDisabledRegC0C = ((((pciReg_c0c_c10 & 0xC0000) >> 18) != 0x03) & isCnfgStatus1Valid) ? true : false;
							if (!isDev1Func3Null)
							{
								isCh1EccDisabledRegC0C = ((((pciReg_c0c_c10 & 0x3C0000) >> 18) != 0x0F) & isCnfgStatus1Valid) ? true : false;
							}
							bool isLocalCh1Disabled = (((pciReg_c0c_c10 & 0x4) >> 2) != 0x1) ? true : false;


							bool isCh2EccDisabledRegC00 = ((((pciReg_c00_c08 & 0xC0000) >> 18) != 0x03) & isCnfgStatus2Valid) ? true : false;
							bool isLocalCh2Disabled = (((pciReg_c00_c08 & 0x4) >> 2) != 0x1) ? true : false;

							if (GetECCCapable(lp) != true)
							{
								//No ECC Capable, FALSE
								return false;
							}

							if (isCh1EccDisabledRegC0C && isLocalCh1Disabled)
							{
								return false; //Ecc not enable.
							}

							// When the function is absent, the first register alone decides. The
							// result is true only if the first channel is flagged ECC-disabled
							// with bit 2 set, since the flagged-with-bit-2-clear case has already
							// returned false.
							if (!isDev1Func3Null && !isCh1EccDisabledRegC0C)
							{
								return false;
							}

							if (!isDev1Func3Null)
							{
								return true;
							}

							if (isCh2EccDisabledRegC00 && isLocalCh2Disabled)
							{
								return false; //Ecc not enable.
							}

							if (!isCh1EccDisabledRegC0C && !isCh2EccDisabledRegC00)
							{
								return false; // Not Ecc Enabled
							}
						}
						return true;

					}
				}
				else
				{
					throw new DetectionException("Failed to get the Cpu Uncore Bus number from method GetCpuUncoreBusList()");
				}
			}

			if (IsIvyTown)
			{
				// Unlike the other server paths, the package number indexes the whole uncore bus
				// list, so package N uses the Nth device found by GetCpuUncoreBusList. An index
				// past the end is rethrown as DetectionException.
				int packageNumber = Convert.ToInt32(lp.Id);
				List<CpuBusNo> IvyTownCpuBusList = GetCpuUncoreBusList();
				Logger.Write("Getting CpuUncoreBusList in EccEnabled method for Ivy Bridge-EP");
				for (int i = 0; i < IvyTownCpuBusList.Count; i++)
				{
					Logger.Write(String.Format(@"CpuUncoreBusList[{0}] --> UncoreBus={1}, iio={2}, index={3}", i, IvyTownCpuBusList[i].UncoreBus, IvyTownCpuBusList[i].iio, IvyTownCpuBusList[i].index));
				}
				if (IvyTownCpuBusList.Count != 0)
				{
					CpuBusNo cpuBus;
					try
					{
						cpuBus = IvyTownCpuBusList.ElementAt(packageNumber);
					}
					catch (Exception exe)
					{
						throw new DetectionException("Failed to match a Cpu Uncore bus number to a Cpu Package: msg=" + exe.Message);
					}

					Logger.Write(String.Format(@"Selected bus number {0} for packageNumber={1}: logical processor id={2}, lp type= {3}", cpuBus.UncoreBus, packageNumber, lp.Id, lp.GetType()));

					// Devices 0x0F and 0x1D, function 0, hold the two registers at offset 0x7C.
					// Here the ECC fields are bits 19:16, compared with 3, or with 0xF for the
					// first register when function 1 of device 0x1D does not answer.
					uint pciReg_c00_c08 = _pciExCfg.GetPciRegVal32(new BdfEx(cpuBus.UncoreBus, 0x0F, 0x00), 0x7C);
					uint pciReg_c0c_c10 = _pciExCfg.GetPciRegVal32(new BdfEx(cpuBus.UncoreBus, 0x1D, 0x00), 0x7C);
					bool isDev1Func3Null = (_pciExCfg.GetPciRegVal16(new BdfEx(cpuBus.UncoreBus, 0x1D, 0x01), 0x2) != 0xFFFF) ? true : false;
					bool isCnfgStatus1Valid = (((pciReg_c00_c08 & 0x100) >> 8) == 0x1) ? true : false;
					bool isCnfgStatus2Valid = (((pciReg_c0c_c10 & 0x100) >> 8) == 0x1) ? true : false;

					bool isCh1EccDisabledRegC00 = ((((pciReg_c00_c08 & 0xF0000) >> 16) != 0x03) & isCnfgStatus1Valid) ? true : false;
					if (!isDev1Func3Null)
					{
						isCh1EccDisabledRegC00 = ((((pciReg_c00_c08 & 0xF0000) >> 16) != 0x0F) & isCnfgStatus1Valid) ? true : false;
					}

					bool isCh2EccDisabledRegC0C = ((((pciReg_c0c_c10 & 0xF0000) >> 16) != 0x03) & isCnfgStatus2Valid) ? true : false;
					bool isLocalCh1Disabled = (((pciReg_c00_c08 & 0x4) >> 2) != 0x1) ? true : false;
					bool isLocalCh2Disabled = (((pciReg_c0c_c10 & 0x4) >> 2) != 0x1) ? true : false;
					if (GetECCCapable(lp) != true)
					{
						//No ECC Capable, FALSE
						return false;
					}

					if (isCh1EccDisabledRegC00 && isLocalCh1Disabled)
					{
						return false; //Ecc not enable.
					}

					// When function 1 of device 0x1D does not answer, the second register is never
					// consulted.
					if (!isDev1Func3Null)
					{
						return true;
					}

					if (isCh2EccDisabledRegC0C && isLocalCh2Disabled)
					{
						return false; //Ecc not enable.
					}
					return true;
				}
				else
				{
					throw new DetectionException("Failed to get the Cpu Uncore Bus number from method GetCpuUncoreBusList()");
				}


			}

			// Processors matching none of the family groups above throw.
			throw new DetectionException("GetECCEnabled failure: Processor type not supported");
		}

		/// <summary>
		/// Checks if ECC is supported
		/// </summary>
		/// <returns><b>true</b> if ECC is supported</returns>
		private bool GetECCCapable()
		{
			// Uses the first processor in the model's CPU list.
			return GetECCCapable(DetectionEngine.ProcessorModel.GetCPUs()[0]);
		}

		/// <summary>
		/// Checks if ECC is supported
		/// </summary>
		/// <returns><b>true</b> if ECC is supported</returns>
		private bool GetECCCapable(ILogicalProcessor lp)
		{
			// Client parts are capable when bit 25 of host bridge register 0xE4 is clear, the same
			// bit whose set state makes GetECCEnabled return false.
			if (IsSkylake || IsBroadwell || IsHaswell || IsIvyBridge || IsKabyLake || IsCoffeeLake || IsWhiskeyLake || IsAmberLake || IsCometLake)
			{
				uint fbPciE4 = _pciExCfg.GetPciRegVal32(new BdfEx(0, 0, 0, 0), 0xE4);
				return ((0x2000000 & (fbPciE4)) >> 25) == 0;
			}
			if (IsIvyTown || IsHaswellEP || IsBroadwellEP || IsSkylakeSP || IsCascadeLakeSp)
			{
				// Ivy Town indexes the uncore bus list by package number and reads device 10,
				// function 3. The other server families take the first bus-number-1 entry for the
				// package and read device 30, function 3, on that entry's segment. Both count as
				// capable when bit 10 at offset 0x90 is clear. An Ivy Town system with an empty
				// list falls through to the final throw.
				uint packageNumber = lp.Id;
				if (IsIvyTown)
				{
					List<CpuBusNo> IvyTownCpuBusList = GetCpuUncoreBusList();
					if (IvyTownCpuBusList.Count != 0)
					{
						CpuBusNo cpuBus;
						try
						{
							cpuBus = IvyTownCpuBusList.ElementAt((int)packageNumber);
						}
						catch (Exception exe)
						{
							throw new DetectionException(String.Format("Failed to match a CPU Uncore bus number to a CPU Package: msg [{0}]", exe.Message));
						}

						if (IsIvyTown)
						{
							uint fb10aFb3Pci90 = _pciExCfg.GetPciRegVal32(new BdfEx(cpuBus.UncoreBus, 10, 3), 0x90);
							return ((0x400 & fb10aFb3Pci90) >> 10) == 0;
						}
					}
				}
				else
				{
					List<VTdValidator.CPUInfo> CpuBus1ListInfo = GetCPUBusNList(packageNumber, 1);
					VTdValidator.CPUInfo cpuBusno;
					try
					{
						cpuBusno = CpuBus1ListInfo.ElementAt(0);
					}
					catch (Exception exe)
					{
						throw new DetectionException(String.Format("Failed to match a CPU Uncore bus number to a CPU Package: msg [{0}]", exe.Message));
					}
					//30.3.0x90 - RegEccEvictStat1Ch0Bar
					uint fbPci90 = _pciExCfg.GetPciRegVal32(new BdfEx(cpuBusno.segment, cpuBusno.bus, 30, 3), 0x90);
					return ((0x400 & fbPci90) >> 10) == 0;
				}
			}

			throw new DetectionException("GetECCCapable failure: Processor type not supported");
		}

		/// <summary>
		/// CAPID0 of the first CPU package
		/// </summary>
		/// <returns></returns>
		private ulong GetCapId0()
		{
			// Uses the first processor in the model's CPU list.
			return GetCAPID0(DetectionEngine.ProcessorModel.GetCPUs()[0]);
		}

		/// <summary>
		/// Gets the CAP ID 0
		/// </summary>
		/// <returns></returns>
		private ulong GetCAPID0(ILogicalProcessor lp)
		{
			// Only the EP and SP families are handled. The first bus-number-1 entry for lp's
			// package supplies the bus, and the 32-bit register at offset 0x84 of device 0x1E,
			// function 3, is returned zero-extended. Other families, or no matching entry, throw
			// TestFailureException.
			uint packageNumber = lp.Id;
			List<VTdValidator.CPUInfo> CpuBus1ListInfo = new List<VTdValidator.CPUInfo>();
			VTdValidator.CPUInfo cpu1PciSpec = null;
			if (IsHaswellEP || IsBroadwellEP || IsSkylakeSP || IsCascadeLakeSp)
			{
				CpuBus1ListInfo = GetCPUBusNList(packageNumber, 1);
				Logger.Write("Getting CpuBus1ListInfo in GetCAPID0 method for IsHaswellEP and later EP/SP processors");
				for (int i = 0; i < CpuBus1ListInfo.Count; i++)
				{
					Logger.Write(String.Format(@"CpuBusList[{0}] -->IsLegacyCPU={1} BusNo={2}, Segment={3}, Package id={4}", i, CpuBus1ListInfo[i].legacyCPU, CpuBus1ListInfo[i].bus, CpuBus1ListInfo[i].segment, CpuBus1ListInfo[i].package));
				}
				if (CpuBus1ListInfo.Count != 0)
				{
					cpu1PciSpec = CpuBus1ListInfo.ElementAt(0);
					return _pciExCfg.GetPciRegVal32(new BdfEx(cpu1PciSpec.bus, 0x1E, 0x03), 0x84);
				}
			}
			throw new TestFailureException("Unsupported processor type");
		}

		/// <summary>
		/// CAPID1 of the first CPU package
		/// </summary>
		/// <returns></returns>
		private ulong GetCapId1()
		{
			return GetCAPID1(DetectionEngine.ProcessorModel.GetCPUs()[0]);
		}

		/// <summary>
		/// Gets the CAP ID 1
		/// </summary>
		/// <returns></returns>
		private ulong GetCAPID1(ILogicalProcessor lp)
		{
			// Same lookup as GetCAPID0, reading offset 0x88 instead.
			uint packageNumber = lp.Id;
			List<VTdValidator.CPUInfo> CpuBus1ListInfo = new List<VTdValidator.CPUInfo>();
			VTdValidator.CPUInfo cpu1PciSpec = null;
			if (IsHaswellEP || IsBroadwellEP || IsSkylakeSP || IsCascadeLakeSp)
			{
				CpuBus1ListInfo = GetCPUBusNList(packageNumber, 1);
				Logger.Write("Getting CpuBus1ListInfo in GetCAPID1 method for IsHaswellEP and later EP/SP processors");
				for (int i = 0; i < CpuBus1ListInfo.Count; i++)
				{
					Logger.Write(String.Format(@"CpuBusList[{0}] -->IsLegacyCPU={1} BusNo={2}, Segment={3}, Package id={4}", i, CpuBus1ListInfo[i].legacyCPU, CpuBus1ListInfo[i].bus, CpuBus1ListInfo[i].segment, CpuBus1ListInfo[i].package));
				}
				if (CpuBus1ListInfo.Count != 0)
				{
					cpu1PciSpec = CpuBus1ListInfo.ElementAt(0);
					return _pciExCfg.GetPciRegVal32(new BdfEx(cpu1PciSpec.bus, 0x1E, 0x03), 0x88);
				}
			}
			throw new TestFailureException("Unsupported processor type");
		}

		/// <summary>
		/// CAPID4 of the first CPU package
		/// </summary>
		/// <returns></returns>
		private ulong GetCapId4()
		{
			return GetCAPID4(DetectionEngine.ProcessorModel.GetCPUs()[0]);
		}

		/// <summary>
		/// Gets the CAP ID 4
		/// </summary>
		/// <returns></returns>
		private ulong GetCAPID4(ILogicalProcessor lp)
		{
			// Same lookup as GetCAPID0, reading offset 0x94 instead.
			uint packageNumber = lp.Id;
			List<VTdValidator.CPUInfo> CpuBus1ListInfo = new List<VTdValidator.CPUInfo>();
			VTdValidator.CPUInfo cpu1PciSpec = null;
			if (IsHaswellEP || IsBroadwellEP || IsSkylakeSP || IsCascadeLakeSp)
			{
				CpuBus1ListInfo = GetCPUBusNList(packageNumber, 1);
				Logger.Write("Getting CpuBus1ListInfo in GetCAPID4 method for IsHaswellEP and later EP/SP processors");
				for (int i = 0; i < CpuBus1ListInfo.Count; i++)
				{
					Logger.Write(String.Format(@"CpuBusList[{0}] -->IsLegacyCPU={1} BusNo={2}, Segment={3}, Package id={4}", i, CpuBus1ListInfo[i].legacyCPU, CpuBus1ListInfo[i].bus, CpuBus1ListInfo[i].segment, CpuBus1ListInfo[i].package));
				}
				if (CpuBus1ListInfo.Count != 0)
				{
					cpu1PciSpec = CpuBus1ListInfo.ElementAt(0);
					return _pciExCfg.GetPciRegVal32(new BdfEx(cpu1PciSpec.bus, 0x1E, 0x03), 0x94);
				}
			}
			throw new TestFailureException("Unsupported processor type");
		}

		/// <summary>
		/// Get CPU Uncore Bus in a list
		/// </summary>
		/// <returns></returns>
		private List<CpuBusNo> GetCpuUncoreBusList()
		{
			// Collects devices with INTEL_VENDORID and the device ID supplied by VTdValidator, in
			// enumerator order, with index recording that order. For each device, the uncore bus
			// number is read from device CPUBUSNO_DEVICE at offset 0x109 on the device's own bus.
			List<CpuBusNo> cbl = new List<CpuBusNo>();
			List<PciExDevice> cbdl = _pciEnumerator.GetDevices(INTEL_VENDORID, VTdValidator.GetEpProcessorMmapVtdCoreDeviceId(), null).ToList();
			// The family test goes through CPU.Instance rather than this instance; the two SP
			// families add one extra device ID each.
			if (CPU.Instance.IsSkylakeSP)
			{
				cbdl.AddRange((_pciEnumerator.GetDevices(INTEL_VENDORID, (ushort)0x2054, null)));
			}
			else if (CPU.Instance.IsCascadeLakeSp)
			{
				cbdl.AddRange((_pciEnumerator.GetDevices(INTEL_VENDORID, (ushort)0x2044, null)));
			}
			int index = 0;
			foreach (PciExDevice cbd in cbdl)
			{
				byte uncoreBus = GetCpuUncoreBus(cbd.Bdf.Segment, cbd.Bdf.Bus);

				CpuBusNo cb = new CpuBusNo();
				cb.iio = cbd.Bdf.Bus;
				cb.UncoreBus = uncoreBus;
				cb.index = index;
				cb.Segment = cbd.Bdf.Segment;
				cbl.Add(cb);
				index++;
			}
			return cbl;
		}

		/// <summary>
		/// Initialises the shared VT-d data on first use. It then keeps the entries whose cpubusnoN
		/// equals bus and whose package equals packageNo. The result is never null: missing data or
		/// no match gives an empty list plus a log entry, and callers such as GetCAPID0 then throw.
		/// </summary>
		internal List<VTdValidator.CPUInfo> GetCPUBusNList(uint packageNo, byte bus) {

			List<VTdValidator.CPUInfo> cpuInfoList = new List<VTdValidator.CPUInfo>();
			List<VTdValidator.CPUInfo> cpuInfoListWithSameBusN = new List<VTdValidator.CPUInfo>();

			if (!VTd.Instance.VTdValidator.IsVtdEpDataInitialized)
			{
				VTd.Instance.VTdValidator.InitVtdEpData(_pciEnumerator, _pciExCfg);
			}

			cpuInfoList = VTdValidator.GetCpuInfo;

			if (cpuInfoList != null  && cpuInfoList.Count > 0)
			{
			cpuInfoListWithSameBusN = cpuInfoList.FindAll(cpu => ((cpu.cpubusnoN == bus) && (cpu.package == packageNo)));

			if (cpuInfoListWithSameBusN.Count == 0)
			{
				Logger.Write(String.Format("Requested CPUBUSNO {0} is not Supported ", bus));
			}

			}
			else
			{
				Logger.Write("From GetCPUBusNList Method  in CPU.cs file, cpuInfoList is empty. VTD code is not initialized ");
			}
			return cpuInfoListWithSameBusN;
		}


		#region Architecture Data and Methods

		#region Sandy Bridge, Ivy Bridge, Haswell

		/// <summary>
		/// None of the family predicates caches its result; each issues fresh CPUID queries. A
		/// method that tests many families, such as IsMsrDefined, therefore makes many queries per
		/// call.
		/// </summary>
		public bool IsSandyBridge
		{
			get
			{
				return CpuidTMF == CPUID_EAX_SANDYBRIDGE;
			}
		}

		public bool IsJaketown
		{
			get
			{
				return CpuidTMF == CPUID_EAX_JAKETOWN;
			}
		}

		public bool IsIvyBridge
		{
			get
			{
				return CpuidTMF == CPUID_EAX_IVYBRIDGE;
			}
		}

		/// <summary>
		/// Returns true if any GT1, GT2, GT3 Haswell platform
		/// </summary>
		public bool IsHaswell
		{
			get
			{
				// Three signatures count as this family; the ULT and CRW values are also
				// referenced by ProcessorSignatureIs4065.
				return (CpuidTMF == CPUID_EAX_HASWELL ||
					CpuidTMF == CPUID_EAX_HASWELL_ULT ||
					CpuidTMF == CPUID_EAX_HASWELL_CRW);
			}
		}

		public bool IsHaswellEP
		{
			get
			{
				return (CpuidTMF == CPUID_EAX_HASWELL_EP);
			}
		}

		public bool IsBroadwell
		{
			get
			{
				return (CpuidTMF == CPUID_EAX_BROADWELL || CpuidTMF == CPUID_EAX_BROADWELL_HALO);
			}
		}

		public bool IsBroadwellEP
		{
			get
			{
				return (CpuidTMF == CPUID_EAX_BROADWELL_EP);
			}
		}

        public bool IsSkylake
        {
			get
            {
				// The same two signatures also cover Kaby Lake parts, told apart by stepping: 0 to
				// 7 here, 8 to 15 in IsKabyLake. Each read makes two CPUID queries.
				return ((CpuidTMF == CPUID_TMF_SKYLAKE_U_Y || CpuidTMF == CPUID_TMF_SKYLAKE_H_S) && (CpuidStepping <= 0x07));
            }
        }

		public bool IsSkylakeSP
        {
            get
            {
				// Compares the full A register including stepping, so only these two exact
				// signatures count.
				return (CpuidEAX == CPUID_EAX_SKYLAKE_EP || CpuidEAX == CPUID_EAX_BASINFALLS);
            }
        }

		public bool IsCascadeLakeSp
        {
        
			get {
				// Shares the 0x5065 prefix with CPUID_EAX_SKYLAKE_EP (stepping 4), which this
				// property separates by requiring stepping 5 or above.
				return ((CpuidTMF == CPUID_TMF_CASCADELAKE_SP) && (CpuidStepping >= 0x05) && (CpuidStepping <= 0x0F));
			}
        }

        // needed to find script differences between 3 skylake processors
        public bool IsSkylake_Y_U_ES01
        {
			get
            {
				return ((CpuidTMF == CPUID_TMF_SKYLAKE_U_Y) && ((CpuidStepping == 0) || (CpuidStepping == 0x01)));
            }
        }

        public bool IsSkylake_H_S_ES01
        {
			get
            {
				return ((CpuidTMF == CPUID_TMF_SKYLAKE_H_S) && ((CpuidStepping == 0) || (CpuidStepping == 0x01)));
            }
        }

        public bool IsKabyLake
        {
			get
            {
				// Any stepping of CPUID_TMF_KABYLAKE_U_Y counts, and that value equals
				// CPUID_TMF_WHISKEYLAKE_U and CPUID_TMF_AMBERLAKE_Y. A = 0x000806EC therefore
				// satisfies IsKabyLake, IsWhiskeyLake, IsAmberLake and IsCometLake at once, and
				// only the caller's order or grouping decides which one applies.
				if ((CpuidTMF == CPUID_TMF_SKYLAKE_U_Y) && ((CpuidStepping >= 8) && (CpuidStepping <= 15)))
					return true;
				else if ((CpuidTMF == CPUID_TMF_KABYLAKE_U_Y))
					return true;
				else if ((CpuidTMF == CPUID_TMF_SKYLAKE_H_S) && ((CpuidStepping >= 8) && (CpuidStepping <= 15)))
					return true;
				else if ((CpuidEAX == CPUID_EAX_KABYLAKE_H_S))
					return true;
				else if ((CpuidEAX == CPUID_EAX_KABYLAKE_G))
					return true;
				else
					return false;
            }
        }

        public bool IsCoffeeLake
        {
			get
            {
				// Steppings 0xA to 0xD of 0x906E, so A = 0x000906EA matches. Stepping 0xD, A =
				// 0x000906ED, also satisfies IsCometLake through CPUID_EAX_COMETLAKE_H.
				if (CpuidTMF == CPUID_TMF_COFFEELAKE_DT && (CpuidStepping == 0x0A || CpuidStepping == 0x0B || CpuidStepping == 0x0C || CpuidStepping == 0x0D))
					return true;
				else if (CpuidEAX == CPUID_EAX_COFFEELAKE_U)
					return true;
				else
					return false;
            }
        }
		public bool IsWhiskeyLake
		{
			get
			{
				// Steppings 0xA to 0xC of 0x806E; see IsKabyLake for the overlap on this
				// signature.
				if (CpuidTMF == CPUID_TMF_WHISKEYLAKE_U && (CpuidStepping == 0x0A || CpuidStepping == 0x0B || CpuidStepping == 0x0C))
					return true;
				else
					return false;
			}
		}

        public bool IsAmberLake
        {
            get
            {
                // Only stepping 0xC of 0x806E; that same signature also matches IsKabyLake,
                // IsWhiskeyLake and IsCometLake.
                if (CpuidTMF == CPUID_TMF_AMBERLAKE_Y && CpuidStepping == 0x0C)
                    return true;
                else
                    return false;
            }
        }

        public bool IsCometLake
        {
            get
            {
                // Two four-digit signatures with stepping limits, plus two exact full signatures.
                if ((CpuidTMF == CPUID_TMF_COMETLAKE_DT && CpuidStepping <= 5)
                    || (CpuidTMF == CPUID_TMF_COMETLAKE_U && CpuidStepping <= 1)
                    || CpuidEAX == CPUID_EAX_COMETLAKE_U
                    || CpuidEAX == CPUID_EAX_COMETLAKE_H)
                    return true;
                else
                    return false;
            }
            }
		#endregion


		public bool IsBayTrailT
		{
			get
			{
				return CpuidTMF == CPUID_EAX_BAYTRAILT;
			}
		}

		public bool IsIvyTown
		{
			get
			{
				return (CpuidTMF == CPUID_EAX_IVYTOWN);
			}
		}

		public bool IsClarkdaleArrandale
		{
			get
			{
				return (CpuidTMF == CPUID_EAX_ClarkdaleArrandale);
			}
		}

		public bool IsLynnfieldClarksfield
		{
			get
			{
				return (CpuidTMF == CPUID_EAX_ClarksField_LynnField);
			}
		}
		
		/// <summary>
		/// Returns true if KBL-R X, false otherwise
		/// based on BIOS version
		/// </summary>
		/// <returns></returns>
		public bool IsKabyLakeX()
		{
            // Reads the BIOS version on every call and searches only the part before the first
            // dot. A version such as BSFSXDR1.0012 matches, while the same text appearing after a
            // dot does not.
            string biosVer = BIOS.Instance.Type0BIOSVersion;
            char[] delimiter = { '.' };
            string[] strArr = biosVer.Split(delimiter);
            if ((strArr.Length != 0) && (strArr[0].Contains(KABYLAKE_X_BIOS_STRING)))
            {
                return true;
            }
             return false;
        }

		#region Bin Categories

		/// <summary>
		/// The year bins group family predicates, and a processor can fall in more than one bin;
		/// for example, IsSkylake appears in both 2015 and 2016_2017_2018. Callers only OR the bins
		/// together.
		/// </summary>
		public bool Is2011Platform()
		{
			return IsSandyBridge || IsJaketown;
		}

		public bool Is2012Platform()
		{
			return IsIvyBridge;
		}

		public bool Is2013Platform()
		{
			return IsHaswell || IsIvyTown;
		}

		public bool Is2014Platform()
		{
			return IsHaswellEP || IsBroadwell;
		}

		public bool Is2015Platform()
		{
			return IsSkylake || IsBroadwellEP;
		}

		public bool Is2016_2017_2018Platform()
		{
			return IsSkylake || IsBroadwellEP || IsKabyLake || IsSkylakeSP;
		}

		public bool Is2019Platform()
		{
			return IsCoffeeLake || IsWhiskeyLake || IsAmberLake || IsCascadeLakeSp;
		}

		public bool Is2010Platform()
		{
			// The only bin decided from PCI device IDs rather than CPUID: the host bridge device
			// ID is in the listed set, or the device at 0:8.0 reads 0xD155.
			return IsIronLakeMCH() || IsTylersburgIOH();
		}

        public bool Is2020Platform()
        {
            return IsCometLake;
        }

        /// <summary>
        /// Reports if the platform is a 2010 or later platform
        /// </summary>
        /// <returns></returns>
        public bool IsPost2009Platform()
		{
			// Gates MCHBAR, GFXVTBAR, VTDPVC0BAR and VTBAR access. Evaluation stops at the first
			// true bin, but an older platform runs every predicate, including two PCI reads.
			return (Is2010Platform() || Is2011Platform() || Is2012Platform() || Is2013Platform() || Is2014Platform()
				|| Is2015Platform() || Is2016_2017_2018Platform() || Is2019Platform() || Is2020Platform());
		}

        /// <summary>
        /// Reports if the platform is a 2011 or later platform
        /// </summary>
        /// <returns></returns>
        public bool IsPost2010Platform()
		{
			// Same list without the 2010 bin; it gates the CAPID0A-based IGD and VT-d checks.
			return (Is2011Platform() || Is2012Platform() || Is2013Platform() || Is2014Platform()
				|| Is2015Platform() || Is2016_2017_2018Platform() || Is2019Platform() || Is2020Platform());
		}

		#endregion

		internal bool IsIronLakeMCH()
		{
			using (new Tracer(THIS_MODULE))
			{
				uint mchDevId = MCDevID;
				return (mchDevId == 0x40 ||
					mchDevId == ARRANDALE_DEVICE_ID ||
					mchDevId == 0x48);
			}
		}

		public ushort MCDevID
		{
			get
			{
				using (new Tracer(THIS_MODULE))
				{
					return _pciExCfg.GetPciRegVal16(new BdfEx(0, 0, 0, 0), 0x02);
				}
			}
		}

		internal bool IsTylersburgIOH()
		{
			using (new Tracer(THIS_MODULE))
			{
				try
				{
					// A DriverLibException from the read is reported as false; other exception
					// types propagate.
					return _pciExCfg.GetPciRegVal16(new BdfEx(0, 0, 8, 0), 0x02) == 0xD155;
				}
				catch (DriverLibException)
				{
				}
				return false;
			}
		}

		#region XHCI

		/// <summary>
		/// Reads the HCCPARAMS register of a USB host controller
		/// </summary>
		public uint getHccParams(PciExDevice device, uint barOffset, uint regOffset, out ulong memBaseAddr)
		{
			// Returns the 32-bit register at regOffset inside the memory BAR at barOffset, and
			// hands the BAR base back through memBaseAddr. A zero base is logged at priority 4 and
			// gives 0 with memBaseAddr 0, which GetXecpOffset then rejects.
			uint hccParams = 0;
			bool is64Bit;
			memBaseAddr = device.GetMemBaseAddressReg(barOffset, out is64Bit);
			if (memBaseAddr == 0)
			{
				Logger.Write(String.Format("GetBAROffsetRegister32 SBDF({0}) BAR offset 0x{1:X} is ZERO.", device.Bdf.ToString(), barOffset), THIS_MODULE, 4);
			}
			else
			{
				ulong regAddr = memBaseAddr + regOffset;
				hccParams = DetectionEngine.Mmio.MMIoRead_32(regAddr);
			}
			return hccParams;
		}

		public uint GetXecpOffset(PciExDevice pi, uint hccParams)
		{
			// The pointer is HCCPARAMS bits 31:16, a count of 32-bit words from the BAR base.
			// HCCPARAMS 0x05000000 gives 0x0500, which the caller shifts to byte offset 0x1400.
			// Zero throws TestFailureException, so one controller without extended capabilities
			// stops the whole GetLegacyXHCIDevices scan.
			uint xECP = (hccParams & OFFSET_XHCI_XECP);
			xECP = xECP >> 16;
			Logger.Write(String.Format(String.Format(@"SBDF= {0}, xECP = 0x{1:X32}", pi.Bdf.AsString(), xECP), new object[0]), THIS_MODULE, 3);
			if (xECP == 0)
			{
				Logger.Write(String.Format(@"xHCI Extended Capabilities pointer for SBDF = {0} has no legacy support.", pi.Bdf.AsString()), THIS_MODULE, 3);
				throw new TestFailureException(String.Format(TestFailures.VTD_XHCI_ECP_NoLegacySupport, pi.Bdf.AsString()));
			}
			else
			{

				return xECP;
			}
		}
		

		public List<PciExDevice> GetLegacyXHCIDevices()
		{
			using (new Tracer(THIS_MODULE))
			{
				// Only enabled controllers are probed. A controller is kept when its extended
				// capability list holds an entry with capability ID 1.
				IList<PciExDevice> piList = _pciEnumerator.GetDevices(LEGACY_EMULATION_DEVICE_CLASS, LEGACY_EMULATION_SUBCLASS, LEGACY_XHCI_EMULATION_PROGIF);
				
				Logger.Write("Number of legacy xHCI found = " + piList.Count, THIS_MODULE, 3);
				List<PciExDevice> retList = new List<PciExDevice>();
				foreach (PciExDevice pi in piList)
				{
					if (pi.IsEnabled)
					{
						ulong memBaseAddr;
						uint hccParams = getHccParams(pi, USBBASE_BAR_OFFSET, XHCI_HCCPARAMS_OFFSET, out memBaseAddr);
						uint xECP = GetXecpOffset(pi, hccParams);

						if (FindCapIDValueXHCI(memBaseAddr + (xECP << 2), 1))
						{
							retList.Add(pi);
						}
					}
				}
				return retList;
			}
		}
		public bool FindCapIDValueXHCI(ulong xECP, uint requiredValue)
		{
			// Each capability dword holds its ID in bits 7:0 and, in bits 15:8, the distance to
			// the next capability in 32-bit words, counted from itself. Starting at 0x1400, a
			// dword 0x00000402 has ID 2 and next 4, so the walk moves to 0x1410. A next value of 0
			// ends the walk with false.
			ulong nextPtrAddr = xECP;

			while (true)
			{
				uint eVal = DetectionEngine.Mmio.MMIoRead_32(nextPtrAddr);
				if ((eVal & 0xFF) == requiredValue)
				{
					return true;
				}
				uint nextPtr = (uint)(eVal & CAPID_NEXT_PTR_MASK);
				nextPtr = nextPtr >> 8;

				if (nextPtr == 0)
				{
					break;
				}
				else
				{
					nextPtrAddr = nextPtrAddr + (nextPtr << 2);
				}
			}

			return false;
		}

		#endregion XHCI

		#region EHCI
		public List<PciExDevice> GetLegacyEhciDevices()
		{
			using (new Tracer(THIS_MODULE))
			{
				// EECP is HCCPARAMS bits 15:8, an offset into the controller's PCI configuration
				// space, so 0x0000A012 gives 0xA0. Zero means no capabilities and is only logged,
				// values 1 to 0x40 throw, and any higher value is searched for capability ID 1 by
				// the device's own FindCapIDValue. Disabled devices are logged and skipped.
				IList<PciExDevice> piList = _pciEnumerator.GetDevices(LEGACY_EMULATION_DEVICE_CLASS, LEGACY_EMULATION_SUBCLASS, LEGACY_EMULATION_PROGIF);
				Logger.Write("Number of legacy EHCI devices found = " + piList.Count, THIS_MODULE, 3);
				List<PciExDevice> retList = new List<PciExDevice>();
				foreach (PciExDevice pi in piList)
				{
					ulong memBaseAddr;
					if (pi.IsEnabled == false)
					{
						Logger.Write(String.Format("Device detected as Legacy EHCI is disabled, [{0}]", pi.Bdf.AsString()), THIS_MODULE, 3);
					}
					else
					{
						uint hccParams = getHccParams(pi, USBBASE_BAR_OFFSET, HCCPARAMS_OFFSET, out memBaseAddr);
						uint eECP = (hccParams & OFFSET_EHCI_EECP) >> 8;
						Logger.Write(String.Format("SBDF = [{0}], EHCI Extended Capabilities pointer (EECP) = [{1:X}]", pi.Bdf.AsString(), eECP), THIS_MODULE, 3);
						if ((eECP > 0) && (eECP <= 0x40))
						{
							//This is an unexpected scenario
							throw new DetectionException((String.Format("EHCI Extended Capabilities pointer for SBDF = {0} less than 0x40, length = 0x{1:X}", pi.Bdf.AsString(), eECP)));
						}
						if (eECP == 0)
						{
							// this scenario is expected; not considered an error
							Logger.Write(String.Format("EHCI Extended Capabilities pointer for SBDF = {0} has no legacy support.", pi.Bdf.AsString()), THIS_MODULE, 3);
						}
						else if (pi.FindCapIDValue(eECP, 1) == true)
						{
							retList.Add(pi);
						}
						else
						{
							Logger.Write(String.Format("Legacy EHCI device- could not find CapID value in BDF[{0}]", pi.Bdf.AsString()), THIS_MODULE, 3);
						}
					}
				}
				return retList;
			}
		}

		#endregion


		#endregion

		#region Addresses

		/// <summary>
		/// Returns the PCI configuration offset 0x48, not an address; platforms in no bin throw.
		/// </summary>
		private uint GetMCHBarOffset()
		{
			if (IsPost2009Platform())
			{
				return PCI_OFFSET_MCHBAR;
			}

			throw new DetectionException("GetMCHBarOffset: MCHBAR Access only defined for 2011 and 2010 platforms.");
		}

		/// <summary>
		/// Returns GFXVTBAR Offset
		/// </summary>
		/// <returns></returns>
		public ulong GetGFXVTBarOffset()
		{
			if (IsPost2009Platform())
			{
				// The result is an absolute MMIO address, the masked MCHBAR base plus 0x5400, from
				// which GFXVTBAR reads 64 bits.
				return MCHBARAddress + MCHBAR_OFFSET_GFXVTBAR;
			}

			throw new DetectionException("GetGFXVTBarOffset: MCHBAR Access only defined for 2011 and 2010 platforms.");
		}

		/// <summary>
		/// Returns VTDPVCBAR Offset
		/// </summary>
		/// <returns></returns>
		public ulong GetVTDPVC0BarOffset()
		{
			if (IsPost2009Platform())
			{
				// Absolute MMIO address: the masked MCHBAR base plus 0x5410.
				return MCHBARAddress + MCHBAR_OFFSET_VTDPVC0BAR;
			}

			throw new DetectionException("GetVTDPVC0BarOffset: VTDPVC0BAR Access only defined for 2011 and 2010 platforms.");
		}

		public bool IsMCHBarValid()
		{
			var result = true;
			// Never returns false. A MCHBAR of zero or all ones throws, with the raw value in the
			// message, and callers rely only on that throw. MCHBAR is read up to three times here.
			if (((MCHBAR == 0) || (MCHBAR == ulong.MaxValue)))
			{
				throw new DetectionException(String.Format(TestFailures.InvalidMCHBAR, MCHBAR));
			}

			return result;
		}

		public ulong Engine1ARCHDISAddress
		{
			get
			{
				IsMCHBarValid();
				// Masked GFXVTBAR base plus 0xFF0. GFXVTBARAddress reads MCHBAR and GFXVTBAR
				// again, so one access performs several PCI and MMIO reads.
				return GFXVTBARAddress + 0xFF0;
			}
		}

		public uint Engine1ARCHDISValue
		{
			get
			{
				return DetectionEngine.Mmio.MMIoRead_32(Engine1ARCHDISAddress);
			}
		}

		public ulong Engine2ARCHDISAddress
		{
			get
			{
				IsMCHBarValid();
				// Masked VTDPVC0BAR base plus 0xFF0, after the same MCHBAR validity throw.
				return VTDPVC0BARAddress + 0xFF0;
			}
		}

		public uint Engine2ARCHDISValue
		{
			get
			{
				return DetectionEngine.Mmio.MMIoRead_32(Engine2ARCHDISAddress);
			}
		}

		public bool HasiGFXDevice
		{
			get
			{
				// Checks functions 0 and 1 of device PCIDEVICE_IGFX on bus 0. A function counts
				// when the enumerator finds it and neither its vendor ID nor its device ID reads
				// 0xFFFF.
				for (ushort i = 0; i < 2; i++)
				{
					BdfEx bdf = new BdfEx(0, PCIDEVICE_IGFX, i);
					var pair = _pciEnumerator.FindDevice(bdf);
					if ((pair != null) && (pair.DeviceID != 0xFFFF) && (pair.VendorID != 0xFFFF))
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Gets the GFXVTBAR
		/// </summary>
		public ulong GFXVTBAR
		{
			get
			{
				var barOffset = GetGFXVTBarOffset();
				// 64-bit MMIO read. Computing the address requires MCHBAR to be enabled, so this
				// throws on a disabled MCHBAR before any read.
				return DetectionEngine.Mmio.MMIoRead_64(barOffset);
			}
		}

		/// <summary>
		/// The GFXVTBAR Address (masked)
		/// </summary>
		public ulong GFXVTBARAddress
		{
			get
			{
				if (IsGFXVTBarEnabled == false) // should never happen.
				{
					throw new DetectionException(TestFailures.GFXVTBARNotEnabled);
				}
				// Example: raw 0x00000000FED90001 is enabled and masks to 0xFED90000.
				return GFXVTBAR & BITMASK_GFXVTBAR_ADDR;
			}
		}

		/// <summary>
		/// Gets the VTDPVC0BAR
		/// </summary>
		public ulong VTDPVC0BAR
		{
			get
			{
				var barOffset = GetVTDPVC0BarOffset();
				return DetectionEngine.Mmio.MMIoRead_64(barOffset);
			}
		}

		/// <summary>
		/// The VTDPVC0BAR Address (masked)
		/// </summary>
		public ulong VTDPVC0BARAddress
		{
			get
			{
				if (IsVTDPVC0BarEnabled == false) // should never happen.
				{
					throw new DetectionException(TestFailures.VTDPVC0BARNotEnabled);
				}

				return VTDPVC0BAR & BITMASK_VTDPVC0BAR_ADDR;
			}
		}

		/// <summary>
		/// MCHBAR
		/// </summary>
		internal ulong MCHBAR
		{
			get
			{
				var barOffset = GetMCHBarOffset();
				var pair = new BdfEx(0, 0, 0, 0);
				// Raw 64-bit register at offset 0x48 of 0:0.0 on segment 0, including the enable
				// bit.
				return _pciExCfg.GetPciRegVal64(pair, barOffset);
			}
		}

		/// <summary>
		/// MCHBAR Addr
		/// </summary>
		public ulong MCHBARAddress
		{
			get
			{
				if (IsMCHBarEnabled == false)
				{
					throw new DetectionException("MCHBAR is not enabled");
				}
				// Raw 0xFED10001 gives 0xFED10000; bit 0, bits below 15 and bits above 38 are all
				// cleared.
				return MCHBAR & BITMASK_MCHBAR_ADDR;
			}
		}

		#region VT-d and uncore registers


		/// <summary>
		/// Returns if the VTISOCHCTR is defined for isoch support -or- non-isoch supported
		/// </summary>
		public bool VTISOCHCTRIsIsoch(ushort seg, byte bus)
		{
			if (IsPost2009Platform())
			{

				// Bit 0 clear reports true. Platforms in no bin throw instead of returning false.
				return ((GetVTISOCHCTR(seg,bus) & 1) == 0) ? true : false;
			}

			throw new DetectionException("VTISOCHCTRIsIsoch: VTISOCHCTR is nonISOCH.");
		}

		/// <summary>
		/// Returns VTISOCHCTR value
		/// </summary>
		/// <returns></returns>
		public ulong GetVTISOCHCTR(ushort seg, byte bus)
		{
			// 32-bit register at offset 0x188 of device VTISOCHCTR_DEVICE, function 0, on the
			// given segment and bus; no platform gate is applied here.
			return _pciExCfg.GetPciRegVal32(new BdfEx(seg,bus, VTISOCHCTR_DEVICE, 0), VTISOCHCTR_OFFSET);
		}
		

		/// <summary>
		/// Returns if the VTBAR is enabled or not
		/// </summary>
		public bool IsVTBarEnabled(ushort seg, byte bus)
		{
			if (IsPost2009Platform())
			{
				// Bit 0 of the 32-bit VTBAR is the enable flag; platforms in no bin throw.
				return ((GetVTBAR(seg,bus) & 1) == 1) ? true : false;
			}

			throw new DetectionException("IsVTBarEnabled: VTBAR Access only defined for 2011 and 2010 platforms.");
		}

		/// <summary>
		/// Returns VTBAR
		/// </summary>
		/// <returns></returns>
		public ulong GetVTBAR(ushort seg, byte bus)
		{
			return _pciExCfg.GetPciRegVal32(new BdfEx(seg,bus, VTBAR_DEVICE, 0), VTBAR_OFFSET);
		}

		/// <summary>
		/// Gets the VTBAR Address
		/// Must first ensure that the VTBAR is enabled, as the register is disabled at boot.
		/// </summary>
		public ulong GetVtbarAddress(ushort seg, byte bus)
		{
			if (IsVTBarEnabled(seg, bus) == false)
			{

				throw new DetectionException("VTBAR is not enabled");
			}
			else
			{
				// Example: 0xFBFFC001 is enabled and masks to 0xFBFFC000.
				return GetVTBAR(seg,bus) & BITMASK_VTBAR_ADDR;
			}
		}

		public byte GetCpuUncoreBus(ushort seg, byte bus)
		{
			// One byte at offset 0x109 of device CPUBUSNO_DEVICE, function 0, on the given segment
			// and bus.
			return _pciExCfg.GetPciRegVal08(new BdfEx(seg,bus, CPUBUSNO_DEVICE, 0), 0x109);
		}

		private byte GetCpuUncoreBus()
		{
			var bdf = new BdfEx(Chipset.Instance.GetChipsetBdf().Segment, 0, 0, 0);
			// Finds the enumerated device whose ID matches the host bridge at bus 0, device 0 of
			// the chipset segment. The uncore bus number is then read on that device's bus.
			ushort hostDevId = (ushort)_pciExCfg.GetPciRegVal16(bdf, 0x02);

			PciExDevice hostPairSpec = DetectionEngine.PciExEnumerator.FindDevice(INTEL_VENDORID, hostDevId);
			byte bus = hostPairSpec.Bdf.Bus;
			ushort seg = hostPairSpec.Bdf.Segment;

			return GetCpuUncoreBus(seg,bus);
		}

		#endregion

		#region Accessor Methods

		/// <summary>
		/// Reports if this MSR is defined in our environment
		/// </summary>
		public bool IsMsrDefined(uint msr)
		{
			// Answers from a per-address table of family predicates rather than by probing the
			// MSR, so a new processor family must be added to each relevant branch or its reads
			// are refused. Some branches also read CPUID or other MSRs: 0xC80 needs leaf 1 C bit
			// 11, 0x13C needs the AES flag, and the SMRR, EMRR, uncore EMRR, PPIN and 0x610
			// branches read MTRRCAP or PLATFORM_INFO. Unlisted addresses return false.
			if (msr == MSR_0x2E7_LT_CONTROL_STATUS)
			{
				if (IsIvyTown || IsHaswell || IsHaswellEP || IsBroadwell || IsBroadwellEP ||
					IsSkylake || IsSkylakeSP || IsKabyLake || IsCoffeeLake || IsCascadeLakeSp || IsWhiskeyLake || IsAmberLake || IsCometLake)
				{
					return true;
				}
				// Older families get the LT status MSR only when the singleton reports LT
				// capability.
				return (Instance.LT && (IsSandyBridge || IsIvyBridge || IsJaketown)) ? true : false;
			}
			if (msr == MSR_0x602_PP1_CURRENT_CONFIG)
			{
				return IsSandyBridge || IsIvyBridge;
			}
			if (msr == MSR_0x640_PP1_POWER_LIMIT)
			{
				return IsSandyBridge || IsIvyBridge || IsHaswell || IsBroadwell || IsSkylake || IsKabyLake || IsCoffeeLake || IsAmberLake || IsCometLake;
			}
			if (msr == MSR_0x601_PP0_CURRENT_CONFIG)
			{
				return Is_JT_SB_IB_HW() || IsIvyTown || IsHaswellEP || IsBroadwell || IsBroadwellEP || IsSkylake || IsSkylakeSP || IsKabyLake || IsCoffeeLake || IsCascadeLakeSp || IsWhiskeyLake || IsAmberLake || IsCometLake;
			}
			if (msr == MSR_0x610_PACKAGE_POWER_LIMIT)
			{                     
				// For the two EP families, 0x610 additionally requires bit 29 of PLATFORM_INFO,
				// read by ProgTdpLimitsForTurbo.
				return Is_JT_SB_IB_HW() || IsBayTrailT || IsIvyTown || (ProgTdpLimitsForTurbo() && IsHaswellEP) || (ProgTdpLimitsForTurbo() && IsBroadwellEP) || IsBroadwell || IsSkylake || IsSkylakeSP || IsKabyLake || IsCoffeeLake || IsCascadeLakeSp || IsWhiskeyLake || IsAmberLake || IsCometLake;
			}
			if (msr == MSR_0x638_PP0_POWER_LIMIT)
			{
				return Is_JT_SB_IB_HW() || IsBayTrailT || IsIvyTown || IsBroadwell || IsSkylake || IsKabyLake || IsCoffeeLake;
			}
			// The feature control, microcode signature, platform ID and platform info MSRs are
			// accepted on every processor, which makes the checks before those reads elsewhere in
			// this class always pass.
			if ((msr == MSR_0x3A_IA32_FEATURE_CONTROL) || (msr == MSR_0x8B_IA32_BIOS_SIGN_ID) || (msr == MSR_0x17_IA32_PLATFORM_ID) || (msr == MSR_0xCE_PLATFORM_INFO))
				return true;
			if ((msr == MSR_0x2C) && (IDFamily() == 0xF))
			{
				return true;
			}
			if (msr == MSR_0xCD_FSB_CLOCK_STS)
			{
				return IsBayTrailT;
			}
			if ((msr == MSR_0x1B_IA32_APIC_BASE) || (msr == MSR_0xFE_IA32_MTRRCAP))
			{
				return Is_JT_SB_IB_HW() || IsClarkdaleArrandale || IsLynnfieldClarksfield || IsIvyTown ||
					IsBayTrailT || IsHaswellEP || IsBroadwell || IsBroadwellEP || IsSkylake || IsSkylakeSP || IsKabyLake || IsCoffeeLake || IsCascadeLakeSp || IsWhiskeyLake || IsAmberLake || IsCometLake;
			}
			// On a part that IsKabyLakeX reports, this branch is skipped, and since no later
			// branch matches 0x110 the answer is false.
			if ((msr == MSR_0x110_PLAT_FRMW_PROT_CTRL) && !IsKabyLakeX())
			{
				return IsHaswell || IsBroadwell || IsSkylake || IsKabyLake || IsSkylakeSP || IsCoffeeLake || IsCascadeLakeSp || IsWhiskeyLake || IsAmberLake || IsCometLake;
			}
			if (msr == MSR_0x4E0_SMM_FEATURE_CONTROL)
			{
				return IsBroadwell || IsKabyLake || IsCoffeeLake || IsWhiskeyLake || IsAmberLake || IsCometLake;
			}
            if(msr == MSR_0xC80_IA32_DEBUG_INTERFACE)
            {
				return (GetIdEcx() & (1 << 11)) == (1 << 11);
            }
			if (msr == MSR_0x13C_FEATURE_CONFIG)
			{
				return (Is_JT_SB_IB_HW() || IsBayTrailT || IsIvyTown || IsHaswellEP || IsBroadwellEP || IsBroadwell || IsSkylake || IsKabyLake || IsSkylakeSP || IsCoffeeLake || IsCascadeLakeSp || IsWhiskeyLake || IsAmberLake || IsCometLake) && IsAESNIEnabled;
			}
			if (msr == MSR_0x1F2_SMRR_PHYSBASE || msr == MSR_0x1F3_SMRR_PHYSMASK)
			{
				return SMRRSupportBitSet() && (Is_JT_SB_IB_HW() || IsClarkdaleArrandale || IsLynnfieldClarksfield || IsBayTrailT || IsIvyTown || IsHaswellEP || IsBroadwellEP || IsBroadwell || IsSkylake || IsSkylakeSP || IsKabyLake || IsCoffeeLake || IsCascadeLakeSp || IsWhiskeyLake || IsAmberLake || IsCometLake);
			}
			if (msr == MSR_0x1F4_EMRR_PHYSBASE || msr == MSR_0x1F5_EMRR_PHYSMASK)
			{
				return EMRRSupported() && (Is_JT_SB_IB_HW() || IsClarkdaleArrandale || IsLynnfieldClarksfield || IsIvyTown || IsHaswellEP || IsBroadwell || IsBroadwellEP || IsSkylake || IsSkylakeSP || IsKabyLake || IsCoffeeLake || IsCascadeLakeSp || IsWhiskeyLake || IsAmberLake || IsCometLake);
			}
			if (msr == MSR_0x2F4_UNCORE_EMRR_BASE || msr == MSR_0x2F5_UNCORE_EMRR_MASK)
			{
				return (IsHaswell || IsBroadwell || IsSkylake || IsKabyLake || IsCoffeeLake || IsWhiskeyLake || IsAmberLake || IsCometLake) && IsUncoreEmrrSupported();
			}
			// The && short-circuits, so PLATFORM_INFO is read only when the address is 0x4E. The
			// addresses 0x194, 0x1AA, 0xE2 and 0x1FC need no extra bit.
			if ((msr == MSR_0x194_FLEX_RATIO) || (msr == MSR_0x4E_PPIN_CTL && IsPlatformInfoMSRSupported()) ||
				(msr == MSR_0x1AA_MISC_PWR_MGMT || msr == MSR_0xE2h_PKG_CST_CONFIG_CONTROL || msr == MSR_0x1FC_MSR_POWER_CTL))
			{
				return (IsSkylakeSP || IsCascadeLakeSp);
			}
			if (msr == MSR_0x13A_BOOT_GUARD_SACM_INFO)
            {
				return IsCoffeeLake || IsWhiskeyLake || IsAmberLake || IsCometLake;
            }

			return false;
		}

		/// <summary>
		/// Reports if this processor supports the PLATFORM_INFO MSR
		/// </summary>
		/// <returns></returns>
		private bool IsPlatformInfoMSRSupported()
		{
			// PLATFORM_INFO[23:23] - RSM_BIT_READ
			return (DetectionEngine.Msr.ReadMSR(MSR_0xCE_PLATFORM_INFO) & 0x0000000000800000) >> 23 == 1;
		}

		/// <summary>
		/// Reports if the processor is Jaketown, Sandy Bridge, Ivy Bridge or Haswell
		/// </summary>
		private bool Is_JT_SB_IB_HW()
		{
			return IsJaketown || IsSandyBridge || IsIvyBridge || IsHaswell;
		}

		/// <summary>
		/// Reports if the UncoreEMRR is supported
		/// </summary>
		/// <returns></returns>
		private bool IsUncoreEmrrSupported()
		{
			if (IsHaswell)
			{
				// Haswell parts additionally need a non-zero stepping or the 0x4065 signature;
				// other families need only the EMRR bit.
				return EMRRSupported() && (Is1OrGreaterStepping() || ProcessorSignatureIs4065());
			}
			return EMRRSupported();
		}

		/// <summary> 
		/// Checks if the CPUID Type/Model/Family value is 0x4065 (Haswell ULT)
		/// </summary> 
		/// <returns>True if it matches the 0x4065 Processor Signature Value</returns> 
		private bool ProcessorSignatureIs4065()
		{
			return (CpuidTMF == CPUID_EAX_HASWELL_ULT);
		}

		/// <summary> 
		/// Checks if the CPU has a stepping greater than zero. 
		/// </summary> 
		/// <returns>True if CPU Stepping is above zero</returns> 
		private bool Is1OrGreaterStepping()
		{
			return (CpuidStepping > 0);
		}

		/// <summary>
		/// Reports if the EMRR method is supported
		/// </summary>
		private bool EMRRSupported()
		{
			// Bit 12 of IA32_MTRRCAP. Families outside the APIC/MTRRCAP list in IsMsrDefined fail
			// the guard and report no EMRR without any read.
			return IsMsrDefined(MSR_0xFE_IA32_MTRRCAP) && ((DetectionEngine.Msr.ReadMSR(MSR_0xFE_IA32_MTRRCAP) & (1 << 12)) == (1 << 12));
		}

		/// <summary>
		/// Reports if the SMRR method is supported
		/// </summary>
		/// <returns>True if SMRR is supported; otherwise false</returns>
		private bool SMRRSupportBitSet()
		{
			// Bit 11 of IA32_MTRRCAP, behind the same guard as EMRRSupported.
			return IsMsrDefined(MSR_0xFE_IA32_MTRRCAP) && ((DetectionEngine.Msr.ReadMSR(MSR_0xFE_IA32_MTRRCAP) & (1 << 11)) == (1 << 11));
		}

		/// <summary>
		/// Reports if the TDP Limit method is supported
		/// </summary>
		private bool ProgTdpLimitsForTurbo()
		{
			// Bit 29 of PLATFORM_INFO; it only affects the 0x610 answer for the two EP families.
			return (IsMsrDefined(MSR_0xCE_PLATFORM_INFO) && ((DetectionEngine.Msr.ReadMSR(MSR_0xCE_PLATFORM_INFO) & (1 << 29)) == (1 << 29)));
		}
		#endregion

		#region VTD Numbers

		public void IsVTdinitialised()
		{
			List<VTdValidator.CPUInfo> CpuBus1ListInfo = new List<VTdValidator.CPUInfo>();
			List<VTdValidator.CPUInfo> CpuInfoListFiltered = VTdValidator.GetCpuInfo;
		}

		#endregion
		#endregion
	}
}
