/*
 * Builds the TMBAR region from the 64-bit BAR at offset 0x10 of device 0:0:4, as a 32 KB window.
 * It is reported present on every platform, and enabled when bit 1 of that device's PCI command
 * register is set.
 */
using Intel.PVT.Common;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Memory Region Creator for TMBAR Memory Region
    /// </summary>
    public class MemRegionCreatorTmBar : Pci64MemoryRegionCreator, IMemoryRegionCreator
    {
        private const UInt32 PciOffset = 0x10;
        private const string RegisterName = @"TMBAR";
        private static readonly BdfEx RegionBdf = new BdfEx(0, 0, 4, 0);
        private const string RegionName = "TMBAR";

        /// <summary>
        /// Constructor
        /// </summary>
        public MemRegionCreatorTmBar() : base(RegionName, RegisterName, RegionBdf, PciOffset)
        {
            // Bits38To15 clears the low fifteen bits, matching the 32 KB length. Example: raw
            // 0xFED08004 gives 0xFED08000 to 0xFED0FFFF.
            AddressMask = Bits38To15;
            RegionLength = KBytes * 32;
        }

        #region IMemoryRegionCreator Public Methods

        /// <summary>
        /// Returns whether or not the region is enabled
        /// </summary>
        /// <returns>Flag indicating if region is enabled</returns>
        public bool GetIsRegionEnabled()
        {
            // A device missing from the enumeration reads as disabled without its configuration
            // space being touched.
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
