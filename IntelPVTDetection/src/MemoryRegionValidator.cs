/*
 * Builds and queries the table of memory regions used by the overlap tests. Initialize gates on
 * GeneralPlatformChecker, then fills Regions once from a fixed list of region factories plus one
 * Local APIC region per CPU thread, and logs every entry. The other Initialize overload accepts a
 * prepared table instead. VerifyNonOverlappedMemoryRegion looks a region up by name and scans the
 * table with AreOverlappingRegions, turning the first overlap into a TestFailureException. An
 * unsupported platform, a missing table, or an unknown or invalid region name raises
 * DetectionException instead of returning false.
 */
using System;
using System.Collections.Generic;

using Microsoft.Practices.EnterpriseLibrary.Logging;

using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Regions stays null until one of the Initialize overloads sets it, and the query methods read
    /// it directly.
    /// </summary>
    class MemoryRegionValidator
    {
        // Read-only properties
        public Dictionary<string, MemoryRegion> Regions { get; private set; }

        /// <summary>
        /// Created along with the validator and never replaced, so every platform check here uses
        /// the general checker.
        /// </summary>
        private readonly IPlatformChecker _platformChecker = new GeneralPlatformChecker();
        private const string THIS_MODULE = "MemoryRegionValidator.cs";

        /// <summary>
        /// Direct initialization of the Dictionary containing memory regions.
        /// </summary>
        /// <param name="regions"></param>
        public void Initialize(Dictionary<string, MemoryRegion> regions)
        {
            // Takes the caller's dictionary as it is and skips the platform check, the
            // already-initialized guard and the log dump, so it can overwrite an existing table.
            Regions = regions;
        }

        /// <summary>
        /// Initializes the list of memory regions for the platform.
        /// Should throw an exception if the list cannot be built.
        /// </summary>
        public void Initialize()
        {
            // On an unsupported platform this returns with Regions still null. Later test calls
            // then fail in IsValidPlatform with a DetectionException.
            if (!_platformChecker.MeetsPlatformRequirements())
            {
                Logger.Write("MemoryRegionValidator.Initialize, Platform does not meet memory region requirements.", THIS_MODULE, (int)Categories.None);
                return;
            }
            // A second call on the same instance throws. MemRange.Initialize avoids this by
            // creating a new validator each time.
            if (Regions != null)
            {
                throw new ArgumentException("MemoryRegions list already initialized.");
            }
            Regions = CreatePlatformMemoryRegionsDict();

            // An empty table counts as a failed build, because every test depends on at least its
            // own region being present.
            if (Regions == null || Regions.Count == 0)
                throw new DetectionException("Unable to create memory region list.");

            // The dump runs only after a successful build and writes one log line per region with
            // its bounds and flags.
            DumpMemRangeDictToLog(Regions);
            return;
        }

        /// <summary>
        /// Looks for memory regions in the current platform regions list that overlap the targetRegion.
        /// </summary>
        /// <param name="targetReg">Target region to verify.</param>
        /// <returns>Returns the first overlapped region (or null if none).</returns>
        public MemoryRegion GetFirstOverlappedRegionFor(MemoryRegion targetReg)
        {
            // A null target is reported as having no overlap and is not passed on to
            // AreOverlappingRegions, which would throw.
            if (targetReg == null)
            {
                return null;
            }
            MemoryRegion overlappedReg = null;
            // The target is itself in the table, but AreOverlappingRegions treats the same
            // instance as non-overlapping. The loop stops at the first hit, so with several
            // overlaps only one is reported.
            foreach (var pair in Regions)
            {
                MemoryRegion testReg = pair.Value;
                if (AreOverlappingRegions(targetReg, testReg))
                {
                    overlappedReg = testReg;
                    break;
                }
            }
            return overlappedReg;
        }

        /// <summary>
        /// Static function to determine if two regions overlap.
        /// </summary>
        /// <param name="mr1">fist region.</param>
        /// <param name="mr2">second region.</param>
        /// <returns>True if regions overlap.</returns>
        public static bool AreOverlappingRegions(MemoryRegion mr1, MemoryRegion mr2)
        {
            // Unlike GetFirstOverlappedRegionFor, a null argument here is an error rather than "no
            // overlap".
            if (mr1 == null || mr2 == null)
            {
                throw new ArgumentNullException("MemoryRegionValidator.AreOverlappingRegions - null region arg.");
            }
            bool overlap;
            // if both the same instance, they are not overlapping
            if (mr1 == mr2)
            {
                overlap = false;
            }
            // if either is not enabled, they are not overlapping
            else if (!mr1.IsRegionEnabled || !mr2.IsRegionEnabled)
            {
                overlap = false;
            }
                // if both have thread scope and different thread id, they are not overlapping
            else if (mr1.HasThreadScope && mr2.HasThreadScope && mr1.ThreadId != mr2.ThreadId)
            {
                // Thread-scoped regions from different threads may share addresses. A
                // thread-scoped region is still compared against every region that is not
                // thread-scoped.
                overlap = false;
            }
            //  if regions do not overlap they are not overlapping; 
            //  the check is written so that adjacent regions will not overlap. 
            else if ((mr1.LowAddress <= mr2.HighAddress) && (mr2.LowAddress <= mr1.HighAddress))
            {
                // Bounds are inclusive. [0x1000, 0x1FFF] and [0x2000, 0x2FFF] give 0x2000 <=
                // 0x1FFF, which is false, so there is no overlap. [0x1000, 0x2000] against
                // [0x2000, 0x2FFF] gives 0x2000 <= 0x2000, which is true, so one shared byte
                // counts as an overlap.
                overlap = true;
            }
            else
            {
                overlap = false;
            }
            // One line is logged per comparison, so a single verify call writes a line for each
            // table entry it checks before the first overlap.
            Logger.Write(string.Format("MemoryRegionValidator.AreOverlappingRegions {0}(0x{1:X}, 0x{2:X}, {3}, {4}) and {5}(0x{6:X}, 0x{7:X}, {8}, {9}) returns {10}",
                                                mr1.Name, mr1.HighAddress, mr1.LowAddress, mr1.IsRegionEnabled, mr1.HasThreadScope,
                                                mr2.Name, mr2.HighAddress, mr2.LowAddress, mr2.IsRegionEnabled, mr2.HasThreadScope, overlap), THIS_MODULE, (int)Categories.None);

            return overlap;
        }

        /// <summary>
        /// Determine if it is a valid platform.
        /// </summary>
        /// <returns>True if it is a supported platform - others will throw exceptions.</returns>
        public bool IsValidPlatform()
        {
            // Returns true or throws; it never returns false.
            if (!_platformChecker.MeetsPlatformRequirements())
                throw new DetectionException("Unsupported platform.");
            else
                return true;
        }

        /// <summary>
        /// Checks the Regions collection to verify it is instantiated.
        /// </summary>
        /// <returns>True if not null.</returns>
        public bool HasRegionsTable()
        {
            // Like IsValidPlatform, this throws instead of returning false, so a null or empty
            // table fails the calling test as a detection error.
            if (Regions == null || Regions.Count == 0)
            {
                throw new DetectionException("Regions table is not initialized.");
            }
            return true;
        }

        /// <summary>
        /// Core function to validate memory region Verification Tests.
        /// </summary>
        /// <param name="regionName"></param>
        /// <returns></returns>
        public bool VerifyNonOverlappedMemoryRegion(string regionName)
        {
            // Both guards throw DetectionException on failure, before any lookup takes place.
            if (!IsValidPlatform() || !HasRegionsTable())
                return false;

            MemoryRegion memReg;
            // The lookup uses the dictionary's default comparer, so the name must match the
            // region's Name exactly, including case.
            bool foundRegionOk = Regions.TryGetValue(regionName, out memReg);

            // TryGetValue leaves memReg null when the key is absent, so both conditions cover a
            // missing name as well as a stored null.
            if (memReg == null || !foundRegionOk)
            {
                throw new DetectionException("Memory region " + regionName + " not found.");
            }
            // Validity is checked before the enabled state, so an invalid region fails even when
            // it is disabled.
            if (!memReg.IsRegionValid)
            {
                throw new DetectionException("Memory region " + regionName + " is not valid - test fails.");
            }
            // A disabled region passes without a scan. AreOverlappingRegions would also report it
            // as non-overlapping.
            if (!memReg.IsRegionEnabled)
            {
                Logger.Write("MemoryRegion Name: " + memReg.Name + " is disabled - does not overlap.");
                return true;
            }
            MemoryRegion firstOverlap = GetFirstOverlappedRegionFor(memReg);
            if (firstOverlap == null)
            {
                return true;
            }
            // On an overlap the method throws instead of returning false, so past the guards it
            // either returns true or throws.
            throw new TestFailureException(MakeOverlappedRegionErrorMsg(memReg, firstOverlap));
        }

        ///////// Private methods  /////////

        private static void DumpMemRangeDictToLog(Dictionary<string, MemoryRegion> regions)
        {
            // The X8 format pads addresses to at least eight hex digits; larger 64-bit values
            // print in full.
            foreach (var pair in regions)
            {
                MemoryRegion theReg = pair.Value;

                Logger.Write(string.Format("MemoryRegion.Name: {0}, Start: 0x{1:X8}, End: 0x{2:X8}, Enabled: {3}, Well-defined: {4}, Region Exists: {5}, HasThreadScope: {6}, ThreadId: {7}",
                                            theReg.Name, theReg.LowAddress, theReg.HighAddress, theReg.IsRegionEnabled,
                                            theReg.IsRegionValid, theReg.RegionExistsForPlatform, theReg.HasThreadScope, theReg.ThreadId), THIS_MODULE, (int)Categories.None);
            }
        }

        private static string MakeOverlappedRegionErrorMsg(MemoryRegion reg, MemoryRegion overlap)
        {
            // Example output: "Memory region SBREG at 0xFD000000 to 0xFDFFFFFF overlaps region
            // ..." followed by the other region's name and bounds.
            return string.Format("Memory region {0} at 0x{1:X} to 0x{2:X} overlaps region {3} at 0x{4:X} to 0x{5:X}.",
                                                reg.Name, reg.LowAddress, reg.HighAddress, overlap.Name, overlap.LowAddress, overlap.HighAddress);
        }

        /// <summary>
        /// A null region is logged as an error and skipped, so the table lacks it and a later
        /// lookup of that name throws "not found". A duplicate Name makes Dictionary.Add throw
        /// ArgumentException, which is logged and rethrown, aborting the whole build and therefore
        /// Initialize.
        /// </summary>
        private static void AddValidRegionToDictionary(Dictionary<string, MemoryRegion> theDict, MemoryRegion reg)
        {
            if (reg == null || theDict == null)
            {
                Logger.Write("MemoryRegionValidator.AddValidRegionToDictionary - null region or dictionary.", THIS_MODULE, (int)Categories.Error);
            }
            else
            {
                try
                {
                    theDict.Add(reg.Name, reg);
                }
                catch (Exception e)
                {
                    Logger.Write(string.Format("AddValidRegionToDictionary( {0} ) error: {1}", reg.Name, e.Message), THIS_MODULE, (int)Categories.Error);
                    throw; // rethrow to stop the test
                }
            }
        }

        /// <summary>
        /// Regions are created and added one by one in a fixed sequence. The table holds whatever
        /// each factory returns, including disabled regions, which the overlap check later ignores.
        /// </summary>
        private static Dictionary<string, MemoryRegion> CreatePlatformMemoryRegionsDict()
        {
            // We'll create a list here of all the Mem Ranges applicable to this platform
            Dictionary<string, MemoryRegion> regionsDict = new Dictionary<string, MemoryRegion>();

            // The first four regions come from dedicated static factories on MemoryRegion; the
            // rest use the generic MakeRegion with a creator type.
            MemoryRegion aMemRegion = MemoryRegion.MakeMemRangeLtSpace();
            AddValidRegionToDictionary(regionsDict, aMemRegion);
            aMemRegion = MemoryRegion.MakeMemRangeCpuReservedSpace1();
            AddValidRegionToDictionary(regionsDict, aMemRegion);
            aMemRegion = MemoryRegion.MakeMemRangeCpuReservedSpace2();
            AddValidRegionToDictionary(regionsDict, aMemRegion);
            aMemRegion = MemoryRegion.MakeMemRangeHighBios();
            AddValidRegionToDictionary(regionsDict, aMemRegion);
            aMemRegion = MemoryRegion.MakeRegion<MemRegionCreatorLowDram>();
            AddValidRegionToDictionary(regionsDict, aMemRegion);
            aMemRegion = MemoryRegion.MakeRegion<MemRegionCreatorHighDram>();
            AddValidRegionToDictionary(regionsDict, aMemRegion);

            // These don't show up in the MC_BIOS_REQ_REG register - being hardware generated.
            // The MCR will stop working if this region overlaps any other region.

            aMemRegion = MemoryRegion.MakeRegion<MemRegionCreatorMchBar>();
            AddValidRegionToDictionary(regionsDict, aMemRegion);

            aMemRegion = MemoryRegion.MakeRegion<MemRegionCreatorDmiBbar>();
            AddValidRegionToDictionary(regionsDict, aMemRegion);

            aMemRegion = MemoryRegion.MakeRegion<MemRegionCreatorPxPepBar>();
            AddValidRegionToDictionary(regionsDict, aMemRegion);

            aMemRegion = MemoryRegion.MakeRegion<MemRegionCreatorGfxVtBar>();
            AddValidRegionToDictionary(regionsDict, aMemRegion);

            aMemRegion = MemoryRegion.MakeRegion<MemRegionCreatorVtDPVC0Bar>();
            AddValidRegionToDictionary(regionsDict, aMemRegion);

            aMemRegion = MemoryRegion.MakeRegion<MemRegionCreatorGdxCBar>();
            AddValidRegionToDictionary(regionsDict, aMemRegion);

            aMemRegion = MemoryRegion.MakeRegion<MemRegionCreatorEdRamBar>();
            AddValidRegionToDictionary(regionsDict, aMemRegion);

            // IGD device 6 Function 0-2 MBASE1 range

            aMemRegion = MemoryRegion.MakeRegion<MemRegionCreatorD1F0Mbase>();
            AddValidRegionToDictionary(regionsDict, aMemRegion);

            aMemRegion = MemoryRegion.MakeRegion<MemRegionCreatorD1F1Mbase>();
            AddValidRegionToDictionary(regionsDict, aMemRegion);

            aMemRegion = MemoryRegion.MakeRegion<MemRegionCreatorD1F2Mbase>();
            AddValidRegionToDictionary(regionsDict, aMemRegion);


            // IGD device 6 Function 0-2 PMBASE range

            aMemRegion = MemoryRegion.MakeRegion<MemRegionCreatorD1F0Pmbase>();
            AddValidRegionToDictionary(regionsDict, aMemRegion);

            aMemRegion = MemoryRegion.MakeRegion<MemRegionCreatorD1F1Pmbase>();
            AddValidRegionToDictionary(regionsDict, aMemRegion);

            aMemRegion = MemoryRegion.MakeRegion<MemRegionCreatorD1F2Pmbase>();
            AddValidRegionToDictionary(regionsDict, aMemRegion);

            aMemRegion = MemoryRegion.MakeRegion<MemRegionCreatorGttMmAddr>();
            AddValidRegionToDictionary(regionsDict, aMemRegion);

            // IGD DEVICE 3 FUNCTION 0 HDABAR
            aMemRegion = MemoryRegion.MakeRegion<MemRegionCreatorHdaBar>();
            AddValidRegionToDictionary(regionsDict, aMemRegion);

            // Management Engine Thermal Sensor BAR
            aMemRegion = MemoryRegion.MakeRegion<MemRegionCreatorTmBar>();
            AddValidRegionToDictionary(regionsDict, aMemRegion);

            // Device 22, Function 0 CHAP BAR
            aMemRegion = MemoryRegion.MakeRegion<MemRegionCreatorChapBar>();
            AddValidRegionToDictionary(regionsDict, aMemRegion);

            // Device 22, Function 3 IMG BAR
            aMemRegion = MemoryRegion.MakeRegion<MemRegionCreatorImgBar>();
            AddValidRegionToDictionary(regionsDict, aMemRegion);

            aMemRegion = MemoryRegion.MakeRegion<MemRegionCreatorGmmBar>();
            AddValidRegionToDictionary(regionsDict, aMemRegion);

            aMemRegion = MemoryRegion.MakeRegion<MemRegionCreatorGmAdr>();
            AddValidRegionToDictionary(regionsDict, aMemRegion);

            aMemRegion = MemoryRegion.MakeRegion<MemRegionCreatorRCBA>();
            AddValidRegionToDictionary(regionsDict, aMemRegion);

            aMemRegion = MemoryRegion.MakeRegion<MemRegionCreatorSataABar>(); // 0x1F:0x2:0x0:0x90:0x4
            AddValidRegionToDictionary(regionsDict, aMemRegion);

            // EC page 1745 - base address is whatever's in the SBREG
            // pg 1749, SBREG_BAR
            // pg 1748 max size is 16 MBytes

            // EC page 1751 - IBexSPI register
            // in the SBREG range, only verify first 0x3F words (0x100 - 0x200EC)
            aMemRegion = MemoryRegion.MakeRegion<MemRangeCreatorSpiBar0>();
            AddValidRegionToDictionary(regionsDict, aMemRegion);

            aMemRegion = MemoryRegion.MakeRegion<MemRangeCreatorPwrmBase>();
            AddValidRegionToDictionary(regionsDict, aMemRegion);

            aMemRegion = MemoryRegion.MakeRegion<MemRangeCreatorSbReg>();
            AddValidRegionToDictionary(regionsDict, aMemRegion);

            // one region for each APIC...
            foreach (ICpuThread theCpuThread in DetectionEngine.ProcessorModel.GetThreads())
            {
                // One region per thread returned by the processor model. An empty thread list adds
                // none, which leaves the LocalAPIC test in MemRange with nothing to check.
                aMemRegion = MemoryRegion.MakeRegion<MemRegionCreatorLocalAPIC>(theCpuThread);
                // Marking thread scope is what lets AreOverlappingRegions skip pairs of APIC
                // regions that belong to different threads.
                aMemRegion.HasThreadScope = true;
                // Joins the grandparent id, parent id and thread id with dots, for example
                // "0.1.3".
                aMemRegion.ThreadId = theCpuThread.Parent.Parent.Id + "." +
                                      theCpuThread.Parent.Id + "." +
                                      theCpuThread.Id;
                // The suffix keeps dictionary keys distinct per thread. Two threads with the same
                // id triple would collide, and the rethrown ArgumentException would abort the
                // build.
                aMemRegion.Name += "." + aMemRegion.ThreadId;
                AddValidRegionToDictionary(regionsDict, aMemRegion);
            }

            // Returned even when some entries were skipped as null; Initialize only rejects a null
            // or empty result.
            return regionsDict;
        }
    }
}
