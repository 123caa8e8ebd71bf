/*
 * Builds the PXPEPBAR region from the 64-bit register at offset 0x40 of device 0:0:0, as a 4 KB
 * window aligned to 4 KB. Enabled is bit 0 of the raw register, which the base class captures only
 * inside GetLowAddress. The region is reported present on every platform.
 */
using Intel.PVT.Common;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;


namespace Intel.PVT.Detection
{
    /// <summary>
    /// Memory Region Creator for PXPEPBAR Memory Region
    /// </summary>
    public class MemRegionCreatorPxPepBar : Pci64MemoryRegionCreator, IMemoryRegionCreator
    {
        private const UInt32 PciOffset = 0x40;
        private const string RegisterName = @"PXPEP";
        private static readonly BdfEx RegionBdf = new BdfEx(0, 0, 0, 0);
        private const string RegionName = "PXPEPBAR";

        /// <summary>
        /// Constructor
        /// </summary>
        public MemRegionCreatorPxPepBar() : base(RegionName, RegisterName, RegionBdf, PciOffset)
        {
            // Bits38To12 drops the low twelve bits, matching the 4 KB length, so the window starts
            // on a 4 KB boundary.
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
            // Reads the value captured by GetLowAddress, which is called first so the register
            // has been read.
            GetLowAddress();
            return (RawRegisterValue & 0x1) == 1;          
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
