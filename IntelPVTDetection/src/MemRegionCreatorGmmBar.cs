/*
 * Builds the GMMBAR region from the 64-bit BAR at offset 0x10 of device 0:0:8, and treats it as
 * existing only on the Skylake through Comet Lake generations listed in each method. On those
 * processors it is a 4 KB window aligned by Bits38To12, enabled when bit 1 of the PCI command
 * register is set. On any other processor it is reported absent and disabled, and its mask and
 * length stay at zero.
 */
using Intel.PVT.Common;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;


namespace Intel.PVT.Detection
{
    /// <summary>
    /// Memory Region Creator for IGND 0:2:8 Memory Region
    /// </summary>
    public class MemRegionCreatorGmmBar : Pci64MemoryRegionCreator, IMemoryRegionCreator
    {
        private const UInt32 PciOffset = 0x10;
        private const string RegisterName = @"GMMBAR";
        private static readonly BdfEx RegionBdf = new BdfEx(0, 0, 8, 0);
        private const string RegionName = "GMMBAR";
        
        /// <summary>
        /// Constructor
        /// </summary>
        public MemRegionCreatorGmmBar() : base(RegionName, RegisterName, RegionBdf, PciOffset)
        {
           // The same generation list appears in all three methods. Adding a generation means
           // editing each of them, or the size, enabled and exists answers will disagree.
           if (CPU.Instance.IsSkylake ||
               CPU.Instance.IsKabyLake ||
               CPU.Instance.IsCoffeeLake ||
               CPU.Instance.IsWhiskeyLake ||
               CPU.Instance.IsAmberLake ||
               CPU.Instance.IsCometLake
               )
           {
               // Example: raw 0xDF1F0004 masks to 0xDF1F0000, and the 4 KB window ends at
               // 0xDF1F0FFF.
               AddressMask = Bits38To12;
               RegionLength = KBytes * 4; //4KB
           }

        }

        #region IMemoryRegionCreator Public Methods

        /// <summary>
        /// Returns whether or not the region is enabled
        /// </summary>
        /// <returns>Flag indicating if region is enabled</returns>
        public bool GetIsRegionEnabled()
        {
            // Outside the listed generations, the command register is not read and the region
            // reads as disabled.
            if (CPU.Instance.IsSkylake ||
                CPU.Instance.IsKabyLake ||
                CPU.Instance.IsCoffeeLake ||
                CPU.Instance.IsWhiskeyLake ||
                CPU.Instance.IsAmberLake ||
                CPU.Instance.IsCometLake
                )
                return IsRegionPciCmdEnabled(RegionBdf, 0x2); // Check for Memory Write/Read Enabled
            else
                return false;
        }

        /// <summary>
        /// Returns whether or not the region exists for platform.
        /// </summary>
        /// <returns>Flag indicating if region exists</returns>
        public bool GetRegionExistsForPlatform()
        {
            // Existence follows the same generation list as the constructor, so only processors
            // that received a mask and length report the region.
            if (CPU.Instance.IsSkylake ||
                CPU.Instance.IsKabyLake ||
                CPU.Instance.IsCoffeeLake ||
                CPU.Instance.IsWhiskeyLake ||
                CPU.Instance.IsAmberLake ||
                CPU.Instance.IsCometLake
                )
                return true;
            else
                return false;
        }

        #endregion

    }

}
