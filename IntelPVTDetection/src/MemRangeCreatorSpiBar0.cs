/*
 * Reports the 4 KB SPIBAR0 region on the PCH families checked in GetRegionExistsForPlatform. The
 * base comes from the PCH object's SPI BAR value, cleared to 4 KB alignment, and nothing is
 * cached. The region is enabled only when the PCI function at device 31, function 5 on the PCH bus
 * has memory access on and reports vendor ID 0x8086.
 */
using System;
using Intel.PVT.Common;

namespace Intel.PVT.Detection
{
  /// <summary>
  /// Creator of the SPIBAR0 memory range based on supplied bus/device/func
  /// </summary>
  public class MemRangeCreatorSpiBar0 : MemoryRegionCreator, IMemoryRegionCreator
  {

    public String Name
    {
      get { return "SPIBAR0"; }
    }

    #region IMemoryRegionCreator Members
    /// <summary>
    /// Gets the high address of the SPIBAR0 region.
    /// </summary>
    /// <returns></returns>
    public UInt64 GetHighAddress()
    {      
      UInt32 rl = 0x1000;

      return GetLowAddress() + rl - 0x1;
    }


    /// <summary>
    /// Get low address of the SPIBAR0 region.
    /// </summary>
    /// <returns></returns>
    public UInt64 GetLowAddress()
    {
      // Keeps bits 31:12. Example: 0xFE010004 gives 0xFE010000, and the high address becomes
      // 0xFE010FFF.
      return (UInt64)(PchFactory.GetPch().GetSpibarAddress() & 0xFFFFF000);
    }

    public bool GetIsRegionEnabled()
    {
        // IsMseEnabled is evaluated first, so the PCI registers are read even on other PCH
        // families.
        return (IsMseEnabled() && (_pch.IsSunrisePointPch || _pch.IsKabyPointPch || _pch.IsCannonPointPch || _pch.IsCometPointPch));
    }

        public bool GetRegionExistsForPlatform()
        {
            return ( _pch.IsSunrisePointPch || _pch.IsKabyPointPch || _pch.IsCannonPointPch || _pch.IsCometPointPch );
        }

        private bool IsMseEnabled() {
            byte bus = PchFactory.GetPch().Bdf.Bus;
            byte dev = 31;
            byte func = 5;
            // Built from the PCH's bus on every call, so no function address is kept between
            // calls.
            var bdf = new Intel.PVT.Detection.Platform.PlatformLib.PciExpress.BdfEx(bus, dev, func);
            const UInt32 commandRegisterOffset = 0x4;
            const UInt32 vendorIdRegisterOffset = 0x0;
            uint command = GetPciExRegOffsetVal32(this, bdf, commandRegisterOffset, "SPIBAR0");
            int vendorId = GetPciExRegOffsetVal16(this, bdf, vendorIdRegisterOffset, "SPIBAR0");
            ulong msE = 0x2;
            int intelVendorId = 0x8086;

            // Bit 1 of the command register must be set and the vendor ID must equal 0x8086. A
            // function reporting any other vendor ID counts as disabled.
            return (((command & msE) >> 0x1) == 0x1) 
                && 
                (vendorId == intelVendorId);
        }
    #endregion
    private GenericPch _pch = PchFactory.GetPch();    // This creator class was created and
                                                      // added during CPU and PCH construction,
                                                      // so by the time we are called to perform work
                                                      // in the CPU and PCH are initialized and ready.
  }
}
