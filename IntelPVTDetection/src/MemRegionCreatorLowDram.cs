/*
 * Derives the LowDRAM region from the TOLUD register at offset 0xBC of device 0:0:0. The region
 * always starts at address 0 and ends one byte below the register value with bit 0 cleared. The
 * high address is read once and cached, and the region is always reported as enabled and present.
 */
using Intel.PVT.Common;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;


namespace Intel.PVT.Detection
{
    /// <summary>
    /// Memory Region Creator for LowDRAM Memory Region
    /// </summary>
    public class MemRegionCreatorLowDram : MemoryRegionCreator, IMemoryRegionCreator
    {
        private const string RegisterName = @"TOLUD";
        private static readonly BdfEx RegionBdf = new BdfEx(0, 0, 0, 0);
        private const UInt32 PciOffset = 0xBC;
        private const string RegionName = "LowDRAM";
        /// <summary>
        /// Null until the first GetHighAddress call; after that the cached value is returned, even
        /// if the register changes.
        /// </summary>
        private UInt64? _highAddress = null;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public MemRegionCreatorLowDram()
        {

        }

        /// <summary>
        /// Lets the caller supply the PCI configuration instead of the engine default used by the
        /// parameterless constructor.
        /// </summary>
        public MemRegionCreatorLowDram(IPciExpressCfg pci) : base(pci)
        {

        }

        #region IMemoryRegionCreator Public Methods

        /// <summary>
        /// Returns the High address of the Memory Region
        /// </summary>
        /// <returns>High address</returns>
        public UInt64 GetHighAddress()
        {
            if (!_highAddress.HasValue)
            {
                UInt32 pciVal32 = GetPciExRegOffsetVal32(this, RegionBdf, PciOffset, RegisterName);

                // Clear bit 0
                pciVal32 = ((pciVal32 >> 1) << 1);
                // The register holds the first address past the region, hence the minus one for
                // the inclusive end. Example: 0x80000001 becomes 0x80000000 after clearing bit 0,
                // giving high 0x7FFFFFFF. A zero register gives high 0 rather than wrapping below
                // zero.
                _highAddress = (pciVal32 == 0) ? 0 : (UInt64)(pciVal32 - 1);
            }

            return _highAddress.GetValueOrDefault();
        }

        /// <summary>
        /// Returns the Low address of the Memory Region
        /// </summary>
        /// <returns>Low address</returns>
        public UInt64 GetLowAddress()
        {
            // The region always begins at physical address 0, so it spans 0 through the high
            // address.
            return 0;
        }

        /// <summary>
        /// Returns whether or not the region is enabled
        /// </summary>
        /// <returns>Flag indicating if region is enabled</returns>
        public bool GetIsRegionEnabled()
        {

            return true; //Always enabled
        }
        /// <summary>
        /// Returns whether or not the region exists for platform
        /// </summary>
        /// <returns>Flag indicating if region exists for the platform</returns>
        public bool GetRegionExistsForPlatform()
        {
            return true; //Always exists
        }
        /// <summary>
        /// Name of region
        /// </summary>
        public string Name
        {
            get
            {
                return RegionName;
            }
        }

        #endregion

    }
}
