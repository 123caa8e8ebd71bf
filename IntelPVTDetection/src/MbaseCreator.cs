/*
 * Reports the MBASE/MLIMIT memory window of the PCI function at bus 0, device 1, with one small
 * subclass each for functions 0, 1 and 2. The abstract base keeps the function's address and reads
 * the 16-bit MBASE and MLIMIT registers every time an address is asked for; nothing is cached. The
 * window counts as enabled only when the function's command register allows memory access and the
 * limit lies above the base.
 */
using System;

namespace Intel.PVT.Detection
{
  #region InteroperabilityDecorators
  /// <summary>
  /// Creator of the MBASE memory range based on supplied bdf.  We're using a class
  /// for each of D1f0/1/2
  /// </summary>
  /// 
  /// <summary>
  /// Creator of the MBASE memory range based on supplied bus/device/func
  /// and integrated graphics state.
  /// </summary>
  /// <remarks>
  /// The variables cannot represent pointer math correctly, but since
  /// we use them to represent addresses using varilables efficient and
  /// accurate.
  /// </remarks>
  public abstract class MbaseCreator : MemoryRegionCreator
  {
    #region Public methods

    /// <summary>
    /// Creates an instance of MBASE for an specified segment, bus, dev and func.
    /// </summary>
    /// <param name="seg">segment number</param>
    /// <param name="bus">bus number</param>
    /// <param name="dev">device number</param>
    /// <param name="fn">function number</param>
        protected MbaseCreator(UInt16 seg, byte bus, byte dev, byte fn)
        {
            _bdf = new Intel.PVT.Detection.Platform.PlatformLib.PciExpress.BdfEx(seg, bus, dev, fn);
        }

    /// <summary>
    /// Gets the Low base address of this region.We do this using
    /// a pci device at a particular bus, device, function.
    /// </summary>
    /// <returns></returns>
    public UInt64 GetLowAddress()
    {
      // Keeps bits 15:4 of MBASE and moves them to address bits 31:20, so the base is always 1 MB
      // aligned. Example: 0xA010 gives 0xA0100000. The cast keeps the result within 32 bits.
      return (UInt32)((0xFFf0 & GetPciExRegOffsetVal16(this, _bdf, MbasePciOffset,  "MBASE")) << 16);
    }

    /// <summary>
    /// Gets the top base address of this region.We do this using
    /// a pci device at a particular bus, device, function.
    /// </summary>
    /// <returns></returns>
    public UInt64 GetHighAddress()
    {
      // Takes the same field from MLIMIT and fills the low 20 bits with ones, so the limit covers
      // its whole last megabyte. Example: 0xA0F0 gives 0xA0FFFFFF.
      return (UInt32)(((0xFFf0 & GetPciExRegOffsetVal16(this, _bdf, MlimitPciOffset, "MLIMIT")) << 16) | 0xFFFFF); 
    }

    /// <summary>
    /// Checks Pci Memory Bus Enable Bit
    /// </summary>
    public bool GetIsRegionEnabled()
    {
      bool result = IsRegionPciCmdEnabled(_bdf);
      UInt64 high = GetHighAddress();
      UInt64 low = GetLowAddress();
      // Because the limit always ends in 0xFFFFF, this fails only when the MLIMIT field is below
      // the MBASE field. Equal fields, such as 0xA010 in both, still give a 1 MB window from
      // 0xA0100000 to 0xA01FFFFF.
      bool lenResult = high > low;
      // Both address registers are read even when memory access is off, because the checks are
      // evaluated before they are combined.
      return result & lenResult;
    }

    #endregion Public methods

    #region Constants, Types

    private const UInt32 AddressMask = 0xFFF0;
    private const UInt32 MbasePciOffset = 0x20;
    private const UInt32 MlimitPciOffset = 0x22;

    #endregion Constants, Types

    #region Fields

    private readonly Intel.PVT.Detection.Platform.PlatformLib.PciExpress.BdfEx _bdf;

    #endregion Fields
  }

    /// <summary>
    /// Each subclass fixes only the function number and the name. The address and enable logic come
    /// entirely from MbaseCreator, and existence is always reported as true.
    /// </summary>
    public class MemRegionCreatorD1F0Mbase : MbaseCreator, IMemoryRegionCreator
    {
        public MemRegionCreatorD1F0Mbase()
            : base(0,0, 0x1, 0x0)
        {
        }

        public string Name
        {
            get { return "D1F0MBASE"; }
        }

        public bool GetRegionExistsForPlatform()
        {
            return true;
        }
    }
    public class MemRegionCreatorD1F1Mbase : MbaseCreator, IMemoryRegionCreator
    {
        public MemRegionCreatorD1F1Mbase()
            : base(0,0, 0x1, 0x1)
        {
        }

        public string Name
        {
            get { return "D1F1MBASE"; }
        }
        public bool GetRegionExistsForPlatform()
        {
            return true;
        }
    }
    public class MemRegionCreatorD1F2Mbase : MbaseCreator, IMemoryRegionCreator
    {
        public MemRegionCreatorD1F2Mbase()
            : base(0,0, 0x1, 0x2)
        {
        }

        public string Name
        {
            get { return "D1F2MBASE"; }
        }

        public bool GetRegionExistsForPlatform()
        {
            return true;
        }
    }


  #endregion
}
