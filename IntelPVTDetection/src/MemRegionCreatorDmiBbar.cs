/*
 * Builds the DMIBAR region from the 64-bit register at offset 0x68 of device 0:0:0, as a 4 KB
 * window aligned by Bits38To12. Enabled is bit 0 of the raw register captured during
 * GetLowAddress, and the region is reported present on every platform.
 */
using Intel.PVT.Common;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;


namespace Intel.PVT.Detection
{
    /// <summary>
    /// Memory Region Creator for DMIBAR Memory Region
    /// </summary>
    public class MemRegionCreatorDmiBbar : Pci64MemoryRegionCreator, IMemoryRegionCreator
    {
        private const UInt32 PciOffset = 0x68;
        private const string RegionName = "DMIBAR";
        private const string RegisterName = "DMI";
        private static readonly BdfEx DmiBbarBdf = new BdfEx(0, 0, 0, 0);

        /// <summary>
        /// Constructor
        /// </summary>
        public MemRegionCreatorDmiBbar() : base(RegionName, RegisterName, DmiBbarBdf, PciOffset)
        {
            // Example: raw 0xFED18001 gives start 0xFED18000 and end 0xFED18FFF, and the set bit 0
            // marks the region enabled.
            AddressMask = Bits38To12;
            RegionLength = KBytes * 4; //4KB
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
