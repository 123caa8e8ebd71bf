/*
 * Exposes the memory-range overlap tests as PvtAttribute-tagged boolean properties on a lazily
 * created singleton. Creating the instance builds a MemoryRegionValidator and its region table
 * from hardware, and each property asks that validator whether one named region overlaps any
 * other. A property returns true when there is no overlap or the region is disabled. Otherwise it
 * throws: TestFailureException for an overlap, and DetectionException for an unsupported platform,
 * a missing table, or an unknown or invalid name. The LocalAPIC test walks every per-thread APIC
 * entry, and the PWRMBASE test first checks that the power management controller is visible.
 */
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;

namespace Intel.PVT.Detection
{
    internal class MemRange
    {
        /// <summary>
        /// Shared by every test property; either Initialize overload replaces it entirely.
        /// </summary>
        private MemoryRegionValidator _validator;

        // Singleton fields
        private static object syncRoot = new object();

        /// <summary>
        /// Assigned only after the constructor finishes. If the constructor throws, this stays null
        /// and the next Instance access tries again.
        /// </summary>
        private static MemRange _instance = null;

        /// <summary>
        /// Private constructor
        /// </summary>
        private MemRange()
        {
            // The table is built eagerly, so the first Instance access performs all the hardware
            // reads, and any failure surfaces from the Instance getter.
            Initialize();
        }

        /// <summary>
        /// Singleton method for test reuse
        /// </summary>
        public static MemRange Instance
        {
            get
            {
                // The unlocked check avoids taking the lock once the instance exists. The second
                // check, under the lock, stops two threads that both saw null from each building
                // an instance.
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                            _instance = new MemRange();
                    }
                }
                return _instance;
            }
        }

        ///////// PVT Test Plan Interface methods /////////

        public void Initialize()
        {
            // A new validator on each call means running Initialize again rebuilds the table
            // rather than hitting the validator's already-initialized ArgumentException.
            _validator = new MemoryRegionValidator();
            // Returns quietly with no table on an unsupported platform; each test then fails in
            // IsValidPlatform.
            _validator.Initialize();
        }

        /// <summary>
        /// Installs a caller-supplied validator, for example one given a prepared dictionary. By
        /// the time Instance is available, the constructor has already run the hardware-reading
        /// overload.
        /// </summary>
        public void Initialize(MemoryRegionValidator validator)
        {
            _validator = validator;
        }

		/// <summary>
		/// The first attribute argument is the test path and the second its description. The string
		/// passed to VerifyNonOverlappedMemoryRegion is a dictionary key and must equal the
		/// region's Name exactly.
		/// </summary>
		[PvtAttribute("/MemRange/NonOverlap/LTspace", "Verify that memory region LtSpace does not overlap any other region.")]
		public bool IsNonOverlappedMemRangeLtSpace
		{
			get { return _validator.VerifyNonOverlappedMemoryRegion("LTspace"); }
		}

        [PvtAttribute("/MemRange/NonOverlap/HighBIOS", "Verify that memory region HighBios does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeHighBios
        {
            get { return _validator.VerifyNonOverlappedMemoryRegion("HighBIOS"); }
        }

        [PvtAttribute("/MemRange/NonOverlap/LowDRAM", "Verify that memory region LowDram does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeLowDram
        {
            get { return _validator.VerifyNonOverlappedMemoryRegion("LowDRAM"); }
        }

        [PvtAttribute("/MemRange/NonOverlap/HighDRAM", "Verify that memory region HighDram does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeHighDram
        {
            get { return _validator.VerifyNonOverlappedMemoryRegion("HighDRAM"); }
        }

        /// <summary>
        /// Verify MCHBAR memory range does not overlap any other memory ranges.
        /// </summary>
        /// <returns>True if MCHBAR does not overlap any other memory ranges.</returns>
        [PvtAttribute("/MemRange/NonOverlap/MCHBAR", "Verify that memory region MchBar does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeMchBar
        {
            // Same pattern as the other single-region tests: the result is true or an exception,
            // with no extra precondition.
            get { return _validator.VerifyNonOverlappedMemoryRegion("MCHBAR"); }
        }

        /// <summary>
        /// Verify DMIBAR memory range does not overlap any other memory ranges.
        /// </summary>
        /// <returns>True if DMIBAR does not overlap any other memory ranges.</returns>
        [PvtAttribute("/MemRange/NonOverlap/DMIBAR", "Verify that memory region DmiBbar does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeDmiBbar
        {
            get { return _validator.VerifyNonOverlappedMemoryRegion("DMIBAR"); }
        }

        /// <summary>
        /// Verify PXPEPBAR memory range does not overlap any other memory ranges.
        /// </summary>
        /// <returns>True if PXPEPBAR does not overlap any other memory ranges.</returns>
        [PvtAttribute("/MemRange/NonOverlap/PXPEPBAR", "Verify that memory region PxPepBar does not overlap any other region.")]
        public bool IsNonOverlappedMemRangePxPepBar
        {
            get { return _validator.VerifyNonOverlappedMemoryRegion("PXPEPBAR"); }
        }

        /// <summary>
        /// Verify GFXVTBAR memory range does not overlap any other memory ranges.
        /// </summary>
        /// <returns>True if GFXVTBAR does not overlap any other memory ranges.</returns>
        [PvtAttribute("/MemRange/NonOverlap/GFXVTBAR", "Verify that memory region GfxVtBar does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeGfxVtBar
        {
            get { return _validator.VerifyNonOverlappedMemoryRegion("GFXVTBAR"); }
        }

        /// <summary>
        /// Verify VTDPVC0BAR memory range does not overlap any other memory ranges.
        /// </summary>
        /// <returns>True if VTDPVC0BAR does not overlap any other memory ranges.</returns>
        [PvtAttribute("/MemRange/NonOverlap/VTDPVC0BAR", "Verify that memory region VtDPVC0Bar does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeVtdPvC0Bar
        {
            get { return _validator.VerifyNonOverlappedMemoryRegion("VTDPVC0BAR"); }
        }

        /// <summary>
        /// Verify GDXCBAR memory range does not overlap any other memory ranges.
        /// </summary>
        /// <returns>True if GDXCBAR does not overlap any other memory ranges.</returns>
        [PvtAttribute("/MemRange/NonOverlap/GDXCBAR", "Verify that memory region GdxBar does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeGdxBar
        {
            get { return _validator.VerifyNonOverlappedMemoryRegion("GDXCBAR"); }
        }

        /// <summary>
        /// Verify EDRAMBAR memory range does not overlap any other memory ranges.
        /// </summary>
        /// <returns>True if EDRAMBAR does not overlap any other memory ranges.</returns>
        [PvtAttribute("/MemRange/NonOverlap/EDRAMBAR", "Verify that memory region EdRamBar does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeEdRamBar
        {
            get { return _validator.VerifyNonOverlappedMemoryRegion("EDRAMBAR"); }
        }

        /// <summary>
        /// Verify CPU Reserved Space 1 memory range does not overlap any other memory ranges.
        /// </summary>
        /// <returns>True if CPU Reserved Space 1 does not overlap any other memory ranges.</returns>
        [PvtAttribute("/MemRange/NonOverlap/CpuReservedSpace1", "Verify that memory region CpuReservedSpace1 does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeCpuReservedSpace1
        {
            get { return _validator.VerifyNonOverlappedMemoryRegion("CpuReservedSpace1"); }
        }

        /// <summary>
        /// Verify CPU Reserved Space 2 memory range does not overlap any other memory ranges.
        /// </summary>
        /// <returns>True if CPU Reserved Space 2 does not overlap any other memory ranges.</returns>
        [PvtAttribute("/MemRange/NonOverlap/CpuReservedSpace2", "Verify that memory region CpuReservedSpace2 does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeCpuReservedSpace2
        {
            get { return _validator.VerifyNonOverlappedMemoryRegion("CpuReservedSpace2"); }
        }

        /// <summary>
        /// Verify ME-seg memory range does not overlap any other memory ranges.
        /// </summary>
        /// <returns>True if ME-seg does not overlap any other memory ranges.</returns>
        [PvtAttribute("/MemRange/NonOverlap/MESEG", "Verify that memory region MeSeg does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeMeSeg
        {
            get { return _validator.VerifyNonOverlappedMemoryRegion("MESEG"); }
        }

        /// <summary>
        /// Verify Local APIC memory range does not overlap any other memory ranges.
        /// </summary>
        /// <returns>True if Local APICs do not overlap any other memory ranges.</returns>
        [PvtAttribute("/MemRange/NonOverlap/LocalAPIC", "Verify that memory region LocalApic does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeLocalApic
        {
            get
            {
                // Starts false, so if no entry's name begins with LocalAPIC the property returns
                // false without throwing.
                bool nonOverlapping = false;
                // Both checks throw on failure, so reaching the loop means a supported platform
                // and a non-empty table.
                if (_validator.IsValidPlatform() && _validator.HasRegionsTable())
                {
                    foreach (var pair in _validator.Regions)
                    {
                        string regName = pair.Value.Name;
                        // The per-thread names carry a ".id.id.id" suffix, so this prefix check
                        // selects every thread's APIC entry in a single pass.
                        if (regName.StartsWith("LocalAPIC"))
                        {
                            // An overlap throws TestFailureException out of the getter, so the
                            // first overlapping thread ends the test. A disabled entry counts as
                            // passing.
                            nonOverlapping = _validator.VerifyNonOverlappedMemoryRegion(regName);
                            if (!nonOverlapping)
                                break;
                        }
                    }
                }
                // After a full loop this is the result of the last LocalAPIC entry checked.
                return nonOverlapping;
            }
        }

        /// <summary>
        /// Verify IGD PCI Device 6, Function 0 MBASE range memory range does not overlap any other memory ranges.
        /// </summary>
        /// <returns>True if IGD PCI Device 6, Function 0 MBASE range does not overlap any other memory ranges.</returns>
        [PvtAttribute("/MemRange/NonOverlap/D1F0MBASE", "Verify that memory region D1F0Mbase does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeD1F0Mbase
        {
            get { return _validator.VerifyNonOverlappedMemoryRegion("D1F0MBASE"); }
        }

        /// <summary>
        /// Verify IGD PCI Device 6, Function 1 MBASE range memory range does not overlap any other memory ranges.
        /// </summary>
        /// <returns>True if IGD PCI Device 6, Function 1 MBASE range does not overlap any other memory ranges.</returns>
        [PvtAttribute("/MemRange/NonOverlap/D1F1MBASE", "Verify that memory region D1F1Mbase does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeD1F1Mbase
        {
            get { return _validator.VerifyNonOverlappedMemoryRegion("D1F1MBASE"); }
        }

        /// <summary>
        /// Verify IGD PCI Device 6, Function 2 MBASE range memory range does not overlap any other memory ranges.
        /// </summary>
        /// <returns>True if IGD PCI Device 6, Function 2 MBASE range does not overlap any other memory ranges.</returns>
        [PvtAttribute("/MemRange/NonOverlap/D1F2MBASE", "Verify that memory region D1F2Mbase does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeD1F2Mbase
        {
            get { return _validator.VerifyNonOverlappedMemoryRegion("D1F2MBASE"); }
        }

        /// <summary>
        /// Verify IGD PCI Device 6, Function 0 PMBASE range memory range does not overlap any other memory ranges.
        /// </summary>
        /// <returns>True if IGD PCI Device 6, Function 0 MBASE range does not overlap any other memory ranges.</returns>
        [PvtAttribute("/MemRange/NonOverlap/D1F0PMBASE", "Verify that memory region D1F0Pmbase does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeD1F0Pmbase
        {
            get { return _validator.VerifyNonOverlappedMemoryRegion("D1F0PMBASE"); }
        }

        /// <summary>
        /// Verify IGD PCI Device 6, Function 1 PMBASE range memory range does not overlap any other memory ranges.
        /// </summary>
        /// <returns>True if IGD PCI Device 6, Function 1 MBASE range does not overlap any other memory ranges.</returns>
        [PvtAttribute("/MemRange/NonOverlap/D1F1PMBASE", "Verify that memory region D1F1Pmbase does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeD1F1Pmbase
        {
            get { return _validator.VerifyNonOverlappedMemoryRegion("D1F1PMBASE"); }
        }

        /// <summary>
        /// Verify IGD PCI Device 6, Function 2 PMBASE range memory range does not overlap any other memory ranges.
        /// </summary>
        /// <returns>True if IGD PCI Device 6, Function 2 MBASE range does not overlap any other memory ranges.</returns>
        [PvtAttribute("/MemRange/NonOverlap/D1F2PMBASE", "Verify that memory region D1F2Pmbase does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeD1F2Pmbase
        {
            get { return _validator.VerifyNonOverlappedMemoryRegion("D1F2PMBASE"); }
        }

        /// <summary>
        /// Verify IGD GTTMMADR range memory range does not overlap any other memory ranges.
        /// </summary>
        /// <returns>True if IGD GTTMMADR range does not overlap any other memory ranges.</returns>
        [PvtAttribute("/MemRange/NonOverlap/GTTMMADR", "Verify that memory region GttMmAddr does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeGttMmAddr
        {
            get { return _validator.VerifyNonOverlappedMemoryRegion("GTTMMADR"); }
        }

        /// <summary>
        /// Verify IGD GMADR range memory range does not overlap any other memory ranges.
        /// </summary>
        /// <returns>True if IGD GMADR range does not overlap any other memory ranges.</returns>
        [PvtAttribute("/MemRange/NonOverlap/GMADR", "Verify that memory region GmAdr does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeGmAdr
        {
            get { return _validator.VerifyNonOverlappedMemoryRegion("GMADR"); }
        }

        [PvtAttribute("/MemRange/NonOverlap/HDABAR", "Verify that memory region HdaBar does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeHdaBar
        {
            get { return _validator.VerifyNonOverlappedMemoryRegion("HDABAR"); }
        }

        [PvtAttribute("/MemRange/NonOverlap/TMBAR", "Verify that memory region TmBar does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeTmBar
        {
            get { return _validator.VerifyNonOverlappedMemoryRegion("TMBAR"); }
        }

        [PvtAttribute("/MemRange/NonOverlap/CHAPBAR", "Verify that memory region ChapBar does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeChapBar
        {
            get { return _validator.VerifyNonOverlappedMemoryRegion("CHAPBAR"); }
        }

        [PvtAttribute("/MemRange/NonOverlap/IMGBAR", "Verify that memory region ImgBar does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeImgBar
        {
            get { return _validator.VerifyNonOverlappedMemoryRegion("IMGBAR"); }
        }

        [PvtAttribute("/MemRange/NonOverlap/GMMBAR", "Verify that memory region GmmBar does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeGmmBar
        {
            get { return _validator.VerifyNonOverlappedMemoryRegion("GMMBAR"); }
        }

        [PvtAttribute("/MemRange/NonOverlap/RCBA", "Verify that memory region RCBA does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeRcba
        {
            get { return _validator.VerifyNonOverlappedMemoryRegion("RCBA"); }
        }

        [PvtAttribute("/MemRange/NonOverlap/D31F2SataABAR", "Verify that memory region D31F2SataABar does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeD31F2SataABar
        {
            // The key differs from the path's last segment: the path says D31F2SataABar while the
            // lookup uses SATAABAR.
            get { return _validator.VerifyNonOverlappedMemoryRegion("SATAABAR"); }
        }

        [PvtAttribute("/MemRange/NonOverlap/SPIBAR0", "Verify that memory region SPIBAR0 does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeSpiBar0
        {
            get { return _validator.VerifyNonOverlappedMemoryRegion("SPIBAR0"); }
        }

        [PvtAttribute("/MemRange/NonOverlap/PWRMBASE", "Verify that memory region PWRMBASE does not overlap any other region.")]
        public bool IsNonOverlappedMemRangePwrmBase
        {
            get 
            {
                // A hidden or missing controller fails the test before the region table is
                // consulted.
                if (PowerManagementController.Instance.IsPowerManagementControllerHidden)
                {
                    throw new TestFailureException("Power Management Controller PCIe Device 31, Function 2 is missing or hidden");
                }
                // Reached only when the controller is visible, then checked like any other named
                // region.
                return _validator.VerifyNonOverlappedMemoryRegion("PWRMBASE"); 
            }
        }

        /// <summary>
        /// Verify SBREG memory range does not overlap any other memory ranges.
        /// </summary>
        /// <returns>True if SBREG no longer overlaps any other memory ranges.</returns>
        [PvtAttribute("/MemRange/NonOverlap/SBREGBAR", "Verify that memory region SBREGBAR does not overlap any other region.")]
        public bool IsNonOverlappedMemRangeSbregBar 
        { 
            // The key matches the Name string that MemRangeCreatorSbReg reports.
            get { return _validator.VerifyNonOverlappedMemoryRegion("SBREG"); }
        }
    }
}
