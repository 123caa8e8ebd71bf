/*
 * Shared base for regions whose start is a 64-bit PCI BAR. The first GetLowAddress reads the
 * register, keeps the raw value for subclasses, and caches the start after applying AddressMask.
 * The end is the start plus RegionLength minus one, so subclasses set AddressMask and RegionLength
 * in their constructors, before any address is read. RawRegisterValue stays 0 until GetLowAddress
 * has run, so subclasses that test its enable bit depend on the address being read first.
 */
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using System;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Base class for any Memory Region created from a 64 bit PCI value
    /// </summary>
    public abstract class Pci64MemoryRegionCreator : MemoryRegionCreator
    {
        /// <summary>
        /// Mask to be applied to the read 64 bit Pci register
        /// </summary>
        protected UInt64 AddressMask { get; set; }
        /// <summary>
        /// Length of region in bytes
        /// </summary>
        protected UInt64 RegionLength { get; set; }
        /// <summary>
        /// Raw register value
        /// </summary>
        protected UInt64 RawRegisterValue { get; private set; }

        #region Private Members

        private readonly string _registerName;
        private readonly string _regionName;
        private readonly BdfEx _regionBdf;
        private readonly UInt32 _regionPciOffset;

        /// <summary>
        /// Holds the masked start after the first read; later calls never touch the register again.
        /// </summary>
        private UInt64? _startAddrCache;
        #endregion

        /// <summary>
        /// Sets only the PCI configuration source; the name, register, BDF and offset fields stay
        /// at their defaults.
        /// </summary>
        public Pci64MemoryRegionCreator(IPciExpressCfg pci) : base(pci)
        {
        }

        /// <summary>
        /// Constructor to be used by derived Classes
        /// </summary>
        /// <param name="regionName">Name of the Memory Region</param>
        /// <param name="regName">Name of the Register to get the Memory Region Address from</param>
        /// <param name="bdf">BDF of the Register</param>
        /// <param name="pciOffset">Offset of the Register</param>
        protected Pci64MemoryRegionCreator(string regionName, string regName, BdfEx bdf, UInt32 pciOffset)
        {
            // This constructor chains to the parameterless base constructor, so these creators
            // read through DetectionEngine.PciExpressCfg unless PciExCfg is assigned afterwards.
            _regionName = regionName;
            _registerName = regName;
            _regionBdf = bdf;
            _regionPciOffset = pciOffset;
        }

        #region IMemoryRegionCreator Implementation

        /// <summary>
        /// Returns the Low address of the Memory Region
        /// </summary>
        /// <returns>Low address</returns>
        public UInt64 GetLowAddress()
        {
            if (!_startAddrCache.HasValue)
            {
                RawRegisterValue = GetPciExRegOffsetVal64(this, _regionBdf, _regionPciOffset, _registerName);
                // Example: raw 0xFED18001 with Bits38To12 gives start 0xFED18000. The low flag
                // bits are dropped from the address but kept in RawRegisterValue.
                _startAddrCache = RawRegisterValue & AddressMask;
            }
            return _startAddrCache.GetValueOrDefault();
        }

        /// <summary>
        /// Returns the High address of the Memory Region
        /// </summary>
        /// <returns>High address</returns>
        public virtual UInt64 GetHighAddress()
        {
            // Example: start 0xFED18000 with a 4 KB RegionLength gives end 0xFED18FFF. The method
            // is virtual so a subclass can compute the end in its own way.
            return GetLowAddress() + RegionLength - 1;
        }
        /// <summary>
        /// Name of region
        /// </summary>
        public string Name
        {
            get
            {
                return _regionName;
            }
        }

        #endregion

    }
}
