/*
 * Reports the SATA ABAR region. The constructor chooses the SATA function by PCH family: function
 * 2 of the chipset's own device on the older families, and bus 0, device 23, function 0 on the
 * newer ones. The base comes from the 32-bit register at offset 0x24, which is read once and
 * cached. The size is fixed at 2 KB on the older families and is read from the SATAGC register on
 * the newer ones. Enablement follows the function's PCI command register.
 */
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using System;


namespace Intel.PVT.Detection
{
  #region InteroperabilityDecorators

  /// <summary>
  /// Creator of the SATA ABAR memory range based on supplied bus/device/func
  /// </summary>
  /// <remarks>
  /// The variables cannot represent pointer math correctly, but since
  /// we use them to represent addresses using varilables efficient and
  /// accurate.
  /// </remarks>
  public class MemRegionCreatorSataABar : MemoryRegionCreator, IMemoryRegionCreator
  {
    #region Public methods

    /// <summary>
    /// Creates an instance of SATAABAR
    /// </summary>
    public MemRegionCreatorSataABar()
    {
      // On any other PCH family neither branch runs, and _abarBdf keeps its default value.
      if (_pch.IsLynxPointPch || _pch.IsWildcatPointPch)
      {
        Chipset chipset = Chipset.Instance;
        Intel.PVT.Detection.Platform.PlatformLib.PciExpress.BdfEx csB = chipset.GetChipsetBdf();
        // Segment, bus and device are taken from the chipset's own location; only the function
        // number is fixed.
        _abarBdf = new Intel.PVT.Detection.Platform.PlatformLib.PciExpress.BdfEx(csB.Segment, csB.Bus, csB.Device, 2);
      }
      else if (_pch.IsSunrisePointPch || _pch.IsKabyPointPch || _pch.IsCannonPointPch || _pch.IsCometPointPch)
      {
          _abarBdf = new Intel.PVT.Detection.Platform.PlatformLib.PciExpress.BdfEx(0x0, 0x0, 23, 0x0);
      }

    }

    /// <summary>
    /// Gets the Low base address of this region.We do this using
    /// a pci device at a particular bus, device, function.
    /// </summary>
    /// <returns></returns>
    public UInt64 GetLowAddress()
    {
        if (!_abar.HasValue)
        {
            if (_pch.IsLynxPointPch || _pch.IsWildcatPointPch)
            {
                _abar = GetPciExRegOffsetVal32(this, _abarBdf, AbarOffset, "ABAR");
                // Keeps bits 31:11, so the base is 2 KB aligned. Example: a raw 0xDF22A804 gives
                // 0xDF22A800.
                _abar = _abar & 0xFFFFF800;
            }
            else if (_pch.IsSunrisePointPch || _pch.IsKabyPointPch || _pch.IsCannonPointPch || _pch.IsCometPointPch)
            {
                _abar = GetPciExRegOffsetVal32(this, _abarBdf, AbarOffset, "ABAR");
                _abar = _abar & 0xFFFFF800;
            }
        }
        // On a PCH family in neither branch, _abar stays unset and this returns 0 on every call.
        return _abar.GetValueOrDefault();

    }

    /// <summary>
    /// Gets the top base address of this region.We do this using
    /// a pci device at a particular bus, device, function.
    /// </summary>
    /// <returns></returns>
    public UInt64 GetHighAddress()
    {
        UInt64 len = 0x0;
        if (_pch.IsLynxPointPch || _pch.IsWildcatPointPch)
        {
            // In Lynx Point, bits 10:0 are tied to 0 - a 2k region
            len = GetLowAddress() + 0x800 - 0x1;
        }
        else if (_pch.IsSunrisePointPch || _pch.IsKabyPointPch || _pch.IsCannonPointPch || _pch.IsCometPointPch)
        {
            // The low three bits of SATAGC at offset 0x9C select the size: 0 is 2 KB, and 1 to 6
            // double from 16 KB up to 512 KB. Example: a value of 1 on base 0xDF22A800 gives
            // 0xDF22A800 + 0x4000 - 1 = 0xDF22E7FF.
            UInt32 SataGeneralConfig = GetPciExRegOffsetVal32(this, _abarBdf, 0x9C, "SATAGC");
            SataGeneralConfig = (byte)(SataGeneralConfig & 0x7);
            switch (SataGeneralConfig)
            {
                case 0x0:
                    len = GetLowAddress() + 0x800 - 0x1;
                    break;
                case 0x1:
                    len = GetLowAddress() + 0x4000 - 0x1;
                    break;
                case 0x2:
                    len = GetLowAddress() + 0x8000 - 0x1;
                    break;
                case 0x3:
                    len = GetLowAddress() + 0x10000 - 0x1;
                    break;
                case 0x4:
                    len = GetLowAddress() + 0x20000 - 0x1;
                    break;
                case 0x5:
                    len = GetLowAddress() + 0x40000 - 0x1;
                    break;
                case 0x6:
                    len = GetLowAddress() + 0x80000 - 0x1;
                    break;
            }
        }
        // Despite its name, len holds the high address, not a length. It stays 0 when no arm
        // applies.
        return len;
    }

    /// <summary>
    /// Checks Pci Memory Bus Enable Bit
    /// </summary>
    public bool GetIsRegionEnabled()
    {
      // Reads the command register of the function chosen in the constructor every time; nothing
      // is cached.
      return IsRegionPciCmdEnabled(_abarBdf);
    }

        public bool GetRegionExistsForPlatform()
        {
            return true;
        }
    #endregion Public methods

    #region Constants, Types

    private const UInt32 AbarOffset = 0x24;
    private const UInt32 AbarRegionLength = 0x800;
    #endregion Constants, Types


    #region Fields

    private readonly Intel.PVT.Detection.Platform.PlatformLib.PciExpress.BdfEx _abarBdf;
    private System.Nullable<UInt64> _abar = null;
    private GenericPch _pch = PchFactory.GetPch();    // This creator class was created and
                                                      // added during CPU and PCH construction,
                                                      // so by the time we are called to perform work
                                                      // in the CPU and PCH are initialized and ready.

    #endregion Fields
    #region IMemoryRegionCreator Members

        public string Name
        {
            get { return "SATAABAR"; }
        }

        #endregion
    }
  #endregion
}
