/*
 * Reports the MESEG region from two 64-bit registers of the function at bus 0, device 0, function
 * 0: the base at offset 0x70 and the limit at offset 0x78. The limit register also carries the
 * enable bit. The enable state is therefore learned as a side effect of computing the high
 * address, and it is cached from then on.
 */
using System;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;

namespace Intel.PVT.Detection
{
    #region InteroperabilityDecorators
    /// <summary>
    /// Creator of the MESEG memory region
    /// </summary>
    public class MemRegionCreatorMeSeg : MemoryRegionCreator, IMemoryRegionCreator
    {
        #region Public methods
        /// <summary>
        /// read low address of MeSeg region from Pci register
        /// </summary>
        /// <returns></returns>
        public UInt64 GetLowAddress()
        {
            UInt64 result = GetPciExRegOffsetVal64(this, MeSegBdf, MeSegBasePciOffset, "MESEG_BASE");
            // Keeps bits 38:12, so the base is 4 KB aligned.
            result &= AddressMask;
            return result;
        }

        /// <summary>
        /// calculate high address of region using lowaddress and Region length
        /// </summary>
        /// <returns></returns>
        public UInt64 GetHighAddress()
        {
            UInt64 rl = GetPciExRegOffsetVal64(this, MeSegBdf, MeSegLimitPciOffset, "MESEG_LIMIT");
            // Bit 11 of the limit register is the enable flag. It is refreshed every time the high
            // address is computed.
            _isEnabled = (rl & 0x800) == 0x800;
            // Inverts the masked limit field and clips it to Bits38To00, so the bits the limit
            // leaves clear become the span added to the base. The base register is read again
            // here.
            rl = ((~(rl & Bits38To20)) & Bits38To00) + GetLowAddress();
            return rl;
        }

        /// <summary>
        /// check MeSeg region is enabled or not
        /// </summary>
        public bool GetIsRegionEnabled()
        {
            if (!_isEnabled.HasValue)
            {
                // Called only for its side effect of setting _isEnabled; the address it returns is
                // discarded.
                GetHighAddress();
            }
            return _isEnabled.GetValueOrDefault();
        }


            public bool GetRegionExistsForPlatform()
            {
                return true;
            }

        #endregion

        #region type variables

        private static readonly BdfEx MeSegBdf = new BdfEx(0, 0, 0, 0);

        /// <summary>
        /// enable flag of the MESEG region
        /// </summary>
        private bool? _isEnabled=null;

        //constants for pci and Msr address
        private const UInt64 AddressMask = 0x7FFFFFF000;
        private const UInt32 MeSegBasePciOffset = 0x70;
        private const UInt32 MeSegLimitPciOffset = 0x78;

        #endregion
        public string Name
        {
            get { return "MESEG"; }
        }
    }
  #endregion
}
