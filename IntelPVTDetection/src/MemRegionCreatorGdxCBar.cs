/*
 * Reports the 4 KB GDXCBAR region from one 64-bit value read at offset 0x5420 through
 * GetMchbarOffsetRegVal64. Bit 0 of that value is the enable flag and bits 38:12 hold the base.
 * Both are set together on first use and then cached, whichever of the address or enable queries
 * comes first.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{

  /// <summary>
  /// Creator of the GDXCBAR memory range read from the MCHBAR.
  /// </summary>
  /// <remarks>
  /// The variables cannot represent pointer math correctly, but since
  /// we use them to represent addresses using varilables efficient and
  /// accurate.
  /// </remarks>
  public class MemRegionCreatorGdxCBar : MemoryRegionCreator, IMemoryRegionCreator
  {
    #region Public methods
      /// <summary>
      /// Get the base address of the GDXCBAR region
      /// </summary>
      private void Initialize()
      {
          _startAddr = GetMchbarOffsetRegVal64(MemoryOffset, RegisterName);
          // Tested before masking, because AddressMask clears bit 0.
          _isEnabled = (_startAddr & 0x1) != 0x0;
          // Example: a raw 0xFED84001 is enabled with base 0xFED84000, so the high address is
          // 0xFED84FFF. If the read throws, both fields stay unset and the next call reads again.
          _startAddr = _startAddr & AddressMask;
      }
    #region IMemoryRegionCreator Members
    /// <summary>
    /// Gets the Low address of this memory range.    
    /// </summary>
    /// <returns></returns>
    public UInt64 GetLowAddress()
    {
        // Initialize sets both cached fields, so after this the enable query does not read again.
        if (!_startAddr.HasValue) Initialize();
        return _startAddr.GetValueOrDefault(); 
    }

    /// <summary>
    /// We always return a high address of BaseAddress + RegionLength - 0x1.
    /// </summary>
    /// <returns></returns>
    public UInt64 GetHighAddress()
    {
        return GetLowAddress() + RegionLength - 0x1;
    }

    /// <summary>
    /// Indicates whether this region is enabled or not
    /// </summary>
    /// <returns></returns>
    public bool GetIsRegionEnabled()
    {
        if (!_isEnabled.HasValue) Initialize();
        return _isEnabled.GetValueOrDefault();
    }

        public bool GetRegionExistsForPlatform()
        {
            return true;
        }

        #endregion
    #endregion Public methods



    #region Constants, Types

    private const UInt64 AddressMask = 0x7FFFFFF000;
    private const UInt64 MemoryOffset = 0x5420;
    private const UInt64 RegionLength = 0x1000;
    #endregion Constants, Types

    #region Fields

    private System.Nullable<bool> _isEnabled = null;
    private System.Nullable<UInt64> _startAddr=null;

    private const string RegisterName = "GDXCBAR";

    #endregion Fields

        public string Name
        {
            get { return RegisterName; }
        }
}
}
