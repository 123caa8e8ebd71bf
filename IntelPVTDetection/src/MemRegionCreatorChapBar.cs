/*
 * Builds the CHAPBAR region from the 64-bit BAR at offset 0x10 of device 0:0:7, as a 4 KB window
 * aligned by Bits38To12. It is present on every platform, and enabled when bit 1 of that device's
 * PCI command register is set.
 */
using Intel.PVT.Common;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;


namespace Intel.PVT.Detection
{
    /// <summary>
    /// Memory Region Creator for CHAPBAR Memory Region
    /// </summary>
    public class MemRegionCreatorChapBar : Pci64MemoryRegionCreator, IMemoryRegionCreator
    {
        private const UInt32 PciOffset = 0x10;
        private const string RegisterName = @"CHAPBAR";
        private static readonly BdfEx RegionBdf = new BdfEx(0, 0, 7, 0);
        private const string RegionName = "CHAPBAR";

        /// <summary>
        /// Constructor
        /// </summary>
        public MemRegionCreatorChapBar() : base(RegionName, RegisterName, RegionBdf, PciOffset)
        {
            // Example: raw 0xFED98004 gives 0xFED98000 to 0xFED98FFF.
            AddressMask = Bits38To12;
            RegionLength = KBytes * 4;
        }

        #region IMemoryRegionCreator Public Methods

        /// <summary>
        /// Returns whether or not the region is enabled
        /// </summary>
        /// <returns>Flag indicating if region is enabled</returns>
        public bool GetIsRegionEnabled()
        {
            // Enabled depends only on the command register, not on the BAR value read for the
            // addresses.
            return IsRegionPciCmdEnabled(RegionBdf, 2); //Check for Memory Write/Read Enabled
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
