/*
 * Builds the SBREG entry for the memory-region table. Its low address is read from the 64-bit BAR
 * of PCI device 0x1F, function 1, on the PCH bus, and its size is fixed at 16 MB. GetLowAddress
 * unhides the P2SB device if it is hidden, reads the lower and upper BAR dwords through the base
 * class's GetPciExRegOffsetVal32, and restores the hide state whether the reads succeed or fail.
 * GetHighAddress is computed from GetLowAddress, so it repeats the same register reads and hide
 * toggling. A region is enabled only when the Memory Space Enable check passes and the PCH is one
 * of four types; existence depends on the PCH type alone.
 */
using System;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Intel.PVT.Common;

namespace Intel.PVT.Detection
{
    public class MemRangeCreatorSbReg : MemoryRegionCreator, IMemoryRegionCreator
    {
        /// <summary>
        /// Taken once when the object is created and used for the PCH-type checks; the bus number
        /// is fetched again from PchFactory.GetPch() at each register read.
        /// </summary>
        private GenericPch _pch = PchFactory.GetPch();

        public string Name { get { return "SBREG"; } }

        public ulong GetHighAddress()
        {
            // 0x01000000 bytes is 16 MB, so the high address is inclusive: a low address of
            // 0xFD000000 gives 0xFDFFFFFF.
            uint RegionSize = 0x01000000;
            // Each call reads the BAR again through GetLowAddress, including any unhide and
            // re-hide of the P2SB device.
            return GetLowAddress() + RegionSize - 1;
        }

        /// <summary>
        /// Get the low address of the requested memory region
        /// </summary>
        /// <returns>The value of the low address of the region</returns>
        /// <exception cref="DetectionException"> when PchPcr Validator instance raises an exception.</exception>
        public ulong GetLowAddress()
        {
            // SBreg set the last 24 bits to zero.
            PchPcrValidator p = new PchPcrValidator();

            // Records whether this call unhid the device, so that only this call's own unhide is
            // undone later and a device that was already visible stays visible.
            bool retVal = false;
            UInt64 Lval;
            try
            {
                // unhide rm_sbreg from p2sb device
                if (p.isP2SBDeviceHidden())
                {
                    // The BAR registers below are read only after this point, while the device is
                    // unhidden.
                    p.SetP2SBDevicesHideBit(HideAction.UNHIDE_ALL);
                    retVal = true;
                }
                // Same bus, device and function that IsMseEnabled reads, so both the enable check
                // and the address come from one device.
                BdfEx SBBdf = new BdfEx(PchFactory.GetPch().Bdf.Bus, 0x1F, 1);

                // ICH_SBREG_BAR, SBREG memory range bar (lower)
                uint offset = 0x10;
                // The 32-bit read is widened into a 64-bit value so the upper dword can be merged
                // in afterwards.
                Lval = GetPciExRegOffsetVal32(this, SBBdf, offset, Name);
                // Keeps only bits 31:24. For example, a raw value of 0xFD000004 becomes
                // 0xFD000000.
                Lval &= 0xFF000000;
                
                // ICH_SBREG_BAR, SBREG memory range bar (upper)
                offset = 0x14;
                // The upper dword supplies bits 63:32 of the address.
                UInt64 Hval = GetPciExRegOffsetVal32(this, SBBdf, offset, Name);
                // For example, an upper value of 0x1 becomes 0x100000000; OR-ed with 0xFD000000 it
                // gives a low address of 0x1FD000000.
                Hval <<= 32;
                Lval |= Hval;
                
                # region ORIGINAL COMMENTS FROM BIOS
                // When BME in the SBREG_BAR is set to "1"
                // The SBREG_MSE  in the SBREG_BAR should be "1"
                // The LowDRAM_start_address for Provisioning AP Mode should be combination of
                //              {LTSPACE, SBREG_BAR[63:32], SBREG_BAR[31:24], 24'h000000}
                #endregion
                
                // Value is now just the low address of the SBREG range
            }
            catch (Exception ex)
            {

                // re-hide rm_sbreg from p2sb device
                if (retVal)
                {
                    // Restores the hide state before the error leaves this method, so a failed
                    // read does not leave the device unhidden.
                    p.SetP2SBDevicesHideBit(HideAction.HIDE_BITS);
                }
                // Only the message is carried into the new DetectionException; the original
                // exception type and stack are not kept.
                throw new DetectionException(ex.Message);
            }
            // Success-path counterpart of the catch block, so the hide state is restored on both
            // paths.
            if (retVal)
            {
                // re-hide rm_sbreg from p2sb device
                p.SetP2SBDevicesHideBit(HideAction.HIDE_BITS);
            }

            // Only produces a log line and does not affect the returned address; a device that was
            // visible on entry stays visible and is not logged.
            if (p.isP2SBDeviceHidden())
            {
                Logger.Write("PchPcr: The p2SB device is reset and now is hidden.", THIS_MODULE,
                    (int)Categories.None);
            }

            // Return the value (low address of the access window to the SBREG regs)
            return Lval;
        }

        /// <summary>
        /// Checks if the region is enabled
        /// </summary>
        /// <returns>
        /// True if the IsMseEnabled and Pch type supported.
        /// </returns>
        public bool GetIsRegionEnabled()
        {
            // Both conditions must hold. An enabled MSE bit on any other PCH type still reports
            // the region as disabled, which makes it pass as non-overlapping.
            return IsMseEnabled() && (_pch.IsSunrisePointPch || _pch.IsKabyPointPch || _pch.IsCannonPointPch || _pch.IsCometPointPch);
        }

        /// <summary>
        /// Checks if the platform will use the region
        /// </summary>
        /// <returns>The value </returns>
        public bool GetRegionExistsForPlatform()
        {
            // Depends only on the PCH type and not on any register value, so it needs no hardware
            // access beyond what PchFactory already holds.
            return (_pch.IsSunrisePointPch || _pch.IsKabyPointPch || _pch.IsCannonPointPch || _pch.IsCometPointPch);
        }

        /// <summary>
        /// Checks if MSE is enabled
        /// </summary>
        /// <returns>
        /// True if the REG_PCI_COMMAND_OFFSET, bit 1 (Memory Space Enable) is set &&
        /// the register at REG_DEVICE_OFFSET is 0x8086
        /// BDF: 00:31:1
        /// </returns>
        private bool IsMseEnabled()
        {
            // The bus comes from the PCH's own BDF; the device and function are fixed at 0x1F and
            // 1.
            byte Bus = PchFactory.GetPch().Bdf.Bus;
            byte Device = 0x1F;
            byte Function = 0x01;
            BdfEx bdf = new BdfEx(Bus, Device, Function);

            uint REG_PCI_COMMAND_OFFSET = 0x4;
            uint REG_DEVICE_OFFSET = 0x0;
            // The 16-bit value read at offset 0 must equal this constant exactly for the region to
            // count as enabled.
            int REG_DEVICE_VALUE = 0x8086; // PVT_1892 PVT modification

            // The full 32-bit dword is read, but only bit 1 is tested below.
            UInt64 regMse = GetPciExRegOffsetVal32(this, bdf, REG_PCI_COMMAND_OFFSET, Name);
            int regDevice = GetPciExRegOffsetVal16(this, bdf, REG_DEVICE_OFFSET, Name);

            // The docs say:
            // Memory Space Enable (MSE) – R/W. 0 = Memory accesses to the PCIe* device
            // are disabled. 1 = Memory accesses to the PCIe* device are enabled

            UInt64 MASK_MSE = 0x2;

            // For example, a command value of 0x0006 gives (0x6 & 0x2) >> 1 = 1, so MSE is set;
            // 0x0004 gives 0, so the region is disabled whatever is at offset 0.
            bool retVal = ((((regMse & MASK_MSE) >> 1) == 1) && regDevice == REG_DEVICE_VALUE);
            return (retVal);
        }
    }
}
