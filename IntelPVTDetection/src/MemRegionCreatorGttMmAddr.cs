/*
 * Builds the GTTMMADR region from the 64-bit BAR at offset 0x10 of device 0:0:2, choosing the mask
 * and size per processor generation in the constructor. Enabled means bit 1 of that device's PCI
 * command register is set, and the region is reported present on every platform.
 */
using Intel.PVT.Common;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;


namespace Intel.PVT.Detection
{
    /// <summary>
    /// Memory Region Creator for GTTMMADR Memory Region
    /// 32: GTTMMADR, 64:MMADR
    /// </summary>
    public class MemRegionCreatorGttMmAddr : Pci64MemoryRegionCreator, IMemoryRegionCreator
    {
        private const UInt32 PciOffset = 0x10;
        private const string RegisterName = @"GTTMMADR";
        private static readonly BdfEx RegionBdf = new BdfEx(0, 0, 2, 0);
        private const string RegionName = "GTTMMADR";
        
        /// <summary>
        /// Constructor
        /// </summary>
        public MemRegionCreatorGttMmAddr() : base(RegionName, RegisterName, RegionBdf, PciOffset)
        {
            // Haswell uses bits 38 to 22 and a 4 MB window, and returns early so the later
            // generation check cannot override it.
            if (CPU.Instance.IsHaswell)
            {
                AddressMask = Bits38To22;
                RegionLength = MBytes * 4; //4MB
                return;
            }
            // The listed later generations use bits 38 to 24 and a 16 MB window. On any other
            // processor, AddressMask and RegionLength both stay at zero, so the start address
            // reads as 0.
            if (CPU.Instance.IsBroadwell ||
                CPU.Instance.IsSkylake ||
                CPU.Instance.IsKabyLake ||
                CPU.Instance.IsCoffeeLake ||
                CPU.Instance.IsWhiskeyLake ||
                CPU.Instance.IsAmberLake || 
                CPU.Instance.IsCometLake)
            {
                // Example: raw 0xDE000004 masks to 0xDE000000, and the 16 MB window ends at
                // 0xDEFFFFFF.
                AddressMask = Bits38To24;
                RegionLength = MBytes * 16; //16MB
            }
           
        }

        #region IMemoryRegionCreator Public Methods

        /// <summary>
        /// Returns whether or not the region is enabled
        /// </summary>
        /// <returns>Flag indicating if region is enabled</returns>
        public bool GetIsRegionEnabled()
        {
            // Ignores the BAR value: a missing device or a clear bit 1 is reported as disabled.
            return IsRegionPciCmdEnabled(RegionBdf, 0x2);
        }

        /// <summary>
        /// Returns whether or not the region exists for platform.
        /// </summary>
        /// <returns>Flag indicating if region exists</returns>
        public bool GetRegionExistsForPlatform()
        {
            return true;
        }

        #endregion

    }
}
