/*
 * Reads the trusted-execution configuration registers for the SINIT region, the heap and DPR from
 * memory-mapped I/O once, caches them in a single shared instance, and turns them into pass/fail
 * checks or raw values. Each public property reads the registers through the private accessors
 * near the end. Those accessors call Init on first use, so whichever property is touched first
 * triggers all five reads, and later properties reuse the cached values. The feature-control
 * checks read the MSR again on every call. The BIOS data region checks read memory at fixed
 * offsets from the cached heap base. A failed check either returns false or throws
 * TestFailureException, depending on the property.
 */
using System;
using Intel.PVT.Common.VisualTrace;
using Intel.PVT.Common;
using Intel.PVT.Detection;
using Intel.PVT.Detection.Driver.DriverLib;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Resources;
using System.Collections.Generic ;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{

	 internal class TXT 
	{
        //singleton related code
	    private static object syncRoot = new Object();
        /// <summary>
        /// Created lazily by Instance. Every caller shares it, and so shares the register cache
        /// below.
        /// </summary>
        private static TXT _instance = null;

        /// <summary>
        /// Register cache filled by Init and zero until then. Sizes and DPR come from 32-bit reads,
        /// the two bases from 64-bit reads.
        /// </summary>
        ulong _sinitSize = 0;
        ulong _sinitBase = 0;
        ulong _heapSize = 0;
        ulong _heapBase = 0;
        ulong _dpr = 0;

	    private const string THIS_MODULE = "TXT";


	    /// <summary>
	    /// Init sets this after its reads and before its closing log line. That lets the log line
	    /// go through the accessors without calling Init again.
	    /// </summary>
	    bool _initialized = false;


        /// <summary>
        /// The register addresses below are absolute offsets from this base and are passed as-is to
        /// the MMIO reads in Init.
        /// </summary>
        const uint CONF_SPACE = 0xfed30000;
        const uint SINIT_BASE_ADDR = CONF_SPACE + 0x270;  //confSpace + 0x0270
        const uint SINIT_SIZE_ADDR = CONF_SPACE + 0x278;  //confSpace + 0x0278
        const uint HEAP_BASE_ADDR = CONF_SPACE + 0x300;   //confSpace + 0x0300
        const uint HEAP_SIZE_ADDR = CONF_SPACE + 0x308;   //confSpace + 0x0308

        const uint DPR_ADDR = CONF_SPACE + 0x330;         //confSpace + 0x0330

        const uint IA32_FEATURE_CONTROL_ENBABLE_MASK = 0x8002; // To check if bits 15 and 1 are turned on.
		const uint DPR_LOCK_MASK = 0x1;
		/// <summary>
		/// For example, a DPR of 0x7F000051 gives a top of 0x7F000000 under this mask and a size
		/// field of 0x050 under DPR_SIZE_MASK.
		/// </summary>
		const uint DPR_TOP_MASK = 0xfff00000; //mask lower 20 bits to get top 12 bits
		const uint DPR_SIZE_MASK = 0x0ff0;	  //mask everything but bits 11:4

		//hard code magic numbers
		const int DPR_SIZE_OFFSET = 4; 

		/// <summary>
		/// The BIOS data region checks below use these same offsets as inline literals, relative to
		/// HeapBase.
		/// </summary>
		const uint HEAP_BIOS_OS_DATA_SIZE_OFFSET = 0x0;
		const uint HEAP_VERSION_OFFSET = 0x08; // offset to Version number in BIOS Data  Region
		const uint HEAP_NUM_PROC_OFFSET = 0x20; //offset to CPU count in BIOS Data Region


        // Static constructor; guarantees singleton initialization at an appropriate time
        static TXT()
        { }
        private TXT()
        {}
        internal TXT(IDriverLibAPI drvLib)
	    {
	    }

        public static TXT Instance
        {
	        get
	        {
		        // The outer check skips the lock once the instance exists. The inner check stops
		        // two threads that both passed the outer check from creating two instances.
		        if (_instance == null)                 
		        {                     
			        lock (syncRoot)                      
			        {                         
				        if (_instance == null)                                   
				        {   
					        _instance = new TXT();       
				        }                 
			        }             
		        }             
		        return _instance;        
	        }
        }


		[PvtAttribute("/TXT/SINITSize", "Returns the SINIT size")]
		public	ulong SizeValid
		{
			get
			{
				using (new Tracer(THIS_MODULE))
				{
                    // Returns the cached 32-bit SINIT size unchanged. On first access this runs
                    // Init.
                    return SinitSize;
				}
			}
		}

		[PvtAttribute("/TXT/SINITBaseValid", "Verify the SINIT base is aligned on a 4K boundary")]
		public bool SinitBaseValid
		{
			get
			{
				using (new Tracer(THIS_MODULE))
				{
					bool ret = false;
                    Logger.Write("Sinit Base: 0x" + SinitBase.ToString("X"), THIS_MODULE, 3);
                    // The low 12 bits must be zero. For example, 0x7FE00000 passes, while
                    // 0x7FE00800 leaves 0x800 and fails.
                    if ((SinitBase & 0xFFF) == 0)
					{
						ret = true;
					}

					return ret;
				}
			}
		}

		[PvtAttribute("/TXT/SINITBaseHeapAligned", "Verify the heap base is aligned with the SINIT base")]
		public bool BaseHeapAligned
		{
			get
			{
				using (new Tracer(THIS_MODULE))
				{
                    Logger.Write("HeapBase: 0x" + HeapBase.ToString("X") + "SinitSize: 0x" + SinitSize.ToString("X") + "SInitBase: 0x" + SinitBase.ToString("X"), THIS_MODULE, 3);

                    // Holds when the heap starts exactly where SINIT ends. For example, a base of
                    // 0x7FE00000 and a size of 0x20000 need HeapBase 0x7FE20000. The subtraction
                    // is unsigned, so a size larger than HeapBase wraps around rather than going
                    // negative.
                    return (HeapBase - SinitSize) == SinitBase;
				}
			}
		}


		[PvtAttribute("/TXT/HeapSize", "Return the heap size")]
		public	ulong HeapSizeValid
		{
			get
			{
				using (new Tracer(THIS_MODULE))
				{
                    return HeapSize;
				}
			}
		}				


		[PvtAttribute("/TXT/HeapBaseValid", "Verify the heap base is non-zero and aligned with the DPR top")]
		public bool HeapBaseValid
		{
			get
			{
				using (new Tracer(THIS_MODULE))
				{
					bool ret = false;

                    // A zero heap base returns false at once, without looking at DPR.
                    if (HeapBase != 0)
                    {
						ulong dprTop = DPR & DPR_TOP_MASK;
						
						Logger.Write("DPR Addr: 0x" + dprTop.ToString("X") + "HeapSize: 0x" + HeapSize.ToString("X") + "HeapBase: 0x" + HeapBase.ToString("X"), THIS_MODULE, 3);

						// Holds when the heap ends exactly at the DPR top. For example, a top of
						// 0x80000000 with HeapSize 0x100000 requires HeapBase 0x7FF00000.
						ret = (dprTop - HeapSize) == HeapBase;
					}

					return ret;
				}
			}
		}


        [PvtAttribute("/TXT/DPRSize", "Extracts the DPR size value(bits 11:4) from the DPR register and returns the size")]
		public ulong DPRSize
		{
			get
			{
                using (new Tracer(THIS_MODULE))
                {
                    // Returns the raw field in register units, not bytes. For DPR 0x7F000051,
                    // (0x051 & 0xff0) >> 4 = 5. DPRBaseValid converts the same field to bytes.
                    ulong DPRsize = (DPR & 0xff0) >> DPR_SIZE_OFFSET;
                    Logger.Write("DPR Size: 0x" + DPRsize.ToString("X"), THIS_MODULE, 3);

                    return DPRsize;
                }
			}
		}


        [PvtAttribute("/TXT/DPRLocked", "Verifies the DPR lock bit (bit 0 in the DPR register) is set")]
		public bool DPRLocked
		{
			get
			{
                using (new Tracer(THIS_MODULE))
                {
					Logger.Write("DPR: 0x" + DPR.ToString("X"), THIS_MODULE, 3);

                    // True only when bit 0 is set. For example, 0x7F000051 is locked and
                    // 0x7F000050 is not.
                    return ((DPR & 0x1) == 0x1);
                }
			}
		}



		[PvtAttribute("/TXT/DPRTopValid", "Verify the DPR Top value (bits 31:20 in the DPR) is non-zer")]
		public bool DPRTopValid
		{
			get
			{
                using (new Tracer(THIS_MODULE))
                {
					ulong dprTop = DPR & DPR_TOP_MASK;
                    Logger.Write("DPR top: 0x" + dprTop.ToString("X"), THIS_MODULE, 3);

                    // Any DPR whose bits 31:20 are all clear fails, such as 0x000FFFFF.
                    return (dprTop != 0);
                }
			}
		}

        [PvtAttribute("/TXT/DPRBaseValid", "Verifies that the DPRBase value (DPR top - DPR size) is less than or equal to the SINIT Base")]
		public bool DPRBaseValid
		{
			get
			{
                using (new Tracer(THIS_MODULE))
                {
                    bool ret = false;

					ulong DPRsize = (DPR & DPR_SIZE_MASK) >> DPR_SIZE_OFFSET;
					//The MCHBAR DPR register must be programmed with the base address for protected memory in allocated space.
					//The register is programmed in units of 1 MB, although the base address is 1 MB aligned.
					DPRsize <<= 20;  

					// For DPR 0x7F000051: size field 5, shifted left by 20 gives 0x500000, so the
					// base is 0x7F000000 - 0x500000 = 0x7EB00000. SinitBase must then be at or
					// above 0x7EB00000.
					ulong dprBase = (DPR & DPR_TOP_MASK) - DPRsize;

                    Logger.Write("DPRBase: 0x" + dprBase.ToString("X") + " size: 0x" + DPRsize.ToString("X") + " SInitBase: 0x" + SinitBase.ToString("X"), THIS_MODULE, 3);

					if (dprBase <= SinitBase)
					{
						ret = true;
					}

					return ret;
                }
			}
		}  

		[PvtAttribute("/TXT/FeatureControlValid", "Verifies the Feature Control MSR has valid values")]
		public bool FeatureControlValid
		{
			get
			{
                using (new Tracer(THIS_MODULE))
                {
                    bool ret = false;
					// When the MSR is not defined, this throws rather than returning false, so
					// callers see a test failure instead of a result.
					if (!CPU.Instance.IsMsrDefined(CPU.MSR_0x3A_IA32_FEATURE_CONTROL))
					{
						//The feature was not implemented
						throw new TestFailureException(string.Format("Platform does not support MSR = 0x{0:X8}", CPU.MSR_0x3A_IA32_FEATURE_CONTROL));
					}

					ulong featureControl = DetectionEngine.Msr.ReadMSR(CPU.MSR_0x3A_IA32_FEATURE_CONTROL);

                    Logger.Write("Feature Control MSR(expected-0xFF03 actual: 0x" + featureControl.ToString("X"), THIS_MODULE, 3);

                    // Every bit of 0xFF03 must be set, that is bits 0, 1 and 8 to 15. Any other
                    // bits in the MSR are ignored.
                    if ((featureControl & 0xFF03) == 0xFF03)
					{
						ret = true;
					}

					return ret;
                }
			}
		}

		[PvtAttribute("/TXT/FeatureControlValidMT", "Verifies the Feature Control MSR has valid values")]
		public bool FeatureControlValidMT
		{
			get
			{ 
                using (new Tracer(THIS_MODULE))
                {
                    // Checks the MSR on every logical processor the processor model reports, not
                    // just the one this code happens to run on.
                    List<ICpuThread> threadList = DetectionEngine.ProcessorModel.GetThreads();
				    bool result = false;
    			
                    foreach (ICpuThread thread in threadList)
                    {
						// The definition check does not depend on the thread, so it gives the same
						// answer on every pass.
						if (!CPU.Instance.IsMsrDefined(CPU.MSR_0x3A_IA32_FEATURE_CONTROL))
						{
							//The feature was not implemented
							throw new TestFailureException(string.Format("Platform does not support MSR = 0x{0:X8}", CPU.MSR_0x3A_IA32_FEATURE_CONTROL));
						}

                        // Reads the MSR with affinity to this thread, so each logical processor's
                        // own copy is tested.
                        ulong featurecontrol = DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(CPU.MSR_0x3A_IA32_FEATURE_CONTROL, thread);
                        string threadInfo = "Package: " + thread.Parent.Parent.Id + " Core: " + thread.Parent.Id + " Thread: " + thread.Id;

                        Logger.Write("Feature Control MSR(expected: 0xFF07, actual: 0x" + featurecontrol.ToString("X") + ", " + threadInfo, THIS_MODULE, 3);

                        // This mask also requires bit 2, which the single-thread
                        // FeatureControlValid does not. The first thread that fails throws, naming
                        // its package, core and thread.
                        if ((featurecontrol & 0xFF07) != 0xFF07)
                        {
                            Logger.Write("MSR value didn't match." + featurecontrol.ToString("X"), THIS_MODULE, 3);
                            throw new TestFailureException(string.Format("{0} {1}", TestFailures.TXTFeatureControlInvalid, threadInfo));
                        }
                        result = true;
                    }
                    // True when every thread matched. False only when the thread list is empty.
                    return result;
                }
			}
		}

		[PvtAttribute("/TXT/BdrOsDataSizeValid", "Verifies that the OS data region size is valid")]
		public bool BdrOsDataSizeValid
		{
			get
			{
                using (new Tracer(THIS_MODULE))
                {
					bool ret = false;
					if (HeapBase != 0)
					{
						// Reads the 64-bit value at offset 0 of the heap. A zero heap base skips
						// the read and returns false.
						ulong regionsize = DetectionEngine.Mmio.MMIoRead_64(HeapBase);
						Logger.Write("OS data region size:" + regionsize, THIS_MODULE, 3);

						//The BIOS OS data region size needs to be at least 8 bytes
						if (regionsize >= 8)
						{
							ret = true;
						}
					}

					return ret;
				}
			}
		}	


		[PvtAttribute("/TXT/TXTEnabledInBIOS", "Verifies whether VT-d is enabled in BIOS")]
		public bool IsTXTEnabledInBIOS
		{
			get
			{
                using (new Tracer(THIS_MODULE))
                {
				    if (!CPU.Instance.IsMsrDefined(CPU.MSR_0x3A_IA32_FEATURE_CONTROL))
				    {
					    //The feature was not implemented
					    throw new TestFailureException(string.Format("Platform does not support MSR = 0x{0:X8}", CPU.MSR_0x3A_IA32_FEATURE_CONTROL));
				    }

				    ulong featureControl = DetectionEngine.Msr.ReadMSR(CPU.MSR_0x3A_IA32_FEATURE_CONTROL);

                    Logger.Write("Check to see if BIT 15 and 1 are Turned on." + featureControl.ToString("X"), THIS_MODULE, 3);

					// Bits 15 and 1 only, the same value as IA32_FEATURE_CONTROL_ENBABLE_MASK.
					// Unlike the checks above, a mismatch is logged and returns false instead of
					// throwing.
					const int value = 0x8002; // Mask to check if bits 15 and 1 are turned on.
                    bool bvalue = (featureControl & value) == value;

					if (!bvalue)
					{
						Logger.Write("Failed to validate BIT 15 and 1 are Turned on in MSR_IA32_FEATURE_CONTROL." + featureControl.ToString("X"), THIS_MODULE, 3);
					}

					return bvalue;
                }
			}
		}



		[PvtAttribute("/TXT/BdrOsDataVersion", "Returns the version number of the BIOS OS data region")]
		public	ulong BdrOsDataVersionValid
		{
			get
			{
                using (new Tracer(THIS_MODULE))
                {
					ulong version = 0;
					if (HeapBase != 0)
					{
                        // Reads 32 bits at heap offset 0x08 and keeps the low 32 bits. A zero heap
                        // base returns 0, which looks the same as a region whose version is 0.
                        version = 0xFFFFFFFF & DetectionEngine.Mmio.MMIoRead_32(HeapBase + 0x08) ;
					}

					return version;
                }
			}
		}

		[PvtAttribute("/TXT/BdrOsDataCpuCountValid", "Verifies that the CPU count in BIOS OS data region matches the CPUID CPU count")]
		public bool BdrOsDataCpuCountValid
		{
			get
			{
                using (new Tracer(THIS_MODULE))
                {
                    // Unlike the other heap checks, a zero heap base throws here instead of
                    // returning false.
                    if (HeapBase != 0)
                    {
                        int nThreadsCpuid = 0;
                        List<ICpuPackage> packages = DetectionEngine.ProcessorModel.GetCPUs();
                        // The logical CPU count stored at heap offset 0x20.
                        uint value = (uint)DetectionEngine.Mmio.MMIoRead_32(HeapBase + 0x20);
                        Logger.Write(string.Format("TXT BIOS data region logical CPU count: [{0}]", value), THIS_MODULE, 3);
                        foreach (ICpuPackage p in packages)
                        {
                            int nThreads = CPU.Instance.NumThreads((ICpuPackage)p);
                            // Sums the thread count over all packages. For example, two packages
                            // of 8 threads give 16.
                            nThreadsCpuid += nThreads;
                            Logger.Write("Direct CPU logical core count for package: " + p.Id + ": " + nThreads, THIS_MODULE, 3);
                        }
                        // Any difference throws. With two 8-thread packages, a stored count of 8
                        // fails and 16 passes. On a match the method falls through and returns
                        // true.
                        if ((ulong)value != (ulong)nThreadsCpuid)
                        {
                            throw new TestFailureException(
                                string.Format("The number of logical CPU cores reported by TXT BIOS Data Region [{0}] ", value) +
                                string.Format("and the number of CPU-capable logical cores [{0}] do not match. ", nThreadsCpuid) +
                                string.Format("Is Intel® Hyper-Threading Technology enabled?"));
                        }
                    }
                    else
                    {
                        throw new TestFailureException(string.Format(" {0} The Heap Base address is: {1}", TestFailures.TXTInvalidHeapBaseAddress, HeapBase));
                    }
                    return true;
                }
			}
		}

        /// <summary>
        /// Returns the ACM BCD date obtained from the ACM
        /// </summary>
        [PvtAttribute("/TXT/ACMDate", "Finds out the ACM date, used for TPM aux index test")]
        public ulong ACMDate
        {
            get
            {
                // A date of zero is treated as not found and throws. ACMRevision and
                // ACMChipsetTableVersion follow the same zero rule.
                ulong date = DetectionEngine.AcmData.GetAcmDate();

                if (date == 0)
                {
                    throw new TestFailureException("Unable to find ACM date.");
                }

                return date;
            }
        }

        /// <summary>
        /// Returns the ACM's major revision ID obtained from the ACM
        /// </summary>
        [PvtAttribute("/TXT/ACMRevision", "Finds out the ACM revision, used for TPM aux index test")]
        public ulong ACMRevision
        {
            get
            {
                ulong revID = DetectionEngine.AcmData.GetAcmRevision();

                if (revID == 0)
                {
                    throw new TestFailureException("Unable to find ACM revision.");
                }

                return revID;
            }
        }

        /// <summary>
        /// Returns the ACM chipset table ID obtained from the ACM
        /// </summary>
        [PvtAttribute("/TXT/ACMChipsetTableVersion", "Finds out the ACM chipset table version, used for TPM aux index test")]
        public ulong ACMChipsetTableVersion
        {
            get
            {
                ulong cstVersion = DetectionEngine.AcmData.GetAcmChipsetTableVersion();

                if (cstVersion == 0)
                {
                    throw new TestFailureException("Unable to find ACM chipset table version.");
                }

                return cstVersion;
            }
        }

		//Member Functions and Helpers
		ulong SinitSize
		{
			get
			{
				// All five accessors follow this pattern: fill the whole cache on first use, then
				// return the cached field.
				if (!_initialized)
				{
					Init();
				}
				return _sinitSize;
			}
		}

		ulong SinitBase
		{
			get
			{
				if (!_initialized)
				{
					Init();
				}
				return _sinitBase;
			}
		}

		ulong HeapSize
		{
			get
			{
				if (!_initialized)
				{
					Init();
				}
				return _heapSize;
			}
		}

		ulong HeapBase
		{
			get
			{
				if (!_initialized)
				{
					Init();
				}
				return _heapBase;
			}
		}

		ulong DPR
		{
			get
			{
				if (!_initialized)
				{
					Init();
				}
				return _dpr;
			}
		}

		
		/// <summary>
		/// Reads all five registers in one pass. There is no re-read, so any later register change
		/// is not seen.
		/// </summary>
		void Init()
		{
			using (new Tracer(THIS_MODULE))
			{
				// The flag is set after the reads. If a read throws, it stays clear and Init is
				// tried again on the next access.
				_sinitSize = DetectionEngine.Mmio.MMIoRead_32(SINIT_SIZE_ADDR);
                Logger.Write("Sinit size Address: 0x" + SINIT_SIZE_ADDR.ToString("X"), THIS_MODULE, 3);
				_sinitBase = DetectionEngine.Mmio.MMIoRead_64(SINIT_BASE_ADDR);
                Logger.Write("Sinit base Address: 0x" + SINIT_BASE_ADDR.ToString("X"), THIS_MODULE, 3);
				_heapSize = DetectionEngine.Mmio.MMIoRead_32(HEAP_SIZE_ADDR);
				_heapBase = DetectionEngine.Mmio.MMIoRead_64(HEAP_BASE_ADDR);
				_dpr = DetectionEngine.Mmio.MMIoRead_32(DPR_ADDR);
				_initialized = true;

                // These accessors return the fields directly because the flag is already set.
                Logger.Write("SinitSize: 0x" + SinitSize.ToString("X") + " SinitBase: 0x" +SinitBase.ToString("X") +
                    " HeapSize: 0x"+ HeapSize.ToString("X") + " HeapBase: 0x" + HeapBase.ToString("X") + " DPR: 0x" + 
                    DPR.ToString("X"), THIS_MODULE, 3);
			}
		}
    } //TXT
}
