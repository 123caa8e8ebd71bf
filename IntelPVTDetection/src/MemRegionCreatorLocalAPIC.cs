/*
 * Reports the 4 KB local APIC region of one logical processor from MSR 0x1B, IA32_APIC_BASE. The
 * first address request reads the MSR on that processor, keeps bit 11 as the enable flag and bits
 * 45:12 as the base, and caches both. The enable query triggers that read if it has not happened
 * yet. Without a constructor argument, the first thread of the processor model is used.
 */
using System;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;

namespace Intel.PVT.Detection
{
    #region InteroperabilityDecorators

    /// <summary>
    /// Creator of the LocalAPIC memory range based on the MSR address 0x1B
    /// </summary>
    public class MemRegionCreatorLocalAPIC : MemoryRegionCreator, IMemoryRegionCreator
    {   
        /// <summary>
        /// Create an instance of LocalAPIC
        /// </summary>
        /// <param name="lp"></param>
        public MemRegionCreatorLocalAPIC(ILogicalProcessor lp)
        {
            // Replaces the thread chosen by the field initializer, which runs before this
            // constructor body.
            _logicalProcessor = lp;            
        }
        /// <summary>
        /// Create an instance of LocalAPIC
        /// </summary>
        public MemRegionCreatorLocalAPIC()
        {            
        }        
      /// <summary>
      /// Get HigerAddress of LocalAPIC memory
      /// </summary>
      /// <returns>return HigerAddress of LocalAPIC</returns>
      public UInt64 GetHighAddress()
      {
          return (GetLowAddress() + RegionLength - 0x1);
      }

      /// <summary>
      /// Get the LowerAddress of LocalAPIC
      /// </summary>
      /// <returns>LowerAddress of LocalAPIC</returns>
        public UInt64 GetLowAddress()
        {
            if (!_lowAddress.HasValue)
            {
                // Nothing is cached on this path, so DetectionException is thrown on every call
                // while the MSR is not defined. GetHighAddress and GetIsRegionEnabled throw as
                // well.
                if (!CPU.Instance.IsMsrDefined(CPU.MSR_0x1B_IA32_APIC_BASE))
                {
                    throw new DetectionException("MemoryRegion.MemRangeLocalApicCreator.GetHighAddress(), failed to find MSR IA32_APIC_BASE.  Platform not supported");
                }
                // The read is pinned to _logicalProcessor, so each instance reports the region of
                // its own thread.
                UInt64 result = DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(CPU.MSR_0x1B_IA32_APIC_BASE, _logicalProcessor);
                // Example: 0xFEE00900 has bit 11 set, so the region is enabled, the base is
                // 0xFEE00000 and the high address is 0xFEE00FFF.
                _isEnabled = (result & 0x800) == 0x800;
                _lowAddress = result & AddressMask;
            }
            return _lowAddress.GetValueOrDefault();
        }
        /// <summary>
        /// Check LocalAPIC Region is enable or not
        /// </summary>
        /// <returns></returns>
        public bool GetIsRegionEnabled()
        {
            // ...if the value isn't set, run it to set the value.
            if (!_isEnabled.HasValue)
            {
                GetLowAddress();
            }
            return _isEnabled.GetValueOrDefault();
        }

        public bool GetRegionExistsForPlatform()
        {
            return true;
        }
        #region Constants, Types
        #endregion Constants, Types
        #region Fields
        private const UInt64 AddressMask = 0x3FFFFFFFF000;

        /// <summary>
        /// Evaluated for every instance, including those built with an explicit processor, so
        /// GetThreads() must return at least one thread.
        /// </summary>
        private ILogicalProcessor _logicalProcessor = DetectionEngine.ProcessorModel.GetThreads()[0];                       
        
        private System.Nullable<bool> _isEnabled = null;
        private System.Nullable<UInt64> _lowAddress = null;

        #endregion Fields
        public string Name
        {
            get { return "LocalAPIC"; }
        }

        #region IMemoryRegionCreator Members

        private const UInt64 RegionLength = 0x1000;
        #endregion
    }
    #endregion
}
