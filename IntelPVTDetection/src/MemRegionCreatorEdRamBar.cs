/*
 * Reports the 16 KB EDRAMBAR region from the 64-bit value at offset 0x5408, read through
 * GetMchbarOffsetRegVal64. Every address call reads the value again and refreshes the enable flag
 * from bit 0. GetIsRegionEnabled reads only when no address call has happened yet.
 */
using System;

namespace Intel.PVT.Detection
{
  /// <summary>
  /// Creator of the EdRamBar memory range.
  /// </summary>
  /// <remarks>
  /// The variables cannot represent pointer math correctly, but since
  /// we use them to represent addresses using varilables efficient and
  /// accurate.
  /// </remarks>
  public class MemRegionCreatorEdRamBar : MemoryRegionCreator, IMemoryRegionCreator
  {
    #region Public methods

    public UInt64 GetLowAddress()
    {
        UInt64 bar = GetMchbarOffsetRegVal64(EdRamBarMemoryOffset, "EDRAMBAR");
        // Bit 0 is tested before the mask removes it.
        _isEnabled = (bar & 0x1) == 0x1;
        // Keeps bits 38:14, so the base is 16 KB aligned. Example: a raw 0xFED80001 is enabled
        // with base 0xFED80000 and high address 0xFED83FFF.
        bar &= EdRamBarAddressMask;
        return bar; 
    }

    /// <summary>
    /// Get HigerAddress of EdRamBar memory
    /// </summary>
    /// <returns>return HigerAddress of EdRamBar</returns>
    public UInt64 GetHighAddress()
    {      
      return GetLowAddress() + EdRamBarRangeLength - 0x1;

    }
    /// <summary>
    /// Check EdRamBar is enable or not.
    /// </summary>
    /// <returns></returns>
    public bool GetIsRegionEnabled()
    {
        // ...if the value isn't set, run it to set the value.
        if (!_isEnabled.HasValue) GetLowAddress();
        // After the first read, this returns the flag from the most recent address call instead of
        // reading again.
        return _isEnabled.GetValueOrDefault();
    }

        public bool GetRegionExistsForPlatform()
        {
            return true;
        }
    #endregion Public methods
    #region Constants, Types
    private const UInt64 EdRamBarMemoryOffset = 0x5408;
    private const UInt64 EdRamBarAddressMask = 0x7FFFFFC000;
    // Entire EdRamBar range length is 16KB
    private const UInt64 EdRamBarRangeLength = 0x4000;
    #endregion Constants, Types
    #region Fields
    private System.Nullable<bool> _isEnabled = null;
    #endregion
        #region IMemoryRegionCreator Members

        public string Name
        {
            get { return "EDRAMBAR"; }
        }

        #endregion
    }
}
