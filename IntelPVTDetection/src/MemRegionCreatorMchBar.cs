/*
 * Supplies the MCHBAR region. Its base and enable state are read from the CPU object through
 * MemRegionCreatorBarOffset, which caches both and turns read failures into a disabled region at
 * address 0. The length is fixed at 32 KB.
 */
using System;

namespace Intel.PVT.Detection
{
  #region InteroperabilityDecorators
  /// <summary>
  /// Creator of the MCHBAR memory range based on supplied bus/device/func
  /// and integrated graphics state.
  /// </summary>
  /// <remarks>
  /// The variables cannot represent pointer math correctly, but since
  /// we use them to represent addresses using varilables efficient and
  /// accurate.
  /// </remarks>
  public class MemRegionCreatorMchBar : MemRegionCreatorBarOffset, IMemoryRegionCreator
  {
    #region Public methods

    #endregion Public methods

    #region Constants, Types

  /// <summary>
    /// The MCH BAR region is the same size, 32K
    /// </summary>
    protected override UInt64 RegionLength
    {
      // Example: 0x8000 bytes on a base of 0xFED10000 give a high address of 0xFED17FFF.
      get { return 0x8000; }
    }

    /// <summary>
    /// We ask the CPU which has the knowledge, in this case, IGD.
    /// </summary>
    protected override UInt64 TheBarAddress
    {
      // Read at most once per instance by the base class.
      get { return CPU.Instance.MCHBARAddress; }
    }

    /// <summary>
    /// We ask the CPU which has the knowledge, in this case, IGD.
    /// </summary>
    protected override Boolean IsEnabled
    {
      // A throw here becomes a disabled region rather than an error.
      get
      { return CPU.Instance.IsMCHBarEnabled; }
    }

    #endregion Constants, Types


        public override string Name
        {
            get { return "MCHBAR"; }
        }

        #region IMemoryRegionCreator Members

        /// <summary>
        /// Always true, so MCHBAR is listed on every platform.
        /// </summary>
        public bool GetRegionExistsForPlatform()
        {
            return true;
        }

        #endregion
    }
  #endregion
}
