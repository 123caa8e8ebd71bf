/*
 * Describes one physical memory region (name, inclusive low and high address, and the enabled,
 * valid, exists-for-platform and thread-scope flags). Instances are built only through static
 * factories, because the default constructor is protected. The creator overload reads each value
 * from an IMemoryRegionCreator in a fixed order: name, low, high, enabled, exists, valid. It then
 * hands them to the full overload, which checks the name and the address order before filling the
 * object. A DetectionException raised while reading from the creator is logged and turned into a
 * disabled, invalid region, so the caller still gets one object per requested region. The helper
 * factories build the fixed ranges from this class's address constants.
 */
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Represents a memory region for the memory region validation test.
    /// </summary>
    public class MemoryRegion : IMemoryRegion
    {
        /// <summary>
        /// Passed as the log category to every Logger.Write call in this class, with the error
        /// level cast to int as the priority.
        /// </summary>
        private const string THIS_MODULE = "MemoryRegionValidator";
        /// <summary>
        /// Name of LT Space Memory Region
        /// </summary>
        public const string MemRangeLtSpace = "LTspace";
        /// <summary>
        /// Name of High BIOS Memory Region
        /// </summary>
        public const string MemRangeHighBios = "HighBIOS";
        /// <summary>
        /// Name of MemRangeCpuReservedSpace1
        /// </summary>
        public const string MemRangeCpuReservedSpace1 = "CpuReservedSpace1";
        /// <summary>
        /// Name of MemRangeCpuReservedSpace2
        /// </summary>
        public const string MemRangeCpuReservedSpace2 = "CpuReservedSpace2";
        /// <summary>
        /// Name of MemRangeLowDRam
        /// </summary>
        public const string MemRangeLowDram = "LowDRAM";
        /// <summary>
        /// Name of MemRangeHighDRam
        /// </summary>
        public const string MemRangeHighDram = "HighDRAM";
        /// <summary>
        /// Name of MemRangeMchBar
        /// </summary>
        public const string MemRangeMchBar = "MCHBAR";
        /// <summary>
        /// Name of MemRangeDmiBBar
        /// </summary>
        public const string MemRangeDmiBbar = "DMIBAR";
        /// <summary>
        /// Name of MemRangePxPepBar
        /// </summary>
        public const string MemRangePxPepBar = "PXPEPBAR";
        /// <summary>
        /// Name of MemRangeGfxVtBar
        /// </summary>
        public const string MemRangeGfxVtBar = "GFXVTBAR";
        /// <summary>
        /// Name of MemRangeVtDpvc0Bar
        /// </summary>
        public const string MemRangeVtDPVC0Bar = "VTDPVC0BAR";
        /// <summary>
        /// Name of MemRangeGdxcBar
        /// </summary>
        public const string MemRangeGdxBar = "GDXCBAR";
        /// <summary>
        /// Name of MemRangeEdRamBar
        /// </summary>
        public const string MemRangeEdRamBar = "EDRAMBAR";
        /// <summary>
        /// Name of MemRangeMe_Seg
        /// </summary>
         public const string MemRangeMeSeg = "MESEG";
        /// <summary>
        /// Name of MemRangeLocalApic
        /// </summary>
        public const string MemRangeNameLocalApic = "LocalAPIC";
        /// <summary>
        /// Name of MemRangeD1F0MBase
        /// </summary>
        public const string MemRangeD1F0Mbase = "D1F0MBASE";
        /// <summary>
        /// Name of MemRangeD1F1MBase
        /// </summary>
        public const string MemRangeD1F1Mbase = "D1F1MBASE";
        /// <summary>
        /// Name of MemRangeD1F2MBase
        /// </summary>
        public const string MemRangeD1F2Mbase = "D1F2MBASE";
        /// <summary>
        /// Name of MemRangeD1F0PMbase
        /// </summary>
        public const string MemRangeD1F0Pmbase = "D1F0PMBASE";
        /// <summary>
        /// Name of MemRangeD1F1PMbase
        /// </summary>
        public const string MemRangeD1F1Pmbase = "D1F1PMBASE";
        /// <summary>
        /// Name of MemRangeD1F2PMbase
        /// </summary>
        public const string MemRangeD1F2Pmbase = "D1F2PMBASE";
        /// <summary>
        /// Name of MemRange GttMmAddr
        /// </summary>
        public const string MemRangeNameGttMmAddr = "GTTMMADR"; 
        /// <summary>
        /// Name of MemRangeGmAdr
        /// </summary>
        public const string MemRangeGmAdr = "GMADR";
        /// <summary>
        /// Name of MemRangeHdaBar
        /// </summary>
        public const string MemRangeHdaBar = "HDABAR";
        /// <summary>
        /// Name of MemRangeTmBar
        /// </summary>
        public const string MemRangeTmBar = "TMBAR";
        /// <summary>
        /// Name of MemRangeChapBar
        /// </summary>
        public const string MemRangeChapBar = "CHAPBAR";
        /// <summary>
        /// Name of MemRangeImgBar
        /// </summary>
        public const string MemRangeImgBar = "IMGBAR";
        /// <summary>
        /// Name of MemRangeGmmBar
        /// </summary>
        public const string MemRangeGmmBar = "GMMBAR";
        /// <summary>
        /// Name of MemRangeRCBA
        /// </summary>
        public const string MemRangeRCBA = "RCBA";
        /// <summary>
        /// Name of MemRangeSataABar
        /// </summary>
        public const string MemRangeSataABar = "SATAABAR";
        /// <summary>
        /// Name of MemRangeSpiBar0
        /// </summary>
        public const string MemRangeSpiBar0 = "SPIBAR0";
        /// <summary>
        /// Name of MemRangePwrmBase
        /// </summary>
        public const string MemRangePwrmBase = "PWRMBASE";
        /// <summary>
        /// Name of MemRangeSbReg
        /// </summary>
        public const string MemRangeSbReg = "SBREG";
        /// <summary>
        /// Start address of LT Space Memory Region
        /// </summary>
        public const UInt64 LtSpaceRegionStart = 0xFED20000;
        /// <summary>
        /// End address of LT Space Memory Region
        /// </summary>
        public const UInt64 LtSpaceRegionEnd = 0xFED7FFFF;
        /// <summary>
        /// Start address of High BIOS Memory Region
        /// </summary>
        public const UInt64 HighBiosRegionStart = 0xFFE00000;
        /// <summary>
        /// End address of High BIOS Memory Region
        /// </summary>
        public const UInt64 HighBiosRegionEnd = 0xFFFFFFFF;
        /// <summary>
        /// Start address of MemRangeCpuReservedSpace1
        /// </summary>
        public const UInt64 MemRangeCpuReservedSpace1RegionStart = 0xFEB00000;
        /// <summary>
        /// End address of MemRangeCpuReservedSpace1
        /// </summary>
        public const UInt64 MemRangeCpuReservedSpace1RegionEnd = 0xFEB0FFFF;
        /// <summary>
        /// Start address of CpuReservedSpace2
        /// </summary>
        public const UInt64 CpuReservedSpace2RegionStart = 0xFEB80000;
        /// <summary>
        /// End address of CpuReservedSpace2
        /// </summary>
        public const UInt64 CpuReservedSpace2RegionEnd = 0xFEB8FFFF;
        /// <summary>
        /// Name of the Memory Region
        /// </summary>
        public string Name
        {
            // Set only by the factories below; both fallback paths put a fixed placeholder here
            // when the requested name is null or empty.
            get;
            internal set;
        }
        /// <summary>
        /// Returns the High address of the Memory Region
        /// </summary>
        public UInt64 HighAddress
        {
            // Inclusive end of the range. The factories never swap the two addresses, so a region
            // whose high address is below its low address is stored as given but disabled.
            get;
            protected set;
        }
        /// <summary>
        /// Returns the Low address of the Memory Region
        /// </summary>
        public UInt64 LowAddress
        {
            get;
            protected set;
        }
        /// <summary>
        /// Flag indicating if the Memory Region is enabled
        /// </summary>
        public bool IsRegionEnabled
        {
            // False in both fallback paths, and whenever the high address lies below the low
            // address, whatever the caller passed.
            get;
            protected set;
        }
        /// <summary>
        /// Flag indicating if the Memory Region is valid
        /// </summary>
        public bool IsRegionValid
        {
            // Taken from the creator's IsRegionValid in the creator path, forced to true by the
            // five-argument overload, and false in both fallback paths.
            get;
            internal set;
        }
        /// <summary>
        /// Flag indicating if the Memory Region should be repeated for each thread
        /// </summary>
        public bool HasThreadScope
        {
            // Only the eight-argument overload can set this; every other factory path leaves it
            // false.
            get;
            internal set;
        }
        /// <summary>
        /// Flag indicating if the Memory Region exists (= true) or not (= false) for the given platform.
        /// </summary>
        public bool RegionExistsForPlatform
        {
            // The fallback regions never assign this, so they report false, the same as a region
            // that is absent from the platform.
            get;
            internal set;
        }
        /// <summary>
        /// ID for the Memory Region when a thread scope is required.
        /// </summary>
        public string ThreadId
        {
            // Empty string from the creator and five-argument paths, and left null in both
            // fallback regions.
            get;
            internal set;
        }
        /// <summary>
        /// No default construction is allowed, use the static creation methods.
        /// </summary>
        protected MemoryRegion()
        {
        }
        #region Public Static Methods
        /// <summary>
        /// Generic MakeRegion method that takes a type parameter.
        /// </summary>
        /// <typeparam name="T">Specific type of IMemRegCreator to use</typeparam>
        /// <returns>MemoryRegion object as specified by template parameter</returns>
        public static MemoryRegion MakeRegion<T>() where T : IMemoryRegionCreator, new()
        {
            // Instantiates T through its parameterless constructor and passes it to the creator
            // overload, which does all the reading and error handling.
            return MakeRegion(new T());
        }
        /// <summary>
        ///  Generic MakeRegion method that takes a type and LP parameter.
        /// </summary>
        /// <typeparam name="T">Specific type of IMemRegCreator to use</typeparam>
        /// <param name="lp">Specific LP to use when creating region</param>
        /// <returns>MemoryRegion object as specified by the template and LP parameters.</returns>
        public static MemoryRegion MakeRegion<T>(ILogicalProcessor lp) where T : IMemoryRegionCreator, new()
        {
            return MakeRegion((T)Activator.CreateInstance(typeof(T), lp));
        }
        /// <summary>
        /// MakeRegion method that takes an IMemRegCreator
        /// </summary>
        /// <param name="creator">IMemRegCreator object used to make the MemoryRegion</param>
        /// <returns>MemoryRegion object as accurately specified by the creator</returns>
        public static MemoryRegion MakeRegion(IMemoryRegionCreator creator)
        {
            MemoryRegion memoryRegion;
            // Declared and zeroed before the try so the catch block can build its fallback from
            // whatever values were read before the failure.
            UInt64 lowAddr = 0;
            UInt64 highAddr = 0;            
            // Starts empty so that, if reading creator.Name itself fails, the fallback falls
            // through to the placeholder name.
            string name = string.Empty;

            try
            {
                // The reads run in this fixed order. For the 64-bit PCI creators, GetLowAddress
                // captures the raw register that some GetIsRegionEnabled implementations test, so
                // the low address must be read before the enabled flag.
                name = creator.Name;
                lowAddr = creator.GetLowAddress();
                highAddr = creator.GetHighAddress();
                bool isEnabled = creator.GetIsRegionEnabled();
                bool regionExistsForPlatform = creator.GetRegionExistsForPlatform();
                bool isValid = creator.IsRegionValid;
                memoryRegion = MakeRegion(name, highAddr, lowAddr, isEnabled, isValid, regionExistsForPlatform, false, string.Empty);
            }
            catch (DetectionException ex)
            {
                // Only DetectionException is caught here. The PCI and MCHBAR readers of
                // MemoryRegionCreator wrap every failure in that type, while any other exception
                // type thrown directly by a creator propagates to the caller.
                Logger.Write("MemoryRegion.MakeRegion, invalid region data. " + ex.Message, THIS_MODULE, (int)LogLevels.loglevelError);

                // Fallback strategy if we cannot create a region, always create an empty region valid failed.
                // This allows the test to fail, but continue with remaining regions.
                if (string.IsNullOrEmpty(name))
                {
                    // Placeholder used when no name was obtained before the failure; it differs
                    // from the one used by the full overload for an empty name.
                    name = "INVALID_REGION_NAME";
                }

                // Built directly rather than through the full overload, so no address-order check
                // or log runs. Example: if GetHighAddress throws after a low address of 0x10000000
                // was read, the region keeps its name, low 0x10000000 and high 0, and is disabled
                // and invalid.
                memoryRegion = new MemoryRegion()
                               {
                                   Name = name,
                                   HighAddress = highAddr,
                                   LowAddress = lowAddr,
                                   IsRegionEnabled = false,
                                   IsRegionValid = false
                               };
            }

            return memoryRegion;
        }
        /// <summary>
        /// MakeRegion method that takes the direct name, high/low address parameters.
        /// The hasThreadScope parameter is false.
        /// </summary>
        /// <param name="name">Name of Memory Region</param>
        /// <param name="highAddr">High Address</param>
        /// <param name="lowAddr">Low Address</param>
        /// <param name="isEnabled">Enabled flag</param>
        /// <param name="regionExistsForPlatform">Flag indicating if region exists (=true) or not (=false) for the platform</param>
        /// <returns>MemoryRegion object as specified by the params</returns>
        public static MemoryRegion MakeRegion(string name, UInt64 highAddr, UInt64 lowAddr, bool isEnabled,bool regionExistsForPlatform)
        {
 
            // Shortcut for ranges known to be correct: validity is forced to true, thread scope is
            // off and the thread id is empty. The address-order check of the full overload still
            // applies.
            return MakeRegion(name, highAddr, lowAddr, isEnabled, true, regionExistsForPlatform, false, string.Empty);
        }

        /// <summary>
        /// MakeRegion method that takes the direct name, high/low address parameters.
        /// </summary>
        /// <param name="name">Name of Memory Region</param>
        /// <param name="highAddr">High Address</param>
        /// <param name="lowAddr">Low Address</param>
        /// <param name="isEnabled">Enabled flag</param>
        /// <param name="regionExistsForPlatform">Flag indicating if region exists (=true) or not (=false) for the platform</param>
        /// <param name="isValid">Flag indicating if region is valid (true) or not (false)</param>
        /// <param name="hasThreadScope">Flag indicating if region should be repeated for each thread</param>
        /// <param name="threadId">ID of thread</param>
        /// <returns>MemoryRegion object as specified by the params</returns>
        public static MemoryRegion MakeRegion(string name, UInt64 highAddr, UInt64 lowAddr, bool isEnabled, bool isValid, bool regionExistsForPlatform, bool hasThreadScope, string threadId)
        {
            MemoryRegion memoryRegion;
            // A null or empty name yields a zeroed, disabled, invalid region and discards every
            // other argument, including the addresses.
            if (string.IsNullOrEmpty(name))
            {
                Logger.Write("Null or invalid region name.", THIS_MODULE, (int)LogLevels.loglevelError);
                memoryRegion = new MemoryRegion()
                {
                    Name = "INVALID_REGION",
                    HighAddress = 0,
                    LowAddress = 0,
                    IsRegionEnabled = false,
                    IsRegionValid = false
                };
            }
            else
            {
                // Only a high address below the low one is rejected; equal addresses form a
                // one-byte region because both ends are inclusive. Example: low 0x20000000 with
                // high 0x1FFFFFFF is logged and disabled, but still stored with those addresses
                // and the caller's isValid flag.
                if (highAddr < lowAddr)
                {
                    Logger.Write(string.Format("Region {0} is disabled because start address (0x{1:X}) is greater than end address (0x{2:X})",
                               name, lowAddr, highAddr), THIS_MODULE, (int)LogLevels.loglevelError);
                    isEnabled = false;
                }
                // Every argument is stored as given, except isEnabled, which the check above may
                // have cleared.
                memoryRegion = new MemoryRegion()
                {
                    Name = name,
                    HighAddress = highAddr,
                    LowAddress = lowAddr,
                    IsRegionEnabled = isEnabled,
                    IsRegionValid = isValid,
                    RegionExistsForPlatform = regionExistsForPlatform,
                    HasThreadScope = hasThreadScope,
                    ThreadId = threadId
                };

            }
            return memoryRegion;
        }

        #region Helper Methods
        /// <summary>
        /// Returns a MemoryRegion of LT Space
        /// </summary>
        /// <returns>MemoryRegion of LT Space</returns>
        public static MemoryRegion MakeMemRangeLtSpace()
        {
            // The high-address parameter comes before the low one, so the End constant goes first.
            // 0xFED20000 to 0xFED7FFFF covers 0x60000 bytes (384 KB); the region is always enabled
            // and present.
            return MakeRegion(MemRangeLtSpace, LtSpaceRegionEnd, LtSpaceRegionStart, true,true);
        }
        /// <summary>
        /// Returns a MemoryRegion of High BIOS
        /// </summary>
        /// <returns>MemoryRegion of High BIOS</returns>
        public static MemoryRegion MakeMemRangeHighBios()
        {
            // Same argument order: 0xFFE00000 to 0xFFFFFFFF is the last 2 MB below the 4 GB
            // boundary, always enabled and present.
            return MakeRegion(MemRangeHighBios, HighBiosRegionEnd, HighBiosRegionStart, true,true);
        }
        /// <summary>
        /// Returns a MemoryRegion of MemRangeCpuReservedSpace1
        /// </summary>
        /// <returns>MemoryRegion of MemRangeCpuReservedSpace1</returns>
        public static MemoryRegion MakeMemRangeCpuReservedSpace1()
        {
            // 0xFEB00000 to 0xFEB0FFFF is a 64 KB block, always enabled and present.
            return MakeRegion(MemRangeCpuReservedSpace1, MemRangeCpuReservedSpace1RegionEnd, MemRangeCpuReservedSpace1RegionStart, true,true);
        }
        /// <summary>
        /// Returns a MemoryRegion of CpuReservedSpace2
        /// </summary>
        /// <returns>MemoryRegion of CpuReservedSpace2</returns>
        public static MemoryRegion MakeMemRangeCpuReservedSpace2()
        {
            // 0xFEB80000 to 0xFEB8FFFF is a second 64 KB block, always enabled and present.
            return MakeRegion(MemRangeCpuReservedSpace2, CpuReservedSpace2RegionEnd, CpuReservedSpace2RegionStart, true,true);
        }
        #endregion
        #endregion

    }
}
