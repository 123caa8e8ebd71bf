/*
 * Reports the 16 KB RCBA region, whose base comes from Security.Instance.GetRCBA(). The first
 * address request reads that value once, keeps bit 0 as the lock flag and masks the rest with
 * Bits31To14 as the base. Later calls reuse the cached values. On the PCH families checked in
 * GetRegionExistsForPlatform, the region is reported as absent and disabled without any read.
 */
using System;
using Intel.PVT.Common;

namespace Intel.PVT.Detection
{
  #region InteroperabilityDecorators
  /// <summary>
  /// Creator of the RCBA memory range based on supplied bus/device/func
  /// and integrated graphics state.  Not used for chipsets after the 9 series.
  /// </summary>
  /// <remarks>
  /// The variables cannot represent pointer math correctly, but since
  /// we use them to represent addresses using varilables efficient and
  /// accurate.
  /// </remarks>
  public class MemRegionCreatorRCBA : MemoryRegionCreator, IMemoryRegionCreator
  {

    #region Public methods

    /// <summary>
    /// Gets the high address of this memory range.   The high address is
    /// calculated by adding 16K to the low address, then subtracting 1 byte
    /// so we stay within the region.
    /// </summary>
    /// <returns>High address of this memory range</returns>
    public UInt64 GetHighAddress()
    {
      // RegionLength is 0x4000, so a base of 0xFED1C000 gives a high address of 0xFED1FFFF.
      return GetLowAddress() +  RegionLength - 1;
    }

    /// <summary>
    /// Gets the low address of this memory range
    /// </summary>
    /// <returns>Low address of this memory range</returns>
    public UInt64 GetLowAddress()
    {
        if (!_rcba.HasValue)
        {
            _rcba = Security.Instance.GetRCBA();
            // Bit 0 is tested before masking, because it is taken from the raw value returned by
            // GetRCBA().
            _isLocked = (_rcba & 0x1) != 0;
            _rcba = _rcba & Bits31To14;
        }
        return _rcba.GetValueOrDefault();
    }

    /// <summary>
    /// Indicates whether this region is enabled or not based solely on
    /// the value of the address.
    /// </summary>
    /// <returns></returns>
    public bool GetIsRegionEnabled()
    {
       // This check comes before the read, so on these PCH families RCBA is never fetched.
       if (_pch.IsSunrisePointPch || _pch.IsKabyPointPch || _pch.IsCannonPointPch || _pch.IsCometPointPch)
       {
           return false;
       }

       if (!_isLocked.HasValue)
       { 
           GetLowAddress(); 
       }
        // Enabled here means that bit 0 of the raw value was set and that IsRegionValid still
        // holds. The address value itself is not checked.
        return (IsRegionValid && _isLocked.GetValueOrDefault());
    }

        public bool GetRegionExistsForPlatform()
        {
            // Uses the same family list as GetIsRegionEnabled, so the two methods always agree on
            // these families.
            if (_pch.IsSunrisePointPch || _pch.IsKabyPointPch || _pch.IsCannonPointPch || _pch.IsCometPointPch)
            {
                return false;
            }
            return true;
        }

    #endregion

   

    #region Constants, Types

    /// <summary>
    /// All RCBA ranges are the same size.
    /// </summary>
    private const UInt32 RegionLength = 16384;

    #endregion Constants, Types

    #region Fields
        private System.Nullable<UInt32> _rcba = null;
        private System.Nullable<bool> _isLocked = null;

        private GenericPch _pch = PchFactory.GetPch();    // This creator class was created and
                                                          // added during CPU and PCH construction,
                                                          // so by the time we are called to perform work
                                                          // in the CPU and PCH are initialized and ready.

    #endregion Fields
        #region IMemoryRegionCreator Members

        public string Name
        {
            get { return "RCBA"; }
        }

        #endregion
    }
  #endregion
}
