/*
 * Builds the HDABAR region from the 64-bit BAR at offset 0x10 of device 0:0:3, as a 16 KB window
 * aligned by Bits38To14. On the Skylake through Comet Lake generations it is reported as neither
 * present nor enabled, without reading the command register. On other processors it is present,
 * and enabled when bit 1 of PCICMD is set. GetLowAddress still reads the BAR on every generation.
 */
using Intel.PVT.Common;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;


namespace Intel.PVT.Detection
{
    /// <summary>
    /// Memory Region Creator for HDABAR Memory Region
    /// </summary>
    public class MemRegionCreatorHdaBar : Pci64MemoryRegionCreator, IMemoryRegionCreator
    {
        private const UInt32 PciOffset = 0x10;
        private const string RegisterName = @"HDABAR";
        private static readonly BdfEx RegionBdf = new BdfEx(0, 0, 3, 0);
        private const string RegionName = "HDABAR";

        /// <summary>
        /// Constructor
        /// </summary>
        public MemRegionCreatorHdaBar() : base(RegionName, RegisterName, RegionBdf, PciOffset)
        {
            // Example: raw 0xF7010004 masks to 0xF7010000, and the 16 KB window ends at
            // 0xF7013FFF.
            AddressMask = Bits38To14;
            RegionLength = KBytes * 16;
        }

        #region IMemoryRegionCreator Public Methods

        /// <summary>
        /// Returns whether or not the region is enabled
        /// </summary>
        /// <returns>Flag indicating if region is enabled</returns>
        public bool GetIsRegionEnabled()
        {
            // The generation list matches the one in GetRegionExistsForPlatform, which keeps the
            // two flags consistent; change both together.
            if (CPU.Instance.IsSkylake ||
                CPU.Instance.IsKabyLake ||
                CPU.Instance.IsCoffeeLake ||
                CPU.Instance.IsWhiskeyLake ||
                CPU.Instance.IsAmberLake ||
                CPU.Instance.IsCometLake
                )
                return false; //Not available on SKL, KBL, CFL, and WHL
            else
                return IsRegionPciCmdEnabled(RegionBdf, 2); // Check for Memory Write/Read Enabled
        }

        /// <summary>
        /// Returns whether or not the region exists for platform.
        /// </summary>
        /// <returns>Flag indicating if region exists</returns>
        public bool GetRegionExistsForPlatform()
        {
            // On the listed generations the region is reported absent, so it is excluded in the
            // same cases where the enabled flag is forced false.
            if (CPU.Instance.IsSkylake ||
                CPU.Instance.IsKabyLake ||
                CPU.Instance.IsCoffeeLake ||
                CPU.Instance.IsWhiskeyLake ||
                CPU.Instance.IsAmberLake ||
                CPU.Instance.IsCometLake
                )
                return false; //Not available on SKL, KBL, CFL, and WHL
            else
                return true;
        }

        #endregion

    }
}
