/*
 * Reports the PMBASE/PMLIMIT memory window of the PCI function at bus 0, device 1, with one
 * subclass each for functions 0 to 2. Each address call reads a 16-bit lower register. When that
 * register's low four bits equal 1, it also reads the 32-bit upper register and combines the two
 * into a 64-bit address. Nothing is cached, so every call reads the hardware again. The register
 * names passed with each read include bus, device and function, so the three functions can be told
 * apart.
 */
using System;
using Intel.PVT.Common;

namespace Intel.PVT.Detection
{
  #region InteroperabilityDecorators
  /// <summary>
  /// Creator of the PMBASE memory range based on supplied bus/device/func
  /// and integrated graphics state.
  /// </summary>
  /// <remarks>
  /// The variables cannot represent pointer math correctly, but since
  /// we use them to represent addresses using varilables efficient and
  /// accurate.
  /// </remarks>
  public abstract class PMBaseCreator : MemoryRegionCreator
  {
    #region Public methods

    /// <summary>
    /// Creates an instance of PMBASE for an specified segment, bus, dev and func.
    /// </summary>
    /// <param name="seg">segment number</param>
    /// <param name="bus">bus number</param>
    /// <param name="dev">device number</param>
    /// <param name="fn">function number</param>
        protected PMBaseCreator(UInt16 seg, byte bus, byte dev, byte fn)
        {
            _bdf = new Intel.PVT.Detection.Platform.PlatformLib.PciExpress.BdfEx(seg, bus,dev, fn);
        }

    string MakeRegisterName(string baseName)
    {
      // Example: "PMBASEL" on device 1, function 2 becomes "PMBASEL(0,1,2)". The segment is left
      // out of the name.
      return string.Format("{0}({1},{2},{3})", baseName, _bdf.Bus, _bdf.Device, _bdf.Function);
    }


    /// <summary>
    /// Gets the Low base address of this region.We do this using
    /// a pci device at a particular bus, device, function.
    /// </summary>
    /// <returns></returns>
    public UInt64 GetLowAddress()
    {
      UInt64 result;
      UInt32 pmbasel = GetPciExRegOffsetVal16(this, _bdf, PMBaselPciOffset, MakeRegisterName("PMBASEL"));
      // The upper register is used only when the low nibble is exactly 1. Any other value, such as
      // 0, leaves the address at 32 bits.
      bool memBit64 = ((pmbasel & 0xF) == 1);

      // Bits 15:4 become address bits 31:20, so the base is 1 MB aligned. Example: 0x4001 gives
      // 0x40000000, and because its nibble is 1, a PMBASEU of 0x4 at offset 0x28 turns the result
      // into 0x440000000.
      pmbasel = (pmbasel & PMBaseAddressMask) << 16;
      if (memBit64)
        {
            result = ((UInt64)GetPciExRegOffsetVal32(this, _bdf, PMBaseuPciOffset, MakeRegisterName("PMBASEU")) << 32) | pmbasel;
        }
        else
        {
          result = pmbasel;
        }

      return result;
    }

    /// <summary>
    /// Gets the top base address of this region.We do this using
    /// a pci device at a particular bus, device, function.
    /// </summary>
    /// <returns></returns>
    public UInt64 GetHighAddress()
    {
      UInt64 result;
      UInt32 pmLimit = GetPciExRegOffsetVal16(this, _bdf, PMLimitPciOffset,MakeRegisterName("PMLIMIT"));
      bool memBit64 = ((pmLimit & 0xF) == 1);

      // Uses the same layout as the base but sets the low 20 bits to ones. Example: a PMLIMIT of
      // 0x4FF1 gives 0x4FFFFFFF, and PMLIMITU at offset 0x2C then supplies bits 63:32.
      pmLimit = ((pmLimit & PMLimitAddressMask) << 16) | 0xFFFFF;
      if (memBit64)
        {
            result = ((UInt64)GetPciExRegOffsetVal32(this, _bdf, PMLimituPciOffset, MakeRegisterName("PMLIMITU")) << 32) | pmLimit;
        }
        else
        {
          result = pmLimit;
        }


      return result;
    }

    /// <summary>
    /// Checks Pci Memory Bus Enable Bit
    /// </summary>
    public bool GetIsRegionEnabled()
    {
      bool result = IsRegionPciCmdEnabled(_bdf);
      UInt64 high = GetHighAddress();
      UInt64 low = GetLowAddress();
      // Compares full 64-bit values, so a window above 4 GB is judged by its upper registers too.
      // A limit below the base is reported as disabled.
      bool lenResult = high > low;
      return result & lenResult;
    }

    #endregion Public methods

    #region Constants, Types

    private const UInt32 PMBaseAddressMask = 0xFFF0;
    private const UInt32 PMLimitAddressMask = 0xFFF0;
    private const UInt32 PMBaselPciOffset = 0x24;
    private const UInt32 PMBaseuPciOffset = 0x28;
    private const UInt32 PMLimitPciOffset = 0x26;
    private const UInt32 PMLimituPciOffset = 0x2C;

    #endregion Constants, Types

    #region Fields

    private readonly Intel.PVT.Detection.Platform.PlatformLib.PciExpress.BdfEx _bdf;

    #endregion Fields
  }

  /// <summary>
  /// Creator of the Dev:Func 1:0 Pmbase range.
  /// </summary> 
    public class MemRegionCreatorD1F0Pmbase : PMBaseCreator, IMemoryRegionCreator
    {
        /// <summary>
        /// This is function 0 of device 1 on segment 0, bus 0. The other two subclasses differ only
        /// in function number and name.
        /// </summary>
        public MemRegionCreatorD1F0Pmbase()
            : base(0,0, 0x1, 0x0)
        {
        }

        public string Name
        {
            get { return "D1F0PMBASE"; }
        }

        /// <summary>
        /// Always true. Whether the window is usable is left to GetIsRegionEnabled.
        /// </summary>
        public bool GetRegionExistsForPlatform()
        {
            return true;
        }
    }

    /// <summary>
    /// Creator of the Dev:Func 1:1 Pmbase range.
    /// </summary>
    public class MemRegionCreatorD1F1Pmbase : PMBaseCreator, IMemoryRegionCreator
    {
        public MemRegionCreatorD1F1Pmbase()
            : base(0,0, 0x1, 0x1)
        {
        }

        public string Name
        {
            get { return "D1F1PMBASE"; }
        }


        public bool GetRegionExistsForPlatform()
        {
            return true;
        }
    }

    /// <summary>
    /// Creator of the Dev:Func 1:2 Pmbase range.
    /// </summary> 
    public class MemRegionCreatorD1F2Pmbase : PMBaseCreator, IMemoryRegionCreator
    {
        public MemRegionCreatorD1F2Pmbase() : base(0,0, 0x1, 0x2)
        {
        }

        public string Name
        {
            get { return "D1F2PMBASE"; }
        }

        public bool GetRegionExistsForPlatform()
        {
            return true;
        }
    }
  #endregion
}
