/*
 * Supplies the GFXVTBAR region. Its address and enable state are read from the CPU object through
 * the base class, which caches both, and its size is fixed at 4 KB.
 */
using System;

namespace Intel.PVT.Detection
{
  #region InteroperabilityDecorators
  /// <summary>
  /// Creator of the GFXVTBAR memory range based on supplied bus/device/func
  /// and integrated graphics state.
  /// </summary>
  /// <remarks>
  /// The variables cannot represent pointer math correctly, but since
  /// we use them to represent addresses using varilables efficient and
  /// accurate.
  /// </remarks>
  public class MemRegionCreatorGfxVtBar : MemRegionCreatorBarOffset, IMemoryRegionCreator
  {
    #region Public methods

    #endregion Public methods

    #region Constants, Types

    /// <summary>
    /// The GFX VT BAR for IGD is the same size, 4K.
    /// </summary>
    protected override UInt64 RegionLength
    {
      // Example: a base of 0xFED90000 gives a high address of 0xFED90FFF.
      get { return 0x1000; }
    }

    /// <summary>
    /// We ask the CPU which has the knowledge, in this case, IGD.
    /// </summary>
    protected override UInt64 TheBarAddress
    {
      // If this getter throws, the base class reports address 0 and a disabled region.
      get { return CPU.Instance.GFXVTBARAddress; }
    }

    /// <summary>
    /// We ask the CPU which has the knowledge, in this case, IGD.
    /// </summary>
    protected override Boolean IsEnabled
    {
      // Any exception raised here is turned into false by GetIsRegionEnabled.
      get
      { return CPU.Instance.IsGFXVTBarEnabled; }
    }

    #endregion Constants, Types

        public override string Name
        {
            get { return "GFXVTBAR"; }
        }

        /// <summary>
        /// Listed on every platform; only enablement varies.
        /// </summary>
        public bool GetRegionExistsForPlatform()
        {
            return true;
        }
    }
  #endregion
}
