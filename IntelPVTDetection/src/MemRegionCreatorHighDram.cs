/*
 * Derives the HighDRAM region from TOUUD at offset 0xA8 of device 0:0:0. The region starts at the
 * 4 GB boundary and runs to one byte below the masked register value. If that value is at or below
 * 4 GB, the region is disabled and both addresses become 0. GetHighAddress does the single
 * register read and fills all three cached fields; the other getters call it first when nothing is
 * cached, so any call order gives consistent values.
 */
using Intel.PVT.Common;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;


namespace Intel.PVT.Detection
{

    /// <summary>
    /// Memory Region Creator for HighDRAM Memory Region.
    /// </summary>
    public class MemRegionCreatorHighDram : MemoryRegionCreator, IMemoryRegionCreator
    {
        private const string RegisterName = "TOUUD";
        private static readonly BdfEx RegionBdf = new BdfEx(0, 0, 0, 0);
        private const UInt32 PciOffset = 0xA8;
        private const string RegionName = "HighDRAM";
        private const UInt64 AddressMask = 0x0000007FFFF00000;
        private const UInt64 HighDramRegionStart = 0x100000000;

        private UInt64 _highAddress;
        /// <summary>
        /// Preset to 4 GB and overwritten with 0 only when the region turns out to be disabled.
        /// </summary>
        private UInt64 _lowAddress = HighDramRegionStart;
        /// <summary>
        /// Null means TOUUD has not been read yet; every getter uses it as the marker that all
        /// three fields are filled.
        /// </summary>
        private bool? _isEnabled = null;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public MemRegionCreatorHighDram()
        {

        }

        public MemRegionCreatorHighDram(IPciExpressCfg pci) : base(pci)
        {

        }

        #region IMemoryRegionCreator Public Methods

        /// <summary>
        /// Returns the Low address of the Memory Region
        /// </summary>
        /// <returns>Low address</returns>
        public UInt64 GetLowAddress()
        {
            //Check to see if Region is enabled. If not, this value is unknown.

            if (!_isEnabled.HasValue)
            {
                // Filling the cache may change _lowAddress to 0, so the read has to happen before
                // the field is returned.
                GetHighAddress();
            }
            return _lowAddress;
        }

        /// <summary>
        /// Returns the High address of the Memory Region
        /// </summary>
        /// <returns>High address</returns>
        public UInt64 GetHighAddress()
        {
            if (!_isEnabled.HasValue)
            {
                // If this read throws, _isEnabled stays null, and the next getter call attempts
                // the read again.
                UInt64 pciVal = GetPciExRegOffsetVal64(this, RegionBdf, PciOffset, RegisterName);

                //TOUUD is bits 38:20
                pciVal &= AddressMask;
                // A value equal to 4 GB also counts as empty. Example: TOUUD 0x240000001 masks to
                // 0x240000000, giving 0x100000000 to 0x23FFFFFFF; a masked value of 0x100000000
                // gives a disabled region from 0 to 0.
                if (pciVal <= HighDramRegionStart)
                {
                    _isEnabled = false;
                    _lowAddress = 0;
                    _highAddress = 0;
                }
                else
                {
                    _isEnabled = true;
                    _highAddress = pciVal - 1;
                }
            }
            return _highAddress;
        }

        /// <summary>
        /// Returns whether or not the region is enabled
        /// </summary>
        /// <returns>Flag indicating if region is enabled</returns>
        public bool GetIsRegionEnabled()
        {
            if (!_isEnabled.HasValue)
            {
                GetHighAddress();
            }
            return _isEnabled.GetValueOrDefault();
        }
        /// <summary>
        /// Returns whether or not the region exists for platform
        /// </summary>
        /// <returns>Flag indicating if region exists for the platform</returns>
        public bool GetRegionExistsForPlatform()
        {
            //This region always exist on all platforms.
            return true;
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
