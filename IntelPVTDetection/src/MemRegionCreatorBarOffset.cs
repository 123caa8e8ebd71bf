/*
 * Base class for regions whose address and enable state come from the CPU object through the
 * abstract TheBarAddress and IsEnabled, with a fixed RegionLength. Each value is read at most once
 * and then cached, and any exception while reading it is absorbed. A failed address read pins the
 * address at 0 and the enable state at false, even if IsEnabled had already been read as true.
 */
using System;

namespace Intel.PVT.Detection
{
  /// <summary>
  /// Base of the memory ranges whose base address and enable state
  /// are supplied by the CPU.
  /// </summary>
  public abstract class MemRegionCreatorBarOffset : MemoryRegionCreator
  {
    #region Public methods

    /// <summary>
    /// Gets the Low address of this memory range. If the address cannot be
    /// read, the range is reported at 0 and disabled.
    /// </summary>
    /// <returns></returns>
    public UInt64 GetLowAddress()
    {
      if (!_lowAddress.HasValue)
      {
        try
        {
          _lowAddress = TheBarAddress;
        }
        catch (Exception)
        {
          _isEnabled = false;
          _lowAddress = 0;
        }
      }
      return _lowAddress.GetValueOrDefault();
    }

    /// <summary>
    /// Gets the high address of this memory range.
    /// </summary>
    /// <returns></returns>
    public UInt64 GetHighAddress()
    {
      // After a failed address read the base is 0, so this reports the range 0 to RegionLength -
      // 1.
      return GetLowAddress() + RegionLength - 0x1;
    }

    /// <summary>
    /// Indicates whether this region is enabled or not
    /// </summary>
    /// <returns></returns>
    public bool GetIsRegionEnabled()
    {
      if (!_isEnabled.HasValue)
      {
        try
        {
          _isEnabled = IsEnabled;
        }
        catch (Exception)
        {
          // Catches every exception type, so a value that cannot be read shows up as a disabled
          // region rather than an error.
          _isEnabled = false;
        }
      }
      return _isEnabled.GetValueOrDefault();
    }

    #endregion Public methods

    #region Constants, Types

    protected abstract UInt64 RegionLength { get; }

    protected abstract UInt64 TheBarAddress { get; }

    protected abstract Boolean IsEnabled { get; }

    public abstract string Name { get; }

    #endregion Constants, Types

    #region Fields

    private System.Nullable<bool> _isEnabled = null;
    private System.Nullable<UInt64> _lowAddress = null;

    #endregion Fields
  }
}
