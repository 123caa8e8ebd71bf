/*
 * Reports the 4 KB PWRMBASE region of the power management controller at device 31, function 2 on
 * the PCH bus. The base register offset and mask depend on the PCH variant: offset 0x48 with
 * Bits31To12 by default, and offset 0x10 on the H and LP variants of the two families checked.
 * Every call reads the hardware again. The region exists only on the listed PCH families and is
 * enabled when that function has memory access on and reports vendor ID 0x8086.
 */
using Intel.PVT.Common;
using System;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Platform.PlatformLib;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;

namespace Intel.PVT.Detection
{

  /// <summary>
  /// Creator of the PWRMBASE memory range based on supplied bus/device/func.
  /// </summary> 
  /// <remarks>
  /// The variables cannot represent pointer math correctly, but since
  /// we use them to represent addresses using varilables efficient and 
  /// accurate.
  /// </remarks>
  public class MemRangeCreatorPwrmBase : MemoryRegionCreator, IMemoryRegionCreator
  {
      public String Name
      {
          get { return "PWRMBASE"; }
      }

      public UInt64 GetHighAddress()
      {      
        UInt32 rl = 0x1000;
        // Example: a base of 0xFE000000 gives a high address of 0xFE000FFF.
        return GetLowAddress() + rl - 0x1;
      }

      public UInt64 GetLowAddress()
      {
            byte bus = PchFactory.GetPch().Bdf.Bus;
            byte dev = 31;
            byte func = 2;
            UInt32 pwrmbaseMask = Bits31To12;
            UInt32 pwrmbaseOffset = 0x48;
            // Checked before any register read, so a hidden controller ends the call with
            // TestFailureException, which GetHighAddress passes on.
            if (PowerManagementController.Instance.IsPowerManagementControllerHidden)
            {
                throw new TestFailureException("Power Management Controller PCIe Device 31, Function 2 is missing or hidden");
            }
            BdfEx bdf = new BdfEx(bus, dev, func);
            if (PchFactory.GetPch().IsCannonPointHPch || PchFactory.GetPch().IsCometPointHPch)
            {
                // H variants read offset 0x10 and mask with Bits31To13 instead of the defaults.
                pwrmbaseMask = Bits31To13;
                pwrmbaseOffset = 0x10;
            }
            if (PchFactory.GetPch().IsCannonPointLpPch || PchFactory.GetPch().IsCometPointLpPch)
            {
                // LP variants also read offset 0x10, but mask with Bits31To12.
                pwrmbaseMask = Bits31To12;
                pwrmbaseOffset = 0x10;
            }
            // A single 32-bit read, so the base always lies below 4 GB.
            return GetPciExRegOffsetVal32(this, bdf, pwrmbaseOffset, Name) & pwrmbaseMask;
      }

      /// <summary>
      /// Power Management Controller in AML has moved to (31,2). Thus we check the MSE bit
      /// for device (31,2)
      /// </summary>
      /// <returns>Returns if Power Management Base is enabled in the platform</returns>
      public Boolean GetIsRegionEnabled()
      {
          // Unlike GetLowAddress, this reads the function's registers without first checking
          // whether the controller is hidden.
          return IsMseEnabled() && (_pch.IsSunrisePointPch || _pch.IsKabyPointPch || _pch.IsCannonPointPch || _pch.IsCometPointPch);
      }

        public bool GetRegionExistsForPlatform()
        {
            return ( _pch.IsSunrisePointPch || _pch.IsKabyPointPch || _pch.IsCannonPointPch || _pch.IsCometPointPch );
        }

        private bool IsMseEnabled() {
            byte bus = PchFactory.GetPch().Bdf.Bus;
            byte dev = 31;
            byte func = 2;
            var bdf = new Intel.PVT.Detection.Platform.PlatformLib.PciExpress.BdfEx(bus, dev, func);
            const UInt32 commandRegisterOffset = 0x4;
            const UInt32 vendorIdRegisterOffset = 0x0;
            uint command = GetPciExRegOffsetVal32(this, bdf, commandRegisterOffset, "PWRMBASE");
            int vendorId = GetPciExRegOffsetVal16(this, bdf, vendorIdRegisterOffset, "PWRMBASE");
            ulong msE = 0x2;
            int intelVendorId = 0x8086;

            // Memory space enable is bit 1 of the command register; it and the vendor ID must both
            // match.
            return (((command & msE) >> 0x1) == 0x1) 
                && 
                (vendorId == intelVendorId);
        }
        private GenericPch _pch = PchFactory.GetPch();    // This creator class was created and
                                                          // added during CPU and PCH construction,
                                                          // so by the time we are called to perform work
                                                          // in the CPU and PCH are initialized and ready.
    }
}
